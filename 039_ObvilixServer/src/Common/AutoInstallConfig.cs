namespace Obvilix.Server.Common
{
    /// <summary>
    /// Folders UpdateManager takes installers from, and moves failed ones to.
    /// </summary>
    public class AutoInstallConfig : ServerConfigXmlBase
    {
        public AutoInstallConfig()
        {
            AutoInstallDirectoryPath = ServerConstants.ServerConfigPath + ServerConstants.AutoInstallDirName;
            AutoInstallErrorDirectoryPath = ServerConstants.ServerConfigPath + ServerConstants.AutoInstallErrorDirName;
        }

        public string AutoInstallDirectoryPath { get; set; }
        public string AutoInstallErrorDirectoryPath { get; set; }
    }
}
