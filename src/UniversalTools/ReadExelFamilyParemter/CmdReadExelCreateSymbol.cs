/*
 * Lets the user pick an Excel sheet and four column letters, then creates cable tray types from
 * its rows. DoWork registers an external event and opens a modeless window that holds this
 * command. Create reads the window's file path and letter choices, reads those columns from row 5
 * down, and calls CreateTrunking once for each row that has a code. CreateTrunking duplicates the
 * first cable tray type in the document under the name "code-name-size", then sets its height. The
 * file also holds an NPOI workbook writer, an OLE DB reader for the first sheet, and a registry
 * lookup of an application's install path.
 */
using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.Data;
using System.Data.OleDb;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Windows;

using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Electrical;
using Autodesk.Revit.DB.ExtensibleStorage;
using Autodesk.Revit.DB.Structure;
using Autodesk.Revit.UI;
using Microsoft.Win32;

using ObnoRex.Common.Bim.Form;
using ObnoRex.Common.Bim.Revit;
using ObnoRex.Common.Bim.RevitTools;
using OfficeOpenXml;
using UniversalTools.ExtEvent;
using UniversalTools.ReadExelCreateSymbol.form;
using Window = System.Windows.Window;


namespace UniversalTools.ReadExelFamilyParemter
{
    [Transaction(TransactionMode.Manual)]
    public class CmdReadExelCreateSymbol : YjBaseCommand
    {

        /// <summary>
        /// Both fields are set in DoWork, and Create reads selectFile. Create therefore works only
        /// after DoWork has run.
        /// </summary>
        ExternalEventPro ExternalEventPro;
        SelectFile selectFile;

        public override Result DoWork(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            

            ExternalEventPro = new ExternalEventPro(Doc, null);
            // The event is registered before the window is built, because the window is given it
            // together with this command.
            ExternalEventPro.RegisterEvent();

            selectFile = new SelectFile(ExternalEventPro, this);
            selectFile.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterScreen;
            ParentWPFOwner.SetWinOwner(selectFile);
            // Show does not block, so DoWork returns Succeeded at once while the window stays
            // open.
            selectFile.Show();


            return Result.Succeeded;
        }

        public void Create()
        {
            // The window is closed first, but its file path and text boxes are still read below.
            selectFile.Close();
            try
            {
                string filePath = selectFile.filePath;
                // Index 0 is the first worksheet, because GetExcelColumnValue treats worksheet
                // numbering as 0-based.
                int sheetIndex = 0;
                int name = 0;
                int num = 0;
                int size = 0;
                int height = 0;
                // The letters A to E map to column numbers 1 to 5, so "C" gives 3. Any other text,
                // including an empty box, gives 0.
                switch (selectFile.name.Text)
                {
                    case "A":
                        name = 1;
                        break;
                    case "B":
                        name = 2;
                        break;
                    case "C":
                        name = 3;
                        break;
                    case "D":
                        name = 4;
                        break;
                    case "E":
                        name = 5;
                        break;
                    default:
                        name = 0;
                        break;
                }
                // This uses the same letter mapping, for the column holding the code.
                switch (selectFile.num.Text)
                {
                    case "A":
                        num = 1;
                        break;
                    case "B":
                        num = 2;
                        break;
                    case "C":
                        num = 3;
                        break;
                    case "D":
                        num = 4;
                        break;
                    case "E":
                        num = 5;
                        break;
                    default:
                        num = 0;
                        break;
                }
                // This uses the same letter mapping, for the size column, which is used only in
                // the type name.
                switch (selectFile.size.Text)
                {
                    case "A":
                        size = 1;
                        break;
                    case "B":
                        size = 2;
                        break;
                    case "C":
                        size = 3;
                        break;
                    case "D":
                        size = 4;
                        break;
                    case "E":
                        size = 5;
                        break;
                    default:
                        size = 0;
                        break;
                }
                // This uses the same letter mapping, for the height column.
                switch (selectFile.height.Text)
                {
                    case "A":
                        height = 1;
                        break;
                    case "B":
                        height = 2;
                        break;
                    case "C":
                        height = 3;
                        break;
                    case "D":
                        height = 4;
                        break;
                    case "E":
                        height = 5;
                        break;
                    default:
                        height = 0;
                        break;
                }
                // Each call reopens the file and returns that column's cells from row 5 down, a
                // blank cell as an empty string, so the four lists pair by sheet row.
                List<string> colName = GetExcelColumnValue(filePath, sheetIndex, name); //读取列
                List<string> colNum = GetExcelColumnValue(filePath, sheetIndex, num); //读取列
                List<string> colSize = GetExcelColumnValue(filePath, sheetIndex, size); //读取列
                List<string> colHeight = GetExcelColumnValue(filePath, sheetIndex, height); //读取列

                // Every list comes from the same sheet range, starting at row 5, so all four have
                // one entry per row and index i refers to the same row in each.
                List<CableTrayType> NewTrunkingTypes = new List<CableTrayType>();
                //创建桥架类型
                for (int i = 0; i < colNum.Count; i++)
                {
                    // A row with a blank code cell is left out.
                    if (colNum[i] == "")
                    {
                        continue;
                    }
                    // A row with code "Q1", name "Tray" and size "200x100" asks for a type named
                    // "Q1-Tray-200x100".
                    CableTrayType trunkingType = CreateTrunking(colNum[i], colName[i], colSize[i], colHeight[i]);
                    NewTrunkingTypes.Add(trunkingType);
                }
                // The reported count is the number of rows with a code. It includes entries where
                // CreateTrunking returned null because the name already existed.
                RevitShowMessage.ShowDebug(TaskDialog, "成功识别：" + NewTrunkingTypes.Count + " 个。");
            }
            catch (System.Exception e)
            {
                // Each created type is committed in its own transaction. If a later row throws,
                // the types made for earlier rows remain, and the error is only shown.
                RevitShowMessage.ShowExceptionMessage(e, null);
            }



        }


        /// <summary>
        /// Returns null when the document has no cable tray types or the name is already taken.
        /// Otherwise it returns the new duplicate. The types are re-collected on every call, so a
        /// type made for an earlier row counts in the name check.
        /// </summary>
        public CableTrayType CreateTrunking(string num, string name, string size, string height)
        {
            CableTrayType NewTrunkingType = null;
            Type[] filterTypes = { typeof(CableTrayType) };
            List<CableTrayType> types = JtFilter.GetFilter(Doc, filterTypes).Select(x => x as CableTrayType).ToList();
            //表格中的信息
            string TypeNme = num + "-" + name + "-" + size;
            // With no cable tray type to copy from, nothing is created and null is returned.
            if (types.Count > 0)
            {

                if (types.Select(x => x.Name).Contains(TypeNme))
                {
                    return null;
                }
                else
                {
                    // Everything except the name and the height is copied from whichever cable
                    // tray type the filter lists first.
                    CableTrayType baseType = types.First();
                    using (Transaction transction = new Transaction(Doc, "复制类型"))
                    {
                        transction.Start();
                        JtTransaction.HandleError(transction);
                        NewTrunkingType = baseType.Duplicate(TypeNme) as CableTrayType;

                        // The height is a length parameter: the sheet's millimetres are set in feet.
                        // A blank height cell keeps the height copied from the base type.
                        if (height != "")
                            NewTrunkingType.get_Parameter(BuiltInParameter.RBS_CABLETRAY_HEIGHT_PARAM).Set(Convert.ToDouble(height).MM2FOOT());

                        transction.Commit();
                    }
                }


            }

            return NewTrunkingType;
        }


        /// <summary>
        /// Opens the workbook and writes "test" into the first cell of the first row of its first
        /// sheet. It then saves the whole workbook to the fixed export path, and FileMode.Create
        /// overwrites any file already there.
        /// </summary>
        public void loadNOPI(string importExcelPath)
        {
            string exportExcelPath = "E:\\export.xlsx";

            NPOI.SS.UserModel.IWorkbook wk = NPOI.SS.UserModel.WorkbookFactory.Create(importExcelPath);
            NPOI.SS.UserModel.ISheet sheet = wk.GetSheetAt(0);

            NPOI.SS.UserModel.IRow row = sheet.GetRow(0);
            row.CreateCell(0).SetCellValue("test");

            //创建IO流
            FileStream stm = new FileStream(exportExcelPath, FileMode.Create, FileAccess.ReadWrite);
            wk.Write(stm);
            stm.Close();
        }

        public void loadPGSQL(string path, int _id)
        {
            DataTable data = null;
            try
            {
                string Path = path;
                // For "D:\\a\\list.xlsx", PathES is "list" and PathOne is "xlsx". The extension
                // check below is an exact, case-sensitive match.
                string PathES = path.Substring(path.LastIndexOf("\\") + 1, path.LastIndexOf(".") - path.LastIndexOf("\\") - 1);
                string PathOne = path.Substring(path.LastIndexOf(".") + 1, path.Length - path.LastIndexOf(".") - 1);

                string connStr = null;
                if (PathOne == "xlsx")
                {
                    // The ACE provider reads .xlsx and the Jet provider reads .xls. HDR=YES takes
                    // the first sheet row as column names, and IMEX=1 reads mixed-type columns as
                    // text.
                    connStr = "Provider=Microsoft.ACE.OLEDB.12.0;Data Source=" + Path + ";Extended Properties='Excel 12.0 Xml;HDR=YES;IMEX=1';";
                }
                else if (PathOne == "xls")
                {
                    connStr = "Provider= Microsoft.Jet.OLEDB.4.0;Data Source=" + Path + ";Extended Properties='Excel 8.0;HDR=YES;IMEX=1';";
                }
                using (OleDbConnection conn = new OleDbConnection(connStr))
                {
                    conn.Open();
                    // Restricting the schema to type "Table" lists the workbook's sheets. Column 2
                    // of a row is TABLE_NAME, so the first row returned gives the sheet that is
                    // queried.
                    DataTable mSchemaTable = conn.GetOleDbSchemaTable(OleDbSchemaGuid.Tables, new object[] { null, null, null, "Table" });
                    string tableName = mSchemaTable.Rows[0][2].ToString();
                    string strExce = string.Format("SELECT * FROM [{0}]", tableName);
                    MessageBox.Show(tableName);
                    // The adapter is given the connection string rather than the open connection,
                    // so it opens its own connection to fill the data set.
                    OleDbDataAdapter adapter = new OleDbDataAdapter(strExce, connStr);
                    DataSet ds = new DataSet();
                    adapter.Fill(ds);

                    data = ds.Tables[0];
                }

            }
            catch (Exception e)
            {
                MessageBox.Show(e.ToString());
            }
        }



        /// <summary>
        /// Looks up softName.exe under the App Paths key in HKEY_LOCAL_MACHINE and takes the key's
        /// default value. "excel", for example, reads "...\\App Paths\\excel.exe".
        /// </summary>
        public static bool TryGetSoftwarePath(string softName, out string path)
        {
            RegistryKey HKML = null;
            RegistryKey locationKey = null;
            var fileLocation = string.Empty;
            const string subkey = @"SOFTWARE\Microsoft\Windows\CurrentVersion\App Paths\";
            const string name = "";
            object registryValue = null;
            try
            {
                HKML = Registry.LocalMachine;
                locationKey = HKML.OpenSubKey(subkey + softName + ".exe", false);
                var registryKind = RegistryValueKind.Unknown;
                if (locationKey != null)
                {
                    registryValue = locationKey.GetValue(name);
                    // GetValueKind throws when the key has no default value.
                    if (registryValue != null)
                        registryKind = locationKey.GetValueKind("");
                }
                // Only a string value is accepted, so a default value of any other registry kind
                // leaves the path unfound.
                if ((registryKind == RegistryValueKind.String) && (registryValue != null))
                {
                    fileLocation = registryValue.ToString();
                }
            }
            catch (System.Security.SecurityException e)
            {
                // Permission failures are rethrown as SecurityException and any other failure as a
                // general Exception. Each keeps the original as its inner exception.
                throw new System.Security.SecurityException("You have no right to read the registry!", e);
            }
            catch (Exception e)
            {
                throw new Exception("Reading registry error!", e);
            }
            finally
            {
                HKML?.Close();
                locationKey?.Close();
            }

            // A missing key, a missing or non-string default value, and an empty string all end
            // here as not found: the method returns false and path is null.
            if (fileLocation != string.Empty)
            {
                path = fileLocation;
                return true;
            }

            path = null;
            return false;
        }


        /// <summary>
        /// 很重要的部分。将excel里的某一列转换成list
        /// </summary>
        /// <param name="path"></param>
        /// <param name="sheetIndex">工作表，从0开始</param>
        /// <param name="columnIndex">某列，从1开始</param>
        /// <returns></returns>
        static List<string> GetExcelColumnValue(string path, int sheetIndex, int columnIndex)
        {
            List<string> list = new List<string>();
            // The stream is opened before the try, so if opening it throws, the finally below does
            // not run.
            FileStream stream = new FileStream(path, FileMode.Open, FileAccess.Read);
            ExcelPackage package = null;
            ExcelWorksheet sheet = null;

            try
            {
                package = new ExcelPackage(stream);
                package.Compatibility.IsWorksheets1Based = false;
                sheet = package.Workbook.Worksheets[sheetIndex];
                // Reading starts at row 5, so the first four rows are treated as headings. A blank
                // cell keeps its place as an empty string, so every column gives one entry a row
                // of the sheet's used range.
                for (int j = 5; j <= sheet.Dimension.End.Row; j++)
                {
                    // Both indexes of Cells are 1-based: j is the sheet row and columnIndex the
                    // column.
                    var range = sheet.Cells[j, columnIndex];  //读取 第j行，第i列 的数据
                    if (range != null && range.Value != null)
                    {
                        list.Add(range.Value.ToString());
                    }
                    else
                    {
                        list.Add("");
                    }
                }
            }
            catch
            {
                throw;
            }
            finally
            {
                // The sheet, the package and the stream are released even when opening or reading
                // throws, so the file is not left open.
                sheet?.Dispose();
                package?.Dispose();
                stream.Dispose();
            }
            return list;
        }
    }




    public class Trunking
    {

        public string Name { get; set; }

        public string Size { get; set; }

        public string TypeName { get; set; }

        public string Height { get; set; }

    }

}
