/*
 * Lists stored schedules for a screen and filters them by a chosen view option. PreActivate fills
 * the option list once and selects upcoming schedules. The SelectedViewOption setter then calls
 * RefreshScheduleList, which queries Schedule according to the option and reports progress through
 * CurrentProgressStatus, and the refresh command runs the same method. A failure is logged, shown
 * to the user and marked as failed in the progress status; it is not rethrown.
 */
using System.ComponentModel.Composition;
using System.Collections.Generic;
using System.Waf.Applications;
using System.Windows.Input;
using System;
using Lorsalix.App.Common;
using Lorsalix.App.Common.Loggers;
using Dali.Data;
using DaliBuilding.Applications.Common;
using DaliBuilding.Applications.Views;


namespace DaliBuilding.Applications.ViewModels
{
    /// <summary>
    /// The Export attribute makes the class resolvable through MEF, which is how
    /// ViewModelFactory.Create obtains it.
    /// </summary>
    [Export]
    public class ScheduleManagerViewModel : CommsActivatableViewModel<IScheduleManagerView>
    {
        #region Variables

        private ICommand _RefreshScheduleListCommand;

        // Screen variables
        private Schedule _SelectedSchedule;
        /// <summary>
        /// Each refresh assigns the query result through the Schedules property, which raises a
        /// change only when the list reference differs.
        /// </summary>
        private IList<Schedule> _Schedules;

        private ScheduleViewOptionSelection _SelectedViewOption;
        /// <summary>
        /// Pairs display text with the option it selects. The list is built in PreActivate.
        /// </summary>
        private IList<KeyValuePair<string, ScheduleViewOptionSelection>> _ViewOptions;

        #endregion


        #region Constructor

        /// <summary>
        /// MEF calls this constructor and supplies the IScheduleManagerView export.
        /// </summary>
        [ImportingConstructor]
        public ScheduleManagerViewModel(IScheduleManagerView view) : base(view)
        { }

        #endregion

        #region Enums

        public enum ScheduleViewOptionSelection
        {
            DisplayAll,
            DisplayFailed,
            DisplayFutureSchedule,
            DisplayThisWeekSchedule,
            DisplayThisMonthSchedule,
            DisplayNextWeekSchedule,
            DisplayNextMonthSchedule
        }

        #endregion

        #region Properties

        public override int HelpContextId
        { get { return 20471; } }

        public ICommand RefreshScheduleListCommand
        {
            get { return _RefreshScheduleListCommand; }
            set
            {
                if (_RefreshScheduleListCommand != value)
                {
                    _RefreshScheduleListCommand = value;
                    RaisePropertyChanged(() => RefreshScheduleListCommand);
                }
            }
        }

        public Schedule SelectedSchedule
        {
            get { return _SelectedSchedule; }
            set
            {
                if (_SelectedSchedule != value)
                {
                    _SelectedSchedule = value;
                    RaisePropertyChanged(() => SelectedSchedule);
                }
            }
        }
        public IList<Schedule> Schedules
        {
            get { return _Schedules; }
            set
            {
                if (_Schedules != value)
                {
                    _Schedules = value;
                    RaisePropertyChanged(() => Schedules);
                }
            }
        }

        public ScheduleViewOptionSelection SelectedViewOption
        {
            get { return _SelectedViewOption; }
            set
            {
                if (_SelectedViewOption != value)
                {
                    _SelectedViewOption = value;
                    RaisePropertyChanged(() => SelectedViewOption);

                    // Changing the option reloads the list at once. Assigning the same value again
                    // does nothing, because of the equality check above.
                    RefreshScheduleList();
                }
            }
        }
        public IList<KeyValuePair<string, ScheduleViewOptionSelection>> ViewOptions
        {
            get { return _ViewOptions; }
            set
            {
                if (_ViewOptions != value)
                {
                    _ViewOptions = value;
                    RaisePropertyChanged(() => ViewOptions);
                }
            }
        }

        #endregion


        #region Public/Protected Methods

        public override void PreActivate()
        {
            // The null check builds the options only on the first activation, so a later
            // activation keeps the option the user chose.
            if (_ViewOptions == null)
            {
                ViewOptions = new List<KeyValuePair<string, ScheduleViewOptionSelection>>()
                {
                    new KeyValuePair<string, ScheduleViewOptionSelection>("All", ScheduleViewOptionSelection.DisplayAll),
                    new KeyValuePair<string, ScheduleViewOptionSelection>("Upcoming Schedules", ScheduleViewOptionSelection.DisplayFutureSchedule),
                    new KeyValuePair<string, ScheduleViewOptionSelection>("Failed Schedules", ScheduleViewOptionSelection.DisplayFailed),
                };

                // ViewOptions must be assigned first, because this setter calls
                // RefreshScheduleList, which returns early while ViewOptions is null. The field
                // starts at DisplayAll (0), so moving to DisplayFutureSchedule passes the equality
                // check and loads upcoming schedules on the first activation.
                SelectedViewOption = ScheduleViewOptionSelection.DisplayFutureSchedule;
            }

            base.PreActivate();
        }

        protected override void WireCommands()
        {
            // Assigns the field directly, so no property change is raised. The command has no
            // CanExecute, so it stays enabled.
            _RefreshScheduleListCommand = new DelegateCommand(RefreshScheduleList);
        }

        public void RefreshScheduleList()
        {
            // Before the first PreActivate there are no options, so nothing is loaded.
            if (ViewOptions == null)
            {
                return;
            }

            // Opens the progress entry that one of the two Complete calls below closes.
            CurrentProgressStatus.StartProgressingAuto("Refreshing schedule list..");

            try
            {
                switch (SelectedViewOption)
                {
                    case ScheduleViewOptionSelection.DisplayAll:
                        Schedules = Schedule.FindAll();
                        break;
                    case ScheduleViewOptionSelection.DisplayFailed:
                        Schedules = Schedule.FindFailedSchedules();
                        break;
                    case ScheduleViewOptionSelection.DisplayFutureSchedule:
                        Schedules = Schedule.FindFutureSchedules();
                        break;
                    case ScheduleViewOptionSelection.DisplayThisWeekSchedule:
                        break;
                    case ScheduleViewOptionSelection.DisplayThisMonthSchedule:
                        break;
                    case ScheduleViewOptionSelection.DisplayNextWeekSchedule:
                        break;
                    case ScheduleViewOptionSelection.DisplayNextMonthSchedule:
                        break;
                }

                CurrentProgressStatus.Complete("Schedule list successfully refreshed.", ActionStatus.Successful);
            }
            catch (Exception ex)
            {
                // Full exception detail goes only to the log, and the user sees a fixed message.
                // Nothing is rethrown, so the setter or command that started the refresh still
                // completes normally.
                AppLoggerService.DefaultService.Error("Failed to refresh schedule list.", ex);
                CurrentProgressStatus.Complete("Failed to refresh schedule list.", ActionStatus.Failed);

                MessageServiceHelper.DefaultService.ShowError("Failed to refresh schedule list.");
            }
        }

        #endregion
    }
}
