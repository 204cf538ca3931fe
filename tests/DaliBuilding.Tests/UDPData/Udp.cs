namespace DaliBuilding.Tests.UDPData
{
    using System;
    using System.Net;
    using System.Net.Sockets;
    using System.Text;

    /// <summary>
    /// Sends datagrams over loopback, as a controller would.
    /// </summary>
    internal static class Udp
    {
        public static readonly TimeSpan Timeout = TimeSpan.FromSeconds(30);

        public static void Send(string message, int port)
        {
            using (var client = new UdpClient())
            {
                byte[] bytes = Encoding.ASCII.GetBytes(message);
                client.Send(bytes, bytes.Length, new IPEndPoint(IPAddress.Loopback, port));
            }
        }
    }
}
