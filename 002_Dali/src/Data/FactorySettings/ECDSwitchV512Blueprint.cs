/*
 * Holds the factory defaults for a two-switch device of type 181 at firmware revision 512, built
 * on BaseSwitchBlueprint's CreateDefaultECDSwitch. IsCompatible accepts any firmware string that
 * parses to 512 or higher. CreateNew returns a Point whose first switch is the master and whose
 * second switch is ignored.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using Lorsalix.App.Common;
using Lorsalix.App.Data.FactorySettings;

namespace Dali.Data.FactorySettings
{
    public class ECDSwitchV512Blueprint : BaseSwitchBlueprint
    {
        public override string DeviceType => Convert.ToString(181);

        public override int gtin => 46204022;


        public string FirmwareNo => "2.0";
        public override int BlueprintVersion => 512;

        public override bool IsCompatible(string firmwareNo)
        {
            // A firmware string that cannot be parsed is never compatible.
            return FormatHelper.TryParseFirmwareNo(firmwareNo, out int parsed) && parsed >= 512;
        }

        public override IFactorySettingsItem CreateNew()
        {
            Point ecdP = new Point
            {
                DeviceType = 181,
                Enabled = true,
                IsExtended = true,
                FirmwareRevision = 512,
                SwitchCount = 2,
                gtin = gtin

            };
            // Both switches start from the same base defaults. Only SlaveType differs between
            // them, which matches SwitchCount 2 above.
            ECDSwitch switch1 = CreateDefaultECDSwitch();
            switch1.SlaveType = 255; //MASTER
            ECDSwitch switch2 = CreateDefaultECDSwitch();
            switch2.SlaveType = 0; //IGNORED

            ecdP.Switches = new List<ECDSwitch>()
            {
                switch1, switch2
            };

            return ecdP;
        }
    }
}
