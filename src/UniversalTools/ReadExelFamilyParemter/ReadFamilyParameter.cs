/*
 * Fills family parameters and a copied .xls sheet from one row of an Excel workbook. DoWork opens
 * the SelectExel window without blocking and prefills its name box with the family file name. The
 * window's second button hands Create to the registered external event, so Create runs where Revit
 * accepts transactions. Create scans columns 11, 27 and 9 of the first sheet for the first row
 * whose values equal the window's name, location and model text, and then reads that row from many
 * other columns. It writes nine family parameters in one transaction, then saves a filled copy of
 * a template workbook beside the family file; the selectExel and externalEventPro fields carry the
 * state from DoWork to Create.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Electrical;
using Autodesk.Revit.DB.Mechanical;
using Autodesk.Revit.DB.Plumbing;
using Autodesk.Revit.UI;
using Autodesk.Revit.Attributes;
using ObnoRex.Common.Bim;
using ObnoRex.Common.Bim.Form;
using ObnoRex.Common.Bim.Revit;
using ObnoRex.Common.Bim.RevitTools;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using UniversalTools.BuildPath;
using UniversalTools.ExtEvent;
using System.IO;
using Microsoft.Win32;
using System;
using OfficeOpenXml;
using Excel = Microsoft.Office.Interop.Excel;
using System.Reflection;
using System.Text;

namespace UniversalTools.ReadExelFamilyParemter
{
    /// <summary>
    /// Manual mode means Revit opens no transaction for the command, so Create starts and commits
    /// its own.
    /// </summary>
    [Transaction(TransactionMode.Manual)]
    public class ReadFamilyParameter : YjBaseCommand
    {
        /// <summary>
        /// Created and registered in DoWork before the window, because the window's constructor
        /// needs it to queue Create.
        /// </summary>
        private ExternalEventPro externalEventPro;
        /// <summary>
        /// Create reads the chosen path and the name, model and location text from this window,
        /// even after it has closed the window.
        /// </summary>
        private SelectExel selectExel;
        public override Result DoWork(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            JtCath.DeleteLog();
            externalEventPro = new ExternalEventPro(Doc, null);
            externalEventPro.RegisterEvent();
            selectExel = new SelectExel(this,externalEventPro);
            selectExel.WindowStartupLocation = WindowStartupLocation.CenterScreen;
            ParentWPFOwner.SetWinOwner(selectExel);
            // Show does not block, so DoWork returns Succeeded at once while the window stays
            // open. Later document work must therefore come back through the external event rather
            // than running inside this command.
            selectExel.Show();
            // The family file name without its extension becomes the default device name, which
            // Create compares against column 11; the user can still edit it.
            selectExel.Name.Text=Path.GetFileNameWithoutExtension(Doc.PathName);
            return Result.Succeeded;
        }

        public void Create()
        {
            // The window is closed first, yet its filePath and text boxes are still read below.
            selectExel.Close();
            try
            {
                var excelPath = selectExel.filePath;
                // The output workbook is saved into this folder, the one that holds the family
                // file.
                var familyFolder = Path.GetDirectoryName(Doc.PathName);

                // This is the template that WriteExcel fills. It is taken from the program folder,
                // not from beside the family.
                var templatePath = BPath.ProgramPath + "\\ReadExelFamilyParemter\\TX-CCTV系统-XX设备.xls";

                #region 读取数据
                // Zero selects the first worksheet, because GetExcelColumnValue switches EPPlus to
                // 0-based sheet indexes.
                int sheetNum = 0;
                #region Excel中需要的行内容
                //设备名称
                var name = selectExel.Name.Text;
                //规格型号
                var num = selectExel.Num.Text;
                //安装位置
                var location = selectExel.Location.Text;

                #endregion

                #region 读取Excel信息

                var allName = GetExcelColumnValue(excelPath, sheetNum, 11);
                var allBox = GetExcelColumnValue(excelPath, sheetNum, 9);
                var allLocation = GetExcelColumnValue(excelPath, sheetNum, 27);
                // Stays -1 when no row matches. This includes a sheet whose last used row is above
                // row 5, where the lists are empty.
                int indexRow = -1;
                StringBuilder logText = new StringBuilder();
               

                // The loop runs over allName but indexes allLocation and allBox with the same i.
                // GetExcelColumnValue keeps a blank cell as an empty string, so every column's
                // list has one entry a sheet row and the three lists line up.
                for(int i=0; i < allName.Count; i++)
                {

                    // Each scanned row's three values are appended whether or not the row matches.
                    // The log is written once, after the loop.
                    logText.Append(allName[i]+"\n"+ allLocation[i] + "\n"+allBox[i]);
                    // Equals compares ordinally and is case-sensitive, so stray spaces in a cell
                    // or in the text box prevent a match.
                    if (allName[i].Equals(name))
                    {
                        if (allLocation[i].Equals(location))
                        {
                            // Takes the three characters at positions 7 to 9 of the column 9
                            // value; for 'ABCDEFG505XX' boxCode is '505'. Only rows that already
                            // match on name and location reach this line. A value shorter than ten
                            // characters throws, and the outer catch turns that into the generic
                            // failure message.
                            var boxCode = allBox[i].Substring(7).Substring(0, 3);
                            // num must therefore be exactly those three characters, and the break
                            // keeps the first matching row.
                            if(boxCode.Equals(num))
                            {
                                indexRow = i;
                                break;
                            }
                            
                        }
                        
                    }
                }
                Log.Debug(logText.ToString());

                #endregion

                #endregion
                // Everything below runs only for a matched row. Otherwise only the failure message
                // is shown, and neither the family nor any workbook is changed.
                if (indexRow != -1)
                {
                    #region Excel中需要的列内容

                    // All of these lists come from the same sheet and so have the same length as
                    // allName. Columns 18, 23 to 26 and 31 to 34 are not read.
                    var allBigNumber = GetExcelColumnValue(excelPath, sheetNum, 1);
                    var allItemCode = GetExcelColumnValue(excelPath, sheetNum, 2);
                    var allBigNum = GetExcelColumnValue(excelPath, sheetNum, 3);
                    var allCodeWZ = GetExcelColumnValue(excelPath, sheetNum, 4);
                    var allProductManager = GetExcelColumnValue(excelPath, sheetNum, 5);
                    var allTime = GetExcelColumnValue(excelPath, sheetNum, 6);
                    var allGys = GetExcelColumnValue(excelPath, sheetNum, 7);
                    var allSwr = GetExcelColumnValue(excelPath, sheetNum, 8);
                    var allBoxInfo = GetExcelColumnValue(excelPath, sheetNum, 10);
                    var allQty = GetExcelColumnValue(excelPath, sheetNum, 12);
                    var allJBD = GetExcelColumnValue(excelPath, sheetNum, 13);
                    var allAge = GetExcelColumnValue(excelPath, sheetNum, 14);
                    var allLevel = GetExcelColumnValue(excelPath, sheetNum, 15);
                    var allDJ = GetExcelColumnValue(excelPath, sheetNum, 16);
                    var allZJTime = GetExcelColumnValue(excelPath, sheetNum, 17);
                    var allManagerJsz = GetExcelColumnValue(excelPath, sheetNum, 19);
                    var allManagerGs = GetExcelColumnValue(excelPath, sheetNum, 20);
                    var allManagerFjs = GetExcelColumnValue(excelPath, sheetNum, 21);
                    var allManagerSwr = GetExcelColumnValue(excelPath, sheetNum, 22);
                    var allLocationInfo = GetExcelColumnValue(excelPath, sheetNum, 28);
                    var allReceiveTime = GetExcelColumnValue(excelPath, sheetNum, 29);
                    var allReceiver = GetExcelColumnValue(excelPath, sheetNum, 30);
                    var allRuntime = GetExcelColumnValue(excelPath, sheetNum, 35);
                    var allZJUnit = GetExcelColumnValue(excelPath, sheetNum, 36);
                    var allZJFzr = GetExcelColumnValue(excelPath, sheetNum, 37);
                    var allGCBH = GetExcelColumnValue(excelPath, sheetNum, 38);
                    var allCJJL = GetExcelColumnValue(excelPath, sheetNum, 39);
                    var allJDUnit = GetExcelColumnValue(excelPath, sheetNum, 40);
                    var allJDFzr = GetExcelColumnValue(excelPath, sheetNum, 41);
                    var allKGTime = GetExcelColumnValue(excelPath, sheetNum, 42);
                    var allYJTime = GetExcelColumnValue(excelPath, sheetNum, 43);
                    var allWHUnit = GetExcelColumnValue(excelPath, sheetNum, 44);
                    var allWHFzr = GetExcelColumnValue(excelPath, sheetNum, 45);
                    var allWHData = GetExcelColumnValue(excelPath, sheetNum, 46);
                    var allWHTime = GetExcelColumnValue(excelPath, sheetNum, 47);
                    var allWHNum = GetExcelColumnValue(excelPath, sheetNum, 48);
                    var allZZName = GetExcelColumnValue(excelPath, sheetNum, 49);
                    var allZZTime = GetExcelColumnValue(excelPath, sheetNum, 50);
                    var allZT = GetExcelColumnValue(excelPath, sheetNum, 51);

                    // Each of these stays null only when its column list is empty, which does not
                    // happen once a row has matched unless the workbook changes between reads.
                    string BigNumber = null;
                    string ItemCode = null;
                    string BigNum = null;
                    string CodeWZ = null;
                    string ProductMagnager = null;
                    string Time = null;
                    string Gys = null;
                    string Swr = null;
                    string Box = null;
                    string BoxInfo = null;
                    string Name = null;
                    string Qty = null;
                    string JBD = null;
                    string Age = null;
                    string Level = null;
                    string DJ = null;
                    string ZJTime = null;
                    string ManagerJsz = null;
                    string ManagerGs = null;
                    string ManagerFjs = null;
                    string ManagerSwr = null;
                    string Location = null;
                    string LocationInfo = null;
                    string ReceiveTime = null;
                    string Receiver = null;
                    string Runtime = null;
                    string ZJUnit = null;
                    string ZJFzr = null;
                    string GCBH = null;
                    string CJJL = null;
                    string JDUnit = null;
                    string JDFzr = null;
                    string KGTime = null;
                    string YJTime = null;
                    string WHUnit = null;
                    string WHFzr = null;
                    string WHData = null;
                    string WHTime = null;
                    string WHNum = null;
                    string ZZName = null;
                    string ZZTime = null;
                    string ZT = null;

                    // Every column's list has one entry a sheet row, so indexRow reads the matched
                    // row; a blank cell gives an empty string.
                    if (allBigNumber.Count > 0)
                        BigNumber = allBigNumber[indexRow];
                    if (allItemCode.Count > 0)
                        ItemCode = allItemCode[indexRow];

                    if (allBigNum.Count > 0)
                        BigNum = allBigNum[indexRow];
                    if (allCodeWZ.Count > 0)
                        CodeWZ = allCodeWZ[indexRow];
                    if (allProductManager.Count > 0)
                        ProductMagnager = allProductManager[indexRow];
                    if (allTime.Count > 0)
                        Time = allTime[indexRow];
                    if (allGys.Count > 0)
                        Gys = allGys[indexRow];
                    if (allSwr.Count > 0)
                        Swr = allSwr[indexRow];
                    if (allBox.Count > 0)
                        Box = allBox[indexRow];
                    if (allBoxInfo.Count > 0)
                        BoxInfo = allBoxInfo[indexRow];
                    if (allName.Count > 0)
                        Name = allName[indexRow];
                    if (allQty.Count > 0)
                        Qty = allQty[indexRow];
                    if (allJBD.Count > 0)
                        JBD = allJBD[indexRow];
                    if (allAge.Count > 0)
                        Age = allAge[indexRow];
                    if (allLevel.Count > 0)
                        Level = allLevel[indexRow];
                    if (allDJ.Count > 0)
                        DJ = allDJ[indexRow];
                    if (allZJTime.Count > 0)
                        ZJTime = allZJTime[indexRow];
                    if (allManagerJsz.Count > 0)
                        ManagerJsz = allManagerJsz[indexRow];
                    if (allManagerGs.Count > 0)
                        ManagerGs = allManagerGs[indexRow];
                    if (allManagerFjs.Count > 0)
                        ManagerFjs = allManagerFjs[indexRow];
                    if (allManagerSwr.Count > 0)
                        ManagerSwr = allManagerSwr[indexRow];
                    if (allLocation.Count > 0)
                        Location = allLocation[indexRow];
                    if (allLocationInfo.Count > 0)
                        LocationInfo = allLocationInfo[indexRow];
                    if (allReceiveTime.Count > 0)
                        ReceiveTime = allReceiveTime[indexRow];
                    if (allReceiver.Count > 0)
                        Receiver = allReceiver[indexRow];
                    if (allRuntime.Count > 0)
                        Runtime = allRuntime[indexRow];
                    if (allZJUnit.Count > 0)
                        ZJUnit = allZJUnit[indexRow];
                    if (allZJFzr.Count > 0)
                        ZJFzr = allZJFzr[indexRow];
                    if (allGCBH.Count > 0)
                        GCBH = allGCBH[indexRow];
                    if (allCJJL.Count > 0)
                        CJJL = allCJJL[indexRow];
                    if (allJDUnit.Count > 0)
                        JDUnit = allJDUnit[indexRow];
                    if (allJDFzr.Count > 0)
                        JDFzr = allJDFzr[indexRow];
                    if (allKGTime.Count > 0)
                        KGTime = allKGTime[indexRow];
                    if (allYJTime.Count > 0)
                        YJTime = allYJTime[indexRow];
                    if (allWHUnit.Count > 0)
                        WHUnit = allWHUnit[indexRow];
                    if (allWHFzr.Count > 0)
                        WHFzr = allWHFzr[indexRow];
                    if (allWHData.Count > 0)
                        WHData = allWHData[indexRow];
                    if (allWHTime.Count > 0)
                        WHTime = allWHTime[indexRow];
                    if (allWHNum.Count > 0)
                        WHNum = allWHNum[indexRow];
                    if (allZZName.Count > 0)
                        ZZName = allZZName[indexRow];
                    if (allZZTime.Count > 0)
                        ZZTime = allZZTime[indexRow];
                    if (allZT.Count > 0)
                        ZT = allZT[indexRow];
                    
                    // The system label comes from the dialog's model text, not from the sheet. For
                    // num '506' it is the third label in GetSystem.
                    var infoSystem = GetSystem(num);

                    #endregion

                    #region 写入
                    // FamilyManager is the parameter API of a family document, so Create expects
                    // the active document to be a family.
                    var famMgr = Doc.FamilyManager; 
                    // Collected once before the transaction; the lookups below filter this list by
                    // name.
                    IList<FamilyParameter> lsFpsAll = famMgr.GetParameters();
                    using (Transaction transaction = new Transaction(Doc, "添加数据"))
                    {
                        // Start must come before any FamilyManager.Set. If a Set throws, leaving
                        // the using block disposes the uncommitted transaction and Revit rolls it
                        // back.
                        transaction.Start();
                        JtTransaction.HandleError(transaction);

                        // Parameters are looked up by their definition's name (built-in parameters
                        // have no element). FirstOrDefault gives null when the family lacks that
                        // name, and FamilyManager.Set then fails inside the transaction.
                        FamilyParameter materialCodeParam = lsFpsAll.Where(x => x.Definition.Name.Equals("物资编码")).FirstOrDefault();
                        FamilyParameter componentNameParam = lsFpsAll.Where(x => x.Definition.Name.Equals("构件名称")).FirstOrDefault();
                        FamilyParameter modelParam = lsFpsAll.Where(x => x.Definition.Name.Equals("规格、型号")).FirstOrDefault();
                        FamilyParameter installTimeParam = lsFpsAll.Where(x => x.Definition.Name.Equals("安装时间")).FirstOrDefault();
                        FamilyParameter manufacturerParam = lsFpsAll.Where(x => x.Definition.Name.Equals("生产厂家")).FirstOrDefault();
                        FamilyParameter supplierParam = lsFpsAll.Where(x => x.Definition.Name.Equals("设备供货商")).FirstOrDefault();
                        FamilyParameter systemCategoryParam = lsFpsAll.Where(x => x.Definition.Name.Equals("系统类别")).FirstOrDefault();
                        FamilyParameter locationParam = lsFpsAll.Where(x => x.Definition.Name.Equals("空间位置")).FirstOrDefault();
                        FamilyParameter handoverTimeParam = lsFpsAll.Where(x => x.Definition.Name.Equals("移交时间")).FirstOrDefault();

                        // Each Set writes a string to the current family type, which works on
                        // parameters that store text. The model parameter takes num from the
                        // dialog rather than a sheet column, and the handover-time parameter takes
                        // the column 36 value.
                        famMgr.Set(materialCodeParam, Box);
                        famMgr.Set(componentNameParam, Name);
                        famMgr.Set(modelParam, num);
                        famMgr.Set(installTimeParam, ZJTime);
                        famMgr.Set(manufacturerParam, ManagerFjs);
                        famMgr.Set(supplierParam, ManagerSwr);
                        famMgr.Set(systemCategoryParam, infoSystem);
                        famMgr.Set(locationParam, Location);
                        famMgr.Set(handoverTimeParam, ZJUnit);

                        // Committed before the workbook is written, so a later failure in
                        // WriteExcel leaves the parameter values saved in the family while no
                        // output file exists.
                        transaction.Commit();
                    }
                    #endregion

                    #region 写入Excel
                    // Each entry names a cell in the template's first sheet: its column first, then
                    // its row, so every value lands in row 6.
                    List<SetDate> list = new List<SetDate>();
                    // Name fills both columns 4 and 7, and the column 41 value goes into columns
                    // 35, 36 and 37.
                    list.Add(new SetDate(2, 6, Time));
                    list.Add(new SetDate(3, 6, Box));
                    list.Add(new SetDate(4, 6, Name));
                    list.Add(new SetDate(6, 6, infoSystem));
                    list.Add(new SetDate(7, 6, Name));
                    list.Add(new SetDate(8, 6, Level));
                    list.Add(new SetDate(9, 6, DJ));
                    list.Add(new SetDate(10, 6, ZJTime));
                    list.Add(new SetDate(11, 6, ManagerGs));
                    list.Add(new SetDate(12, 6, ManagerFjs));
                    list.Add(new SetDate(13, 6, ManagerSwr));
                    list.Add(new SetDate(16, 6, Location));
                    list.Add(new SetDate(20, 6, LocationInfo));
                    list.Add(new SetDate(21, 6, Receiver));
                    list.Add(new SetDate(27, 6, ZJUnit));
                    list.Add(new SetDate(30, 6, ZJFzr));
                    list.Add(new SetDate(36, 6, JDFzr));
                    list.Add(new SetDate(35, 6, JDFzr));
                    list.Add(new SetDate(37, 6, JDFzr));


                    // The output file goes beside the family file and is named from the system
                    // category and the family name. An existing file with that name is overwritten.
                    var ExcelPathAddress = familyFolder + "\\TX-" + infoSystem + "-" + Path.GetFileNameWithoutExtension(Doc.PathName) + ".xls";
                    WriteExcel(templatePath, ExcelPathAddress, list);

                    // Shown only after both the family parameters and the workbook copy have been
                    // written.
                    RevitShowMessage.ShowDebug(TaskDialog, "提取参数成功！");
                    #endregion
                }
                else
                {
                    // No row matched on all three values, so nothing has been written.
                    RevitShowMessage.ShowDebug(TaskDialog, "提取参数失败！");
                }
            }
            catch(Exception error )
            {
                // Any exception from reading, matching, setting parameters or saving the workbook
                // ends here, so the user sees one generic message whatever failed.
                RevitShowMessage.ShowDebug(TaskDialog, "提取失败，请联系客服！");

                JtRevitCath.RVTErrorHandling(error);
            }
            
        }

        /// <summary>
        /// Static, so it is shared by every instance of the command; Create writes the scanned rows
        /// to it.
        /// </summary>
        private static  ObnoRex.Common.Entity.DebugLog.DebugLog Log = new ObnoRex.Common.Entity.DebugLog.DebugLog("R3log.log", "D:\\");

        /// <summary>
        /// Returns the cell values of one column as strings, starting at row 5, so rows 1 to 4 are
        /// treated as headers. An empty cell is kept as an empty string, so list position i is
        /// sheet row i + 5. EPPlus reads only the .xlsx format, so a .xls ledger picked in the
        /// dialog fails here.
        /// </summary>
        private static List<string> GetExcelColumnValue(string path, int sheetIndex, int columnIndex)
        {
            List<string> listresult = new List<string>();
            // Opened for reading only; each call opens the file anew and the using blocks close it
            // on return.
            using (FileStream stream = new FileStream(path, FileMode.Open, FileAccess.Read))
            {
                using (ExcelPackage xlPackage = new ExcelPackage(stream))
                {
                    // With 0-based indexing, a sheetIndex of 0 is the first worksheet.
                    xlPackage.Compatibility.IsWorksheets1Based = false;
                    using (ExcelWorksheet worksheet = xlPackage.Workbook.Worksheets[sheetIndex])
                    {
                        try
                        {
                            
                            // Dimension is the used range of the sheet. On a sheet with no cells
                            // it is null and this access throws, which reaches Create's catch. If
                            // the last used row is above row 5, the list comes back empty.
                            for (int row = 5; row <= worksheet.Dimension.End.Row; row++)
                            {
                              ExcelRange range = worksheet.Cells[row, columnIndex];
                                // Value.ToString uses the cell's stored value, not its formatted
                                // Text.
                                if (range != null && range.Value != null)//指定行不为空
                                {
                                    listresult.Add(range.Value.ToString());//加到list<>中
                                }
                                else
                                {
                                    listresult.Add("");
                                }
                            }
                        }
                        catch
                        {
                            // Rethrows unchanged, so the failure passes to the caller after the
                            // using blocks dispose the worksheet, package and stream.
                            throw;
                        }
                    }
                }
            }
            return listresult;
        }

        /// <summary>
        /// Holds one template cell assignment for WriteExcel: the worksheet column and row.
        /// </summary>
        public class SetDate
        {
            public SetDate(int Column, int Row, string Result)
            {
                this.Column = Column;
                this.Row = Row;
                this.Result = Result;
            }
            public int Column { get; set; }
            public int Row { get; set; }
            public string Result { get; set; }
        }

        /// <summary>
        /// Opens the .xls template through Excel Interop, fills the listed cells on sheet 1 and
        /// saves a copy at exportpath (overwriting a file there), leaving the template unchanged.
        /// Excel must be installed. If any step throws, the Excel process is left running.
        /// </summary>
        public static void WriteExcel(string filepath, string exportpath, List<SetDate> setDates)
        {
            //1.创建Excel应用
            Excel.Application excelApp = new Excel.Application();
            excelApp.DisplayAlerts = false; //设置禁止弹出保存和覆盖的询问提示框
            //2.得到工作簿
            Excel.Workbook workbook = excelApp.Workbooks.Open(filepath);
            //3.得到拿到sheet1 工作表
            Excel.Worksheet sheet = (Excel.Worksheet)workbook.Sheets[1];

            //提取规定位置
            foreach (var item in setDates)
            {
                // Cells[a, Missing][b] resolves to row b and column a.
                sheet.Cells[item.Column, Type.Missing][item.Row] = item.Result;
            }
            //保存工作簿
            workbook.SaveAs(exportpath);
            // Clearing these locals only drops the references; the Quit call below is what asks
            // Excel to exit.
            sheet = null;  //后面加的释代码
            //关闭工作簿
            workbook.Close();
            workbook = null;  //后面加的释代码
            //结束excel进程
            excelApp.Quit();
            excelApp = null;
        }

        /// <summary>
        /// Returns the label for the first of eight codes that par contains, testing them in order;
        /// '506' gives the third label, and text with none of the codes gives the fallback label. A
        /// value holding two codes, such as '501505', gets the code tested earlier. Create only
        /// calls this with a three-character num that matched the sheet, so there the test amounts
        /// to equality.
        /// </summary>
        public string GetSystem(string par)
        {
            if (par.Contains("501"))
            {
                return "传输系统";
            }
            else if(par.Contains("505"))
            {
                return "CCTV系统";
            }
            else if(par.Contains("506"))
            {
                return "广播系统";
            }
            else if(par.Contains("507"))
            {
                return "OA系统";
            }
            else if(par.Contains("508"))
            {
                return "PIS系统";
            }
            else if(par.Contains("509"))
            {
                return "时钟系统";
            }
            else if(par.Contains("511"))
            {
                return "告警系统";
            }
            else if(par.Contains("512"))
            {
                return "录音系统";
            }
            else
            {
                return "XX系统";
            }
        }
    }
}
