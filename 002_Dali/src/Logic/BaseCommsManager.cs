using System;
using System.Collections.Generic;
using System.Linq;

using Lorsalix.App.Common;

using Dali.Common;
using Dali.Data;
using RenleLio;

namespace Dali.Logic
{
    /// <summary>
    /// The controller, line and comms a device manager works through: UpdateSource builds the
    /// DaliQueryHelper over the comms and puts it on the line.
    /// </summary>
    public class BaseCommsManager : ICommsManager
    {
        public ControllerInfo Controller { get; protected set; }

        public DaliLine Line { get; protected set; }

        public Comms CommsInterface { get; protected set; }

        public DaliQueryHelper QueryHelper { get; protected set; }

        /// <summary>
        /// Set while the manager talks to a device.
        /// </summary>
        public bool IsBusy { get; protected set; }

        public void StartUpdateSource(ControllerInfo controller, DaliLine line)
        {
            StartUpdateSource(controller, line, DaliHelper.GetComms(controller, line));
        }

        /// <summary>
        /// As UpdateSource, with a failure only logged.
        /// </summary>
        public void StartUpdateSource(ControllerInfo controller, DaliLine line, Comms commsInterface)
        {
            if (!UpdateSource(controller, line, commsInterface))
            {
                DaliLogger.Warn(string.Format("No comms to line {0} of controller {1}.", line, controller == null ? null : (int?)controller.ControllerId));
            }
        }

        /// <summary>
        /// False when the comms has no socket to the controller.
        /// </summary>
        public bool UpdateSource(ControllerInfo controller, DaliLine line, Comms commsInterface)
        {
            Controller = controller;
            Line = line;
            CommsInterface = commsInterface;
            QueryHelper = new DaliQueryHelper(commsInterface);
            return QueryHelper.UpdateLine(line);
        }

        public bool UpdateSource(ControllerInfo controller, DaliLine line)
        {
            return UpdateSource(controller, line, DaliHelper.GetComms(controller, line));
        }

        /// <summary>
        /// Reads the settings of each of the device's items (its switches or sensors) from its
        /// memory bank, firstBank + index; false when the device does not answer.
        /// </summary>
        internal bool ReadSettings<T>(Point device, IList<T> items, ECDSettingsMemory<T> memory, byte firstBank, string kind,
                                      IProgressStatus progress, Action<T> decoded)
        {
            if (device == null) throw new ArgumentNullException("device");

            IsBusy = true;
            try
            {
                QueryHelper.UpdateLine(device.LineType);
                QueryHelper.EnsureConnectivity();
                for (int i = 0; i < items.Count; i++)
                {
                    progress.Update(string.Format("Reading {0} {1}..", kind, i + 1), 100 * i / items.Count);
                    byte[] bytes = CommsInterface.ReadMemory((byte)device.Address, (byte)(firstBank + i), 0, memory.Length);
                    if (bytes == null)
                    {
                        DaliLogger.Warn(string.Format("The {0} {1} of '{2}' did not answer.", kind, i + 1, device.Code));
                        return false;
                    }
                    memory.Decode(bytes, items[i]);
                    decoded(items[i]);
                }
                return true;
            }
            finally
            {
                IsBusy = false;
            }
        }

        /// <summary>
        /// Writes the settings of the items that differ from the original's (all of them when
        /// originals is null) to their memory banks. Offline devices are skipped and count as
        /// success.
        /// </summary>
        internal bool WriteSettings<T>(Point device, IList<T> items, IList<T> originals, ECDSettingsMemory<T> memory, byte firstBank,
                                       string kind, IProgressStatus progress, Action<T> encoding)
        {
            if (device == null) throw new ArgumentNullException("device");
            if (device.IsOffline) return true;

            IsBusy = true;
            try
            {
                QueryHelper.UpdateLine(device.LineType);
                QueryHelper.EnsureConnectivity();
                for (int i = 0; i < items.Count; i++)
                {
                    encoding(items[i]);
                    byte[] bytes = memory.Encode(items[i]);
                    if (originals != null && i < originals.Count && bytes.SequenceEqual(memory.Encode(originals[i])))
                        continue;

                    progress.Update(string.Format("Writing {0} {1}..", kind, i + 1), 100 * i / items.Count);
                    if (!CommsInterface.WriteMemory((byte)device.Address, (byte)(firstBank + i), 0, bytes))
                    {
                        DaliLogger.Warn(string.Format("Failed to write {0} {1} of '{2}'.", kind, i + 1, device.Code));
                        return false;
                    }
                }
                return true;
            }
            finally
            {
                IsBusy = false;
            }
        }
    }
}
