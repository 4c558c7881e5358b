// Stand-in for MsgApp.exe, the progress program (not the real window): prints what it is sent.
using System;
using System.IO;
using System.Text;

namespace MsgApp
{
    /// <summary>
    /// Started by Process_Schedule with the owner window's handle as its argument. Reads one message
    /// a line from standard input (UTF-8, tab-separated: "T value max title" sets the title and the
    /// progress, "V value max" the progress) and prints each; ends when the input is closed.
    /// </summary>
    internal static class Program
    {
        private static int Main(string[] args)
        {
            var output = new StreamWriter(Console.OpenStandardOutput(), new UTF8Encoding(false)) { AutoFlush = true };
            var input = new StreamReader(Console.OpenStandardInput(), new UTF8Encoding(false));
            output.WriteLine("MsgApp: progress window opened (owner " + (args.Length > 0 ? args[0] : "none") + ")");
            string title = "";
            string line;
            while ((line = input.ReadLine()) != null)
            {
                string[] parts = line.Split('\t');
                if (parts.Length < 3)
                    continue;
                if (parts[0] == "T")
                    title = parts.Length > 3 ? parts[3] : "";
                output.WriteLine("MsgApp: " + title + " " + parts[1] + "/" + parts[2]);
            }
            output.WriteLine("MsgApp: progress window closed");
            return 0;
        }
    }
}
