/*
 * Holds the factory defaults for a device of type 182 at firmware revision 514. IsCompatible
 * accepts any firmware string that FormatHelper parses to 514 or more. CreateNew returns a Point
 * holding one sensor and no switches. CreateDefaultECDSensor builds that sensor from the bottom
 * up: it makes four identical profiles, gives each profile four targets, and attaches the profiles
 * to the sensor before DecodeProfiles runs. Every call builds new objects and lists, so a caller
 * can change the result without altering later defaults.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using Lorsalix.App.Common;
using Lorsalix.App.Data.FactorySettings;

namespace Dali.Data.FactorySettings
{
    public class ECDSensorPIRV514Blueprint : IFactorySettingsBlueprint
    {
        public string DeviceType => Convert.ToString(182);

        public int gtin => 46204020;


        public string FirmwareNo => "2.002";
        public int BlueprintVersion => 514;

        public bool IsCompatible(string firmwareNo)
        {
            // A firmware string that fails to parse is rejected outright. Any parsed value of 514
            // or above is accepted, so later firmware also gets these defaults.
            return FormatHelper.TryParseFirmwareNo(firmwareNo, out int parsed) && parsed >= 514;
        }

        public IFactorySettingsItem CreateNew()
        {
            // SwitchCount is 0 because this device carries a sensor rather than switches.
            // DeviceType and FirmwareRevision repeat, as integers, the values that the properties
            // above report.
            Point ecdP = new Point
            {
                DeviceType = 182,
                Enabled = true,
                IsExtended = true,
                FirmwareRevision = 514,
                SwitchCount = 0,
                gtin = gtin

            };

            ECDSensor sensor = CreateDefaultECDSensor();

            ecdP.Sensors = new List<ECDSensor>
            {
                sensor
            };

            return ecdP;
        }

        

        private ECDSensor CreateDefaultECDSensor()
        {
            ECDSensor sensor = new ECDSensor
            {
                MotionOn = 0xFF,
                TriggeredByOthers = 0xFF,
                LastOn = 0xFF,
                LuxFollowing = 15,
                TwilightEnabled = 0x00,
                Ping = 0xFF,
                PermissionMode = 1,
                FirmwareRevision = 514

            };

            IList<ECDSensorProfile> sensorProfiles = new List<ECDSensorProfile>();

            // All four profiles get the same settings. Each profile gets its own new target list,
            // so no list instance is shared between profiles.
            for (int i = 0; i < 4; i++)
            {
                var sensorProfile = new ECDSensorProfile
                {
                    PowerOnMode = 0x1,
                    IdleOffTime = 30,
                    OffMode = 18,
                    OnMode = 1,
                    OnLevel = 0xFE,
                    Mode = 0x02,
                    ListenOnMode = 5,
                    ListenOffMode = 3,
                    PIRSensitivity = 2,
                    TargetLuxHighBytes = 1000,
                    TargetLuxLowBytes = 0,
                    WarnMode = 0xFF
                };

                // Of the four target slots, the first is marked IGNORED and the other three are
                // marked ACTION_TARGET.
                var targets = new List<ECDSensorTarget>
                {
                    new ECDSensorTarget
                    {
                        TargetType = (byte)Targets.IGNORED
                    },
                    new ECDSensorTarget
                    {
                        TargetType = (byte)Targets.ACTION_TARGET
                    },
                    new ECDSensorTarget
                    {
                        TargetType = (byte)Targets.ACTION_TARGET
                    },
                    new ECDSensorTarget
                    {
                        TargetType = (byte)Targets.ACTION_TARGET
                    }
                };
                // The targets are attached through UpdateChildren with null as the first argument,
                // the same way the profiles are attached to the sensor below.
                sensorProfile.UpdateChildren(null, targets);

                sensorProfiles.Add(sensorProfile);
            }


            sensor.UpdateChildren(null, sensorProfiles);
            // DecodeProfiles runs only after UpdateChildren has attached all four profiles, so it
            // works on the complete set.
            sensor.DecodeProfiles();

            return sensor;
        }
    }
}
