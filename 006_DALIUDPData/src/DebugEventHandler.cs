/*
 * Declares the handler signature for debug events, with sender and arguments.
 */
namespace DALIUDPData
{
    public delegate void DebugEventHandler(object sender, DebugEventArgs e);
}
