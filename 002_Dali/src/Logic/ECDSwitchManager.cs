using System.Windows.Input;

using Lorsalix.App.Common;

using Dali.Common;
using Dali.Data;

namespace Dali.Logic
{
    /// <summary>
    /// Reads and writes the settings of the switches of an extended control device, kept in its
    /// memory banks (ECDSettingsMemory), through the comms given to StartUpdateSource. The settings
    /// of loaded profiles travel packed in them (EncodeProfiles, DecodeProfiles), each profile's
    /// function type, LED brightness and sequence override time after them.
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
            .Add(2, s => s.PowerOnMode, (s, v) => s.PowerOnMode = (short)v)
            .Add(ECDSwitch.PROFILE_COUNT, 4, (s, i) => s.Profiles[i].FunctionType, (s, i, v) => s.Profiles[i].FunctionType = v)
            .Add(ECDSwitch.PROFILE_COUNT, 4, (s, i) => s.Profiles[i].LEDBrightness, (s, i, v) => s.Profiles[i].LEDBrightness = v)
            .Add(ECDSwitch.PROFILE_COUNT, 4, (s, i) => s.Profiles[i].SequenceOverrideTime, (s, i, v) => s.Profiles[i].SequenceOverrideTime = v);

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
            return ReadSettings(device, device == null ? null : device.Switches, Memory, ECDSettingsMemory<ECDSwitch>.FirstSwitchBank, "switch",
                                CurrentProgressStatus, item => item.DecodeProfiles());
        }

        /// <summary>
        /// Writes the switches that differ from the original device's (all of them when original is
        /// null). Offline devices are skipped and count as success.
        /// </summary>
        public bool Write(Point device, Point original)
        {
            return WriteSettings(device, device == null ? null : device.Switches, original == null ? null : original.Switches, Memory,
                                 ECDSettingsMemory<ECDSwitch>.FirstSwitchBank, "switch", CurrentProgressStatus, item => item.EncodeProfiles());
        }
    }
}
