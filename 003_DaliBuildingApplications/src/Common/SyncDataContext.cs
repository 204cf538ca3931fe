/*
 * Groups the database, controller and edited copies of one data item.
 */
namespace DaliBuilding.Applications.Common
{
    public class SyncDataContext<T>
    {
        public T DatabaseData
        { get; set; }

        public T ControllerData
        { get; set; }

        public T EditedData
        { get; set; }
    }
}
