namespace DALIUDPData
{
    /// <summary>
    /// The value of an external timer action: the zero-based timer number, shown one-based as
    /// ActionCollection offers it, so 0 gives TIMER:01.
    /// </summary>
    public class ExternalTimer
    {
        private byte m_Timer;

        public void Prime(byte value)
        {
            m_Timer = value;
        }

        public override string ToString()
        {
            return "TIMER:" + (m_Timer + 1).ToString("00");
        }
    }
}
