/*
 * Declares the first version of the web service contract, which queries and commands DALI lighting
 * controllers by site and panel and uses XML serialization. It also defines the RecoverAction
 * codes that tell the service control manager what to do when the service fails; the installer
 * uses RecoverAction.Restart.
 */
using System;
using System.ServiceModel;
using Lorsalix.App.WebService.Attributes;

namespace DALIScheduler
{
    #region Contract
    [ServiceContract(Name = "IDALIControl", Namespace = "http://DALIcontrol/lighting")]
    [XmlSerializerFormat]
    [RequiredParametersBehavior]
    public interface IDALIControl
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
    }
    #endregion

    /// <summary>
    /// The action that the SCM should perform on a failure
    /// </summary>
    public enum RecoverAction
    {
        None = 0,
        Restart = 1,
        Reboot = 2,
        RunCommand = 3
    }

}
