/*
 * Revit command that writes family parameters listed in an Excel sheet into every .rfa file under
 * a chosen folder, with helpers that copy parameters from one family file into another. DoWork
 * only registers an external event and shows the FileRead window modeless, passing this command.
 * GetExcelDatas closes that window, then reads the Excel path and folder from its fields. It reads
 * six columns into parallel lists and turns each named row into a ParameterEntity. It then opens,
 * edits, saves and closes each family in turn and logs every step.
 */
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using ObnoRex.Common.Bim.RevitTools;
using ObnoRex.Common.Bim.Revit;
using UniversalTools.ExtEvent;
using OfficeOpenXml;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using UniversalTools.TransferParameter.form;

namespace UniversalTools.TransferParameter.cmd
{
    /// <summary>
    /// Manual mode means every change below is made inside Transactions the code starts itself, on
    /// whichever document it edits.
    /// </summary>
    [Transaction(TransactionMode.Manual)]
    public class AutoFamilyParameter : YjBaseCommand
    {
        /// <summary>
        /// Kept so GetExcelDatas can read the window's excelfilePath and folderPath and close it.
        /// </summary>
        private UniversalTools.TransferParameter.form.FileRead fileRead;
        public override Autodesk.Revit.UI.Result DoWork(Autodesk.Revit.UI.ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            JtCath.DeleteLog("D:\\FamilyParameter.log");
            // The window is shown with Show, not ShowDialog, so DoWork returns Succeeded at once;
            // whatever the window triggers later goes through the external event registered here.
            ExternalEventPro externalEvent = new ExternalEventPro(Doc, null);
            externalEvent.RegisterEvent();
            fileRead = new FileRead(this, externalEvent);
            fileRead.WindowStartupLocation = WindowStartupLocation.CenterScreen;
            ObnoRex.Common.Bim.Form.ParentWPFOwner.SetWinOwner(fileRead);
            fileRead.Show();
            return Autodesk.Revit.UI.Result.Succeeded;
        }
        /// <summary>
        /// Returns the full paths of all files under folderPath, searched recursively, whose names
        /// contain .rfa; a tree with no matches gives an empty array.
        /// </summary>
        public string[] GetFamilyFiles(string folderPath)
        {
            List<string> lstPathFile = new List<string>();
            ForeachFile(folderPath, ".rfa", ref lstPathFile);
            return lstPathFile.ToArray();
        }

        /// <summary>
        /// Foreach all folder or files
        /// </summary>
        /// <param name="filePathByForeach">file directory main .</param>
        /// <param name="extension">file extensions</param>
        /// <param name="results">it's all the files .</param>
        public static void ForeachFile(string filePathByForeach, string extension, ref List<string> results)
        {
            // Files in this folder are added before recursing, so each directory's matches come
            // ahead of its subfolders' matches, depth-first.
            DirectoryInfo dirInfo = new DirectoryInfo(filePathByForeach);
            DirectoryInfo[] subDirectories = dirInfo.GetDirectories();
            FileInfo[] fileArray = dirInfo.GetFiles();
            foreach (FileInfo file in fileArray)
            {
                // This is a substring test on the name, not a check of its ending; results is
                // shared by every recursive call and is only appended to.
                if (file.Name.Contains(extension))
                {
                    results.Add(file.DirectoryName + "\\" + file.Name);
                }
            }
            foreach (DirectoryInfo item in subDirectories)
            {
                ForeachFile(item.FullName, extension, ref results);
            }
        }

        /// <summary>
        /// Closes the window first, then runs the whole import; any exception outside the per-file
        /// and per-parameter handlers ends the run and is shown through DFExecption.
        /// </summary>
        public void GetExcelDatas()
        {
            fileRead.Close();
            try
            {
                string path = fileRead.excelfilePath;
                ObnoRex.Common.Entity.DebugLog.DebugLog debugLog = new ObnoRex.Common.Entity.DebugLog.DebugLog("FamilyParameter.log", "D:\\");
                // Sheet index 0 is the first worksheet because GetExcelColumnValue sets
                // IsWorksheets1Based to false; data starts at row 2, leaving row 1 for headers.
                int sheetIndex = 0;
                int sheetStart = 2;
                // Each column is read on its own; an empty cell reads as "", so every list holds one
                // entry a row and rows are paired by list position.
                List<string> lstName = GetExcelColumnValue(path, sheetIndex, 1, sheetStart);
                // Columns 1 to 6 hold name, group, parameter type, instance or type, rules and
                // value, in the order ParameterEntity's constructor takes them.
                List<string> lstGroup = GetExcelColumnValue(path, sheetIndex, 2, sheetStart);
                List<string> lstType = GetExcelColumnValue(path, sheetIndex, 3, sheetStart);
                List<string> lstInstanceOrSymbol = GetExcelColumnValue(path, sheetIndex, 4, sheetStart);
                List<string> lstRules = GetExcelColumnValue(path, sheetIndex, 5, sheetStart);
                List<string> lstValue = GetExcelColumnValue(path, sheetIndex, 6, sheetStart);
                List<ParameterEntity> parameters = new List<ParameterEntity>();
                // Driven by the name column: a row with no name adds nothing.
                for (int i = 0; i < lstName.Count; i++)
                {
                    if (lstName[i].Length == 0)
                        continue;
                    // A row whose ParameterEntity constructor throws is dropped with no log entry.
                    try
                    {
                        parameters.Add(new ParameterEntity(lstName[i], lstGroup[i], lstType[i], lstInstanceOrSymbol[i], lstRules[i], lstValue[i]));
                    }
                    catch (Exception)
                    {

                    }
                }
                // Every family file gets the same parameter list; a failure on one file is logged
                // and the loop moves on to the next.
                string[] files = GetFamilyFiles(fileRead.folderPath);//Get the family files under the folder
                foreach (string file in files)
                {
                    Document currFamilyDoc = null;
                    try
                    {
                        debugLog.Error("\n" + file);
                        // Opens the file in the background; it is saved, then closed below.
                        currFamilyDoc = commandData.Application.Application.OpenDocumentFile(file);
                        // The group bundles this file's transactions, but each parameter commits
                        // its own, so a parameter that fails midway does not undo the others.
                        using (TransactionGroup transGroup = new TransactionGroup(currFamilyDoc, "参数"))
                        {
                            transGroup.Start();
                            FamilyManager currFamilyManager = currFamilyDoc.FamilyManager;
                            FamilyParameterSet currParameters = currFamilyManager.Parameters;
                            foreach (var item in parameters)
                            {
                                string name = item.Name;
                                ParameterType type = item.Type;
                                string value = item.Value;
                                FamilyParameter param = null;
                                try
                                {
                                    // Looks up an existing parameter by exact, case-sensitive
                                    // name; a match is reused, so it keeps its own group, type and
                                    // instance setting.
                                    foreach (FamilyParameter famParam in currParameters)
                                    {
                                        String famParamName = famParam.Definition.Name;
                                        if (name.Equals(famParamName))
                                        {
                                            param = famParam;
                                            break;
                                        }
                                    }
                                    // Only a name that was not found is created, with the row's
                                    // group, type and instance flag.
                                    if (param == null)
                                    {
                                        BuiltInParameterGroup group = item.Group;
                                        bool isInstance = item.InstanceOrSymbol;
                                        using (Transaction transCreate = new Transaction(currFamilyDoc, "创建参数"))
                                        {
                                            transCreate.Start();
                                            param = currFamilyManager.AddParameter(name, group, type, isInstance);
                                            transCreate.Commit();
                                        }
                                        debugLog.Error("创建" + name + " 参数成功");
                                    }
                                    // A value cell reading 空 leaves the value untouched; any other
                                    // text, including an empty cell's "", goes on to the set step.
                                    if (param != null && value != "空")
                                    {
                                        using (Transaction transSet = new Transaction(currFamilyDoc, "添加参数"))
                                        {
                                            transSet.Start();
                                            // Only Length, Text and URL get a value. Length uses
                                            // double.Parse in the current culture and reads
                                            // millimetres, converted to Revit internal units
                                            // (feet). Non-numeric text throws and is logged as a
                                            // failure.
                                            if (type == ParameterType.Length)
                                            {
                                                // For example, a cell of 3000 gives 3000 / 304.8 ≈
                                                // 9.843 feet.
                                                double douval = double.Parse(value) / 304.8;
                                                currFamilyManager.Set(param, douval);
                                            }
                                            else if (type == ParameterType.Text)
                                            {
                                                currFamilyManager.Set(param, value);
                                            }
                                            else if (type == ParameterType.URL)
                                            {
                                                currFamilyManager.Set(param, value);
                                            }
                                            // For any other type no branch runs and the
                                            // transaction commits with no change, but the success
                                            // line below is still logged.
                                            transSet.Commit();
                                        }
                                        debugLog.Error("添加" + name + " 参数信息成功");
                                    }

                                }
                                catch (Exception)
                                {
                                    // Logged per parameter; the loop goes on with the next
                                    // parameter of the same file.
                                    debugLog.Error("添加" + name + " 参数失败\n");
                                }
                            }
                            // The group is committed even when some parameters failed, so the
                            // changes that succeeded are kept and then saved.
                            transGroup.Commit();
                        }
                        currFamilyDoc.Save(new SaveOptions());
                    }
                    catch (Exception)
                    {
                        // Catches failures in opening, the group or the save; finally still closes
                        // the document if it was opened.
                        debugLog.Error(file + "，该族文件添加数据失败");
                    }
                    finally
                    {
                        // Saved above when it got that far; closing does not save again.
                        currFamilyDoc?.Close(false);
                    }
                }
                // Shown after the loop no matter what failed; per-file and per-parameter failures
                // appear only in the log.
                Autodesk.Revit.UI.TaskDialog.Show("R", "读取成功，全部录入");
            }
            catch (Exception e)
            {
                ObnoRex.Common.Util.DFExecption.ShowException(e);
            }
        }
        //读取Excel
        private static List<string> GetExcelColumnValue(string path, int sheetIndex, int columnIndex, int start)
        {
            // Reads one column from row start through the sheet's last used row, one string per
            // row, so every call on the same sheet returns the same count; for example, start 2
            // with last row 10 gives 9 entries.
            List<string> results = new List<string>();
            // The file is opened read-only once per column call and disposed in finally, so it is
            // not held open between calls.
            FileStream fs = new FileStream(path, FileMode.Open, FileAccess.Read);
            ExcelPackage excelPackage = new ExcelPackage(fs);
            excelPackage.Compatibility.IsWorksheets1Based = false;
            ExcelWorksheet sheet = excelPackage.Workbook.Worksheets[sheetIndex];
            try
            {
                for (int i = start; i <= sheet.Dimension.End.Row; i++)
                {
                    var cell = sheet.Cells[i, columnIndex];
                    // EPPlus cells are addressed 1-based by row and column; a cell with no value
                    // becomes an empty string.
                    results.Add(cell?.Value?.ToString() ?? "");
                }
            }
            catch
            {
                throw;
            }
            finally
            {
                sheet.Dispose();
                excelPackage.Dispose();
                fs.Dispose();
            }
            return results;
        }
        //修改rfa文件参数的值
        public void SetValue(Document familyDoc, string familyFilePath)
        {
            // Declared before the try so that finally can close the source family however the
            // method exits.
            Document sourceFamilyDoc = null;
            try
            {
                FamilyManager currFamilyManager = familyDoc.FamilyManager;
                FamilyParameterSet familyParameterSet;
                FamilyType currType;
                // Reads the source family file the caller names; it is closed again at the end.
                familyParameterSet = ReadValue(familyFilePath, out currType, out sourceFamilyDoc);
                // Without a current type in the source there is nothing to read values from, so
                // nothing is added; finally still closes the source.
                if (currType == null)
                {
                    Autodesk.Revit.UI.TaskDialog.Show("Sunset Gallery", "目标族或当前族不存在族类型，请添加！");
                    return;
                }
                System.Text.StringBuilder stringBuilder = new System.Text.StringBuilder();
                stringBuilder.Append("成功添加:\n");
                // This iterates the source document's parameter set, which is why the source must
                // stay open until the loop ends.
                foreach (FamilyParameter param in familyParameterSet)
                {
                    try
                    {
                        bool isInstance = param.IsInstance;
                        Definition definition = param.Definition;
                        string paraName = definition.Name;
                        BuiltInParameterGroup pgroup = definition.ParameterGroup;
                        ParameterType type = definition.ParameterType;
                        FamilyParameter famParam;
                        using (Transaction transCreate = new Transaction(familyDoc, "创建"))
                        {
                            transCreate.Start();
                            famParam = currFamilyManager.AddParameter(paraName, pgroup, type, isInstance);
                            transCreate.Commit();
                        }
                        using (Transaction transSet = new Transaction(familyDoc, "设置"))
                        {
                            transSet.Start();
                            if (type == ParameterType.Length)
                            {
                                // Both families store Length in Revit internal units, so the value
                                // is copied with no conversion.
                                double douval = (double)currType.AsDouble(param);
                                currFamilyManager.Set(famParam, douval);
                            }
                            else if (type == ParameterType.Text)
                            {
                                string value = currType.AsString(param);
                                currFamilyManager.Set(famParam, value);
                            }
                            transSet.Commit();
                        }
                        stringBuilder.Append(paraName + "\n");
                    }
                    catch (Exception e)
                    {
                        // An error whose message contains "is already in use" skips the parameter
                        // silently and leaves it off the success list; other errors are shown and
                        // the loop continues.
                        if (e.Message.Contains("is already in use"))
                        {
                            continue;
                        }
                        RevitShowMessage.ShowExceptionMessage(e);
                    }
                }
                Autodesk.Revit.UI.TaskDialog.Show("Sunset Gallery", stringBuilder.ToString());
            }
            catch (Exception e)
            {
                RevitShowMessage.ShowExceptionMessage(e);
            }
            finally
            {
                // The source is only read, so it closes without saving.
                sourceFamilyDoc?.Close(false);
            }
        }
        //读取rfa文件参数的值
        public FamilyParameterSet ReadValue(string familyFilePath, out FamilyType currType, out Document currFamilyDoc)
        {
            // The caller owns currFamilyDoc and must close it, and only after it has finished with
            // the returned parameter set and type.
            currFamilyDoc = this.commandData.Application.Application.OpenDocumentFile(familyFilePath);
            FamilyManager currFamilyManager = currFamilyDoc.FamilyManager;
            FamilyParameterSet currParameters = currFamilyManager.Parameters;
            currType = currFamilyManager.CurrentType;
            return currParameters;
        }
    }
}
