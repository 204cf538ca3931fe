/*
 * Delegates, enums and interfaces shared by view models: event signatures for added or renumbered
 * timers, holidays, sequences, commands and controllers, plus the activation contract that
 * ViewModelFactory wires up. ICommsActivatableViewModel combines communication status with
 * activation.
 */
using System.Windows.Input;
using System.Waf.Applications;
using Lorsalix.App.Common;
using Dali.Common;
using Dali.Data;


namespace DaliBuilding.Applications.ViewModels
{
    #region Delegates

    public delegate void ViewModelActivatedHandler();
    public delegate void ViewModelDeactivatedHandler();

    public delegate void NewGroupTimerActionAddedHandler(GroupTimer newGroupTimer);
    /// <summary>
    /// The IdUpdated handlers pass the previous id together with the object whose id changed.
    /// </summary>
    public delegate void TimerIdUpdatedHandler(int previousTimerId, Timer timer);
    public delegate void NewTimerAddedHandler(Timer newTimer);
    public delegate void NewHolidayAddedHandler(Holiday newHoliday);
    public delegate void HolidayIdUpdatedHandler(int previousHolidayId, Holiday holiday);
    public delegate void NewSequenceAddedHandler(Sequence newSequence);
    public delegate void SequenceIdUpdatedHandler(int previousSequenceId, Sequence sequence);

    public delegate void NewCommandAddedHandler(ActionList newCommand);

    public delegate void ControllerFilterUpdatedHandler();

    public delegate void DatabaseImportFinishedHandler();

    public delegate void NewControllerAddedHandler(ControllerInfo controller);
    public delegate void AllControllerRemovedHandler();
    /// <summary>
    /// Passes both the original and the updated ControllerInfo, so a handler can compare them.
    /// </summary>
    public delegate void ControllerInfoUpdatedHandler(ControllerInfo originalController, ControllerInfo controller);
    public delegate void ControllerRemovedHandler(ControllerInfo controller);

    public delegate void CommunicationRetrievedHandler(CommunicationStatusInfo newCommunicationStatus);

    public delegate void ControllerMarkedOnline(ControllerInfo controller);

    #endregion


    #region Enums

    public enum GroupSettingsMode
    {
        General,
        Schedule,
        Input,
        Output,
        Device,
        NetworkVariable
    }
    /// <summary>
    /// Selects how a device address change is applied: move the device, replace it, or swap only
    /// the address.
    /// </summary>
    public enum ChangeDeviceAddressMode
    {
        MoveDevice,
        ReplaceDevice,
        SwapAddressOnly
    }

    #endregion


    #region Interfaces

    public interface IHelpContextSensitiveViewModel
    {
        // used for .chm file help pages navigation
        int HelpContextId { get; }
    }

    /// <summary>
    /// SelectedController and CurrentCommunicationStatus are read-only here. A new status arrives
    /// through the CommunicationRetrieved event.
    /// </summary>
    public interface ICommunicativeViewModel
    {
        event CommunicationRetrievedHandler CommunicationRetrieved;

        ControllerInfo SelectedController { get; }
        CommunicationStatusInfo CurrentCommunicationStatus { get; }

        bool IsConnectedToController();
    }

    /// <summary>
    /// Adds a refresh command to the communication contract and inherits every activation member of
    /// IActivatableViewModel.
    /// </summary>
    public interface ICommsActivatableViewModel : ICommunicativeViewModel, IActivatableViewModel
    {
        ICommand RefreshCommunicationStatusCommand { get; }
    }

    /// <summary>
    /// An interface for tacking viewModels activation/deactivation
    /// </summary>
    public interface IActivatableViewModel : IProgressTrackable
    {
        // Activation WorkFlow method
        ViewModel PreviousViewModel { get; set; }

        /// <summary>
        /// One Activate overload names the next view model and whether to track changes.
        /// PreDeactivate returns a bool, unlike the other hooks.
        /// </summary>
        void Activate();
        void Activate(ViewModel nextViewModel, bool trackChanges);

        void PreActivate();
        void PostActivate();

        bool PreDeactivate();
        void Deactivate();

        /// <summary>
        /// ViewModelFactory.Create assigns both commands on every IActivatableViewModel it
        /// resolves, using the commands given to the factory.
        /// </summary>
        ICommand ActivateViewCommand { get; set; }
        ICommand DeactivateViewCommand { get; set; }

        string ViewId { get; }
        bool IsInTreeView { get; }
    }

    /// <summary>
    /// Dialog contract for a sync error list: it is shown with an owner and closed with Hide.
    /// </summary>
    public interface ISyncErrorListView : IView
    {
        void ShowDialog(object owner);
        void Hide();
    }

    #endregion
}
