using System;
using System.IO;

namespace Obvilix.Console.SDK
{
    /// <summary>
    /// Files kept by the core server and named by FileId.
    /// </summary>
    public interface IFileManager
    {
        Stream DownloadFile(FileId file);

        bool RemoveFile(FileId file);
    }
}
