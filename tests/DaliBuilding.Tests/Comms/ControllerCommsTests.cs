/*
 * Runs the comms layer against StandInController instances, each on a loopback address of its own
 * and started by the Start helper. The tests send a DALI level command and read it back by query,
 * and read group states and run mode over a DaliSocket. They also let DiscoveryManager find a
 * controller and store it in the database, and check that a socket or comms object fails to
 * connect where nothing listens. Each controller sits in a using block and is disposed when its
 * test ends.
 */
namespace DaliBuilding.Tests.Comms
{
    using System.Linq;
    using System.Threading;
    using Dali.Common;
    using Dali.Data;
    using Dali.Logic;
    using DrameDex;
    using global::LineController;
    using Lorsalix.App.Common;
    using Xunit;

    /// <summary>
    /// Talking to a line controller stand-in on its own loopback address.
    /// </summary>
    [Collection("Database")]
    public class ControllerCommsTests
    {
        [Fact]
        public void DaliCommandSetsTheLevelAndAQueryReadsItBack()
        {
            using (var controller = Start("127.0.0.30", 30, DaliDevice.Ecg(5)))
            {
                var comms = DaliHelper.GetComms(new ControllerInfo { IPAddress = "127.0.0.30" }, DaliLine.B, true);
                byte[] reply;
                // Level 120 is sent to ballast 5 on line B; DaliSend must return 1 for the test to
                // accept it as sent.
                Assert.Equal(1u, comms.m_DaliSkt.DaliSend(DaliSocket.AT_BALLAST, 5, true, 120, out reply));

                var query = new DaliQueryHelper(comms);
                // The query helper is pointed at line B, the line the device sits on, before any
                // query.
                query.UpdateLine(DaliLine.B);
                Assert.Equal(120, controller.Device(1, 5).Level);
                Assert.Equal(120, query.QueryCommand(5, DaliSocket.CMD_QUERY_ACTUAL_LEVEL));
                // No device answers at address 6, so its level query reads 0.
                Assert.Equal(0, query.QueryCommand(6, DaliSocket.CMD_QUERY_ACTUAL_LEVEL));
                comms.Disconnect();
            }
        }

        [Fact]
        public void GroupStatesAndRunModeAreReadFromTheController()
        {
            using (var controller = Start("127.0.0.31", 31))
            {
                // Group 18 is given timer 7 on the controller; read as bank 2 below, it appears as
                // groups[1], enabled and on.
                controller.SetGroupStatus(18, 0x81, 7);
                var socket = new DaliSocket { IPAddress = "127.0.0.31" };
                Assert.True(socket.Open());

                GroupInfo[] groups;
                Assert.True(socket.ReadGroups(2, out groups));
                // Run mode is switched off for controller 31 before the status is read, so the
                // read must report it is not running.
                socket.SystemCmd_RunMode(31, false);
                bool running;
                Assert.True(socket.ReadRunStatus(31, out running));
                socket.Close();

                Assert.True(groups[1].Enabled && groups[1].IsOn);
                Assert.Equal(7, groups[1].Timer);
                Assert.False(groups[0].Enabled);
                Assert.False(running);
            }
        }

        [Fact]
        public void DiscoveryStoresTheControllerItFinds()
        {
            using (Start("127.0.0.32", 32, null))
            using (var discovery = new DiscoveryManager())
            {
                var found = new ManualResetEvent(false);
                // Discovery may report after the call returns, so the wait handle lets the test
                // block until the event fires.
                discovery.ControllerDiscovered += c => found.Set();
                discovery.FindByTargetAddress("127.0.0.32", true);

                // Waits up to thirty seconds, then reads the stored row back by its id to check
                // address, MAC address and site.
                Assert.True(found.WaitOne(30000));
                var stored = ControllerInfo.FindById(32);
                Assert.Equal("127.0.0.32", stored.IPAddress);
                Assert.Equal("0050C2000020", stored.MACAddress);
                Assert.Equal(1, stored.SiteId);
            }
        }

        [Fact]
        public void AddressWhereNothingListensFailsToOpen()
        {
            var socket = new DaliSocket { IPAddress = "127.0.0.33" };
            // No controller is started on this address, so opening fails and GetComms yields a
            // comms object that is not connected.
            Assert.False(socket.Open());

            var comms = DaliHelper.GetComms(new ControllerInfo { IPAddress = "127.0.0.33" }, DaliLine.A, true);
            Assert.False(comms.IsConnected());
        }

        private static StandInController Start(string ip, int controllerId, params DaliDevice[] lineB)
        {
            var controller = new StandInController(ip, controllerId, 1, lineB: lineB);
            controller.Start();
            return controller;
        }
    }
}
