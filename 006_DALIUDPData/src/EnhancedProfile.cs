namespace DALIUDPData
{
    /// <summary>
    /// The value of an enhanced profile action, laid out as ActionCollection offers it: EPA
    /// devices 0 to 31, EPB devices 32 to 63, so 37 gives "EPB:05 Device".
    /// </summary>
    public class EnhancedProfile
    {
        private byte m_Value;

        public void Prime(byte value)
        {
            m_Value = value;
        }

        public override string ToString()
        {
            return FormatDevice(m_Value) + " Device";
        }

        internal static string FormatDevice(byte value)
        {
            string side = (value & 0x20) == 0 ? "EPA" : "EPB";
            return side + ":" + (value % 32).ToString("00");
        }
    }
}
