using System;

namespace DALIUDPData
{
    /// <summary>
    /// An input record (trace type 5) in the plain form: the input number, shown like a group
    /// record's input event, then the other values in hex.
    /// </summary>
    class TraceInput : TraceBase
    {
        public override string ToString()
        {
            if (m_ParamCount == 0)
            {
                return FormatLine("INPUT", 0);
            }

            return FormatLine("INPUT:" + m_Params[0].ToString("00"), 1);
        }
    }
}
