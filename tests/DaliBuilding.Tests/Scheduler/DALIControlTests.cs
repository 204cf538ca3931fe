/*
 * Hosts the control web service with lux polling for the whole test class, then drives it as a
 * client would. Rows are written through Dali.Data Save, including status rows primed from report
 * data, and StandInController objects stand in for the line controllers. Each test then checks the
 * service's answers and the frames the controllers receive. The fixture needs a fixed order:
 * polling is started before the host is built around it, and the host is closed before polling
 * stops. Every call goes through Call, which opens and disposes a fresh WCF channel factory.
 */
namespace DaliBuilding.Tests.Scheduler
{
    using System;
    using System.Configuration;
    using System.Linq;
    using System.ServiceModel;
    using System.Threading;
    using Dali.Data;
    using DALIScheduler;
    using DALIScheduler.Services;
    using DALIScheduler.Services.Contract;
    using DALIUDPData;
    using LineController;
    using Xunit;

    /// <summary>
    /// Hosts the web service and runs the lux level polling as the scheduler service starts them,
    /// with the settings of the tests' App.config (version 1.3 at 127.0.0.1:12390, polling every
    /// second).
    /// </summary>
    public sealed class DALIControlFixture : IDisposable
    {
        /// <summary>
        /// The same polling instance is handed to the host, so what the service answers for lux
        /// levels is what this object read.
        /// </summary>
        private readonly LuxLevelPolling _LuxLevels = new LuxLevelPolling();
        private readonly DALIControlHost _Host;

        public DALIControlFixture()
        {
            // Started before the host is built and opened, so polling is already running when the
            // first call arrives.
            _LuxLevels.Start();
            _Host = new DALIControlHost(_LuxLevels);
            // Kept rather than thrown on, so the test class constructor can fail with a readable
            // message.
            Opened = _Host.Open();
        }

        public bool Opened { get; private set; }

        public void Dispose()
        {
            // Teardown runs in reverse of start-up: the service stops taking calls before the
            // polling it reads from is stopped.
            _Host.Close();
            _LuxLevels.Stop();
        }
    }

    /// <summary>
    /// Calls the running web service over HTTP, as an outside client would, against line
    /// controller stand-ins on 127.0.0.40 and up. Each test uses controllers of its own, all on
    /// site 1.
    /// </summary>
    [Collection("Database")]
    public class DALIControlTests : IClassFixture<DALIControlFixture>
    {
        /// <summary>
        /// Bounds every wait in this class, both WaitFor and WaitForFrame, because frames and
        /// polled readings arrive on other threads some time after the call that causes them.
        /// </summary>
        private static readonly TimeSpan Timeout = TimeSpan.FromSeconds(30);

        public DALIControlTests(DALIControlFixture fixture)
        {
            // Fails every test up front, instead of letting each one end in a connection error
            // inside Call.
            Assert.True(fixture.Opened, "the web service is not hosted");
        }

        [Fact]
        public void StatusOfPointsGroupsAndControllerIsWhatDataCollectionStored()
        {
            AddController(240, "127.0.0.40");
            // Group Id 3 is the group that reports for address 2 update, because GetStatus finds
            // groups by an Id one above the report address. Status 0x80 is the starting value, so
            // the expected 0x81 can only come from the stored report.
            new Group { SiteId = 1, ControllerId = 240, Id = 3, Code = "GA03", Enabled = true, Status = 0x80, TimerValue = 0 }.Save();
            new Point { SiteId = 1, ControllerId = 240, Line = 0, Address = 5, Enabled = true }.Save();
            new Point { SiteId = 1, ControllerId = 240, Line = 1, Address = 2, Enabled = true }.Save();
            // As data collection stores the reports "$G00F0028100*", "$P00F00504C81234*",
            // "$P00F04201000010*" and "$C00F0000007*".
            Store(new StatusGroup(), 240, 2, "8100");
            Store(new StatusPoint(), 240, 5, "04C81234");
            Store(new StatusPoint(), 240, 66, "01000010");
            Store(new StatusController(), 240, 0, "0007");

            Call(client =>
            {
                // The first two hex digits of each data field give the answer: 81 for the group,
                // 04 and 01 for the two points, and 0007 for the error count.
                Assert.Equal(0x81, client.GetGroupStatus(1, 240, 3));
                Assert.Equal(4, client.GetPointStatus(1, 240, 5));
                Assert.Equal(1, client.GetPointStatus(1, 240, 66));
                Assert.Equal(7, client.GetControllerErrorCount(1, 240));

                // One slot for each address on both lines (2 × 64 = 128). 256 marks a point with
                // no stored status, so only slots 5 and 66 differ from it.
                ushort[] all = client.GetControllersPointStatus(1, 240);
                Assert.Equal(128, all.Length);
                Assert.Equal(4, all[5]);
                Assert.Equal(1, all[66]);
                Assert.Equal(2, all.Count(s => s != 256));

                // A line argument of 1 gives line B only, four hex digits for each of its 64
                // points. Addresses 64 to 67 read 0100 (256), 0100, 0001 and 0100, because only
                // address 66 has a stored status. A line argument of 2 gives both lines.
                string lineB = client.GetControllersPointStatusFormatted(1, 240, 1);
                Assert.Equal(64 * 4, lineB.Length);
                Assert.Equal("0100" + "0100" + "0001" + "0100", lineB.Substring(0, 16));
                Assert.Equal(128 * 4, client.GetControllersPointStatusFormatted(1, 240, 2).Length);
            });
        }

        [Fact]
        public void UnknownControllerPointOrSensorGetsTheAnswerForTheUnknown()
        {
            AddController(245, "127.0.0.45");
            using (var controller = new StandInController("127.0.0.45", 245, 1))
            {
                controller.Start();

                Call(client =>
                {
                    // 256 is the point answer both for a stored controller (245) without that
                    // point and for a controller that isn't stored (249). The lines after it give
                    // the other answers for unknown items: group 0, error count 65535 and lux −1.
                    Assert.Equal(256, client.GetPointStatus(1, 245, 9));
                    Assert.Equal(256, client.GetPointStatus(1, 249, 9));
                    Assert.Equal(0, client.GetGroupStatus(1, 249, 1));
                    Assert.Equal(65535, client.GetControllerErrorCount(1, 249));
                    Assert.All(client.GetControllersPointStatus(1, 249), s => Assert.Equal(256, s));
                    Assert.Equal(-1, client.GetLastLuxLevelRead(1, 245, 4, 0));
                    Assert.Equal(-1, client.GetLastLuxLevelRead(1, 249, 4, 0));

                    // Commands to a controller that is not stored, or stored on another site, and
                    // a message that names no controller are dropped without a fault.
                    client.SendDaliCommand(1, 249, 0, false, 0);
                    // Controller 245 is stored only on site 1, so addressing it on site 2 must
                    // find nothing.
                    client.SendDaliCommandToPoint(2, 245, 0, 0, false, 0);
                    client.SendToLineController(2, "$245001004003100*");
                    client.SendToLineController(1, "no controller named");
                });

                // Controller 245 is stored and listening, yet it gets no frame, so the site-2
                // command and message were dropped before anything was sent.
                Assert.Empty(controller.FramesReceived());
            }
        }

        [Fact]
        public void DaliCommandsReachTheControllerAsBusFrames()
        {
            AddController(241, "127.0.0.41");
            using (var controller = new StandInController("127.0.0.41", 241, 1))
            {
                controller.Start();

                Call(client =>
                {
                    // Group 2, arc level 0x80 (direct): address byte 0x80 + 2 << 1, on loop 0.
                    client.SendDaliCommand(1, 241, 2, false, 0x80);
                    // Ballast 3 of line B, RECALL MAX LEVEL (indirect): address byte 3 << 1 + 1.
                    client.SendDaliCommandToPoint(1, 241, 3, 1, true, 0x05);
                });

                // Worked values: 0x80 + (2 << 1) = 0x84 on loop 0, and (3 << 1) + 1 = 0x07 on loop
                // 1 for line B. Both frames must pass their checksum.
                Assert.True(controller.WaitForFrame(f => f.Command == "130" && f.CheckOk
                    && f.Loop == 0 && f.AddressByte == 0x84 && f.DataByte == 0x80, (int)Timeout.TotalMilliseconds));
                Assert.True(controller.WaitForFrame(f => f.Command == "130" && f.CheckOk
                    && f.Loop == 1 && f.AddressByte == 0x07 && f.DataByte == 0x05, (int)Timeout.TotalMilliseconds));
                // Exactly two 130 frames arrive, so neither command was sent twice.
                Assert.Equal(2, controller.FramesReceived().Count(f => f.Command == "130"));
            }
        }

        [Fact]
        public void MessageReachesTheLineControllerItNames()
        {
            AddController(242, "127.0.0.42");
            AddController(243, "127.0.0.43");
            using (var named = new StandInController("127.0.0.43", 243, 1))
            using (var other = new StandInController("127.0.0.42", 242, 1))
            {
                named.Start();
                other.Start();

                // The message begins $243, and only controller 243 may receive it.
                Call(client => client.SendToLineController(1, "$243001004003100*"));

                Assert.True(named.WaitForFrame(f => f.Text == "$243001004003100*", (int)Timeout.TotalMilliseconds));
                // Checked after the named controller's frame has arrived, so an empty list here
                // shows the message went to only one controller.
                Assert.Empty(other.FramesReceived());
            }
        }

        [Fact]
        public void LastLuxLevelIsTheOneThePollingRead()
        {
            AddController(244, "127.0.0.44");
            // The sensor device and the stored point share address 4 and type 0xFD on line A. The
            // DeviceSensor link to a sensor with IsLuxLevelPolled set is what brings the point
            // into the polling.
            var sensor = new DaliDevice(4, 0xFD) { Lux = 1234 };
            var point = new Point { SiteId = 1, ControllerId = 244, Line = 0, Address = 4, IsExtended = true, DeviceType = 0xFD, Enabled = true };
            point.Save();
            var polled = new ECDSensor { IsLuxLevelPolled = true };
            polled.Save();
            new DeviceSensor { DeviceId = point.PointId, SensorId = polled.SensorId }.Save();
            try
            {
                using (var controller = new StandInController("127.0.0.44", 244, 1, lineA: new[] { sensor }))
                {
                    controller.Start();

                    Call(client =>
                    {
                        // The fixture polls about once a second. WaitFor checks every 100 ms for
                        // up to 30 s, so the first poll has time to arrive.
                        Assert.True(WaitFor(() => client.GetLastLuxLevelRead(1, 244, 4, 0) == 1234), "1234 lux not read");
                        // Changed under the controller's SyncRoot, because the controller keeps
                        // answering polls from its own thread while the test runs.
                        lock (controller.SyncRoot)
                        {
                            sensor.Lux = 40000;
                        }
                        Assert.True(WaitFor(() => client.GetLastLuxLevelRead(1, 244, 4, 0) == 40000), "40000 lux not read");
                    });
                }
            }
            finally
            {
                // Only the sensor row is removed, even when an assertion fails. The controller,
                // point and link rows stay in the shared database under controller 244.
                polled.Delete();
            }
        }

        [Fact]
        public void CallWithARequiredParameterMissingIsRefused()
        {
            Call(client =>
            {
                // A null message is refused as a fault that names the parameter, not passed on to
                // a controller.
                var fault = Assert.Throws<FaultException>(() => client.SendToLineController(1, null));
                Assert.Contains("message", fault.Message);
            });
        }

        private static void AddController(int controllerId, string ipAddress)
        {
            // Every controller goes on site 1. Each test uses its own id, so rows left by one test
            // don't change another test's answers.
            new ControllerInfo { SiteId = 1, ControllerId = controllerId, IPAddress = ipAddress, Description = "web service" }.Save();
        }

        private static void Store(StatusBase status, int controllerId, byte address, string data)
        {
            // Prime must accept the data. The failure text names the status type and address, so a
            // failed row can be found.
            Assert.True(status.Prime(controllerId, address, data), status.GetType().Name + " " + address);
            status.Save();
        }

        private static void Call(Action<IDALIControl_V1_3> calls)
        {
            // A new factory is made for each Call, and its URL is built from the
            // WebServiceIpAddress and WebServicePort settings. Abort in finally releases the
            // factory even when an assertion inside calls throws; the channel is closed only when
            // calls finishes.
            var factory = new ChannelFactory<IDALIControl_V1_3>(new BasicHttpBinding(), new EndpointAddress(string.Format("http://{0}:{1}/",
                ConfigurationManager.AppSettings["WebServiceIpAddress"], ConfigurationManager.AppSettings["WebServicePort"])));
            try
            {
                IDALIControl_V1_3 client = factory.CreateChannel();
                calls(client);
                ((IClientChannel)client).Close();
            }
            finally
            {
                factory.Abort();
            }
        }

        private static bool WaitFor(Func<bool> condition)
        {
            // The deadline is fixed before the first check. The condition is tested before each
            // 100 ms sleep, so true comes back as soon as it holds, and false only after the
            // condition has failed past 30 s.
            DateTime until = DateTime.Now + Timeout;
            while (!condition())
            {
                if (DateTime.Now > until)
                {
                    return false;
                }
                Thread.Sleep(100);
            }
            return true;
        }
    }
}
