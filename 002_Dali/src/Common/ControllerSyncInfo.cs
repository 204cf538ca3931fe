/*
 * Tracks one controller synchronisation for data binding: what the user chose to include, which
 * lines take part, how far the run has got and how it ended. Every property raises change
 * notifications through BasePropertyAwareObject. The five Include flags feed the SyncSummary text,
 * and LinesIncluded feeds LineSummary. Those setters re-announce their summary on every
 * assignment, even when the value is unchanged. Completed, Success and WarningDetails together
 * decide ResultState, and the Success and WarningDetails setters announce ResultState as well.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Lorsalix.App.Common;

namespace Dali.Common
{
    /// <summary>
    /// Containing synchronisation information during controller synchronisation activity.
    /// </summary>
    public class ControllerSyncInfo : BasePropertyAwareObject
    {
        /// <summary>
        /// The controller being synchronised; as with the other backing fields, its setter raises a
        /// notification only when the new reference differs.
        /// </summary>
        private Data.ControllerInfo _Controller;
        private bool _IncludeController;
        private bool _IncludeECG;
        private bool _IncludeECD;
        private bool _IncludeControllerLocation;
        private bool _IncludeDeviceType;

        /// <summary>
        /// Lines taking part in the sync; read by LineSummary, which treats null the same as an
        /// empty list.
        /// </summary>
        private IList<DaliLine> _LinesIncluded;
        private IProgressStatus _CurrentProgressStatus;
        private bool _IsProgressing;
        private bool _Completed;
        /// <summary>
        /// Warnings gathered during the sync; a non-empty list turns a completed, successful sync
        /// into ResultState Warning.
        /// </summary>
        private IList<SyncErrorInfo> _WarningDetails;
        private bool _Success;

        public Data.ControllerInfo Controller
        {
            get { return _Controller; }
            set
            {
                if (_Controller != value)
                {
                    _Controller = value;
                    SendPropertyChanged(() => Controller);
                }
            }
        }

        public bool IncludeController
        {
            get { return _IncludeController; }
            set
            {
                if (_IncludeController != value)
                {
                    _IncludeController = value;
                    SendPropertyChanged(() => IncludeController);
                }

                // Raised outside the change check, so SyncSummary is re-announced even when the
                // same value is assigned again.
                SendPropertyChanged(() => SyncSummary);
            }
        }

        public bool IncludeECG
        {
            get { return _IncludeECG; }
            set
            {
                if (_IncludeECG != value)
                {
                    _IncludeECG = value;
                    SendPropertyChanged(() => IncludeECG);
                }

                SendPropertyChanged(() => SyncSummary);
            }
        }

        public bool IncludeECD
        {
            get { return _IncludeECD; }
            set
            {
                if (_IncludeECD != value)
                {
                    _IncludeECD = value;
                    SendPropertyChanged(() => IncludeECD);
                }

                SendPropertyChanged(() => SyncSummary);
            }
        }

        public bool IncludeControllerLocation
        {
            get { return _IncludeControllerLocation; }
            set
            {
                if (_IncludeControllerLocation != value)
                {
                    _IncludeControllerLocation = value;
                    SendPropertyChanged(() => IncludeControllerLocation);
                }

                SendPropertyChanged(() => SyncSummary);
            }
        }

        public bool IncludeDeviceType
        {
            get { return _IncludeDeviceType; }
            set
            {
                if (_IncludeDeviceType != value)
                {
                    _IncludeDeviceType = value;
                    SendPropertyChanged(() => IncludeDeviceType);
                }

                SendPropertyChanged(() => SyncSummary);
            }
        }

        public IList<DaliLine> LinesIncluded
        {
            get { return _LinesIncluded; }
            set
            {
                if (_LinesIncluded != value)
                {
                    _LinesIncluded = value;
                    SendPropertyChanged(() => LinesIncluded);
                }

                // Raised on every assignment, so assigning the same list instance again after
                // changing its contents in place still refreshes a bound LineSummary.
                SendPropertyChanged(() => LineSummary);
            }
        }

        public IProgressStatus CurrentProgressStatus
        {
            get { return _CurrentProgressStatus; }
            set
            {
                if (_CurrentProgressStatus != value)
                {
                    _CurrentProgressStatus = value;
                    SendPropertyChanged(() => CurrentProgressStatus);
                }
            }
        }

        public bool IsProgressing
        {
            get
            {
                return _IsProgressing;
            }

            set
            {
                if (_IsProgressing != value)
                {
                    _IsProgressing = value;
                    SendPropertyChanged(() => IsProgressing);
                }
            }
        }

        public bool Completed
        {
            get { return _Completed; }
            set
            {
                if (_Completed != value)
                {
                    _Completed = value;
                    SendPropertyChanged(() => Completed);
                }
            }
        }

        public IList<SyncErrorInfo> WarningDetails
        {
            get { return _WarningDetails; }
            set
            {
                if (_WarningDetails != value)
                {
                    _WarningDetails = value;
                    SendPropertyChanged(() => WarningDetails);
                    // IsErrorDetailsAvailable and ResultState both read _WarningDetails, so they
                    // are announced together with it.
                    SendPropertyChanged(() => IsErrorDetailsAvailable);
                    SendPropertyChanged(() => ResultState);
                }
            }
        }

        public bool IsErrorDetailsAvailable
        {
            get
            {
                // A null list and an empty list both count as having no details.
                return (_WarningDetails != null) && _WarningDetails.Any();
            }
        }

        public bool IsCancellable
        {
            get
            {
                // True only while the sync is neither running nor completed.
                return (!IsProgressing) && (!Completed);
            }
        }

        public bool Success
        {
            get { return _Success; }
            set
            {
                if (_Success != value)
                {
                    _Success = value;
                    SendPropertyChanged(() => Success);
                }

                // Re-announced on every assignment, because ResultState depends on _Success.
                SendPropertyChanged(() => ResultState);
            }
        }

        public ControllerSyncInfoResult ResultState
        {
            get
            {
                // Only check Error and Warning status if Sync process has already completed.
                if (!_Completed)
                {
                    // The checks run in a fixed order: not completed wins over everything, then
                    // failure, then warnings. For example, Completed true, Success false and two
                    // warnings gives Failed, not Warning.
                    return ControllerSyncInfoResult.NotAvailable;
                }

                if (!_Success)
                {
                    return ControllerSyncInfoResult.Failed;
                }

                // Completed with success gives Warning if at least one warning exists, otherwise
                // Success.
                return ((_WarningDetails != null) && _WarningDetails.Any()) ? ControllerSyncInfoResult.Warning : ControllerSyncInfoResult.Success;
            }
        }

        public string SyncSummary
        {
            get
            {
                // When all five flags are set, the word "All" replaces the full list.
                if (_IncludeController && _IncludeECD && _IncludeECG && _IncludeControllerLocation && _IncludeDeviceType)
                {
                    return "All";
                }

                // Selected parts are appended in a fixed order, Controller, ECD, ECG, Location,
                // Type, each followed by " + ", whatever order the flags were set in.
                var summary = new StringBuilder();

                if (_IncludeController)
                {
                    summary.Append("Controller + ");
                }

                if (_IncludeECD)
                {
                    summary.Append("ECD + ");
                }

                if (_IncludeECG)
                {
                    summary.Append("ECG + ");
                }

                if (_IncludeControllerLocation)
                {
                    summary.Append("Location + ");
                }

                if (_IncludeDeviceType)
                {
                    summary.Append("Type + ");
                }

                // Remove the tailing " + ".
                if (summary.Length > 0)
                {
                    // Strips the last three characters, the final " + ". For example, Controller
                    // and ECG selected builds "Controller + ECG + " and returns "Controller +
                    // ECG". With nothing selected the length is 0, nothing is removed and an empty
                    // string is returned.
                    summary.Remove(summary.Length - 3, 3);
                }

                return summary.ToString();
            }
        }

        public string LineSummary
        {
            get
            {
                // Returning early on null or empty ensures the Remove below always has at least
                // one trailing " + " to strip.
                if ((_LinesIncluded == null) || !_LinesIncluded.Any())
                {
                    return string.Empty;
                }

                var sb = new StringBuilder();

                foreach (DaliLine line in _LinesIncluded)
                {
                    // Append(object) writes each line's ToString text, so lines A and B produce "A
                    // + B" once the last separator is removed.
                    sb.Append(line);
                    sb.Append(" + ");
                }

                sb = sb.Remove(sb.Length - 3, 3);

                return sb.ToString();
            }
        }
    }
}
