using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

using Lorsalix.App.Common;
using Lorsalix.App.DALI.Logic;

using Dali.Common;
using Dali.Data;
using DrameDex;
using RenleLio;

namespace Dali.Logic
{
    public delegate void DeviceScanCompletedHandler(bool success);

    public delegate void DeviceScanErrorHandler(Exception ex);

    public delegate void DeviceRemovedHandler(DaliLine line, byte address, bool isExtended);

    public delegate void DeviceSelectedHandler(DaliLine line, byte address);

    /// <summary>
    /// The devices on the lines of one controller: scan, find new (random address search), move
    /// and swap short addresses, identify, wiring test, verify and factory reset. The jobs work on
    /// SelectedLine (A, B, or both for any other value) and SelectedBus (control gear, extended
    /// control devices, or both: NonExtended first). The long jobs run on a worker thread, one at a
    /// time, and report through ProgressStatus and the events.
    /// </summary>
    public class AdvancedDeviceManager : IDeviceManager
    {
        /// <summary>
        /// The enhanced command that makes an extended control device show itself.
        /// </summary>
        public const byte CMD_IDENTIFY_DEVICE = 0x25;

        /// <summary>
        /// The QUERY STATUS bit an extended control device sets while its identify button is
        /// pressed.
        /// </summary>
        public const byte PhysicalSelectionBit = 0x40;

        private const int FlashPeriod = 500;
        private const int EnhancedIdentifyPeriod = 5000;

        private readonly ControllerInfo _Controller;
        private readonly Comms _Comms;
        private readonly DaliQueryHelper _QueryHelper;

        private Thread _Worker;
        private Thread _Identifier;
        private volatile bool _StopRequested;
        private volatile bool _IdentifyStopRequested;
        private byte _SearchH = 0xFF, _SearchM = 0xFF, _SearchL = 0xFF;

        public event DeviceScanCompletedHandler DeviceScanCompleted;

        public event DeviceScanErrorHandler DeviceScanError;

        public event DeviceRemovedHandler DeviceRemoved;

        public event DeviceSelectedHandler DeviceSelected;

        public AdvancedDeviceManager(ControllerInfo controller, Comms comms)
        {
            _Controller = controller;
            _Comms = comms;
            _QueryHelper = new DaliQueryHelper(comms);

            ProgressStatus = new ProgressStatus();
            SelectedLine = DaliLine.LineA;
            SelectedBus = DeviceBusType.NonExtended;
            DevicesFound = new List<Point>();
        }

        #region Properties

        public IProgressStatus ProgressStatus { get; set; }

        public DaliLine SelectedLine { get; set; }

        public DeviceBusType SelectedBus { get; set; }

        /// <summary>
        /// The line and bus the running (or last) job works on, and how many addresses of them it
        /// has scanned.
        /// </summary>
        public DaliLine ActiveLine { get; private set; }

        public DeviceBusType ActiveBus { get; private set; }

        public int AddressesScanned { get; private set; }

        /// <summary>
        /// The devices the last scan, find new or verify found, with QueryResult On (or OnThenOff
        /// for a device that answered but not cleanly).
        /// </summary>
        public IList<Point> DevicesFound { get; private set; }

        /// <summary>
        /// The device operations of the address sorting, with the hush of the line.
        /// </summary>
        public IDeviceManager ActualManager
        {
            get { return new DeviceManager(this); }
        }

        public bool IsBusy
        {
            get { return _Worker != null && _Worker.IsAlive; }
        }

        #endregion

        #region Scan

        /// <summary>
        /// Scans the addresses start to end of the control gear, and startExtended to endExtended
        /// of the extended control devices; DeviceScanCompleted at the end. False when another job
        /// runs.
        /// </summary>
        public bool StartScan(bool fastScan, bool versionExtendedScan, int startAddress, int endAddress, int startAddressExtended, int endAddressExtended)
        {
            return StartJob("Scanning..", () =>
            {
                DevicesFound = new List<Point>();
                foreach (DaliLine line in Lines())
                {
                    foreach (bool enhanced in Buses())
                    {
                        UseLine(line, enhanced);
                        AddressesScanned = 0;
                        int first = enhanced ? startAddressExtended : startAddress;
                        int last = enhanced ? endAddressExtended : endAddress;
                        for (int address = first; address <= last && !_StopRequested; address++)
                        {
                            ProgressStatus.Update(string.Format("Scanning {0} address {1}..", line, address), 100 * (address - first) / Math.Max(1, last - first + 1));

                            Point device;
                            DaliQueryResult result = _QueryHelper.QueryData(_Controller, (byte)address, fastScan, versionExtendedScan, enhanced, out device);
                            if (result == DaliQueryResult.Ok || result == DaliQueryResult.Failed || result == DaliQueryResult.Mask)
                            {
                                device.QueryResult = result == DaliQueryResult.Ok ? DaliQueryResult.On : DaliQueryResult.OnThenOff;
                                DevicesFound.Add(device);
                            }
                            AddressesScanned++;
                        }
                    }
                }
                return string.Format("{0} device(s) found.", DevicesFound.Count);
            });
        }

        /// <summary>
        /// The random address search on the selected lines and buses: the devices without a short
        /// address get one, first the addresses of the offline devices given (on the same line and
        /// bus, from startAddress), then the free addresses from startAddress. Each device addressed
        /// is shown by the identification method and added to DevicesFound.
        /// </summary>
        public bool StartFindNew(byte startAddress, DeviceIndentification method, IList<Point> offlineDevices)
        {
            return StartJob("Finding new devices..", () =>
            {
                DevicesFound = new List<Point>();
                foreach (DaliLine line in Lines())
                {
                    foreach (bool enhanced in Buses())
                    {
                        UseLine(line, enhanced);
                        var reserved = (offlineDevices ?? new List<Point>())
                            .Where(d => d.LineType == line && d.IsExtended == enhanced && d.Address >= startAddress)
                            .Select(d => (byte)d.Address).Distinct().OrderBy(a => a).ToList();
                        byte lastAddress = startAddress == 0 ? (byte)0xFF : (byte)(startAddress - 1);

                        Special(DaliSocket.CMD_TERMINATE, 0, enhanced);
                        Special(DaliSocket.CMD_INITIALISE, 0xFF, enhanced);
                        Special(DaliSocket.CMD_RANDOMISE, 0, enhanced);
                        Thread.Sleep(100);
                        _SearchH = _SearchM = _SearchL = 0xFF;
                        SetSearchAddress(0xFFFFFF, enhanced, true);

                        uint? randomAddress;
                        while (!_StopRequested && (randomAddress = FindLowestRandomAddress(enhanced)).HasValue)
                        {
                            byte address = 0xFF;
                            while (reserved.Any() && address == 0xFF)
                            {
                                byte candidate = reserved[0];
                                reserved.RemoveAt(0);
                                if (!_QueryHelper.QueryAddressAvailable(candidate, enhanced))
                                    address = candidate;
                            }
                            if (address == 0xFF)
                                address = lastAddress = _QueryHelper.NextShortAddress(lastAddress, enhanced);
                            if (address == 0xFF)
                            {
                                DaliLogger.Warn(string.Format("No free short address left on line {0}.", line));
                                break;
                            }

                            UseLine(line, enhanced);
                            SetSearchAddress(randomAddress.Value, enhanced);
                            Special(DaliSocket.CMD_PROGRAM_SHORT_ADDRESS, (byte)((address << 1) | 1), enhanced);
                            bool verified = Special(DaliSocket.CMD_VERIFY_SHORT_ADDRESS, (byte)((address << 1) | 1), enhanced) == DaliQueryResult.Ok;
                            Special(DaliSocket.CMD_WITHDRAW, 0, enhanced);
                            if (!verified)
                            {
                                DaliLogger.Warn(string.Format("The device given address {0} on line {1} does not verify it.", address, line));
                                continue;
                            }

                            Point device;
                            DaliQueryResult result = _QueryHelper.QueryData(_Controller, address, false, false, enhanced, out device);
                            device.QueryResult = result == DaliQueryResult.Ok ? DaliQueryResult.On : DaliQueryResult.OnThenOff;
                            DevicesFound.Add(device);
                            ProgressStatus.Update(string.Format("New device at {0}.", device.Code), Math.Min(99, DevicesFound.Count));

                            if (method != DeviceIndentification.None)
                                Flash(address, enhanced);
                        }

                        Special(DaliSocket.CMD_TERMINATE, 0, enhanced);
                    }
                }
                return string.Format("{0} new device(s) found.", DevicesFound.Count);
            });
        }

        /// <summary>
        /// The lowest random address among the devices still in the search (not withdrawn): a
        /// binary search by COMPARE; null when none answers.
        /// </summary>
        private uint? FindLowestRandomAddress(bool enhanced)
        {
            SetSearchAddress(0xFFFFFF, enhanced);
            if (!Compare(enhanced))
                return null;

            uint low = 0, high = 0xFFFFFF;
            while (low < high)
            {
                uint middle = (low + high) / 2;
                SetSearchAddress(middle, enhanced);
                if (Compare(enhanced))
                    high = middle;
                else
                    low = middle + 1;
            }
            return low;
        }

        private bool Compare(bool enhanced)
        {
            return Special(DaliSocket.CMD_COMPARE, 0, enhanced) == DaliQueryResult.Ok;
        }

        /// <summary>
        /// SEARCHADDRH, M and L; a byte the devices already hold is not sent again.
        /// </summary>
        private void SetSearchAddress(uint searchAddress, bool enhanced, bool all = false)
        {
            byte h = (byte)(searchAddress >> 16), m = (byte)(searchAddress >> 8), l = (byte)searchAddress;
            if (all || h != _SearchH) Special(DaliSocket.CMD_SEARCHADDRH, _SearchH = h, enhanced);
            if (all || m != _SearchM) Special(DaliSocket.CMD_SEARCHADDRM, _SearchM = m, enhanced);
            if (all || l != _SearchL) Special(DaliSocket.CMD_SEARCHADDRL, _SearchL = l, enhanced);
        }

        #endregion

        #region Addresses

        /// <summary>
        /// On or Missing, by whether a device answers at the address of the selected line.
        /// </summary>
        public DaliQueryResult QueryAddressStatus(byte address, bool extended)
        {
            UseLine(Lines().First(), extended);
            return _QueryHelper.QueryAddressAvailable(address, extended) ? DaliQueryResult.On : DaliQueryResult.Missing;
        }

        /// <summary>
        /// Gives the device at one short address of the selected line and bus another one (STORE
        /// DTR AS SHORT ADDRESS). False when the new address is taken or the device does not answer
        /// there afterwards.
        /// </summary>
        public bool MoveAddress(byte currentAddress, byte newAddress)
        {
            bool enhanced = SelectedBus == DeviceBusType.Extended;
            UseLine(Lines().First(), enhanced);
            if (_QueryHelper.QueryAddressAvailable(newAddress, enhanced))
                return false;

            StoreShortAddress(DaliAddressType.Short, currentAddress, (byte)((newAddress << 1) | 1), enhanced);
            return _QueryHelper.QueryAddressAvailable(newAddress, enhanced);
        }

        /// <summary>
        /// Swaps the short addresses of two devices through a free address; with no device at the
        /// second address, a move.
        /// </summary>
        public bool SwapAddress(byte addressA, byte addressB)
        {
            bool enhanced = SelectedBus == DeviceBusType.Extended;
            UseLine(Lines().First(), enhanced);
            if (!_QueryHelper.QueryAddressAvailable(addressB, enhanced))
                return MoveAddress(addressA, addressB);

            byte free = _QueryHelper.NextShortAddress(0xFF, enhanced);
            if (free == 0xFF)
                return false;

            return MoveAddress(addressA, free) && MoveAddress(addressB, addressA) && MoveAddress(free, addressB);
        }

        /// <summary>
        /// Clears the short address of one device, or of all devices with 255, on the selected
        /// lines and buses; DeviceRemoved for each line and bus when notify is set.
        /// </summary>
        public bool StartRemoveShortAddress(byte address, bool notify)
        {
            return StartJob("Clearing address..", () =>
            {
                foreach (DaliLine line in Lines())
                {
                    foreach (bool enhanced in Buses())
                    {
                        UseLine(line, enhanced);
                        if (address == 255)
                            StoreShortAddress(DaliAddressType.Broadcast, 0, 0xFF, enhanced);
                        else
                            StoreShortAddress(DaliAddressType.Short, address, 0xFF, enhanced);

                        if (notify && DeviceRemoved != null)
                            DeviceRemoved(line, address, enhanced);
                    }
                }
                return "Address cleared.";
            });
        }

        private void StoreShortAddress(DaliAddressType addressType, byte address, byte value, bool enhanced)
        {
            _QueryHelper.Send((byte)DaliAddressType.Special, DaliSocket.CMD_DATA_TRANSFER_REGISTER, true, value);
            Enable(enhanced);
            _QueryHelper.Send((byte)addressType, address, false, DaliSocket.CMD_STORE_SHORT_ADDR);
        }

        #endregion

        #region Commands

        /// <summary>
        /// A DALI command to one short address, or with 255 to every device, of the selected lines
        /// and bus.
        /// </summary>
        public void SendCommand(byte address, byte command)
        {
            bool enhanced = SelectedBus == DeviceBusType.Extended;
            foreach (DaliLine line in Lines())
            {
                UseLine(line, enhanced);
                Enable(enhanced);
                if (address == 255)
                    _QueryHelper.Send((byte)DaliAddressType.Broadcast, 0, false, command);
                else
                    _QueryHelper.Send((byte)DaliAddressType.Short, address, false, command);
            }
        }

        /// <summary>
        /// RESET of the control gear at the address: its power-on defaults.
        /// </summary>
        public void FactoryResetECG(DaliLine line, byte address)
        {
            UseLine(line, false);
            _QueryHelper.Send((byte)DaliAddressType.Short, address, false, DaliSocket.CMD_RESET);
        }

        /// <summary>
        /// The enhanced RESET of the extended control device at the address.
        /// </summary>
        public void FactoryResetECD(DaliLine line, byte address)
        {
            UseLine(line, true);
            Enable(true);
            _QueryHelper.Send((byte)DaliAddressType.Short, address, false, DaliSocket.CMD_RESET);
        }

        /// <summary>
        /// Checks that each device answers at its address with its model: QueryResult On and
        /// ActualModel, or Missing. Offline devices are left out when onlineOnly is set. True when
        /// every device checked answers.
        /// </summary>
        public bool Verify(IList<Point> devices, bool onlineOnly, bool reportProgress)
        {
            var toVerify = devices.Where(d => !onlineOnly || !d.IsOffline).ToList();
            bool allFound = true;
            if (reportProgress) ProgressStatus.StartProgressing("Verifying..");
            try
            {
                for (int i = 0; i < toVerify.Count; i++)
                {
                    var device = toVerify[i];
                    if (reportProgress) ProgressStatus.Update(string.Format("Verifying '{0}'..", device.Code), 100 * i / toVerify.Count);

                    UseLine(device.LineType, device.IsExtended);
                    Point found;
                    if (_QueryHelper.QueryData(_Controller, (byte)device.Address, true, false, device.IsExtended, out found) == DaliQueryResult.Ok)
                    {
                        device.QueryResult = DaliQueryResult.On;
                        device.ActualModel = found.Model;
                    }
                    else
                    {
                        device.QueryResult = DaliQueryResult.Missing;
                        allFound = false;
                    }
                }
            }
            catch (Exception ex)
            {
                if (reportProgress) ProgressStatus.Complete(ex.Message, ActionStatus.Failed);
                throw;
            }
            if (reportProgress) ProgressStatus.Complete(allFound ? "All devices found." : "Some devices are missing.", allFound ? ActionStatus.Success : ActionStatus.Warning);
            return allFound;
        }

        #endregion

        #region Identify

        /// <summary>
        /// Shows the device until EndIdentify: control gear flashes between maximum and off, an
        /// extended control device gets IDENTIFY DEVICE.
        /// </summary>
        public void StartIdentify(Point device, DeviceIndentification method)
        {
            EndIdentify();
            if (device == null || method == DeviceIndentification.None)
                return;

            byte address = (byte)device.Address;
            bool enhanced = device.IsExtended;
            DaliLine line = device.LineType;
            _IdentifyStopRequested = false;
            _Identifier = new Thread(() =>
            {
                try
                {
                    UseLine(line, enhanced);
                    while (!_IdentifyStopRequested)
                    {
                        if (enhanced)
                        {
                            Enable(true);
                            _QueryHelper.Send((byte)DaliAddressType.Short, address, false, CMD_IDENTIFY_DEVICE);
                            Wait(EnhancedIdentifyPeriod, () => _IdentifyStopRequested);
                        }
                        else
                        {
                            Flash(address, false);
                        }
                    }
                }
                catch (Exception ex)
                {
                    DaliLogger.Error(string.Format("Failed to identify the device at {0}.", address), ex);
                }
            }) { IsBackground = true, Name = "Identify" };
            _Identifier.Start();
        }

        public void EndIdentify()
        {
            _IdentifyStopRequested = true;
            if (_Identifier != null)
            {
                _Identifier.Join();
                _Identifier = null;
            }
        }

        /// <summary>
        /// Flashes every control gear of the selected lines until StopTestWiring.
        /// </summary>
        public bool StartTestWiring()
        {
            return StartJob("Testing wiring..", () =>
            {
                while (!_StopRequested)
                {
                    foreach (DaliLine line in Lines())
                    {
                        UseLine(line, false);
                        _QueryHelper.Send((byte)DaliAddressType.Broadcast, 0, false, DaliSocket.CMD_RECALL_MAX);
                    }
                    Wait(FlashPeriod, () => _StopRequested);
                    foreach (DaliLine line in Lines())
                    {
                        UseLine(line, false);
                        _QueryHelper.Send((byte)DaliAddressType.Broadcast, 0, false, DaliSocket.CMD_OFF);
                    }
                    Wait(FlashPeriod, () => _StopRequested);
                }
                return "Wiring test stopped.";
            });
        }

        public void StopTestWiring()
        {
            Stop();
        }

        /// <summary>
        /// Waits for the installer to press the identify button of an extended control device of
        /// the selected lines: the device then answers QUERY STATUS with bit 0x40 set; raises
        /// DeviceSelected with its line and address.
        /// </summary>
        public bool StartWaitPhysicalEnhancedIdentification()
        {
            return StartJob("Waiting for physical identification..", () =>
            {
                while (!_StopRequested)
                {
                    foreach (DaliLine line in Lines())
                    {
                        UseLine(line, true);
                        for (byte address = 0; address < 64 && !_StopRequested; address++)
                        {
                            byte[] status = _Comms.QueryBallastExtended(address, true);
                            if (status[0] == Comms.SCI_MESSAGE && status[1] == 0 && (status[2] & PhysicalSelectionBit) != 0)
                            {
                                if (DeviceSelected != null) DeviceSelected(line, address);
                                return string.Format("Device {0} of line {1} selected.", address, line);
                            }
                        }
                    }
                }
                return "Physical identification stopped.";
            });
        }

        public void StopWaitPhysicalEnhancedIdentification(bool success, string message)
        {
            Stop();
            ProgressStatus.Complete(message, success ? ActionStatus.Success : ActionStatus.Interrupted);
        }

        /// <summary>
        /// Stops the running job and waits for it.
        /// </summary>
        public void Stop()
        {
            _StopRequested = true;
            var worker = _Worker;
            if (worker != null && worker != Thread.CurrentThread)
                worker.Join();
        }

        #endregion

        #region Helpers

        /// <summary>
        /// Runs a job on the worker thread: progress started, then completed with the job's
        /// message and DeviceScanCompleted(true), or on an error DeviceScanError.
        /// </summary>
        private bool StartJob(string title, Func<string> job)
        {
            if (IsBusy)
                return false;

            _StopRequested = false;
            ProgressStatus.StartProgressing(title);
            _Worker = new Thread(() =>
            {
                try
                {
                    string message = job();
                    bool stopped = _StopRequested;
                    ProgressStatus.Complete(stopped ? "Stopped." : message, stopped ? ActionStatus.Interrupted : ActionStatus.Success);
                    if (DeviceScanCompleted != null) DeviceScanCompleted(!stopped);
                }
                catch (Exception ex)
                {
                    DaliLogger.Error(title, ex);
                    ProgressStatus.Complete(ex.Message, ActionStatus.Failed);
                    if (DeviceScanError != null) DeviceScanError(ex);
                }
            }) { IsBackground = true, Name = "AdvancedDeviceManager" };
            _Worker.Start();
            return true;
        }

        /// <summary>
        /// Line A or B alone, or both for any other value.
        /// </summary>
        private IList<DaliLine> Lines()
        {
            if (SelectedLine == DaliLine.LineA || SelectedLine == DaliLine.LineB)
                return new List<DaliLine> { SelectedLine };
            return new List<DaliLine> { DaliLine.LineA, DaliLine.LineB };
        }

        /// <summary>
        /// Whether each bus to work on is the extended one: control gear first.
        /// </summary>
        private IList<bool> Buses()
        {
            if (SelectedBus == DeviceBusType.All)
                return new List<bool> { false, true };
            return new List<bool> { SelectedBus == DeviceBusType.Extended };
        }

        private void UseLine(DaliLine line, bool enhanced)
        {
            if (ActiveLine != line || ActiveBus != (enhanced ? DeviceBusType.Extended : DeviceBusType.NonExtended))
                AddressesScanned = 0;
            ActiveLine = line;
            ActiveBus = enhanced ? DeviceBusType.Extended : DeviceBusType.NonExtended;
            _QueryHelper.UpdateLine(line);
        }

        /// <summary>
        /// ENABLE DEVICE TYPE 0xB5 before a frame meant for the extended control devices.
        /// </summary>
        private void Enable(bool enhanced)
        {
            if (enhanced)
                _QueryHelper.Send((byte)DaliAddressType.Special, Comms.CMD_ENABLE_DEVICE_TYPE, false, Comms.ENHANCED_DEVICE_TYPE);
        }

        private DaliQueryResult Special(byte command, byte data, bool enhanced)
        {
            Enable(enhanced);
            return _QueryHelper.Send((byte)DaliAddressType.Special, command, false, data);
        }

        /// <summary>
        /// One flash of a control gear: maximum, then off. An extended control device gets
        /// IDENTIFY DEVICE.
        /// </summary>
        private void Flash(byte address, bool enhanced)
        {
            Enable(enhanced);
            if (enhanced)
            {
                _QueryHelper.Send((byte)DaliAddressType.Short, address, false, CMD_IDENTIFY_DEVICE);
                return;
            }
            _QueryHelper.Send((byte)DaliAddressType.Short, address, false, DaliSocket.CMD_RECALL_MAX);
            Thread.Sleep(FlashPeriod);
            _QueryHelper.Send((byte)DaliAddressType.Short, address, false, DaliSocket.CMD_OFF);
            Thread.Sleep(FlashPeriod);
        }

        private static void Wait(int milliseconds, Func<bool> stop)
        {
            for (int waited = 0; waited < milliseconds && !stop(); waited += 50)
                Thread.Sleep(50);
        }

        #endregion
    }
}
