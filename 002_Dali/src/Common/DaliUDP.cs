/*
 * Sends ASCII text as a single UDP datagram. By default it goes on port 1235 to a broadcast
 * address read once from the app's configuration, or to DaliHelper's default. The overloads that
 * take an address fall back to that broadcast address when the text, after IPAddressHelper
 * normalises it, does not parse as an IP address.
 */
using Lorsalix.App.Common;
using System;
using System.Configuration;
using System.Net;
using System.Net.Sockets;
using System.Text;

namespace Dali.Common
{
    public class DaliUDP
    {
        /// <summary>
        /// Parsed once, when the type is first used; a setting that IPAddress.Parse rejects makes
        /// that first use throw.
        /// </summary>
        private static IPAddress BROADCAST_ADDRESS = IPAddress.Parse(
            ConfigurationManager.AppSettings[DaliHelper.ConfigBroadcastAddress] ?? DaliHelper.DefaultConfigBroadcastAddress);
        private static int PORT = 1235;

        public static void Send(string message)
        {
            var remoteEndPoint = new IPEndPoint(BROADCAST_ADDRESS, PORT);
            DoSend(message, remoteEndPoint);
        }

        public static void Send(string message, string ipAddress)
        {
            var validAddress = IPAddressHelper.GetNonFormattedIPAddress(ipAddress);

            IPAddress ip;

            // An unparsable address is not an error; the message goes to the broadcast address
            // instead.
            var remoteEndpoint = IPAddress.TryParse(validAddress, out ip) ?
                new IPEndPoint(ip, PORT) :
                new IPEndPoint(BROADCAST_ADDRESS, PORT);
            DoSend(message, remoteEndpoint);
        }

        public static void Send(string message, string ipAddress, int port)
        {
            var validAddress = IPAddressHelper.GetNonFormattedIPAddress(ipAddress);

            IPAddress ip;

            var remoteEndpoint = IPAddress.TryParse(validAddress, out ip) ?
                new IPEndPoint(ip, port) :
                new IPEndPoint(BROADCAST_ADDRESS, port);
            DoSend(message, remoteEndpoint);
        }

        protected static void DoSend(string message, IPEndPoint destination)
        {
            var udp = new UdpClient();
            try
            {
                // ASCII encoding turns any character outside ASCII into '?'.
                var data = Encoding.ASCII.GetBytes(message);
                udp.EnableBroadcast = true;
                udp.Send(data, data.Length, destination);
                udp.Close();
            }
            catch (Exception ex)
            {
                // Every send failure reaches callers as a DaliException, with the original
                // exception as its inner exception.
                throw new DaliException("Fail to send UDP Command.", ex, true);
            }
        }
    }
}
