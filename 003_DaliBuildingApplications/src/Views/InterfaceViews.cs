/*
 * View contracts, each extending the framework's IView. A view model names its view by one of
 * these interfaces in its constructor, as ScheduleManagerViewModel does with IScheduleManagerView.
 * Most dialogs expose ShowDialog with an owner plus either Hide or Close. Others offer tab
 * activation or focus methods, and many declare nothing beyond IView.
 */
using System;
using System.Waf.Applications;


namespace DaliBuilding.Applications.Views
{
    /// <summary>
    /// The splash screen's ShowDialog takes no owner and returns a nullable bool as its result.
    /// </summary>
    public interface ISplashScreenView : IView
    {
        Nullable<bool> ShowDialog();
        void Close();
    }
    /// <summary>
    /// The main view is shown without an owner and is closed rather than hidden.
    /// </summary>
    public interface IMainView : IView
    {
        void Show();
        void Close();
    }

    public interface IObjectSelectorView : IView
    {
        void ShowDialog(object owner);
        void Hide();
    }
    public interface IObjectCheckSelectorView : IView
    {
        void ShowDialog(object owner);
        void Hide();
    }
    public interface IDeviceSelectionView : IView
    {
        void ShowDialog(object owner);
        void Hide();
    }
    /// <summary>
    /// Has no show or hide calls; its only member sets the default focus.
    /// </summary>
    public interface IGroupQuickSearchView : IView
    {
        void SetDefaultFocus();
    }
    public interface IGroupAvailableView : IView
    {
        void ShowDialog(object owner);
        void Hide();
    }
    public interface IDiscoveryRangeSelectView : IView
    {
        void ShowDialog(object owner);
        void Hide();
    }
    public interface IControllerSelectorView : IView
    {
        void ShowDialog(object owner);
        void Hide();
    }
    public interface IControllerSelectionView : IView
    {
        void ShowDialog(object owner);
        void Hide();
    }

    /// <summary>
    /// Closed with Close rather than Hide, like IDeviceSettingsView below.
    /// </summary>
    public interface IControllerIdSettingsView : IView
    {
        void ShowDialog(object owner);
        void Close();
    }
    /// <summary>
    /// Offers tab activation instead of dialog calls. It uses ActivateDefaultTab, while the ECD
    /// sensor, ECG and group settings views use ActivateFirstTab.
    /// </summary>
    public interface IControllerSettingsView : IView
    {
        void ActivateDefaultTab();
    }

    public interface IDeviceSettingsView : IView
    {
        void ShowDialog(object owner);
        void Close();
    }
    public interface INewDeviceListView : IView
    {
        void ShowDialog(object owner);
        void Hide();
    }
    public interface ICreateNewDeviceView : IView
    {
        void ShowDialog(object owner);
        void Hide();
    }
    public interface ISetLocationView : IView
    {
        void ShowDialog(object owner);
        void Hide();
    }
    public interface ISetDeviceView : IView
    {
        void ShowDialog(object owner);
        void Hide();
    }
    public interface INewGroupView : IView
    {
        void ShowDialog(object owner);
        void Hide();
    }
    public interface IChangeDeviceAddressView : IView
    {
        void ShowDialog(object owner);
        void Hide();
    }

    public interface IECDSwitchSettingsView : IView
    {
        void ActivateDefaultTab();
    }
    public interface IECDSensorSettingsView : IView
    {
        void ActivateFirstTab();
    }
    public interface IECGSettingsView : IView
    {
        void ActivateFirstTab();
    }
    public interface IECGExtendedQueryEditView : IView
    {
        void ShowDialog(object owner);
        void Hide();
    }

    /// <summary>
    /// Selects one of two specific tabs, PIR sensor or PE sensor.
    /// </summary>
    public interface ISensorProfileSettingsView : IView
    {
        void ActivatePIRSensorTab();
        void ActivatePESensorTab();
    }

    public interface IProfileQuickSettingsPromptView : IView
    {
        void ShowDialog(object owner);
        void Hide();
    }
    public interface IProfileSettingsView : IView
    {
        void ShowDialog(object owner);
        void Hide();
    }
    public interface IGroupSettingsView : IView
    {
        void ActivateFirstTab();
    }
    public interface IBallastEditorView : IView
    {
        void ShowDialog(object owner);
        void Hide();
    }
    /// <summary>
    /// Besides the dialog pair, it carries an Action property that a view model can set.
    /// </summary>
    public interface ISortDeviceAddressPromptView : IView
    {
        System.Action OnViewActivated { get; set; }

        void ShowDialog(object owner);
        void Hide();
    }
    public interface IDiscoverySyncView : IView
    {
        void ShowDialog(object owner);
        void Hide();
    }
    public interface ISwitchAdvancedSettingsView : IView
    {
        void ShowDialog(object owner);
        void Hide();
    }
    public interface IDeviceScanView : IView
    {
        void ShowDialog(object owner);
        void Hide();
    }
    /// <summary>
    /// Numeric prompt dialog, shown with an owner and closed with Hide.
    /// </summary>
    public interface IPromptNumericView : IView
    {
        void ShowDialog(object owner);
        void Hide();
    }
    public interface IFindDeviceStartAddressPromptView : IView
    {
        void ShowDialog(object owner);
        void Hide();
    }
    public interface ISequenceSettingsView : IView
    {
        void ActivateDefaultTab();
    }
    public interface IPointDeviceSettingsView : IView
    {
        void ShowDialog(object owner);
        void Hide();
    }
    public interface ICustomZoneInclusionView : IView
    {
        void ShowDialog(object owner);
        void Hide();
    }

    public interface IGroupCommandView : IView
    {
        void ShowDialog(object owner);
        void Hide();
    }

    public interface IFirmwareUpgradeSettingsView : IView
    {
        void ShowDialog(object owner);
        void Hide();
    }

    /// <summary>
    /// Adds FocusOnIpAddressInput to the usual dialog pair, so a caller can move focus to the IP
    /// address field.
    /// </summary>
    public interface IControllerQuickSettingsView : IView
    {
        void ShowDialog(object owner);
        void Hide();
        void FocusOnIpAddressInput();
    }
    public interface ICreateDatabaseParamView : IView
    {
        void ShowDialog(object owner);
        void Hide();
    }

    /// <summary>
    /// The database settings and initialisation views declare no members of their own.
    /// </summary>
    public interface IDatabaseSettingsView : IView
    {
    }

    public interface IDatabaseInitialisationView : IView
    {
    }

    public interface ILegacyModeConfigurationView : IView
    {
        void ShowDialog(object owner);
        void Hide();
    }

    /// <summary>
    /// ResetView is the only member, and the view has no dialog calls.
    /// </summary>
    public interface IInputSettingsView: IView
    { 
        void ResetView();
    }

    public interface IGraphicSettingsView : IView
    {
        void ShowDialog(object owner);
        void Hide();
    }

    /// <summary>
    /// Views the view models call no member of beyond IView.
    /// </summary>
    public interface IAboutView : IView
    {
    }
    public interface IArcPowerEditorView : IView
    {
    }
    public interface IBallastSceneEditorView : IView
    {
    }
    public interface IBallastSettingsEditorView : IView
    {
    }
    public interface ICommandListView : IView
    {
    }
    public interface ICommandSettingsView : IView
    {
    }
    public interface IControllerFilterView : IView
    {
    }
    public interface IControllerListView : IView
    {
    }
    public interface ICustomZoneListView : IView
    {
    }
    public interface ICustomZoneSettingsView : IView
    {
    }
    public interface IDALICommandSelectorView : IView
    {
    }
    public interface IDatabaseImportView : IView
    {
    }
    public interface IDeviceListView : IView
    {
    }
    public interface IDeviceTypeSettingsView : IView
    {
    }
    public interface IDiscoveryResultView : IView
    {
    }
    public interface IECGAdvancedControlView : IView
    {
    }
    public interface IECGExtendedQuerySettingsView : IView
    {
    }
    public interface IECGListView : IView
    {
    }
    public interface IEmptyView : IView
    {
    }
    public interface IFirmwareUpgradeListView : IView
    {
    }
    public interface IGroupListView : IView
    {
    }
    public interface IHolidayListView : IView
    {
    }
    public interface IHolidaySettingsView : IView
    {
    }
    public interface IInputProfileActionView : IView
    {
    }
    public interface IInputProfileView : IView
    {
    }
    public interface IIOListView : IView
    {
    }
    /// <summary>
    /// The toolbar and navigation path views, like the list views around them, add no members, so a
    /// view model uses only what IView offers.
    /// </summary>
    public interface IMainToolbarView : IView
    {
    }
    public interface INavigationPathView : IView
    {
    }
    public interface INVListView : IView
    {
    }
    public interface INVSettingsView : IView
    {
    }
    public interface IOfflineMapSummaryView : IView
    {
    }
    public interface IOutputSettingsView : IView
    {
    }
    public interface IProfileQuickSettingsView : IView
    {
    }
    public interface IScheduledActionView : IView
    {
    }
    public interface ISchedulerOptionsView : IView
    {
    }
    public interface ISearchGroupByLocationView : IView
    {
    }
    public interface ISequenceListView : IView
    {
    }
    public interface ISequenceSelectorView : IView
    {
    }
    public interface ISettingsView : IView
    {
    }
    public interface ISiteLocationSettingsView : IView
    {
    }
    public interface ISortDeviceAddressDialView : IView
    {
    }
    public interface ISortDeviceAddressSettingsView : IView
    {
    }
    public interface IStepSettingsView : IView
    {
    }
    public interface ISwitchProfileSettingsView : IView
    {
    }
    /// <summary>
    /// Differs from ISyncErrorListView in the ViewModels namespace, which is a dialog with
    /// ShowDialog and Hide.
    /// </summary>
    public interface ISyncListView : IView
    {
    }
    public interface ITargetControllerListView : IView
    {
    }
    /// <summary>
    /// The last of the member-less view contracts; each still gives its view a distinct type to be
    /// resolved by.
    /// </summary>
    public interface ITimerListView : IView
    {
    }
}
