/*
 * Keeps a schedule plan and a flag saying whether the action is scheduled, both exposed to the
 * view with change notifications. Reset either builds a fresh plan from a name or adopts an
 * existing one, and in both cases it sets the plan before the flag.
 */
using System;
using System.ComponentModel.Composition;
using System.Linq.Expressions;
using System.Waf.Applications;
using System.Waf.Foundation;
using DaliBuilding.Applications.Common;
using DaliBuilding.Applications.Views;

using Dali.Common;

namespace DaliBuilding.Applications.ViewModels
{
    /// <summary>
    /// NonShared gives each MEF import its own instance, so separate views do not share plan state.
    /// </summary>
    [Export]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public class ScheduledActionViewModel : ViewModel<IScheduledActionView>
    {
        #region Fields

        /// <summary>
        /// Writing these protected fields directly skips PropertyChanged.
        /// </summary>
        protected bool _IsScheduled;
        protected  ISchedulePlan  _SchedulePlan;

        #endregion

        #region Constructors

        [ImportingConstructor]
        public ScheduledActionViewModel(IScheduledActionView view)
            : base(view)
        {
        }

        #endregion

        #region Public Properties

        public bool IsScheduled
        {
            get { return _IsScheduled; }
            set
            {
                if (_IsScheduled != value)
                {
                    _IsScheduled = value;
                    RaisePropertyChanged(() => IsScheduled);
                }
            }
        }

        public ISchedulePlan SchedulePlan
        {
            get { return _SchedulePlan; }
            set
            {
                if (_SchedulePlan != value)
                {
                    _SchedulePlan = value;
                    RaisePropertyChanged(() => SchedulePlan);
                }
            }
        }

        #endregion

        public void Reset(string name, bool scheduled = false)
        {
            // The new plan gets the given name, an empty description and a trigger time of the
            // current local time.
            SchedulePlan = new Dali.Data.Schedule()
            {
                SchName = name,
                Description = String.Empty,
                TriggerTime = DateTime.Now
            };
            IsScheduled = scheduled;
        }

        public void Reset(ISchedulePlan newPlan)
        {
            SchedulePlan = newPlan;
            // Adopting a given plan always marks it scheduled; a null plan is stored as is,
            // without a check.
            IsScheduled = true;
        }
    }
}
