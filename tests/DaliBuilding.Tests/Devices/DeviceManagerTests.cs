/*
 * Exercises AdvancedDeviceManager and the ECG, switch and sensor settings managers against
 * StandInController instances, each on its own loopback address so no two tests share a
 * controller. The DaliDevice objects handed to Start are the devices the controller answers for on
 * line A, so tests read their Address, levels and memory banks directly to see what reached the
 * line, and read the controller's recorded frames to see what was sent. Background jobs such as
 * scans are started through Run, which blocks until DeviceScanCompleted or DeviceScanError fires;
 * Move, Swap, Write and Read calls return their result directly. Settings managers connect with
 * StartUpdateSource, and each test disconnects their CommsInterface before the controller is
 * disposed.
 */
namespace DaliBuilding.Tests.Devices
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading;
    using Dali.Common;
    using Dali.Data;
    using Dali.LineControllerPrime;
    using Dali.Logic;
    using DrameDex;
    using global::LineController;
    using Lorsalix.App.Common;
    using Xunit;

    /// <summary>
    /// The device jobs on line A of a line controller stand-in that acts as the devices on it. A
    /// switch's profiles are read from the database.
    /// </summary>
    [Collection("Database")]
    public class DeviceManagerTests
    {
        [Fact]
        public void ScanFindsTheDevicesOnTheLineWithTheirTypes()
        {
            // Five devices on line A: ECGs at 0 and 3, one ECG with no short address, a switch at
            // 0 and a sensor at 2; the ECG without an address cannot be found by a scan.
            using (var controller = Start("127.0.0.80", DaliDevice.Ecg(0), DaliDevice.Ecg(3, 1), DaliDevice.Ecg(DaliDevice.NoAddress),
                                          DaliDevice.Switch(0), DaliDevice.Sensor(2)))
            {
                var manager = Manager(controller, DeviceBusType.All);
                Run(manager, () => manager.StartScan(true, false, 0, 4, 0, 3));

                // Codes are sorted ordinally, so the "EA" extended devices come before the "PA"
                // ECGs; the number after the colon is the reported DeviceType, which for Ecg(3, 1)
                // is 1 and for Ecg(0) is 6.
                Assert.Equal(new[] { "EA00:181", "EA02:182", "PA00:6", "PA03:1" },
                    manager.DevicesFound.Select(d => d.Code + ":" + d.DeviceType).OrderBy(c => c, StringComparer.Ordinal));
                Assert.All(manager.DevicesFound, d => Assert.Equal(DaliQueryResult.On, d.QueryResult));
                // Although the scan covered both buses, ActiveBus is left at Extended once it
                // finishes.
                Assert.Equal(DeviceBusType.Extended, manager.ActiveBus);
                Assert.Equal(4, manager.AddressesScanned);
            }
        }

        [Fact]
        public void FindNewGivesTheNewDevicesFreeShortAddressesThatAScanThenFinds()
        {
            // Two ECGs without a short address and one with device type 1, all three to be
            // addressed by the find-new job.
            var first = DaliDevice.Ecg(DaliDevice.NoAddress);
            var second = DaliDevice.Ecg(DaliDevice.NoAddress, 1);
            var third = DaliDevice.Ecg(DaliDevice.NoAddress);
            using (var controller = Start("127.0.0.81", DaliDevice.Ecg(0), DaliDevice.Ecg(2), first, second, third))
            {
                var manager = Manager(controller, DeviceBusType.NonExtended);
                // An offline device recorded at 6 (at or above the start) lends its address first.
                var offline = new List<Point> { new Point { Address = 6, Line = 0, IsOffline = true }, new Point { Address = 0, Line = 0, IsOffline = true } };
                // Trace: addresses 0 and 2 are taken; the offline entry at 6 is at or above start
                // 1 and is used, the offline entry at 0 is below it, and the free addresses 1 and
                // 3 go to the other two, giving {1, 3, 6}.
                Run(manager, () => manager.StartFindNew(1, DeviceIndentification.None, offline));

                // The test sorts the addresses, so it does not depend on which device received
                // which one.
                Assert.Equal(new[] { 1, 3, 6 }, new[] { first, second, third }.Select(d => (int)d.Address).OrderBy(a => a));
                Assert.Equal(new[] { "PA01", "PA03", "PA06" }, manager.DevicesFound.Select(d => d.Code).OrderBy(c => c));
                Assert.False(first.Initialised || second.Initialised || third.Initialised);

                // A plain scan afterwards finds the two original ECGs and the three newly
                // addressed ones, proving the new addresses were stored in the devices.
                Run(manager, () => manager.StartScan(true, false, 0, 6, 0, 0));
                Assert.Equal(new[] { "PA00", "PA01", "PA02", "PA03", "PA06" }, manager.DevicesFound.Select(d => d.Code).OrderBy(c => c));
            }
        }

        [Fact]
        public void MoveAndSwapChangeTheShortAddressesOnTheLine()
        {
            var a = DaliDevice.Ecg(0);
            var b = DaliDevice.Ecg(1, 1);
            using (var controller = Start("127.0.0.82", a, b))
            {
                var manager = Manager(controller, DeviceBusType.NonExtended);

                // Moving 0 to 5 succeeds because 5 is free; moving 5 to 1 fails because b holds 1,
                // and a keeps 5.
                Assert.True(manager.MoveAddress(0, 5));
                Assert.Equal(5, a.Address);
                Assert.False(manager.MoveAddress(5, 1));
                Assert.Equal(5, a.Address);

                // Swap exchanges two occupied addresses, so here a and b trade 5 and 1.
                Assert.True(manager.SwapAddress(5, 1));
                Assert.Equal(1, a.Address);
                Assert.Equal(5, b.Address);
            }
        }

        [Fact]
        public void EcgSettingsWrittenWithTheEcgManagerReadBackTheSame()
        {
            var ecg = DaliDevice.Ecg(4);
            using (var controller = Start("127.0.0.83", ecg))
            {
                // The ECG manager opens its own connection from only the controller's IP address
                // and the line.
                var manager = new ECGManager();
                manager.StartUpdateSource(new ControllerInfo { IPAddress = "127.0.0.83" }, DaliLine.LineA);
                // Scene i holds 30 + i, for example scene 3 is 33, except scene 5 which is 255, so
                // a scene read from the wrong slot would not match.
                var ballast = new BMBallast
                {
                    FadeTime = 3, FadeRate = 9,
                    SystemFail = new ArcPowerLevel(100), PowerOnLevel = new ArcPowerLevel(200),
                    Maximum = new ArcPowerLevel(250), Minimum = new ArcPowerLevel(20),
                    Scenes = Enumerable.Range(0, 16).Select(i => new ArcPowerLevel((byte)(i == 5 ? 255 : 30 + i))).ToArray()
                };

                Assert.True(manager.Write(new Point { Address = 4, Line = 0 }, ballast));

                var query = manager.QueryHelper;
                // Fade time and fade rate come back packed into one byte, time in the high nibble
                // and rate in the low: 3 and 9 give 0x39.
                Assert.Equal(0x39, query.QueryCommand(4, DaliSocket.CMD_QUERY_FADETIME_FADERATE));
                // Queries run in the order maximum, minimum, power-on, system failure, matching
                // 250, 20, 200, 100 from the ballast above.
                Assert.Equal(new byte[] { 250, 20, 200, 100 }, new[] { DaliSocket.CMD_QUERY_MAX_LEVEL, DaliSocket.CMD_QUERY_MIN_LEVEL,
                    DaliSocket.CMD_QUERY_POWERON_LEVEL, DaliSocket.CMD_QUERY_SYSFAILLEVEL }.Select(c => query.QueryCommand(4, c)));
                // Each scene is queried with CMD_QUERY_SCENELEVEL0 plus its index, for example
                // scene 5 with CMD_QUERY_SCENELEVEL0 + 5.
                Assert.Equal(ballast.Scenes.Select(s => s.Value),
                    Enumerable.Range(0, 16).Select(i => query.QueryCommand(4, (byte)(DaliSocket.CMD_QUERY_SCENELEVEL0 + i))));
                manager.CommsInterface.Disconnect();
            }
        }

        [Fact]
        public void EcgSettingsForAnAddressWithNoDeviceFailAsNotFoundAndAreNotSent()
        {
            using (var controller = Start("127.0.0.150", DaliDevice.Ecg(4)))
            {
                var manager = new ECGManager();
                manager.StartUpdateSource(new ControllerInfo { IPAddress = "127.0.0.150" }, DaliLine.LineA);

                // For an address no device answers, the ECG manager throws DaliException rather
                // than returning false; the message uses the device code, here PA09.
                var error = Assert.Throws<DaliException>(() => manager.Write(new Point { Address = 9, Line = 0 }, new BMBallast()));

                Assert.Equal("Failed to sync 'PA09': device not found.", error.Message);
                // No frame with address byte 0xA3 was recorded, so the failure happens before
                // those settings go out.
                Assert.DoesNotContain(controller.FramesReceived(), f => f.AddressByte == 0xA3);
                manager.CommsInterface.Disconnect();
            }
        }

        [Fact]
        public void SwitchSettingsWrittenReadBackAndUnchangedOnesAreNotWritten()
        {
            using (var controller = Start("127.0.0.84", DaliDevice.Switch(1, 2)))
            {
                var manager = new ECDSwitchManager();
                manager.StartUpdateSource(new ControllerInfo { IPAddress = "127.0.0.84" }, DaliLine.LineA);
                // A point at extended address 1 carrying two switches with different settings;
                // SlaveType -1 checks that a negative value survives the round trip.
                var written = SwitchPoint(new ECDSwitch { SensorTargetRatios = 0x01020304, OverrideSequence = 0x5B, LEDColor = 0x1B, SlaveType = -1, PowerOnMode = 2 },
                                          new ECDSwitch { EnableOnAndUp = 5, SensorMode = 0xF0 });
                // Profile 3 of the second switch gets distinct values; SequenceOverrideTime 0x012C
                // is 300, which is how it appears in the Settings string.
                var profile = written.Switches[1].Profiles[3];
                profile.FunctionType = 5;
                profile.LEDBrightness = 12;
                profile.SequenceOverrideTime = 0x012C;
                // A null previous state leads to every set field being written, as the full
                // read-back comparison below shows.
                Assert.True(manager.Write(written, null));

                var read = SwitchPoint(new ECDSwitch(), new ECDSwitch());
                Assert.True(manager.Read(read));
                for (int i = 0; i < 2; i++)
                    Assert.Equal(Settings(written.Switches[i]), Settings(read.Switches[i]));
                Assert.Equal(-1, read.Switches[0].SlaveType);

                // Clearing the recorded frames leaves only those sent by the next write.
                controller.ClearFrames();
                read.Switches[1].PowerOnMode = 1;
                // With the earlier state passed in, only the changed PowerOnMode is sent, so
                // exactly one data-transfer-register-1 frame is recorded.
                Assert.True(manager.Write(read, written));
                Assert.Equal(new[] { 3 }, controller.FramesReceived().Where(f => f.AddressByte == global::RenleLio.Comms.CMD_DATA_TRANSFER_REGISTER1).Select(f => (int)f.DataByte));
                manager.CommsInterface.Disconnect();
            }
        }

        [Fact]
        public void SensorSettingsWrittenReadBackTheSame()
        {
            using (var controller = Start("127.0.0.85", DaliDevice.Sensor(6, 0xB7)))
            {
                var manager = new ECDSensorManager();
                manager.StartUpdateSource(new ControllerInfo { IPAddress = "127.0.0.85" }, DaliLine.LineA);
                // TwilightEnabled is null on purpose; the read target below starts at 1, so the
                // later Null assert shows Read overwrote it.
                var sensor = new ECDSensor { MotionOn = 1, LuxFollowing = 0x0F, TwilightEnabled = null, Ping = 3, PermissionMode = 2, IsLegacyMode = true, PEOffOnScene = 12 };
                sensor.Profiles[2].IdleOffTime = 90;
                sensor.Profiles[2].TargetLuxHighBytes = 750;
                var written = new Point { Address = 6, Line = 0, IsExtended = true, Sensors = new List<ECDSensor> { sensor } };
                Assert.True(manager.Write(written, null));

                var read = new Point { Address = 6, Line = 0, IsExtended = true, Sensors = new List<ECDSensor> { new ECDSensor { TwilightEnabled = 1 } } };
                Assert.True(manager.Read(read));
                Assert.Equal(Settings(sensor), Settings(read.Sensors[0]));
                Assert.Null(read.Sensors[0].TwilightEnabled);

                controller.Device(0, 6, true).Lux = 420;
                var profile = new ECDSensorProfile { TargetLuxHighBytes = 100 };
                // ReadLux writes the reading into TargetLuxHighBytes: 100 becomes 420; for address
                // 7, where no sensor answers, the value stays 420.
                manager.ReadLux(6, profile);
                Assert.Equal(420, profile.TargetLuxHighBytes);
                manager.ReadLux(7, profile);
                Assert.Equal(420, profile.TargetLuxHighBytes);

                // The same point moved to an empty address makes Read return false instead of
                // throwing.
                read.Address = 7;
                Assert.False(manager.Read(read));
                manager.CommsInterface.Disconnect();
            }
        }

        [Fact]
        public void DevicesThatDoNotAnswerAreReportedMissing()
        {
            // Present: ECG at 2 with device type 0 and a switch at extended 0; the list also asks
            // for ECG 3 and extended 1, which nothing answers.
            using (var controller = Start("127.0.0.86", DaliDevice.Ecg(2, 0), DaliDevice.Switch(0)))
            {
                var manager = Manager(controller, DeviceBusType.NonExtended);
                var devices = new List<Point>
                {
                    new Point { Address = 2, Line = 0 },
                    new Point { Address = 3, Line = 0 },
                    new Point { Address = 0, Line = 0, IsExtended = true },
                    new Point { Address = 1, Line = 0, IsExtended = true }
                };

                // A single missing device is enough for Verify to return false, while each point
                // still gets its own QueryResult.
                Assert.False(manager.Verify(devices, true, true));
                Assert.Equal(new[] { DaliQueryResult.On, DaliQueryResult.Missing, DaliQueryResult.On, DaliQueryResult.Missing }, devices.Select(d => d.QueryResult).ToArray());
                // Device type 0 is reported as the Fluorescent model.
                Assert.Equal(DeviceModel.Fluorescent, devices[0].ActualModel);
                Assert.Equal(DaliQueryResult.Missing, manager.QueryAddressStatus(3, false));
                Assert.Equal(DaliQueryResult.On, manager.QueryAddressStatus(0, true));
            }
        }

        [Fact]
        public void CommandsResetAndClearReachTheDevicesOfTheSelectedBus()
        {
            var ecg = DaliDevice.Ecg(1);
            var ecd = DaliDevice.Switch(1);
            using (var controller = Start("127.0.0.87", ecg, DaliDevice.Ecg(2), ecd))
            {
                var manager = Manager(controller, DeviceBusType.NonExtended);
                // Lowered first so the factory reset below has a visible effect, restoring 254.
                ecg.MaxLevel = 100;
                // Address 255 reaches every ECG on the line, so the ECG at 2, never addressed on
                // its own, is switched off.
                manager.SendCommand(255, DaliSocket.CMD_OFF);
                Assert.Equal(0, controller.Device(0, 2).Level);
                manager.FactoryResetECG(DaliLine.LineA, 1);
                Assert.Equal(254, ecg.MaxLevel);

                // A filled memory bank 2 on the switch; the ECD reset removes the bank entirely
                // rather than zeroing it.
                ecd.MemoryBanks[2] = new byte[] { 1, 2, 3 };
                manager.FactoryResetECD(DaliLine.LineA, 1);
                Assert.False(ecd.MemoryBanks.ContainsKey(2));

                var removed = new List<string>();
                manager.DeviceRemoved += (line, address, extended) => removed.Add(line + ":" + address + ":" + extended);
                // With the non-extended bus selected, only the ECG at 1 loses its address; the
                // switch at extended address 1 keeps it and DeviceRemoved fires once as line A,
                // address 1, not extended.
                Run(manager, () => manager.StartRemoveShortAddress(1, true));
                Assert.Equal(DaliDevice.NoAddress, ecg.Address);
                Assert.Equal(1, ecd.Address);
                Assert.Equal(new[] { "A:1:False" }, removed);
            }
        }

        [Fact]
        public void IdentifyWiringTestAndPhysicalSelectionRunUntilStopped()
        {
            var ecd = DaliDevice.Switch(3);
            using (var controller = Start("127.0.0.88", DaliDevice.Ecg(0), ecd))
            {
                var manager = Manager(controller, DeviceBusType.Extended);
                manager.StartIdentify(new Point { Address = 3, Line = 0, IsExtended = true }, DeviceIndentification.Flash);
                // Waits until the identify frame reaches the controller before ending, so the
                // device has been identified at least once.
                Assert.True(controller.WaitForFrame(f => f.DataByte == AdvancedDeviceManager.CMD_IDENTIFY_DEVICE && f.AddressByte == 7));
                manager.EndIdentify();
                Assert.True(ecd.Identified > 0);

                // Frames are time-stamped, so only OFF broadcasts sent after this moment count as
                // coming from the wiring test.
                var started = DateTime.Now;
                Assert.True(manager.StartTestWiring());
                // While the wiring test runs the manager is busy and refuses to start a scan.
                Assert.False(manager.StartScan(true, false, 0, 0, 0, 0));
                Assert.True(controller.WaitForFrame(f => f.Time > started && f.AddressByte == 0xFF && f.DataByte == DaliSocket.CMD_OFF));
                manager.StopTestWiring();
                Assert.False(manager.IsBusy);

                string selected = null;
                manager.DeviceSelected += (line, address) => selected = line + ":" + address;
                // Setting the physical-selection bit in the switch's status lets the waiting job
                // find it and raise DeviceSelected as line A, address 3.
                ecd.StatusFlags = AdvancedDeviceManager.PhysicalSelectionBit;
                Run(manager, () => manager.StartWaitPhysicalEnhancedIdentification());
                Assert.Equal("A:3", selected);
            }
        }

        [Fact]
        public void ProfileSetIsReadBackAndLegacyModeBroadcastReachesTheSensors()
        {
            using (var controller = Start("127.0.0.118", DaliDevice.Switch(1), DaliDevice.Sensor(6)))
            {
                var info = new ControllerInfo { IPAddress = "127.0.0.118" };
                // A bare comms object for line A, used without any manager.
                var comms = DaliHelper.GetComms(info, DaliLine.LineA, true);
                comms.ProfileSet(1, 2);
                Assert.Equal(2, comms.ProfileGet(1));
                // The sensor at 6 was never given a profile and reads 0; address 9 has no device
                // and throws.
                Assert.Equal(0, comms.ProfileGet(6));
                Assert.Throws<DaliException>(() => comms.ProfileGet(9));

                // Address 255 sends legacy mode to every sensor, which the sensor manager's Read
                // then reports for the sensor at 6.
                comms.SensorLegacyModeWrite(255, 1);
                var manager = new ECDSensorManager();
                manager.StartUpdateSource(info, DaliLine.LineA);
                var read = new Point { Address = 6, Line = 0, IsExtended = true, Sensors = new List<ECDSensor> { new ECDSensor() } };
                Assert.True(manager.Read(read));
                Assert.True(read.Sensors[0].IsLegacyMode);
                manager.CommsInterface.Disconnect();
                comms.Disconnect();
            }
        }

        [Fact]
        public void EcdWritesReachOnlyTheAddressedDeviceAndFailWhereNoneAnswers()
        {
            using (var controller = Start("127.0.0.160", DaliDevice.Switch(1), DaliDevice.Sensor(6, 0xB7)))
            {
                var info = new ControllerInfo { IPAddress = "127.0.0.160" };
                var comms = DaliHelper.GetComms(info, DaliLine.LineA, true);
                comms.ProfileSet(1, 2);
                comms.ProfileSet(6, 1);
                // Unlike ProfileGet on an empty address, ProfileSet also throws, so a failed set
                // is not silent.
                Assert.Throws<DaliException>(() => comms.ProfileSet(9, 3));
                Assert.Equal(new byte[] { 2, 1 }, new[] { comms.ProfileGet(1), comms.ProfileGet(6) });

                var sensors = new ECDSensorManager();
                sensors.StartUpdateSource(info, DaliLine.LineA);
                Assert.True(sensors.Write(new Point { Address = 6, Line = 0, IsExtended = true, Sensors = new List<ECDSensor> { new ECDSensor { SensorTargetRatios = 0x0BADBEEF } } }, null));
                // The four bytes read back are all zero, so the sensor write did not touch that
                // memory.
                Assert.Equal(new byte[4], comms.ReadMemory(1, 6, 0, 4));

                var switches = new ECDSwitchManager();
                switches.StartUpdateSource(info, DaliLine.LineA);
                // For an address with no switch, the switch manager returns false rather than
                // throwing as the ECG manager does.
                Assert.False(switches.Write(new Point { Address = 9, Line = 0, IsExtended = true, Switches = new List<ECDSwitch> { new ECDSwitch { SensorTargetRatios = 0x0BADBEEF } } }, null));
                var read = SwitchPoint(new ECDSwitch());
                Assert.True(switches.Read(read));
                // The switch at 1 still has zero ratios, so neither the sensor write nor the
                // failed write to 9 reached it.
                Assert.Equal(0, read.Switches[0].SensorTargetRatios);
                sensors.CommsInterface.Disconnect();
                switches.CommsInterface.Disconnect();
                comms.Disconnect();
            }
        }

        /// <summary>
        /// Anonymous types compare property by property, so Assert.Equal on two projections
        /// compares settings; profiles are joined into one string, for example "5,12,300;…", so the
        /// profile list compares by content.
        /// </summary>
        private static object Settings(ECDSwitch s)
        {
            return new { s.SensorTargetRatios, s.SensorComfortTargets, s.OverrideSequence, s.SequenceTrigger, s.EnableOnAndUp,
                         s.EnhancedToggleReset, s.SensorMode, s.SlaveType, s.LEDColor, s.PowerOnMode,
                         Profiles = string.Join(";", s.Profiles.Select(p => p.FunctionType + "," + p.LEDBrightness + "," + p.SequenceOverrideTime)) };
        }

        private static object Settings(ECDSensor s)
        {
            return new { s.SensorTargetRatios, s.SensorComfortTargets, s.MotionOn, s.TriggeredByOthers, s.LastOn, s.PEOffOnScene,
                         s.LuxFollowing, s.TwilightEnabled, s.Ping, s.PermissionMode, s.PowerOnMode, s.IsLegacyMode,
                         Profiles = string.Join(";", s.Profiles.Select(p => p.IdleOffTime + "," + p.TargetLuxHighBytes)) };
        }

        private static Point SwitchPoint(params ECDSwitch[] switches)
        {
            return new Point { Address = 1, Line = 0, IsExtended = true, Switches = switches.ToList() };
        }

        /// <summary>
        /// The ControllerInfo uses site 1 and the controller's own id and IP; the manager works on
        /// line A with the bus given.
        /// </summary>
        private static AdvancedDeviceManager Manager(StandInController controller, DeviceBusType bus)
        {
            var info = new ControllerInfo { IPAddress = controller.IPAddress.ToString(), SiteId = 1, ControllerId = controller.ControllerId };
            return new AdvancedDeviceManager(info, DaliHelper.GetComms(info, DaliLine.LineA, true)) { SelectedLine = DaliLine.LineA, SelectedBus = bus };
        }

        /// <summary>Starts a job and waits for its DeviceScanCompleted.</summary>
        private static void Run(AdvancedDeviceManager manager, Func<bool> start)
        {
            // Both events set the same event, so Run returns on success or on error, and the two
            // asserts at the end tell which.
            var done = new ManualResetEvent(false);
            bool success = false;
            Exception error = null;
            DeviceScanCompletedHandler completed = ok => { success = ok; done.Set(); };
            DeviceScanErrorHandler failed = ex => { error = ex; done.Set(); };
            // Handlers are attached before the job starts so a job that finishes at once is still
            // caught.
            manager.DeviceScanCompleted += completed;
            manager.DeviceScanError += failed;
            Assert.True(start());
            // Waits up to 60 seconds; the assert fails the test rather than hanging it.
            Assert.True(done.WaitOne(60000));
            // Detaching keeps later Run calls on the same manager from also triggering these
            // handlers.
            manager.DeviceScanCompleted -= completed;
            manager.DeviceScanError -= failed;
            Assert.Null(error);
            Assert.True(success);
        }

        private static StandInController Start(string ip, params DaliDevice[] lineA)
        {
            var controller = new StandInController(ip, int.Parse(ip.Split('.').Last()), 1, lineA: lineA);
            controller.Start();
            return controller;
        }
    }
}
