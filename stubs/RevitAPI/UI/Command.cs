// Stand-in for the Revit host UI API (not Revit): the command entry points and the host's application/document objects.
using System;
using System.Collections.Generic;
using Autodesk.Revit.DB;

namespace Autodesk.Revit.Attributes
{
    /// <summary>
    /// Only Manual exists here; Revit's TransactionMode also has ReadOnly.
    /// </summary>
    public enum TransactionMode { Manual }

    [AttributeUsage(AttributeTargets.Class)]
    public partial class TransactionAttribute : Attribute
    {
        public TransactionAttribute(TransactionMode mode)
        {
            Mode = mode;
        }

        internal TransactionMode Mode { get; }
    }
}

namespace Autodesk.Revit.UI
{
    public enum Result { Succeeded, Failed, Cancelled }

    public interface IExternalCommand
    {
        Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements);
    }

    public partial class ExternalCommandData
    {
        /// <summary>Host side: the data a command is run with.</summary>
        public ExternalCommandData(UIApplication application)
        {
            Application = application;
        }

        public UIApplication Application { get; }

    }

    public partial class UIApplication
    {
        /// <summary>Host side: the application with the document active in it.</summary>
        public UIApplication(Autodesk.Revit.ApplicationServices.Application application, Document activeDocument)
        {
            Application = application;
            if (activeDocument != null)
                ActiveUIDocument = new UIDocument(activeDocument, this);
        }

        public Autodesk.Revit.ApplicationServices.Application Application { get; }

        public UIDocument ActiveUIDocument { get; private set; }

        /// <summary>The main window's handle (zero: the host has no window).</summary>
        public IntPtr MainWindowHandle { get; } = IntPtr.Zero;

        /// <summary>The commands posted, in order, for the host to run after the current command.</summary>
        internal Queue<RevitCommandId> PostedCommands { get; } = new Queue<RevitCommandId>();

        public void PostCommand(RevitCommandId commandId)
        {
            if (commandId == null)
                throw new Autodesk.Revit.Exceptions.ArgumentException("No command to post.");
            // Every posted command is queued here; Revit allows only one posted command to be
            // pending at a time and throws when a second is posted before the first has run.
            PostedCommands.Enqueue(commandId);
        }

        public UIDocument OpenAndActivateDocument(string fileName)
        {
            Document document = Application.OpenDocumentFile(fileName);
            ActiveUIDocument = new UIDocument(document, this);
            return ActiveUIDocument;
        }
    }

    public partial class UIDocument
    {
        internal UIDocument(Document document, UIApplication application)
        {
            Document = document;
            Application = application;
            Selection = new Autodesk.Revit.UI.Selection.Selection(document);
        }

        public Document Document { get; }

        public UIApplication Application { get; }

        public Autodesk.Revit.UI.Selection.Selection Selection { get; }

        public View ActiveView
        {
            get => Document.ActiveView;
            set
            {
                if (value == null || value.Document != Document)
                    throw new Autodesk.Revit.Exceptions.ArgumentException("The view is not a view of this document.");
                Document.ActiveView = value;
            }
        }
    }

    public enum PostableCommand { DetailLine }

    public partial class RevitCommandId
    {
        private RevitCommandId(PostableCommand command)
        {
            Command = command;
        }

        internal PostableCommand Command { get; }

        public static RevitCommandId LookupPostableCommandId(PostableCommand postableCommand) => new RevitCommandId(postableCommand);
    }
}
