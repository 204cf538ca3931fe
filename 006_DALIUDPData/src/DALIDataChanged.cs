/*
 * Declares a callback signature that carries one message string.
 */
namespace DALIUDPData
{
    public delegate void DALIDataChanged(string sMsg);
}
