using System;
using System.IO;
using System.Linq;
using System.Threading;

namespace Obvilix.Tests
{
    /// <summary>
    /// The product's data folder (&lt;CommonApplicationData&gt;/Obvilix), which the programs share with the
    /// tests: copied aside when made, and put back as it was on Dispose (what a test added is removed,
    /// what it changed or removed comes back; files it left unchanged are not touched).
    /// </summary>
    public sealed class DataFolder : IDisposable
    {
        static readonly string Root = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Obvilix");
        readonly string m_Copy = Path.Combine(Path.GetTempPath(), "ObvilixDataFolder." + Guid.NewGuid().ToString("N"));

        public DataFolder()
        {
            if (Directory.Exists(Root))
            {
                Restore(Root, m_Copy);
            }
        }

        public void Dispose()
        {
            if (Directory.Exists(m_Copy))
            {
                Restore(m_Copy, Root);
                Directory.Delete(m_Copy, true);
            }
            else if (Directory.Exists(Root))
            {
                Directory.Delete(Root, true);
            }
        }

        /// <summary>
        /// Makes the folder <paramref name="to"/> hold what <paramref name="from"/> holds.
        /// </summary>
        static void Restore(string from, string to)
        {
            Directory.CreateDirectory(to);
            foreach (string entry in Directory.GetFileSystemEntries(to))
            {
                string source = Path.Combine(from, Path.GetFileName(entry));
                if (Directory.Exists(entry) && !Directory.Exists(source))
                {
                    Directory.Delete(entry, true);
                }
                else if (File.Exists(entry) && !File.Exists(source))
                {
                    File.Delete(entry);
                }
            }
            foreach (string folder in Directory.GetDirectories(from))
            {
                Restore(folder, Path.Combine(to, Path.GetFileName(folder)));
            }
            foreach (string file in Directory.GetFiles(from))
            {
                string target = Path.Combine(to, Path.GetFileName(file));
                if (!File.Exists(target) || !File.ReadAllBytes(target).SequenceEqual(File.ReadAllBytes(file)))
                {
                    WhenFree(() => File.Copy(file, target, true));
                    File.SetLastWriteTimeUtc(target, File.GetLastWriteTimeUtc(file));
                }
            }
        }

        /// <summary>
        /// Writes once the product in this process has stopped reading the file (ServerConfig reads its
        /// file again whenever it changes), as the product's own saves retry.
        /// </summary>
        public static void WhenFree(Action write)
        {
            for (int attempt = 1; ; attempt++)
            {
                try
                {
                    write();
                    return;
                }
                catch (IOException) when (attempt < 50)
                {
                    Thread.Sleep(100);
                }
            }
        }
    }
}
