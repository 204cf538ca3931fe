using System;
using System.Linq;
using System.Windows.Input;

using Lorsalix.App.Common;

using Dali.Common;
using Dali.Data;

namespace Dali.Logic
{
    /// <summary>
    /// Reads and writes the settings of the switches of an extended control device, kept in its
    /// memory banks (ECDSettingsMemory), through the comms given to StartUpdateSource. The settings
    /// of loaded profiles travel packed in them (EncodeProfiles, DecodeProfiles).
    /// </summary>
    public class ECDSwitchManager : BaseCommsManager, IProgressTrackable
    {
        internal static readonly ECDSettingsMemory<ECDSwitch> Memory = new ECDSettingsMemory<ECDSwitch>()
            .Add(4, s => s.SensorTargetRatios, (s, v) => s.SensorTargetRatios = v)
            .Add(4, s => s.SensorComfortTargets, (s, v) => s.SensorComfortTargets = v)
            .Add(4, s => s.OverrideSequence, (s, v) => s.OverrideSequence = v)
            .Add(4, s => s.SequenceTrigger, (s, v) => s.SequenceTrigger = v)
            .Add(4, s => s.EnableOnAndUp, (s, v) => s.EnableOnAndUp = v)
            .Add(4, s => s.EnhancedToggleReset, (s, v) => s.EnhancedToggleReset = v)
            .Add(2, s => s.SensorMode, (s, v) => s.SensorMode = (short)v)
            .Add(2, s => s.SlaveType, (s, v) => s.SlaveType = (short)v)
            .Add(2, s => s.LEDColor, (s, v) => s.LEDColor = (short)v)
            .Add(2, s => s.PowerOnMode, (s, v) => s.PowerOnMode = (short)v);

        #region feature - IProgressTrackable
        IProgressStatus _CurrentProgressStatus;
        public IProgressStatus CurrentProgressStatus
        {
            get
            {
                if (_CurrentProgressStatus == null)
                    _CurrentProgressStatus = new ProgressStatus();

                return _CurrentProgressStatus;
            }
            set
            {
                _CurrentProgressStatus = value;
            }
        }

        public ICommand StopTaskCommand { get { return null; } }
        #endregion

        /// <summary>
        /// Reads every switch of the device into device.Switches; false when the device does not
        /// answer.
        /// </summary>
        public bool Read(Point device)
        {
            if (device == null) throw new ArgumentNullException("device");

            IsBusy = true;
            try
            {
                QueryHelper.UpdateLine(device.LineType);
                QueryHelper.EnsureConnectivity();
                for (int i = 0; i < device.Switches.Count; i++)
                {
                    CurrentProgressStatus.Update(string.Format("Reading switch {0}..", i + 1), 100 * i / device.Switches.Count);
                    byte[] bytes = CommsInterface.ReadMemory((byte)device.Address, (byte)(ECDSettingsMemory<ECDSwitch>.FirstSwitchBank + i), 0, Memory.Length);
                    if (bytes == null)
                    {
                        DaliLogger.Warn(string.Format("Switch {0} of '{1}' did not answer.", i + 1, device.Code));
                        return false;
                    }
                    Memory.Decode(bytes, device.Switches[i]);
                    device.Switches[i].DecodeProfiles();
                }
                return true;
            }
            finally
            {
                IsBusy = false;
            }
        }

        /// <summary>
        /// Writes the switches that differ from the original device's (all of them when original is
        /// null). Offline devices are skipped and count as success.
        /// </summary>
        public bool Write(Point device, Point original)
        {
            if (device == null) throw new ArgumentNullException("device");
            if (device.IsOffline) return true;

            IsBusy = true;
            try
            {
                QueryHelper.UpdateLine(device.LineType);
                QueryHelper.EnsureConnectivity();
                for (int i = 0; i < device.Switches.Count; i++)
                {
                    device.Switches[i].EncodeProfiles();
                    byte[] bytes = Memory.Encode(device.Switches[i]);
                    if (original != null && i < original.Switches.Count && bytes.SequenceEqual(Memory.Encode(original.Switches[i])))
                        continue;

                    CurrentProgressStatus.Update(string.Format("Writing switch {0}..", i + 1), 100 * i / device.Switches.Count);
                    if (!CommsInterface.WriteMemory((byte)device.Address, (byte)(ECDSettingsMemory<ECDSwitch>.FirstSwitchBank + i), 0, bytes))
                    {
                        DaliLogger.Warn(string.Format("Failed to write switch {0} of '{1}'.", i + 1, device.Code));
                        return false;
                    }
                }
                return true;
            }
            finally
            {
                IsBusy = false;
            }
        }
    }
}
