using System;
using System.Linq;
using System.Net;

using Lorsalix.App.Common.Exceptions;

using Dali.Common;
using Dali.Data;
using Dali.LineControllerPrime;

namespace Dali.Logic
{
    /// <summary>
    /// Checks the network settings of an edited controller and sends its details to the controller
    /// over UDP, the way discovery reaches it.
    /// </summary>
    public class ControllerManager
    {
        /// <summary>
        /// The request that writes a controller's details. The code gives no number for it; it is
        /// the one after discovery's 502, and its body follows the layout of the discovery reply
        /// from the MAC address (DiscoveryManager.ParseControllerInformation), so the controller
        /// with that MAC address takes it.
        /// </summary>
        public const int CMD_SET_DETAILS = 503;

        public ControllerInfo EditedController { get; set; }

        /// <summary>
        /// Throws an AppException naming the first of IP address, subnet mask, gateway and data
        /// collection address that is not an IPv4 address of four parts, with or without leading
        /// zeros (an empty one is let pass, but for the IP address).
        /// </summary>
        public void ValidateIpAddresses()
        {
            CheckIpAddress(EditedController.IPAddress, "IP Address", true);
            CheckIpAddress(EditedController.SubnetMask, "Subnet Mask", false);
            CheckIpAddress(EditedController.Gateway, "Gateway", false);
            CheckIpAddress(EditedController.DataCollection, "Data Collection", false);
        }

        /// <summary>
        /// Sends the details to the controller's IP address when useUDPUnicast is set, otherwise
        /// to the broadcast address. False when the datagram could not be sent.
        /// </summary>
        public bool SyncDetails(bool useUDPUnicast)
        {
            var message = BuildDetailsMessage(EditedController);
            try
            {
                if (useUDPUnicast)
                {
                    DaliUDP.Send(message, EditedController.IPAddress);
                }
                else
                {
                    DaliUDP.Send(message);
                }
                return true;
            }
            catch (DaliException ex)
            {
                DaliLogger.Error(string.Format("Controller details of CTRL:{0} were not sent.", EditedController.ControllerId), ex);
                return false;
            }
        }

        /// <summary>
        /// MAC(12), IP and mask as 4 x 2 hex, port and controller id as 16-bit little-endian hex,
        /// 3 reserved, description(30), address(10), site(10, decimal), line A(10), line B(10).
        /// </summary>
        public static string BuildDetailsMessage(ControllerInfo controller)
        {
            int port;
            int.TryParse(controller.Port, out port);
            var body = Fit(controller.MACAddress, 12) + Hex(controller.IPAddress) + Hex(controller.SubnetMask)
                + LittleEndian(port) + LittleEndian(controller.ControllerId) + "000"
                + Fit(controller.Description, 30) + Fit(controller.Address, 10) + controller.SiteId.ToString("0000000000")
                + Fit(controller.LineA, 10) + Fit(controller.LineB, 10);
            return DCBMPrime.Frame(CMD_SET_DETAILS, body);
        }

        private static void CheckIpAddress(string value, string name, bool required)
        {
            if (string.IsNullOrEmpty(value) && !required)
            {
                return;
            }
            IPAddress address;
            value = value ?? string.Empty;
            if (value.Split('.').Length != 4 || !IPAddress.TryParse(IPAddressHelper.GetNonFormattedIPAddress(value), out address))
            {
                throw new AppException(string.Format("Please enter a valid {0} (e.g. 192.168.1.10).", name), true);
            }
        }

        private static string Hex(string ipAddress)
        {
            IPAddress address;
            var bytes = IPAddress.TryParse(IPAddressHelper.GetNonFormattedIPAddress(ipAddress ?? string.Empty), out address) ? address.GetAddressBytes() : new byte[4];
            return string.Concat(bytes.Select(b => b.ToString("X2")));
        }

        private static string LittleEndian(int value)
        {
            return (value & 0xFF).ToString("X2") + ((value >> 8) & 0xFF).ToString("X2");
        }

        private static string Fit(string text, int width)
        {
            text = text ?? string.Empty;
            return text.Length > width ? text.Substring(0, width) : text.PadRight(width);
        }
    }
}
