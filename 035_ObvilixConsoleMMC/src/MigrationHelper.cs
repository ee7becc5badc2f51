using System;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using Obvilix.Console.Common;
using Obvilix.Console.SDK;

namespace Obvilix.Console.MMC
{
    /// <summary>
    /// Upgrade from Obvilix Core 2.4: setup leaves each product's saved tasks in the server's
    /// Upgrade folder as "&lt;product id&gt;.dat" (see CoreServiceHost.RestoreFCC24Tasks). The Power
    /// Save file names the 2.4 assemblies; it is read through UpgradeTaskDeserializationBinder and
    /// written back with the types of this version, so the core can read the tasks.
    /// </summary>
    class MigrationHelper
    {
        private ProductInfo m_ProductInfo;
        private Tracing m_tracer = new Tracing("Power Save", "MigrationHelper");

        public MigrationHelper(ProductInfo productInfo)
        {
            m_ProductInfo = productInfo;
        }

        public static string UpgradeFolderPath
        {
            get { return Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + "\\Obvilix\\Obvilix Core 3\\Server\\Upgrade"; }
        }

        /// <summary>
        /// Does nothing when there is no Power Save task file; a file that cannot be read is left
        /// as it is.
        /// </summary>
        public void RestoreFCC24Tasks()
        {
            string tasksFilePath = Path.Combine(UpgradeFolderPath, m_ProductInfo.ProductId.ToString() + ".dat");
            if (!File.Exists(tasksFilePath))
            {
                return;
            }
            try
            {
                object tasks;
                using (FileStream stream = File.OpenRead(tasksFilePath))
                {
                    BinaryFormatter formatter = new BinaryFormatter();
                    formatter.Binder = new UpgradeTaskDeserializationBinder();
                    tasks = formatter.Deserialize(stream);
                }
                using (FileStream stream = File.Create(tasksFilePath))
                {
                    new BinaryFormatter().Serialize(stream, tasks);
                }
            }
            catch (Exception ex)
            {
                m_tracer.Error(ex);
            }
        }
    }
}
