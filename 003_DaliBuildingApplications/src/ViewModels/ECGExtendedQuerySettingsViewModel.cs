/*
 * Runs extended queries and commands against one selected DALI device (ECGModel) and keeps their
 * results for a WPF settings view. Choosing a device empties the per-query result cache. For
 * device type 1 it fills the query and command option lists and selects their first entries; other
 * device types get no options. A query runs on a background task and DoQuery routes it by command
 * byte; its results go into the cache, and into Results when that query is still selected. Each
 * exchange goes through SendQuery, which sends a 193 frame carrying the device type before polling
 * the device address; stored values are first passed in a 163 frame.
 */
namespace DaliBuilding.Applications.ViewModels
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel.Composition;
    using System.Linq;
    using System.Windows.Input;
    using Lorsalix.App.Common;
    using Lorsalix.App.DALI.Common;
    using Lorsalix.App.DALI.Common.ExtendedQuery;
    using Lorsalix.App.UI.WPF.Helper;
    using Dali.Common;
    using Dali.Data;
    using DaliBuilding.Applications.Common;
    using DaliBuilding.Applications.Views;
    using System.Threading.Tasks;
    using Dali.LineControllerPrime;

    /// <summary>
    /// Used to manage ECG Extended Queries.
    /// </summary>
    [Export]
    public class ECGExtendedQuerySettingsViewModel : CommsDerivedViewModel<IECGExtendedQuerySettingsView>, IProgressTrackable
    {
        /* Fields */
        private readonly IDictionary<byte, IList<IExtendedQueryResult>> _ResultsCache;
        /// <summary>
        /// Edit dialog's view model, taken from the factory once in the constructor. Its
        /// StoreCommand is wired to StoreExtendedQuery here, and its NewValue, StoreCommandValue
        /// and EditedValueText are read when a value is stored.
        /// </summary>
        private readonly ECGExtendedQueryEditViewModel _ECGExtendedQueryEditViewModel;

        /// <summary>
        /// Device whose queries and commands are shown. While null, RefreshOptions,
        /// SendExtendedCommand and SendQuery send nothing and change nothing.
        /// </summary>
        private DataModel<Dali.Data.Point> _ECGModel = null;
        /// <summary>
        /// Progress reporter called by sends, queries and clears; it must be assigned before any of
        /// them run, since they call it directly.
        /// </summary>
        private IProgressStatus _CurrentProgressStatus;
        /// <summary>
        /// Results shown for the selected query; null when nothing is cached for it.
        /// </summary>
        private IList<IExtendedQueryResult> _Results;
        private IExtendedQueryResult _SelectedQueryResult;
        /// <summary>
        /// The stop, send-command and send-query commands are not created in this class; they
        /// arrive through their property setters.
        /// </summary>
        private ICommand _StopTaskCommand;
        private ICommand _SendCommandCommand;
        private ICommand _SendQueryCommand;
        private ICommand _EditQueryCommand;
        private ICommand _ClearQueryCommand;

        /// <summary>
        /// Query byte that serves as the cache key and is sent by SendExtendedQuery; 0 counts as no
        /// valid query.
        /// </summary>
        private byte _SelectedQuery;
        private byte _SelectedCommand;

        /// <summary>
        /// Label and command-byte pairs bound to the view. For device type 1 they are the shared
        /// static emergency lists, otherwise null.
        /// </summary>
        private IList<KeyValuePair<string, byte>> _ExtendedQueriesOptions;
        private IList<KeyValuePair<string, byte>> _ExtendedCommandsOptions;

        /// <summary>
        /// Default constructor for ECGExtendedQuerySettingsViewModel
        /// </summary>
        /// <param name="view">IECGExtendedQuerySettingsView</param>
        [ImportingConstructor]
        public ECGExtendedQuerySettingsViewModel(IECGExtendedQuerySettingsView view)
            : base(view)
        {
            // Results are cached per query byte. Every read and write of this dictionary takes a
            // lock on it, because background query tasks update it.
            _ResultsCache = new Dictionary<byte, IList<IExtendedQueryResult>>();
            // Both commands use the CanEdit and CanClear predicates; UpdateCommsCommands re-raises
            // their CanExecute whenever the selected result changes.
            _EditQueryCommand = new System.Waf.Applications.DelegateCommand(EditExtendedQuery, CanEditExtendedQuery);
            _ClearQueryCommand = new System.Waf.Applications.DelegateCommand(ClearExtendedQuery, CanClearExtendedQuery);

            _ECGExtendedQueryEditViewModel = ViewModelFactory.DefaultFactory.Get<ECGExtendedQueryEditViewModel>();
            // The dialog's store button shares the edit predicate, so storing is allowed only
            // while a device is online and connected and the selected result is editable.
            _ECGExtendedQueryEditViewModel.StoreCommand = new System.Waf.Applications.DelegateCommand(StoreExtendedQuery, CanEditExtendedQuery);
        }

        /// <summary>
        /// Gets or sets the current ECGModel that we are dealing with.
        /// </summary>
        public DataModel<Dali.Data.Point> ECGModel
        {
            get
            {
                return _ECGModel;
            }

            set
            {
                if (_ECGModel != value)
                {
                    _ECGModel = value;
                    // Results for one device must not show for another, so the whole cache is
                    // emptied. The UseResultCache call that follows therefore sets Results to
                    // null, because nothing is cached yet.
                    lock (_ResultsCache)
                    {
                        _ResultsCache.Clear();
                    }

                    this.UseResultCache();
                    RaisePropertyChanged(() => this.ECGModel);

                    // RefreshOptions may move SelectedQuery to the first option, which reads the
                    // empty cache again; if the first option already equals the current selection,
                    // nothing more happens.
                    RefreshOptions();
                }
            }
        }

        /// <summary>
        /// Gets or sets the currently selected Query that we are interested in.
        /// </summary>
        public byte SelectedQuery
        {
            get
            {
                return _SelectedQuery;
            }

            set
            {
                if (_SelectedQuery != value)
                {
                    _SelectedQuery = value;
                    RaisePropertyChanged(() => this.SelectedQuery);

                    // Load from cache if available
                    this.UseResultCache();
                }
            }
        }

        /// <summary>
        /// Gets or sets the currently selected Query Result that we are interested in.
        /// </summary>
        public IExtendedQueryResult SelectedQueryResult
        {
            get
            {
                return _SelectedQueryResult;
            }

            set
            {
                if (_SelectedQueryResult != value)
                {
                    _SelectedQueryResult = value;
                    RaisePropertyChanged(() => this.SelectedQueryResult);

                    // Edit, clear and store availability depend on the selected result's
                    // IsEditable and IsClearable flags, so their CanExecute is re-raised here.
                    this.UpdateCommsCommands();
                }
            }
        }

        /// <summary>
        /// Gets or sets the available options for Extended Queries to be performed.
        /// </summary>
        public IList<KeyValuePair<string, byte>> ExtendedQueriesOptions
        {
            get
            {
                return _ExtendedQueriesOptions;
            }

            set
            {
                if (_ExtendedQueriesOptions != value)
                {
                    _ExtendedQueriesOptions = value;
                    RaisePropertyChanged(() => this.ExtendedQueriesOptions);
                }
            }
        }

        /// <summary>
        /// Gets or sets the currently selected Command that we are interested in.
        /// </summary>
        public byte SelectedCommand
        {
            get
            {
                return _SelectedCommand;
            }

            set
            {
                if (_SelectedCommand != value)
                {
                    _SelectedCommand = value;
                    RaisePropertyChanged(() => this.SelectedCommand);
                }
            }
        }
        
        /// <summary>
        /// Gets or sets the available options for Extended Commands to be sent to selected device.
        /// </summary>
        public IList<KeyValuePair<string, byte>> ExtendedCommandsOptions
        {
            get
            {
                return _ExtendedCommandsOptions;
            }

            set
            {
                if (_ExtendedCommandsOptions != value)
                {
                    _ExtendedCommandsOptions = value;
                    RaisePropertyChanged(() => this.ExtendedCommandsOptions);
                }
            }
        }

        /// <summary>
        /// Gets or sets the current progress status
        /// </summary>
        public IProgressStatus CurrentProgressStatus
        {
            get
            {
                return _CurrentProgressStatus;
            }

            set
            {
                if (_CurrentProgressStatus != value)
                {
                    _CurrentProgressStatus = value;
                    RaisePropertyChanged(() => this.CurrentProgressStatus);
                }
            }
        }

        /// <summary>
        /// Gets the is busy status
        /// </summary>
        public bool IsBusy
        {
            get
            {
                // Reports false whether or not a background query or clear is running.
                return false;
            }
        }

        /// <summary>
        /// Gets or sets the stop task command.
        /// </summary>
        public ICommand StopTaskCommand
        {
            get
            {
                return _StopTaskCommand;
            }

            set
            {
                if (_StopTaskCommand != value)
                {
                    _StopTaskCommand = value;
                    RaisePropertyChanged(() => this.StopTaskCommand);
                }
            }
        }

        /// <summary>
        /// Gets or sets the Send Command command.
        /// </summary>
        public ICommand SendCommandCommand
        {
            get
            {
                return _SendCommandCommand;
            }

            set
            {
                if (_SendCommandCommand != value)
                {
                    _SendCommandCommand = value;
                    RaisePropertyChanged(() => this.SendCommandCommand);
                }
            }
        }

        /// <summary>
        /// Gets or sets the Send Query command.
        /// </summary>
        public ICommand SendQueryCommand
        {
            get
            {
                return _SendQueryCommand;
            }

            set
            {
                if (_SendQueryCommand != value)
                {
                    _SendQueryCommand = value;
                    RaisePropertyChanged(() => this.SendQueryCommand);
                }
            }
        }

        /// <summary>
        /// Gets or sets the Edit Query command.
        /// </summary>
        public ICommand EditQueryCommand
        {
            get
            {
                return _EditQueryCommand;
            }

            set
            {
                if (_EditQueryCommand != value)
                {
                    _EditQueryCommand = value;
                    RaisePropertyChanged(() => this.EditQueryCommand);
                }
            }
        }

        /// <summary>
        /// Gets or sets the Clear Query command.
        /// </summary>
        public ICommand ClearQueryCommand
        {
            get
            {
                return _ClearQueryCommand;
            }

            set
            {
                if (_ClearQueryCommand != value)
                {
                    _ClearQueryCommand = value;
                    RaisePropertyChanged(() => this.ClearQueryCommand);
                }
            }
        }

        /// <summary>
        /// Gets the results of the last query that was performed.
        /// </summary>
        public IList<IExtendedQueryResult> Results
        {
            get
            {
                return _Results;
            }

            // Only UpdateResult and UseResultCache assign this.
            private set
            {
                if (_Results != value)
                {
                    _Results = value;
                    RaisePropertyChanged(() => this.Results);
                }
            }
        }

        /* Methods */
        /// <summary>
        /// To update cache with the latest Results.
        /// </summary>
        /// <param name="extendedQuery">The key to identify the query.</param>
        /// <param name="results">The results to cache.</param>
        protected void UpdateResult(byte extendedQuery, IList<IExtendedQueryResult> results)
        {
            // A repeated query replaces the earlier list for the same key, so only its latest
            // results are kept. A null list is stored as well and reads back later as null.
            lock (_ResultsCache)
            {
                if (_ResultsCache.ContainsKey(extendedQuery))
                {
                    _ResultsCache[extendedQuery] = results;
                }
                else
                {
                    _ResultsCache.Add(extendedQuery, results);
                }
            }

            // Results changes only if the finished query is still the selected one. Otherwise the
            // list waits in the cache until that query is selected again. Example: with 241
            // selected, a finished 242 query is cached and Results keeps showing 241's list.
            if (extendedQuery == _SelectedQuery)
            {
                this.Results = results;
            }
        }

        /// <summary>
        /// To use result cache instead of live results.
        /// </summary>
        protected void UseResultCache()
        {
            // A query that has not run for the current device gives null, so no list from another
            // query stays on screen.
            lock (_ResultsCache)
            {
                if (_ResultsCache.ContainsKey(_SelectedQuery))
                {
                    this.Results = _ResultsCache[_SelectedQuery];
                }
                else
                {
                    this.Results = null;
                }
            }
        }

        /// <summary>
        /// Refreshes the options available for Queries and Commands
        /// </summary>
        protected void RefreshOptions(bool autoSelectFirstOption = true)
        {
            // With no device nothing is changed, and the previous option lists and selections
            // remain.
            if (_ECGModel != null)
            {
                var lDeviceType = _ECGModel.Data.DeviceType;
                switch (lDeviceType)
                {
                    // Only device type 1 has extended options; both lists are the static tables
                    // built once in the static constructor.
                    case 1:
                        this.ExtendedQueriesOptions = EmergencyExtendedQueriesOptions;
                        this.ExtendedCommandsOptions = EmergencyExtendedCommandsOptions;
                        break;

                    default:
                        this.ExtendedQueriesOptions = null;
                        this.ExtendedCommandsOptions = null;
                        break;
                }

                // The first entries are the ones the static builders put first: the General entry
                // (241) for queries and PerformFunctionTest for commands.
                if (autoSelectFirstOption)
                {
                    if (this.ExtendedQueriesOptions != null && ExtendedQueriesOptions.Any())
                    {
                        SelectedQuery = this.ExtendedQueriesOptions.First().Value;
                    }

                    if (this.ExtendedCommandsOptions != null && ExtendedCommandsOptions.Any())
                    {
                        SelectedCommand = this.ExtendedCommandsOptions.First().Value;
                    }
                }
            }
        }

        /// <summary>
        /// Sends current Selected Command.
        /// </summary>
        public void SendExtendedCommand()
        {
            // Runs on the calling thread, not on a background task. Only a successful send is
            // reported; a failed one gives no message.
            if (_ECGModel != null)
            {
                byte[] lResponse;

                var lResult = SendQuery((byte)_ECGModel.Data.Address, _SelectedCommand, out lResponse);
                if (lResult)
                {
                    // The label comes from ExtendedQueryHelper for the device type and command
                    // byte, and the device is named by its Code.
                    this.CurrentProgressStatus.Complete(string.Format("{0} command successfully sent to '{1}'.", ExtendedQueryHelper.GetCommandText((byte)_ECGModel.Data.DeviceType, _SelectedCommand), _ECGModel.Data.Code));
                }
            }
        }

        /// <summary>
        /// Sends Selected Query
        /// </summary>
        public void SendExtendedQuery()
        {
            // A selected query of 0 means nothing is chosen, so nothing is sent.
            var lValidQuery = _SelectedQuery > 0;
            if (lValidQuery)
            {
                if (_ECGModel != null && IsConnectedToController())
                {
                    // The query runs on a background task. The query and device are captured
                    // before it starts, so a selection change while it runs does not change them.
                    var lModel = _ECGModel;
                    var lSelectedQuery = _SelectedQuery;
                    Task.Factory.StartNew(() =>
                        {
                            this.CurrentProgressStatus.StartProgressingAuto(string.Format("Querying '{0}'..", lModel.Data.Code));
                            // DoQuery returns null for an unsupported device type or command; that
                            // null is cached and shown as no results.
                            var lQueryResults = DoQuery((byte)lModel.Data.Address, (byte)lModel.Data.DeviceType, lSelectedQuery);
                            // The check and the store both run under the cache lock, so a device
                            // change cannot put the old device's results into the new device's
                            // cache; results for a device no longer selected are dropped.
                            // UpdateResult takes the same lock again, which works because Monitor
                            // locks are re-entrant. The completion message is reported in both
                            // cases.
                            lock (_ResultsCache)
                            {
                                if (lModel == _ECGModel)
                                {
                                    this.UpdateResult(lSelectedQuery, lQueryResults);
                                }
                            }

                            this.CurrentProgressStatus.Complete(string.Format("{0} query on '{1}' completed.", ExtendedQueryHelper.GetCommandText((byte)lModel.Data.DeviceType, lSelectedQuery), lModel.Data.Code));
                        });
                }
            }
        }

        /// <summary>
        /// Lists the single queries that make up the General entry. Device type 1 with command 241
        /// gives eight bytes: 241 and 243 to 249. 242 is not among them; DoQuery handles it alone.
        /// Any other input gives an empty list, and DoQueryEmergencyGeneral then returns an empty
        /// list.
        /// </summary>
        private IEnumerable<byte> GetRelatedQueries(byte deviceType, byte command)
        {
            switch (deviceType)
            {
                case 1:
                    switch (command)
                    {
                        case 241:
                            return new byte[] { 241, 
                                                243,
                                                244,
                                                245,
                                                246,
                                                247, 
                                                248, 
                                                249 };
                    }

                    break;
            }

            return new byte[] { }; // default returns empty
        }

        /// <summary>
        /// Routes a query by device type and command byte. 241 goes to the general set, 242 to the
        /// timing reads and 250 to 253 to the bit-status reads. Anything else, including every
        /// device type other than 1, returns null.
        /// </summary>
        private IList<IExtendedQueryResult> DoQuery(byte address, byte deviceType, byte command)
        {
            switch (deviceType)
            {
                case 1:
                    switch (command)
                    {
                        case 241:
                            return DoQueryEmergencyGeneral(address, deviceType, command);

                        case 242:
                            return DoQueryEmergencyTiming(address, deviceType, command);

                        case 250:
                        case 251:
                        case 252:
                        case 253:
                            return DoQueryEmergencyStatus(address, deviceType, command);
                    }

                    break;
            }

            return null;
        }

        /// <summary>
        /// Runs the related queries one at a time through QueryExtendedValue, in the order
        /// GetRelatedQueries returns them.
        /// </summary>
        private IList<IExtendedQueryResult> DoQueryEmergencyGeneral(byte address, byte deviceType, byte command)
        {
            var lResults = new List<IExtendedQueryResult>();
            // This uses the command argument to pick the related queries. Queries with no reply
            // are left out, so the list may be shorter than the query set or empty.
            var lQueries = GetRelatedQueries(deviceType, command);

            foreach (var lQuery in lQueries)
            {
                var lResult = this.QueryExtendedValue(address, deviceType, lQuery);
                if (lResult != null)
                {
                    lResults.Add(lResult);
                }
            }

            return lResults;
        }

        /// <summary>
        /// Reads one command for each index i from 0 to 7. It first sends a 163 frame carrying i,
        /// then queries the command, and each entry it makes records i as Dtr.
        /// </summary>
        private IList<IExtendedQueryResult> DoQueryEmergencyTiming(byte address, byte deviceType, byte command)
        {
            var lResults = new List<IExtendedQueryResult>();

            var lDaliService = DaliCommServiceHelper.DefaultService.Gateway;
            if (lDaliService != null)
            {
                byte lHighValue = 0;
                for (byte i = 0; i < 8; i++)
                {
                    byte[] lArbitrary;
                    // DoStoreExtendedQuery uses this same 163 frame to pass the value to store;
                    // its reply is not checked here.
                    lDaliService.DALISocket.DaliSend((byte)TransferMode.SendMessageToFromController, (byte)163, true, i, out lArbitrary);

                    byte[] lResponse;
                    var lResult = SendQuery(address, command, out lResponse);

                    if (lResult)
                    {
                        // Replies at indexes 0 and 2 are kept as the high byte for the next index
                        // and make no entry. Trace: i=0 sets lHighValue, i=1 makes an entry with
                        // it and resets it to 0, and i=2 and i=3 repeat this. i=4 to 7 give
                        // entries with HighValue 0, so a full run gives six entries. An index with
                        // no reply adds nothing, and the next entry uses whatever lHighValue still
                        // holds.
                        if (i == 0 || i == 2)
                        {
                            lHighValue = lResponse[1];
                        }
                        else
                        {
                            var lQueryResult = new ExtendedEmergencyTimingQueryResult()
                            {
                                DeviceType = deviceType,
                                Query = command,
                                Dtr = i,
                                HighValue = lHighValue,
                                LowValue = lResponse[1]
                            };

                            lResults.Add(lQueryResult);
                            lHighValue = 0;
                        }
                    }
                }
            }

            return lResults;
        }

        private IList<IExtendedQueryResult> DoQueryEmergencyStatus(byte address, byte deviceType, byte command)
        {
            // This switch repeats DoQuery's routing; any other command returns null.
            switch (command)
            {
                case 250:
                case 251:
                case 252:
                case 253:
                    var lResults = new List<IExtendedQueryResult>();

                    byte[] lResponse;
                    var lResult = SendQuery(address, command, out lResponse);
                    // A failed query gives an empty list, not null. A reply gives eight entries,
                    // one per bit index 0 to 7 of reply byte 1. Each entry has QueryParam set to
                    // that index and Result taken from BitwiseHelper.GetBit.
                    if (lResult)
                    {
                        var lProcessedResult = lResponse[1];

                        for (byte i = 0; i < 8; i++)
                        {
                            var lQueryResult = new ExtendedQueryResult()
                            {
                                DeviceType = deviceType,
                                Query = command,
                                QueryParam = i,
                                Result = (byte)BitwiseHelper.GetBit(lProcessedResult, i)
                            };

                            lResults.Add(lQueryResult);
                        }
                    }

                    return lResults;
            }

            return null;
        }

        private ExtendedQueryResult QueryExtendedValue(byte address, byte deviceType, byte command)
        {
            byte[] lResponse;

            var lResult = SendQuery(address, command, out lResponse);
            // A reply counts only if it holds more than two bytes, and byte 1 becomes the result.
            // Shorter replies and failures give null, which DoQueryEmergencyGeneral skips.
            if (lResult && lResponse.Length > 2)
            {
                return new ExtendedQueryResult()
                {
                    DeviceType = deviceType,
                    Query = command,
                    Result = lResponse[1]
                };
            }

            return null;
        }

        /// <summary>
        /// Every query, command and store goes through this method. It returns false with data set
        /// to null unless the command is non-zero, a device is set, the controller is connected and
        /// a gateway exists.
        /// </summary>
        private bool SendQuery(byte address, byte command, out byte[] data)
        {
            var isValidCommand = command > 0;
            if (isValidCommand && _ECGModel != null && IsConnectedToController())
            {
                var lDaliService = DaliCommServiceHelper.DefaultService.Gateway;
                if (lDaliService != null)
                {                    
                    byte[] lArbitrary;
                    // Before each poll a 193 frame carrying the device type is sent, and its reply
                    // is ignored. The device type comes from _ECGModel at the time of the call,
                    // not from the caller's arguments.
                    lDaliService.DALISocket.DaliSend((byte)TransferMode.SendMessageToFromController, (byte)193, false, (byte)_ECGModel.Data.DeviceType, out lArbitrary);

                    var lResult = (byte)lDaliService.DALISocket.DaliSend((byte)TransferMode.PollMessageToFromDimmerModule, address, false, command, out data);
                    // Any transfer result other than these two codes counts as success; data then
                    // holds what the poll returned, and callers read byte 1 of it.
                    return (lResult != (byte)DALITransferResults.D2i_CommandNotPresentCheckIt &&
                            lResult != (byte)DALITransferResults.D2i_DeviceCannotSendNoData);
                }
            }
            
            data = null;
            return false;
        }

        /// <summary>
        /// Makes the edit, clear and dialog store buttons re-check their predicates, then refreshes
        /// the base class's commands.
        /// </summary>
        protected override void UpdateCommsCommands()
        {
            CommandHelper.RaiseCanExecuteChanged(_EditQueryCommand);
            CommandHelper.RaiseCanExecuteChanged(_ClearQueryCommand);

            CommandHelper.RaiseCanExecuteChanged(_ECGExtendedQueryEditViewModel.StoreCommand);

            base.UpdateCommsCommands();
        }

        protected void EditExtendedQuery()
        {
            // Update loads the selected result into the dialog, which is then shown over the main
            // view.
            if (_ECGExtendedQueryEditViewModel != null && _SelectedQueryResult.IsEditable)
            {
                _ECGExtendedQueryEditViewModel.Update(_SelectedQueryResult);

                var lMainView = ViewModelFactory.DefaultFactory.MainView;
                _ECGExtendedQueryEditViewModel.ShowDialog(lMainView);
            }
        }

        protected void StoreExtendedQuery()
        {
            // NewValue is range checked before it is cast to a byte.
            var lInRange = _ECGExtendedQueryEditViewModel.NewValue >= 0 && _ECGExtendedQueryEditViewModel.NewValue < 255;
            // Values outside 0 to 254 become 255, which the check below rejects. Examples: 254 is
            // stored as 254, while 255, 300 or -1 all show the error.
            var lNewValue = lInRange ? (byte)_ECGExtendedQueryEditViewModel.NewValue : (byte)255;
            var lCommand = _ECGExtendedQueryEditViewModel.StoreCommandValue;
            var lQueryParam = _ECGExtendedQueryEditViewModel.EditedValueText;
            // Drops the last character of the edited value's label, which is then used in the
            // messages; an empty label is left as it is.
            if (lQueryParam.Length > 0)
            {
                lQueryParam = lQueryParam.Remove(lQueryParam.Length - 1);
            }

            var lIsValid = lNewValue < 255;
            if (!lIsValid)
            {
                MessageServiceHelper.DefaultService.ShowError("New value is not valid. It must be a value from 0 - 254.");
                return;
            }

            // A store command of 0 is rejected with an error, and nothing is sent.
            if (lCommand > 0)
            {
                // On success the dialog is hidden through its Hide command. On failure it stays
                // open, and the message goes both to the progress status as Failed and to an error
                // box.
                if (DoStoreExtendedQuery((byte)_ECGModel.Data.Address, lCommand, lNewValue))
                {
                    this.CurrentProgressStatus.Complete(string.Format("{0} is successfully sent.", lQueryParam));
                    CommandHelper.Execute(_ECGExtendedQueryEditViewModel.Hide);
                }
                else
                {
                    var lMessage = string.Format("Failed to send {0}.", lQueryParam);
                    this.CurrentProgressStatus.Complete(lMessage, ActionStatus.Failed);
                    MessageServiceHelper.DefaultService.ShowError(lMessage);
                }
            }
            else
            {
                MessageServiceHelper.DefaultService.ShowError("Failed to determine command to store Extended query.");
            }
        }

        /// <summary>
        /// Writes a value by sending a 163 frame with the value, then the store command through
        /// SendQuery. It returns true only when that query succeeds. A missing gateway, a zero
        /// command, a failed send or any exception gives false, and exceptions are logged.
        /// </summary>
        protected bool DoStoreExtendedQuery(byte address, byte commandToSend, byte newValue)
        {
            try
            {
                var lDaliService = DaliCommServiceHelper.DefaultService.Gateway;
                if (lDaliService != null && commandToSend > 0)
                {
                    byte[] lArbitrary;
                    lDaliService.DALISocket.DaliSend((byte)TransferMode.SendMessageToFromController, (byte)163, true, newValue, out lArbitrary);

                    byte[] lResponse;
                    var lResult = SendQuery(address, commandToSend, out lResponse);
                    if (lResult)
                    {
                        return true;
                    }
                }
            }
            catch (Exception ex)
            {
                DaliLogger.Error("Fail to perform DoStoreExtendedQuery.", ex);
            }

            return false;
        }
        
        protected void ClearExtendedQuery()
        {
            // The clear predicate is checked again here before the background task starts.
            if (CanClearExtendedQuery())
            {
                Task.Factory.StartNew(() =>
                {
                    this.CurrentProgressStatus.StartProgressingAuto("Clearing..");
                
                    // Commands 236 and 237 are sent in that order, each with value 0. Their
                    // results are ignored, so the completion message appears even if a send fails.
                    // ECGModel is read when the task runs, not captured when it starts.
                    DoStoreExtendedQuery((byte)ECGModel.Data.Address, (byte)236, (byte)0);
                    DoStoreExtendedQuery((byte)ECGModel.Data.Address, (byte)237, (byte)0);

                    this.CurrentProgressStatus.Complete(string.Format("Clear completed on '{0}'", ECGModel.Data.Code));
                });
            }
        }

        protected bool CanEditExtendedQuery()
        {
            // Requires a device that is not offline, a controller connection and a selected result
            // marked editable. CanClearExtendedQuery differs only in checking IsClearable instead.
            return _ECGModel != null && !_ECGModel.Data.IsOffline && IsConnectedToController() && _SelectedQueryResult != null && _SelectedQueryResult.IsEditable;
        }

        protected bool CanClearExtendedQuery()
        {
            return _ECGModel != null && !_ECGModel.Data.IsOffline && IsConnectedToController() && _SelectedQueryResult != null && _SelectedQueryResult.IsClearable;
        }

        /* Helpers */
        private static readonly IList<KeyValuePair<string, byte>> EmergencyExtendedQueriesOptions;
        private static readonly IList<KeyValuePair<string, byte>> EmergencyExtendedCommandsOptions;

        /// <summary>
        /// Builds the option lists once for the type. RefreshOptions hands these same list
        /// instances to every instance showing a device of type 1.
        /// </summary>
        static ECGExtendedQuerySettingsViewModel()
        {
            EmergencyExtendedQueriesOptions = new List<KeyValuePair<string, byte>>();
            GenerateEmergencyQueriesOptions();

            EmergencyExtendedCommandsOptions = new List<KeyValuePair<string, byte>>();
            GenerateEmergencyCommandsOptions();
        }
        
        private static void GenerateEmergencyQueriesOptions()
        {
            // Note 1: order is important here.
            var lEmergencyQueries = new EmergencyExtendedQueryCommand[] 
                        { EmergencyExtendedQueryCommand.QueryPhysicalSelectionStatus,
                            EmergencyExtendedQueryCommand.QueryPinNumberStatus,
                            EmergencyExtendedQueryCommand.QueryHardwareStatus,
                            EmergencyExtendedQueryCommand.QueryLampFailureStatus,
                            EmergencyExtendedQueryCommand.QueryBatteryDurationTestTimingAndDurationResult
                        };

            // The General entry (241) goes first, ahead of the enum list, so it is the default
            // selection; it runs the set that GetRelatedQueries returns. The remaining entries
            // keep the array's order and are labelled by ExtendedQueryHelper for device type 1.
            EmergencyExtendedQueriesOptions.Add(new KeyValuePair<string, byte>("General", (byte)241));
            foreach (var lQuery in lEmergencyQueries)
            {
                var lCommand = (byte)lQuery;
                string lQueryText = ExtendedQueryHelper.GetCommandText(1, lCommand);

                EmergencyExtendedQueriesOptions.Add(new KeyValuePair<string, byte>(lQueryText, lCommand));
            }
        }

        private static void GenerateEmergencyCommandsOptions()
        {
            // Note 1: order is important here.
            var lEmergencyCommands = new EmergencyExtendedQueryCommand[] 
                        { EmergencyExtendedQueryCommand.PerformFunctionTest,
                            EmergencyExtendedQueryCommand.QueryStoreTimingReferencePoint,
                            EmergencyExtendedQueryCommand.PerformDurationTest,
                            EmergencyExtendedQueryCommand.PerformDurationTestTimed,
                            EmergencyExtendedQueryCommand.ReturnRest,
                            EmergencyExtendedQueryCommand.SetLampFailureLine,
                            EmergencyExtendedQueryCommand.ResetFunctionTestDoneBit,
                            EmergencyExtendedQueryCommand.ResetDurationTestDoneBit,
                            EmergencyExtendedQueryCommand.ConformEmergencyMode,
                            EmergencyExtendedQueryCommand.ConformEmergencyLightingFunction
                        };

            // Entries keep the array's order, so PerformFunctionTest, listed first, becomes the
            // default SelectedCommand.
            foreach (var lCommand in lEmergencyCommands)
            {
                var lCommandCode = (byte)lCommand;
                string lCommandText = ExtendedQueryHelper.GetCommandText(1, lCommandCode);

                EmergencyExtendedCommandsOptions.Add(new KeyValuePair<string, byte>(lCommandText, lCommandCode));
            }
        }
    }
}
