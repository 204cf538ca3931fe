namespace DrameDex
{
    using System.Globalization;

    /// <summary>
    /// The state of one group (glue) of a controller, as ReadGroups reads it: two hex digits of
    /// status (0x80 enabled, 0x01 on, 0x02 occupied, 0x04 overridden) and two of timer.
    /// </summary>
    public class GroupInfo
    {
        public bool Enabled { get; private set; }

        public bool IsOn { get; private set; }

        public bool IsOccupied { get; private set; }

        public bool IsOverriden { get; private set; }

        /// <summary>
        /// The group's timer value.
        /// </summary>
        public short Timer { get; private set; }

        /// <summary>
        /// Reads four hex characters: status, then timer. "8105" is an enabled group that is on
        /// with timer 5.
        /// </summary>
        public void Prime(string statusAndTimer)
        {
            byte status = byte.Parse(statusAndTimer.Substring(0, 2), NumberStyles.HexNumber);
            Enabled = (status & 0x80) == 0x80;
            IsOn = (status & 0x01) == 0x01;
            IsOccupied = (status & 0x02) == 0x02;
            IsOverriden = (status & 0x04) == 0x04;
            Timer = short.Parse(statusAndTimer.Substring(2, 2), NumberStyles.HexNumber);
        }
    }
}
