/*
 * Checks DaliCommService, its Gateway and ControllerAvailabilityManager against StandInController
 * instances. Start saves a ControllerInfo row for site 1 with the given id and IP before starting
 * the controller, so UseController, which takes only an id, can find it, and
 * ControllerInfo.FindById gives the info the gateway calls take. A typical test opens the
 * controller, issues gateway calls, closes the service, then asserts on the frames and records the
 * controller kept. Other tests cover a controller nobody listens on, a licence with no dongle, and
 * locking in the availability manager.
 */
namespace DaliBuilding.Tests.Gateway
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Dali.Common;
    using Dali.Common.License;
    using Dali.Common.License.DataProxy;
    using Dali.Data;
    using Dali.LineControllerPrime;
    using DaliBuilding.Applications.Common.License.DataProxy;
    using DrameDex;
    using global::LineController;
    using Lorsalix.App.Common;
    using Xunit;

    /// <summary>
    /// The desktop program's link to its controllers: the comms service opens the stored
    /// controller, and the gateway's frames reach the line controller stand-in there.
    /// </summary>
    [Collection("Database")]
    public class DaliCommServiceTests
    {
        [Fact]
        public void UseControllerOpensTheStoredControllerAndTheGatewaysCommandsReachIt()
        {
            using (var controller = Start("127.0.0.60", 60, DaliDevice.Ecg(5)))
            {
                var service = new DaliCommService();
                var attempts = new List<CommunicationStatusInfo>();
                // Each finished connection attempt is reported once through this event.
                service.CommunicationAttemptFinished += attempts.Add;

                // The controller's clock starts at a preset time; LastKnownControllerDate keeps
                // that date even after DCBM_Set_Clock has moved the controller to today.
                controller.Clock = new DateTime(2025, 6, 7, 8, 0, 0);
                var status = service.UseController(60);
                var info = ControllerInfo.FindById(60);
                var gateway = service.Gateway;
                gateway.DCBM_Set_Clock(info);
                gateway.DCBN_DaliCommand(info, 3, 0x80, 5, false);
                gateway.DCBN_DaliCommand(info, 5, 0, 0, false);
                gateway.DCBN_SendActionList(info, 4, true);
                // Frames stay recorded by the controller after the service closes, so the asserts
                // come after Close.
                service.Close();

                Assert.True(status.IsConnected);
                Assert.Same(status, attempts.Single());
                Assert.Equal(60, status.Socket.ControllerId);
                // The gateway sends through the very socket the connection status reports.
                Assert.Same(status.Socket, gateway.DALISocket);
                Assert.Equal(new DateTime(2025, 6, 7), service.LastKnownControllerDate.Date);
                Assert.Equal(DateTime.Today, controller.Clock.Date);
                var frames = controller.FramesReceived();
                // The clock frame carries the controller id as three digits, here "060", and its
                // body starts with today's date as yyMMdd.
                Assert.Contains(frames, f => f.Command == "002" && f.Id == "060" && f.Body.StartsWith(DateTime.Now.ToString("yyMMdd")));
                Assert.Contains(frames, f => f.Command == "130" && f.AddressByte == 0x87 && f.DataByte == 5 && f.CheckOk);
                Assert.Contains(frames, f => f.Command == "130" && f.AddressByte == 0x0B && f.DataByte == 0);
                // The command is CMD_SEND_LIST written as three digits, for example a value of 45
                // would become "045".
                Assert.Contains(frames, f => f.Command == DCBMPrime.CMD_SEND_LIST.ToString("000") && f.Body == "0041");
            }
        }

        [Fact]
        public void StoredGroupTimerSequenceHolidayAndPointAreDownloaded()
        {
            using (var controller = Start("127.0.0.61", 61))
            {
                var group = new Group { SiteId = 1, ControllerId = 61, Id = 3, Code = "GA03", Description = "hall", Enabled = true };
                group.Save();
                foreach (var member in new[] { NewPoint(61, 0, 2), NewPoint(61, 0, 3), NewPoint(61, 1, 1) })
                {
                    new GroupDevice { GroupId = group.GroupId, DeviceId = member.PointId }.Save();
                }
                group.Save();
                new Timer { SiteId = 1, ControllerId = 61, Id = 5, Code = "TMR05", Enabled = true, StartDate = new DateTime(2026, 3, 4), Duration = 2, Mask = 0x7F, StartTime = 0x1234, Style = 1, EndTime = 0x2345, Interval = 0x10 }.Save();
                new Sequence { SiteId = 1, ControllerId = 61, Id = 2, Code = "SEQ02", Enabled = true, Steps = "0A0B0C" }.Save();
                new Holiday { SiteId = 1, ControllerId = 61, Id = 2, Code = "HOL02", Enabled = true, StartDate = new DateTime(2026, 12, 25), Duration = 3 }.Save();
                var point = NewPoint(61, 1, 7);

                var service = new DaliCommService();
                service.UseController(61);
                var info = ControllerInfo.FindById(61);
                var gateway = service.Gateway;
                Assert.True(gateway.DCBN_DownloadGroup(info, Group.FindByID(61, 3), true));
                gateway.DCBN_DownloadGlue(info, Group.FindByID(61, 3));
                gateway.DCBN_DownloadTimer(info, 5);
                gateway.DCBN_DownloadSequence(info, 2);
                gateway.DCBN_PrimeHoliday(info, 2);
                gateway.DCBN_DownloadPoints(61, point);
                var glues = gateway.DCBN_GetGlueStatus(info, DaliLine.LineA);
                service.Close();

                // Stored(command, id) gives the record the controller kept for that command and
                // id.
                Assert.Equal("003000000000000000C", controller.Stored("125", "003"));
                Assert.True(glues[2].IsEnabled());
                Assert.False(glues[3].IsEnabled());
                // The pieces follow the timer's fields: "7F" is Mask, "01234" StartTime, "1"
                // Style, "02345" EndTime and "00010" Interval 0x10.
                Assert.Equal("0051260304020" + "7F" + "01234" + "1" + "02345" + "00010", controller.Stored("061", "005"));
                // The id as three digits followed by the step text padded with '0' to 64
                // characters, so "0A0B0C" gets 58 zeros.
                Assert.Equal("002" + "0A0B0C".PadRight(64, '0'), controller.Stored("091", "002"));
                // The id "002", the start date as yyMMdd, then the duration of 3 as "03".
                Assert.Equal("0021261225" + "03", controller.Stored("071", "002"));
                Assert.Equal("071" + "80" + "02" + "06", controller.Stored("041", "071"));
            }
        }

        [Fact]
        public void BallastDataIsExtractedAndRestored()
        {
            var ecg = DaliDevice.Ecg(4);
            ecg.MaxLevel = 200;
            ecg.Scenes[2] = 100;
            // Group bits 0x0105 split into a low byte 0x05 for groups 0 to 7 and a high byte 0x01
            // for groups 8 to 15.
            ecg.Groups = 0x0105;
            using (var controller = Start("127.0.0.62", 62, ecg))
            {
                var service = new DaliCommService();
                service.UseController(62);
                var info = ControllerInfo.FindById(62);
                var gateway = service.Gateway;

                var ballast = gateway.DCBN_ExtractBallastData(info, 4);
                // Changed after extraction so the final MaxLevel of 200 proves restore wrote back
                // the extracted data.
                ecg.MaxLevel = 150;
                gateway.DCBN_RestoreBallastData(info, 4);
                service.Close();

                Assert.Equal(200, ballast.Maximum.Value);
                Assert.Equal(100, ballast.Scenes[2].Value);
                Assert.Equal(0x05, ballast.Group0_7);
                Assert.Equal(0x01, ballast.Group8_15);
                Assert.Equal(200, ecg.MaxLevel);
            }
        }

        [Fact]
        public void ControllerWhereNothingListensGivesAFailedAttempt()
        {
            // Only the database row exists; no controller is started at this address.
            new ControllerInfo { SiteId = 1, ControllerId = 63, IPAddress = "127.0.0.63" }.Save();
            var service = new DaliCommService();
            CommunicationStatusInfo reported = null;
            service.CommunicationAttemptFinished += s => reported = s;

            // The asynchronous open completes within 30 seconds and reports Offline, and the
            // gateway is left without a socket.
            Assert.True(service.BeginUseController(63).AsyncWaitHandle.WaitOne(30000));

            Assert.False(reported.IsConnected);
            Assert.Equal(CommunicationStatus.Offline, reported.Status);
            Assert.Null(service.Gateway.DALISocket);
        }

        [Fact]
        public void ControllerTheLicenceRestrictionRefusesIsNotOpened()
        {
            using (var controller = Start("127.0.0.64", 64))
            {
                var service = new DaliCommService();
                // With the no-dongle licence, opening is refused as Restricted, no socket is kept,
                // and no frame reaches the controller within 500 ms.
                service.UpdateLicenseRestriction(NoDongleLicence());

                var status = service.UseController(64);
                DaliSocket socket;

                Assert.Equal(CommunicationStatus.Restricted, status.Status);
                Assert.Equal("RESTRICTED", status.Description);
                Assert.False(service.GetOpenedSocket(64, out socket));
                Assert.False(controller.WaitForFrame(f => true, 500));
            }
        }

        [Fact]
        public void AvailabilityManagerRefusesASecondLockUntilUnlocked()
        {
            var manager = new ControllerAvailabilityManager();
            var controller = new ControllerInfo { SiteId = 1, ControllerId = 66 };
            ControllerAvailability availability;

            Assert.True(manager.TryLock(controller, ControllerAvailability.Sync, out availability));
            // A different ControllerInfo object with the same site and id is refused, so locks are
            // matched by those values rather than by object; the refusal reports the holder as
            // Syncing.
            Assert.False(manager.TryLock(new ControllerInfo { SiteId = 1, ControllerId = 66 }, ControllerAvailability.UpgradeMode, out availability));
            Assert.Equal(ControllerAvailability.Syncing, availability);
            manager.Unlock(controller);
            Assert.True(manager.TryLock(controller, ControllerAvailability.UpgradeMode, out availability));
            // A lock taken for UpgradeMode shows as Upgradating in GetStatus.
            Assert.Equal(ControllerAvailability.Upgradating, manager.GetStatus(controller));
        }

        private static Point NewPoint(int controllerId, short line, short address)
        {
            // Each point is saved for site 1 with device type 6, so it has a PointId to link group
            // members to.
            var point = new Point { SiteId = 1, ControllerId = controllerId, Line = line, Address = address, DeviceType = 6, DeviceTypeId = 2, Enabled = true };
            point.Save();
            return point;
        }

        private static StandInController Start(string ip, int controllerId, params DaliDevice[] lineA)
        {
            new ControllerInfo { SiteId = 1, ControllerId = controllerId, IPAddress = ip }.Save();
            var controller = new StandInController(ip, controllerId, 1, lineA: lineA);
            controller.Start();
            return controller;
        }

        /// <summary>
        /// The licence manager as the desktop program builds it, on a machine with no dongle.
        /// </summary>
        private static SentinelV1LicenseManager NoDongleLicence()
        {
            var dongle = new DongleSupport();
            dongle.DongleInitialise();
            dongle.DoChallenge();
            dongle.DonglePrimeRuntime();
            // The proxy filters controller data through the dongle's licence data, and the manager
            // below is what UpdateLicenseRestriction receives.
            var proxy = new ControllerProxy();
            proxy.SetupFilter(new DongleControllerLicenseDataProxy(dongle));
            return new SentinelV1LicenseManager { LicenseDongle = dongle, ControllerDataProxy = proxy };
        }
    }
}
