using System;
using System.Collections.Generic;
using System.IO;
using System.ServiceModel;

namespace Obvilix.Common.Services
{
    /// <summary>
    /// LoadinManager.svc: consoles list the loadins installed on the server and download their
    /// files into the local loadin cache.
    /// </summary>
    [ServiceContract(Namespace = "Obvilix.Services.Loadins")]
    public interface ILoadinManagerContract
    {
        [OperationContract]
        List<LoadinDescription> GetInstalledLoadins();

        [OperationContract]
        List<LoadinFileInfo> GetLoadinFiles(LoadinDescription loadin, String twoLetterLanguage);

        [OperationContract]
        Stream DownloadLoadinFile(LoadinFileInfo fileInfo);
    }
}
