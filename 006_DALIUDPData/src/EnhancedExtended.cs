namespace DALIUDPData
{
    /// <summary>
    /// The value of an enhanced extended action, which shares the enhanced profile's device
    /// list (ActionCollection): 5 gives "EPA:05 Device".
    /// </summary>
    public class EnhancedExtended
    {
        private byte m_Value;

        public void Prime(byte value)
        {
            m_Value = value;
        }

        public override string ToString()
        {
            return EnhancedProfile.FormatDevice(m_Value) + " Device";
        }
    }
}
