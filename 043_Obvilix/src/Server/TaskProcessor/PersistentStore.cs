/*
 * Saves the task table by splitting it per loadin product into one serialized ProductTasks record
 * for each product. Each record is written to a temporary file and then copied over the product's
 * file. Loading reads every .dat file in the folder, merges their tasks into one dictionary and
 * collects the loadin-owned ids. A file that fails to deserialize is traced and skipped.
 * LoadTasksFromDisk replaces LoadinOwnedTasks, so read that property only after a load.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization.Formatters.Binary;
using Obvilix.Console.Common;
using Obvilix.Console.SDK;
using Obvilix.Server.Common;

namespace Obvilix.Server.TaskProcessor
{
    /// <summary>
    /// Keeps the task processor's tasks on disk between runs: one file per loadin product
    /// ("&lt;product id&gt;.dat" in the server's Tasks folder), so the tasks of a loadin whose types
    /// cannot be read any more do not take the others with them.
    /// </summary>
    internal class PersistentStore
    {
        private static Tracing Tracer = new Tracing("CoreServer", "PersistentStore");

        /// <summary>
        /// BinaryFormatter stores the record by type and field names, so renaming this class or its
        /// fields stops older files from being read.
        /// </summary>
        [Serializable]
        private class ProductTasks
        {
            public Dictionary<TaskId, Task> Tasks;
            public List<TaskId> LoadinOwnedTasks;
        }

        /// <summary>
        /// The tasks owned by a loadin (LoadinUser) among those LoadTasksFromDisk read.
        /// </summary>
        public List<TaskId> LoadinOwnedTasks { get; private set; }

        public static string TasksPath
        {
            get { return Path.Combine(ServerConstants.ServerConfigPath, "Tasks"); }
        }

        public PersistentStore()
        {
            LoadinOwnedTasks = new List<TaskId>();
        }

        public bool SaveTasksToDisk(IEnumerable<Loadin> loadins, Dictionary<TaskId, Task> tasks)
        {
            try
            {
                Directory.CreateDirectory(TasksPath);
                foreach (Loadin loadin in loadins)
                {
                    ProductId product = loadin.ProductInfo.ProductId;
                    var productTasks = new ProductTasks();
                    // A task is written only to the file of the loadin whose product matches its
                    // action's product. Tasks of products not in loadins are written to no file. A
                    // loadin with no tasks gets a file holding an empty dictionary.
                    productTasks.Tasks = tasks.Where(pair => pair.Value.Configuration.ActionId.ProductId.Equals(product)).ToDictionary(pair => pair.Key, pair => pair.Value);
                    productTasks.LoadinOwnedTasks = productTasks.Tasks.Where(pair => pair.Value.Owner is LoadinUser).Select(pair => pair.Key).ToList();

                    string file = Path.Combine(TasksPath, product.ToString() + ".dat");
                    // The target file is replaced only after serialization into the temporary file
                    // has finished. An exception during the write leaves the previous .dat file as
                    // it was.
                    string temp = file + ".tmp";
                    using (FileStream stream = File.Create(temp))
                    {
                        new BinaryFormatter().Serialize(stream, productTasks);
                    }
                    File.Copy(temp, file, true);
                    File.Delete(temp);
                }
                // An exception stops the loop at the failing loadin; files already written for
                // earlier loadins stay, and false is returned.
                return true;
            }
            catch (Exception e)
            {
                Tracer.Error(e, "Cannot save the tasks");
                return false;
            }
        }

        public Dictionary<TaskId, Task> LoadTasksFromDisk()
        {
            var result = new Dictionary<TaskId, Task>();
            // Reset on each load so that ids from an earlier load are not kept.
            LoadinOwnedTasks = new List<TaskId>();
            if (!Directory.Exists(TasksPath))
            {
                return result;
            }
            foreach (string file in Directory.GetFiles(TasksPath, "*.dat"))
            {
                try
                {
                    ProductTasks productTasks;
                    using (FileStream stream = File.OpenRead(file))
                    {
                        productTasks = (ProductTasks)new BinaryFormatter().Deserialize(stream);
                    }
                    foreach (KeyValuePair<TaskId, Task> pair in productTasks.Tasks)
                    {
                        // The indexer lets a later file overwrite a task id that was already read
                        // from an earlier file.
                        result[pair.Key] = pair.Value;
                    }
                    LoadinOwnedTasks.AddRange(productTasks.LoadinOwnedTasks);
                }
                catch (Exception e)
                {
                    // Only this file's tasks are left out; the file stays on disk and the other
                    // files still load.
                    Tracer.Error(e, "Cannot read the tasks of " + file + "; was the loadin uninstalled?");
                }
            }
            return result;
        }
    }
}
