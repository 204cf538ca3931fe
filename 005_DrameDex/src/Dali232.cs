namespace DaliComm
{
    using System;
    using System.IO.Ports;

    /// <summary>
    /// The serial twin of DrameDex.DaliSocket: sends DALI frames to a DALI interface on a serial
    /// port, which DaliSocket uses instead of TCP when its SerialPort flag is set.
    /// A frame is the DALI address byte, the command byte and a repeat flag (0 or 1); the
    /// interface answers three bytes, as the line controller does: status, value and one spare.
    /// </summary>
    public class Dali232 : IDisposable
    {
        private readonly SerialPort _Port;

        public Dali232(string portName)
        {
            _Port = new SerialPort(portName, 9600, Parity.None, 8, StopBits.One) { ReadTimeout = 1000, WriteTimeout = 1000 };
        }

        /// <summary>
        /// Sends one DALI command; AddrType is 0 broadcast, 1 group, 2 short address or 3 special
        /// command (Addr is then the command and Cmd its data). Returns 1 when a reply came.
        /// </summary>
        public uint DaliSend(byte AddrType, byte Addr, bool Direct, byte Cmd, out byte[] btMsg)
        {
            bool repeat = !Direct && AddrType != 3 && ((Cmd >= 32 && Cmd <= 128) || (Cmd >= 224 && Cmd <= 240));
            return DaliSendEx(AddrType, Addr, Direct, Cmd, repeat, out btMsg);
        }

        public uint DaliSendEx(byte AddrType, byte Addr, bool Direct, byte Cmd, bool bForceRepeat, out byte[] btMsg)
        {
            btMsg = new byte[3];
            byte address = AddrType == 3 ? Addr
                : (byte)((AddrType == 0 ? 0xFE : (Addr << 1) + (AddrType == 1 ? 0x80 : 0)) + (Direct ? 0 : 1));
            try
            {
                lock (_Port)
                {
                    if (!_Port.IsOpen)
                    {
                        _Port.Open();
                    }

                    _Port.Write(new byte[] { address, Cmd, (byte)(bForceRepeat ? 1 : 0) }, 0, 3);
                    for (int i = 0; i < btMsg.Length; i++)
                    {
                        btMsg[i] = (byte)_Port.ReadByte();
                    }
                }
                return 1;
            }
            catch (Exception)
            {
                return 0;
            }
        }

        public void Dispose()
        {
            _Port.Dispose();
        }
    }
}
