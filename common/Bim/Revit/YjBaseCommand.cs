namespace ObnoRex.Common.Bim.Revit
{
    using Autodesk.Revit.DB;
    using Autodesk.Revit.UI;
    using ObnoRex.Common.Bim.Form;

    /// <summary>
    /// Base of the external commands: keeps what Revit hands the command, then runs DoWork.
    /// The members stay valid after DoWork returns, because modeless windows call the command later.
    /// </summary>
    public abstract class YjBaseCommand : IExternalCommand
    {
        public ExternalCommandData commandData { get; protected set; }

        public UIApplication UIApp { get; protected set; }

        public UIDocument UIDoc { get; protected set; }

        public Document Doc { get; protected set; }

        /// <summary>The command's message dialog, handed to RevitShowMessage.ShowDebug and JtTaskDialog.Show.</summary>
        public TaskDialog TaskDialog { get; protected set; }

        public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            this.commandData = commandData;
            UIApp = commandData.Application;
            UIDoc = UIApp.ActiveUIDocument;
            Doc = UIDoc?.Document;
            TaskDialog = new TaskDialog("提示");
            RevitWindow.Application = UIApp;
            return DoWork(commandData, ref message, elements);
        }

        public abstract Result DoWork(ExternalCommandData commandData, ref string message, ElementSet elements);
    }
}
