/*
 * Recreates twelve text shared parameters on Specialty Equipment instances while keeping their
 * values. ReadInfos records each instance's string value for every name and then deletes the
 * parameters. AddParameters creates them again, bound to the category under the Data group, and
 * WriteInfos sets the recorded values back. The steps must run in that order: values can only be
 * read before deletion and only written once the parameters exist again. DoWork wraps all three in
 * one transaction group, and the nested groups and per-item transactions fold into it, giving one
 * undo step or a complete rollback.
 */
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using ObnoRex.Common.Bim.Revit;
using ObnoRex.Common.Bim.RevitTools;
using ObnoRex.RevitCommon.LogHelper;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Element = Autodesk.Revit.DB.Element;

namespace UniversalTools.ElevatorParameters.Cmd
{
    [Autodesk.Revit.Attributes.Transaction(TransactionMode.Manual)]
    public class ModifyGroup : YjBaseCommand
    {
        /// <summary>
        /// The twelve names serve three roles: the parameter names looked up on instances, the
        /// shared parameters created again, and the keys of each instance's saved values.
        /// </summary>
        public const string ParameterName1 = "单项工程";
        public const string ParameterName2 = "单位工程";
        public const string ParameterName3 = "子单位工程";
        public const string ParameterName4 = "阶段";
        public const string ParameterName5 = "专业";
        public const string ParameterName6 = "子专业";
        public const string ParameterName7 = "二级子专业";
        public const string ParameterName8 = "构件类别";
        public const string ParameterName9 = "构件子类别";
        public const string ParameterName10 = "构件编码";
        public const string ParameterName11 = "流水号";
        public const string ParameterName12 = "设计文件名称";
        public override Result DoWork(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            // The three steps run in one group: a failure in any of them rolls back the steps
            // already committed, so deleted parameters come back with their values.
            using (TransactionGroup tranGroup = new TransactionGroup(Doc, "修改"))
            {
                try
                {
                    // Started here so that ReadInfos, AddParameters and WriteInfos, each opening
                    // its own group, all nest inside this one.
                    tranGroup.Start();
                    //先读取构件的所有属性值，然后将构件组定义的共享参数先删除，创建新的组，在给构件赋值
                    var instanceInfo = this.ReadInfos();
                    this.AddParameters();
                    this.WriteInfos(instanceInfo);
                    // Assimilate makes the whole sequence a single undo entry named 修改.
                    tranGroup.Assimilate();
                    JtTaskDialog.Show(TaskDialog, "修改成功！");
                }
                catch (Exception)
                {
                    tranGroup.RollBack();
                    JtTaskDialog.Show(TaskDialog, "修改失败！");
                }
            }
            // Revit gets Succeeded either way; a failure is reported only through the dialog.
            return Result.Succeeded;
        }

        /// <summary>
        /// Each saved value is set in its own transaction, and this group folds them into one step
        /// inside DoWork's group.
        /// </summary>
        public void WriteInfos(Dictionary<FamilyInstance, Dictionary<string, string>> infos)
        { 
            using (TransactionGroup tranGroup = new TransactionGroup(Doc, "修改"))
            {
                tranGroup.Start();
                foreach (KeyValuePair<FamilyInstance, Dictionary<string, string>> pair in infos)
                {
                    FamilyInstance instance = pair.Key;
                    foreach (KeyValuePair<string, string> valuePair in pair.Value)
                    {
                        // For example, with 5 instances there are 60 saved values, so 60
                        // transactions are committed here.
                        using (Transaction tran = new Transaction(Doc, "修改"))
                        {
                            tran.Start();

                            // The lookup finds the parameter AddParameters created under the same
                            // name; the value is a string, matching the Text type it was created
                            // with.
                            instance.GetParameter(valuePair.Key).Set(valuePair.Value);

                            tran.Commit();
                        }
                    }
                }
                tranGroup.Assimilate();
            }
        }
        /// <summary>
        /// Gathers the values for all twelve names from every Specialty Equipment instance, then
        /// deletes the parameters once. After deletion the values survive only in the returned
        /// dictionary, so it must reach WriteInfos.
        /// </summary>
        public Dictionary<FamilyInstance, Dictionary<string, string>> ReadInfos()
        {
            //待删除参数的列表
            List<Parameter> parameters = new List<Parameter>();
            //获取模型中的所有族实例
            List<FamilyInstance> instances = JtFilter.GetElementsByClassAndCategory<FamilyInstance>(Doc, BuiltInCategory.OST_SpecialityEquipment).ToList();
            //实例与其参数值的字典（用字典进行存储是为了能够方便后续在删除原来的参数后进行重新赋值）
            Dictionary<FamilyInstance, Dictionary<string, string>> instancesParameter = new Dictionary<FamilyInstance, Dictionary<string, string>>();
            // Each instance gets its own inner dictionary; the outer dictionary is keyed by the
            // instance object itself.
            foreach (FamilyInstance instance in instances)
            {
                //具体每个实例与其参数值的字典
                Dictionary<string, string> instanceParameter = new Dictionary<string, string>();
                //用于存储现有需要存储属性的参数（以下同理）
                Parameter parameter1 = instance.GetParameter(ParameterName1);
                Parameter parameter2 = instance.GetParameter(ParameterName2);
                Parameter parameter3 = instance.GetParameter(ParameterName3);
                Parameter parameter4 = instance.GetParameter(ParameterName4);
                Parameter parameter5 = instance.GetParameter(ParameterName5);
                Parameter parameter6 = instance.GetParameter(ParameterName6);
                Parameter parameter7 = instance.GetParameter(ParameterName7);
                Parameter parameter8 = instance.GetParameter(ParameterName8);
                Parameter parameter9 = instance.GetParameter(ParameterName9);
                Parameter parameter10 = instance.GetParameter(ParameterName10);
                Parameter parameter11 = instance.GetParameter(ParameterName11);
                Parameter parameter12 = instance.GetParameter(ParameterName12);
                //防止循环遍历族实例的时候，待删除过滤器列表反复增加
                if (parameters.Count == 0)
                {
                    // Parameters are collected from the first instance only and deleted by Id.
                    // Every instance carrying the same shared parameter refers to that one Id, so
                    // one deletion clears it from all of them.
                    parameters.Add(parameter1);
                    parameters.Add(parameter2);
                    parameters.Add(parameter3);
                    parameters.Add(parameter4);
                    parameters.Add(parameter5);
                    parameters.Add(parameter6);
                    parameters.Add(parameter7);
                    parameters.Add(parameter8);
                    parameters.Add(parameter9);
                    parameters.Add(parameter10);
                    parameters.Add(parameter11);
                    parameters.Add(parameter12);
                }
                //将这些参数值存储进上面定义的每个族实例参数值存储的字典
                instanceParameter.Add(ParameterName1, parameter1.AsString());
                instanceParameter.Add(ParameterName2, parameter2.AsString());
                instanceParameter.Add(ParameterName3, parameter3.AsString());
                instanceParameter.Add(ParameterName4, parameter4.AsString());
                instanceParameter.Add(ParameterName5, parameter5.AsString());
                instanceParameter.Add(ParameterName6, parameter6.AsString());
                instanceParameter.Add(ParameterName7, parameter7.AsString());
                instanceParameter.Add(ParameterName8, parameter8.AsString());
                instanceParameter.Add(ParameterName9, parameter9.AsString());
                instanceParameter.Add(ParameterName10, parameter10.AsString());
                instanceParameter.Add(ParameterName11, parameter11.AsString());
                instanceParameter.Add(ParameterName12, parameter12.AsString());
                //最后，每个族实例及对应参数值存储的字典，存储进存储所有构件以及构件参数字典的字典
                instancesParameter.Add(instance, instanceParameter);
            }
            //将构件组定义的参数删除
            using (TransactionGroup tranGroup = new TransactionGroup(Doc, "修改"))
            {
                tranGroup.Start();
                // With no instances the list is empty and nothing is deleted, while AddParameters
                // still creates all twelve.
                foreach (Parameter parameter in parameters)
                {
                    using (Transaction tran = new Transaction(Doc, "修改"))
                    {
                        tran.Start();

                        // Each deletion has its own transaction; the surrounding group folds them
                        // into one step.
                        Doc.Delete(parameter.Id);

                        tran.Commit();
                    }
                }
                tranGroup.Assimilate();
            }
            //返回字典
            return instancesParameter;
        }

        /// <summary>
        /// Creates the twelve shared parameters as Text, bound to Specialty Equipment under
        /// PG_DATA, each through CreateSharInfo with the Revit application and document; the
        /// message builder each call returns is discarded.
        /// </summary>
        public void AddParameters()
        {
            using (TransactionGroup tranGroup = new TransactionGroup(Doc, "修改"))
            {
                tranGroup.Start();
                // Only Specialty Equipment gets the bindings, the same category ReadInfos reads
                // from.
                var builtInCategory = new BuiltInCategory[] { BuiltInCategory.OST_SpecialityEquipment };
                JtParameter.CreateSharInfo(commandData.Application.Application, Doc, ParameterName1, builtInCategory, ParameterType.Text,
                   BuiltInParameterGroup.PG_DATA, SoftWareType.Revit, out StringBuilder _, true);
                JtParameter.CreateSharInfo(commandData.Application.Application, Doc, ParameterName2, builtInCategory, ParameterType.Text,
                   BuiltInParameterGroup.PG_DATA, SoftWareType.Revit, out StringBuilder _, true);
                JtParameter.CreateSharInfo(commandData.Application.Application, Doc, ParameterName3, builtInCategory, ParameterType.Text,
                   BuiltInParameterGroup.PG_DATA, SoftWareType.Revit, out StringBuilder _, true);
                JtParameter.CreateSharInfo(commandData.Application.Application, Doc, ParameterName4, builtInCategory, ParameterType.Text,
                   BuiltInParameterGroup.PG_DATA, SoftWareType.Revit, out StringBuilder _, true);
                JtParameter.CreateSharInfo(commandData.Application.Application, Doc, ParameterName5, builtInCategory, ParameterType.Text,
                   BuiltInParameterGroup.PG_DATA, SoftWareType.Revit, out StringBuilder _, true);
                JtParameter.CreateSharInfo(commandData.Application.Application, Doc, ParameterName6, builtInCategory, ParameterType.Text,
                   BuiltInParameterGroup.PG_DATA, SoftWareType.Revit, out StringBuilder _, true);
                JtParameter.CreateSharInfo(commandData.Application.Application, Doc, ParameterName7, builtInCategory, ParameterType.Text,
                   BuiltInParameterGroup.PG_DATA, SoftWareType.Revit, out StringBuilder _, true);
                JtParameter.CreateSharInfo(commandData.Application.Application, Doc, ParameterName8, builtInCategory, ParameterType.Text,
                   BuiltInParameterGroup.PG_DATA, SoftWareType.Revit, out StringBuilder _, true);
                JtParameter.CreateSharInfo(commandData.Application.Application, Doc, ParameterName9, builtInCategory, ParameterType.Text,
                   BuiltInParameterGroup.PG_DATA, SoftWareType.Revit, out StringBuilder _, true);
                JtParameter.CreateSharInfo(commandData.Application.Application, Doc, ParameterName10, builtInCategory, ParameterType.Text,
                   BuiltInParameterGroup.PG_DATA, SoftWareType.Revit, out StringBuilder _, true);
                JtParameter.CreateSharInfo(commandData.Application.Application, Doc, ParameterName11, builtInCategory, ParameterType.Text,
                   BuiltInParameterGroup.PG_DATA, SoftWareType.Revit, out StringBuilder _, true);
                JtParameter.CreateSharInfo(commandData.Application.Application, Doc, ParameterName12, builtInCategory, ParameterType.Text,
                   BuiltInParameterGroup.PG_DATA, SoftWareType.Revit, out StringBuilder _, true);
                // An exception from any call leaves this group unassimilated; DoWork's catch then
                // rolls back the outer group.
                tranGroup.Assimilate();
            }
        }
    }
}
