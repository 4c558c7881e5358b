/*
 * Reads classification rows from an Excel sheet and writes them onto Specialty Equipment
 * instances, renaming each matched instance's type. DoWork registers an external event, shows the
 * file picker window without blocking and returns at once; Create does the work later, using the
 * path the window holds. Create turns the columns into DataInfos rows and reduces the document's
 * file name to a unit project name. It then hands each instance to SearchData inside one
 * transaction group. typeNames is shared across those calls, so every instance of a type is
 * matched by the type's first-seen name.
 */
using ObnoRex.Common.Bim.Revit;
using ObnoRex.Common.Bim.RevitTools;
using ObnoRex.RevitCommon.ExternalEventHelper;
using ObnoRex.RevitCommon.LogHelper;
using ObnoRex.Common.Bim.Form;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using UniversalTools.ElevatorParameters.Entity;
using UniversalTools.ElevatorParameters.Form;
using UniversalTools.ElevatorParameters.Util;

namespace UniversalTools.ElevatorParameters.Cmd
{
    [Autodesk.Revit.Attributes.Transaction(TransactionMode.Manual)]
    public class ElevatorParametersCmd : YjBaseCommand
    {
        private readonly DebugLog debugLog = new DebugLog("mylog", @"D:\");
        private SelectExel selectExel;
        /// <summary>
        /// Maps a type id to its name as first read; entries are never removed, so they last as
        /// long as this command object.
        /// </summary>
        private readonly Dictionary<ElementId, string> typeNames = new Dictionary<ElementId, string>();

        public override Result DoWork(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            var eventHandler = new ExternalEventUtil(Doc, null);
            eventHandler.RegisterEvent();

            selectExel = new SelectExel(this, eventHandler)
            {
                WindowStartupLocation = System.Windows.WindowStartupLocation.CenterScreen
            };
            ParentWPFOwner.SetWinOwner(selectExel);
            // Show does not block, so DoWork returns Succeeded while the window is still open.
            selectExel.Show();
            return Result.Succeeded;
        }

        public void Create()
        {
            //把原窗口关掉，防止其再次打开时原来的内容仍然存在
            selectExel.Close();

            try
            {
                // The path stays readable on the window object after Close.
                var filePath = selectExel.filePath;
                var sheetIndex = 0;
                Dictionary<int, List<string>> allValue = new Dictionary<int, List<string>>();
                //列
                var columnCount = 20;
                // Columns 1 to 19 are read; only 2, 3, 4, 5, 6, 8 and 14 are used below. Empty
                // cells are kept as "", so every column has as many rows as column 1.
                for (var jj = 1; jj < columnCount; jj++)
                {
                    var values = ElevatorUtil.GetExcelColumnValue(filePath, sheetIndex, jj);
                    allValue.Add(jj, values);
                }

                //行
                var rows = allValue.First().Value.Count;

                var dataInfos = new List<DataInfos>();
                for (var i = 0; i < rows; i++)
                {
                    var dataInfo = new DataInfos
                    {
                        Profession = allValue[2][i],
                        SubProfessional = allValue[3][i],
                        SecondLevelSubSpecialties = allValue[4][i],
                        ComponentCategory = allValue[5][i],
                        ComponentSubcategory = allValue[6][i],
                        ComponentType = allValue[8][i],
                        ComponentTypeName = allValue[14][i]
                    };

                    dataInfos.Add(dataInfo);
                    // The log gets each row's seven fields, one per line, with a blank line
                    // between rows.
                    debugLog.Debug(dataInfo.Profession + "\n"
                                                       + dataInfo.SubProfessional + "\n"
                                                       + dataInfo.SecondLevelSubSpecialties + "\n"
                                                       + dataInfo.ComponentCategory + "\n"
                                                       + dataInfo.ComponentSubcategory + "\n"
                                                       + dataInfo.ComponentType + "\n"
                                                       + dataInfo.ComponentTypeName + "\n\n");
                }

                //单位工程
                string fileName = Path.GetFileNameWithoutExtension(Doc.PathName);

                // Checks run in order and the first hit wins. A name holding 航站楼扶梯工程 also holds
                // 扶梯, and the earlier, longer check keeps it from becoming 扶梯. A name with none of
                // these keeps the full file name.
                if (fileName.Contains(@"航站楼电梯工程"))
                {
                    fileName = @"航站楼电梯工程";
                }
                else if (fileName.Contains(@"航站楼扶梯工程"))
                {
                    fileName = @"航站楼扶梯工程";
                }
                else if (fileName.Contains(@"货运站电梯工程"))
                {
                    fileName = @"货运站电梯工程";
                }
                else if (fileName.Contains(@"机场综合业务楼"))
                {
                    fileName = @"机场综合业务楼";
                }
                else if (fileName.Contains(@"机场员工宿舍楼"))
                {
                    fileName = @"机场员工宿舍楼";
                }
                else if (fileName.Contains(@"扶梯"))
                {
                    fileName = @"扶梯";
                }
                else if (fileName.Contains(@"机场货运站楼"))
                {
                    fileName = @"机场货运站楼";
                }

                var instances = JtFilter.GetElementsByClassAndCategory<FamilyInstance>(Doc, BuiltInCategory.OST_SpecialityEquipment);

                // Assimilate merges the per-instance transactions from SearchData into one undo
                // step.
                using (var group = new TransactionGroup(Doc, "添加参数"))
                {
                    group.Start();
                    foreach (var instance in instances)
                    {
                        // A failing instance is reported by id and skipped; the loop goes on, and
                        // instances already written keep their changes.
                        try
                        {
                            SearchData(instance, dataInfos, fileName);
                        }
                        catch (System.Exception)
                        {
                            Autodesk.Revit.UI.TaskDialog.Show("R", instance.Id + "");
                        }
                    }

                    group.Assimilate();
                }

                Autodesk.Revit.UI.TaskDialog.Show("R", @"提取成功！");
            }
            catch (System.Exception e)
            {
                // Reached by failures outside the per-instance loop, such as reading the workbook.
                Autodesk.Revit.UI.TaskDialog.Show("R", @"提取失败！" + "\n\n" + e.Message + "\n" + e.StackTrace);
            }
        }

        /// <summary>
        /// Finds the first row whose ComponentType and the instance's type name contain one
        /// another. In its own transaction it renames the type and sets nine instance parameters:
        /// five from that row, two from the file-derived unit name and two fixed values.
        /// </summary>
        private void SearchData(FamilyInstance instance, List<DataInfos> dataInfos, string fileName)
        {
            // A type renamed for an earlier instance is matched by the name it had before, so
            // every instance of the type gets the same row.
            if (!typeNames.TryGetValue(instance.Symbol.Id, out var typeName))
            {
                typeName = typeNames[instance.Symbol.Id] = Doc.GetElement(instance.Symbol.Id).Name;
            }

            foreach (var item in dataInfos)
            {
                // The match works both ways, so a short ComponentType can match many types; rows
                // are therefore order sensitive. A row with no ComponentType matches none.
                if (item.ComponentType != "" && (item.ComponentType.Contains(typeName)
                    || typeName.Contains(item.ComponentType)))
                {
                    using (Transaction transaction = new Transaction(Doc, "修改构件类型"))
                    {
                        transaction.Start();
                        // Renaming the symbol changes it for every instance of that type; later
                        // instances of the type are still matched by its name before the rename.
                        Doc.GetElement(instance.Symbol.Id).Name = item.ComponentTypeName;
                        // If any of these calls throws, the exception leaves the using block
                        // before Commit, so disposing the transaction rolls back this instance's
                        // rename and values as well.
                        instance.GetParameter("专业").Set(item.Profession);
                        instance.GetParameter("子专业").Set(item.SubProfessional);
                        instance.GetParameter("二级子专业").Set(item.SecondLevelSubSpecialties);
                        instance.GetParameter("构件类别").Set(item.ComponentCategory);
                        instance.GetParameter("构件子类别").Set(item.ComponentSubcategory);
                        instance.GetParameter("单项工程").Set(@"新建示例民用机场工程电（扶）梯采购及安装项目");
                        instance.GetParameter("单位工程").Set(fileName);
                        // For a unit name U and a ComponentType T the value is U followed directly
                        // by T, with no separator.
                        string subUnitName = fileName + item.ComponentType;
                        instance.GetParameter("子单位工程").Set(subUnitName);
                        instance.GetParameter("阶段").Set(@"施工准备");
                        transaction.Commit();
                    }
                    // Only the first matching row is applied.
                    break;
                }
            }
        }
    }
}
