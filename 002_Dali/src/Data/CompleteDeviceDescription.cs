/*
 * Pairs a device model with a text description.
 */
namespace Dali.Data
{
    public class CompleteDeviceDescription
    {
        public DeviceModel Model { get; set; }
        public string Description { get; set; }
        /// <summary>
        /// One shared instance with the Multiple model, so changing its settable properties affects
        /// every user.
        /// </summary>
        public static CompleteDeviceDescription AllDeviceDescription =
            new CompleteDeviceDescription()
            {
                Model = DeviceModel.Multiple,
                Description = string.Empty
            };
    }
}
