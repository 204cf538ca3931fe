using System.Collections.Generic;

namespace Dali.Data
{
    /// <summary>
    /// A device feature whose presence depends on the device's model, firmware and GTIN.
    /// </summary>
    public enum DaliProperty
    {
        /// <summary>The device can have slave switches (more than one switch).</summary>
        Master,
        /// <summary>A switch LED can show the communication status.</summary>
        ECD_LED_COMM_ACTIVE,
        /// <summary>A colour switch LED has the eco mode.</summary>
        ECD_LED_ECO_MODE
    }

    /// <summary>
    /// What a device model offers: the DALI device type and switch count of the models a device is
    /// created as (an extended control device by its GTIN, as the factory-settings blueprints hold
    /// it; control gear by its device type), and the features of a firmware revision
    /// ((major &lt;&lt; 8) + minor).
    /// </summary>
    public static class CompatibilityHelper
    {
        public const int MasterSwitchGtin = 46204022;
        public const int DaliIoGtin = 46204008;

        /// <summary>
        /// DALI IO (DC0402) revision 0.2.10 is the first with several switches; the colour LED eco
        /// mode comes with 2.10.
        /// </summary>
        public const int FirmwareRev2_10 = (2 << 8) + 10;

        /// <summary>
        /// GTIN: device type, switch count.
        /// </summary>
        private static readonly IDictionary<int, KeyValuePair<int, int>> Models = new Dictionary<int, KeyValuePair<int, int>>
        {
            { MasterSwitchGtin, new KeyValuePair<int, int>((int)DeviceModel.Switch, 2) },
            { 46204004, new KeyValuePair<int, int>((int)DeviceModel.Switch, 1) },
            { 46204020, new KeyValuePair<int, int>((int)DeviceModel.SensorPIR, 0) },
            { 46204006, new KeyValuePair<int, int>((int)DeviceModel.Sensor, 0) },
            { 46204021, new KeyValuePair<int, int>((int)DeviceModel.SensorPE, 0) },
            { DaliIoGtin, new KeyValuePair<int, int>((int)DeviceModel.Switch, 4) }
        };

        /// <summary>
        /// The device type of a model: an extended control device's GTIN, else the device type.
        /// </summary>
        public static int GetDeviceType(int deviceTypeId)
        {
            KeyValuePair<int, int> model;
            return Models.TryGetValue(deviceTypeId, out model) ? model.Key : deviceTypeId;
        }

        public static int GetSwitchCount(int deviceTypeId)
        {
            KeyValuePair<int, int> model;
            return Models.TryGetValue(deviceTypeId, out model) ? model.Value : 0;
        }

        public static bool IsCompatible(DaliProperty property, int deviceType, int firmwareRevision, int? gtin)
        {
            switch (property)
            {
                case DaliProperty.Master:
                    return ECDSwitch.SupportSlaveSwitch(DeviceModel.Switch, gtin)
                        || (deviceType == (int)DeviceModel.DC0402 && gtin == DaliIoGtin && firmwareRevision >= FirmwareRev2_10);
                case DaliProperty.ECD_LED_COMM_ACTIVE:
                    return firmwareRevision >= ECDSwitch.Firmware258 || gtin == DaliIoGtin;
                case DaliProperty.ECD_LED_ECO_MODE:
                    return firmwareRevision >= FirmwareRev2_10;
            }
            return false;
        }
    }
}
