using System;

namespace DALIUDPData
{
    /// <summary>
    /// A timer record (trace type 3) in the plain form: the timer number, shown like a group
    /// record's timer event, then the other values in hex.
    /// </summary>
    class TraceTimer : TraceBase
    {
        public override string ToString()
        {
            if (m_ParamCount == 0)
            {
                return FormatLine("TIMER", 0);
            }

            return FormatLine("TIMER:" + m_Params[0].ToString("000"), 1);
        }
    }
}
