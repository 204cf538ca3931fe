// Stand-in for the maker's application library (Lorsalix.App): the address sorting of the devices
// of a DALI line. The installer walks the fittings in their physical order; for each address from
// the start, the dial picks the fitting that is lit (Highlight) and gives it that address (Assign).
using System.Collections.Generic;
using System.Linq;

using Lorsalix.App.IO.Common;

namespace Lorsalix.App.DALI.Logic
{
    public delegate void DaliDeviceAddressSwappedHandler(IDALIDevice deviceA, IDALIDevice deviceB);

    public delegate void DaliDeviceSortCompletedHandler(bool success, string message);

    /// <summary>
    /// The dial the sort is shown on: told the address to give next and the devices left.
    /// </summary>
    public interface IDaliDeviceSortDial
    {
        void ShowTarget(byte targetAddress, IList<IDALIDevice> unsortedDevices);
    }

    public class DaliDeviceSortManager
    {
        private readonly IDeviceManager _DeviceManager;
        private readonly IDaliDeviceSortDial _Dial;
        private readonly IAudioPlayer _AudioPlayer;
        private List<IDALIDevice> _Unsorted = new List<IDALIDevice>();
        private IDALIDevice _Lit;

        public event DaliDeviceAddressSwappedHandler OnDeviceAddressSwapped;

        public event DaliDeviceSortCompletedHandler OnDeviceSortCompleted;

        public DaliDeviceSortManager(IDeviceManager deviceManager, IDaliDeviceSortDial dial, IAudioPlayer audioPlayer)
        {
            _DeviceManager = deviceManager;
            _Dial = dial;
            _AudioPlayer = audioPlayer;
        }

        public byte TargetAddress { get; private set; }

        public bool IsSorting { get; private set; }

        public void StartSort(IList<IDALIDevice> devices, byte startAddress)
        {
            _Unsorted = devices.ToList();
            TargetAddress = startAddress;
            IsSorting = true;
            _Dial.ShowTarget(TargetAddress, _Unsorted);
        }

        /// <summary>
        /// Lights the device (at its maximum) and puts out the one lit before.
        /// </summary>
        public void Highlight(IDALIDevice device)
        {
            if (_Lit != null && _Lit != device)
                _DeviceManager.SendCommand((byte)_Lit.Address, DeviceManager.CommandOff);
            _DeviceManager.SendCommand((byte)device.Address, DeviceManager.CommandRecallMax);
            _Lit = device;
        }

        /// <summary>
        /// Gives the device the target address: the device holding it takes the device's old
        /// address (OnDeviceAddressSwapped, with both devices at their new addresses). Then the
        /// next address, or the end of the sort when no device is left.
        /// </summary>
        public void Assign(IDALIDevice device)
        {
            if (!IsSorting) return;

            if (device.Address != TargetAddress)
            {
                if (!_DeviceManager.SwapAddress((byte)device.Address, TargetAddress))
                {
                    Complete(false, string.Format("Failed to give address {0} to the device at {1}.", TargetAddress, device.Address));
                    return;
                }

                var other = _Unsorted.FirstOrDefault(d => d.Address == TargetAddress);
                short oldAddress = device.Address;
                device.Address = TargetAddress;
                if (other != null)
                {
                    other.Address = oldAddress;
                    if (OnDeviceAddressSwapped != null) OnDeviceAddressSwapped(device, other);
                }
            }

            _Unsorted.Remove(device);
            _AudioPlayer.Play();
            if (!_Unsorted.Any())
            {
                Complete(true, "Sorting completed.");
                return;
            }

            TargetAddress++;
            _Dial.ShowTarget(TargetAddress, _Unsorted);
        }

        public void StopSort()
        {
            if (IsSorting) Complete(false, "Sorting stopped.");
        }

        private void Complete(bool success, string message)
        {
            IsSorting = false;
            if (OnDeviceSortCompleted != null) OnDeviceSortCompleted(success, message);
        }
    }
}
