/*
 * Checks ControllerManager against its EditedController. SyncDetails must send one ASCII datagram
 * to the controller's own IP on port 1235. ValidateIpAddresses must throw AppException for a
 * malformed or empty address. A listener is bound to that address before the send, so the datagram
 * can be read back and its fields compared.
 */
namespace DaliBuilding.Tests.Logic
{
    using System.Net;
    using System.Net.Sockets;
    using System.Text;
    using Dali.Data;
    using Dali.Logic;
    using Lorsalix.App.Common.Exceptions;
    using Xunit;

    public class ControllerManagerTests
    {
        [Fact]
        public void SyncDetailsSendsTheDetailsToTheControllerByUnicast()
        {
            var controller = new ControllerInfo
            {
                SiteId = 3, ControllerId = 152, MACAddress = "0050C2AB1234", IPAddress = "127.0.0.116", SubnetMask = "255.255.255.0",
                Port = "1001", Description = "Stairs", Address = "Level 2", LineA = "Line A", LineB = "Line B"
            };
            using (var listener = new UdpClient(new IPEndPoint(IPAddress.Parse("127.0.0.116"), 1235)))
            {
                // Without a timeout, Receive would block forever if nothing arrives. With it,
                // Receive throws after 5 seconds and the test fails.
                listener.Client.ReceiveTimeout = 5000;

                Assert.True(new ControllerManager { EditedController = controller }.SyncDetails(true));

                var from = new IPEndPoint(IPAddress.Any, 0);
                var message = Encoding.ASCII.GetString(listener.Receive(ref from));
                // MAC, IP 127.0.0.116, mask, port 1001 and id 152 little-endian, then the names
                Assert.StartsWith("$000503109" + "0050C2AB1234" + "7F000074" + "FFFFFF00" + "E903" + "9800" + "000" + "Stairs".PadRight(30), message);
                Assert.EndsWith("Level 2".PadRight(10) + "0000000003" + "Line A    Line B    00*", message);
            }
        }

        [Fact]
        public void ValidateIpAddressesRejectsAnAddressOfTheWrongForm()
        {
            var controller = new ControllerInfo { IPAddress = "127.0.0.117", SubnetMask = "255.255.0", Gateway = "255.255.255.255" };
            var manager = new ControllerManager { EditedController = controller };

            var ex = Assert.Throws<AppException>(() => manager.ValidateIpAddresses());
            Assert.Contains("Subnet Mask", ex.Message);

            // With only the mask corrected, the same addresses pass, so the first failure came
            // from the three-part mask alone.
            controller.SubnetMask = "255.255.255.0";
            manager.ValidateIpAddresses();
            // An empty IP address is rejected too.
            controller.IPAddress = string.Empty;
            Assert.Throws<AppException>(() => manager.ValidateIpAddresses());
        }
    }
}
