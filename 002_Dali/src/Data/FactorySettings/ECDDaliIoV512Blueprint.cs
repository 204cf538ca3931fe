/*
 * Describes a device of type 181 with four switches. CreateNew builds a Point whose four ECDSwitch
 * entries come from the base default, each with SlaveType 255 and every profile's
 * SequenceTriggerId set to 3.
 */
using System;
using System.Collections.Generic;

using Lorsalix.App.Common;
using Lorsalix.App.Data.FactorySettings;

namespace Dali.Data.FactorySettings {
  public class ECDDaliIoV512Blueprint : BaseSwitchBlueprint {
    public override int BlueprintVersion {
      // 2 << 8 is 512. It is stamped as the firmware revision on new items and is the lowest
      // version IsCompatible accepts.
      get { return 2 << 8; }
    }

    public override int gtin {
      get { return 46204008; }
    }

    public override IFactorySettingsItem CreateNew() {
      var ret = new Point {
        DeviceType = 181,
        SwitchCount    = 4,
        Enabled = true,
        IsExtended = true,
        FirmwareRevision = this.BlueprintVersion,
        gtin = this.gtin
      };

      var slaveSwitches = new List<ECDSwitch>();
      for (int i = 0; i < 4; i++) {
        var switchSettings = CreateDefaultECDSwitch();
        switchSettings.SlaveType = 255;
        foreach (var sw in switchSettings.Profiles) {
          sw.SequenceTriggerId = 3;
        };
        slaveSwitches.Add(switchSettings);
      }
      ret.Switches = slaveSwitches;

      return ret;
    }

    public override string DeviceType
    {
        get { return Convert.ToString(181); }
    }

    /// <summary>
    /// Returns false when the string does not parse.
    /// </summary>
    public override bool IsCompatible(string firmwareNo) {
      int firmwareNoValue;
      return (FormatHelper.TryParseFirmwareNo(firmwareNo, out firmwareNoValue)
        && firmwareNoValue >= this.BlueprintVersion);
    }
  }
}
