using System;
using Dali.Data;

namespace DALIUDPData
{
    /// <summary>
    /// A message record (trace type 8): its data is text, saved in the notes of the trace history
    /// and shown as it came.
    /// </summary>
    class TraceMsg : TraceBase
    {
        /// <summary>
        /// Notes is NChar(50), which rejects longer text.
        /// </summary>
        const int MaxNotes = 50;

        string m_Text = string.Empty;

        /// <summary>
        /// Trailing NULs and blanks of a padded datagram are not part of the text.
        /// </summary>
        public override void Prime(DateTime timeStamp, int PanelID, int TransID, int TraceType, string Data)
        {
            m_TimeStamp = timeStamp;
            m_PanelID = PanelID;
            m_TransID = TransID;
            m_TraceType = TraceType;
            m_Text = Data.TrimEnd('\0', ' ', '\r', '\n');
        }

        public override void Save(TraceHistory db)
        {
            string notes = m_Text.Length > MaxNotes ? m_Text.Substring(0, MaxNotes) : m_Text;
            db.InsertTrace(m_TimeStamp, m_PanelID, m_TransID, m_TraceType, 0, 0, 0, 0, 0, 0, 0, notes);
        }

        public override string ToString()
        {
            return FormatLine("MSG:" + m_Text, 0);
        }
    }
}
