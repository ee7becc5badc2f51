using System.ServiceModel;

namespace Obvilix.CoreWorkstation
{
    public enum EProductInstallationServiceResult
    {
        InstallerAsyncCallFailed    = -7400330,
        InstallerSyncCallFailed     = -7400110,
        InstallerSyncCallSucceeded  = 0
    }

    /// <summary>
    /// Product Installation Service Methods.
    /// </summary>
    [ServiceContract(Name = "ProductInstallationService", Namespace = "")]
    public interface IProductInstallationService : IObvilixWorkstationService
    {
        /// <summary>
        /// Installs a product synchronously on the Workstation.
        /// </summary>
        /// <remarks> Use this method to install a product on the Workstation and wait for the installation to complete or timeout.</remarks>
        /// <param name="filePath">Path of the MSI file to use for installation (can be UNC path).</param>
        /// <param name="commandLineOptions">Install command options.</param>
        /// <returns>
        /// EProductInstallationServiceResult. Indicates the result of the install operation.
        /// If the value returned matches one of the enum constant values, the string constant has the values below:
        /// <code>InstallerSyncCallFailed = -7400110</code>
        /// <code>InstallerSyncCallSucceeded = 0</code>
        /// </returns>
        [OperationContract]
        int InstallSync(string filePath, string commandLineOptions);

        /// <summary>
        /// Installs a product asynchronously on the Workstation.
        /// </summary>
        /// <remarks> Use this method to install a product on the Workstation and return immediately. Monitor the progress of the installation using the returned token.</remarks>
        /// <param name="filePath">Path of the MSI file to use for installation (can be UNC path).</param>
        /// <param name="commandLineOptions">Install command options.</param>
        /// <returns>
        /// EProductInstallationServiceResult. Indicates the result of the install operation.
        /// If the value returned matches one of the enum constant values, the string constant has the values below:
        /// <code>InstallerAsyncCallFailed = -7400330</code>
        /// <code>InstallerAsyncCallSucceeded = Token</code>
        /// </returns>
        [OperationContract]
        int InstallAsync(string filePath, string commandLineOptions);

        /// <summary>
        /// Uninstalls a product synchronously from the Workstation.
        /// </summary>
        /// <remarks> Use this method to uninstall a product from the Workstation and wait for the installation to complete or timeout. The method returns timeout if the installation does not complete within the specified timeout period. Note that this method requires that you have the installation file on the Workstation.</remarks>
        /// <param name="filePath">Path of the MSI file to use for uninstallation.</param>
        /// <param name="commandLineOptions">Uninstall command options.</param>
        /// <returns>
        /// EProductInstallationServiceResult. Indicates the result of the uninstall operation.
        /// If the value returned matches one of the enum constant values, the string constant has the values below:
        /// <code>InstallerSyncCallFailed = -7400110</code>
        /// <code>InstallerSyncCallSucceeded = 0</code>
        /// </returns>
        [OperationContract]
        int UninstallSync(string filePath, string commandLineOptions);

        /// <summary>
        /// Uninstalls a product asynchronously from the Workstation.
        /// </summary>
        /// <remarks> Use this method to uninstall a product from the Workstation and return immediately. Monitor the progress of the uninstallation using the returned token. Note that this method requires that you have the installation file on the Workstation.</remarks>
        /// <param name="filePath">Path of the MSI file to use for uninstallation.</param>
        /// <param name="commandLineOptions">Uninstall command options.</param>
        /// <returns>
        /// EProductInstallationServiceResult. Indicates the result of the uninstall operation.
        /// If the value returned matches one of the enum constant values, the string constant has the values below:
        /// <code>InstallerAsyncCallFailed = -7400330</code>
        /// <code>InstallerAsyncCallSucceeded = Token</code>
        /// </returns>
        [OperationContract]
        int UninstallAsync(string filePath, string commandLineOptions);

        /// <summary>
        /// Uninstalls a product synchronously from the Workstation based on its product name.
        /// </summary>
        /// <remarks> Use this method to uninstall a product from the Workstation, specifying the name of the product to uninstall. The method returns timeout, if the installation does not complete within the specified timeout period.</remarks>
        /// <param name="productName">Name of the product to uninstall.</param>
        /// <returns>
        /// EProductInstallationServiceResult. Indicates the result of the uninstall operation.
        /// If the value returned matches one of the enum constant values, the string constant has the values below:
        /// <code>InstallerSyncCallFailed = -7400110</code>
        /// <code>InstallerSyncCallSucceeded = 0</code>
        /// </returns>
        [OperationContract]
        int UninstallByNameSync(string productName);

        /// <summary>
        /// Uninstalls a product asynchronously from the Workstation based on its product name.
        /// </summary>
        /// <remarks> Use this method to uninstall a product from the Workstation, specifying the name of the product to uninstall. Monitor the progress of the uninstallation using the returned token. This method returns immediately.</remarks>
        /// <param name="productName">Name of the product to uninstall.</param>
        /// <returns>
        /// EProductInstallationServiceResult. Indicates the result of the uninstall operation.
        /// If the value returned matches one of the enum constant values, the string constant has the values below:
        /// <code>InstallerAsyncCallFailed = -7400330</code>
        /// <code>InstallerAsyncCallSucceeded = Token</code>
        /// </returns>
        [OperationContract]
        int UninstallByNameAsync(string productName);
    }
}
