/*
 * Sends status reports to a running StatusUDPData listener over UDP and checks the rows they
 * update, a subscriber's forwarded change, and that bad datagrams are dropped. Each test connects
 * the listener on ConfiguredPort and disconnects it in finally, so the port is free for the next
 * test. OnDataChanged feeds a BlockingCollection, and the test waits on it for each handled report
 * before reading rows.
 */
namespace DaliBuilding.Tests.UDPData
{
    using System;
    using System.Collections.Concurrent;
    using System.Net;
    using System.Net.Sockets;
    using System.Text;
    using Dali.Data;
    using DALIUDPData;
    using DaliBuilding.Tests.Support;
    using Xunit;

    /// <summary>
    /// Status reports sent to the data collection listener ("$" kind panel addr data "*", see
    /// StatusUDPData.Parse). Each test uses controllers of its own.
    /// </summary>
    [Collection("Database")]
    public class StatusUDPDataTests
    {
        [Fact]
        public void GroupPointAndControllerReportsUpdateTheirRows()
        {
            AddController(201);
            AddGroup(201, 3);
            new Point { SiteId = 1, ControllerId = 201, Line = 0, Address = 5, Enabled = true }.Save();
            var reports = new BlockingCollection<string>();
            // With no callback manager, changes are only raised through OnDataChanged and not
            // forwarded to subscribers.
            var data = new StatusUDPData(null);
            data.OnDataChanged += reports.Add;
            Assert.True(data.Connect(StatusUDPData.ConfiguredPort));
            try
            {
                // Group GA03 (address 02) enabled and on; ballast 05 on at level C8 after 0x1234
                // hours; 7 errors.
                Udp.Send("$G00C9028100*", StatusUDPData.ConfiguredPort);
                Udp.Send("$P00C90504C81234*", StatusUDPData.ConfiguredPort);
                Udp.Send("$C00C9000007*", StatusUDPData.ConfiguredPort);
                // One report is raised for each datagram. All three are taken before Disconnect,
                // so the rows below are read only after every datagram was handled.
                for (int i = 0; i < 3; i++)
                {
                    string report;
                    Assert.True(reports.TryTake(out report, Udp.Timeout), "no report");
                }
            }
            finally
            {
                data.Disconnect();
            }

            // GetStatus looks groups up by Id, which is one above the address of the report.
            Assert.Equal(0x81, new StatusGroup().GetStatus(201, 3));
            // AddGroup saves TimerValue 9, so 0 here shows the group report reset it.
            Assert.Equal(0, Group.FindByCode(201, "GA03").TimerValue);
            Assert.Equal(4, new StatusPoint().GetStatus(201, 5));
            Point point = Point.FindByID(201, 0, 5);
            // The point report's data 04 C8 1234 splits into status 4, level 0xC8 and run hours
            // 0x1234.
            Assert.Equal((byte)0xC8, point.Level);
            Assert.Equal(0x1234, point.RunHours);
            Assert.NotNull(point.LastUpdateTime);
            Assert.Equal(7, new StatusController().GetErrorCount(201));
        }

        [Fact]
        public void SubscriberIsToldOfAGroupChange()
        {
            AddController(202);
            AddGroup(202, 4);
            // OnDebug is the only sign the test has that the add request was handled.
            var callbacks = new StatusCallbackMgr();
            var subscribed = new BlockingCollection<string>();
            callbacks.OnDebug += (sender, e) => subscribed.Add(e.DebugText);
            Assert.True(callbacks.Connect());
            var data = new StatusUDPData(callbacks);
            Assert.True(data.Connect(StatusUDPData.ConfiguredPort));
            try
            {
                // The subscriber binds to the address AddController stores for the controller, on
                // port 1237.
                using (var subscriber = new UdpClient(new IPEndPoint(IPAddress.Parse("127.0.0.2"), 1237)))
                {
                    subscriber.Client.ReceiveTimeout = (int)Udp.Timeout.TotalMilliseconds;
                    // Add (01): collection 0005, site 0001, controller 00CA, address 03, group (01),
                    // status (01).
                    byte[] add = Encoding.ASCII.GetBytes("$01000005000100CA030101*");
                    // The add request goes to port 1237 on loopback, where the connected callback
                    // manager listens.
                    subscriber.Send(add, add.Length, new IPEndPoint(IPAddress.Loopback, 1237));
                    string seen;
                    Assert.True(subscribed.TryTake(out seen, Udp.Timeout), "no subscription");

                    Udp.Send("$G00CA038100*", StatusUDPData.ConfiguredPort);

                    var from = new IPEndPoint(IPAddress.Any, 0);
                    string change = Encoding.ASCII.GetString(subscriber.Receive(ref from));
                    // Kind 00 is followed by the same collection, site, controller, address, group
                    // and status fields as the add request, then the group's new status 81.
                    Assert.Equal("$00" + "0005" + "0001" + "00CA" + "03" + "01" + "01" + "81" + "*", change);
                }
            }
            finally
            {
                data.Disconnect();
                callbacks.Disconnect();
            }
        }

        [Fact]
        public void MalformedDatagramIsDroppedAndTheListenerGoesOn()
        {
            AddController(203);
            AddGroup(203, 1);
            var reports = new BlockingCollection<string>();
            var data = new StatusUDPData(null);
            data.OnDataChanged += reports.Add;
            Assert.True(data.Connect(StatusUDPData.ConfiguredPort));
            try
            {
                // In order: no $, unknown kind X, non-hex ZZ, data too short, and no closing *.
                // Only the last datagram is well formed.
                Udp.Send("garbage", StatusUDPData.ConfiguredPort);
                Udp.Send("$X00CB0081*", StatusUDPData.ConfiguredPort);
                Udp.Send("$G00CB00ZZ00*", StatusUDPData.ConfiguredPort);
                Udp.Send("$G00CB0081*", StatusUDPData.ConfiguredPort);
                Udp.Send("$G00CB008100", StatusUDPData.ConfiguredPort);
                Udp.Send("$G00CB008100*", StatusUDPData.ConfiguredPort);

                string report;
                Assert.True(reports.TryTake(out report, Udp.Timeout), "no report");
                // The first report taken is the well-formed one, so none of the five bad datagrams
                // raised a report.
                Assert.Equal("$G00CB008100*", report);
            }
            finally
            {
                data.Disconnect();
            }

            // Checked after Disconnect: nothing arrived after that single report.
            Assert.Empty(reports);
            // Group Id 1 is the group for report address 00, one above it.
            Assert.Equal(0x81, new StatusGroup().GetStatus(203, 1));
        }

        private static void AddController(int controllerId)
        {
            // Every controller here is stored with the subscriber's address, which is where
            // subscribers' changes are sent.
            new ControllerInfo { SiteId = 1, ControllerId = controllerId, IPAddress = "127.0.0.2", Description = "status" }.Save();
        }

        private static void AddGroup(int controllerId, int id)
        {
            // The code is "GA" plus the Id in two digits, for example 3 gives "GA03". Status 0x80
            // and TimerValue 9 are starting values that a report must change.
            new Group { SiteId = 1, ControllerId = controllerId, Id = id, Code = "GA" + id.ToString("00"), Enabled = true, Status = 0x80, TimerValue = 9 }.Save();
        }
    }
}
