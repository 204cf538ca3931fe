/*
 * Runs ControllerUpgrade through UpgradeManager against StandInController instances. A
 * thousand-byte image is written to a temporary file in the constructor and deleted in Dispose.
 * One test checks that a full upgrade completes, delivers the exact bytes and raises the expected
 * property changes. Another checks that a missing file or an unreachable controller fails with a
 * message. A third checks that the manager takes one upgrade at a time and that the completion
 * callback can start the next, and the last that an upgrade the licence refuses sends no frame.
 */
namespace DaliBuilding.Tests.Comms
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Threading;
    using Dali.Common;
    using Dali.Common.Async;
    using Dali.Data;
    using global::LineController;
    using Lorsalix.App.Common;
    using Xunit;

    /// <summary>
    /// The controller firmware upgrade queue against line controller stand-ins (127.0.0.90 to
    /// 127.0.0.99, and 127.0.0.151 behind the licence).
    /// </summary>
    [Collection("Database")]
    public class FirmwareUpgradeTests : IDisposable
    {
        // Holds the bytes '$' and '*' that end a frame if sent raw; its length is no whole
        // number of chunks.
        private readonly byte[] _Image = Enumerable.Range(0, 1000).Select(i => (byte)(i * 7)).ToArray();
        /// <summary>
        /// xUnit creates a new instance for each test, so every test gets a temporary file of its
        /// own.
        /// </summary>
        private readonly string _File = Path.GetTempFileName();

        public FirmwareUpgradeTests()
        {
            File.WriteAllBytes(_File, _Image);
        }

        public void Dispose()
        {
            File.Delete(_File);
        }

        [Fact]
        public void UpgradeSendsTheFileToTheControllerAndCompletes()
        {
            using (var controller = Start("127.0.0.90", 90))
            {
                // The controller reports this version after the upgrade, and it comes back as the
                // upgrade's NewFirmwareRev.
                controller.FirmwareVersion = "2710";
                var upgrade = Upgrade("127.0.0.90");
                var changed = new List<string>();
                // Changes may be raised off the test thread, so the list is locked while it is
                // added to.
                upgrade.PropertyChanged += (s, e) => { lock (changed) changed.Add(e.PropertyName); };
                var outcome = UpgradeStatus.None;
                var finished = new ManualResetEvent(false);

                // TryUpgrade returns true when it accepts the upgrade. The callback ends the
                // delegate's invocation to get the UpgradeStatus and then releases the waiting
                // test.
                Assert.True(new UpgradeManager().TryUpgrade(upgrade, ar =>
                {
                    outcome = ((ControllerFirmwareUpgradeContext)ar.AsyncState).Delegate.EndInvoke(ar);
                    finished.Set();
                }));

                Assert.True(finished.WaitOne(60000));
                Assert.Equal(UpgradeStatus.Completed, outcome);
                Assert.True(upgrade.Completed);
                Assert.False(upgrade.Failed || upgrade.IsProgressing || upgrade.IsCancellable);
                Assert.Equal("2710", upgrade.NewFirmwareRev);
                Assert.Equal(_Image, controller.FirmwareImage);
                // Each listed property must have been raised at least once; other names may appear
                // too.
                Assert.Subset(new HashSet<string>(changed), new HashSet<string> { "Status", "StatusText", "IsProgressing", "IsCancellable", "Completed", "NewFirmwareRev" });
            }
        }

        [Fact]
        public void MissingFileOrAControllerWhereNothingListensFailsWithAMessage()
        {
            using (Start("127.0.0.91", 91))
            {
                var missing = Upgrade("127.0.0.91");
                // This upgrade points at a file that does not exist; the other targets an address
                // where no controller listens.
                missing.FirmwareFileName = _File + ".missing";
                var unreachable = Upgrade("127.0.0.92");

                // Called directly, Upgrade runs to the end and returns its status.
                Assert.Equal(UpgradeStatus.Failed, missing.Upgrade());
                Assert.Equal(UpgradeStatus.Failed, unreachable.Upgrade());

                Assert.True(missing.Failed && unreachable.Failed);
                Assert.Contains("not found", missing.StatusText);
                Assert.Contains("127.0.0.92", unreachable.StatusText);
            }
        }

        [Fact]
        public void QueueRunsOneUpgradeAtATimeAndTheCallbackStartsTheNext()
        {
            using (var first = Start("127.0.0.93", 93))
            using (var second = Start("127.0.0.94", 94))
            {
                var gate = new ManualResetEvent(false);
                // Each reply from the first controller blocks until the gate opens, which holds
                // that upgrade in progress while the second is offered.
                first.ReplyOverride = f => { gate.WaitOne(); return null; };
                var manager = new UpgradeManager();
                var firstUpgrade = Upgrade("127.0.0.93");
                var secondUpgrade = Upgrade("127.0.0.94");
                bool nextStarted = false;
                var finished = new ManualResetEvent(false);

                Assert.True(manager.TryUpgrade(firstUpgrade, ar =>
                {
                    // Runs when the first upgrade ends and starts the second from there; its
                    // result shows the manager was free again by then.
                    nextStarted = manager.TryUpgrade(secondUpgrade, a => finished.Set());
                }));
                // While the first upgrade is held the manager refuses another, yet the refused
                // upgrade still reports IsCancellable.
                Assert.False(manager.TryUpgrade(secondUpgrade, a => finished.Set()));
                Assert.True(secondUpgrade.IsCancellable);
                // Opening the gate lets the first upgrade finish and its callback start the
                // second.
                gate.Set();

                Assert.True(finished.WaitOne(60000));
                Assert.True(nextStarted);
                Assert.True(firstUpgrade.Completed && secondUpgrade.Completed);
                Assert.Equal(_Image, second.FirmwareImage);
            }
        }

        [Fact]
        public void UpgradeOfAControllerTheLicenceRefusesSendsNothing()
        {
            using (var controller = Start("127.0.0.151", 151))
            {
                // Saved as a known controller before the service applies the licence restriction.
                new ControllerInfo { SiteId = 1, ControllerId = 151, IPAddress = "127.0.0.151" }.Save();
                var service = new DaliCommService();
                // Licence taken from another test class's helper, one without a dongle, which
                // refuses this controller.
                service.UpdateLicenseRestriction(Applications.SyncListViewModelTests.NoDongleLicence());
                var upgrade = Upgrade("127.0.0.151");
                var previous = DaliCommServiceHelper.DefaultService;
                // Swapped in for the upgrade only and restored in finally, so later tests get the
                // earlier service.
                DaliCommServiceHelper.Initialise(service);
                try
                {
                    Assert.Equal(UpgradeStatus.Failed, upgrade.Upgrade());
                }
                finally
                {
                    DaliCommServiceHelper.Initialise(previous);
                }

                Assert.True(upgrade.Failed);
                // No frame of any kind within half a second shows that nothing reached the
                // controller.
                Assert.False(controller.WaitForFrame(f => true, 500));
            }
        }

        private ControllerUpgrade Upgrade(string ip)
        {
            // The controller id is the address's last part, so 93 gives id 93 and matches the
            // controller Start created for that address.
            return new ControllerUpgrade(new ControllerInfo { SiteId = 1, ControllerId = int.Parse(ip.Split('.')[3]), IPAddress = ip, Version = 2708 }) { FirmwareFileName = _File };
        }

        private static StandInController Start(string ip, int controllerId)
        {
            var controller = new StandInController(ip, controllerId, 1);
            controller.Start();
            return controller;
        }
    }
}
