using System;

namespace DALIUDPData
{
    /// <summary>
    /// The arguments of UDPDataEventHandler; nothing raises that event yet, so it carries nothing.
    /// </summary>
    public class UDPDataEventArgs : EventArgs
    {
    }
}
