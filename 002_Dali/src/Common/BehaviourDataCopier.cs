/*
 * Copies the child objects of switch and sensor profiles from a source profile into an existing
 * destination profile by overriding the base copier's child-copy methods.
 */
using System;
using System.Linq;
using AutoMapper;
using Dali.Data;

namespace Dali.Common
{
    public class BehaviourDataCopier : DataCopier
    {
		protected override void CopySwitchProfileChildren(ECDSwitchProfile src, ECDSwitchProfile dest)
		{
			// Actions are paired by index, so dest.Actions needs at least as many entries as
			// src.Actions.
			for (int c = 0; c < src.Actions.Count(); c++)
			{
				Map(src.Actions[c], dest.Actions[c]);
			}
			dest.UpdateActionOptions(false);
		}

		protected override void CopySensorProfileChildren(ECDSensorProfile src, ECDSensorProfile dest)
		{
			// Each child is copied only when both profiles have it; otherwise the destination's
			// child stays as it was.
			if(src.SwitchProfile != null && dest.SwitchProfile != null)
				Map(src.SwitchProfile, dest.SwitchProfile);
			if(src.PESettings != null && dest.PESettings != null)
				Map(src.PESettings, dest.PESettings);
		}
    }
}
