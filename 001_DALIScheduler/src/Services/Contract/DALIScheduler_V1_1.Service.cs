/*
 * Extends the original IDALIControl contract under a newer namespace. It inherits the six original
 * operations and adds a formatted point-status query and a command sent to a single point by
 * address and line type.
 */
using System;
using System.ServiceModel;
using DALIScheduler;
using Lorsalix.App.WebService.Attributes;

namespace DALIScheduler.Services.Contract
{
    [ServiceContract(Name = "IDALIControl", Namespace = "http://DALIcontrol/lighting/2014/10")]
    [XmlSerializerFormat]
    [RequiredParametersBehavior]
    public interface IDALIControl_V1_1 : IDALIControl
    {
        [OperationContract]
        String GetControllersPointStatusFormatted(int siteId, int controllerId, byte lineType);

        [OperationContract]
        void SendDaliCommandToPoint(int siteId, int controllerId, byte pointAddress, byte lineType, bool isIndirectCommand, byte command);
    }
}
