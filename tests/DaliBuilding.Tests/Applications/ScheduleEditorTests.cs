namespace DaliBuilding.Tests.Applications
{
    using System;
    using System.ComponentModel.Composition.Hosting;
    using System.Linq;
    using Dali.Common;
    using Dali.Common.License;
    using Dali.Common.License.DataProxy;
    using Dali.Data;
    using DaliBuilding.Applications.Common;
    using DaliBuilding.Applications.Common.License.DataProxy;
    using DaliBuilding.Tests.Support;
    using global::LineController;
    using Lorsalix.App.Common;
    using Xunit;
    using Timer = Dali.Data.Timer;

    /// <summary>
    /// A group, a timer and a holiday edited and saved as GroupSettingsViewModel,
    /// TimerSettingsViewModel and HolidaySettingsViewModel do, with the comms service pointed at a
    /// line controller stand-in and the licence as the program sets it on a machine with no dongle.
    /// Mono can't load those view-models: the group editor holds a WPF CompositeCollection, the
    /// other two the main view-model, which holds the group editor. Their Update steps are taken
    /// here through the same calls. Each item is stored; the licence keeps it from the controller.
    /// </summary>
    [Collection("Database")]
    public class ScheduleEditorTests : IDisposable
    {
        private readonly IDaliCommService _CommService = DaliCommServiceHelper.DefaultService;
        private readonly ILicenseManager _Licence = LicenseManagementService.DefaultService;
        private readonly ControllerProxy _Proxy = DataProxyHelper.DefaultControllerProxy;

        public ScheduleEditorTests()
        {
            ProgramMaps.Ensure();
        }

        public void Dispose()
        {
            DaliCommServiceHelper.Initialise(_CommService);
            LicenseManagementService.Initialise(_Licence);
            DataProxyHelper.DefaultControllerProxy = _Proxy;
        }

        [Fact]
        public void GroupGivenAPointAndANewNameIsSavedButNotSent()
        {
            using (var controller = Start("127.0.0.130", 130))
            {
                var comms = StartProgram();
                new Group { SiteId = 1, ControllerId = 130, Id = 3, Code = "GA03", Description = "hall", Enabled = true }.Save();
                var point = new Point { SiteId = 1, ControllerId = 130, Line = 0, Address = 2, DeviceType = 6, DeviceTypeId = 2, Enabled = true };
                point.Save();

                // The editor's controller, its group model and device list; the object selector adds
                // the point, the general tab renames the group.
                var status = comms.UseController(130);
                var model = new DataModel<Group>(Group.FindByID(130, 3));
                var devices = model.Data.PointSelected;
                devices.Children.Add(point);
                model.Data.Description = "corridor";

                // Update: a never-synced group syncs its device list and masks, then is saved; the
                // downloads need a connection.
                Assert.True(model.Data.LastSynced == null && devices.IsDirty);
                devices.Sync();
                model.Data.SyncChildren();
                model.Save();

                Assert.Equal(CommunicationStatus.Restricted, status.Status);
                var stored = Group.FindByID(130, 3);
                Assert.Equal("corridor", stored.Description);
                Assert.Equal(point.PointId, stored.PointSelected.Children.Single().PointId);
                Assert.Empty(controller.FramesReceived());
            }
        }

        [Fact]
        public void NewTimerIsSavedUnderItsNumberButNotSent()
        {
            using (var controller = Start("127.0.0.131", 131))
            {
                var comms = StartProgram();
                new Timer { SiteId = 1, ControllerId = 131, Id = 1, Code = "TIM001", Enabled = true }.Save();

                // The timer list's Add: the lowest free number; the settings view edits the timer.
                var status = comms.UseController(131);
                int id = Enumerable.Range(1, 128).First(i => Timer.FindByController(1, 131).All(t => t.Id != i));
                var model = new DataModel<Timer>(Timer.CreateNew(1, 131, id));
                model.Data.StartTime = 0x0800;

                // Update: the code follows the number, the timer is saved, and the download waits on
                // the licence.
                bool isNewTimer = !model.Data.IsInDatabase;
                model.Data.Code = string.Format("TIM{0:000}", model.Data.Id);
                model.Save();

                Assert.Equal(CommunicationStatus.Restricted, status.Status);
                Assert.Equal(LicenseInfo.noKeyFind, LicenseManagementService.DefaultService.RetrieveLicenseInfo());
                Assert.True(isNewTimer && model.Data.IsInDatabase);
                var stored = Timer.FindByID(131, 2);
                Assert.Equal("TIM002", stored.Code);
                Assert.Equal(0x0800, stored.StartTime);
                Assert.Empty(controller.FramesReceived());

                // A group's schedule opens the timer with the group's action at it; Cancel brings
                // back the mask it was opened with, which the group timer's Save stores.
                var groupTimer = new DataModel<GroupTimer>(new GroupTimer { TimerId = stored.TimerId, Mask = GroupTimer.DEFAULT_MASK });
                groupTimer.Data.Action.Param = 0x10;
                groupTimer.CancelEdit();
                Assert.Equal(0x8000, groupTimer.Data.Action.Param);
            }
        }

        [Fact]
        public void HolidayGivenANewDateIsSavedButNotSent()
        {
            using (var controller = Start("127.0.0.132", 132))
            {
                var comms = StartProgram();
                new Holiday { SiteId = 1, ControllerId = 132, Id = 2, Code = "HOL02", Description = "Christmas", Enabled = true, StartDate = new DateTime(2026, 12, 25), Duration = 3 }.Save();

                // As the tree opens a holiday; the view picks day, month and year and a duration.
                var status = comms.UseController(132);
                var model = new DataModel<Holiday>(Holiday.FindById(132, 2));
                model.Data.StartDate = new DateTime(2026, 12, 24);
                model.Data.Duration = 4;

                // Update with its one target controller: saved, and primed only when licensed.
                Assert.True(model.IsDirty);
                model.Save();

                Assert.Equal(CommunicationStatus.Restricted, status.Status);
                Assert.Equal(LicenseInfo.noKeyFind, LicenseManagementService.DefaultService.RetrieveLicenseInfo());
                var stored = Holiday.FindById(132, 2);
                Assert.Equal(new DateTime(2026, 12, 24), stored.StartDate);
                Assert.Equal(4, stored.Duration);
                Assert.Empty(controller.FramesReceived());
            }
        }

        /// <summary>
        /// The part of ApplicationController's start-up these saves read: the comms service from
        /// the container (InitialiseServices) and the licence as InitLicensingModule sets it.
        /// </summary>
        private static IDaliCommService StartProgram()
        {
            DaliCommServiceHelper.Initialise(new CompositionContainer(new TypeCatalog(typeof(DaliCommService))));
            var dongle = new DongleSupport();
            dongle.DongleInitialise();
            dongle.DoChallenge();
            dongle.DonglePrimeRuntime();
            var proxy = new ControllerProxy();
            proxy.SetupFilter(new CachedControllerLicenseDataProxy(dongle, null));
            DataProxyHelper.DefaultControllerProxy = proxy;
            var licence = new SentinelV1LicenseManager { LicenseDongle = dongle, ControllerDataProxy = proxy };
            LicenseManagementService.Initialise(licence);
            DaliCommServiceHelper.DefaultService.UpdateLicenseRestriction(licence);
            return DaliCommServiceHelper.DefaultService;
        }

        private static StandInController Start(string ip, int controllerId)
        {
            new ControllerInfo { SiteId = 1, ControllerId = controllerId, IPAddress = ip }.Save();
            var controller = new StandInController(ip, controllerId, 1);
            controller.Start();
            return controller;
        }
    }
}
