using System;
using System.Diagnostics;
using System.IO;
using System.Text;

namespace ObnoRex.Common.Entity.DebugLog
{
    /// <summary>
    /// A text log: every entry is appended to the file &lt;folder&gt;&lt;fileName&gt;, with its time and level.
    /// </summary>
    public class DebugLog
    {
        private static readonly object FileLock = new object();

        public DebugLog(string fileName, string folder)
        {
            FileName = fileName;
            Folder = folder;
        }

        public string FileName { get; }

        public string Folder { get; }

        /// <summary>&lt;folder&gt;&lt;fileName&gt;, with the separators of the running system.</summary>
        public virtual string FilePath => (Folder + FileName).Replace('\\', Path.DirectorySeparatorChar);

        public void Debug(string message) => Write("DEBUG", message);

        public void Error(string message) => Write("ERROR", message);

        private void Write(string level, string message)
        {
            string path = FilePath;
            string folder = Path.GetDirectoryName(path);
            lock (FileLock)
            {
                try
                {
                    if (!string.IsNullOrEmpty(folder))
                        Directory.CreateDirectory(folder);
                    File.AppendAllText(path, DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + " [" + level + "] " + message + Environment.NewLine, Encoding.UTF8);
                }
                catch (Exception e) when (e is IOException || e is UnauthorizedAccessException)
                {
                    // A log that cannot be written (no such drive, no right) must not stop the command.
                    Trace.WriteLine("Log " + path + " not written: " + e.Message);
                }
            }
        }
    }
}
