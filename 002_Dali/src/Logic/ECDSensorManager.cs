using System.Windows.Input;

using Lorsalix.App.Common;

using Dali.Common;
using Dali.Data;
using RenleLio;

namespace Dali.Logic
{
    /// <summary>
    /// Reads from and writes to the sensors of an extended control device on one line of a
    /// controller, through the comms given to StartUpdateSource. The sensor settings are kept in
    /// the device's memory banks (ECDSettingsMemory); the settings of loaded profiles travel
    /// packed in them (EncodeProfiles, DecodeProfiles), each profile's idle off time and target
    /// lux level before the legacy mode, which stays last.
    /// </summary>
    public class ECDSensorManager : BaseCommsManager, IProgressTrackable
    {
        internal static readonly ECDSettingsMemory<ECDSensor> Memory = new ECDSettingsMemory<ECDSensor>()
            .Add(4, s => s.SensorTargetRatios, (s, v) => s.SensorTargetRatios = v)
            .Add(4, s => s.SensorComfortTargets, (s, v) => s.SensorComfortTargets = v)
            .Add(4, s => s.MotionOn, (s, v) => s.MotionOn = v)
            .Add(4, s => s.TriggeredByOthers, (s, v) => s.TriggeredByOthers = v)
            .Add(4, s => s.LastOn, (s, v) => s.LastOn = v)
            .Add(4, s => s.PEOffOnScene, (s, v) => s.PEOffOnScene = v)
            .Add(4, s => s.LuxFollowing, (s, v) => s.LuxFollowing = v)
            .Add(2, s => s.TwilightEnabled ?? -1, (s, v) => s.TwilightEnabled = v == -1 ? (short?)null : (short)v)
            .Add(2, s => s.Ping, (s, v) => s.Ping = (short)v)
            .Add(2, s => s.PermissionMode, (s, v) => s.PermissionMode = (short)v)
            .Add(2, s => s.PowerOnMode, (s, v) => s.PowerOnMode = (short)v)
            .Add(ECDSensor.PROFILE_COUNT, 4, (s, i) => s.Profiles[i].IdleOffTime, (s, i, v) => s.Profiles[i].IdleOffTime = v)
            .Add(ECDSensor.PROFILE_COUNT, 4, (s, i) => (int)s.Profiles[i].TargetLuxHighBytes, (s, i, v) => s.Profiles[i].TargetLuxHighBytes = v)
            .Add(1, s => s.IsLegacyMode ? 1 : 0, (s, v) => s.IsLegacyMode = v != 0);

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
        /// The lux level the sensor at this address measures (Comms.QueryLuxLevel); null, and a
        /// warning in the log, when it does not answer.
        /// </summary>
        public int? ReadLux(byte address)
        {
            CommsInterface.m_DaliSkt.Loop = (byte)Line;
            int? lux = CommsInterface.QueryLuxLevel(address);
            if (!lux.HasValue)
            {
                DaliLogger.Warn(string.Format("The sensor {0} on line {1} of controller {2} did not answer its lux level.",
                    address, Line, Controller.ControllerId));
            }
            return lux;
        }

        /// <summary>
        /// Reads the lux level the sensor measures into the profile, as its target lux level; the
        /// profile is left as it was when the sensor does not answer.
        /// </summary>
        public void ReadLux(byte address, ECDSensorProfile profile)
        {
            int? lux = ReadLux(address);
            if (lux.HasValue)
            {
                profile.TargetLuxHighBytes = lux.Value;
            }
        }

        /// <summary>
        /// Reads every sensor of the device into device.Sensors; false when the device does not
        /// answer.
        /// </summary>
        public bool Read(Point device)
        {
            return ReadSettings(device, device == null ? null : device.Sensors, Memory, ECDSettingsMemory<ECDSensor>.FirstSensorBank, "sensor",
                                CurrentProgressStatus, item => item.DecodeProfiles());
        }

        /// <summary>
        /// Writes the sensors that differ from the original device's (all of them when original is
        /// null). Offline devices are skipped and count as success.
        /// </summary>
        public bool Write(Point device, Point original)
        {
            return WriteSettings(device, device == null ? null : device.Sensors, original == null ? null : original.Sensors, Memory,
                                 ECDSettingsMemory<ECDSensor>.FirstSensorBank, "sensor", CurrentProgressStatus, item => item.EncodeProfiles());
        }
    }
}
