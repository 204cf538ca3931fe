/*
 * Maps a device model to display text: the three sensor models get fixed labels, and every other
 * model shows its enum name as is.
 */
using Dali.Data;

namespace Dali.Common
{
    public class DeviceModelHelper
    {
        public static string GetDescription(DeviceModel model)
        {
            switch (model)
            {
                case DeviceModel.Sensor:
                    return "Multi-Sensor";
                case DeviceModel.SensorPIR:
                    return "Sensor";
                case DeviceModel.SensorPE:
                    return "PE";
                default:
                    return model.ToString();
            }
        }
    }
}
