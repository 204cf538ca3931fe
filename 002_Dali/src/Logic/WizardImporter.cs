/*
 * Copies DALI device configuration both ways between RenleLio XML device lists and the database
 * records Point, ECDSwitch, ECDSensor and their child rows. On import, ImportAll and
 * ImportControllers hand each controller's line file to ImportFromXML, which runs one transaction
 * per file. Each device then goes through ImportToDB, which picks a per-type Import method; those
 * methods build records with the Extract methods, write them with the SaveAs methods and join them
 * with the Link methods. On export, ExportControllers calls Export for each controller, which
 * turns stored Points back into RenleLio objects through ExtractDevice and writes one XML file per
 * line. The three batch methods share a busy flag, so only one can run at a time. They also share
 * two progress counters that callers can read while a batch runs.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Transactions;
using Lorsalix.App.Common;
using Lorsalix.App.Common.Loggers;
using Dali.Common;
using Dali.Data;
using RenleLio;

#endregion

namespace Dali.Logic
{
    public class WizardImporter
    {
        #region Variables

        /// <summary>
        /// Guards only the _IsProcessing flag. It is held just long enough to test or set the flag
        /// and is never held during an import or export.
        /// </summary>
        private readonly object syncRoot = new object();
        /// <summary>
        /// Assigned by the using statement in ImportFromXML, so it is disposed when that block
        /// ends. No other method in this class reads it.
        /// </summary>
        private DALIBuildings _db;
        /// <summary>
        /// Busy flag shared by ImportAll, ImportControllers and ExportControllers. A second batch
        /// started while the flag is set is rejected rather than queued.
        /// </summary>
        private bool _IsProcessing;

        #endregion

        #region Constructors

        public WizardImporter()
        {
        }

        #endregion

        #region Properties

        /// <summary>
        /// Progress total, reset at the start of each batch. It means scanned files in ImportAll,
        /// line files (A plus B) in ImportControllers and controllers in ExportControllers. It is
        /// written without taking syncRoot, so another thread reading it gets an unsynchronized
        /// value.
        /// </summary>
        public int TotalFileFound { get; protected set; }

        /// <summary>
        /// Incremented before each item is handled, so it counts items started. In ImportAll that
        /// includes files that are then skipped. It equals TotalFileFound once a loop finishes
        /// without an exception.
        /// </summary>
        public int TotalFileProcessed { get; protected set; }

        #endregion

        #region Methods

        /// <summary>
        /// Never waits. The first caller sets the flag and gets true, and any caller arriving while
        /// the flag is set gets false. Each caller that receives true must call Unlock in a finally
        /// block, or every later batch is refused.
        /// </summary>
        private bool TryLock()
        {
            lock (syncRoot)
            {
                if (!_IsProcessing)
                {
                    _IsProcessing = true;
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Clears the flag without checking who set it. For that reason it is called only from the
        /// finally blocks of batches whose TryLock succeeded.
        /// </summary>
        private void Unlock()
        {
            lock (syncRoot)
            {
                _IsProcessing = false;
            }
        }

        /// <summary>
        /// Scans directoryPath for device files, attaches each one to its controller's line A or B
        /// slot and imports its devices. The method returns true or throws a DaliException; it has
        /// no path that returns false.
        /// </summary>
        public bool ImportAll(string directoryPath, bool forceImport)
        {
            string errorMessage = string.Empty;

            // The busy check sits outside the try. A rejected call therefore never reaches the
            // finally below, and cannot clear the flag held by the batch that is already running.
            if (!TryLock())
            {
                throw new DaliException("Can not start process simultaneously.", true);
            }

            try
            {
                var wizardHelper = new WizardFilesHelper();
                wizardHelper.ScanFiles(directoryPath);
                TotalFileFound = wizardHelper.Files.Count();
                TotalFileProcessed = 0;

                foreach (var file in wizardHelper.Files)
                {
                    TotalFileProcessed += 1;

                    // Without forceImport, a file is skipped when FindByXmlDatabaseName finds a
                    // controller for that path. forceImport re-imports every file whose controller
                    // exists.
                    if (forceImport || ControllerInfo.FindByXmlDatabaseName(file.FilePath) == null)
                    {
                        var controller = ControllerInfo.FindById(file.ControllerId);
                        if (controller == null)
                        {
                            // A file whose ControllerId matches no controller is skipped without
                            // an error, but it has already been counted in TotalFileProcessed.
                            continue;
                        }
                        // Any line value other than Line1 is stored in slot B.
                        if (file.Line == DaliLine.Line1)
                        {
                            controller.DeviceDataFileA = file.FilePath;
                        }
                        else
                        {
                            controller.DeviceDataFileB = file.FilePath;
                        }
                        // The controller is saved with the new file path before its devices are
                        // imported, so the path stays stored even if the device import fails. The
                        // bool returned by ImportFromXML is not checked here, so the loop carries
                        // on to the next file.
                        controller.Save();

                        ImportFromXML(controller, file.Devices, file.Line);
                    }
                }
            }
            catch (DirectoryNotFoundException ex)
            {
                // A DirectoryNotFoundException gets its own message and every other exception
                // becomes "Unknown Error". In both cases the original exception is only logged,
                // and the caller sees just the DaliException thrown below.
                DaliLogger.Error("Error in ImportAll()", ex);
                errorMessage = "Directory path can not be found.";
            }
            catch (Exception ex)
            {
                DaliLogger.Error("Error in ImportAll()", ex);
                errorMessage = "Unknown Error";
            }
            finally
            {
                Unlock();
            }

            // The exception is thrown after the finally block has run, so the busy flag is already
            // clear when the caller receives it.
            if (errorMessage != string.Empty)
            {
                throw new DaliException(errorMessage, true);
            }

            return true;
        }

        /// <summary>
        /// Imports the line A and line B files of the given controllers from folderPath. It returns
        /// true or throws a DaliException. Any failure reaches the caller as DaliException(true),
        /// while the original exception is only logged.
        /// </summary>
        public bool ImportControllers(IList<ControllerInfo> controllers, string folderPath)
        {
            if (!TryLock())
            {
                throw new DaliException("Can not start process simultaneously.", true);
            }

            try
            {
                // Runs before the filters below, so those filters see the controllers after
                // WizardFilesHelper.TryFind has processed them.
                PrimeXMLFiles(controllers, folderPath);

                IList<ControllerInfo> line1Controllers =
                    controllers.Where(c => !string.IsNullOrEmpty(c.DeviceDataFileA)).ToList();
                IList<ControllerInfo> line2Controllers =
                    controllers.Where(c => !string.IsNullOrEmpty(c.DeviceDataFileB)).ToList();

                // Each line file counts once. Example: controllers X with only A set, Y with A and
                // B set and Z with only B set give 2 + 2 = 4.
                TotalFileFound = line1Controllers.Count() + line2Controllers.Count();
                TotalFileProcessed = 0;

                // All Line1 files are imported before any Line2 file. The bool results are
                // ignored, but an exception from loading a file escapes ImportFromXML and ends the
                // whole batch here.
                foreach (var controller in line1Controllers)
                {
                    TotalFileProcessed += 1;
                    ImportFromXML(controller, folderPath, DaliLine.Line1);
                }

                foreach (var controller in line2Controllers)
                {
                    TotalFileProcessed += 1;
                    ImportFromXML(controller, folderPath, DaliLine.Line2);
                }
            }
            catch (Exception ex)
            {
                DaliLogger.Error("Error in ImportAll()", ex);
                // Also reached when PageHomeLoad throws for a missing or unreadable file, because
                // the folder overload of ImportFromXML does not catch. The controllers after that
                // one are then not imported.
                throw new DaliException(true);
            }
            finally
            {
                Unlock();
            }

            return true;
        }

        /// <summary>
        /// Passes only controllers that are missing at least one line file to
        /// WizardFilesHelper.TryFind, which looks for them in folderPath.
        /// </summary>
        protected void PrimeXMLFiles(IList<ControllerInfo> controllers, string folderPath)
        {
            // A controller is passed on when either file name is null or empty. Only controllers
            // with both A and B set are left out.
            IList<ControllerInfo> controllersUpdateXMLFile =
                controllers.Where(c => string.IsNullOrEmpty(c.DeviceDataFileA) || string.IsNullOrEmpty(c.DeviceDataFileB))
                    .ToList();
            var wizardHelper = new WizardFilesHelper();
            wizardHelper.TryFind(controllersUpdateXMLFile, folderPath);
        }

        /// <summary>
        /// Reads the controller's stored A or B file name, resolves it against folderPath, loads it
        /// with RenleLio and hands the device list to the overload below. Exceptions from loading
        /// are not caught in this method.
        /// </summary>
        protected bool ImportFromXML(ControllerInfo controller, string folderPath, DaliLine line)
        {
            string filePath = line == DaliLine.Line1 ? controller.DeviceDataFileA : controller.DeviceDataFileB;
            // Path.Combine returns the second argument unchanged when it is a rooted path, so a
            // stored absolute file name ignores folderPath.
            filePath = Path.Combine(folderPath, filePath);

            var xmlReader = new RenleLio.ECGs();
            xmlReader = xmlReader.PageHomeLoad(filePath);
            return ImportFromXML(controller, xmlReader, line);
        }

        /// <summary>
        /// Imports every device in one parsed file inside one TransactionScope. It returns false if
        /// any device fails or an exception is thrown.
        /// </summary>
        protected bool ImportFromXML(ControllerInfo controller, RenleLio.ECGs listOfDevice, DaliLine line)
        {
            bool result = true;
            try
            {
                // The scopes close in reverse order: transaction, then data context, then
                // connection manager.
                using (var connection = ConnectionManager.GetManager())
                {
                    using (_db = connection.GetDataContext())
                    {
                        using (var trans = new TransactionScope())
                        {
                            // With a null controller nothing is imported, the scope is not
                            // completed and the method still returns true.
                            if (controller != null)
                            {
                                // Every ECDList entry is imported, with no QueryResult filter. The
                                // loop condition stops at the first device that returns false.
                                for (int i = 0; i < listOfDevice.ECDList.Count() && result != false; i++)
                                {
                                    RenleLio.ECG ecd = listOfDevice.ECDList[i];
                                    result = result && ImportToDB(controller, ecd, line);                                                                                               
                                }

                                for (int i = 0; i < listOfDevice.ECGList.Count() && result != false; i++)
                                {
                                    RenleLio.ECG ecg = listOfDevice.ECGList[i];
                                    // ECGList entries are imported only when QueryResult is 1; the
                                    // others are skipped and do not affect result. Export sets
                                    // QueryResult to 1, so every ECG it writes passes this filter
                                    // when read back.
                                    if (ecg.QueryResult == 1)
                                    {
                                        result = result && ImportToDB(controller, ecg, line);
                                    }                                   
                                }

                                // Complete is called only when every device succeeded. Disposing
                                // the scope without Complete rolls back the work enlisted in it,
                                // so one failed device undoes the whole file.
                                if (result)
                                {
                                    trans.Complete();
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                DaliLogger.Error("Error on Import()", ex);
                // Any exception, including one from TransactionScope itself, is logged and becomes
                // false instead of propagating.
                result = false;
            }

            return result;
        }

        /// <summary>
        /// Builds an in-memory device of the requested type, imports it through ImportToDB, then
        /// reloads the stored Point and sets its offline and polling flags.
        /// </summary>
        public Point CreateNewDevice(ControllerInfo controller, byte address, DaliLine line, bool isExtended, byte deviceType, byte switchCount, bool isCreatedOffline)
        {
            RenleLio.ECG tempDevice = null;
            // Example: type 0xB5 with switchCount 4 gives CyvetiaDC0402ECD, and 0xB5 with any
            // other count gives CyvetiaSwitchECD. Types 0xB6 and 0xB7 both give CyvetiaSensorECD
            // and 0xFD gives CyvetiaPEECD. Every other type gives a plain ECG that carries
            // isExtended.
            switch (deviceType)
            {
                case 0xB5:
                    tempDevice = switchCount == 4 ? (RenleLio.ECG)new CyvetiaDC0402ECD(address, true) : new CyvetiaSwitchECD(address, true);
                    break;
                case 0xB6:
                    tempDevice = new CyvetiaSensorECD(address, true);
                    break;
                case 0xB7:
                    tempDevice = new CyvetiaSensorECD(address, true);
                    break;
                case 0xFD:
                    tempDevice = new CyvetiaPEECD(address, true);
                    break;
                default:
                    tempDevice = new RenleLio.ECG(address, isExtended);
                    break;
            }
            // Set after construction, so ImportToDB and the stored Point get the requested type
            // whatever the constructor assigned.
            tempDevice.DeviceType = deviceType;

            // The bool from ImportToDB is not used. The Point is read back with the same site,
            // controller, line, address and extended key that SaveAsDevice uses.
            ImportToDB(controller, tempDevice, line);
            var device = Point.FindByAddress(controller.SiteId, controller.ControllerId, line, address, isExtended);
            device.IsOffline = isCreatedOffline;
            // Polling follows the extended flag: a non-extended device gets PollStatus true and an
            // extended one gets false.
            device.PollStatus = !device.IsExtended;
            device.Save();
            return device;
        }

        /// <summary>
        /// Chooses the import path from the extended flag and the runtime type. The subclass checks
        /// come before the DeviceType check, so a typed Cyvetia object never falls through to
        /// ImportDevice.
        /// </summary>
        public bool ImportToDB(ControllerInfo controller, RenleLio.ECG device, DaliLine line)
        {
            bool result = true;
            if (device.Extended)
            {
                if (device is CyvetiaSwitchECD)
                {
                    result = ImportSwitch(controller, device, line);
                }
                else if (device is CyvetiaSensorECD)
                {
                    result = ImportSensor(controller, device, line);
                }               
                else if (device is CyvetiaPEECD)
                {
                    result = ImportPESensor(controller, device, line);
                }
                else if (device is CyvetiaDC0402ECD)
                {
                    result = ImportDC0402(controller, device, line);
                }
                else if (device.DeviceType != 0xFF)
                {
                    result = ImportDevice(controller, device, line);
                }
            }
            else
            {
                // A non-extended device only gets a Point row. Success means SaveAsDevice returned
                // a Point rather than null.
                var otherDevice = SaveAsDevice(controller, device, line);
                result = otherDevice != null;
            }

            return result;
        }

        /// <summary>
        /// Turns an extended plain ECG into the matching Cyvetia subclass and imports that instead.
        /// It returns false for any device type not listed in the switch below.
        /// </summary>
        protected bool ImportDevice(ControllerInfo controller, RenleLio.ECG ecg, DaliLine line)
        {
            RenleLio.ECG extractedDevice = null;

            switch (ecg.DeviceType)
            {
                case 0xB5:
                    // Example: 0xB5 with SwitchCount 2 or 4 becomes CyvetiaDC0402ECD, and with 0
                    // or 1 it becomes CyvetiaSwitchECD. Types 0xB6 and 0xB7 become
                    // CyvetiaSensorECD.
                    if (ecg.SwitchCount > 1)
                    {
                        extractedDevice = new CyvetiaDC0402ECD(ecg.SwitchCount);
                    }
                    else
                    {
                        extractedDevice = new CyvetiaSwitchECD();
                    }                   
                    break;
                case 0xB6:
                case 0xB7:
                    extractedDevice = new CyvetiaSensorECD();
                    break;
                case 0xFD:
                    extractedDevice = new CyvetiaPEECD();
                    break;
            }
            if (extractedDevice != null)
            {
                // The new object keeps the source's Extended value of true. Being a Cyvetia
                // subclass, it reaches a typed branch of ImportToDB and does not come back here.
                extractedDevice.Extended = ecg.Extended;
                extractedDevice.QueryResult = ecg.QueryResult;
                extractedDevice.Address = ecg.Address;
                extractedDevice.DeviceType = ecg.DeviceType;
                extractedDevice.gtin = ecg.gtin;
                extractedDevice.Version = ecg.Version;
                extractedDevice.Status = ecg.Status;
                extractedDevice.Status2 = ecg.Status2;
                extractedDevice.Groups = ecg.Groups;
                extractedDevice.VersionNumber = ecg.VersionNumber;
                extractedDevice.ExtendedVersion = ecg.ExtendedVersion;
                extractedDevice.SwitchCount = ecg.SwitchCount;
                extractedDevice.Location = ecg.Location;
                return ImportToDB(controller, extractedDevice, line);
            }
            // Reached for unlisted types. In ImportFromXML this false ends the device loop and
            // stops the transaction from being completed.
            return false;
        }

        /// <summary>
        /// Saves the switch graph, then the device Point, then the row joining them. It returns
        /// true only when all three steps succeed.
        /// </summary>
        protected bool ImportSwitch(ControllerInfo controller, RenleLio.ECG ecg, DaliLine line)
        {
            CyvetiaSwitchECD sourceEcd = ecg as CyvetiaSwitchECD;
            if (sourceEcd != null)
            {
                // If the switch cannot be saved, no Point or link is written for this device.
                ECDSwitch destinationEcd = SaveAsSwitch(sourceEcd);
                if (destinationEcd != null)
                {
                    var device = SaveAsDevice(controller, ecg, line);
                    if (device != null)
                    {
                        bool result = LinkSwitchToDevice(device.PointId, destinationEcd.SwitchId);
                        if (result)
                        {
                            return true;
                        }
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Saves the sensor graph, then the device Point, then a sensor link and a link to the
        /// sensor's embedded switch when it has one. Exceptions are logged and give false.
        /// </summary>
        protected bool ImportSensor(ControllerInfo controller, RenleLio.ECG sensor, DaliLine line)
        {
            var sourceEcdSensor = sensor as CyvetiaSensorECD;
            if (sourceEcdSensor != null)
            {
                try
                {
                    ECDSensor sensorInDb = ExtractCyvetiaSensor(sourceEcdSensor);
                    // If ExtractCyvetiaSensor throws, the catch below logs it and the method
                    // returns false.
                    sensorInDb.Save();
                    // The sensor row is saved before the Point. If the Point save fails the method
                    // returns false, and ImportFromXML then leaves the transaction uncompleted.
                    var device = SaveAsDevice(controller, sensor, line);
                    if (device != null)
                    {
                        bool result = LinkSensorToDevice(device.PointId, sensorInDb.SensorId);
                        if (sensorInDb.Switch != null)
                        {
                            // Because of &&, the switch link is not attempted when the sensor link
                            // has already failed.
                            result = result && LinkSwitchToDevice(device.PointId, sensorInDb.Switch.SwitchId);
                        }
                        return result;
                    }
                }
                catch (Exception ex)
                {
                    DaliLogger.Error("Error on ImportSensor()", ex);
                }
            }

            return false;
        }

        /// <summary>
        /// Same order as ImportSensor, but a PE sensor has no embedded switch, so only the sensor
        /// link is written.
        /// </summary>
        protected bool ImportPESensor(ControllerInfo controller, RenleLio.ECG sensor, DaliLine line)
        {
            var sourceEcdPESensor = sensor as CyvetiaPEECD;
            if (sourceEcdPESensor != null)
            {
                try
                {
                    ECDSensor sensorInDb = ExtractCyvetiaPESensor(sourceEcdPESensor);
                    sensorInDb.Save();
                    var device = SaveAsDevice(controller, sensor, line);
                    if (device != null)
                    {
                        bool result = LinkSensorToDevice(device.PointId, sensorInDb.SensorId);                       
                        return result;
                    }
                }
                catch (Exception ex)
                {
                    DaliLogger.Error("Error on ImportSensor()", ex);
                }
            }

            return false;
        }

        /// <summary>
        /// Saves the Point first, then saves and links up to SwitchCount switches taken from
        /// Profiles. It returns false as soon as one switch save or link fails.
        /// </summary>
        protected bool ImportDC0402(ControllerInfo controller, RenleLio.ECG dc0402, DaliLine line)
        {
            var sourceEcdDc0402 = dc0402 as CyvetiaDC0402ECD;
            if (sourceEcdDc0402 != null)
            {
                var device = SaveAsDevice(controller, dc0402, line);
                var switches = new List<ECDSwitch>();
                if (device != null)
                {
                    int counter = 0;
                    int numberOfSwitch = sourceEcdDc0402.SwitchCount;
                    // counter advances for every slot, including null ones, so a null slot still
                    // uses up one of the SwitchCount places. Example: SwitchCount 2 with Profiles
                    // [null, s1, s2, s3] saves only s1.
                    foreach (CyvetiaSwitchECD cyvetiaSwitch in sourceEcdDc0402.Profiles)
                    {
                        if (cyvetiaSwitch != null && counter < numberOfSwitch)
                        {
                            // Each switch gets the parent's firmware version before extraction,
                            // because ExtractCyvetiaSwitch reads the version from the switch it is
                            // given.
                            cyvetiaSwitch.VersionNumber = sourceEcdDc0402.VersionNumber;
                            var AddedSwitch = SaveAsSwitch(cyvetiaSwitch);
                            if (AddedSwitch != null)
                            {
                                bool isSwitchLinked = LinkSwitchToDevice(device.PointId, AddedSwitch.SwitchId);
                                if (!isSwitchLinked)
                                {
                                    return false;
                                }
                            }
                            else
                            {
                                return false;
                            }

                            switches.Add(AddedSwitch);
                        }

                        counter++;
                    }

                    // For a two-switch device, the parent's SlaveType is stored on the first
                    // switch saved. This happens only when profile slot 0 is not null and at least
                    // one switch was saved.
                    bool dualChannel = dc0402.SwitchCount == 2;
                    if (dualChannel && sourceEcdDc0402.Profiles[0] != null && switches.Any())
                    {
                        ECDSwitch switchInDb = switches[0];
                        switchInDb.SlaveType = dc0402.SlaveType;
                        switchInDb.Save();
                    }

                    // Also true when no switch was saved, for example when every profile slot is
                    // null.
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Inserts or updates the Point for this controller, line, address and extended flag, and
        /// copies the device's fields onto it. Any exception is logged and gives null.
        /// </summary>
        protected Point SaveAsDevice(ControllerInfo controller, RenleLio.ECG ecd, DaliLine line)
        {
            try
            {
                // The same five-part key is used by CreateNewDevice and ImportBaseToDB to read the
                // Point back.
                var point = Point.FindByAddress(controller.SiteId, controller.ControllerId, line, ecd.Address, ecd.Extended);
                if (point == null)
                {
                    point = new Point();                 
                }
                point.SiteId = controller.SiteId;
                point.ControllerId = controller.ControllerId;
                point.Address = ecd.Address;
                point.DeviceType = ecd.DeviceType;
                point.gtin = ecd.gtin;
                point.DALIStatus = ecd.Status;
                point.DeviceStatus = ecd.Status2;
                // Convert.ToByte throws OverflowException for values above 255. The catch below
                // turns that into a null return.
                point.FirmwareRevision = Convert.ToInt32(ecd.VersionNumber);
                point.VersionExtended = Convert.ToByte(ecd.ExtendedVersion);
                point.IsExtended = ecd.Extended;
                point.SwitchCount = ecd.SwitchCount;
                point.Version = ecd.Version;
                point.Groups = ecd.Groups;
                // The line is stored as its enum value cast to short.
                point.Line = (short)line;
                point.Enabled = true;
                // An empty incoming Location keeps the Location already stored on an existing
                // Point.
                if (!string.IsNullOrEmpty(ecd.Location))
                {
                    point.Location = ecd.Location;
                }
                point.Save();
                return point;
            }
            catch (Exception ex)
            {
                DaliLogger.Error("Error on SaveAsDevice()", ex);
            }

            return null;
        }

        /// <summary>
        /// The switch must be saved before its user sequences. Returns null on any failure,
        /// including a null result from ExtractCyvetiaSwitch.
        /// </summary>
        protected ECDSwitch SaveAsSwitch(CyvetiaSwitchECD sourceEcdSwitch)
        {
            try
            {
                var switchInDb = ExtractCyvetiaSwitch(sourceEcdSwitch);
                switchInDb.Save();

                foreach (var sequence in switchInDb.UserSequences)
                {
                    sequence.Save();
                }

                return switchInDb;
            }
            catch (Exception ex)
            {
                DaliLogger.Error("Error on SaveAsSwitch()", ex);
            }

            return null;
        }

        /// <summary>
        /// Only CyvetiaDC0402ECD is handled, and the result is the IList&lt;ECDSwitch&gt; built by
        /// ExtractCyvetiaDc0402. Every other type gives null.
        /// </summary>
        public object ExtractCyvetiaDevice(RenleLio.ECG sourceEcd)
        {
            if (sourceEcd is CyvetiaDC0402ECD)
            {
                return ExtractCyvetiaDc0402(sourceEcd as CyvetiaDC0402ECD);
            }

            return null;
        }

        /// <summary>
        /// Builds an unsaved ECDSwitch with its timing, user sequences and profiles from a device
        /// switch. Nothing is written to the database here. Any exception is logged and gives null.
        /// </summary>
        public ECDSwitch ExtractCyvetiaSwitch(CyvetiaSwitchECD sourceEcdSwitch)
        {
            try
            {
                var switchInDb = new ECDSwitch
                {
                    FirmwareRevision = (int)sourceEcdSwitch.VersionNumber,
                    SensorTargetRatios = sourceEcdSwitch.sensor_allc_target,
                    SensorComfortTargets = sourceEcdSwitch.sensor_comfort_target,
                    OverrideSequence = sourceEcdSwitch.switch_override_sequence,
                    SequenceTrigger = sourceEcdSwitch.switch_sequence_trigger,
                    EnableOnAndUp = sourceEcdSwitch.switch_Enable_ONandUp,
                    LEDColor = (short)sourceEcdSwitch.switch_LedColor,
                    EnhancedToggleReset = sourceEcdSwitch.switch_Enhanced_Toggle_Reset,
                    PowerOnMode = (byte)sourceEcdSwitch.switch_PowerOnMode
                };
                var timing = new ECDSwitchTiming
                                 {
                                     Debounce = sourceEcdSwitch.SwitchTiming.Debounce,
                                     ShortPress = sourceEcdSwitch.SwitchTiming.ShortPress,
                                     LongPressStart = sourceEcdSwitch.SwitchTiming.LongPressStart,
                                     LongPressRepeat = sourceEcdSwitch.SwitchTiming.LongPressRepeat,
                                     ReleaseDebounce = sourceEcdSwitch.SwitchTiming.ReleaseDebounce,
                                     ShortCircuitTime = sourceEcdSwitch.SwitchTiming.ShortCurcuitTime
                                 };

                // Each user sequence holds three action ids and two delays.
                IList<ECDSequence> sequences = new List<ECDSequence>();
                foreach (var sequence in sourceEcdSwitch.UserSequences)
                {
                    var dest = new ECDSequence();
                    dest.ActionId1 = sequence.m_Action01;
                    dest.Delay1 = sequence.m_Delay01;
                    dest.ActionId2 = sequence.m_Action02;
                    dest.Delay2 = sequence.m_Delay02;
                    dest.ActionId3 = sequence.m_Action03;
                    sequences.Add(dest);
                }

                // Each profile gets its own sequence, actions and targets. Its FirmwareRevision is
                // taken from the switch built above, not from the device profile.
                IList<ECDSwitchProfile> profiles = new List<ECDSwitchProfile>();
                foreach (var profile in sourceEcdSwitch.Profiles)
                {
                    // get sequence
                    var sequence = new ECDSequence();
                    sequence.ActionId1 = profile.ProfileSequence.m_Action01;
                    sequence.Delay1 = profile.ProfileSequence.m_Delay01;
                    sequence.ActionId2 = profile.ProfileSequence.m_Action02;
                    sequence.Delay2 = profile.ProfileSequence.m_Delay02;
                    sequence.ActionId3 = profile.ProfileSequence.m_Action03;

                    // extract the profile
                    var profileInDb = new ECDSwitchProfile
                                          {
                                              FirmwareRevision = switchInDb.FirmwareRevision,
                                              FunctionType = profile.functionType,
                                              ActualLEDBrightness = profile.ledBrightness,
                                              LEDMode = profile.ledMode,
                                              AdvancedFunction = profile.advancedFunction,
                                              SequenceOverrideTime = profile.SeqOverrideTime,
                                              SequenceOverrideMode = profile.SeqOverrideMode,
                                              InvertedSensor = profile.InvertedSensor,
                                              IsPresenceSensor = profile.IsPresenceSensor,
                                              IsInverted = profile.IsInverted
                                          };

                    IList<ECDSwitchProfileAction> actions = new List<ECDSwitchProfileAction>();
                    foreach (var action in profile.Actions)
                    {
                        var actionInDb = new ECDSwitchProfileAction();
                        actionInDb.Action = action.Action;
                        actions.Add(actionInDb);
                    }

                    IList<ECDSwitchProfileTarget> targets = new List<ECDSwitchProfileTarget>();
                    foreach (var target in profile.SwitchTargets)
                    {
                        var targetInDb = new ECDSwitchProfileTarget();
                        targetInDb.Target = target.Target;
                        targets.Add(targetInDb);
                    }

                    profileInDb.UpdateChildren(sequence, actions, targets);
                    profiles.Add(profileInDb);
                }

                // The children are attached only after every profile has been built;
                // DecodeProfiles runs on the finished graph.
                switchInDb.UpdateChildren(timing, sequences, profiles);
                switchInDb.DecodeProfiles();

                return switchInDb;
            }
            catch (Exception ex)
            {
                DaliLogger.Error("Error on ExtractCyvetiaSwitch()", ex);
            }

            return null;
        }

        /// <summary>
        /// Builds an unsaved ECDSensor with its embedded switch, its profiles and, for the first
        /// profile only, PE settings. Unlike ExtractCyvetiaSwitch, this method has no catch, so
        /// callers must handle its exceptions.
        /// </summary>
        public ECDSensor ExtractCyvetiaSensor(CyvetiaSensorECD sourceEcdSensor)
        {
            // The firmware version is copied to the embedded switch first, because
            // ExtractCyvetiaSwitch reads it from the switch.
            sourceEcdSensor.m_SensorSwitch.VersionNumber = sourceEcdSensor.VersionNumber;

            var switchInDb = ExtractCyvetiaSwitch(sourceEcdSensor.m_SensorSwitch);
            var sensorInDb = new ECDSensor
                                 {
                                     FirmwareRevision = (int)sourceEcdSensor.VersionNumber,
                                     SensorTargetRatios = sourceEcdSensor.sensor_allc_target,
                                     SensorComfortTargets = sourceEcdSensor.sensor_comfort_target,
                                     MotionOn = sourceEcdSensor.sensor_motion_on,
                                     TriggeredByOthers = sourceEcdSensor.sensor_triggered_by_others,
                                     LastOn = sourceEcdSensor.sensor_last_on,
                                     PEOffOnScene = sourceEcdSensor.sensor_PE_OffOnScence,
                                     LuxFollowing = sourceEcdSensor.sensor_Lux_Following,
                                     TwilightEnabled = (short)sourceEcdSensor.sensor_Lux_TwilightEnabled,
                                     Ping = (short)sourceEcdSensor.sensor_Ping,
                                     PermissionMode = (short)sourceEcdSensor.sensor_PermmisionMode,
                                     PowerOnMode = (short)sourceEcdSensor.sensor_PowerOnMode,
                                     IsLegacyMode = sourceEcdSensor.sensor_IsLegacyMode
                                 };
            IList<ECDSensorProfile> profiles = new List<ECDSensorProfile>();
            // Profiles are walked by index because index 0 is handled differently for the PE
            // settings below.
            for (int i = 0; i < sourceEcdSensor.Profiles.Count(); i++)
            {
                var profile = sourceEcdSensor.Profiles[i];
                var profileInDb = new ECDSensorProfile();
                profileInDb.AdvancedFunction = profile.advancedFunction;
                profileInDb.OverrideTime = profile.sensor_override_time;
                profileInDb.PowerOnMode = profile.sensor_power_on_mode;
                profileInDb.IdleOffTime = profile.sensor_idle_off_time;
                profileInDb.OffMode = profile.sensor_off_mode;
                profileInDb.OnMode = profile.sensor_on_mode;
                profileInDb.Mode = profile.sensor_mode;
                profileInDb.ListenOnMode = profile.sensor_listen_on_mode;
                profileInDb.ListenOffMode = profile.sensor_listen_off_mode;
                profileInDb.PIRSensitivity = profile.sensor_pir_sensitivity;
                profileInDb.TargetLuxHighBytes = profile.sensor_target_lux_hb;
                profileInDb.TargetLuxLowBytes = profile.sensor_target_lux_lb;
                profileInDb.LuxTolerance = profile.sensor_lux_tolerance;
                profileInDb.LightActionTime = profile.sensor_light_action_time;
                profileInDb.LightStepTime = profile.sensor_light_step_time;
                profileInDb.QueryStatus = profile.sensor_query_status;
                profileInDb.ComfortLevel = profile.sensor_comfort_level;
                profileInDb.SensorRange = profile.lux_sensor_range;
                profileInDb.WarnMode = (byte) profile.sensor_warnmode;
                // SensorId and SensorProfileId are read from objects that have not been saved yet,
                // so they carry whatever those new objects hold at this point.
                profileInDb.SensorId = sensorInDb.SensorId;

                // IsLuxEnabled is set only when the device profile has no PE settings. Otherwise
                // it keeps the ECDSensorProfile default.
                if (profile.PeProfileSettings == null)
                {
                    profileInDb.IsLuxEnabled = false;
                }

                profiles.Add(profileInDb);

                ECDSensorProfilePE peSettingInDb = null;
                // Only the first profile can get a PE settings row. Later profiles pass null to
                // UpdateChildren even when the device supplies PE settings for them.
                if (i == 0 && profile.PeProfileSettings != null)
                {
                    var peProfile = profile.PeProfileSettings;
                    peSettingInDb = new ECDSensorProfilePE();
                    peSettingInDb.SensorProfileId = profileInDb.SensorProfileId;
                    CopyFromPEProfile(peProfile, peSettingInDb);
                    // The twilight PIR flag lives on the sensor in the device data but is stored
                    // on profile 0's PE settings; only the value 1 means true.
                    peSettingInDb.TwilightUsePir = sourceEcdSensor.sensor_Lux_TwilightUsePir == 1;
                }

                IList<ECDSensorTarget> targets = new List<ECDSensorTarget>();
                foreach (var target in profile.SensorTargets)
                {
                    var targetInDb = new ECDSensorTarget();
                    targetInDb.TargetId = target.Target;
                    targetInDb.SensorProfileId = profileInDb.SensorProfileId;
                    targets.Add(targetInDb);
                }

                profileInDb.UpdateChildren(peSettingInDb, targets);
            }

            sensorInDb.UpdateChildren(switchInDb, profiles);
            sensorInDb.DecodeProfiles();

            return sensorInDb;
        }

        /// <summary>
        /// Builds an unsaved ECDSensor for a PE device. Only four sensor-level fields are copied,
        /// and every profile gets its own PE settings row and targets.
        /// </summary>
        public ECDSensor ExtractCyvetiaPESensor(CyvetiaPEECD sourceEcdPESensor)
        {
            var sensorInDb = new ECDSensor
            {
                LastOn = sourceEcdPESensor.sensor_last_on,
                PEOffOnScene = sourceEcdPESensor.sensor_PE_OffOnScence,
                LuxFollowing = sourceEcdPESensor.sensor_Lux_Following,
                TwilightEnabled = (short)sourceEcdPESensor.sensor_Lux_TwilightEnabled,
            };

            IList<ECDSensorProfile> profiles = new List<ECDSensorProfile>();
            for (int i = 0; i < sourceEcdPESensor.Profiles.Count(); i++)
            {
                CyvetiaPEProfile profile = sourceEcdPESensor.Profiles[i];               

                var profileInDb = new ECDSensorProfile
                {             
                    TargetLuxHighBytes = profile.sensor_target_lux_hb,
                    TargetLuxLowBytes = profile.sensor_target_lux_lb,
                    LuxTolerance = profile.sensor_lux_tolerance,
                    LightActionTime = profile.sensor_light_action_time,
                    LightStepTime = profile.sensor_light_step_time,
                    QueryStatus = profile.sensor_query_status,
                    ComfortLevel = profile.sensor_comfort_level,
                    SensorRange = profile.lux_sensor_range,
                    SensorId = sensorInDb.SensorId,
                    Mode = profile._sensor_mode
                };
                profiles.Add(profileInDb);

                ECDSensorProfilePE peSettingInDb = new ECDSensorProfilePE();
                peSettingInDb.SensorProfileId = profileInDb.SensorProfileId;
                CopyFromPEProfile(profile, peSettingInDb);

                IList<ECDSensorTarget> targets = new List<ECDSensorTarget>();
                foreach (var target in profile.PETargets)
                {
                    var targetInDb = new ECDSensorTarget();
                    targetInDb.TargetId = target.Target;
                    targetInDb.SensorProfileId = profileInDb.SensorProfileId;
                    targets.Add(targetInDb);
                }

                profileInDb.UpdateChildren(peSettingInDb, targets);
            }

            // A PE sensor has no embedded switch, so null is passed where ExtractCyvetiaSensor
            // passes the switch.
            sensorInDb.UpdateChildren(null, profiles);
            sensorInDb.DecodeProfiles();

            return sensorInDb;
        }

        /// <summary>
        /// Copies the nine PE fields from a device profile into a stored PE settings row with no
        /// conversion. It is used by both sensor extraction paths.
        /// </summary>
        protected void CopyFromPEProfile(CyvetiaPEProfile source, ECDSensorProfilePE destination)
        {
            destination.RatioTarget1 = source.m_RatioTarget1;
            destination.RatioTarget2 = source.m_RatioTarget2;
            destination.RatioTarget3 = source.m_RatioTarget3;
            destination.RatioTarget4 = source.m_RatioTarget4;
            destination.PEStep = source.m_PE_Step;
            destination.Tolerance = source.m_PE_Tolerance;
            destination.ActionTime = source.m_PE_ActionTime;
            destination.TwilightOff = source.m_PE_TwilightOff;
            destination.TwilightOn = source.m_PE_TwilightOn;
        }

        /// <summary>
        /// Builds unsaved switch records using the same slot selection as ImportDC0402: at most
        /// SwitchCount entries, with null slots skipped but counted. A switch that fails extraction
        /// is added as null.
        /// </summary>
        protected IList<ECDSwitch> ExtractCyvetiaDc0402(CyvetiaDC0402ECD sourceEcdDc0402)
        {
            int counter = 0;
            int numberOfSwitch = sourceEcdDc0402.SwitchCount;

            IList<ECDSwitch> switches = new List<ECDSwitch>();
            foreach (CyvetiaSwitchECD cyvetiaSwitch in sourceEcdDc0402.Profiles)
            {
                if (cyvetiaSwitch != null && counter < numberOfSwitch)
                {
                    cyvetiaSwitch.VersionNumber = sourceEcdDc0402.VersionNumber;
                    var switchInDb = ExtractCyvetiaSwitch(cyvetiaSwitch);
                    switches.Add(switchInDb);
                }

                counter++;
            }

            // Example: a 0xB5 device with SwitchCount 2 stores its SlaveType on the first
            // extracted switch; other combinations leave SlaveType untouched.
            if ((sourceEcdDc0402.DeviceType == 0xB5) && (sourceEcdDc0402.SwitchCount == 2))
            {
                switches[0].SlaveType = sourceEcdDc0402.SlaveType;
            }

            return switches;
        }

        /// <summary>
        /// Writes one DeviceSwitch join row. Any exception is logged and gives false.
        /// </summary>
        protected bool LinkSwitchToDevice(int deviceId, int switchId)
        {
            try
            {
                var deviceSwitch = new DeviceSwitch { DeviceId = deviceId, SwitchId = switchId };
                deviceSwitch.Save();
                return true;
            }
            catch (Exception ex)
            {
                DaliLogger.Error("Error on LinkSwitchToDevice()", ex);
            }

            return false;
        }

        /// <summary>
        /// Writes one DeviceSensor join row. Any exception is logged and gives false.
        /// </summary>
        protected bool LinkSensorToDevice(int deviceId, int sensorId)
        {
            try
            {
                var deviceSensor = new DeviceSensor { DeviceId = deviceId, SensorId = sensorId };
                deviceSensor.Save();
                return true;
            }
            catch (Exception ex)
            {
                DaliLogger.Error("Error on LinkSensorToDevice()", ex);
            }

            return false;
        }

        /// <summary>
        /// Writes one XML file per line that has selected devices. It returns false only when an
        /// exception is thrown, and that exception is logged with the controller id, or -1 when
        /// controller is null.
        /// </summary>
        public bool Export(ControllerInfo controller, string folderPath)
        {
            var result = true;
            try
            {
                if (controller != null)
                {
                    foreach (var line in new[] { DaliLine.Line1, DaliLine.Line2 })
                    {
                        var lineInfo = new LineInfo(controller, line);
                        // A line with no selected ECDs and no selected ECGs produces no file.
                        if ((lineInfo.SelectedECDs.Count() > 0) || (lineInfo.SelectedECGs.Count() > 0))
                        {
                            string fileName = line == DaliLine.Line1 ? controller.DeviceDataFileA : controller.DeviceDataFileB;
                            // With no stored file name, the name is built from the IP address:
                            // Line1 gives IPAddress followed by "_0.xml" and Line2 gives IPAddress
                            // followed by "_1.xml".
                            if (string.IsNullOrEmpty(fileName) && !string.IsNullOrEmpty(controller.IPAddress))
                            {
                                fileName = string.Format("{0}_{1}.xml", controller.IPAddress, line == DaliLine.Line1 ? "0" : "1");
                            }
                            // With neither a stored name nor an IP address, the line is skipped
                            // without an error.
                            if (!string.IsNullOrEmpty(fileName))
                            {
                                var list = new RenleLio.ECGs();
                                // Selected ECDs are added before selected ECGs, and both go into
                                // the same RenleLio list.
                                foreach (var point in lineInfo.SelectedECDs)
                                {
                                    var device = ExtractDevice(point);
                                    list.AddECGs(device);
                                }
                                foreach (var point in lineInfo.SelectedECGs)
                                {
                                    var device = ExtractDevice(point);
                                    list.AddECGs(device);
                                }

                                string path = Path.Combine(folderPath, fileName);
                                list.PageHomeSave(list, path);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                result = false;
                DaliLogger.Error(string.Format("Error exporting Controller '{0}'", controller != null ? controller.ControllerId : -1), ex);
            }

            return result;
        }

        public bool ExportControllers(IList<ControllerInfo> controllers, string folderPath)
        {
            if (!TryLock())
            {
                throw new DaliException("Can not start process simultaneously.", true);
            }

            try
            {
                // Returns false without exporting when the folder does not exist. The finally
                // block still clears the busy flag.
                if (!Directory.Exists(folderPath))
                {
                    return false;
                }

                TotalFileFound = controllers.Count();
                TotalFileProcessed = 0;
                foreach (var controller in controllers)
                {
                    TotalFileProcessed += 1;
                    // Export catches and logs its own errors, so one failing controller does not
                    // stop the others. This method still returns true in that case.
                    Export(controller, folderPath);
                }
            }
            catch (Exception ex)
            {
                DaliLogger.Error("Error in ImportAll()", ex);
                throw new DaliException(true);
            }
            finally
            {
                Unlock();
            }

            return true;
        }

        /// <summary>
        /// Converts a stored Point into a RenleLio device. Extended devices become a typed Cyvetia
        /// object chosen by Model, and everything else becomes a plain ECG. The common fields are
        /// then copied last.
        /// </summary>
        public RenleLio.ECG ExtractDevice(Dali.Data.Point device)
        {
            RenleLio.ECG extractedDevice = null;
            if (device.IsExtended)
            {
                switch (device.Model)
                {
                    case DeviceModel.Switch:
                        if (device.Switches.Any())
                        {
                            // A Switch model with SwitchCount 2 is exported as a DC0402 carrying
                            // both stored switches. Any other count exports only the first switch.
                            if (device.SwitchCount == 2)
                            {
                                extractedDevice = ExtractDC0402(device.Switches);
                            }
                            else
                            {
                                extractedDevice = ExtractSwitch(device.Switches[0]);
                            }                            
                        }
                        break;

                    case DeviceModel.Sensor:
                        // The Sensor model needs both a stored switch and a stored sensor; without
                        // both, it falls back to a plain ECG.
                        if (device.Switches.Any() && device.Sensors.Any())
                        {
                            extractedDevice = ExtractSensor(device.Sensors[0], device.Switches[0]);
                        }
                        break;

                    case DeviceModel.SensorPIR:                      
                        if (device.Sensors.Any())
                        {
                            // The SensorPIR model is exported without an embedded switch.
                            extractedDevice = ExtractSensor(device.Sensors[0], null);
                        }
                        break;

                    case DeviceModel.SensorPE:
                        if (device.Sensors.Any())
                        {
                            extractedDevice = ExtractPESensor(device.Sensors[0]);
                        }
                        break;

                    case DeviceModel.DC0402:
                        if (device.Switches.Any())
                        {
                            extractedDevice = ExtractDC0402(device.Switches);
                        }
                        break;

                    default:
                        AppLoggerService.DefaultService.Warn(string.Format("Fail to export {0}. Unsupported model: {1}.", device.Code, device.Model));
                        break;
                }
            }

            // Unsupported models, missing child records and non-extended devices all end up as a
            // plain ECG.
            if (extractedDevice == null)
            {
                extractedDevice = new RenleLio.ECG();
            }
            // A negative DeviceType becomes 0. Convert.ToByte throws OverflowException for values
            // above 255 here and in the following conversions.
            var deviceType = device.DeviceType < 0? 0 : device.DeviceType;
            extractedDevice.Address = Convert.ToByte(device.Address);
            // This overwrites the DeviceType that ExtractSwitch set, so the exported type always
            // comes from the Point.
            extractedDevice.DeviceType = Convert.ToByte(deviceType);
            extractedDevice.Status = Convert.ToByte(device.DALIStatus);
            extractedDevice.Status2 = Convert.ToByte(device.DeviceStatus);
            extractedDevice.VersionNumber = Convert.ToUInt32(device.FirmwareRevision);
            extractedDevice.ExtendedVersion = Convert.ToUInt32(device.VersionExtended ?? 0);
            extractedDevice.gtin = device.gtin;
            extractedDevice.Extended = device.IsExtended;
            extractedDevice.SwitchCount = Convert.ToByte(device.SwitchCount);
            extractedDevice.Version = Convert.ToByte(device.Version);
            extractedDevice.Groups = Convert.ToUInt16(device.Groups);
            // Set to 1 so that ImportFromXML accepts the device when the exported file is imported
            // again.
            extractedDevice.QueryResult = 1;
            extractedDevice.Location = device.Location;

            return extractedDevice;
        }

        /// <summary>
        /// Rebuilds a RenleLio switch from a stored ECDSwitch with its timing, user sequences and
        /// profiles. DeviceType, Extended and QueryResult are fixed here.
        /// </summary>
        protected RenleLio.CyvetiaSwitchECD ExtractSwitch(ECDSwitch switchInDb)
        {
            var ecdSwitch = new RenleLio.CyvetiaSwitchECD();
            ecdSwitch.DeviceType = 0xB5;
            ecdSwitch.Extended = true;
            ecdSwitch.QueryResult = 1;
            ecdSwitch.sensor_allc_target = switchInDb.SensorTargetRatios;
            ecdSwitch.sensor_comfort_target = switchInDb.SensorComfortTargets;
            ecdSwitch.switch_override_sequence = switchInDb.OverrideSequence;
            ecdSwitch.switch_sequence_trigger = switchInDb.SequenceTrigger;
            ecdSwitch.switch_Enable_ONandUp = switchInDb.EnableOnAndUp;
            ecdSwitch.switch_LedColor = switchInDb.LEDColor;
            ecdSwitch.switch_Enhanced_Toggle_Reset = switchInDb.EnhancedToggleReset;
            ecdSwitch.switch_PowerOnMode = switchInDb.PowerOnMode;

            var switchTiming = new RenleLio.CyvetiaSwitchTiming
                                   {
                                       Debounce = Convert.ToByte(switchInDb.Timing.Debounce),
                                       ShortPress = Convert.ToByte(switchInDb.Timing.ShortPress),
                                       LongPressStart = Convert.ToByte(switchInDb.Timing.LongPressStart),
                                       LongPressRepeat = Convert.ToByte(switchInDb.Timing.LongPressRepeat),
                                       ReleaseDebounce = Convert.ToByte(switchInDb.Timing.ReleaseDebounce),
                                       ShortCurcuitTime = Convert.ToByte(switchInDb.Timing.ShortCircuitTime),
                                   };
            ecdSwitch.SwitchTiming = switchTiming;

            // The output arrays are sized from the stored child counts, so an empty list gives an
            // empty array.
            int count = switchInDb.UserSequences.Count();
            var sequences = new RenleLio.CyvetiaUserSequence[count];
            for (int i = 0; i < count; i++)
            {
                var dbSequence = switchInDb.UserSequences[i];
                var sequence = new RenleLio.CyvetiaUserSequence();
                sequence.m_Action01 = Convert.ToByte(dbSequence.ActionId1);
                sequence.m_Delay01 = Convert.ToByte(dbSequence.Delay1);
                sequence.m_Action02 = Convert.ToByte(dbSequence.ActionId2);
                sequence.m_Delay02 = Convert.ToByte(dbSequence.Delay2);
                sequence.m_Action03 = Convert.ToByte(dbSequence.ActionId3);
                sequences[i] = sequence;
            }
            ecdSwitch.UserSequences = sequences;

            count = switchInDb.Profiles.Count();
            var profiles = new RenleLio.CyvetiaSwitchProfile[count];
            for (int i = 0; i < count; i++)
            {
                var dbProfile = switchInDb.Profiles[i];

                var profile = new RenleLio.CyvetiaSwitchProfile();
                profile.functionType = dbProfile.FunctionType;
                profile.ledBrightness = dbProfile.ActualLEDBrightness;
                profile.ledMode = dbProfile.LEDMode;
                profile.advancedFunction = dbProfile.AdvancedFunction;
                profile.SeqOverrideTime = dbProfile.SequenceOverrideTime;
                profile.SeqOverrideMode = dbProfile.SequenceOverrideMode;
                profile.InvertedSensor = dbProfile.InvertedSensor;
                profile.IsPresenceSensor = dbProfile.IsPresenceSensor;
                profile.IsInverted = dbProfile.IsInverted;

                var actions = ExtractSwitchProfileAction(dbProfile.Actions);
                profile.Actions = actions;

                var targets = ExtractSwitchProfileTarget(dbProfile.Targets);
                profile.SwitchTargets = targets;

                var sequence = new RenleLio.CyvetiaUserSequence();
                sequence.m_Action01 = Convert.ToByte(dbProfile.Sequence.ActionId1);
                sequence.m_Delay01 = Convert.ToByte(dbProfile.Sequence.Delay1);
                sequence.m_Action02 = Convert.ToByte(dbProfile.Sequence.ActionId2);
                sequence.m_Delay02 = Convert.ToByte(dbProfile.Sequence.Delay2);
                sequence.m_Action03 = Convert.ToByte(dbProfile.Sequence.ActionId3);
                profile.ProfileSequence = sequence;

                profiles[i] = profile;
            }
            ecdSwitch.Profiles = profiles;

            return ecdSwitch;
        }

        /// <summary>
        /// Copies each stored action into a new array of the same length, keeping the list order.
        /// </summary>
        protected RenleLio.CyvetiaAction[] ExtractSwitchProfileAction(IList<ECDSwitchProfileAction> actions)
        {
            int actionCounter = 0;
            var dest = new RenleLio.CyvetiaAction[actions.Count()];
            foreach (var dbAction in actions)
            {
                var action = new RenleLio.CyvetiaAction();
                action.Action = dbAction.Action;
                dest[actionCounter++] = action;
            }

            return dest;
        }

        /// <summary>
        /// Same as the action copy, but each target id is converted to a byte, which throws above
        /// 255.
        /// </summary>
        protected RenleLio.CyvetiaTarget[] ExtractSwitchProfileTarget(IList<ECDSwitchProfileTarget> targets)
        {
            int targetCounter = 0;
            var dest = new RenleLio.CyvetiaTarget[targets.Count()];
            foreach (var dbTarget in targets)
            {
                var target = new RenleLio.CyvetiaTarget();
                target.Target = Convert.ToByte(dbTarget.Target);
                dest[targetCounter++] = target;
            }

            return dest;
        }

        /// <summary>
        /// Rebuilds a RenleLio sensor from a stored ECDSensor, with an optional embedded switch. It
        /// reverses the field mapping of ExtractCyvetiaSensor.
        /// </summary>
        protected CyvetiaSensorECD ExtractSensor(ECDSensor sensor, ECDSwitch switchInDb)
        {
            var ecdSensor = new RenleLio.CyvetiaSensorECD();
            ecdSensor.sensor_allc_target = sensor.SensorTargetRatios;
            ecdSensor.sensor_comfort_target = sensor.SensorComfortTargets;
            ecdSensor.sensor_motion_on = sensor.MotionOn;
            ecdSensor.sensor_triggered_by_others = sensor.TriggeredByOthers;
            ecdSensor.sensor_last_on = sensor.LastOn;
            ecdSensor.sensor_PE_OffOnScence = sensor.PEOffOnScene;
            ecdSensor.sensor_Lux_Following = sensor.LuxFollowing;
            ecdSensor.sensor_Lux_TwilightEnabled = sensor.TwilightEnabled ?? 0;
            ecdSensor.sensor_Ping = sensor.Ping;
            ecdSensor.sensor_PermmisionMode = sensor.PermissionMode;
            ecdSensor.sensor_PowerOnMode = sensor.PowerOnMode;
            ecdSensor.sensor_IsLegacyMode = sensor.IsLegacyMode;

            int count = sensor.Profiles.Count();
            var profiles = new RenleLio.CyvetiaSensorProfile[count];
            for (int i = 0; i < count; i++)
            {
                var dbProfile = sensor.Profiles[i];
                var profile = new RenleLio.CyvetiaSensorProfile();
                profile.advancedFunction = dbProfile.AdvancedFunction;
                profile.sensor_override_time = dbProfile.OverrideTime;
                profile.sensor_power_on_mode = dbProfile.PowerOnMode;
                profile.sensor_idle_off_time = dbProfile.IdleOffTime;
                profile.sensor_off_mode = dbProfile.OffMode;
                profile.sensor_on_mode = dbProfile.OnMode;
                profile.sensor_mode = dbProfile.Mode;
                profile.sensor_listen_on_mode = dbProfile.ListenOnMode;
                profile.sensor_listen_off_mode = dbProfile.ListenOffMode;
                profile.sensor_pir_sensitivity = dbProfile.PIRSensitivity;
                profile.sensor_target_lux_hb = Convert.ToSingle(dbProfile.TargetLuxHighBytes);
                profile.sensor_target_lux_lb = dbProfile.TargetLuxLowBytes;
                profile.sensor_lux_tolerance = dbProfile.LuxTolerance;
                profile.sensor_light_action_time = dbProfile.LightActionTime;
                profile.sensor_light_step_time = dbProfile.LightStepTime;
                profile.sensor_query_status = dbProfile.QueryStatus;
                profile.sensor_comfort_level = dbProfile.ComfortLevel;
                profile.lux_sensor_range = dbProfile.SensorRange;
                profile.sensor_warnmode = dbProfile.WarnMode;

                // PE values are copied only when the new device profile already has a
                // PeProfileSettings object and the stored profile has PE settings.
                if (profile.PeProfileSettings != null && dbProfile.PESettings != null)
                {
                    CopyPEProfile(dbProfile, profile.PeProfileSettings);

                    // As on import, the twilight PIR flag is read only from profile 0's PE
                    // settings: true gives 1 and false gives 0.
                    if (i == 0)
                    {
                        ecdSensor.sensor_Lux_TwilightUsePir = dbProfile.PESettings.TwilightUsePir ? 1 : 0;
                    }
                }

                var targets = ExtractSensorProfileTarget(dbProfile.Targets);
                profile.SensorTargets = targets;

                profiles[i] = profile;
            }
            ecdSensor.Profiles = profiles;

            // With a null switch, m_SensorSwitch keeps whatever the CyvetiaSensorECD constructor
            // gave it.
            if (switchInDb != null)
            {
                var ecdSwitch = ExtractSwitch(switchInDb);
                ecdSensor.m_SensorSwitch = ecdSwitch;
            }

            return ecdSensor;
        }

        /// <summary>
        /// Rebuilds a RenleLio PE sensor with four sensor-level fields, and each profile's values
        /// and targets copied through CopyPEProfile.
        /// </summary>
        protected RenleLio.CyvetiaPEECD ExtractPESensor(ECDSensor sensor)
        {
            var ecdSensor = new RenleLio.CyvetiaPEECD();
            ecdSensor.sensor_last_on = sensor.LastOn;
            ecdSensor.sensor_PE_OffOnScence = sensor.PEOffOnScene;
            ecdSensor.sensor_Lux_Following = sensor.LuxFollowing;
            ecdSensor.sensor_Lux_TwilightEnabled = sensor.TwilightEnabled ?? 0;

            int count = sensor.Profiles.Count();
            var profiles = new RenleLio.CyvetiaPEProfile[count];
            for (int i = 0; i < count; i++)
            {
                var dbProfile = sensor.Profiles[i];
                var profile = new RenleLio.CyvetiaPEProfile();
                CopyPEProfile(dbProfile, profile);             
                var targets = ExtractSensorProfileTarget(dbProfile.Targets);
                profile.PETargets = targets;
                profiles[i] = profile;
            }
            ecdSensor.Profiles = profiles;

            return ecdSensor;
        }

        /// <summary>
        /// Does nothing when either argument is null. The PE-specific fields are copied only when
        /// PESettings exists; the lux and timing fields below are always copied.
        /// </summary>
        protected void CopyPEProfile(ECDSensorProfile source, RenleLio.CyvetiaPEProfile destination)
        {
            if (source != null && destination != null)
            {
                if (source.PESettings != null)
                {
                    destination.m_RatioTarget1 = (byte)source.PESettings.RatioTarget1;
                    destination.m_RatioTarget2 = (byte)source.PESettings.RatioTarget2;
                    destination.m_RatioTarget3 = (byte)source.PESettings.RatioTarget3;
                    destination.m_RatioTarget4 = (byte)source.PESettings.RatioTarget4;
                    destination.m_PE_Step = (byte)source.PESettings.PEStep;
                    destination.m_PE_Tolerance = (byte)source.PESettings.Tolerance;
                    destination.m_PE_ActionTime = (byte)source.PESettings.ActionTime;
                    destination.m_PE_TwilightOff = source.PESettings.TwilightOff;
                    destination.m_PE_TwilightOn = source.PESettings.TwilightOn;
                }

                destination.sensor_lux_tolerance = source.LuxTolerance;
                destination.sensor_light_action_time = source.LightActionTime;
                destination.sensor_light_step_time = source.LightStepTime;
                destination.sensor_query_status = source.QueryStatus;
                destination.sensor_comfort_level = source.ComfortLevel;
                destination.lux_sensor_range = source.SensorRange;
                destination.sensor_target_lux_hb = Convert.ToSingle(source.TargetLuxHighBytes);
                destination.sensor_target_lux_lb = source.TargetLuxLowBytes;

                destination._sensor_mode = source.Mode;
            }
        }

        /// <summary>
        /// Sensor targets store their id in TargetId, whereas switch targets use Target; each is
        /// converted to a byte.
        /// </summary>
        protected RenleLio.CyvetiaTarget[] ExtractSensorProfileTarget(IList<ECDSensorTarget> targets)
        {
            int count = targets.Count();
            var dest = new RenleLio.CyvetiaTarget[count];
            for (int i = 0; i < count; i++)
            {
                var dbTarget = targets[i];
                var target = new RenleLio.CyvetiaTarget();
                target.Target = Convert.ToByte(dbTarget.TargetId);
                dest[i] = target;
            }

            return dest;
        }

        /// <summary>
        /// Always produces four switch slots. Example: two stored switches fill slots 0 and 1 from
        /// the database, and slots 2 and 3 get new empty CyvetiaSwitchECD objects.
        /// </summary>
        protected RenleLio.CyvetiaDC0402ECD ExtractDC0402(IList<ECDSwitch> switches)
        {
            var dc0402 = new RenleLio.CyvetiaDC0402ECD();
            int configuredSwitches = switches.Count();
            var result = new RenleLio.CyvetiaSwitchECD[4];
            for (int i = 0; i < 4; i++)
            {
                var cyvetiaSwitch = (i < configuredSwitches) ? ExtractSwitch(switches[i]) : new RenleLio.CyvetiaSwitchECD();
                result[i] = cyvetiaSwitch;
            }            

            // SlaveType is exported only for exactly two stored switches, and only when the first
            // switch's SlaveType is not 0xFF.
            if (configuredSwitches == 2 && switches[0].SlaveType != 0xFF)
            {
                dc0402.SlaveType = (byte)switches[0].SlaveType;
            }
            dc0402.Profiles = result;

            return dc0402;
        }

        /// <summary>
        /// Writes a Point back through the full import path by turning it into a RenleLio device
        /// and re-importing it. On success the stored row is read again and copied onto the
        /// caller's object.
        /// </summary>
        public bool ImportBaseToDB(ControllerInfo controller, DaliLine line, Point device)
        {
            RenleLio.ECG ecg = ExtractDevice(device);
            bool result = ImportToDB(controller, ecg, line);
            if (result)
            {
                // The lookup uses device.LineType, while the import used the line argument. The
                // two must match for the saved row to be found.
                var db_device = Point.FindByAddress(device.SiteId, device.ControllerId, device.LineType, device.Address, device.IsExtended);
                // AutoMapper copies the reloaded row's values onto the existing device object, so
                // the caller's reference is updated in place.
                AutoMapper.Mapper.Map(db_device, device);
            }
            return result;
        }
        #endregion
    }
}
