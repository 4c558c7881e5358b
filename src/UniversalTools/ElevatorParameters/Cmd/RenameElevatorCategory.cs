using ObnoRex.RevitCommon.Command;
using ObnoRex.RevitCommon.ExpansionModule;
using ObnoRex.RevitCommon.ExternalEventHelper;
using ObnoRex.RevitCommon.ParentWindowHandle;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using UniversalTools.ElevatorParameters.Form;

namespace UniversalTools.ElevatorParameters.Cmd
{
    [Autodesk.Revit.Attributes.Transaction(TransactionMode.Manual)]
    public class RenameElevatorCategory : YjBaseCommand
    {
        private SelectExel selectExel;

        public override Result DoWork(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            var eventHandler = new ExternalEventUtil(Doc, null);
            eventHandler.RegisterEvent();

            // The same selection window is used as in the parameter command; this command is
            // handed over as its owner.
            selectExel = new SelectExel(this, eventHandler)
            {
                WindowStartupLocation = System.Windows.WindowStartupLocation.CenterScreen
            };
            ParentWPFOwner.SetWinOwner(selectExel);
            // The window is modeless, so the command reports success before any file is chosen.
            selectExel.Show();
            return Result.Succeeded;
        }
    }
}
