/*
 * Declares a later version of the same IDALIControl service contract under its own XML namespace.
 * Rather than inheriting them, it repeats the six original operations and the two added in
 * IDALIControl_V1_1. It also adds GetLastLuxLevelRead, which reads the last light level for a
 * point given by site, controller, point address and line type.
 */
using System;
using System.ServiceModel;
using Lorsalix.App.WebService.Attributes;

namespace DALIScheduler.Services.Contract
{
    [ServiceContract(Name = "IDALIControl", Namespace = "http://DALIcontrol/lighting/2015/04")]
    [XmlSerializerFormat]
    [RequiredParametersBehavior]
    public interface IDALIControl_V1_3
    {
        [OperationContract]
        int GetPointStatus(int nSite, int nPanelID, byte nAddr);
        [OperationContract]
        int GetGroupStatus(int nSite, int nPanelID, byte nAddr);
        [OperationContract]
        int GetControllerErrorCount(int nSite, int nPanelID);
        [OperationContract]
        void SendDaliCommand(int nSite, int nPanelID, byte nGroupID, bool IndirectDali, byte btCommand);
        [OperationContract]
        void SendToLineController(int nSite, string message);
        [OperationContract]
        UInt16[] GetControllersPointStatus(int nSite, int nPanelID);
        [OperationContract]
        String GetControllersPointStatusFormatted(int siteId, int controllerId, byte lineType);

        [OperationContract]
        void SendDaliCommandToPoint(int siteId, int controllerId, byte pointAddress, byte lineType, bool isIndirectCommand, byte command);

        [OperationContract]
        int GetLastLuxLevelRead(int siteId, int controllerId, byte pointAddress, byte lineType);
    }
}
