using System;

namespace DALIUDPData
{
    /// <summary>
    /// Carries one debug line to OnDebug subscribers.
    /// </summary>
    public class DebugEventArgs : EventArgs
    {
        private string m_DebugText;

        public DebugEventArgs(string DebugText)
        {
            m_DebugText = DebugText;
        }

        public string DebugText
        {
            get { return m_DebugText; }
        }
    }
}
