// Stand-in for the driver of the licence dongle (the USB key that holds the licence), a device
// that can't be had here. No dongle is ever attached: the driver finds no unit, and every call on
// a unit answers that no unit is open.
namespace Dongle
{
    /// <summary>
    /// What a call to the driver gives back.
    /// </summary>
    public enum DongleStatus
    {
        Success,
        UnitNotFound,
        Timeout
    }

    /// <summary>
    /// The driver's calls: find the attached unit, query it with a challenge, read a cell of its
    /// memory. A unit handle is 0 when no unit was found.
    /// </summary>
    public static class DongleDriver
    {
        public static DongleStatus FindFirstUnit(out int unit)
        {
            unit = 0;
            return DongleStatus.UnitNotFound;
        }

        public static DongleStatus Query(int unit, uint challenge, out uint response)
        {
            response = 0;
            return DongleStatus.UnitNotFound;
        }

        public static DongleStatus Read(int unit, int cell, out uint value)
        {
            value = 0;
            return DongleStatus.UnitNotFound;
        }
    }
}
