/*
 * Adds twelve shared text parameters to the open Revit document in one command, each bound to the
 * specialty-equipment category and placed in the text parameter group. Every call goes through the
 * same library helper with the same category array, parameter type, group and flags; only the
 * parameter name changes. All the calls run inside one transaction group, which is assimilated at
 * the end so the whole batch becomes a single undo step. Each helper's report builder is
 * discarded, so nothing it collects reaches the user.
 */
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using ObnoRex.Common.Bim.Revit;
using ObnoRex.Common.Bim.RevitTools;
using ObnoRex.RevitCommon.LogHelper;
using System.Text;

namespace UniversalTools.ElevatorParameters.Cmd
{
    [Transaction(TransactionMode.Manual)]
    public class AddParameter: YjBaseCommand
    {
        public override Result DoWork(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            // The group wraps whatever transactions the helper opens. If a call throws, the group
            // is disposed without Assimilate and every inner change is rolled back.
            using (TransactionGroup transactionGroup = new TransactionGroup(Doc, "TransactionGroup"))
            {
                transactionGroup.Start();

                // One array serves every call, so all twelve parameters bind to this single
                // category. Adding a category here widens every binding.
                BuiltInCategory[] builtInCategory = new BuiltInCategory[] { BuiltInCategory.OST_SpecialityEquipment };

                JtParameter.CreateSharInfo(commandData.Application.Application, Doc, "单项工程", builtInCategory, ParameterType.Text, BuiltInParameterGroup.PG_TEXT, SoftWareType.Revit, out StringBuilder _, true);
                JtParameter.CreateSharInfo(commandData.Application.Application, Doc, "单位工程", builtInCategory, ParameterType.Text, BuiltInParameterGroup.PG_TEXT, SoftWareType.Revit, out StringBuilder _, true);
                JtParameter.CreateSharInfo(commandData.Application.Application, Doc, "子单位工程", builtInCategory, ParameterType.Text, BuiltInParameterGroup.PG_TEXT, SoftWareType.Revit, out StringBuilder _, true);
                JtParameter.CreateSharInfo(commandData.Application.Application, Doc, "阶段", builtInCategory, ParameterType.Text, BuiltInParameterGroup.PG_TEXT, SoftWareType.Revit, out StringBuilder _, true);
                JtParameter.CreateSharInfo(commandData.Application.Application, Doc, "专业", builtInCategory, ParameterType.Text, BuiltInParameterGroup.PG_TEXT, SoftWareType.Revit, out StringBuilder _, true);
                JtParameter.CreateSharInfo(commandData.Application.Application, Doc, "子专业", builtInCategory, ParameterType.Text, BuiltInParameterGroup.PG_TEXT, SoftWareType.Revit, out StringBuilder _, true);
                JtParameter.CreateSharInfo(commandData.Application.Application, Doc, "二级子专业", builtInCategory, ParameterType.Text, BuiltInParameterGroup.PG_TEXT, SoftWareType.Revit, out StringBuilder _, true);
                JtParameter.CreateSharInfo(commandData.Application.Application, Doc, "构件类别", builtInCategory, ParameterType.Text, BuiltInParameterGroup.PG_TEXT, SoftWareType.Revit, out StringBuilder _, true);
                JtParameter.CreateSharInfo(commandData.Application.Application, Doc, "构件子类别", builtInCategory, ParameterType.Text, BuiltInParameterGroup.PG_TEXT, SoftWareType.Revit, out StringBuilder _, true);
                JtParameter.CreateSharInfo(commandData.Application.Application, Doc, "构件编码", builtInCategory, ParameterType.Text, BuiltInParameterGroup.PG_TEXT, SoftWareType.Revit, out StringBuilder _, true);
                
                JtParameter.CreateSharInfo(commandData.Application.Application, Doc, "流水号", builtInCategory, ParameterType.Text, BuiltInParameterGroup.PG_TEXT, SoftWareType.Revit, out StringBuilder _, true);
                JtParameter.CreateSharInfo(commandData.Application.Application, Doc, "设计文件名称", builtInCategory, ParameterType.Text, BuiltInParameterGroup.PG_TEXT, SoftWareType.Revit, out StringBuilder _, true);


                // Assimilate merges the inner transactions into one undo entry, instead of leaving
                // each as a separate step.
                transactionGroup.Assimilate();
            }

            // Returns success once the group is merged. A failure inside a helper call surfaces
            // only as an exception, which leaves this method before this line.
            return Result.Succeeded;
        }
    }
}
