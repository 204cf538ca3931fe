/*
 * Carries one line of rendered trace text to handlers of the trace text event; the parameterless
 * constructor starts with an empty string.
 */
using System;
using System.Net.Sockets;

namespace DALIUDPData
{
    public class TraceTextEventArgs : EventArgs
    {
        private string m_TraceText;

        public TraceTextEventArgs()
        {
            m_TraceText = string.Empty;
        }
    
        public TraceTextEventArgs(string TraceText)
        {
            m_TraceText = TraceText;
        }
    
        public string TraceText
        {
            get { return m_TraceText; }
            set { m_TraceText = value; }
        }
    }

    public delegate void TraceTextEventHandler(object sender, TraceTextEventArgs e);
}
