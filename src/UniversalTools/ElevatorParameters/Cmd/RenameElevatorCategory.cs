/*
 * Shows the same Excel file picker as the parameter command and later renames Specialty Equipment
 * types from the first sheet. DoWork only registers the external event and opens the window
 * without blocking, leaving the renaming to RepaiCategory.
 */
using ObnoRex.Common.Bim.Revit;
using ObnoRex.Common.Bim.RevitTools;
using ObnoRex.RevitCommon.ExternalEventHelper;
using ObnoRex.Common.Bim.Form;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using UniversalTools.ElevatorParameters.Form;
using UniversalTools.ElevatorParameters.Util;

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

            selectExel = new SelectExel(this, eventHandler)
            {
                WindowStartupLocation = System.Windows.WindowStartupLocation.CenterScreen
            };
            ParentWPFOwner.SetWinOwner(selectExel);
            selectExel.Show();
            return Result.Succeeded;
        }

        /// <summary>
        /// Runs from the external event once the user confirms: renames each Specialty Equipment
        /// type to the component type name (column 14) of the row whose component type (column 8)
        /// it matches.
        /// </summary>
        public void RepaiCategory()
        {
            selectExel.Close();
            try
            {
                // Both columns come from sheet 0 and are paired by row index, so column 14 needs
                // at least as many rows as column 8. A shorter one makes the indexing throw: the
                // transaction is disposed uncommitted and rolled back, and the failure dialog
                // shows.
                var componentTypes = ElevatorUtil.GetExcelColumnValue(selectExel.filePath, 0, 8);
                var componentTypeNames = ElevatorUtil.GetExcelColumnValue(selectExel.filePath, 0, 14);
                var instances = JtFilter.GetElementsByClassAndCategory<FamilyInstance>(Doc, BuiltInCategory.OST_SpecialityEquipment);
                using (Transaction transaction = new Transaction(Doc, "修改构件类型"))
                {
                    transaction.Start();
                    foreach (var instance in instances)
                    {
                        for (var i = 0; i < componentTypes.Count; i++)
                        {
                            // A row with no component type names no type.
                            if (componentTypes[i] != "" && ElevatorUtil.IsEqualsCategory(componentTypes[i], instance.Symbol.Name))
                            {
                                instance.Symbol.Name = componentTypeNames[i];
                                // Only the first matching row is applied to each instance.
                                break;
                            }
                        }
                    }
                    transaction.Commit();
                }
                Autodesk.Revit.UI.TaskDialog.Show("R", @"修改成功！");
            }
            catch (System.Exception e)
            {
                Autodesk.Revit.UI.TaskDialog.Show("R", @"修改失败！" + "\n\n" + e.Message);
            }
        }
    }
}
