/*
 * Pushes a ballast's settings to one DALI control gear. Write first checks that the device
 * answers. Then, for each setting that differs from the stored copy, or for all of them when no
 * copy is given, it calls StoreConfiguration. That method loads the value into the data transfer
 * register and then sends the store command to the device's short address. Busy state comes from
 * BaseCommsManager, and progress from a ProgressStatus created on first read.
 */
using System;
using System.Windows.Input;

using Lorsalix.App.Common;

using Dali.Common;
using Dali.LineControllerPrime;
using Dali.Data;
using DrameDex;
using System.Threading;

namespace Dali.Logic
{
    public class ECGManager : BaseCommsManager, IProgressTrackable
    {
        #region feature - IProgressTrackable
        IProgressStatus _CurrentProgressStatus;
        public IProgressStatus CurrentProgressStatus
        {
            get
            {
                if (_CurrentProgressStatus == null)
                    _CurrentProgressStatus = new ProgressStatus();

                return _CurrentProgressStatus;
            }
            set
            {
                _CurrentProgressStatus = value;
            }
        }

        /// <summary>
        /// Returns null, so no stop action is offered for this manager's work.
        /// </summary>
        public ICommand StopTaskCommand { get { return null; } }
        #endregion

        /// <summary>
        /// Explicit implementation that exposes the inherited busy flag to progress tracking.
        /// </summary>
        bool IProgressTrackable.IsBusy
        {
            get { return base.IsBusy; }
        }


        /// <summary>
        /// Returns true for an offline device without sending anything, and throws DaliException
        /// when the query gets no response. If any store throws, it logs and returns false;
        /// otherwise it returns true. Settings are written in order and the first failure stops the
        /// rest, so a false result can leave the device partly updated.
        /// </summary>
        public bool Write(Point device, BMBallast ballast, BMBallast ballastInDb = null)
        {
            if (device == null) throw new ArgumentNullException("device");
            if (ballast == null) throw new ArgumentNullException("ballast");
            if (device.IsOffline) return true;

            byte[] modelBytes;
            // The query runs outside the try, so its own exceptions reach the caller.
            DaliQueryResult res = QueryHelper.QueryBallast((byte)device.Address, out modelBytes);

            // Anything but a response means no device answers at this address.
            if (res != DaliQueryResult.ResponseReceived)
                throw new DaliException(string.Format("Failed to sync '{0}': device not found.", device.Code), true);

            // === update ballast
            try
            {
                // With no stored copy, all 22 settings are written; with one, only those that
                // differ, e.g. a changed fade time alone sends one pair of commands.
                if (ballastInDb == null || ballast.FadeTime != ballastInDb.FadeTime)
                    StoreConfiguration((byte)device.Address,
                        (byte)device.Line,
                        (byte)AddressType.SingleShortAddress,
                        (byte)TerminalAction.FadeTime,
                        ballast.FadeTime);

                if (ballastInDb == null || ballast.FadeRate != ballastInDb.FadeRate)
                    StoreConfiguration((byte)device.Address,
                        (byte)device.Line,
                        (byte)AddressType.SingleShortAddress,
                        (byte)TerminalAction.FadeRate,
                        ballast.FadeRate);

                if (ballastInDb == null || ballast.SystemFail.Value != ballastInDb.SystemFail.Value)
                    StoreConfiguration((byte)device.Address,
                        (byte)device.Line,
                        (byte)AddressType.SingleShortAddress,
                        (byte)TerminalAction.SystemFailureLevel,
                        ballast.SystemFail.Value);

                if (ballastInDb == null || ballast.PowerOnLevel.Value != ballastInDb.PowerOnLevel.Value)
                    StoreConfiguration((byte)device.Address,
                        (byte)device.Line,
                        (byte)AddressType.SingleShortAddress,
                        (byte)TerminalAction.PowerOnLevel,
                        ballast.PowerOnLevel.Value);

                if (ballastInDb == null || ballast.Maximum.Value != ballastInDb.Maximum.Value)
                    StoreConfiguration((byte)device.Address,
                        (byte)device.Line,
                        (byte)AddressType.SingleShortAddress,
                        (byte)TerminalAction.MaximumLevel,
                        ballast.Maximum.Value);

                if (ballastInDb == null || ballast.Minimum.Value != ballastInDb.Minimum.Value)
                    StoreConfiguration((byte)device.Address,
                        (byte)device.Line,
                        (byte)AddressType.SingleShortAddress,
                        (byte)TerminalAction.MinimumLevel,
                        ballast.Minimum.Value);


                // Scene i is stored with command SceneLevels + i, e.g. scene 3 uses SceneLevels +
                // 3. Both ballasts need at least 16 scenes, or the index throws and Write returns
                // false.
                for (int i = 0; i < 16; i++)
                {
                    if (ballastInDb == null || ballast.Scenes[i].Value != ballastInDb.Scenes[i].Value)
                        StoreConfiguration((byte)device.Address,
                            (byte)device.Line,
                            (byte)AddressType.SingleShortAddress,
                            (byte)(TerminalAction.SceneLevels + i),
                            ballast.Scenes[i].Value);
                }
            }
            catch (Exception ex)
            {
                DaliLogger.Error(string.Format("Failed to sync '{0}'. (unknown error)", device.Code), ex);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Selects the line, loads the value into the data transfer register, then sends the
        /// command that stores it, so swapping the two sends would store whatever the register held
        /// before. It always returns true, and failures surface only as exceptions. The 10 ms pause
        /// per call adds at least 220 ms to a full 22-setting write.
        /// </summary>
        protected bool StoreConfiguration(byte targetAddress, byte line, byte targetType, byte command, byte value)
        {
            QueryHelper.UpdateLine((DaliLine)line);

            QueryHelper.Send((byte)DaliAddressType.Special, DaliSocket.CMD_DATA_TRANSFER_REGISTER, true, value, false);
            //Intentionally omit the repeat - as this can cause command conflicts with ECG command repeating
            QueryHelper.Send(targetType, targetAddress, false, command, false);

            Thread.Sleep(10);

            return true;
        }
    }
}
