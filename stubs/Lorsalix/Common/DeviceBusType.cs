// Stand-in for the maker's application library (Lorsalix.App): the enums that choose which devices
// of a DALI line a device job works on, and how a device is identified.
namespace Lorsalix.App.Common
{
    /// <summary>
    /// The devices of a line: the control gear (NonExtended, also Standard), the extended control
    /// devices (Extended, also Dali and Type2), or both. A scan of All takes NonExtended first, so
    /// the order of the values is the order of a scan.
    /// </summary>
    public enum DeviceBusType
    {
        NonExtended = 0,
        Extended = 1,
        All = 2,
        Standard = NonExtended,
        Dali = Extended,
        Type2 = Extended
    }

    /// <summary>
    /// How a device shows itself: not at all, or by flashing (control gear between maximum and
    /// off; an extended control device by its own IDENTIFY DEVICE).
    /// </summary>
    public enum DeviceIndentification
    {
        None,
        Flash
    }
}
