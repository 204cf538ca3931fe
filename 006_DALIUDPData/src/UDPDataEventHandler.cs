/*
 * Declares the handler signature for UDP data events, with sender and arguments.
 */
using System.Net.Sockets;

namespace DALIUDPData
{
    public delegate void UDPDataEventHandler(object sender, UDPDataEventArgs e);
}
