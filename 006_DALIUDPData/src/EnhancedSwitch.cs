namespace DALIUDPData
{
    /// <summary>
    /// The value of an enhanced switch action, laid out as ActionCollection offers it: eight
    /// blocks of 32 devices, EPA switches 1 to 4 then EPB switches 1 to 4, so 165 gives
    /// "EPB:05 Switch 2".
    /// </summary>
    public class EnhancedSwitch
    {
        private byte m_Value;

        public void Prime(byte value)
        {
            m_Value = value;
        }

        public override string ToString()
        {
            int block = m_Value / 32;
            string side = block < 4 ? "EPA" : "EPB";
            return side + ":" + (m_Value % 32).ToString("00") + " Switch " + ((block % 4) + 1).ToString();
        }
    }
}
