using System;

using Dali.Common;
using Dali.Data;
using Dali.Logic;
using DrameDex;

namespace RenleLio
{
    /// <summary>
    /// Queries the DALI devices of one line of a line controller through its socket (m_DaliSkt,
    /// whose Loop selects the line). A standard query goes to the short address and answers
    /// status, value and one spare byte. An enhanced query, for an extended control device (ECD),
    /// is the same command sent right after ENABLE DEVICE TYPE 0xB5; the device answers an SCI
    /// message: header 0x51, error (0x01 not found, 0x02 error, 0x03 pending) and value.
    /// Settings an ECD keeps (its active profile, a sensor's legacy mode) are written and read in
    /// its memory banks (WriteMemory, ReadMemory); address 255 broadcasts a write to every ECD.
    /// </summary>
    public class Comms
    {
        public const byte ENHANCED_DEVICE_TYPE = 0xB5;
        public const byte CMD_ENABLE_DEVICE_TYPE = 0xC1;
        public const byte CMD_DATA_TRANSFER_REGISTER1 = 0xC3;
        public const byte CMD_READ_MEMORY_LOCATION = 0xC5;
        public const byte CMD_ENABLE_WRITE_MEMORY = 0x81;
        public const byte CMD_WRITE_MEMORY_LOCATION = 0xC7;
        public const byte SCI_MESSAGE = 0x51;

        /// <summary>
        /// The application extended queries of an ECD (device type 0xB5).
        /// </summary>
        public const byte CMD_QUERY_SWITCH_COUNT = 0xF0;
        public const byte CMD_QUERY_SLAVE_TYPE = 0xF1;
        public const byte CMD_QUERY_VERSION_EXTENDED = 0xF2;
        public const byte CMD_QUERY_FIRMWARE_LOW = 0xF3;
        public const byte CMD_QUERY_FIRMWARE_HIGH = 0xF4;

        /// <summary>
        /// The lux level a sensor ECD measures, 0 to 65535, in two application extended queries:
        /// 0xF5 answers its low byte and 0xF6 its high byte, each as the value of an SCI message.
        /// </summary>
        public const byte CMD_QUERY_LUX_LOW = 0xF5;
        public const byte CMD_QUERY_LUX_HIGH = 0xF6;

        /// <summary>
        /// The GTIN is bytes 3 to 8 of memory bank 0, most significant first.
        /// </summary>
        private const int GTIN_LOCATION = 3;
        private const int GTIN_LENGTH = 6;

        /// <summary>
        /// The active profile of an ECD (0 to 3) is location 0 of memory bank 10, the bank after
        /// the four sensor banks (Dali.Logic.ECDSettingsMemory).
        /// </summary>
        private const byte PROFILE_BANK = 10;
        private const byte PROFILE_LOCATION = 0;
        private const int SENSOR_BANKS = 4;

        public DaliSocket m_DaliSkt;

        public bool IsConnected()
        {
            return m_DaliSkt != null && m_DaliSkt.IsOpen();
        }

        public bool Connect()
        {
            return m_DaliSkt != null && m_DaliSkt.Open();
        }

        public void Disconnect()
        {
            if (m_DaliSkt != null)
            {
                m_DaliSkt.Close();
            }
        }

        /// <summary>
        /// QUERY STATUS of the device; the reply as it came (three zero bytes when none came).
        /// </summary>
        public byte[] QueryBallastExtended(byte address, bool enhanced)
        {
            return Query(address, DaliSocket.CMD_QUERY_STATUS, enhanced);
        }

        /// <summary>
        /// Whether an enhanced device answers at the address.
        /// </summary>
        public bool QueryAddressEnhanced(byte address)
        {
            byte[] data = Query(address, DaliSocket.CMD_QUERY_STATUS, true);
            return data[0] == SCI_MESSAGE && data[1] == 0;
        }

        public byte QueryEnhancedDeviceType(byte address, bool enhanced, out byte[] data)
        {
            data = Query(address, DaliSocket.CMD_QUERY_DEVICETYPE, enhanced);
            return Value(data, enhanced);
        }

        public byte QuerySwitchCount(byte address, bool enhanced, out byte[] data)
        {
            data = Query(address, CMD_QUERY_SWITCH_COUNT, enhanced);
            return Value(data, enhanced);
        }

        public byte QueryEnhancedSlaveType(byte address, out byte[] data)
        {
            data = Query(address, CMD_QUERY_SLAVE_TYPE, true);
            return Value(data, true);
        }

        public byte QueryEnhancedVersionNumber(byte address, bool enhanced, out byte[] data)
        {
            data = Query(address, DaliSocket.CMD_QUERY_VERSIONNUMBER, enhanced);
            return Value(data, enhanced);
        }

        /// <summary>
        /// The device's membership of groups 0 to 7, one bit each.
        /// </summary>
        public byte QueryEnhancedGroupLower(byte address, bool enhanced, out byte[] data)
        {
            data = Query(address, DaliSocket.CMD_QUERY_GROUPS0_7, enhanced);
            return Value(data, enhanced);
        }

        /// <summary>
        /// The device's membership of groups 8 to 15, one bit each.
        /// </summary>
        public byte QueryEnhancedGroupUpper(byte address, bool enhanced, out byte[] data)
        {
            data = Query(address, DaliSocket.CMD_QUERY_GROUPS8_15, enhanced);
            return Value(data, enhanced);
        }

        /// <summary>
        /// The firmware version of an enhanced device, in two bytes.
        /// </summary>
        public void GetVersion(byte address, out byte lowByte, out byte highByte)
        {
            lowByte = Value(Query(address, CMD_QUERY_FIRMWARE_LOW, true), true);
            highByte = Value(Query(address, CMD_QUERY_FIRMWARE_HIGH, true), true);
        }

        public byte GetVersionExtended(byte address)
        {
            return Value(Query(address, CMD_QUERY_VERSION_EXTENDED, true), true);
        }

        /// <summary>
        /// The lux level of a sensor (high byte * 256 + low byte); null when either query is not
        /// answered.
        /// </summary>
        public int? QueryLuxLevel(byte address)
        {
            byte[] low = Query(address, CMD_QUERY_LUX_LOW, true);
            byte[] high = Query(address, CMD_QUERY_LUX_HIGH, true);
            if (!IsAnswer(low) || !IsAnswer(high))
            {
                return null;
            }

            return (high[2] << 8) + low[2];
        }

        /// <summary>
        /// The GTIN of an enhanced device, read from memory bank 0; null when it does not answer.
        /// </summary>
        public int? QueryGTIN(byte address)
        {
            long gtin = 0;
            for (int i = 0; i < GTIN_LENGTH; i++)
            {
                byte[] data;
                m_DaliSkt.DaliSend(DaliSocket.AT_COMMAND, DaliSocket.CMD_DATA_TRANSFER_REGISTER, true, (byte)(GTIN_LOCATION + i), out data);
                m_DaliSkt.DaliSend(DaliSocket.AT_COMMAND, CMD_DATA_TRANSFER_REGISTER1, true, 0, out data);
                data = Query(address, CMD_READ_MEMORY_LOCATION, true);
                if (data[0] != SCI_MESSAGE || data[1] != 0)
                {
                    return null;
                }
                gtin = (gtin << 8) + data[2];
            }

            return (int)gtin;
        }

        /// <summary>
        /// Reads length bytes of an enhanced device's memory bank from a location (DTR1 = bank, DTR
        /// = location, then READ MEMORY LOCATION, which moves DTR on); null when a byte is not
        /// answered.
        /// </summary>
        public byte[] ReadMemory(byte address, byte bank, byte location, int length)
        {
            byte[] data;
            m_DaliSkt.DaliSend(DaliSocket.AT_COMMAND, CMD_DATA_TRANSFER_REGISTER1, true, bank, out data);
            m_DaliSkt.DaliSend(DaliSocket.AT_COMMAND, DaliSocket.CMD_DATA_TRANSFER_REGISTER, true, location, out data);
            byte[] values = new byte[length];
            for (int i = 0; i < length; i++)
            {
                data = Query(address, CMD_READ_MEMORY_LOCATION, true);
                if (!IsAnswer(data))
                {
                    return null;
                }
                values[i] = data[2];
            }
            return values;
        }

        /// <summary>
        /// Writes bytes into an enhanced device's memory bank from a location: DTR1 = bank, DTR =
        /// location, ENABLE WRITE MEMORY (sent twice) to the device, then one WRITE MEMORY LOCATION
        /// per byte, which the device answers with the byte written. False when a byte is not
        /// answered so.
        /// </summary>
        public bool WriteMemory(byte address, byte bank, byte location, byte[] values)
        {
            byte[] data;
            m_DaliSkt.DaliSend(DaliSocket.AT_COMMAND, CMD_DATA_TRANSFER_REGISTER1, true, bank, out data);
            m_DaliSkt.DaliSend(DaliSocket.AT_COMMAND, DaliSocket.CMD_DATA_TRANSFER_REGISTER, true, location, out data);
            m_DaliSkt.DaliSend(DaliSocket.AT_COMMAND, CMD_ENABLE_DEVICE_TYPE, true, ENHANCED_DEVICE_TYPE, out data);
            m_DaliSkt.DaliSendEx(DaliSocket.AT_BALLAST, address, false, CMD_ENABLE_WRITE_MEMORY, true, out data);
            foreach (byte value in values)
            {
                m_DaliSkt.DaliSend(DaliSocket.AT_COMMAND, CMD_WRITE_MEMORY_LOCATION, true, value, out data);
                if (data == null || (data[0] & 0x03) != 1 || data[1] != value)
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Makes a profile (0 to 3) the active profile of the ECD at the address.
        /// </summary>
        public void ProfileSet(byte address, byte profile)
        {
            if (!WriteMemory(address, PROFILE_BANK, PROFILE_LOCATION, new[] { profile }))
            {
                throw new DaliException(string.Format("The device {0} did not store profile {1}.", address, profile));
            }
        }

        /// <summary>
        /// The active profile (0 to 3) of the ECD at the address.
        /// </summary>
        public byte ProfileGet(byte address)
        {
            byte[] values = ReadMemory(address, PROFILE_BANK, PROFILE_LOCATION, 1);
            if (values == null)
            {
                throw new DaliException(string.Format("The device {0} did not answer its profile.", address));
            }
            return values[0];
        }

        /// <summary>
        /// Writes the legacy mode (1 on, 0 off) of every sensor of the ECD at the address (255:
        /// every ECD on the line) in its sensors' memory banks, at the last location of the layout
        /// ECDSensorManager reads (IsLegacyMode).
        /// A device answers for the sensors it has; it fails when no sensor bank is written.
        /// </summary>
        public void SensorLegacyModeWrite(byte address, byte value)
        {
            byte location = (byte)(ECDSensorManager.Memory.Length - 1);
            bool written = false;
            for (int i = 0; i < SENSOR_BANKS; i++)
            {
                written |= WriteMemory(address, (byte)(ECDSettingsMemory<ECDSensor>.FirstSensorBank + i), location, new[] { value });
            }
            if (!written)
            {
                throw new DaliException(string.Format("The legacy mode of device {0} was not written.", address));
            }
        }

        private byte[] Query(byte address, byte command, bool enhanced)
        {
            byte[] data;
            if (enhanced)
            {
                m_DaliSkt.DaliSend(DaliSocket.AT_COMMAND, CMD_ENABLE_DEVICE_TYPE, true, ENHANCED_DEVICE_TYPE, out data);
            }
            m_DaliSkt.DaliSendEx(DaliSocket.AT_BALLAST, address, false, command, false, out data);
            return data;
        }

        /// <summary>
        /// Whether an enhanced reply is an SCI message without error.
        /// </summary>
        private static bool IsAnswer(byte[] data)
        {
            return data != null && data[0] == SCI_MESSAGE && data[1] == 0;
        }

        private static byte Value(byte[] data, bool enhanced)
        {
            return enhanced ? data[2] : data[1];
        }
    }
}
