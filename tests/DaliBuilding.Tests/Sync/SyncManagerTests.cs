/*
 * Syncs stored controllers through SyncManager.Sync against StandInController objects and checks
 * the outcome passed to SyncCompleted. The first test saves a full set of rows for controller 70
 * and checks several things: the one reported error, that writes fall between a stop and a run
 * frame, the records the controller stored, and the settings written into the devices. The second
 * test sets a licence restriction from a dongle and checks that the sync fails without starting or
 * sending a frame. Sync waits on the completion event, so each test reads the outcome on its own
 * thread.
 */
namespace DaliBuilding.Tests.Sync
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading;
    using Dali.Common;
    using Dali.Common.License;
    using Dali.Common.License.DataProxy;
    using Dali.Data;
    using Dali.LineControllerPrime;
    using global::LineController;
    using Lorsalix.App.Common;
    using Xunit;

    /// <summary>
    /// A stored controller synced through SyncManager.Sync, as the desktop program's sync queue
    /// hands it over, to a line controller stand-in (controllers 70 and 71 on 127.0.0.70-71).
    /// </summary>
    [Collection("Database")]
    public class SyncManagerTests
    {
        [Fact]
        public void StoredControllerIsSyncedAndAMissingDeviceIsReported()
        {
            // Only addresses 5 and 8 on line A have devices, so the point saved at address 6 has
            // nothing to sync to.
            var ecg = DaliDevice.Ecg(5);
            var ecd = DaliDevice.Switch(8);
            using (var controller = Start("127.0.0.70", 70, ecg, ecd))
            {
                var ecgPoint = NewPoint(0, 5, false, 0x0005);
                var missing = NewPoint(0, 6, false, 0);
                var ecdPoint = NewPoint(0, 8, true, 0x0100);
                // 0x01020304 shows up as bytes 1, 2, 3 and 4 in the switch's memory bank 2, as
                // checked at the end.
                var switchSettings = new ECDSwitch { SensorTargetRatios = 0x01020304, PowerOnMode = 2 };
                switchSettings.Save();
                new DeviceSwitch { DeviceId = ecdPoint.PointId, SwitchId = switchSettings.SwitchId }.Save();
                var settings = ECGSettings.CreateDefaultSettings();
                settings.PointId = ecgPoint.PointId;
                settings.MaxLevel = 200;
                settings.MinLevel = 20;
                settings.FadeTime = 3;
                settings.Scene2 = 120;
                // Save reports success as a bool, so a failed settings row stops the test here.
                Assert.True(settings.Save());

                var group = new Group { SiteId = 1, ControllerId = 70, Id = 3, Code = "GA03", Description = "hall", Enabled = true };
                group.Save();
                new GroupDevice { GroupId = group.GroupId, DeviceId = ecgPoint.PointId }.Save();
                var timer = new Dali.Data.Timer { SiteId = 1, ControllerId = 70, Id = 5, Code = "TMR05", Enabled = true, StartDate = new DateTime(2026, 3, 4), Duration = 2, Mask = 0x7F, StartTime = 0x1234, Style = 1, EndTime = 0x2345, Interval = 0x10 };
                timer.Save();
                new GroupTimer { GroupId = group.GroupId, TimerId = timer.TimerId, Mask = "8000" }.Save();
                group.Save();
                new Holiday { SiteId = 1, ControllerId = 70, Id = 2, Code = "HOL02", Enabled = true, StartDate = new DateTime(2026, 12, 25), Duration = 3 }.Save();
                new Sequence { SiteId = 1, ControllerId = 70, Id = 2, Code = "SEQ02", Enabled = true, Steps = "0A0B0C" }.Save();
                new ActionList { SiteId = 1, ControllerId = 70, Id = 4, Code = "LST04", Enabled = true, Length = 2, Flags = 1, Actions = "1122" }.Save();
                new NetworkValue { SiteId = 1, ControllerId = 70, NetworkValueNo = 6, Location = "", Enabled = true, Number = 0x12, Type = 3, SourceId = 7, Param1 = 1, Param2 = 2, Flags = 4 }.Save();
                new Input { SiteId = 1, ControllerId = 70, InputNo = 2, Location = "", Enabled = true, Inverted = true }.Save();
                new Output { SiteId = 1, ControllerId = 70, OutputNo = 3, Location = "", Enabled = true, Flags = 5, RestoreOption = 1 }.Save();

                // Passes only controller 70's id. Sync reads everything else from the rows saved
                // above.
                var outcome = Sync(new SyncManager(), 70);

                Assert.True(outcome.Success, outcome.Message);
                // Success stays true despite this one error. The code PA06 is line A with address
                // 6 in two digits.
                var error = Assert.Single(outcome.Errors);
                Assert.Equal(missing.PointId, error.Device.PointId);
                Assert.Equal("PA06", error.DeviceCode);
                Assert.Contains("device not found", error.Message);

                var frames = controller.FramesReceived();
                // The first 0010 frame stops the controller and the last 0011 frame runs it again.
                // Every configuration write must fall between the two.
                int stop = frames.FindIndex(f => f.Command == "001" && f.Body == "0010");
                int run = frames.FindLastIndex(f => f.Command == "001" && f.Body == "0011");
                Assert.True(stop >= 0 && run > stop);
                Assert.True(frames.FindIndex(f => f.Command == "110") > stop);
                Assert.True(frames.FindLastIndex(f => f.Command == "153") < run);
                Assert.True(controller.RunMode);

                // Stored returns the body of the latest frame for a command and record number; the
                // record number is the body's first three digits.
                Assert.Equal("002" + "1" + "1", controller.Stored("110", "002"));
                Assert.Equal("003" + "1" + "05" + "01", controller.Stored("112", "003"));
                Assert.Equal("005" + "80" + "02" + "06", controller.Stored("041", "005"));
                Assert.Equal("003" + "0000000000000020", controller.Stored("125", "003"));
                Assert.StartsWith("0031", controller.Stored("120", "003"));
                // Exactly one 121 frame for group 3 was sent, so its timer link wasn't written
                // twice.
                Assert.Equal(new[] { "003" + "005" + "00" + "80" }, frames.Where(f => f.Command == "121" && f.Body.StartsWith("003")).Select(f => f.Body));
                // After timer 5's leading digits, the saved Mask 0x7F, StartTime 0x1234, Style 1,
                // EndTime 0x2345 and Interval 0x10 follow in order as hex. The times and interval
                // are padded to five digits.
                Assert.Equal("0051260304020" + "7F" + "01234" + "1" + "02345" + "00010", controller.Stored("061", "005"));
                // Holiday 2's record ends with its Duration 3 as two digits.
                Assert.Equal("0021261225" + "03", controller.Stored("071", "002"));
                // Sequence steps are padded on the right with '0' to 64 characters.
                Assert.Equal("002" + "0A0B0C".PadRight(64, '0'), controller.Stored("091", "002"));
                // Action list 4: Length 02, Flags 01, then the actions 1122.
                Assert.StartsWith("004" + "02" + "01" + "1122", controller.Stored("153", "004"));
                // Network value 6: enabled 1, Number 0x12 as 0012, Type 03, SourceId 0007, Param1
                // 0001, Param2 0002, Flags 04.
                Assert.Equal("006" + "1" + "0012" + "03" + "0007" + "0001" + "0002" + "04", controller.Stored("140", "006"));

                Assert.Equal(200, ecg.MaxLevel);
                Assert.Equal(20, ecg.MinLevel);
                Assert.Equal(3, ecg.FadeTime);
                // Scenes is zero-based, so Scene2 lands at index 1. Scene 1 was not set here and
                // reads 0xFF.
                Assert.Equal(120, ecg.Scenes[1]);
                Assert.Equal(0xFF, ecg.Scenes[0]);
                // The group masks saved on the points (0x0005 and 0x0100) were written to the
                // devices.
                Assert.Equal(0x0005, ecg.Groups);
                Assert.Equal(0x0100, ecd.Groups);
                Assert.Equal(new byte[] { 1, 2, 3, 4 }, ecd.MemoryBanks[2].Take(4));
            }
        }

        [Fact]
        public void ControllerTheLicenceRefusesIsNotTouched()
        {
            using (var controller = Start("127.0.0.71", 71))
            {
                // The dongle is initialised, challenged and primed in order before it is handed to
                // the licence manager, which then refuses controller 71.
                var dongle = new DongleSupport();
                dongle.DongleInitialise();
                dongle.DoChallenge();
                dongle.DonglePrimeRuntime();
                var manager = new SyncManager();
                manager.UpdateLicenseRestriction(new SentinelV1LicenseManager { LicenseDongle = dongle, ControllerDataProxy = new ControllerProxy() });
                var started = false;
                // Set only if the manager raises SyncStarted, which must not happen for a refused
                // controller.
                manager.SyncStarted += (site, id) => started = true;

                var outcome = Sync(manager, 71);

                Assert.False(outcome.Success);
                Assert.Contains("not licensed", outcome.Message);
                // The message carries both the "not licensed" text and the licence result.
                Assert.Contains(LicenseInfo.noKeyFind.ToString(), outcome.Message);
                Assert.False(started);
                Assert.False(manager.IsSyncing);
                // Any frame within 500 ms would fail this check, so the refused controller was
                // never contacted.
                Assert.False(controller.WaitForFrame(f => true, 500));
            }
        }

        /// <summary>
        /// Runs one sync and blocks until SyncCompleted is raised, then returns what it reported.
        /// Each call adds another handler to the manager.
        /// </summary>
        private static Outcome Sync(SyncManager manager, int controllerId)
        {
            var outcome = new Outcome();
            var done = new ManualResetEvent(false);
            // Subscribed before Sync is called, so a completion raised before Sync returns is
            // still caught.
            manager.SyncCompleted += (site, id, success, message, errors) =>
            {
                outcome.Success = success;
                outcome.Message = message;
                outcome.Errors = errors;
                done.Set();
            };
            // Syncs the controller, ECG, ECD, location and device type settings, on line A only.
            manager.Sync(new ControllerSyncInfo
            {
                Controller = ControllerInfo.FindById(controllerId),
                IncludeController = true,
                IncludeECG = true,
                IncludeECD = true,
                IncludeControllerLocation = true,
                IncludeDeviceType = true,
                LinesIncluded = new List<DaliLine> { DaliLine.LineA }
            });
            // Waits up to 180000 ms (three minutes), since a full sync writes many records one
            // frame at a time.
            Assert.True(done.WaitOne(180000), "no SyncCompleted");
            return outcome;
        }

        private static Point NewPoint(short line, short address, bool extended, int groups)
        {
            // Extended points get device type 0xB5 and the others 6. All points go on controller
            // 70 on site 1.
            var point = new Point { SiteId = 1, ControllerId = 70, Line = line, Address = address, DeviceType = extended ? 0xB5 : 6, DeviceTypeId = 2, IsExtended = extended, Enabled = true, Groups = groups };
            point.Save();
            return point;
        }

        private static StandInController Start(string ip, int controllerId, params DaliDevice[] lineA)
        {
            // The controller row is saved before the controller starts, because Sync looks it up
            // with ControllerInfo.FindById.
            new ControllerInfo { SiteId = 1, ControllerId = controllerId, IPAddress = ip }.Save();
            var controller = new StandInController(ip, controllerId, 1, lineA: lineA);
            controller.Start();
            return controller;
        }

        /// <summary>
        /// Filled by the SyncCompleted handler on the manager's thread, and read only after the
        /// event is set.
        /// </summary>
        private class Outcome
        {
            public bool Success;
            public string Message;
            public IList<SyncErrorInfo> Errors;
        }
    }
}
