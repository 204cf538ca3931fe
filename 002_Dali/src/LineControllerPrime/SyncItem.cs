/*
 * Pushes stored configuration from the data layer to one lighting controller and its DALI devices,
 * reporting progress and a final result. Start runs the stages in a fixed order on the caller's
 * thread. The order is: connect, stop the controller if it is running, download controller items
 * through a step-by-step state machine, sync ECG and ECD devices line by line, write location and
 * device type data, restart the controller, then send the group device configuration. A failing
 * stage returns false, and NotifySyncFailed, called by the stage or by Start, cleans up and raises
 * SyncCompleted once; success ends in DoStopSync. Per-device failures do not stop the run but are
 * gathered in _Errors and passed with the event, while counters filled by every stage feed
 * PercentCompleted.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using Lorsalix.App.Common;
using Lorsalix.App.Common.Loggers;
using Dali.Common;
using Dali.Data;
using Dali.Logic;
using DrameDex;

namespace Dali.LineControllerPrime
{
    /// <summary>
    /// One instance syncs one controller per Start call; its fields hold the current run's state
    /// and are reused across runs, reset by Start and Initialise.
    /// </summary>
    public class SyncItem
    {
        /// <summary>
        /// Steps of SyncController's loop, run in declaration order because the loop advances with
        /// _syncStep++. The values must stay consecutive, and PRIME_FINISHED and PRIME_STOPPED both
        /// end the loop through the switch's default case.
        /// </summary>
        private enum SYNC_TYPE
        {
            PRIME_INPUTS = 0,
            PRIME_OUTPUTS,
            PRIME_POINTS,
            PRIME_POINTS_DESCRIPTION,
            PRIME_GLUE,
            PRIME_TIMERS,
            PRIME_HOLIDAYS,
            PRIME_SEQUENCE,
            PRIME_LIST,
            PRIME_NV,
            PRIME_FINISHED,
            PRIME_STOPPED
        }

        /// <summary>
        /// Denominator for the controller share of PercentCompleted, e.g. 152 items counted give
        /// 152 * 100 / 489 = 31 percent.
        /// </summary>
        protected const int TotalControllerItems = 489;
        //------------- data --------------  
        private Thread _PollThread;
        private DCBMPrime _Prime;
        private DaliSocket _Socket;
        private ControllerInfo _Info;
        /// <summary>
        /// Set by Stop, cleared by Initialise after a successful connect, and read under
        /// _LockerSync by CheckStop.
        /// </summary>
        private bool _ThreadStopSync;
        /// <summary>
        /// True only when ForceStopController sent the controller to STOP during this run, so
        /// ForceRunController restarts only a controller that this instance stopped.
        /// </summary>
        private bool _ForcedStopMode;
        /// <summary>
        /// Current step of SyncController's loop; CheckStop may overwrite it with PRIME_STOPPED.
        /// </summary>
        private SYNC_TYPE _syncStep = SYNC_TYPE.PRIME_INPUTS;
        /// <summary>
        /// Label of the device being synced; ManagerOnPropertyChanged prefixes the device manager's
        /// own status with it.
        /// </summary>
        private string _DeviceTaskStatus;

        private DeviceSyncManager _DeviceSyncManager;
        /// <summary>
        /// Per-device failures of the current run, replaced in Start and handed to SyncCompleted
        /// handlers on both success and failure.
        /// </summary>
        private IList<SyncErrorInfo> _Errors;
        private SyncCompletedHandler _SyncCompleted;
        /// <summary>
        /// Static, so this lock is shared by every SyncItem instance, not just this one.
        /// </summary>
        private static object _LockerSync = new object();

        /// <summary>
        /// Add and remove are lock-free: read the current delegate, build the combined or reduced
        /// one, and publish it with CompareExchange only if the field still holds what was read. If
        /// another thread changed it meanwhile, the loop retries from the value CompareExchange
        /// returned.
        /// </summary>
        public event SyncCompletedHandler SyncCompleted
        {
            add
            {
                var handler = _SyncCompleted;
                SyncCompletedHandler newHandler;
                do
                {
                    newHandler = handler;
                    var comparand = (SyncCompletedHandler)Delegate.Combine(newHandler, value);
                    handler = Interlocked.CompareExchange(ref _SyncCompleted, comparand, newHandler);
                } while (!ReferenceEquals(handler, newHandler));
            }
            remove
            {
                var handler = _SyncCompleted;
                SyncCompletedHandler newHandler;
                do
                {
                    newHandler = handler;
                    var comparand = (SyncCompletedHandler)Delegate.Remove(newHandler, value);
                    handler = Interlocked.CompareExchange(ref _SyncCompleted, comparand, newHandler);
                } while (!ReferenceEquals(handler, newHandler));
            }
        }

        /// <summary>
        /// Creates its own primer and socket; _Info stays null until Start supplies it. Subscribing
        /// to the device manager's progress lets its status text appear in this item's status.
        /// </summary>
        public SyncItem()
        {
            _Prime = new DCBMPrime();
            _Socket = new DaliSocket();
            _DeviceSyncManager = new DeviceSyncManager();
            _DeviceSyncManager.CurrentProgressStatus.PropertyChanged += ManagerOnPropertyChanged;

            CurrentProgressStatus = new ProgressStatus { TaskTitle = "Sync Controller" };
        }

        /// <summary>
        /// Takes an existing primer and socket; Connect may still replace _Socket when the shared
        /// communication service supplies one.
        /// </summary>
        public SyncItem(ControllerInfo controller, DCBMPrime prime, DaliSocket socket)
        {
            _Info = controller;
            _Prime = prime;
            _Socket = socket;
            _DeviceSyncManager = new DeviceSyncManager();
            _DeviceSyncManager.CurrentProgressStatus.PropertyChanged += ManagerOnPropertyChanged;

            CurrentProgressStatus = new ProgressStatus { TaskTitle = "Sync Controller" };
        }

        public int ControllerItemSyncedCount { get; protected set; }
        /// <summary>
        /// Counts ECG and ECD devices handled plus the 128 group ids of
        /// DownloadGroupDeviceConfiguration, matching how TotalDevices is built.
        /// </summary>
        protected int DeviceSyncedCount { get; set; }
        /// <summary>
        /// Reaches 2 after SyncControllerLocation; with DeviceTypeItemsSyncedCount's 1 it makes up
        /// the 3 that PercentCompleted divides by.
        /// </summary>
        protected int LocationItemsSyncedCount { get; set; }
        protected int DeviceTypeItemsSyncedCount { get; set; }
        /// <summary>
        /// Set once per run by Initialise from GetTotalCountItems.
        /// </summary>
        protected int TotalDevices { get; set; }
        /// <summary>
        /// Averages the percent of each included part with integer division, e.g. controller at 152
        /// of 489 (31) and devices at 20 of 40 (50) give (31 + 50) / 2 = 40. A device part whose
        /// TotalDevices is 0 is left out of the average. With no part included totalSyncItems stays
        /// 0, the division throws, and the catch logs it and returns 0.
        /// </summary>
        public int PercentCompleted
        {
            get
            {
                try
                {
                    var syncItemCompleted = 0;
                    var totalSyncItems = 0;
                    if (IncludeController)
                    {
                        syncItemCompleted += ControllerItemSyncedCount * 100 / TotalControllerItems;
                        totalSyncItems++;
                    }

                    if (IncludeControllerLocation || IncludeDeviceType)
                    {
                        // Location adds up to 2 and device type up to 1, so both finished give 3 *
                        // 100 / 3 = 100.
                        syncItemCompleted += (LocationItemsSyncedCount + DeviceTypeItemsSyncedCount) * 100 / 3;
                        totalSyncItems++;

                    }
                    if (IncludeECD || IncludeECG)
                    {
                        if (TotalDevices > 0)
                        {
                            syncItemCompleted += DeviceSyncedCount * 100 / TotalDevices;
                            totalSyncItems++;
                        }
                    }
                    return syncItemCompleted / totalSyncItems;
                }
                catch (Exception ex)
                {
                    AppLoggerService.DefaultService.Error("Fail calculating percent completed during sync.", ex);
                    return 0;
                }
            }
        }
        /// <summary>
        /// True from Initialise until DoStopSync or NotifySyncFailed; NotifySyncFailed checks it so
        /// a failure is reported only once.
        /// </summary>
        public bool IsBusy { get; protected set; }

        public IProgressStatus CurrentProgressStatus { get; protected set; }

        public DCBMPrime Primer
        {
            get { return _Prime; }
        }

        public bool IncludeController { get; protected set; }
        public bool IncludeECG { get; protected set; }
        public bool IncludeECD { get; protected set; }
        public bool IncludeControllerLocation { get; protected set; }
        public bool IncludeDeviceType { get; protected set; }
        /// <summary>
        /// The controller is put in STOP mode when controller items or ECD devices are synced; a
        /// run with only ECG, location or device type leaves it as it is.
        /// </summary>
        public bool NeedToStopController
        {
            get { return IncludeController || IncludeECD; }
        }

        public IList<DaliLine> LinesIncluded { get; protected set; }

        // ============================================================= METHODs ============================================================== 

        // the entry point
        public bool Start(ControllerInfo info, bool includeController, bool includeECG, bool includeECD, bool includeLocation, bool includeDeviceType,
            IList<DaliLine> linesIncluded)
        {
            // Every stage runs synchronously on the calling thread, so Stop has to come from
            // another thread. The return value is always true; the outcome arrives only through
            // SyncCompleted.
            _Info = info;
            _ForcedStopMode = false;
            IncludeController = includeController;
            IncludeECG = includeECG;
            IncludeECD = includeECD;
            IncludeControllerLocation = includeLocation;
            IncludeDeviceType = includeDeviceType;
            LinesIncluded = linesIncluded;
            // A fresh list per run, so errors from an earlier Start are not reported again.
            _Errors = new List<SyncErrorInfo>();
            // Each stage runs only if the previous one returned true, and a stage whose Include
            // flag is off returns true at once. ForceStopController follows Initialise because it
            // needs the open socket.
            if (Initialise())
            {
                ForceStopController();
                if (SyncController())
                {
                    if (SyncDevices())
                    {
                        if (SyncControllerLocation())
                        {
                            if (SyncDeviceType())
                            {
                                // Any forced STOP is undone before SyncDevicesGroup runs;
                                // DoStopSync then calls Cleanup without sending RUN a second time.
                                ForceRunController();
                                SyncDevicesGroup(); // misc device settings
                                DoStopSync();
                            }
                            else
                            {
                                // Returns at once if SyncDeviceType already reported its own
                                // failure and cleared IsBusy.
                                NotifySyncFailed(_Info.SiteId, _Info.ControllerId, "Failed to Sync Device Type Information");
                            }
                        }
                        else
                        {
                            // Returns at once if SyncControllerLocation already reported the
                            // failure itself.
                            NotifySyncFailed(_Info.SiteId, _Info.ControllerId, "Failed to Sync Controller Location");
                        }

                    }
                    else
                    {
                        // SyncDevices reports nothing itself, so this call is the one that cleans
                        // up and raises SyncCompleted.
                        NotifySyncFailed(_Info.SiteId, _Info.ControllerId, "Failed to Sync Devices");
                    }
                }
                else
                {
                    // SyncController reports its own failures, so this call normally returns at
                    // once.
                    NotifySyncFailed(_Info.SiteId, _Info.ControllerId, "Failed to Sync Controller");
                }
            }
            return true;
        }

        /// <summary>
        /// Only sets the flag. SyncController sees it after its current step through CheckStop and
        /// then returns true, so Start goes on with the following stages; the device, location and
        /// group stages do not check the flag.
        /// </summary>
        public void Stop()
        {
            try
            {
                _ThreadStopSync = true;
            }
            catch (Exception)
            {
            }
        }

        // ============================================================= PRIVATE METHODs ============================================================== 
        #region Privates

        protected bool Connect()
        {
            CurrentProgressStatus.StartProgressing("Connecting to Controller..");
            // When the shared communication service exists, it opens (or reuses) its socket for
            // this controller. Otherwise this instance opens its own socket by IP address.
            if (DaliCommServiceHelper.DefaultService != null)
            {
                DaliSocket socket;
                if (!DaliCommServiceHelper.DefaultService.GetOpenedSocket(_Info.ControllerId, out socket))
                {
                    // No socket from the service makes Initialise report a connect failure.
                    return false;
                }
                _Socket = socket;
            }
            else
            {
                _Socket.IPAddress = _Info.IPAddress;
                _Socket.ControllerId = _Info.ControllerId;
                if (!_Socket.Open())
                {
                    return false;
                }
            }
            // Primer and device manager are both bound to the chosen socket, so all later traffic
            // of this run goes over this one connection.
            _Prime.DALISocket = _Socket;
            _DeviceSyncManager.Initialise(_Info, _Socket);
            return true;
        }

        /// <summary>
        /// Counts online devices of the included kinds on all lines of the controller, plus 128
        /// when ECG is included for the group ids DownloadGroupDeviceConfiguration counts; e.g. 30
        /// ECG and 10 ECD with both included give 30 + 10 + 128 = 168.
        /// </summary>
        protected int GetTotalCountItems()
        {
            return
                Point.FindByControllerId(_Info.ControllerId, DaliLine.All)
                     .Count(dev => !dev.IsOffline && ((dev.IsExtended && IncludeECD) || (!dev.IsExtended && IncludeECG))) +
                (IncludeECG ? 128 : 0);
        }

        protected bool Initialise()
        {
            // Set before connecting so that NotifySyncFailed, which returns early when not busy,
            // still reports a connect failure.
            IsBusy = true;
            TotalDevices = GetTotalCountItems();
            CurrentProgressStatus.StartProgressing("Initialising..");
            // A fixed 10-second pause before connecting; every run waits this long.
            Thread.Sleep(10000);
            if (Connect())
            {
                // Counters and the stop flag are reset only after a successful connect, so a stop
                // left from an earlier run does not end this one.
                _ThreadStopSync = false;
                ControllerItemSyncedCount = 0;
                DeviceSyncedCount = 0;
                LocationItemsSyncedCount = 0;
                DeviceTypeItemsSyncedCount = 0;
                return true;
            }
            else
            {
                NotifySyncFailed(_Info.SiteId, _Info.ControllerId, "Failed to connect to Controller");
            }
            return false;
        }

        /// <summary>
        /// Downloads controller items one SYNC_TYPE step at a time, checking the connection before
        /// each step and the stop flag after it. Any exception ends the stage through
        /// NotifySyncFailed: a DaliException with its own message, anything else as an unknown
        /// error.
        /// </summary>
        protected bool SyncController()
        {
            try
            {
                if (!IncludeController)
                {
                    return true;
                }
                // Always starts from the first step, even if an earlier run stopped partway.
                _syncStep = SYNC_TYPE.PRIME_INPUTS;
                while(true) 
                {
                    // Throwing a DaliException routes the failure through the catch below with a
                    // readable message.
                    if (!ValidateConnection())
                    {
                        throw new DaliException("Fail to connect to controller");
                    }

                    switch (_syncStep)
                    {
                        case SYNC_TYPE.PRIME_INPUTS:
                            DownloadInputs();
                            break;
                        case SYNC_TYPE.PRIME_OUTPUTS:
                            DownloadOutputs();
                            break;
                        case SYNC_TYPE.PRIME_POINTS:
                            DownloadPoints();
                            break;
                        case SYNC_TYPE.PRIME_POINTS_DESCRIPTION:
                            DownloadPointsDescription();
                            break;
                        case SYNC_TYPE.PRIME_GLUE:
                            DownloadGlue();
                            break;
                        case SYNC_TYPE.PRIME_TIMERS:
                            DownloadTimezones();
                            break;
                        case SYNC_TYPE.PRIME_HOLIDAYS:
                            DownloadHolidays();
                            break;
                        case SYNC_TYPE.PRIME_SEQUENCE:
                            DownloadSequences();
                            break;
                        case SYNC_TYPE.PRIME_LIST:
                            DownloadLists();
                            break;
                        case SYNC_TYPE.PRIME_NV:
                            DownloadNV();
                            break;
                        case SYNC_TYPE.PRIME_FINISHED:
                        default:
                            return true;
                    }
                    // After PRIME_NV this reaches PRIME_FINISHED, and the next pass returns true.
                    _syncStep++;
                    // After Stop the step becomes PRIME_STOPPED, and the next pass also returns
                    // true through the default case.
                    CheckStop();
                }
            }
            catch (DaliException dex)
            {
                DaliLogger.Error("Error when Syncing.", dex);
                NotifySyncFailed(_Info.SiteId, _Info.ControllerId, dex.Message);
                return false;
            }
            catch (Exception ex)
            {
                DaliLogger.Error("Error when Syncing.", ex);
                NotifySyncFailed(_Info.SiteId, _Info.ControllerId, "Failed to Sync (Unknown Error)");
                return false;
            }
        }

        protected bool SyncControllerLocation()
        {
            // Writes sunrise and sunset, then daylight data from _Info. Each counter increment
            // comes before its write, so the percent shown includes the step being started.
            if (!IncludeControllerLocation)
            {
                return true;
            }
            try
            {
                // A failed reconnect and any write error both end up in the catch, which reports
                // the message through NotifySyncFailed.
                if (!ValidateConnection())
                {
                    throw new DaliException("Fail to connect to controller");
                }

                AppLoggerService.DefaultService.Debug("Syncing controller's location..");
                LocationItemsSyncedCount += 1;

                CurrentProgressStatus.Update("Syncing sunrise & sunset time..", PercentCompleted);
                _Prime.DCBM_SunriseSunset_Write(_Info);

                LocationItemsSyncedCount += 1;

                CurrentProgressStatus.Update("Syncing daylight period..", PercentCompleted);
                _Prime.DCBM_Daylight_Write(_Info);

                return true;
            }
            catch (Exception ex)
            {
                DaliLogger.Error("Error when syncing controller's location.", ex);
                NotifySyncFailed(_Info.SiteId, _Info.ControllerId, ex.Message);
                return false;
            }
        }

        protected bool SyncDeviceType()
        {
            // Sends the fitting descriptions of this controller's point devices in one call, using
            // the DCBN_DownloadFittingDescription overload that takes the list.
            if (!IncludeDeviceType)
            {
                return true;
            }
            try
            {
                if (!ValidateConnection())
                {
                    throw new DaliException("Fail to connect to controller");
                }

                AppLoggerService.DefaultService.Debug("Syncing controller's device description..");
                DeviceTypeItemsSyncedCount += 1;

                var points = PointDevice.FindByController(_Info.SiteId, _Info.ControllerId);
                {
                    CurrentProgressStatus.Status = "Syncing device type information..";
                    _Prime.DCBN_DownloadFittingDescription(_Info.ControllerId, points);
                }

                return true;
            }
            catch (Exception ex)
            {
                DaliLogger.Error("Error when syncing controller's device type.", ex);
                NotifySyncFailed(_Info.SiteId, _Info.ControllerId, ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Returns false only for a null socket or when reopening throws; a closed socket is
        /// reopened after a 5-second wait, and true is returned once Open returns without throwing.
        /// </summary>
        private bool ValidateConnection()
        {
            try
            {
                if (_Socket != null)
                {
                    if (!_Socket.IsOpen())
                    {
                        Thread.Sleep(5000);
                        _Socket.Open();
                    }
                    return true;
                }
            }
            catch (Exception ex)
            {
                AppLoggerService.DefaultService.Error(
                     string.Format("Fail to reopen connection to '{0}'.", _Info.IPAddress), ex);
            }
            return false;
        }

        protected bool SyncDevices()
        {
            // A null socket fails the stage without calling NotifySyncFailed; Start does that.
            if (_Socket == null)
            {
                return false;
            }

            try
            {
                // Lines are handled in list order, ECG before ECD on each. Per-device errors are
                // caught inside SyncECG and SyncECD, so only failures outside a single device,
                // such as the lookups or a null LinesIncluded, reach the catch below.
                foreach (var line in LinesIncluded)
                {
                    if (IncludeECG)
                    {
                        SyncECG(line);
                    }

                    if (IncludeECD)
                    {
                        SyncECD(line);
                    }
                }
            }
            catch (Exception ex)
            {
                DaliLogger.Error("Error on SyncDevices.", ex);
                return false;
            }

            return true;
        }

        protected void SyncECG(DaliLine line)
        {
            var ecgs = Point.FindByLine(_Info.SiteId, _Info.ControllerId, line, false);
            // Offline devices are skipped and the rest are synced in address order.
            ecgs =
                ecgs
                    .Where(ecg => !ecg.IsOffline)
                    .OrderBy(ecg => ecg.Address)
                    .ToList();
            foreach (var ecg in ecgs)
            {
                _DeviceTaskStatus = string.Format("Syncing ECG '{0}'", ecg.Code);
                CurrentProgressStatus.Update(_DeviceTaskStatus, PercentCompleted);
                AppLoggerService.DefaultService.Debug(_DeviceTaskStatus);
                try
                {
                    // A DaliException is kept with its own message; any other exception is logged
                    // and recorded as an unknown error, and the loop goes on with the next device.
                    _DeviceSyncManager.Sync(ecg, true);
                }
                catch (DaliException dex)
                {
                    var syncError = new SyncErrorInfo(ecg, dex);
                    _Errors.Add(syncError);
                }
                catch (Exception ex)
                {
                    AppLoggerService.DefaultService.Error("Error on SyncECG().", ex);
                    var syncError = new SyncErrorInfo(ecg, new DaliException("Unknown error"));
                    _Errors.Add(syncError);
                }

                // Counted whether or not the sync succeeded, so the percent keeps moving past
                // failed devices.
                DeviceSyncedCount += 1;
            }
        }

        protected void SyncECD(DaliLine line)
        {
            var ecds = Point.FindByLine(_Info.SiteId, _Info.ControllerId, line, true);
            // This check runs before offline devices are filtered out, so a line whose ECDs are
            // all offline still gets UpdateLine, Inhibit and InhibitReset.
            if (!ecds.Any())
            {
                return; // no ECD on the current line
            }

            // The device manager is pointed at this line and inhibited before any ECD is synced;
            // InhibitReset after the loop undoes the inhibit.
            _DeviceSyncManager.UpdateLine(line);
            _DeviceSyncManager.Inhibit();
            ecds = ecds.Where(ecd => !ecd.IsOffline)
                    .OrderBy(ecd => ecd.Address)
                    .ToList();

            foreach (var ecd in ecds)
            {
                _DeviceTaskStatus = string.Format("Syncing ECD '{0}'", ecd.Code);
                CurrentProgressStatus.Update(_DeviceTaskStatus, PercentCompleted);
                AppLoggerService.DefaultService.Debug(_DeviceTaskStatus);
                try
                {
                    // A false result is recorded as an unknown error, besides the exceptions
                    // caught below.
                    if (!_DeviceSyncManager.Sync(ecd, false))
                    {
                        AppLoggerService.DefaultService.Debug(
                            string.Format("WARNING: Fail to sync '{0}'.", ecd.Code));
                        var syncError = new SyncErrorInfo(ecd, new DaliException("Unknown error"));
                        _Errors.Add(syncError);
                    }
                }
                catch (DaliException dex)
                {
                    var syncError = new SyncErrorInfo(ecd, dex);
                    _Errors.Add(syncError);
                }
                catch (Exception ex)
                {
                    AppLoggerService.DefaultService.Error("Error on SyncECD().", ex);
                    var syncError = new SyncErrorInfo(ecd, new DaliException("Unknown error"));
                    _Errors.Add(syncError);
                }
                // Counted for failed devices too, as in SyncECG.
                DeviceSyncedCount += 1;

            }
            _DeviceSyncManager.InhibitReset();

        }

        /// <summary>
        /// Sync device configuration and groups membership
        /// </summary>
        protected void SyncDevicesGroup()
        {
            // Only for ECG runs; its 128 increments of DeviceSyncedCount are the 128 that
            // GetTotalCountItems adds for ECG.
            if (IncludeECG)
            {
                DownloadGroupDeviceConfiguration();
            }
        }

        /// <summary>
        /// Forwards only Status changes from the device manager, joined to the current device
        /// label, e.g. "Syncing ECG 'X' - " followed by the manager's status; other properties are
        /// ignored.
        /// </summary>
        private void ManagerOnPropertyChanged(object sender, PropertyChangedEventArgs propertyChangedEventArgs)
        {
            var senderObject = sender as IProgressStatus;
            if (senderObject != null && CurrentProgressStatus != null)
            {
                if (propertyChangedEventArgs.PropertyName == "Status")
                {
                    CurrentProgressStatus.Status = string.Format("{0} - {1}", _DeviceTaskStatus, senderObject.Status);
                }
            }
        }

        private void CheckStop()
        {
            // The static lock makes this check exclusive across all instances; Stop itself writes
            // the flag without taking it.
            lock (_LockerSync)
            {
                if (_ThreadStopSync)
                {
                    _syncStep = SYNC_TYPE.PRIME_STOPPED;
                }
            }
        }

        /// <summary>
        /// Reads the run state first and sends STOP only when the controller is running, recording
        /// that in _ForcedStopMode. Nothing is sent if the socket is closed or the read fails.
        /// </summary>
        protected void ForceStopController()
        {
            if (NeedToStopController)
            {
                if (_Socket.IsOpen())
                {
                    int controllerId = _Socket.ControllerId.Value;
                    bool isRunning;
                    if (_Socket.ReadRunStatus(controllerId, out isRunning))
                    {
                        if (isRunning)
                        {
                            AppLoggerService.DefaultService.Debug(
                                "Force controller to STOP mode..");
                            _ForcedStopMode = true;
                            _Socket.SystemCmd_RunMode(controllerId, false);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Sends RUN only if this run forced STOP and the socket is open, then waits 2 seconds.
        /// _ForcedStopMode stays set, which is why DoStopSync passes false to Cleanup after Start
        /// has already called this.
        /// </summary>
        protected void ForceRunController()
        {
            if (NeedToStopController && _ForcedStopMode)
            {
                // Put the controller back to the RUN mode
                if (_Socket.IsOpen())
                {
                    AppLoggerService.DefaultService.Debug(
                        "Reactivate controller to RUN mode..");
                    var controllerId = _Socket.ControllerId.Value;
                    _Socket.SystemCmd_RunMode(controllerId, true);
                    Thread.Sleep(2000);
                }
            }
        }

        /// <summary>
        /// Shared by the success and failure paths: optionally restarts the controller, activates
        /// the default profile, then closes the sockets. Any exception is logged and swallowed, so
        /// the completion report that follows still goes out.
        /// </summary>
        protected void Cleanup(bool isForceRerunController = true)
        {
            try
            {

                CurrentProgressStatus.Status = "Finalising..";
                if (isForceRerunController)
                {
                    ForceRunController();
                }

                ActivateDefaultProfile();
                if (_Socket.IsOpen())
                {
                    // After a successful Connect the primer's socket and _Socket are the same
                    // object.
                    _Prime.DALISocket.Close();
                    _Socket.Close();
                }
            }
            catch (Exception ex)
            {
                AppLoggerService.DefaultService.Error("Fail to finalise sync.", ex);
            }
        }

        /// <summary>
        /// Finishes a successful run: cleanup without a second RUN command, clear IsBusy, mark
        /// progress complete and raise SyncCompleted with success, an empty message and the
        /// per-device errors.
        /// </summary>
        protected void DoStopSync()
        {
            Cleanup(false);

            IsBusy = false;
            CurrentProgressStatus.Complete("Sync Complete", ActionStatus.Complete);
            // _SyncCompleted is the field behind the custom event, so invoking it calls every
            // subscribed handler.
            if (_SyncCompleted != null)
            {
                _SyncCompleted(_Info.SiteId, _Info.ControllerId, true, string.Empty, _Errors);
            }
        }

        protected void NotifySyncFailed(int siteId, int controllerId, string message)
        {
            // A stage that failed has reported already; Start's report of it is not repeated.
            if (!IsBusy)
            {
                return;
            }
            // Uses the default argument, so a controller this run put in STOP is set back to RUN.
            Cleanup();

            IsBusy = false;
            // Left as the final status text, so the failure message stays visible after the run
            // ends.
            CurrentProgressStatus.Status = message;
            if (_SyncCompleted != null)
            {
                _SyncCompleted(siteId, controllerId, false, message, _Errors);
            }
        }

        #endregion

        // ============================================================= BUSINESS LOGIC ============================================================== 
        #region Legacy Logic

        /// <summary>
        /// DCBN_PrimeInputs()
        /// </summary>

        public void DownloadInputs()
        {
            // Inputs 0 to 15, one controller item each; the label always has two digits, e.g.
            // IN07.
            for (byte inputId = 0; inputId < 16; inputId++)
            {
                ControllerItemSyncedCount += 1;
                CurrentProgressStatus.Update(string.Format("Syncing Input 'IN{0:00}'", inputId), PercentCompleted);
                DownloadInput(inputId);
            }
        }

        /// <summary>
        /// DCBN_PrimeInput()
        /// </summary>
        public void DownloadInput(byte inputId)
        {
            // Profiles 1 to 4 are sent only when priming the input itself succeeded, with 20 ms
            // between commands.
            if (_Prime.DCBN_PrimeInput(_Info, inputId))
            {
                Thread.Sleep(20);
                for (byte profileIndex = 1; profileIndex <= 4; profileIndex++)
                {
                    _Prime.DCBN_PrimeInputProfile(_Info, inputId, profileIndex);
                    Thread.Sleep(20);
                }
            }
        }

        public void DownloadOutputs()
        {
            // Outputs 0 to 7, one controller item each.
            for (byte outputId = 0; outputId < 8; outputId++)
            {
                ControllerItemSyncedCount += 1;
                CurrentProgressStatus.Update(string.Format("Syncing Input 'OUT{0:00}'", outputId), PercentCompleted);
                _Prime.DCBN_PrimeOutput(_Info, outputId);
            }
        }

        public void DownloadPoints()
        {
            // Clear All Device
            _Prime.DCBN_DisablePoints(_Info, 0);

            // Only enabled points are fetched; extended devices are skipped and not counted.
            var devices = Point.FindByControllerEnabled(_Info.ControllerId);
            foreach (var device in devices)
            {
                if (!device.IsExtended) // skip ECD
                {
                    ControllerItemSyncedCount += 1;
                    CurrentProgressStatus.Update(string.Format("Syncing Point '{0}'", device.Code), PercentCompleted);
                    _Prime.DCBN_DownloadPoints(_Info, device.Address, device.LineType);
                }
            }
            // Fixes the count after this stage however many points were sent, e.g. 24 already
            // counted plus 40 points gives 64, which becomes 152.
            ControllerItemSyncedCount = 152;

        }

        public void DownloadPointsDescription()
        {
            // Counts as a single item and uses the overload that takes only _Info.
            ControllerItemSyncedCount += 1;
            CurrentProgressStatus.Update("Syncing Fitting Description", PercentCompleted);
            _Prime.DCBN_DownloadFittingDescription(_Info);
        }

        public void DownloadGlue()
        {
            // After disabling all glues, every group id 1 to 128 is rewritten inside Inhibit and
            // ResetInhibit: stored groups are downloaded and ids with no stored group are cleared.
            _Prime.DCBN_DisableAllGlues(_Info);
            Thread.Sleep(100);

            // Retrieve all Glue Backupinfo
            var allGroups = Group.FindByControllerId(_Info.ControllerId);
            // Prepare download all group's info
            _Prime.DCBN_Inhibit(_Info);
            for (byte groupId = 1; groupId <= 128; ++groupId)
            {
                ControllerItemSyncedCount += 1;
                // If several stored groups share an id, only the first is used; Enabled is set on
                // that object in memory before it is sent.
                var existingGroups = allGroups.Where(grp => grp.Id == groupId).ToList();
                if (existingGroups.Any())
                {
                    var selectedGroup = existingGroups.First();
                    selectedGroup.Enabled = true;
                    CurrentProgressStatus.Update(string.Format("Syncing Group '{0}'", selectedGroup.Code), PercentCompleted);
                    DownloadGlue(selectedGroup);
                }
                else
                {
                    // The cleared group's label is built from the group id through
                    // DaliFormatHelper, with the second part padded to two digits.
                    var clearingMessage = string.Format("Clearing Group 'G{0}{1:00}'", DaliFormatHelper.GetDALILineIndex(groupId, false),
                        DaliFormatHelper.GetDALIIndex(groupId, false));
                    CurrentProgressStatus.Update(clearingMessage, PercentCompleted);
                    DownloadEmptyGlue(groupId);
                }
            }

            _Prime.DCBN_ResetInhibit(_Info);
        }

        protected void DownloadGroupDeviceConfiguration()
        {
            // Get all Groups state    
            var allGroups = Group.FindByControllerId(_Info.ControllerId);
            // Prepare download all group's info
            _Prime.DCBN_Inhibit(_Info);
            // Mind that this will download device configuration and turn off device that belong to this group
            for (byte groupId = 1; groupId <= 128; ++groupId)
            {
                // Each of the 128 ids counts toward DeviceSyncedCount, matching the 128 that
                // GetTotalCountItems adds.
                DeviceSyncedCount += 1;
                var groups = allGroups.Where(grp => grp.Id == groupId).ToList();
                if (groups.Any())
                {
                    var group = groups.First();
                    CurrentProgressStatus.Update(
                        string.Format("Configuring ECG for Group '{0}'", group.Code), PercentCompleted);
                    _Prime.DCBN_DownloadGroup(_Info, group, true);
                }
                else
                {
                    // Ids with no stored group get a Group holding only its id, sent with false.
                    var clearGroup = new Group { Id = groupId };
                    var clearMessage = string.Format("Clearing ECG for Group 'G{0}{1:00}'", DaliFormatHelper.GetDALILineIndex(groupId, false),
                        DaliFormatHelper.GetDALIIndex(groupId, false));
                    CurrentProgressStatus.Update(clearMessage, PercentCompleted);
                    _Prime.DCBN_DownloadGroup(_Info, clearGroup, false);
                }
                // At 100 ms per id this stage takes at least 12.8 seconds.
                Thread.Sleep(100);
            }
            _Prime.DCBN_ResetInhibit(_Info);
        }

        /// <summary>
        /// DCBN_DL_GLUE()
        /// </summary>
        public void DownloadGlue(Group selectedGroup)
        {
            // Commands go in this order: clear time zones, glue, the 100 time zone slots, target,
            // description, with short pauses between.
            _Prime.DCBN_ClearGlueTimezones(_Info, (byte)selectedGroup.Id.Value);
            Thread.Sleep(10);
            // NB::for some strange reason the time zone needs to occur before the group description
            _Prime.DCBN_DownloadGlue(_Info, selectedGroup);
            Thread.Sleep(10);
            // Extract Glue Backup info for inclusion to the controller
            // Glue Backup may disappear if the corresponding group has no device members, resulting in
            // no info about this Backup group at all. For a workaround,  
            var schList = selectedGroup.ScheduleFlags;
            if (schList.Length < 128)
            {
                schList.PadRight(128, '0');
            }
            // download schedule
            byte tzIndex;
            // Time zone slots 1 to 100 are all sent; the pause follows only a send that returned
            // true.
            for (tzIndex = 1; tzIndex <= 100; tzIndex++)
            {
                {
                    if (_Prime.DCBN_DownloadGlueTZ(_Info, selectedGroup, tzIndex, false))
                    {
                        Thread.Sleep(10);
                    }
                }
            }

            // Download Target after the time profile has been configured in the controller
            // second level of configuration- targets
            _Prime.DCBN_DownloadGlueTarget(_Info, (byte)selectedGroup.Id);
            Thread.Sleep(10);
            // NB::for some strange reason the time zone needs to occur before the group description
            _Prime.DCBN_DownloadGroupDescription(_Info, (byte)selectedGroup.Id, selectedGroup.Description);
            Thread.Sleep(10);
        }

        public void DownloadEmptyGlue(byte groupId)
        {
            // Clears one group slot by sending a Group that holds only its id, then its target,
            // then clearing its time zones.
            var clearGroup = new Group { Id = groupId };
            _Prime.DCBN_DownloadGlue(_Info, clearGroup);
            _Prime.DCBN_DownloadGlueTarget(_Info, groupId);
            _Prime.DCBN_ClearGlueTimezones(_Info, groupId);
        }

        public void DownloadHolidays()
        {
            // Holiday tables 1 to 20, one controller item each.
            for (byte holTblIndex = 1; holTblIndex <= 20; holTblIndex++)
            {
                ControllerItemSyncedCount += 1;
                CurrentProgressStatus.Update(string.Format("Syncing Holiday 'HOL{0:00}'", holTblIndex), PercentCompleted);
                _Prime.DCBN_PrimeHoliday(_Info, holTblIndex);
            }
        }

        public void DownloadTimezones()
        {
            byte timerId;
            // Timers 1 to 100 with 20 ms between them, one controller item each.
            for (timerId = 1; timerId <= 100; timerId++)
            {
                ControllerItemSyncedCount += 1;
                CurrentProgressStatus.Update(string.Format("Syncing Timer 'TIM{0:000}'", timerId), PercentCompleted);
                _Prime.DCBN_DownloadTimer(_Info, timerId);
                Thread.Sleep(20);
            }

            // Profile slots are numbered from 1 in the order the stored profiles are returned,
            // each given its profile's TimerId as a byte; these sends are not counted in progress.
            byte profileIndex = 1;
            var profiles = Profile.FindByControllerId(_Info.SiteId, _Info.ControllerId);
            foreach (var profile in profiles)
            {
                _Prime.DCBN_PrimeTimerProfile(_Info, profileIndex, (byte)profile.TimerId);
                profileIndex++;
            }
        }

        public void DownloadSequences()
        {
            // All 32 sequence slots are written: the stored sequence when one exists, otherwise a
            // Sequence holding only its id, sent as a clearing.
            for (byte seqId = 1; seqId <= 32; seqId++)
            {
                ControllerItemSyncedCount += 1;
                var storedSequenceLine = Sequence.FindByID(_Info.ControllerId, seqId);
                if (storedSequenceLine != null)
                {
                    CurrentProgressStatus.Update(
                        string.Format("Syncing Sequence 'SEQ{0:00}'", seqId), PercentCompleted);
                    _Prime.DCBN_DownloadSequence(_Info, storedSequenceLine);
                }
                else
                {
                    var emptySequence = new Sequence { Id = seqId };
                    CurrentProgressStatus.Update(
                        string.Format("Clearing Sequence 'SEQ{0:00}'", seqId), PercentCompleted);
                    _Prime.DCBN_DownloadSequence(_Info, emptySequence);
                }
                Thread.Sleep(20);
            }

        }

        public void DownloadLists()
        {
            // All 20 list slots are written the same way: the stored action list, or an ActionList
            // holding only its id to clear the slot.
            for (byte storedLineID = 1; storedLineID <= 20; storedLineID++)
            {
                ControllerItemSyncedCount += 1;
                var storedActionList = ActionList.FindById(_Info.SiteId, _Info.ControllerId, storedLineID);
                if (storedActionList != null)
                {
                    CurrentProgressStatus.Update(
                        string.Format("Syncing List 'LST{0:00}'", storedLineID), PercentCompleted);
                    _Prime.DCBN_DownloadList(_Info, storedActionList);
                }
                else
                {
                    var emptyActionList = new ActionList { Id = storedLineID };
                    CurrentProgressStatus.Update(
                        string.Format("Clearing List 'LST{0:00}'", storedLineID), PercentCompleted);
                    _Prime.DCBN_DownloadList(_Info, emptyActionList);
                }
                Thread.Sleep(20);
            }
        }

        public void DownloadNV()
        {
            // NV slots 1 to 32, each sent by index alone with 20 ms between them.
            for (byte nvIndex = 1; nvIndex <= 32; nvIndex++)
            {
                ControllerItemSyncedCount += 1;
                CurrentProgressStatus.Update(
                    string.Format("Syncing NV 'NV{0:00}'", nvIndex), PercentCompleted);
                _Prime.DCBN_DownloadNV(_Info, nvIndex);
                Thread.Sleep(20);
            }
        }

        #endregion

        #region Default Profile

        protected void ActivateDefaultProfile()
        {
            // Called from Cleanup on both success and failure; nothing is sent unless controller
            // items were part of the run.
            if (IncludeController)
            {
                AppLoggerService.DefaultService.Debug("Activating default profile..");
                _Prime.DCBN_SetDefaultProfile(_Info);
            }
        }

        #endregion
    }
}
