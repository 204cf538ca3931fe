using System;

namespace DALIUDPData
{
    /// <summary>
    /// A system record (trace type 4) in the plain form: its values in hex.
    /// </summary>
    class TraceSystem : TraceBase
    {
        public override string ToString()
        {
            return FormatLine("SYSTEM", 0);
        }
    }
}
