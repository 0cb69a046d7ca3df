/*
 * Keeps the last maxLogCount messages added through the static AddLog, echoes each one to the
 * Unity console, and, when enable is set, draws them in OnGUI as red wrapped text over the screen.
 * The list is static, so every SceenLog component shows the same messages.
 */
using UnityEngine;
using System.Collections.Generic;

namespace nd
{
    public class SceenLog : MonoBehaviour
    {

        public bool enable = false;

        // Use this for initialization
        void Start ()
        {
            m_style = new GUIStyle();
            m_style.fontSize = 18;
            m_style.normal.textColor = Color.red;
            m_style.wordWrap = true;
        }
        
        // Update is called once per frame
        void Update ()
        { 
        }

        public static int maxLogCount = 10;
        static List<string> m_logList = new List<string>();
        public static void AddLog(string log)
        {
            m_logList.Add(log);
            Debug.Log(log);

            // Trimming removes one entry per call, so lowering maxLogCount does not shrink the
            // list at once; with 15 entries and a limit of 10, the next AddLog still leaves 15.
            if (m_logList.Count > maxLogCount)
            {
                m_logList.RemoveAt(0);
            }
        }

        private GUIStyle m_style;
        public void OnGUI()
        {
            if (!enable)
                return;

            // Leaves a 20-pixel margin on every side of the screen.
            Rect labelRect = new Rect(20, 20, Screen.width - 40, Screen.height - 40);
            var log = string.Join("\n", m_logList.ToArray());
            GUI.Label(labelRect, log, m_style);
        }

        void Instance()
        {

        }
    }
}
