// Stand-in for the Unity engine (not the engine): the UI components that the code uses. Nothing is
// rendered: a Text's text, and a RawImage's texture size, is drawn to the player's screen text as GUI
// labels are, and the host clicks a Button by its GameObject's name or by the text of a Text below it
// (Player.Click).
using UnityEngine.Events;

namespace UnityEngine.UI
{
    public class Button : MonoBehaviour
    {
        public class ButtonClickedEvent : UnityEvent
        {
        }

        internal bool interactable { get; set; } = true;

        public ButtonClickedEvent onClick { get; } = new ButtonClickedEvent();
    }

    public class Text : MonoBehaviour
    {
        public string text { get; set; } = string.Empty;

        private void OnGUI() => StandIn.Player.Draw(text);
    }

    public class RawImage : MonoBehaviour
    {
        public Texture texture { get; set; }

        /// <summary>Shows on the screen text which texture it holds, by its size.</summary>
        private void OnGUI()
        {
            if (texture)
                StandIn.Player.Draw($"[{name}: {texture.width}x{texture.height}]");
        }
    }

    public class Image : MonoBehaviour
    {
    }
}
