using System;
using System.Linq;
using System.ServiceModel;
using System.Text;
using Dali.Common;
using Dali.Data;
using DALIScheduler.Services.Contract;
using DALIUDPData;
using DrameDex;
using Lorsalix.App.Common;

namespace DALIScheduler.Services
{
    /// <summary>
    /// The IDALIControl web service, every version in one class (the operations of the versions
    /// are the same). Statuses come from what data collection keeps in the database, keyed by
    /// controller id as the controllers report them; commands go to the controller stored for the
    /// site and id. A command to a controller that is not stored, or can't be reached, is logged
    /// and dropped.
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single, ConcurrencyMode = ConcurrencyMode.Multiple)]
    public class DALIControl : IDALIControl, IDALIControl_V1_1, IDALIControl_V1_2, IDALIControl_V1_3
    {
        /// <summary>
        /// What StatusPoint.GetStatus answers for a point it does not know.
        /// </summary>
        private const ushort UnknownPointStatus = 256;

        /// <summary>
        /// What GetLastLuxLevelRead answers for a sensor whose lux level was never read (a read
        /// level is 0 to 65535).
        /// </summary>
        private const int UnknownLuxLevel = -1;

        private const int PointsPerLine = 64;

        private readonly LuxLevelPolling m_LuxLevels;

        public DALIControl(LuxLevelPolling luxLevels)
        {
            m_LuxLevels = luxLevels;
        }

        /// <summary>
        /// The DALI status of the ballast (addresses 64 and up are line B); 256 when unknown.
        /// </summary>
        public int GetPointStatus(int nSite, int nPanelID, byte nAddr)
        {
            return new StatusPoint().GetStatus(nPanelID, nAddr);
        }

        /// <summary>
        /// The status of the group with this id; 0 when unknown.
        /// </summary>
        public int GetGroupStatus(int nSite, int nPanelID, byte nAddr)
        {
            return new StatusGroup().GetStatus(nPanelID, nAddr);
        }

        /// <summary>
        /// 65535 when the controller is unknown.
        /// </summary>
        public int GetControllerErrorCount(int nSite, int nPanelID)
        {
            return new StatusController().GetErrorCount(nPanelID);
        }

        /// <summary>
        /// Sends the command to the DALI group (0 to 15). No line is named, so it goes out on
        /// loop 0, the socket's default.
        /// </summary>
        public void SendDaliCommand(int nSite, int nPanelID, byte nGroupID, bool IndirectDali, byte btCommand)
        {
            SendDali(nSite, nPanelID, 0, DaliSocket.AT_GROUP, nGroupID, !IndirectDali, btCommand);
        }

        /// <summary>
        /// The message is a controller request ("$" id(3) ... "00*") that names its controller
        /// in its id, as the trace toggle does; like that one it goes as a UDP datagram to the
        /// controller's port 1235.
        /// </summary>
        public void SendToLineController(int nSite, string message)
        {
            int controllerId;
            if (!DaliFormatHelper.TryParseControllerIdFromCommand(message, out controllerId))
            {
                DaliLogger.Warn("The web service dropped a message that names no controller: " + message);
                return;
            }

            ControllerInfo controller = FindController(nSite, controllerId);
            if (controller == null)
            {
                return;
            }

            try
            {
                DaliUDP.Send(message, controller.IPAddress);
            }
            catch (DaliException ex)
            {
                DaliLogger.Error(string.Format("The web service can't send to controller {0} of site {1}.", controllerId, nSite), ex);
            }
        }

        /// <summary>
        /// The status of every ballast address of the controller, as GetPointStatus gives it:
        /// entries 0 to 63 are line A, 64 to 127 line B.
        /// </summary>
        public UInt16[] GetControllersPointStatus(int nSite, int nPanelID)
        {
            return ReadPointStatus(nPanelID, 0, 2 * PointsPerLine);
        }

        /// <summary>
        /// The statuses GetControllersPointStatus gives, of line A (lineType 0) or B (1), or of
        /// both for any other value, each as 4 hex digits in address order: "0004" is status 4,
        /// "0100" unknown.
        /// </summary>
        public String GetControllersPointStatusFormatted(int siteId, int controllerId, byte lineType)
        {
            bool oneLine = lineType == (byte)DaliLine.A || lineType == (byte)DaliLine.B;
            UInt16[] status = oneLine
                ? ReadPointStatus(controllerId, lineType * PointsPerLine, PointsPerLine)
                : ReadPointStatus(controllerId, 0, 2 * PointsPerLine);

            var text = new StringBuilder(4 * status.Length);
            foreach (UInt16 entry in status)
            {
                text.Append(entry.ToString("X4"));
            }
            return text.ToString();
        }

        public void SendDaliCommandToPoint(int siteId, int controllerId, byte pointAddress, byte lineType, bool isIndirectCommand, byte command)
        {
            SendDali(siteId, controllerId, lineType, DaliSocket.AT_BALLAST, pointAddress, !isIndirectCommand, command);
        }

        /// <summary>
        /// The level the lux level polling last read from the sensor; -1 when it read none.
        /// </summary>
        public int GetLastLuxLevelRead(int siteId, int controllerId, byte pointAddress, byte lineType)
        {
            return m_LuxLevels.GetLastLuxLevel(siteId, controllerId, lineType, pointAddress) ?? UnknownLuxLevel;
        }

        /// <summary>
        /// Entries first to first + count - 1 of the controller's 128 ballast addresses.
        /// </summary>
        private static UInt16[] ReadPointStatus(int controllerId, int first, int count)
        {
            UInt16[] status = Enumerable.Repeat(UnknownPointStatus, count).ToArray();
            foreach (Point point in Point.FindByControllerId(controllerId))
            {
                int index = point.FittingId - first;
                if (!point.IsExtended && point.Address >= 0 && point.Address < PointsPerLine && index >= 0 && index < count)
                {
                    status[index] = point.DALIStatus.HasValue ? (UInt16)point.DALIStatus.Value : UnknownPointStatus;
                }
            }
            return status;
        }

        /// <summary>
        /// One DALI frame (DaliSocket.DaliSend) on the line (the socket's Loop) of the controller.
        /// </summary>
        private static void SendDali(int siteId, int controllerId, byte line, byte addressType, byte address, bool direct, byte command)
        {
            ControllerInfo controller = FindController(siteId, controllerId);
            if (controller == null)
            {
                return;
            }

            var socket = new DaliSocket();
            socket.IPAddress = controller.IPAddress;
            socket.Loop = line;
            if (!socket.Open())
            {
                DaliLogger.Warn(string.Format("The web service can't reach controller {0} of site {1}.", controllerId, siteId));
                return;
            }

            try
            {
                byte[] reply;
                if (socket.DaliSend(addressType, address, direct, command, out reply) == 0)
                {
                    DaliLogger.Warn(string.Format("Controller {0} of site {1} did not answer a DALI command.", controllerId, siteId));
                }
            }
            finally
            {
                socket.Close();
            }
        }

        /// <summary>
        /// The controller with a stored IP address, or null (logged).
        /// </summary>
        private static ControllerInfo FindController(int siteId, int controllerId)
        {
            ControllerInfo controller = ControllerInfo.FindById(siteId, controllerId);
            if (controller == null || string.IsNullOrEmpty(controller.IPAddress))
            {
                DaliLogger.Warn(string.Format("The web service knows no controller {0} of site {1}.", controllerId, siteId));
                return null;
            }
            return controller;
        }
    }
}
