// Stand-in for the maker's application library (Lorsalix.App): the device operations the address
// sorting uses, done through the device manager of the project that is handed in.
namespace Lorsalix.App.DALI.Logic
{
    /// <summary>
    /// The devices of the line a manager works on: a DALI command to one short address or, with
    /// address 255, to all of them; and the swap of two devices' short addresses.
    /// </summary>
    public interface IDeviceManager
    {
        void SendCommand(byte address, byte command);

        bool SwapAddress(byte addressA, byte addressB);
    }

    /// <summary>
    /// An IDeviceManager over another, which adds the hush of the line: in hush every device is
    /// off, so that the one a sort lights up is the only one seen.
    /// </summary>
    public class DeviceManager : IDeviceManager
    {
        public const byte Broadcast = 255;
        public const byte CommandOff = 0;
        public const byte CommandRecallMax = 5;

        private readonly IDeviceManager _Devices;

        public DeviceManager(IDeviceManager devices)
        {
            _Devices = devices;
        }

        public void SendCommand(byte address, byte command)
        {
            _Devices.SendCommand(address, command);
        }

        public bool SwapAddress(byte addressA, byte addressB)
        {
            return _Devices.SwapAddress(addressA, addressB);
        }

        public void Hush()
        {
            _Devices.SendCommand(Broadcast, CommandOff);
        }

        /// <summary>
        /// Ends the hush: every device of the line back on at its maximum.
        /// </summary>
        public void DisableHush()
        {
            _Devices.SendCommand(Broadcast, CommandRecallMax);
        }
    }
}
