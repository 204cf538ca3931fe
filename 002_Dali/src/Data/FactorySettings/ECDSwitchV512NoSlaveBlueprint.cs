/*
 * Uses the same device type 181 and revision 512 as the two-switch blueprint, but under a
 * different gtin. CreateNew produces a Point with a single switch.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using Lorsalix.App.Common;
using Lorsalix.App.Data.FactorySettings;

namespace Dali.Data.FactorySettings
{
    public class ECDSwitchV512NoSlaveBlueprint : BaseSwitchBlueprint
    {
        public override string DeviceType => Convert.ToString(181);

        public override int gtin => 46204004;

        public string FirmwareNo => "2.0";
        public override int BlueprintVersion => 512;

        public override bool IsCompatible(string firmwareNo)
        {
            // An unparseable firmware string fails here, and any parsed value of 512 or more
            // passes.
            return FormatHelper.TryParseFirmwareNo(firmwareNo, out int parsed) && parsed >= 512;
        }

        public override IFactorySettingsItem CreateNew()
        {
            // SwitchCount is 1, which matches the single entry placed in Switches below.
            Point ecdP = new Point
            {
                DeviceType = 181,
                Enabled = true,
                IsExtended = true,
                FirmwareRevision = 512,
                SwitchCount = 1,
                gtin = gtin

            };
            // No SlaveType is set on this switch, so it keeps whatever value
            // CreateDefaultECDSwitch gives it.
            ECDSwitch switch1 = CreateDefaultECDSwitch();

            ecdP.Switches = new List<ECDSwitch>()
            {
                switch1
            };

            return ecdP;
        }
    }
}
