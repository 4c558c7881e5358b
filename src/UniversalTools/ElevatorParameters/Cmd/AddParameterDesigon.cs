/*
 * Fills shared text parameters on specialty-equipment instances from an Excel workbook. DoWork
 * registers an external event and shows a modeless window that holds a reference back to this
 * command. When the user confirms, the window hands AddParameter to the event. AddParameter reads
 * columns 1 to 28 of the first sheet and keeps rows whose column 8 contains "DT". It parses column
 * 28 into name–value pairs with GetParmeterValue, creates each name as a shared parameter and
 * writes its value onto a matching instance.
 */
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using ObnoRex.Common.Bim.Revit;
using ObnoRex.Common.Bim.RevitTools;
using ObnoRex.RevitCommon.ExternalEventHelper;
using ObnoRex.RevitCommon.LogHelper;
using ObnoRex.Common.Bim.Form;
using System;
using System.Collections.Generic;
using System.Text;
using System.Windows;
using System.Linq;
using OfficeOpenXml;
using UniversalTools.ElevatorParameters.Form;
using UniversalTools.ElevatorParameters.Util;

namespace UniversalTools.ElevatorParameters.Cmd
{
    [Transaction(TransactionMode.Manual)]
    public class AddParameterDesigon: YjBaseCommand
    {

        /// <summary>
        /// Set in DoWork and read in AddParameter for the chosen path, so AddParameter can only run
        /// after DoWork has created the window.
        /// </summary>
        private SelectExel selectExel;
        private DebugLog debugLog = new DebugLog("mylog", "D:\\");
        public override Result DoWork(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            var exEvent = new ExternalEventUtil(Doc, null);
            exEvent.RegisterEvent();
            selectExel = new SelectExel(this, exEvent);
            selectExel.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterScreen;           
            ParentWPFOwner.SetWinOwner(selectExel);
            selectExel.Show();
            return Result.Succeeded;
        }

        public void AddParameter()
        {
            selectExel.Close();
            try
            {
                string filePath = selectExel.filePath;
                int sheetIndex = 0;
                
                Dictionary<int, List<string>> columnValues = new Dictionary<int, List<string>>();
                for (int columnIndex = 1; columnIndex < 29; columnIndex++) 
                {
                    List<string> cvalue = ElevatorUtil.GetExcelColumnValue(filePath, sheetIndex, columnIndex);
                    columnValues.Add(columnIndex, cvalue);
                }
                
                string marker = "DT";
                BuiltInCategory[] builtInCategory = new BuiltInCategory[] { BuiltInCategory.OST_SpecialityEquipment };
                // Empty cells are kept as "", so every column has one entry a row and index i is
                // the same row in each.
                int count = columnValues.First().Value.Count;


                var instances = JtFilter.GetElementsByClassAndCategory<FamilyInstance>(Doc, BuiltInCategory.OST_SpecialityEquipment, null);

                #region 获取表格中需要的数据
                // For each kept row, the column-8 text is the fragment matched against family type
                // names, and column 28 holds the parameters. For example, "DT-01" contains "DT",
                // so instances whose type name contains "DT-01" are candidates.
                for (int i = 0;i< count;i++)
                {
                    var typeFragment = columnValues[8][i];
                    if (typeFragment.Contains(marker)) 
                    {
                        try
                        {
                            string columnValue_28 = columnValues[28][i];
                            var keyValues = GetParmeterValue(columnValue_28);

                            

                            foreach (var item in keyValues)
                            {
                                JtParameter.CreateSharInfo(commandData.Application.Application, Doc, item.Key, builtInCategory, ParameterType.Text, BuiltInParameterGroup.PG_TEXT, SoftWareType.Revit, out StringBuilder _, true);


                                using (Transaction trans = new Transaction(Doc, "Transaction"))
                                {
                                    trans.Start();

                                    foreach (var instance in instances)
                                    {
                                        
                                            // The break stops at the first instance, in collector
                                            // order, whose type name contains the fragment, so
                                            // each pair is written to one element only.
                                            if (instance.Symbol.Name.Contains(typeFragment))
                                            {
                                                instance.GetParameter(item.Key).Set(item.Value);
                                                break;
                                            }
                                            
                                        
                                    }

                                    trans.Commit();
                                }
                            }
                            
                        }
                        catch (Exception)
                        {
                            // Any exception in a row, such as a parameter missing on the instance
                            // or a repeated key from the parser, abandons that row's remaining
                            // pairs. Pairs already committed are kept.
                            continue;
                        }

                    }
                    
                }
                #endregion

                JtTaskDialog.Show(TaskDialog, "修改成功！");
            }
            catch (Exception e)
            {
                e.ShowExceptionMessage();
            }
        }

        /// <summary>
        /// Each line loses its first two characters and is then split on the full-width colon '：'.
        /// For example, "1.Brand：X" becomes "Brand：X", giving key "Brand" and value "X". Lines that
        /// do not give exactly two parts are skipped, and a repeated key makes Add throw.
        /// </summary>
        public Dictionary<string,string> GetParmeterValue(string value)
        {
            Dictionary<string, string> keyValues = new Dictionary<string, string>();
            string[] array = value.Split('\n');
            foreach (string item in array)
            {
                string str = "";
                for (int i = 2; i < item.Length; i++)
                {
                    str += item[i];
                }
                string[] strs = str.Split('：');
                if (strs.Length != 2)
                {
                    continue;
                }
                keyValues.Add(strs[0], strs[1]);
                
            }
            return keyValues;
        }
    }
}
