/*
 * Drives a cascading controller filter for a view: the site, level and location selections each
 * narrow the choices offered by the next stage, and a separate device-type selection sits
 * alongside them. Reset loads every controller from the default controller proxy into a dictionary
 * and builds all option lists. After that, changing site, level or location reruns ApplyFilter,
 * which filters the cached controllers step by step, rebuilds the later option lists and raises
 * OnControllerFilterUpdated. A shared re-entry flag stops the selection resets made inside the
 * refresh methods from starting nested filter passes or extra events. GetFilteredControllers turns
 * the current selections into a fresh proxy query for callers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Waf.Applications;
using System.Windows.Input;
using Dali.Common;
using Dali.Common.License.DataProxy;
using Lorsalix.App.Common.Loggers;
using System.ComponentModel.Composition;
using DaliBuilding.Applications.Views;
using Dali.Data;

namespace DaliBuilding.Applications.ViewModels
{
    /// <summary>
    /// Exported through MEF with a non-shared creation policy, so each import gets its own instance
    /// with its own selections and cached controllers.
    /// </summary>
    [Export]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public class ControllerFilterViewModel : ViewModel<IControllerFilterView>
    {
        string _FilterTitle = null;
        string _ApplyFilterCommandText = "Apply Filter";
        string _ApplyFilterCommandTooltip = null;

        /// <summary>
        /// Each selection has a sentinel meaning no restriction: -1 for site and controller, -21
        /// for level and the empty string for location. The refresh methods, ApplyFilter and
        /// GetFilteredControllers all test against these same values.
        /// </summary>
        int _SelectedSiteCode = -1;
        /// <summary>
        /// Levels are stored with an offset of 20 (see RefreshLevelOptions); -21 marks all levels,
        /// and any stored value above it counts as a level choice.
        /// </summary>
        int _SelectedLevel = -21;
        string _SelectedLocation = string.Empty;
        int _SelectedControllerId = -1;

        CompleteDeviceDescription _SelectedDeviceType = null;
        bool _DeviceTypeFilterEnabled = false;

        /// <summary>
        /// Controllers keyed by ControllerId, rebuilt on each RefreshOptions; ApplyFilter has
        /// nothing to filter while it is null.
        /// </summary>
        IDictionary<int, ControllerInfo> _ControllerList;

        IList<KeyValuePair<string, int>> _SiteCodeOptions;
        IList<KeyValuePair<string, int>> _LevelOptions;
        IList<KeyValuePair<string, string>> _LocationOptions;
        IList<KeyValuePair<string, int>> _ControllerOptions;
        IList<KeyValuePair<string, CompleteDeviceDescription>> _DeviceTypeOptions;

        ICommand _FilterCommand = null;

        bool _IsAutoFilter = false;
        /// <summary>
        /// Set while ApplyFilter runs. Option refreshes inside a pass may reset selections, and
        /// this flag turns the ApplyFilter calls those setters make into no-ops and keeps
        /// SelectedControllerId from raising its own event.
        /// </summary>
        bool _IsApplyingFilter = false;

        /// <summary>
        /// Raised with no arguments at the end of a filter pass, when a controller is chosen
        /// outside a pass, or when the device type changes.
        /// </summary>
        public event ControllerFilterUpdatedHandler OnControllerFilterUpdated;
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="view"></param>
        [ImportingConstructor]
        public ControllerFilterViewModel(IControllerFilterView view)
            : base(view)
        {
            // Every value assigned here equals its field initializer, so at construction no setter
            // sees a change and no filter pass or event fires.
            ResetSelections();
        }

        public string FilterTitle
        {
            get { return _FilterTitle; }
            set
            {
                if (_FilterTitle != value)
                {
                    _FilterTitle = value;
                    RaisePropertyChanged(() => FilterTitle);
                }
            }
        }

        public string ApplyFilterCommandText
        {
            get { return _ApplyFilterCommandText; }
            set
            {
                if (_ApplyFilterCommandText != value)
                {
                    _ApplyFilterCommandText = value;
                    RaisePropertyChanged(() => ApplyFilterCommandText);
                }
            }
        }

        public string ApplyFilterCommandTooltip
        {
            get { return _ApplyFilterCommandTooltip; }
            set
            {
                if (_ApplyFilterCommandTooltip != value)
                {
                    _ApplyFilterCommandTooltip = value;
                    RaisePropertyChanged(() => ApplyFilterCommandTooltip);
                }
            }
        }

        public int SelectedSiteCode
        {
            get { return _SelectedSiteCode; }
            set
            {
                if (_SelectedSiteCode != value)
                {
                    _SelectedSiteCode = value;
                    RaisePropertyChanged(() => SelectedSiteCode);

                    // A changed site, level or location reruns ApplyFilter, which narrows the
                    // later option lists and then raises the update event.
                    ApplyFilter();
                }
            }
        }

        public string SelectedLocation
        {
            get { return _SelectedLocation; }
            set
            {
                if (_SelectedLocation != value)
                {
                    _SelectedLocation = value;
                    RaisePropertyChanged(() => SelectedLocation);

                    ApplyFilter();
                }
            }
        }

        public int SelectedLevel
        {
            get { return _SelectedLevel; }
            set
            {
                if (_SelectedLevel != value)
                {
                    _SelectedLevel = value;
                    RaisePropertyChanged(() => SelectedLevel);

                    ApplyFilter();
                }
            }
        }

        public int SelectedControllerId
        {
            get { return _SelectedControllerId; }
            set
            {
                if (_SelectedControllerId != value)
                {
                    _SelectedControllerId = value;
                    RaisePropertyChanged(() => SelectedControllerId);

                    // During a pass this stays silent because ApplyFilter raises the event itself
                    // at the end. A choice made outside a pass raises it at once without
                    // refiltering, since the controller is the last stage of the cascade.
                    if (!_IsApplyingFilter && OnControllerFilterUpdated != null)
                    {
                        OnControllerFilterUpdated();
                    }
                }
            }
        }

        public CompleteDeviceDescription SelectedDeviceType
        {
            get { return _SelectedDeviceType; }
            set
            {
                if (_SelectedDeviceType != value)
                {
                    _SelectedDeviceType = value;
                    RaisePropertyChanged(() => SelectedDeviceType);

                    // Device type is not part of the cascade, so this raises the event directly
                    // and does not consult the re-entry flag.
                    if (OnControllerFilterUpdated != null)
                    {
                        OnControllerFilterUpdated();
                    }
                } 
            }
        }

        public bool DeviceTypeFilterEnabled
        {
            get { return _DeviceTypeFilterEnabled; }
            // Changed within this class only by EnableDeviceFilter and DisableDeviceFilter.
            protected set
            {
                if (_DeviceTypeFilterEnabled != value)
                {
                    _DeviceTypeFilterEnabled = value;
                    RaisePropertyChanged(() => DeviceTypeFilterEnabled);
                }
            }
        }

        public bool IsAutoFilter
        {
            get
            {
                return _IsAutoFilter;
            }
            set
            {
                if (_IsAutoFilter != value)
                {
                    _IsAutoFilter = value;
                    RaisePropertyChanged(() => IsAutoFilter);
                }
            }
        }

        #region Filter Option List

        public IList<KeyValuePair<string, int>> SiteCodeOptions
        {
            get { return _SiteCodeOptions; }
            set
            {
                if (_SiteCodeOptions != value)
                {
                    _SiteCodeOptions = value;
                    RaisePropertyChanged(() => SiteCodeOptions);
                }
            }
        }

        public IList<KeyValuePair<string, int>> LevelOptions
        {
            get { return _LevelOptions; }
            set
            {
                if (_LevelOptions != value)
                {
                    _LevelOptions = value;
                    RaisePropertyChanged(() => LevelOptions);
                }
            }
        }

        public IList<KeyValuePair<string, string>> LocationOptions
        {
            get { return _LocationOptions; }
            set
            {
                if (_LocationOptions != value)
                {
                    _LocationOptions = value;
                    RaisePropertyChanged(() => LocationOptions);
                }
            }
        }

        public IList<KeyValuePair<string, int>> ControllerOptions
        {
            get { return _ControllerOptions; }
            set
            {
                if (_ControllerOptions != value)
                {
                    _ControllerOptions = value;
                    RaisePropertyChanged(() => ControllerOptions);
                }
            }
        }

        public IList<KeyValuePair<string, CompleteDeviceDescription>> DeviceTypeOptions
        {
            get { return _DeviceTypeOptions; }
            set
            {
                if (_DeviceTypeOptions != value)
                {
                    _DeviceTypeOptions = value;
                    RaisePropertyChanged(() => DeviceTypeOptions);
                }
            }
        }
        #endregion

        public ICommand FilterCommand
        {
            get { return _FilterCommand; }
            set
            {
                if (_FilterCommand != value)
                {
                    _FilterCommand = value;
                    RaisePropertyChanged(() => FilterCommand);
                }
            }
        }

        #region Build Filters

        /// <summary>
        /// Sites are listed in order of first appearance, not sorted, after an "All Sites" entry
        /// valued -1. Example: controllers on sites 3, 1, 3 give the options All Sites, 3, 1.
        /// </summary>
        protected void RefreshSiteOptions(IList<ControllerInfo> controllers)
        {
            // Update site code options
            IList<int> siteCodes = controllers.Select(c => c.SiteId).Distinct().ToList();
            IList<KeyValuePair<string, int>> options = new List<KeyValuePair<string, int>>();
            options.Add(new KeyValuePair<string, int>("All Sites", -1));
            foreach (int site in siteCodes)
            {
                options.Add(new KeyValuePair<string, int>(site.ToString(), site));
            }
            SiteCodeOptions = options;

            // An empty list or a site no longer offered sends the selection back to -1, and the
            // setter then reruns ApplyFilter unless a pass is already running. If the selection is
            // already -1 the setter sees no change and does nothing.
            if (siteCodes.All(site => site != _SelectedSiteCode))
            {
                SelectedSiteCode = -1;
            }
        }

        protected void RefreshLevelOptions(IList<ControllerInfo> controllers)
        {
            // Sorting before Distinct, which keeps first occurrences, leaves the levels in
            // ascending order.
            IList<int> levels = controllers.OrderBy(c => c.ActualBuildingLevel).Select(c => c.ActualBuildingLevel).Distinct().ToList();
            IList<KeyValuePair<string, int>> options = new List<KeyValuePair<string, int>>();
            options.Add(new KeyValuePair<string, int>("All Levels", -21));
            foreach (int level in levels)
            {
                // The label shows ActualBuildingLevel while the value is that level plus 20, the
                // form ApplyFilter compares against BuildingLevel. Example: level -2 is listed as
                // "-2" with value 18, and level 3 as "3" with value 23.
                options.Add(new KeyValuePair<string, int>(level.ToString(), level + 20));
            }
            LevelOptions = options;

            // The match is made on the offset value, so a stored 18 survives only while level -2
            // is still present in the list.
            if (levels.All(level => (level + 20) != _SelectedLevel))
            {
                SelectedLevel = -21;
            }
        }

        protected void RefreshLocationOptions(IList<ControllerInfo> controllers)
        {
            // Locations are sorted by text and made distinct, each entry using the same string as
            // label and value.
            IList<string> locations = controllers.OrderBy(c => c.AddressDescription).Select(c => c.AddressDescription).Distinct().ToList();
            IList<KeyValuePair<string, string>> options = new List<KeyValuePair<string, string>>();
            options.Add(new KeyValuePair<string, string>("All Locations", string.Empty));
            foreach (string location in locations)
            {
                options.Add(new KeyValuePair<string, string>(location, location));
            }
            LocationOptions = options;

            // An empty list or a location not in it resets to the empty string, meaning all
            // locations.
            if (locations.All(location => location != _SelectedLocation))
            {
                SelectedLocation = string.Empty;
            }
        }

        protected void RefreshControllerOptions(IList<ControllerInfo> controllers)
        {
            IList<KeyValuePair<string, int>> options = new List<KeyValuePair<string, int>>();

            // One entry per controller, ordered by id; no Distinct is applied here, so the ids are
            // expected to be unique.
            controllers = controllers.OrderBy(ctrl => ctrl.ControllerId).ToList();
            options.Add(new KeyValuePair<string, int>("All Controllers", -1));
            foreach (ControllerInfo ctrl in controllers)
            {
                options.Add(new KeyValuePair<string, int>(ctrl.ControllerId.ToString(), ctrl.ControllerId));
            }
            ControllerOptions = options;

            // Falls back to -1 when the chosen controller is no longer listed; during a pass the
            // setter raises no event.
            if (controllers.All(ctrl => ctrl.ControllerId != _SelectedControllerId))
            {
                SelectedControllerId = -1;
            }
        }

        /// <summary>
        /// The dictionary is filled before any refresh so that a selection reset inside the
        /// refreshes, which calls ApplyFilter, filters the newly loaded controllers. Dictionary.Add
        /// throws if two controllers share an id.
        /// </summary>
        protected void RefreshOptions()
        {
            // Reload controllers
            IList<ControllerInfo> controllers = DataProxyHelper.DefaultControllerProxy.FindAll(false);
            _ControllerList = new Dictionary<int, ControllerInfo>();
            foreach (ControllerInfo ctrl in controllers)
            {
                _ControllerList.Add(ctrl.ControllerId, ctrl);
            }

            // Refresh the options
            RefreshSiteOptions(controllers);
            RefreshLevelOptions(controllers);
            RefreshLocationOptions(controllers);
            RefreshControllerOptions(controllers);
        }

        public void Reset()
        {
            // Clearing the flag first lets the setters reached from here run ApplyFilter again.
            _IsApplyingFilter = false;

            RefreshOptions();
            // Selections are reset after the lists are rebuilt; each one that actually changes
            // reruns ApplyFilter against the new dictionary.
            ResetSelections();
        }

        protected void ResetSelections()
        {
            SelectedSiteCode = -1;
            SelectedLevel = -21;
            SelectedLocation = string.Empty;
            SelectedControllerId = -1;
        }
        #endregion

        /// <summary>
        /// Get the list of filtered controllers based on current selections.
        /// </summary>
        /// <returns></returns>
        public IList<ControllerInfo> GetFilteredControllers()
        {
            // Starts empty, so a controller that is not found, or a lookup that throws, leaves an
            // empty list to return.
            IList<ControllerInfo> controllers = new List<ControllerInfo>();
            try
            {
                // Only the most specific selection drives the query, in the order controller,
                // location, level, site. The others are ignored, except that the location lookup
                // also receives the level, which may still be -21.
                if (_SelectedControllerId > -1) // Specific controller selection has highest priority
                {
                    // Queries the proxy again rather than reading the cached dictionary, so the
                    // result reflects the current stored data.
                    ControllerInfo ctrl = DataProxyHelper.DefaultControllerProxy.FindByControllerId(_SelectedControllerId, false);
                    if (ctrl != null)
                    {
                        controllers.Add(ctrl);
                    }
                }
                else if (!string.IsNullOrEmpty(_SelectedLocation))
                {
                    controllers = DataProxyHelper.DefaultControllerProxy.FindByAddress(_SelectedLevel, _SelectedLocation, false);
                }
                else if (_SelectedLevel > -21)
                {
                    controllers = DataProxyHelper.DefaultControllerProxy.FindByLevel(_SelectedLevel, false);
                }
                else if (_SelectedSiteCode > -1)
                {
                    controllers = DataProxyHelper.DefaultControllerProxy.FindBySite(_SelectedSiteCode, false);
                }
                else
                {
                    controllers = DataProxyHelper.DefaultControllerProxy.FindAll(false);
                }

                // Sort by controller ID
                controllers = controllers.OrderBy(ctrl => ctrl.ControllerId).ToList();
            }
            catch (Exception ex)
            {
                AppLoggerService.DefaultService.Error("Fail to filter controllers.", ex);
            }
            return controllers;
        }

        protected void ApplyFilter()
        {
            // Option refreshes below may reset selections whose setters call back into this
            // method; the flag makes those calls return here.
            if (_IsApplyingFilter) // Avoid re-entry of the function if a filter is already being applied
            {
                return;
            }
            _IsApplyingFilter = true;

            try
            {
                // Until RefreshOptions has loaded controllers there is nothing to filter.
                if (_ControllerList == null)
                {
                    return;
                }

                // Works on a copy of the cached values, so the dictionary itself is never
                // narrowed.
                IList<ControllerInfo> controllers = _ControllerList.Values.ToList();

                // By Site
                if (_SelectedSiteCode > -1)
                {
                    controllers = controllers.Where(ctrl => ctrl.SiteId == _SelectedSiteCode).ToList();
                }
                // Each stage rebuilds the options of the next stage from what survives so far,
                // which may reset that next selection before it is applied. Example: choosing site
                // 2 lists only levels found on site 2, a level chosen from another site resets to
                // -21, and the level step below is then skipped.
                RefreshLevelOptions(controllers);

                // By Level
                if (_SelectedLevel > -21)
                {
                    // Compares BuildingLevel with the offset value taken from the level options.
                    controllers = controllers.Where(ctrl => ctrl.BuildingLevel == _SelectedLevel).ToList();
                }
                RefreshLocationOptions(controllers);

                // By Location   
                if (!string.IsNullOrEmpty(_SelectedLocation))
                {
                    controllers = controllers.Where(ctrl => ctrl.AddressDescription == _SelectedLocation).ToList();
                }
                // The controllers left after site, level and location become the controller
                // options, which may reset SelectedControllerId silently.
                RefreshControllerOptions(controllers);

                // Raise the upated event
                if (OnControllerFilterUpdated != null)
                {
                    // Raised once per pass, after all option lists are consistent with the
                    // selections.
                    OnControllerFilterUpdated();
                }
            }
            catch (Exception ex)
            {
                AppLoggerService.DefaultService.Error("Error when applying controller filter.", ex);
            }
            // Also reached after a logged exception, because the catch does not rethrow.
            _IsApplyingFilter = false;
        }

        public void EnableDeviceFilter(bool isExtendedDevice, IList<DeviceModel> deviceModels)
        {
            IList<CompleteDeviceDescription> deviceTypes;
            if (isExtendedDevice)
            {
                // Extended devices give one option per model, described by DeviceModelHelper.
                deviceTypes = deviceModels.Select(model => new CompleteDeviceDescription
                {
                    Model = model,
                    Description = DeviceModelHelper.GetDescription(model)
                }).ToList();
            }
            else
            {
                // Otherwise each model expands into one option per description from
                // PointDevice.GetUniqueDescription; a model with three descriptions yields three
                // entries, and one with none yields no entry.
                deviceTypes = deviceModels.Select(model => new
                {
                    model = model,
                    descriptions = PointDevice.GetUniqueDescription((int)model)
                })
                .SelectMany(c => c.descriptions, (c, desc) => new CompleteDeviceDescription
                {
                    Model = c.model,
                    Description = desc
                }).ToList();
            }

            DeviceTypeFilterEnabled = true;

            IList<KeyValuePair<string, CompleteDeviceDescription>> deviceTypeList = deviceTypes.Select(completeDescription =>
            {
                string displayText;
                if (isExtendedDevice)
                {
                    displayText = completeDescription.Description;
                }
                else
                {
                    // Non-extended entries show the device type description and the unique
                    // description joined by " - ".
                    displayText = string.Format("{0} - {1}", Device.GetDeviceTypeDescription((int)completeDescription.Model), completeDescription.Description);
                }
                return new KeyValuePair<string, CompleteDeviceDescription>(displayText, completeDescription);
            }).ToList();

            // "All Device Types" goes first and is selected below; that setter raises the update
            // event only if the selection actually changes.
            deviceTypeList.Insert(0, new KeyValuePair<string, CompleteDeviceDescription>("All Device Types", CompleteDeviceDescription.AllDeviceDescription));
            DeviceTypeOptions = deviceTypeList;
            SelectedDeviceType = CompleteDeviceDescription.AllDeviceDescription;
        }

        public void DisableDeviceFilter()
        {
            // Only the options are cleared; SelectedDeviceType keeps its last value.
            DeviceTypeFilterEnabled = false;
            DeviceTypeOptions = null;
        }
    }
}
