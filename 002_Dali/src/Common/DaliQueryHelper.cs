/*
 * Wraps a RenleLio.Comms link to query DALI devices on one selected line at a time, keeping a
 * separate interface status for each line. Every bus operation first goes through
 * EnsureConnectivity, which reconnects and sends a status query when the active line's status is
 * unknown or lost, and throws DaliNetworkException when the line still isn't usable. Send and its
 * retries sit under QueryCommand, QueryBallast and the scan helpers, and QueryData combines these
 * to fill in a Point for one address. UpdateLine moves the socket and the status lookup to another
 * line together. Static helpers at the end turn raw status, arc level and fade values into text.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Lorsalix.App.Common;
using Dali.Data;
using Lorsalix.App.Common.Loggers;
using System.Threading;
using DrameDex;
using RenleLio;

namespace Dali.Common
{
    public class DaliQueryHelper
    {
        public RenleLio.Comms DaliComms
        {
            get;
            protected set;
        }

        public DaliLine ActiveLine
        {
            get;
            protected set;
        }

        /// <summary>
        /// Reads and writes the status held for ActiveLine in _CommStatuses, so each line keeps its
        /// own result. A line that was never tested reads as Unknown, which makes
        /// EnsureConnectivity run a test on it.
        /// </summary>
        public DaliCommStatus ActiveLineCommStatus
        {
            get
            {
                if (_CommStatuses.ContainsKey(ActiveLine))
                {
                    return _CommStatuses[ActiveLine];
                }
                return DaliCommStatus.Unknown;
            }
            protected set
            {
                if (!_CommStatuses.ContainsKey(ActiveLine))
                {
                    _CommStatuses.Add(ActiveLine, DaliCommStatus.Unknown);
                }

                _CommStatuses[ActiveLine] = value;
            }
        }

        /// <summary>
        /// Keyed by line; entries are added only through the ActiveLineCommStatus setter.
        /// </summary>
        protected IDictionary<DaliLine, DaliCommStatus> _CommStatuses;

        /// <summary>
        /// Set only while TestConnection runs. Its test query goes through Send, which calls
        /// EnsureConnectivity again, and this flag makes that inner call return at once instead of
        /// recursing.
        /// </summary>
        private bool _IsTestingConnection;

        public DaliQueryHelper(RenleLio.Comms comms)
        {
            DaliComms = comms;

            // The dictionary and ActiveLine must exist before the status setter below runs, since
            // that setter looks up ActiveLine in the dictionary and adds it there.
            _CommStatuses = new Dictionary<DaliLine, DaliCommStatus>();
            ActiveLine = DaliLine.Line0;
            ActiveLineCommStatus = DaliCommStatus.Unknown;
        }

        /// <summary>
        /// Points the socket's Loop at the line and makes it the active line. Returns false and
        /// leaves ActiveLine unchanged when there is no comms object or socket. The line's stored
        /// status is kept, so while the link stays up a line already known to be connected is not
        /// tested again.
        /// </summary>
        public bool UpdateLine(DaliLine line)
        {
            if (DaliComms != null && DaliComms.m_DaliSkt != null)
            {
                DaliComms.m_DaliSkt.Loop = (byte)line;
                ActiveLine = line;
                return true;
            }
            return false;
        }

        public void EnsureConnectivity()
        {
            if (!_IsTestingConnection)
            {
                if (DaliComms != null)
                {
                    // Reconnect path, taken when the link is down or the active line last tested
                    // as NoInterface.
                    if (!DaliComms.IsConnected() || ActiveLineCommStatus == DaliCommStatus.NoInterface)
                    {
                        AppLoggerService.DefaultService.Debug(string.Format("Checking connection. Comms Status: '{0}'.", ActiveLineCommStatus));

                        // A NoInterface link is dropped first so that Connect starts from a fresh
                        // connection.
                        if (ActiveLineCommStatus == DaliCommStatus.NoInterface)
                        {
                            AppLoggerService.DefaultService.Debug("NoInterface! Trying to disconnect before reconnecting.");
                            DaliComms.Disconnect();
                        }

                        AppLoggerService.DefaultService.Debug("Connecting..");
                        DaliComms.Connect();

                        if (DaliComms.IsConnected())
                        {
                            AppLoggerService.DefaultService.Debug("Connected. Testing connection..");
                            TestConnection();
                        }
                        else
                        {
                            // Connect did not bring the link up; the stored status is left as it
                            // was.
                            throw new DaliNetworkException(DaliCommStatus.NoCommunication);
                        }
                    }
                    else if (ActiveLineCommStatus == DaliCommStatus.Unknown)
                    {
                        // The link is up but this line has not been tested yet, for example right
                        // after UpdateLine moves to a new line.
                        TestConnection();
                    }
                }
                
                // Runs after any test, and also when DaliComms is null. For example, a fresh
                // helper with null comms still has Unknown status and throws here with Unknown.
                if (!IsConnected(ActiveLineCommStatus))
                {
                    throw new DaliNetworkException(ActiveLineCommStatus);
                }
            }
        }

        /// <summary>
        /// Sends Query Status to short address 0 with up to three tries, then stores the interface
        /// type parsed from the reply as the active line's status.
        /// </summary>
        private void TestConnection()
        {
            _IsTestingConnection = true;

            try
            {
                AppLoggerService.DefaultService.Debug("Sending test message..");

                byte[] statusMsg;
                // DALI Query Status
                Send((byte)DaliAddressType.Short, 0, false, 0x90, out statusMsg, false, 3);

                // The result is stored only if the socket still targets the active line, so a
                // reply is never credited to a line the socket no longer points at.
                if (DaliComms != null && DaliComms.m_DaliSkt != null && DaliComms.m_DaliSkt.Loop == (byte)ActiveLine)
                {
                    ActiveLineCommStatus = ParseCommsType(statusMsg);

                    AppLoggerService.DefaultService.Debug(string.Format("Test message returns: '{0}'.", ActiveLineCommStatus));
                }
                else
                {
                    AppLoggerService.DefaultService.Debug(string.Format("WARNING: Test message invalid!"));
                }
            }
            finally
            {
                // Cleared also when the send throws, or EnsureConnectivity would skip every later
                // reconnect and test.
                _IsTestingConnection = false;
            }
        }

        /// <summary>
        /// Calls DaliHelper.GetComms for the controller and line and discards its result. It then
        /// queries through this helper's own DaliComms and active line.
        /// </summary>
        public bool QueryAddressAvailable(ControllerInfo controller, DaliLine line, byte address, bool extended)
        {
            DaliHelper.GetComms(controller, line, true);
            return QueryAddressAvailable(address, extended);
        }

        /// <summary>
        /// Extended addresses ask DaliComms directly. Standard ones send command 0x91 through
        /// QueryCommand, which yields 0xFF either for an Unknown result code or for an Ok reply
        /// whose data byte is 0xFF; that value counts as available.
        /// </summary>
        public bool QueryAddressAvailable(byte address, bool extended)
        {
            EnsureConnectivity();

            if (extended)
            {
                return DaliComms.QueryAddressEnhanced(address);
            }
            byte status = QueryCommand(address, 0x91);
            return status == 0xFF;
        }

        /// <summary>
        /// Returns the first short address after lastAddress whose ballast query is not Ok, or 0xFF
        /// when none is found up to 0x3F. A lastAddress of 0xFF starts the scan at 0 and 5 starts
        /// it at 6; 0x3F or above finds nothing and returns 0xFF.
        /// </summary>
        public byte NextShortAddress(byte lastAddress, bool extended)
        {
            EnsureConnectivity();

            byte firstAddress = (lastAddress == 0xFF) ? (byte)0 : (byte)(lastAddress + 1);

            // 64 short addresses to check...
            for (byte i = firstAddress; i <= 0x3F; i++)
            {
                byte[] result;
                DaliQueryResult qr;
                if (extended)
                {
                    qr = QueryBallastExtended(i, out result);
                }
                else
                {
                    qr = QueryBallast(i, out result);
                }
                if (qr != DaliQueryResult.Ok)
                {
                    return i;
                }
            }
            return 0xFF;
        }

        /// <summary>
        /// Same scan, but addresses listed in exceptions are skipped without a query, and the scan
        /// runs through 0xFE instead of stopping at 0x3F. exceptions must not be null, since All is
        /// called on it.
        /// </summary>
        public byte NextShortAddress(byte lastAddress, bool extended, IList<byte> exceptions)
        {
            EnsureConnectivity();

            byte firstAddress = (lastAddress == 0xFF) ? (byte)0 : (byte)(lastAddress + 1);

            // 64 short addresses to check...
            byte startAddress = firstAddress;
            while (startAddress < 0xFF)
            {
                if (exceptions.All(exceptionAddress => exceptionAddress != startAddress))
                {
                    byte[] result;
                    DaliQueryResult qr;

                    if (extended)
                    {
                        qr = QueryBallastExtended(startAddress, out result);
                    }
                    else
                    {
                        qr = QueryBallast(startAddress, out result);
                    }

                    if (qr != DaliQueryResult.Ok)
                    {
                        return startAddress;
                    }
                }
                startAddress++;
            }
            return 0xFF;
        }

        /// <summary>
        /// Convenience overload that discards the reply bytes.
        /// </summary>
        public DaliQueryResult Send(byte addressType, byte address, bool direct, byte command, bool repeat=false, int retry=3)
        {
            byte[] response;
            return Send(addressType, address, direct, command, out response, repeat, retry);
        }

        /// <summary>
        /// Sends one frame up to retry times and stops at the first non-empty reply. A first reply
        /// byte of 0 gives NoReply; otherwise the code from BitwiseHelper.Truncate(data[0], 2) is
        /// cast to DaliQueryResult. With retry 0 nothing is sent, and the result is NoReply with
        /// data null. If every try comes back empty, NoReply is returned with the last data seen.
        /// </summary>
        public DaliQueryResult Send(byte addressType, byte address, bool direct, byte command, out byte[] data, bool repeat = false, int retry = 3)
        {
            EnsureConnectivity();

            // Current Status...
            DaliQueryResult queryResult = DaliQueryResult.NoReply;
            data = null;

            // Send standard Ballast command...
            bool success = false;
            int sentTimes = 0;
            while (sentTimes++ < retry && !success)
            {
                // data is overwritten on each try, so the caller sees only the bytes from the last
                // attempt.
                DaliComms.m_DaliSkt.DaliSendEx(addressType, address, direct, command, repeat, out data);

                // If data returned
                if (data != null && data.Length > 0)
                {
                    success = true;
                    if (data[0] == 0)
                    {
                        queryResult = DaliQueryResult.NoReply;
                    }
                    else
                    {
                        byte queryResultCode = (byte)BitwiseHelper.Truncate(data[0], 2);
                        queryResult = (DaliQueryResult)queryResultCode;
                    }
                }
            }

            return queryResult;
        }

        /// <summary>
        /// Queries through DaliComms.QueryBallastExtended and classifies the returned bytes with
        /// PrimeQueryResult.
        /// </summary>
        public DaliQueryResult QueryBallastExtended(byte address, out byte[] data)
        {
            EnsureConnectivity();

            data = DaliComms.QueryBallastExtended(address, true);

            DaliQueryResult result =  PrimeQueryResult(data);

            AppLoggerService.DefaultService.Debug(string.Format("Query enhanced address {0:00}: {1}.", address, result));
            return result;
        }

        /// <summary>
        /// Standard counterpart: sends 0x91 to the short address through Send but classifies the
        /// reply with PrimeQueryResult. So a null reply reads as Failed here, even though Send
        /// itself reports NoReply for it.
        /// </summary>
        public DaliQueryResult QueryBallast(byte address, out byte[] data)
        {
            Send((byte)DaliAddressType.Short, address, false, 0x91, out data, false, 3);

            var result = PrimeQueryResult(data);
            AppLoggerService.DefaultService.Debug(string.Format("Query address {0:00}: {1}.", address, result));
            return result;
        }

        /// <summary>
        /// Classifies raw reply bytes: null gives Failed, an empty array NoReply, a first byte of 0
        /// Mask, and anything else the result code from BitwiseHelper.Truncate(data[0], 2). This
        /// differs from Send, where a zero first byte means NoReply.
        /// </summary>
        private DaliQueryResult PrimeQueryResult(byte[] data)
        {
            var result = DaliQueryResult.NoReply;
            if (data == null)
            {
                result = DaliQueryResult.Failed;
            }
            else if (data.Length > 0)
            {
                if (data[0] == 0)
                {
                    result = DaliQueryResult.Mask;
                }
                else
                {
                    byte queryResultCode = (byte)BitwiseHelper.Truncate(data[0], 2);
                    result = (DaliQueryResult)queryResultCode;
                }
            }
            return result;
        }

        /// <summary>
        /// Picks the enhanced or standard scan. Both return the last query result and hand back a
        /// Point seeded with the controller's site and id, the address and the active line.
        /// </summary>
        public DaliQueryResult QueryData(ControllerInfo parentController, byte address, bool fastScan, bool versionExtendedScan, bool enhanced, out Point deviceFound)
        {
            if (enhanced)
            {
                return DoQueryDataEnhanced(parentController, address, fastScan, versionExtendedScan, out deviceFound);
            }
            return DoQueryData(parentController, address, fastScan, out deviceFound);
        }

        /// <summary>
        /// Runs up to three query passes. Failed or Mask records the second reply byte as
        /// DeviceStatus and tries again; NoReply also tries again; any other result goes to
        /// PrimeDeviceEnhanced. The loop ends when priming reports done, when a primed result is
        /// neither Failed nor Mask, or after three passes, with a 120 ms pause after each pass that
        /// did not set failed.
        /// </summary>
        private DaliQueryResult DoQueryDataEnhanced(ControllerInfo parentController, byte address, bool fastScan, bool versionExtendedScan, out Point deviceFound)
        {
            AppLoggerService.DefaultService.Debug("Scanning enhanced device..");

            EnsureConnectivity();
            
            deviceFound = new Point
            {
                SiteId = parentController.SiteId,
                ControllerId = parentController.ControllerId,
                Address = address,
                IsExtended = true,
                Line = (byte)ActiveLine
            };

            var queryResult = DaliQueryResult.NoReply;
            bool primed = false;
            bool failed = false;

            int attempts = 0;

            byte[] data;
            while ((!primed) && (attempts++ < 3) && !failed)
            {
                queryResult = QueryBallastExtended(address, out data);

                if (queryResult == DaliQueryResult.Failed || queryResult == DaliQueryResult.Mask)
                {
                    if (data != null && data.Length > 1)
                    {
                        deviceFound.DeviceStatus = data[1];
                    }
                }
                else if (queryResult != DaliQueryResult.NoReply)
                {
                    primed = PrimeDeviceEnhanced(address, fastScan, versionExtendedScan, deviceFound, ref queryResult);
                    failed = (queryResult != DaliQueryResult.Failed && queryResult != DaliQueryResult.Mask);
                }

                if (!failed)
                {
                    Thread.Sleep(120);
                }
            }
            return queryResult;
        }

        /// <summary>
        /// Same three-pass scan for standard devices, except that NoReply ends it at once with no
        /// pause. For example, if PrimeDevice reads type 0x03, it sets Failed and returns false, so
        /// failed stays false and the next pass queries again after 120 ms.
        /// </summary>
        private DaliQueryResult DoQueryData(ControllerInfo parentController, byte address, bool fastScan, out Point deviceFound)
        {
            AppLoggerService.DefaultService.Debug("Scanning non-enhanced device..");

            deviceFound = new Point
            {
                SiteId = parentController.SiteId,
                ControllerId = parentController.ControllerId,
                Address = address,
                IsExtended = false,
                Line = (byte)ActiveLine,
            };

            DaliQueryResult queryResult = DaliQueryResult.NoReply;
            bool primed = false;
            bool failed = false;

            int attempts = 0;

            byte[] data;
            while ((!primed) && (attempts++ < 3) && !failed)
            {
                queryResult = QueryBallast(address, out data);

                if (queryResult == DaliQueryResult.Failed || queryResult == DaliQueryResult.Mask)
                {
                    if (data != null && data.Length > 1)
                    {
                        deviceFound.DeviceStatus = data[1];
                    }
                }
                else if (queryResult == DaliQueryResult.NoReply)
                {
                    failed = true;
                }
                else
                {
                    primed = PrimeDevice(address, fastScan, deviceFound, ref queryResult);
                    failed = (queryResult != DaliQueryResult.Failed && queryResult != DaliQueryResult.Mask);
                }
                
                if (!failed)
                {
                    Thread.Sleep(120);
                }
            }

            return queryResult;
        }

        /// <summary>
        /// Fills the Point for an Ok result. An Unknown result counts as done with nothing read,
        /// and any other result returns false and is left unchanged.
        /// </summary>
        private bool PrimeDevice(byte address, bool fastScan, Point deviceFound, ref DaliQueryResult result)
        {
            bool done = false;

            switch (result)
            {
                case DaliQueryResult.Unknown:
                    done = true;
                    break;

                case DaliQueryResult.Ok:

                    // Device Type
                    byte type = QueryCommand(address, 0x99);
                    // QueryCommand returns 0xFF for an Unknown code and 0x03 for a Failed code, so
                    // these type values are treated as a failed read and the scan retries.
                    if (type == 0xFF || type == 0x03)
                    {
                        result = DaliQueryResult.Failed;
                        return false;
                    }
                    deviceFound.DeviceType = type;

                    // fastScan stops after the device type; the full scan adds firmware, status,
                    // groups and the serial number from bank 1.
                    if (!fastScan)
                    {
                        // Firmware Version
                        deviceFound.FirmwareRevision = QueryCommand(address, 0x97);
                        
                        // Latest Status
                        deviceFound.DALIStatus = QueryCommand(address, 0x90);

                        // Checked after DeviceType is stored above. An emergency device also gets
                        // its status through the device-type-specific query 0xFC.
                        if (deviceFound.Model == DeviceModel.Emergency)
                        {
                            deviceFound.DeviceStatus = ExtendedQuery(address, (byte)deviceFound.DeviceType, 0xFC);
                        }

                        deviceFound.Groups = MemberGroups(address);
                        deviceFound.SerialNumber = ReadSerialNum(address, 1);
                    }
                    
                    done = true;
                    break;
            }
            return done;
        }

        /// <summary>
        /// Enhanced counterpart of PrimeDevice. For the enhanced device type it also reads the
        /// switch count, the GTIN and, where ECDSwitch allows a slave switch for that model and
        /// GTIN, the slave type. The header check below only downgrades result to Failed; done is
        /// still true and the remaining reads still run.
        /// </summary>
        private bool PrimeDeviceEnhanced(byte address, bool fastScan, bool versionExtendedScan, Point deviceFound, ref DaliQueryResult result)
        {
            bool done = false;

            switch (result)
            {
                case DaliQueryResult.Unknown:
                    done = true;
                    break;

                case DaliQueryResult.Ok:

                    byte[] data;
                    deviceFound.DeviceType = DaliComms.QueryEnhancedDeviceType(address, true, out data);
                    if (deviceFound.DeviceType == Comms.ENHANCED_DEVICE_TYPE)
                    {
                        deviceFound.SwitchCount = DaliComms.QuerySwitchCount(address, true, out data);

                        deviceFound.gtin = DaliComms.QueryGTIN(address);
                        AppLoggerService.DefaultService.Trace(string.Format("GTIN for address {0}: {1}.", address, deviceFound.gtin));        

                        if (ECDSwitch.SupportSlaveSwitch(deviceFound.Model, deviceFound.gtin))
                        {
                            deviceFound.SlaveType = (short)DaliComms.QueryEnhancedSlaveType(address, out data);
                        }
                    }

                    // data here is the reply from the last of the reads above, which is the device
                    // type query when the type is not the enhanced one.
                    SCIHeader header;
                    SCIError error;
                    VerifyTransaction(data, out header, out error);

                    if (header != SCIHeader.SCIMessage)
                    {
                        result = DaliQueryResult.Failed;
                    }

                    if (!fastScan)
                    {
                        deviceFound.Version = DaliComms.QueryEnhancedVersionNumber(address, true, out data);
                        deviceFound.Groups = MemberGroupsEnhanced(address);

                        byte lowByte, highByte;
                        DaliComms.GetVersion(address, out lowByte, out highByte);
                        // The two bytes form one number, high byte first: high 2 and low 5 give 2
                        // × 256 + 5 = 517.
                        deviceFound.FirmwareRevision = (highByte << 8) + lowByte;
                    }
                    if (versionExtendedScan)
                    {
                        deviceFound.VersionExtended = (short)DaliComms.GetVersionExtended(address);
                    }

                    done = true;
                    break;
            }

            return done;
        }

        /// <summary>
        /// Needs more than two bytes: data[0] maps to a header and data[1] to an error. The result
        /// is false when the header is unrecognised or the error byte maps to SciReady. Shorter
        /// data yields SCINone and SciPending and returns true; data must not be null. Callers here
        /// use only the header.
        /// </summary>
        public bool VerifyTransaction(byte[] data, out SCIHeader header, out SCIError error)
        {
            bool ret = true;
            if (data.Length > 2)
            {
                ret = true;

                header = DetermineHeader(data[0]);
                error = DetermineError(data[1]);
                if ((header == SCIHeader.SCINone) || (error == SCIError.SciReady))
                {
                    ret = false;
                }
            }
            else
            {
                header = SCIHeader.SCINone;
                error = SCIError.SciPending;
            }
            return ret;
        }

        /// <summary>
        /// Combines the upper and lower group bytes into one 16-bit mask; for example, upper 0x01
        /// and lower 0x80 give 0x0180.
        /// </summary>
        private int MemberGroupsEnhanced(byte address)
        {
            EnsureConnectivity();

            byte memberGroupsLow, memberGroupsUp;
            byte[] data;
            memberGroupsLow = DaliComms.QueryEnhancedGroupLower(address, true, out data);
            memberGroupsUp = DaliComms.QueryEnhancedGroupUpper(address, true, out data);
            
            return (memberGroupsUp * 256) + memberGroupsLow;
        }

        /// <summary>
        /// Any header byte not listed maps to SCINone.
        /// </summary>
        protected SCIHeader DetermineHeader(byte headerData)
        {
            SCIHeader val;
            switch (headerData)
            {
                case 0x50:
                    val = SCIHeader.SCIDataDownload;
                    break;
                case 0x51:
                    val = SCIHeader.SCIMessage;
                    break;
                case 0x52:
                    val = SCIHeader.SCIComplete;
                    break;
                case 0x53:
                    val = SCIHeader.SCIAbort;
                    break;
                default:
                    val = SCIHeader.SCINone;
                    break;
            }
            return val;
        }

        /// <summary>
        /// Any byte other than 0x01 to 0x03, including 0x00, maps to SciReady.
        /// </summary>
        protected SCIError DetermineError(byte headerError)
        {
            SCIError val;
            switch (headerError)
            {
                case 0x01:
                    val = SCIError.SciNotFound;
                    break;
                case 0x02:
                    val = SCIError.SciError;
                    break;
                case 0x03:
                    val = SCIError.SciPending;
                    break;
                default:
                    val = SCIError.SciReady;
                    break;
            }
            return val;
        }

        /// <summary>
        /// Sends a query and turns the three-byte reply into one value: Ok gives the data byte,
        /// while Unknown, NoReply and Failed give 0xFF, 0x00 and 0x03. Any other code throws
        /// DaliNetworkException with Unknown. ValidateData also throws, with NoCommunication for a
        /// null reply and NoInterface for a reply of the wrong length.
        /// </summary>
        public byte QueryCommand(byte address, byte command)
        {
            byte[] data;
            Send((byte)DaliAddressType.Short, address, false, command, out data, false, 3);
            ValidateData(data);

            // Valid Data
            if (data.Length == 3)
            {
                // Track Status...
                byte queryResultCode = (byte)BitwiseHelper.Truncate(data[0], 2);
                DaliQueryResult queryResult = (DaliQueryResult)queryResultCode;

                switch (queryResult)
                {
                    case DaliQueryResult.Unknown:
                        return 0xFF;

                    case DaliQueryResult.Ok:
                        return data[1];

                    case DaliQueryResult.NoReply:
                        return 0x00;

                    case DaliQueryResult.Failed:
                        return 0x03;
                }                
            }

            throw new DaliNetworkException(DaliCommStatus.Unknown);
        }

        /// <summary>
        /// The enable-device-type frame for deviceType goes to the special address first, so that
        /// the following command is taken as device-type specific. Returns data[1] of the second
        /// reply after the length checks, without looking at its result code.
        /// </summary>
        public byte ExtendedQuery(byte address, byte deviceType, byte command)
        {
            byte[] data;
            Send((byte)DaliAddressType.Special, Comms.CMD_ENABLE_DEVICE_TYPE, false, deviceType, out data, false, 3);
            Send((byte)DaliAddressType.Short, address, false, command, out data, false, 3);
            ValidateData(data);
            return data[1];
        }

        /// <summary>
        /// Queries 0xC0 for the lower group byte and 0xC1 for the upper one, and joins them as
        /// upper × 256 + lower.
        /// </summary>
        public int MemberGroups(byte address)
        {
            byte lowGrpStatus = QueryCommand(address, 0xC0);
            byte upGrpStatus = QueryCommand(address, 0xC1);
            return upGrpStatus * 256 + lowGrpStatus;
        }

        /// <summary>
        /// Bank 0 starts at offset 0x0B and any other bank at 0x09. DTR0 and DTR1 are loaded with
        /// the offset and the bank, then four read-memory commands fill serial[offset] to
        /// serial[offset + 3]. A read that isn't Ok leaves its byte at 0. For example, bank 1 fills
        /// serial[9] to serial[12].
        /// </summary>
        public uint ReadSerialNum(byte address, byte bank)
        {
            byte[] data;
            byte[] serial = new byte[15];

            byte dtrOffset = (byte)(bank == 0 ? 0x0B : 0x09);

            // Set DTR0 to the starting address-offset of the Serial Number...
            Send((byte)DaliAddressType.Special, DaliSocket.CMD_DATA_TRANSFER_REGISTER, true, dtrOffset, out data, false, 3);

            // Set DTR1 to the bank ...
            Send((byte)DaliAddressType.Special, Comms.CMD_DATA_TRANSFER_REGISTER1, true, bank, out data, false, 3);
            for (byte i = dtrOffset; i <= (dtrOffset + 3); i++)
            {
                if(Send((byte)DaliAddressType.Short, address, false, Comms.CMD_READ_MEMORY_LOCATION, out data, false, 3) == DaliQueryResult.Ok)
                {
                    serial[i] = data[1];
                }
            }

            // BitConverter uses the machine's byte order; on little-endian hardware the first byte
            // read becomes the least significant.
            return BitConverter.ToUInt32(serial, dtrOffset);
        }

        /// <summary>
        /// Throws NoCommunication for a null reply and NoInterface for any length other than 3.
        /// </summary>
        private void ValidateData(byte[] data)
        {
            if (data == null)
            {
                throw new DaliNetworkException(DaliCommStatus.NoCommunication);
            }

            if (data.Length != 3)
            {
                throw new DaliNetworkException(DaliCommStatus.NoInterface);
            }
        }

        /// <summary>
        /// The top three bits of the first byte name the interface: data[0] of 0x45 masks to 0x40,
        /// which is SCI. 0x20 is RS232, 0x00 is NoInterface, and 0x60 and above are Generic. A null
        /// reply, or one that isn't three bytes long, is NoInterface.
        /// </summary>
        public static DaliCommStatus ParseCommsType(byte[] data)
        {
            if (data == null || data.Length != 3)
            {
                return DaliCommStatus.NoInterface;
            }
            byte interfaceType = (byte)(data[0] & 0xE0);
            switch (interfaceType)
            {
                case 0x00:
                    return DaliCommStatus.NoInterface;
                case 0x20:
                    return DaliCommStatus.RS232;
                case 0x40:
                    return DaliCommStatus.SCI;
                default:
                    return DaliCommStatus.Generic;
            }
        }

        /// <summary>
        /// Generic, RS232 and SCI count as connected, and Unknown, NoCommunication and NoInterface
        /// do not. Any other status value counts as connected.
        /// </summary>
        public static bool IsConnected(DaliCommStatus status)
        {
            switch (status)
            {
                case DaliCommStatus.Generic:
                case DaliCommStatus.RS232:
                case DaliCommStatus.SCI:
                    return true;
                case DaliCommStatus.Unknown:
                case DaliCommStatus.NoCommunication:
                case DaliCommStatus.NoInterface:
                    return false;
            }
            return true;
        }

        /// <summary>
        /// 0xFF shows maskText, 0xFE shows 100% and 0x00 shows 0%. Other levels follow the curve
        /// 10^((level − 1)/(253/3) − 1) percent, so level 1 gives 10^−1 = "0.100%". showValue
        /// appends the raw level in brackets.
        /// </summary>
        public static string GetArcLevelPercentage(byte arcLevel, bool showValue = false, string maskText = "-")
        {
            string ret;
            if (arcLevel == 0xFF)
            {
                ret = maskText;
            }
            else if(arcLevel == 0xFE)
            {
                ret = "100%";// Max level
            }
            else if (arcLevel == 0x00)
            {
                ret = "0%";
            }
            else
            {
                //From DALI it self.
                double powed = (arcLevel - 1) / 84.33333333333333 - 1;
                double arcLevelTemp = Math.Pow(10.0f, powed);
                ret = string.Format("{0:0.000}%", arcLevelTemp);
            }

            if (showValue)
            {
                return string.Format("{0} [{1}]", ret, arcLevel);
            }
            return ret;
        }

        /// <summary>
        /// Row n is 0.5 × √(2^n) seconds; for example, 4 gives 0.5 × 4 = "2.000". 0 is shown as
        /// below 0.707, and values above 15 give "Invalid". Units go on before the bracketed raw
        /// value, so 4 with both flags gives "2.000 sec [4]".
        /// </summary>
        public static string GetFadeTimeText(byte fadeTime, bool showValue = false, bool showUnits = false)
        {
            string timeValue = null;

            string units = " sec";
            switch (fadeTime)
            {
                case 0: timeValue = "<0.707"; break;
                case 1: timeValue = "0.707"; break;
                case 2: timeValue = "1.000"; break;
                case 3: timeValue = "1.414"; break;
                case 4: timeValue = "2.000"; break;
                case 5: timeValue = "2.828"; break;
                case 6: timeValue = "4.000"; break;
                case 7: timeValue = "5.657"; break;
                case 8: timeValue = "8.000"; break;
                case 9: timeValue = "11.314"; break;
                case 10: timeValue = "16.000"; break;
                case 11: timeValue = "22.627"; break;
                case 12: timeValue = "32.000"; break;
                case 13: timeValue = "45.255"; break;
                case 14: timeValue = "64.000"; break;
                case 15: timeValue = "90.510"; break;
                default: timeValue = "Invalid"; break;
            }

            if (showUnits)
            {
                timeValue = timeValue + units;
            }
            if (showValue)
            {
                timeValue = timeValue + " [" + fadeTime.ToString("0") + "]";
            }
            return timeValue;
        }

        /// <summary>
        /// Row n is 506 / √(2^n) steps per second; for example, 2 gives 506 / 2 = "253.000". 0 and
        /// values above 15 give "None". With both flags, 2 becomes "253.000 steps/sec [2]".
        /// </summary>
        public static string GetFadeRateText(byte fadeRate, bool showValue = false, bool showUnits = false)
        {
            string rateValue = null;

            string units = " steps/sec";
            switch (fadeRate)
            {
                case 1: rateValue = "357.796"; break;
                case 2: rateValue = "253.000"; break;
                case 3: rateValue = "178.898"; break;
                case 4: rateValue = "126.500"; break;
                case 5: rateValue = "89.449"; break;
                case 6: rateValue = "63.250"; break;
                case 7: rateValue = "44.725"; break;
                case 8: rateValue = "31.625"; break;
                case 9: rateValue = "22.362"; break;
                case 10: rateValue = "15.813"; break;
                case 11: rateValue = "11.181"; break;
                case 12: rateValue = "7.906"; break;
                case 13: rateValue = "5.591"; break;
                case 14: rateValue = "3.953"; break;
                case 15: rateValue = "2.795"; break;
                default: rateValue = "None"; break;
            }

            if (showUnits)
            {
                rateValue = rateValue + units;
            }
            if (showValue)
            {
                rateValue = rateValue + " [" + fadeRate.ToString("0") + "]";
            }
            return rateValue;
        }
    }
}
