/*
 * Forwards file operations to a remote file-manager service through a WCF client handed in by the
 * creating code, wrapping each one in Client.RemoteCall(...).Execute(). Upload chains three remote
 * calls inside one RemoteCall lambda. The query and removal methods each make a single call and
 * register a fallback result with OnError.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Obvilix.Common.ServiceInfrastructure;
using Obvilix.Common.Services;
using Obvilix.Console.Common;
using Obvilix.Console.SDK;

namespace Obvilix.Console.MMC
{
  public class FileManager : IFileManager
  {
    private Tracing Tracer { get; set; }
    private WcfClient<IFileManagerContract> Client { get; set; }

    internal FileManager(WcfClient<IFileManagerContract> client)
    {
      Tracer = new Tracing("CoreClient", "FileManager");
      Client = client;
    }

    #region IFileManager Members

    /// <summary>
    /// No OnError fallback is registered here, unlike the query and removal methods below.
    /// </summary>
    public Stream DownloadFile(FileId file)
    {
      return Client.RemoteCall(channel => channel.DownloadFile(file)).Execute();
    }

    public FileId UploadFile(string remoteName, EFileManagerLocation location, Stream fileContents)
    {
      // Upload, rename and move run in that order. The move runs only if the rename reported
      // success, and a failure of either step turns the result into null, so a FileId comes back
      // only when rename and move both succeeded.
      return Client.RemoteCall(channel =>
      {
        Tracer.Trace(string.Format("Uploading file to {0} ({1})", remoteName, location));
        FileId fileId = channel.UploadFile(fileContents);
        if (fileId != null)
        {
          bool success = channel.Rename(fileId, remoteName);
          Tracer.Trace("Renaming file to: " + remoteName + " succeed: " + success);

          if (success)
          {
            success = channel.Move(fileId, location);
            Tracer.Trace("Moving file to " + location + " succeed: " + success);
          }
            
          if (!success)
          {
            fileId = null;
          }
        }
        return fileId;
      }).Execute();
    }

    public string GetFileName(FileId file)
    {
      return Client.RemoteCall(channel => channel.GetFileName(file)).OnError(() => String.Empty).Execute();
    }

    public string GetFilePath(FileId file)
    {
      return Client.RemoteCall(channel => channel.GetFilePath(file)).OnError(() => String.Empty).Execute();
    }

    public long GetFileSize(FileId file)
    {
      return Client.RemoteCall(channel => channel.GetFileSize(file)).OnError(() => 0).Execute();
    }

    public bool FileExists(FileId file)
    {
      return Client.RemoteCall(channel => channel.FileExists(file)).OnError(() => false).Execute();
    }

    public bool RemoveFile(FileId file, bool actuallyDeleteFile)
    {
      return Client.RemoteCall(channel => channel.RemoveFile(file, actuallyDeleteFile)).OnError(() => false).Execute();
    }

    /// <summary>
    /// This overload always passes true for actuallyDeleteFile.
    /// </summary>
    public bool RemoveFile(FileId file)
    {
      return RemoveFile(file, true);
    }

    public List<FileId> GetFiles()
    {
      return Client.RemoteCall(channel => channel.GetFiles()).OnError(() => new List<FileId>()).Execute();
    }

    #endregion
  }
}
