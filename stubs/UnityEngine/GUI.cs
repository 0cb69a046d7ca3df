// Stand-in for the Unity engine (not the engine): the immediate-mode GUI. What OnGUI draws is
// recorded as the player's screen text; nothing is rendered. A GUILayout button is clicked by its label.
namespace UnityEngine
{
    public static class GUI
    {
        public static void Label(Rect position, string text, GUIStyle style) => StandIn.Player.Draw(text);
    }

    public static class GUILayout
    {
        public static void Label(string text) => StandIn.Player.Draw(text);

        /// <summary>Draws the label; true once for each click that the host queued on it.</summary>
        public static bool Button(string text)
        {
            StandIn.Player.Draw(text);
            return StandIn.Player.TakeClick(text);
        }
    }

    public class GUIStyle
    {
        public int fontSize { get; set; }

        public bool wordWrap { get; set; }

        public GUIStyleState normal { get; } = new GUIStyleState();
    }

    public class GUIStyleState
    {
        public Color textColor { get; set; }
    }

    public static class Screen
    {
        public static int width { get; } = 1280;

        public static int height { get; } = 720;
    }

    public struct Rect
    {
        public Rect(float x, float y, float width, float height)
        {
        }
    }

    public struct Color
    {
        internal Color(float r, float g, float b, float a = 1f)
        {
        }

        public static Color red => new Color(1f, 0f, 0f);
    }
}
