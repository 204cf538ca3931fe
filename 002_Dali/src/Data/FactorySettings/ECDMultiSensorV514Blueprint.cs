/*
 * Describes a device of type 183 whose new item holds one ECDSensor and, in its switch list, that
 * sensor's switch. The switch is borrowed from an ECDSwitchV512Blueprint instance: its CreateNew
 * result is cast to Point and its first switch is taken. The sensor is built with four profiles,
 * and UpdateChildren attaches the switch and profiles before DecodeProfiles runs.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Lorsalix.App.Common;
using Lorsalix.App.Data.FactorySettings;

namespace Dali.Data.FactorySettings {
  public class ECDMultiSensorV514Blueprint : IFactorySettingsBlueprint {
    private readonly ECDSwitchV512Blueprint _SwitchV512Blueprint;

    public ECDMultiSensorV514Blueprint() {
      _SwitchV512Blueprint = new ECDSwitchV512Blueprint();
    }

    public string DeviceType {
      get { return Convert.ToString(183); }
    }

    public int gtin {
      get { return 46204006; }
    }

    public string FirmwareNo {
      get { return "2.002"; }
    }

    public int BlueprintVersion {
      // (2 << 8) + 2 is 514. It is the new item's FirmwareRevision and the lowest version
      // IsCompatible accepts, so a parsed value of 512 is rejected.
      get { return (2 << 8) + 2; }
    }

    public bool IsCompatible(string firmwareNo) {
      int firmwareNoValue;
      return (FormatHelper.TryParseFirmwareNo(firmwareNo, out firmwareNoValue)
        && firmwareNoValue >= this.BlueprintVersion);
    }

    public IFactorySettingsItem CreateNew() {
      var ret = new Point {
        DeviceType = 183,
        Enabled = true,
        IsExtended = true,
        FirmwareRevision = BlueprintVersion,
        SwitchCount = 0,
        gtin = this.gtin
      };

      var slaveSensors = CreateDefaultECDSensor();
      ret.Sensors = new List<ECDSensor> { slaveSensors };

      // Switches holds the sensor's Switch as its single entry, while SwitchCount stays 0.
      ret.Switches = new List<ECDSwitch> { slaveSensors.Switch };

      return ret;
    }

    private ECDSensor CreateDefaultECDSensor() {
      var s = new ECDSensor {
        MotionOn = 255,              
        TriggeredByOthers = 255,        
        LastOn = 255,
        PEOffOnScene = 255,
        LuxFollowing = 15,
        TwilightEnabled = 0,
        Ping = 1,                   
        PermissionMode = 1,
        PowerOnMode = 0,
        FirmwareRevision = (2 << 8) + 2
      };

      var SlaveProfiles = new List<ECDSensorProfile>();
      for (int i = 0; i < 4; i++) {
        var prof = new ECDSensorProfile {
          OverrideTime = 0,
          PowerOnMode = 1,
          IdleOffTime = 30,
          OffMode = 18,
          OnMode = 1,
          OnLevel = 254,
          Mode = 2,
          ListenOnMode = 5,
          ListenOffMode = 3,
          PIRSensitivity = 5,
          TargetLuxHighBytes = 1000,
          TargetLuxLowBytes = 0,
          WarnMode = 255
        };

        // Only the first profile (i == 0) gets a PE block; the other three receive null.
        var pe = i > 0 ? null : new ECDSensorProfilePE {
          ActionTime = 30,
          PEStep = 4,
          Tolerance = 1,
          RatioTarget1 = 0,
          RatioTarget2 = 0,
          RatioTarget3 = 0,
          RatioTarget4 = 0,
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

      // A null from CreateDefaultECDSwitch is passed straight into UpdateChildren.
      var sw = CreateDefaultECDSwitch();
      s.UpdateChildren(sw, SlaveProfiles);
      s.DecodeProfiles();
      return s;
    }

    /// <summary>
    /// Returns null when the blueprint field is null, when its result is not a Point, or when that
    /// Point has no switches. Otherwise it returns the first switch with SlaveType set to 0, and
    /// the other switches are dropped.
    /// </summary>
    private ECDSwitch CreateDefaultECDSwitch() {
      if (_SwitchV512Blueprint != null) {
        var ret = _SwitchV512Blueprint.CreateNew() as Point;

        if ((ret != null) && (ret.Switches.Any())) {
          var s = ret.Switches.First();
          s.SlaveType = 0;
          return s;
        }
      }
      return null;
    }
  }
}
