// Stand-in for the Revit host UI API (not Revit): dialogs print to standard output, and the user closes them.
using System;
using System.Collections.Generic;

namespace Autodesk.Revit.UI
{
    public enum TaskDialogResult { Cancel = 2, Close = 8, CommandLink1 = 1001, CommandLink2 = 1002 }

    public enum TaskDialogCommandLinkId { CommandLink1 = 1001, CommandLink2 = 1002 }

    public partial class TaskDialog
    {
        private readonly List<string> links = new List<string>();

        public TaskDialog(string title)
        {
            Title = title;
        }

        internal string Title { get; }

        public string MainContent { get; set; } = "";

        public void AddCommandLink(TaskDialogCommandLinkId id, string mainContent)
        {
            links.Add("  [" + (int)(id - TaskDialogCommandLinkId.CommandLink1 + 1) + "] " + mainContent);
        }

        /// <summary>Writes the title, text and command links to standard output; the user closes the dialog (cancels one with command links).</summary>
        public TaskDialogResult Show()
        {
            Console.WriteLine(Title + ": " + MainContent);
            links.ForEach(Console.WriteLine);
            return links.Count > 0 ? TaskDialogResult.Cancel : TaskDialogResult.Close;
        }

        public static TaskDialogResult Show(string title, string mainInstruction)
        {
            return new TaskDialog(title) { MainContent = mainInstruction }.Show();
        }
    }
}
