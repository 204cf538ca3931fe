/*
 * Runs an address sort from a dialog. Sort hooks the sort manager's completion event and starts
 * the manager. The manager then calls ShowTarget for each address to hand out, and the user's
 * Highlight and Assign commands pass the chosen device back to it. SortTestResult holds the state
 * the view binds to: the line, the target address, the status text and the final outcome.
 * SortManager must be set before Sort is called, or Sort returns without starting anything. Assign
 * is enabled only while a device is lit and the manager reports that it is sorting.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using System.Waf.Applications;
using System.Windows.Input;
using Lorsalix.App.Common;
using Lorsalix.App.DALI.Logic;
using Lorsalix.App.IO.Common;
using Lorsalix.App.UI.WPF.Helper;
using Dali.Common;
using DaliBuilding.Applications.Views;

namespace DaliBuilding.Applications.ViewModels
{
    /// <summary>
    /// The dial of the address sort: shows the address to give next and the devices left; the
    /// user lights a device (Highlight) and gives it the address (Assign). The sort manager drives
    /// it through IDaliDeviceSortDial.
    /// </summary>
    [Export]
    public class SortDeviceAddressDialViewModel : ViewModel<ISortDeviceAddressDialView>, IDaliDeviceSortDial
    {
        #region FIELDS
        /// <summary>
        /// Replaced through SortManager. Every method here checks it for null except Assign, which
        /// relies on CanAssign having checked it.
        /// </summary>
        private DaliDeviceSortManager _SortManager;
        /// <summary>
        /// Created once in the constructor and then changed in place by Sort, ShowTarget and the
        /// completion handler, so bindings to its properties see each step.
        /// </summary>
        private SortTestResult _CurrentTestResult;
        /// <summary>
        /// Replaced with a fresh copy each time ShowTarget is called.
        /// </summary>
        private IList<IDALIDevice> _UnsortedDevices;
        private IDALIDevice _SelectedDevice;

        private ICommand _HighlightCommand;
        private ICommand _AssignCommand;
        #endregion

        #region CONSTRUCTOR
        [ImportingConstructor]
        public SortDeviceAddressDialViewModel(ISortDeviceAddressDialView view)
            : base(view)
        {
            _CurrentTestResult = new SortTestResult();
            _UnsortedDevices = new List<IDALIDevice>();
            // The command parameter is cast to a device. Anything else becomes null, which
            // Highlight ignores.
            _HighlightCommand = new DelegateCommand(device => Highlight(device as IDALIDevice));
            // Assign's enabled state is re-queried by the SelectedDevice setter and by the
            // completion handler.
            _AssignCommand = new DelegateCommand(Assign, CanAssign);
        }
        #endregion

        #region PROPERTY
        /// <summary>
        /// Set by the prompt before each sort.
        /// </summary>
        public DaliDeviceSortManager SortManager
        {
            get { return _SortManager; }
            set
            {
                if (_SortManager != value)
                {
                    _SortManager = value;
                    RaisePropertyChanged(() => SortManager);
                }
            }
        }

        /// <summary>
        /// The state of the sort: the address and line worked on, and its outcome.
        /// </summary>
        public SortTestResult CurrentTestResult
        {
            get { return _CurrentTestResult; }
            set
            {
                if (_CurrentTestResult != value)
                {
                    _CurrentTestResult = value;
                    RaisePropertyChanged(() => CurrentTestResult);
                }
            }
        }

        public IList<IDALIDevice> UnsortedDevices
        {
            get { return _UnsortedDevices; }
            protected set
            {
                _UnsortedDevices = value;
                RaisePropertyChanged(() => UnsortedDevices);
            }
        }

        /// <summary>
        /// The device lit last, the one Assign gives the address to.
        /// </summary>
        public IDALIDevice SelectedDevice
        {
            get { return _SelectedDevice; }
            set
            {
                if (_SelectedDevice != value)
                {
                    _SelectedDevice = value;
                    RaisePropertyChanged(() => SelectedDevice);
                    // Assign depends on the selection, so the button must re-query it whenever the
                    // selection changes.
                    CommandHelper.RaiseCanExecuteChanged(_AssignCommand);
                }
            }
        }

        public ICommand HighlightCommand
        {
            get { return _HighlightCommand; }
        }

        public ICommand AssignCommand
        {
            get { return _AssignCommand; }
        }
        #endregion

        #region PUBLIC METHOD
        /// <summary>
        /// Starts the sort of the devices of the line from the start address on the current sort
        /// manager.
        /// </summary>
        public void Sort(IList<IDALIDevice> unsortedDevices, DaliLine line, byte startAddress)
        {
            if (_SortManager == null)
            {
                return;
            }

            // Clears any device lit in an earlier sort, so Assign stays off until the user lights
            // one in this sort.
            SelectedDevice = null;
            _CurrentTestResult.TargetLine = line;
            // Puts the result into a running state before the manager starts, so the completion
            // handler has a progress to close.
            _CurrentTestResult.StartProgressingAuto("Sorting..");
            // Subscribed before StartSort, so a completion raised from inside StartSort is not
            // missed.
            _SortManager.OnDeviceSortCompleted += SortManager_OnDeviceSortCompleted;
            _SortManager.StartSort(unsortedDevices, startAddress);
        }

        public void CancelSort()
        {
            if (_SortManager != null)
            {
                // Does nothing when no manager has been set.
                _SortManager.StopSort();
            }
        }

        /// <summary>
        /// Called by the sort manager for each address to give.
        /// </summary>
        public void ShowTarget(byte targetAddress, IList<IDALIDevice> unsortedDevices)
        {
            // Each new address starts with no device chosen, so Assign stays off until a device is
            // lit for it.
            SelectedDevice = null;
            _CurrentTestResult.TargetAddress = targetAddress;
            _CurrentTestResult.Status = string.Format("Light the device to give address {0}.", targetAddress);
            // ToList makes a new list, so the view does not share the manager's list. The setter
            // raises the change on every call, even if the contents are equal.
            UnsortedDevices = unsortedDevices.ToList();
        }
        #endregion

        #region PRIVATE METHOD
        private void Highlight(IDALIDevice device)
        {
            // Lighting a device only counts while a sort is running. Otherwise the current
            // selection is left unchanged.
            if (device != null && _SortManager != null && _SortManager.IsSorting)
            {
                _SortManager.Highlight(device);
                SelectedDevice = device;
            }
        }

        private void Assign()
        {
            try
            {
                // Success is not reported here. Only a throw from the manager is handled in this
                // method.
                _SortManager.Assign(_SelectedDevice);
            }
            catch (Exception ex)
            {
                DaliLogger.Error("Error on Assign()", ex);
                // The failure message carries the target address. For example, address 5 gives
                // "Failed to give address 5.".
                _CurrentTestResult.Complete(string.Format("Failed to give address {0}.", _CurrentTestResult.TargetAddress), ActionStatus.Failed);
            }
        }

        private bool CanAssign()
        {
            return _SelectedDevice != null && _SortManager != null && _SortManager.IsSorting;
        }

        private void SortManager_OnDeviceSortCompleted(bool success, string message)
        {
            // The manager's message becomes the final status; true maps to Successful and false to
            // Failed.
            _CurrentTestResult.Complete(message, success ? ActionStatus.Successful : ActionStatus.Failed);
            // Assign depends on IsSorting, so it is re-queried once the manager reports that the
            // sort has ended.
            CommandHelper.RaiseCanExecuteChanged(_AssignCommand);
        }
        #endregion
    }

    /// <summary>
    /// The progress of an address sort with the address and line it works on.
    /// </summary>
    public class SortTestResult : ProgressStatus
    {
        private byte _TargetAddress;
        private DaliLine _TargetLine;

        /// <summary>
        /// The address to give next, set by ShowTarget. A change is raised only when the value
        /// differs.
        /// </summary>
        public byte TargetAddress
        {
            get { return _TargetAddress; }
            set
            {
                if (_TargetAddress != value)
                {
                    _TargetAddress = value;
                    SendPropertyChanged(() => TargetAddress);
                }
            }
        }

        /// <summary>
        /// The line being sorted, set by Sort before the manager starts.
        /// </summary>
        public DaliLine TargetLine
        {
            get { return _TargetLine; }
            set
            {
                if (_TargetLine != value)
                {
                    _TargetLine = value;
                    SendPropertyChanged(() => TargetLine);
                }
            }
        }
    }
}
