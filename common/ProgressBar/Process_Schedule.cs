using System;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Windows;
using System.Windows.Interop;

namespace ObnoRex.Common.Util.ProgressBar
{
    /// <summary>
    /// Runs the separate progress program (MsgApp.exe) and feeds it over its standard input, one
    /// tab-separated line a message: "T value max title" or "V value max". One program at a time.
    /// </summary>
    public static class Process_Schedule
    {
        private static Process process;
        private static StreamWriter writer;

        /// <summary>
        /// Starts the progress program at exePath, giving it the window's handle (hex) as its owner;
        /// a program already open is closed first.
        /// </summary>
        public static void OpenProcess(Window window, string exePath)
        {
            CloseProcess();
            IntPtr owner = window == null ? IntPtr.Zero : new WindowInteropHelper(window).Handle;
            var info = new ProcessStartInfo(exePath, owner.ToInt64().ToString("X"))
            {
                UseShellExecute = false,
                RedirectStandardInput = true
            };
            process = Process.Start(info);
            writer = new StreamWriter(process.StandardInput.BaseStream, new UTF8Encoding(false)) { AutoFlush = true };
        }

        /// <summary>Shows a new title with the progress value of max.</summary>
        public static void SendTitleSetUp(string title, int value, int max)
        {
            Send("T\t" + value + "\t" + max + "\t" + (title ?? "").Replace('\t', ' ').Replace('\n', ' ').Replace('\r', ' '));
        }

        /// <summary>Shows the progress value of max under the current title.</summary>
        public static void SendValue(int value, int max)
        {
            Send("V\t" + value + "\t" + max);
        }

        /// <summary>
        /// Closes the program's input so it ends, waits a moment and ends it if it is still running.
        /// Does nothing when no program is open.
        /// </summary>
        public static void CloseProcess()
        {
            if (process == null)
                return;
            try
            {
                writer.Close();
            }
            catch (IOException)
            {
                // The program already ended and its input is gone.
            }
            if (!process.WaitForExit(3000))
                process.Kill();
            process.Dispose();
            process = null;
            writer = null;
        }

        // Messages are dropped when no program is open or the user has already closed it.
        private static void Send(string line)
        {
            if (process == null || process.HasExited)
                return;
            try
            {
                writer.WriteLine(line);
            }
            catch (IOException)
            {
                // The program ended between the check and the write.
            }
        }
    }
}
