// Stand-in for the Revit host UI API (not Revit): dialogs print to standard output; answers come from a queue the host fills.
using System;
using System.Collections.Generic;

namespace Autodesk.Revit.UI
{
    public enum TaskDialogResult { Cancel = 2, Close = 8, CommandLink1 = 1001, CommandLink2 = 1002 }

    public enum TaskDialogCommandLinkId { CommandLink1 = 1001, CommandLink2 = 1002 }

    public partial class TaskDialog
    {
        private readonly List<string> links = new List<string>();

        /// <summary>Host/test side: the user's answers to the next dialogs, in order (empty: the dialog is closed).</summary>
        public static Queue<TaskDialogResult> Answers { get; } = new Queue<TaskDialogResult>();

        public TaskDialog(string title)
        {
            Title = title;
        }

        public string Title { get; set; }

        public string MainContent { get; set; } = "";

        public void AddCommandLink(TaskDialogCommandLinkId id, string mainContent)
        {
            links.Add("  [" + (int)(id - TaskDialogCommandLinkId.CommandLink1 + 1) + "] " + mainContent);
        }

        /// <summary>Writes the title, text and command links to standard output; returns the next queued answer (none: the dialog is closed).</summary>
        public TaskDialogResult Show()
        {
            Console.WriteLine(Title + ": " + MainContent);
            links.ForEach(Console.WriteLine);
            if (Answers.Count > 0)
                return Answers.Dequeue();
            return links.Count > 0 ? TaskDialogResult.Cancel : TaskDialogResult.Close;
        }

        public static TaskDialogResult Show(string title, string mainInstruction)
        {
            return new TaskDialog(title) { MainContent = mainInstruction }.Show();
        }
    }
}
