/*
 * Declares another version of the IDALIControl contract in its own namespace. It lists the six
 * original operations and the two point-level ones itself instead of inheriting from IDALIControl.
 * The result is the same eight operations that IDALIControl_V1_1 reaches through inheritance,
 * declared as one flat set.
 */
using System;
using System.ServiceModel;
using DALIScheduler;
using Lorsalix.App.WebService.Attributes;

namespace DALIScheduler.Services.Contract
{   
    [ServiceContract(Name = "IDALIControl", Namespace = "http://DALIcontrol/lighting/2014/12")]
    [XmlSerializerFormat]
    [RequiredParametersBehavior]
    public interface IDALIControl_V1_2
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
    }
    
}
