namespace Dali.Common.Template
{
    /// <summary>
    /// A device template file. Every template is written under the same root element, so a file
    /// read as another template gives that template with its device left null (but for the switch
    /// of a DeviceTemplate, which an EcdSwitchTemplate reads as its Device).
    /// </summary>
    public interface IDeviceTemplate
    {
    }
}
