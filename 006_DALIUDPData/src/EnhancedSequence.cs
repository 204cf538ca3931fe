namespace DALIUDPData
{
    /// <summary>
    /// The value of an enhanced sequence action, laid out as ActionCollection offers it: bit 7
    /// picks EPB, bits 5 and 6 the sequence and bits 0 to 4 the device, so 160 gives
    /// "EPB:00 SEQ 2".
    /// </summary>
    public class EnhancedSequence
    {
        private byte m_Value;

        public void Prime(byte value)
        {
            m_Value = value;
        }

        public override string ToString()
        {
            string side = (m_Value & 0x80) == 0 ? "EPA" : "EPB";
            int seq = ((m_Value & 0x7F) / 32) + 1;
            return side + ":" + (m_Value % 32).ToString("00") + " SEQ " + seq.ToString();
        }
    }
}
