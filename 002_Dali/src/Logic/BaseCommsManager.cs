using System;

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
    }
}
