/*
 * Backs a confirmation dialog in which found controllers are matched against stored ones by id and
 * the user ticks which pairs to accept. Assigning OfflineControllers rebuilds
 * OfflineControllerSelections, with one OfflineControllerSelection per controller that
 * ControllerInfo.FindById resolves, each starting unticked. ShowDialog opens the view owned by the
 * main view of ViewModelFactory.DefaultFactory, and CancelCommand hides it.
 * GetConfirmedControllers afterwards returns the ticked pairs. OfflineControllerSelection carries
 * the found controller, its stored counterpart and the tick state, and each of these raises change
 * notifications.
 */
using System.ComponentModel.Composition;
using System.Collections.Generic;
using System.Linq;
using System.Waf.Applications;
using System.Windows.Input;
using DaliBuilding.Applications.Views;

using Dali.Data;
using Lorsalix.App.Common;

namespace DaliBuilding.Applications.ViewModels
{
    [Export]
    public class DiscoverySyncViewModel : ViewModel<IDiscoverySyncView>
    {
        [ImportingConstructor]
        public DiscoverySyncViewModel(IDiscoverySyncView view) : base(view)
        {
            // Default heading shown by the view; callers may replace it through Title.
            _Title = "Please confirm your OFFLINE plan";
            WireCommands();
        }

        private ICommand _ConfirmCommand;
        private ICommand _CancelCommand;

        private string _Title;
        /// <summary>
        /// Source list of the controllers found during discovery; its setter drives
        /// GenerateSelectionList.
        /// </summary>
        private IList<ControllerInfo> _OfflineControllers;
        private IList<OfflineControllerSelection> _OfflineControllerSelections;

        public ICommand ConfirmCommand
        {
            get
            {
                return _ConfirmCommand;
            }
            set
            {
                if (_ConfirmCommand != value)
                {
                    _ConfirmCommand = value;
                    RaisePropertyChanged(() => ConfirmCommand);
                }
            }
        }

        public ICommand CancelCommand
        {
            get
            {
                return _CancelCommand;
            }
            set
            {
                if (_CancelCommand != value)
                {
                    _CancelCommand = value;
                    RaisePropertyChanged(() => CancelCommand);
                }
            }
        }

        public string Title
        {
            get
            {
                return _Title;
            }
            set
            {
                if (_Title != value)
                {
                    _Title = value;
                    RaisePropertyChanged(() => Title);
                }
            }
        }

        public IList<ControllerInfo> OfflineControllers
        {
            get
            {
                return _OfflineControllers;
            }
            set
            {
                // The comparison is by reference, so reassigning the same list instance, or
                // editing it in place, does not rebuild the selections; a new list must be
                // assigned.
                if (_OfflineControllers != value)
                {
                    _OfflineControllers = value;
                    RaisePropertyChanged(() => OfflineControllers);
                    // Runs after the OfflineControllers notification, so listeners see the new
                    // source list before the rebuilt selections arrive.
                    GenerateSelectionList();
                }
            }
        }

        public IList<OfflineControllerSelection> OfflineControllerSelections
        {
            get
            {
                return _OfflineControllerSelections;
            }
            set
            {
                if (_OfflineControllerSelections != value)
                {
                    _OfflineControllerSelections = value;
                    RaisePropertyChanged(() => OfflineControllerSelections);
                }
            }
        }

        #region Block of Command wiring functions

        protected void WireCommands()
        {
            _CancelCommand = new DelegateCommand(() => Hide());
        }

        #endregion

        /// <summary>
        /// Pairs each found controller of OfflineControllers with the stored (planned) controller
        /// that ControllerInfo.FindById resolves by its ControllerId. Entries that do not resolve
        /// are left out of the list. A null source list leaves the previous selections untouched.
        /// </summary>
        private void GenerateSelectionList()
        {
            if (_OfflineControllers != null)
            {
                IList<OfflineControllerSelection> selectionList = new List<OfflineControllerSelection>();

                foreach (var found in _OfflineControllers)
                {
                    // Each found controller's ControllerId is looked up among the stored
                    // controllers; for example, three found controllers with two known ids yield
                    // two selections.
                    ControllerInfo planned = ControllerInfo.FindById(found.ControllerId);

                    if (planned != null)
                    {
                        selectionList.Add(new OfflineControllerSelection() 
                            { ActualController = found, OfflineController = planned }); 
                    }
                }

                // Assigned through the property so the view receives a change notification for the
                // new list. Earlier tick states are discarded, because every pair is a new object
                // with IsSelected false.
                OfflineControllerSelections = selectionList;
            }
        }

        #region Show/Hide functions

        public void ShowDialog()
        {
            // The owner comes from the shared factory, whereas DiscoveryRangeSelectViewModel takes
            // it from the caller.
            object owner = ViewModelFactory.DefaultFactory.MainView;
            ViewCore.ShowDialog(owner);
        }

        public void Hide()
        {
            ViewCore.Hide();
        }

        #endregion

        /// <summary>
        /// Returns a fresh list of the pairs whose IsSelected is true, so two of three ticked gives
        /// two entries. It returns null when no selections have been generated and an empty list
        /// when none is ticked.
        /// </summary>
        public IList<OfflineControllerSelection> GetConfirmedControllers()
        {
            if (OfflineControllerSelections != null)
            {
                IList<OfflineControllerSelection> confimedList = 
                    OfflineControllerSelections.Where(selection => selection.IsSelected).ToList();

                return confimedList;
            }

            return null;
        }
    }

    /// <summary>
    /// One row of the confirmation list: OfflineController is the stored record, ActualController
    /// is the one found, and IsSelected is the user's choice.
    /// </summary>
    public class OfflineControllerSelection : BasePropertyAwareObject
    {
        private ControllerInfo _OfflineController;
        private ControllerInfo _ActualController;
        private bool _IsSelected;

        public ControllerInfo OfflineController
        {
            get
            {
                return _OfflineController;
            }
            set
            {
                if (_OfflineController != value)
                {
                    _OfflineController = value;
                    SendPropertyChanged(() => OfflineController);
                }
            }
        }
        public ControllerInfo ActualController
        {
            get
            {
                return _ActualController;
            }
            set
            {
                if (_ActualController != value)
                {
                    _ActualController = value;
                    SendPropertyChanged(() => ActualController);
                }
            }
        }
        public bool IsSelected
        {
            get
            {
                return _IsSelected;
            }
            set
            {
                // Notifies only on an actual change, so setting the same tick state again raises
                // nothing.
                if (_IsSelected != value)
                {
                    _IsSelected = value;
                    SendPropertyChanged(() => IsSelected);
                }
            }
        }
    }
}
