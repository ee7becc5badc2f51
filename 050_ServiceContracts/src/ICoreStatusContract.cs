using System.IO;
using System.ServiceModel;
using System.ServiceModel.Web;

namespace Obvilix.Common.Services
{
    /// <summary>
    /// CoreStatus.svc: the server's state, readable without security (and as an HTML page).
    /// </summary>
    [ServiceContract(Namespace = "Obvilix.Services.CoreStatus")]
    public interface ICoreStatusContract
    {
        [OperationContract]
        CoreStatus Retrieve();

        [OperationContract]
        [WebGet]
        Stream WebStatus();
    }
}
