/*
 * Edits one holiday's start date and settings, saves it, and can copy it to other controllers.
 * Setting HolidayModel splits the stored start date into day, month and year fields, which the
 * view binds to the three option lists. Update joins those fields back through PrimeStartDate and
 * saves the holiday. It then copies the holiday to each target controller other than its own, and
 * finally either stores a schedule naming several controllers or primes a single connected
 * controller. Save runs Update and then Hide on a background task and reports any failure, while
 * Hide asks before discarding unsaved edits. Subscribers are told of newly added holidays and of
 * copies created under the same id.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using System.Waf.Applications;
using System.Windows.Input;
using System.Threading.Tasks;

using Lorsalix.App.Common;
using Dali.Common;
using Dali.Data;
using DaliBuilding.Applications.Common;
using DaliBuilding.Applications.Views;

#region DEFINITIONS

/// <summary>
/// Signature of NewHolidayAdded; Update raises it with the saved holiday when that holiday was not
/// in the database before the save.
/// </summary>
public delegate void NewHolidayAddedHandler(Holiday newHoliday);
/// <summary>
/// Signature of HolidayIdUpdated; Update passes the source holiday's id together with the copy it
/// created on another controller.
/// </summary>
public delegate void HolidayIdUpdatedHandler(int previousHolidayId, Holiday holiday);

#endregion DEFINITIONS

namespace DaliBuilding.Applications.ViewModels
{
    [Export]
    public class HolidaySettingsViewModel : CommsActivatableViewModel<IHolidaySettingsView>
    {
        #region DEFINITIONS

        public event NewHolidayAddedHandler NewHolidayAdded;
        /// <summary>
        /// Raised only when CopyOnlyToSimilarHoliday is false, once for each target controller that
        /// received a newly created copy.
        /// </summary>
        public event HolidayIdUpdatedHandler HolidayIdUpdated;
	
        #endregion DEFINITIONS


        #region FIELDS

        /// <summary>
        /// Fetched from the factory once, in the constructor; Update uses its tree view to rename
        /// items when descriptions change.
        /// </summary>
        protected MainViewModel _MainVM;

        private DataModel<Holiday> _HolidayModel;
        /// <summary>
        /// When true, copies go only to target controllers that already hold a holiday with the
        /// same id. When false, a new holiday with that id is created on each target.
        /// </summary>
        private bool _CopyOnlyToSimilarHoliday;

        /// <summary>
        /// Date parts edited separately in the view. ExtractStartDate fills them from the model,
        /// and only PrimeStartDate, run at the start of Update, writes them back.
        /// </summary>
        private int _StartDateDay;
        private int _StartDateMonth;
        private int _StartDateYear;

        private ICommand _SaveCommand;
        private ICommand _UpdateCommand;
        private ICommand _CancelCommand;

        #endregion FIELDS


        #region CTOR

        /// <summary>
        /// The class constructor.
        /// </summary>
        /// <param name="view">The view instance.</param>
        [ImportingConstructor]
        public HolidaySettingsViewModel(IHolidaySettingsView view)
            : base(view)
        {
            // VM for the Main Window
            _MainVM = ViewModelFactory.DefaultFactory.Get<MainViewModel>();
        }
	
        #endregion CTOR


        #region ICommsActivatableViewModel Implementation

        /// <summary>
        /// Gets the help context id.
        /// </summary>
        public override int HelpContextId { get { return 20558; } }

        #endregion ICommsActivatableViewModel Implementation


        #region PROPERTIES

        public ICommand SaveCommand
        {
            get { return _SaveCommand; }
            set
            {
                if (_SaveCommand != value)
                {
                    _SaveCommand = value;
                    RaisePropertyChanged(() => SaveCommand);
                }
            }
        }

        public ICommand UpdateCommand
        {
            get { return _UpdateCommand; }
            set
            {
                if (_UpdateCommand != value)
                {
                    _UpdateCommand = value;
                    RaisePropertyChanged(() => UpdateCommand);
                }
            }
        }

        public ICommand CancelCommand
        {
            get { return _CancelCommand; }
            set
            {
                if (_CancelCommand != value)
                {
                    _CancelCommand = value;
                    RaisePropertyChanged(() => CancelCommand);
                }
            }
        }

        public DataModel<Holiday> HolidayModel
        {
            get { return _HolidayModel; }
            set
            {
                if (_HolidayModel != value)
                {
                    _HolidayModel = value;
                    RaisePropertyChanged(() => HolidayModel);

                    // With a model, the view id and title come from it; for example,
                    // IdentificationId 3 and description "Xmas" give the title "3: Xmas".
                    if (_HolidayModel != null)
                    {
                        ViewId = _HolidayModel.Data.IdentificationId;
                        ViewTitle = string.Format("{0}: {1}", _HolidayModel.Data.IdentificationId, _HolidayModel.Data.Description);
                    }
                    // Runs even when the new model is null, but ExtractStartDate then does
                    // nothing, so the date fields keep the previous holiday's values.
                    ExtractStartDate();
                }
            }
        }

        public bool CopyOnlyToSimilarHoliday
        {
            get { return _CopyOnlyToSimilarHoliday; }
            set
            {
                if (_CopyOnlyToSimilarHoliday != value)
                {
                    _CopyOnlyToSimilarHoliday = value;
                    RaisePropertyChanged(() => CopyOnlyToSimilarHoliday);
                }
            }
        }

        public int StartDateDay
        {
            get { return _StartDateDay; }
            set
            {
                if (_StartDateDay != value)
                {
                    _StartDateDay = value;
                    RaisePropertyChanged(() => StartDateDay);
                }
            }
        }

        public int StartDateMonth
        {
            get { return _StartDateMonth; }
            set
            {
                if (_StartDateMonth != value)
                {
                    _StartDateMonth = value;
                    RaisePropertyChanged(() => StartDateMonth);
                }
            }
        }

        public int StartDateYear
        {
            get { return _StartDateYear; }
            set
            {
                if (_StartDateYear != value)
                {
                    _StartDateYear = value;
                    RaisePropertyChanged(() => StartDateYear);
                }
            }
        }

        /// <summary>
        /// Rebuilt on every read and always offers days 1 to 31 whatever the month. A pair such as
        /// day 31 with April is therefore only rejected later, when PrimeStartDate builds the
        /// DateTime.
        /// </summary>
        public IList<KeyValuePair<string, int>> DayOptions
        {
            get {
                IList<KeyValuePair<string, int>> list = new List<KeyValuePair<string,int>>();

                for (int day = 1; day <= 31; day++)
                    list.Add(new KeyValuePair<string, int>(day.ToString(), day));

                return list;
            }
        }

        public IList<KeyValuePair<string, int>> MonthOptions
        {
            get
            {
                return new List<KeyValuePair<string, int>>()
                {
                    new KeyValuePair<string, int>("January", 1),
                    new KeyValuePair<string, int>("February", 2),
                    new KeyValuePair<string, int>("March", 3),
                    new KeyValuePair<string, int>("April", 4),
                    new KeyValuePair<string, int>("May", 5),
                    new KeyValuePair<string, int>("June", 6),
                    new KeyValuePair<string, int>("July", 7),
                    new KeyValuePair<string, int>("August", 8),
                    new KeyValuePair<string, int>("September", 9),
                    new KeyValuePair<string, int>("October", 10),
                    new KeyValuePair<string, int>("November", 11),
                    new KeyValuePair<string, int>("December", 12)
                };
            }
        }

        /// <summary>
        /// The first entry labels 2000 as "Any Year", matching the 1/1/2000 default in
        /// ExtractStartDate. The loop adds 2001 through 2030, giving 31 entries, and the list is
        /// rebuilt on every read.
        /// </summary>
        public IList<KeyValuePair<string, int>> YearOptions
        {
            get
            {
                IList<KeyValuePair<string, int>> list = new List<KeyValuePair<string, int>>();

                list.Add(new KeyValuePair<string, int>("Any Year", 2000));

                for (int year = 2001; year < 2031; year++)
                    list.Add(new KeyValuePair<string, int>(year.ToString(), year));

                return list;
            }
        }
	

        #endregion PROPERTIES


        #region METHODS

        /// <summary>
        /// Save and Update differ. Save runs on a background task and hides the view afterwards,
        /// while Update runs on the calling thread and leaves the view open. Cancel only hides,
        /// which may prompt before discarding edits.
        /// </summary>
        protected override void WireCommands()
        {
            SaveCommand = new DelegateCommand(() => Save());
            UpdateCommand = new DelegateCommand(() => Update());
            CancelCommand = new DelegateCommand(() => Hide());
        }

        /// <summary>
        /// Method called to save the holiday model data;
        /// </summary>
        public void Save()
        {
            // Any exception from Update or Hide, such as an invalid date from PrimeStartDate,
            // lands in the catch below. The catch shows an error, marks progress as failed and
            // logs it, and the view stays open because Hide is not reached.
            Task.Factory.StartNew(() =>
            {
                try
                {
                    Update();
                    Hide();
                }
                catch (Exception ex)
                {
                    string infoMessage = string.Format("Failed to update Holiday '{0}'.", _HolidayModel.Data.Code);
                    MessageServiceHelper.DefaultService.ShowError(infoMessage);
                    CurrentProgressStatus.Complete(infoMessage, ActionStatus.Failure);
                    DaliLogger.Error(infoMessage, ex);
                }
            });
        }

        /// <summary>
        /// Method called to update the holiday model data;
        /// </summary>
        public void Update()
        {
            // Runs first so that the holiday data saved below carries the date chosen in the three
            // fields.
            PrimeStartDate();

            // Even an unchanged holiday is saved and copied when more than one target controller
            // is counted.
            bool hasChanges = (HolidayModel != null && HolidayModel.IsDirty) || _TargetControllerCount > 1;
            int updatedCount = 0;

            if (hasChanges)
            {
                int holidayId;
                // A holiday without an Id is skipped entirely: nothing is saved, copied or sent,
                // and no progress message is shown.
                bool isSaveSuccess = _HolidayModel.Data.Id != null;

                if (isSaveSuccess)
                {
                    CurrentProgressStatus.StartProgressingAuto("Updating Database..");

                    bool syncActionOccurred = false;
                    // This flag and the description comparison below are read before Save, so they
                    // describe the holiday as it was before saving.
                    bool isNewHoliday = !HolidayModel.Data.IsInDatabase;
                    bool isDescriptionChanged = HolidayModel.Data.Description != HolidayModel.CachedData.Description;

                    // SAVE the current holiday data to the database
                    _HolidayModel.Save();

                    // The tree item is renamed only when the description differs from the cached
                    // one.
                    if (isDescriptionChanged)
                        _MainVM.TreeView.UpdateItemName(_HolidayModel.Data);

                    // CREATE COPIES of target controller settings
                    if (_TargetControllers != null)
                    {
                        // Each target other than the holiday's own controller gets a copy under
                        // the same id. updatedCount counts only these copies, never the source
                        // holiday itself.
                        foreach (ControllerInfo targetController in _TargetControllers)
                        {
                            if (targetController.ControllerId != _HolidayModel.Data.ControllerId) // ignore current controller
                            {
                                holidayId = (int) _HolidayModel.Data.Id;

                                // Find the target Holiday to copy our settings to
                                Holiday destHoliday = CopyOnlyToSimilarHoliday ?
                                    Holiday.FindById(targetController.ControllerId, holidayId)
                                    : Holiday.CreateNew(targetController.SiteId, targetController.ControllerId, holidayId);
                                // A null destination, which the check below allows for, skips that
                                // target without counting it.
                                bool isDestDescriptionChanged = destHoliday != null && _HolidayModel.Data.Description != destHoliday.Description;

                                if (destHoliday != null)
                                {
                                    updatedCount++;
                                    DataCopierService.DefaultService.Copy(_HolidayModel.Data, destHoliday);
                                    // The source data is copied onto the destination, which is
                                    // then saved on its own, separately from the source.
                                    destHoliday.Save();

                                    // A newly created copy is announced through HolidayIdUpdated.
                                    // An existing one is only renamed in the tree when the source
                                    // or destination description differs.
                                    if (CopyOnlyToSimilarHoliday == false)
                                        OnHolidayIdUpdated(holidayId, destHoliday);
                                    else if (isDescriptionChanged == true || isDestDescriptionChanged == true)
                                        _MainVM.TreeView.UpdateItemName(destHoliday);
                                }
                            }
                        }
                    }

                    // SET THE DALI SCHEDULE
                    if (_TargetControllers != null && AuthoriseLicense(false))
                    {
                        // With several targets, the holiday goes into a schedule row naming all of
                        // them. With exactly one target and a live connection, it is sent straight
                        // to that controller instead. An empty target list passes neither inner
                        // test, so nothing is sent.
                        if (_TargetControllers.Count > 1)
                        {
                            // check if SchList is populated
                            string scheduleControllerList = BuildingHelper.FormatControllerList(_TargetControllers, true);
                            // The schedule is saved only when the formatted controller list isn't
                            // empty.
                            if (!string.IsNullOrEmpty(scheduleControllerList))
                            {
                                // set DALI schedule
                                Schedule newSchedule = new Schedule();

                                newSchedule.SchName = _HolidayModel.Data.Code;
                                newSchedule.SchDescription = string.Empty;
                                newSchedule.SchList = scheduleControllerList;
                                newSchedule.TriggerTime = DateTime.Now;
                                newSchedule.StartDate = DateTime.Now;
                                newSchedule.SchType = 2;
                                // The schedule reuses the holiday's id, code and description;
                                // SchType and the zeroed fields are written as fixed values.
                                newSchedule.Id = (int)_HolidayModel.Data.Id;
                                newSchedule.Code = _HolidayModel.Data.Code;
                                newSchedule.Description = _HolidayModel.Data.Description;
                                newSchedule.Enabled = true;
                                newSchedule.Duration = (int) _HolidayModel.Data.Duration; // queries data from Holiday table!!
                                newSchedule.Frequency = (byte) 0;
                                newSchedule.Mask = (int) 0;
                                newSchedule.Style = 0;
                                newSchedule.StartTime = 0;
                                newSchedule.EndTime = 0;
                                newSchedule.Interval = 0;

                                newSchedule.Save();
                            }
                        }
                        else if (IsConnectedToController())
                        {
                            // Prime Hol to Controller
                            CurrentProgressStatus.Status = "Syncing to Controller..";

                            if (_TargetControllers.Count == 1)
                            {
                                ControllerInfo controllerInfo = _TargetControllers[0];
                                // The id is narrowed to a byte here. In the default unchecked
                                // context, an id above 255 keeps only its low 8 bits; for example,
                                // 300 becomes 44.
                                byte holidayIdToController = (byte)_HolidayModel.Data.Id;
                                Dali.LineControllerPrime.DCBMPrime commsInstance = DaliCommServiceHelper.DefaultService.Gateway;

                                commsInstance.DCBN_PrimeHoliday(controllerInfo, holidayIdToController);

                                // Only this path makes the final message say "synced" rather than
                                // "updated".
                                syncActionOccurred = true;
                            }
                        }
                    }

                    // notify user
                    if (updatedCount > 1)
                    {
                        // Shown when more than one copy was made. For example, targets A, B and C
                        // with the holiday on A give two copies, and this message reports
                        // _TargetControllerCount (3), not updatedCount.
                        string updatedMessage = string.Format("Holiday '{0}' successfully updated to {1} controller(s).", HolidayModel.Data.Code, _TargetControllerCount);
                        CurrentProgressStatus.Complete(updatedMessage, ActionStatus.Success);
                    }
                    else
                    {
                        // With zero or one copy, the message names the source controller and code,
                        // e.g. "Holiday 'CTRL:4/H1' successfully synced." after a prime.
                        string updatedMessage = string.Format("Holiday 'CTRL:{0}/{1}' successfully {2}.", HolidayModel.Data.ControllerId, HolidayModel.Data.Code, syncActionOccurred ? "synced" : "updated");
                        CurrentProgressStatus.Complete(updatedMessage, ActionStatus.Success);
                    }

                    // Give notice to other ViewModels
                    if(isNewHoliday == true)
                        OnNewHolidayAdded(HolidayModel.Data);
                }
            }
        }

        /// <summary>
        /// Method called when the user cancels the editing of a model view. When a model has changed (IsDirty),
        /// the user is asked if he wants to discard the changes.
        /// </summary>
        /// <returns>Returns true when the editing could be canceled; otherwise, false.</returns>
        protected bool TryCancel()
        {
            // Returns true without asking when there's no model or nothing is dirty. A "yes"
            // answer reverts the edits through CancelEdit before returning true, and a "no" answer
            // keeps them and returns false.
            bool HaveUserResponse = true;

            if (HolidayModel != null && HolidayModel.IsDirty)
            {
                // The user changed the model, ask if he really wants to discard all changes.
                HaveUserResponse = MessageServiceHelper.DefaultService.ShowYesNoQuestion(ViewCore, "Data is modified. Discard all changes?");
                if (!HaveUserResponse)
                    return false;

                HolidayModel.CancelEdit();
            }
            return true;
        }

        /// <summary>
        /// Method called to hide the current view
        /// </summary>
        public void Hide()
        {
            // The view is left only if TryCancel allows it. If no previous view can be activated,
            // the main tree selection moves up one level instead.
            if (TryCancel())
                if (!ActivatePrevious(false))
                {
                    MainViewModel mainViewModel = ViewModelFactory.DefaultFactory.MainViewModelInstance;
                    if (mainViewModel != null)
                        mainViewModel.TreeView.SelectUpOneLevel();
                }
        }

        protected void ExtractStartDate()
        {
            if (HolidayModel != null)
            {
                if (HolidayModel.Data.StartDate != null)
                {
                    DateTime loadedStartDate = (DateTime)HolidayModel.Data.StartDate;

                    StartDateDay = loadedStartDate.Day;
                    StartDateMonth = loadedStartDate.Month;
                    StartDateYear = loadedStartDate.Year;
                }
                else
                {
                    // A null stored date maps to 1 January of 2000, which the year list shows as
                    // "Any Year".
                    StartDateDay = 1;
                    StartDateMonth = 1;
                    StartDateYear = 2000;
                }
            }
        }

        protected void PrimeStartDate()
        {
            if (HolidayModel != null)
            {
                // new DateTime throws ArgumentOutOfRangeException for a day the month lacks, e.g.
                // day 31 with month 4. This stops Update before anything is saved.
                DateTime setDate = new DateTime(StartDateYear, StartDateMonth, StartDateDay);

                // Writes only when there's no stored date or it differs. The comparison uses
                // fractional days, so a stored 10 March 2005 14:00 against a chosen 10/3/2005
                // differs by about 0.58 days and is replaced with midnight.
                if (HolidayModel.Data.StartDate == null || setDate.Subtract((DateTime)HolidayModel.Data.StartDate).TotalDays != 0)
                    HolidayModel.Data.StartDate = setDate;
            }
        }

        protected void OnNewHolidayAdded(Holiday newHoliday)
        {
            // Raised only if there are subscribers. When reached through Save, handlers run inside
            // that background task.
            if (NewHolidayAdded != null)
                NewHolidayAdded(newHoliday);
        }

        protected void OnHolidayIdUpdated(int previousHolidayId, Holiday holiday)
        {
            // Same pattern as OnNewHolidayAdded: handlers receive the source holiday's id and the
            // freshly created copy.
            if (HolidayIdUpdated != null)
                HolidayIdUpdated(previousHolidayId, holiday);
        }

        #endregion METHODS
    }
}
