namespace DaliBuilding.Tests.UDPData
{
    using System;
    using System.Net;
    using global::LineController;

    /// <summary>
    /// Sends datagrams over loopback from a line controller stand-in, as a controller would.
    /// </summary>
    internal static class Udp
    {
        public static readonly TimeSpan Timeout = TimeSpan.FromSeconds(30);

        private static readonly Lazy<StandInController> Controller = new Lazy<StandInController>(() =>
        {
            var controller = new StandInController("127.0.0.37", 300, 1);
            controller.Start();
            return controller;
        });

        public static void Send(string message, int port)
        {
            Controller.Value.SendDatagram(message, new IPEndPoint(IPAddress.Loopback, port));
        }
    }
}
