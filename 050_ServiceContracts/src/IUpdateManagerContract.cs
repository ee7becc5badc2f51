using System.Collections.Generic;
using System.Runtime.Serialization;
using System.ServiceModel;

namespace Obvilix.Common.Services
{
    /// <summary>
    /// UpdateManager.svc: the installers UpdateManager found in the auto-install folder, which a
    /// console starts and follows.
    /// </summary>
    [ServiceContract(Namespace = "Obvilix.Services.UpdateManager")]
    public interface IUpdateManagerContract
    {
        [OperationContract]
        List<UpdateManagerProduct> GetProducts();

        [OperationContract]
        void InstallProduct(UpdateManagerProduct product);

        [OperationContract]
        InstallationStatus GetInstallStatus(UpdateManagerProduct product);
    }

    /// <summary>
    /// One installer file. Equal by value, because a console hands back a copy of the product it
    /// was given and the server looks it up.
    /// </summary>
    [DataContract]
    public class UpdateManagerProduct
    {
        [DataMember] public string Name { get; set; }
        [DataMember] public string Version { get; set; }
        [DataMember] public string Filepath { get; set; }

        public override bool Equals(object obj)
        {
            UpdateManagerProduct other = obj as UpdateManagerProduct;
            return other != null && Name == other.Name && Version == other.Version && Filepath == other.Filepath;
        }

        public override int GetHashCode()
        {
            return (Filepath ?? string.Empty).GetHashCode();
        }
    }

    [DataContract]
    public enum InstallationStatus
    {
        [EnumMember] Ready,
        [EnumMember] Installing,
        [EnumMember] Success,
        [EnumMember] Error,
        [EnumMember] ISErrorRegisteringInstaller,
    }
}
