/*
 * Exposes the FileManager base class, rooted at the product's persistent store and data path, as a
 * WCF file manager service. Each contract method either adds a trace line or forwards straight to
 * the matching base method.
 */
using Obvilix.Common.Services;
using Obvilix.Console.Common;
using Obvilix.Console.SDK;
using Obvilix.CoreCommon;
using Obvilix.Server.Common;
using System.Collections.Generic;
using System.IO;
using System.ServiceModel;

namespace Obvilix.Server.Core
{
    /// <summary>
    /// One instance handles all calls, possibly in parallel, without marshalling them onto a
    /// synchronization context.
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single, ConcurrencyMode = ConcurrencyMode.Multiple, UseSynchronizationContext = false)]
    class FileManagerServer: FileManager, IFileManagerContract
    {
         private Tracing Tracer { get; set; }

        public FileManagerServer() : base(ServerConstants.FileManagerPersistentStore, ServerConstants.ProductDataPath)
        {
            Tracer = new Tracing("CoreServer", "FileManager");
        }

        public FileId UploadFile(Stream fileContents)
        {
            // Every upload is stored under the name tempFile in the Software location, and the
            // returned FileId identifies it.
            FileId file = UploadFile("tempFile", EFileManagerLocation.Software, fileContents);
            Tracer.Trace("File uploaded: " + file);
            return file;
        }
        
        /// <summary>
        /// The new modifier hides the base RemoveFile; this version traces the file before making
        /// the base call.
        /// </summary>
        public new bool RemoveFile(FileId file, bool actuallyDeleteFile)
        {
            Tracer.Trace("Removing file: " + file);
            return base.RemoveFile(file);
        }

        /// <summary>
        /// These explicit implementations route contract calls to the base members of the same
        /// names.
        /// </summary>
        bool IFileManagerContract.Rename(FileId file, string newName)
        {
            return base.Rename(file, newName);
        }
        
        bool IFileManagerContract.Move(FileId file, EFileManagerLocation location)
        {
            return base.Move(file, location);
        }
        
        List<FileId> IFileManagerContract.GetFiles()
        {
            return base.GetFiles();
        }
    }
}

// CoreServiceHost.cs names this namespace; the file manager contract is in Obvilix.Common.Services.
namespace Obvilix.Core.FileManager
{
}
