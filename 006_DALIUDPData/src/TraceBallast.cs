using System;

namespace DALIUDPData
{
    /// <summary>
    /// A ballast record (trace type 6) in the plain form: the loop and the ballast address, as a
    /// group record leads with them, then the other values in hex.
    /// </summary>
    class TraceBallast : TraceBase
    {
        public override string ToString()
        {
            if (m_ParamCount < 2)
            {
                return FormatLine("BALLAST", 0);
            }

            return FormatLine(FormatLoop(m_Params[0]) + " BALLAST:" + m_Params[1].ToString("000"), 2);
        }
    }
}
