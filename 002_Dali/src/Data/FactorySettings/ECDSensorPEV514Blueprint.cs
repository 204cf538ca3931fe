/*
 * Describes a device of type 0xFD (253) whose new item holds a single ECDSensor and no switches.
 * The sensor gets four profiles, and only the first has a PE block. It is assembled with a null
 * switch before DecodeProfiles runs. Version and compatibility use (2 << 8) + 2, which is 514.
 */
using System;
using System.Collections.Generic;

using Lorsalix.App.Common;
using Lorsalix.App.Data.FactorySettings;

namespace Dali.Data.FactorySettings {
  public class ECDSensorPEV514Blueprint : IFactorySettingsBlueprint {
    public string DeviceType {
      get { return Convert.ToString(0xFD); }
    }

    public int gtin {
      get { return 46204021; }
    }

    public string FirmwareNo {
      get { return "2.002"; }
    }

    public int BlueprintVersion {
      get { return (2 << 8) + 2; }
    }

    public bool IsCompatible(string firmwareNo) {
      int firmwareNoValue;
      return (FormatHelper.TryParseFirmwareNo(firmwareNo, out firmwareNoValue) && 
        firmwareNoValue >= this.BlueprintVersion);
    }

    /// <summary>
    /// No Switches list is assigned here, and SwitchCount is 0.
    /// </summary>
    public IFactorySettingsItem CreateNew() {
      var ret = new Point {
        DeviceType = 253,
        Enabled = true,
        IsExtended = true,
        FirmwareRevision = BlueprintVersion,
        SwitchCount = 0,
        gtin = this.gtin
      };

      var slaveSensors = CreateDefaultECDSensor();
      ret.Sensors = new List<ECDSensor> { slaveSensors };

      return ret;
    }

    private ECDSensor CreateDefaultECDSensor() {
      var s = new ECDSensor {
        MotionOn = 255,              
        TriggeredByOthers = 255,        
        LastOn = 255,
        LuxFollowing = 15,
        TwilightEnabled = 0,
        Ping = 1,                   
        PermissionMode = 255,
        PowerOnMode = 1,
        FirmwareRevision = (2 << 8) + 2
      };

      var SlaveProfiles = new List<ECDSensorProfile>();
      for (int i = 0; i < 4; i++) {
        // Profiles set only Mode and the two target lux fields; every other field keeps the value
        // ECDSensorProfile gives it.
        var prof = new ECDSensorProfile {
          Mode = 2,
          TargetLuxHighBytes = 1000,
          TargetLuxLowBytes  = 0
        };

        // Only profile 0 has a PE block, and only three of its fields are set.
        var pe = i > 0 ? null : new ECDSensorProfilePE {
          PEStep = 4,
          Tolerance = 1,
          ActionTime = 30
        };

        var targets = new List<ECDSensorTarget> {
          new ECDSensorTarget{ TargetType = 0 },
          new ECDSensorTarget{ TargetType = 3 },
          new ECDSensorTarget{ TargetType = 3 },
          new ECDSensorTarget{ TargetType = 3 },
        };
        prof.UpdateChildren(pe, targets);
        SlaveProfiles.Add(prof);
      }

      // null is passed for the switch, so the sensor carries none.
      s.UpdateChildren(null, SlaveProfiles);
      s.DecodeProfiles();
      return s;
    }
  }
}
