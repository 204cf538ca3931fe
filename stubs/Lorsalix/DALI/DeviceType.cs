// Stand-in for the maker's application library (Lorsalix.App): the DALI device types.
namespace Lorsalix.App.DALI.Common
{
    /// <summary>
    /// A device's DALI device type: the control gear types 0 to 6, and the extended control
    /// devices (switch 181, sensor 182, wide-field multi-sensor 183, wide-field PE lux sensor 253).
    /// </summary>
    public enum DeviceType
    {
        DT_FLUORESCENT = 0,
        DT_EMERGENCY = 1,
        DT_DISCHARGE = 2,
        DT_HALOGEN = 3,
        DT_INCANDESCENT = 4,
        DT_CONVERTER = 5,
        DT_LED = 6,
        ECDSwitch = 181,
        ECDSensor = 182,
        ECDSensorWide = 183,
        ECDSensorWideLux = 253
    }
}
