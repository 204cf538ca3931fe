using System;

namespace DALIUDPData
{
    /// <summary>
    /// An output record (trace type 7) in the plain form: the output number, then the other
    /// values in hex.
    /// </summary>
    class TraceOutput : TraceBase
    {
        public override string ToString()
        {
            if (m_ParamCount == 0)
            {
                return FormatLine("OUTPUT", 0);
            }

            return FormatLine("OUTPUT:" + m_Params[0].ToString("00"), 1);
        }
    }
}
