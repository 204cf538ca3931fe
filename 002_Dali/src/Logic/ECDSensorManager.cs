using Lorsalix.App.Common;

using Dali.Common;
using Dali.Data;
using RenleLio;

namespace Dali.Logic
{
    /// <summary>
    /// Reads from a sensor ECD on one line of a controller, through the comms given to
    /// StartUpdateSource.
    /// </summary>
    public class ECDSensorManager
    {
        private ControllerInfo _Controller;
        private DaliLine _Line;
        private Comms _Comms;

        /// <summary>
        /// The line selects the Loop of the comms' socket; the controller names the reads in the
        /// log.
        /// </summary>
        public void StartUpdateSource(ControllerInfo controller, DaliLine line, Comms commsInterface)
        {
            _Controller = controller;
            _Line = line;
            _Comms = commsInterface;
        }

        /// <summary>
        /// The lux level the sensor at this address measures (Comms.QueryLuxLevel); null, and a
        /// warning in the log, when it does not answer.
        /// </summary>
        public int? ReadLux(byte address)
        {
            _Comms.m_DaliSkt.Loop = (byte)_Line;
            int? lux = _Comms.QueryLuxLevel(address);
            if (!lux.HasValue)
            {
                DaliLogger.Warn(string.Format("The sensor {0} on line {1} of controller {2} did not answer its lux level.",
                    address, _Line, _Controller.ControllerId));
            }
            return lux;
        }
    }
}
