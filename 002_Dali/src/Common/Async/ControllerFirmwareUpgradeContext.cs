/*
 * Pairs a controller upgrade with a function that takes it and returns an upgrade status.
 */
using System;

namespace Dali.Common.Async
{
    public class ControllerFirmwareUpgradeContext
    {
        public Func<ControllerUpgrade, Lorsalix.App.Common.UpgradeStatus> Delegate { get; set; }
        public ControllerUpgrade ControllerToUpgrade { get; set; }
    }
}
