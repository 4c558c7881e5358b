/*
 * Checks two sets of Revit project files for shared project-info identities. DoWork saves the
 * command data in a static field, registers an external event and shows a modeless MainWindow.
 * When the user presses check there, GetCheck runs through that event and uses GetProjectInfoGUID
 * to open each chosen file without a view and read the GUID of the "DFProjectInfo"
 * extensible-storage schema on its ProjectInformation. Any second-list file whose GUID equals that
 * of a different first-list file goes into a log opened in Notepad; otherwise a pass message is
 * shown.
 */
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using ObnoRex.Common.Bim.Revit;
using ObnoRex.Common.Bim.RevitTools;
using ObnoRex.RevitCommon.ExternalEventHelper;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Reflection;
using System.Text;
using System.Windows;
using UniversalTools.RevitBaseInfo.Form;
using DB = Autodesk.Revit.DB;

namespace UniversalTools.RevitBaseInfo.Cmd
{
    [Autodesk.Revit.Attributes.Transaction(TransactionMode.Manual)]

    public class RevitBaseInfoCmd : YjBaseCommand
    {
        private static Autodesk.Revit.UI.ExternalCommandData externalCommandData;
        private MainWindow mainWindows;


        /// <summary>
        /// Stores commandData in a static field because the static GetProjectInfoGUID needs it to
        /// open files, so that method works only after this has run. The window is shown with Show
        /// rather than ShowDialog, so this returns Succeeded at once while the window stays open
        /// and later calls back into GetCheck.
        /// </summary>
        public override Autodesk.Revit.UI.Result DoWork(Autodesk.Revit.UI.ExternalCommandData commandData, ref string message, Autodesk.Revit.DB.ElementSet elements)
        {

            externalCommandData = commandData;
            ExternalEventUtil externalEventPro =
                new ExternalEventUtil(Doc, null);

            //注册事件
            externalEventPro.RegisterEvent();

            mainWindows = new MainWindow(this,externalEventPro);

            mainWindows.WindowStartupLocation = System.Windows.WindowStartupLocation.Manual;
            //窗口距左侧的偏移量，可用于设置窗口位置
            mainWindows.Left = 225;
            //窗口距上侧的偏移量，可用于设置窗口位置
            mainWindows.Top = 170;
            ObnoRex.Common.Bim.Form.ParentWPFOwner.SetWinOwner(mainWindows);
            mainWindows.Show();

            return Autodesk.Revit.UI.Result.Succeeded;
        }

        #region 静态方法
        /// <summary>
        /// 获取最后一次同步的GUID
        /// </summary>
        /// <param name="filePath"></param>
        /// <returns></returns>
        public static string GetLatestCentralEpisodeGUID(string filePath)
        {
            Autodesk.Revit.DB.BasicFileInfo basicfileInfo =
                Autodesk.Revit.DB.BasicFileInfo.Extract(filePath);

            // Reads the GUID by reflection: each public property of the extracted BasicFileInfo is
            // matched by name, and if none is called LatestCentralEpisodeGUID the result stays an
            // empty string.
            Type type = basicfileInfo.GetType();
            PropertyInfo[] properties = type.GetProperties();

            string LatestCentralEpisodeGUID = "";

            foreach (var item in properties)
            {

                if (item.Name.Equals("LatestCentralEpisodeGUID"))
                {
                    LatestCentralEpisodeGUID = item.GetValue(basicfileInfo).ToString();
                }

            }


            return LatestCentralEpisodeGUID;
        }

        /// <summary>
        /// 获取INFO GUID
        /// </summary>
        /// <param name="filePath"></param>
        /// <returns></returns>
        public static string GetProjectInfoGUID(string filePath)
        {
           
            string projectInfoGUID = "";

            // Relies on the static command data set by DoWork; before DoWork has run,
            // externalCommandData is null.
            Document document = externalCommandData.Application.Application.OpenDocumentFile(filePath);
            ProjectInfo projectInfo = document.ProjectInformation;
            
            // The schema is found before Close, and only its GUID is kept after the document is
            // gone; the document is closed even when the lookup throws.
            DB.ExtensibleStorage.Schema schema = null;
            try
            {
                schema = GetSchema(projectInfo, "DFProjectInfo");
            }
            finally
            {
                document.Close(false);
            }
            // Files without the schema map to an empty string, which GetCheck never reports as a
            // match.
            if (schema != null)
            {
                projectInfoGUID = schema.GUID.ToString();
            }

            return projectInfoGUID;


          
        }

        /// <summary>
        /// Returns the first schema in the session's list whose name matches and under which the
        /// element actually holds data; GetEntity gives an entity with a null Schema when nothing
        /// is stored, so such schemas are passed over. Null means no match.
        /// </summary>
        private static DB.ExtensibleStorage.Schema GetSchema(DB.Element elem, String name)
        {
            foreach (DB.ExtensibleStorage.Schema schema in DB.ExtensibleStorage.Schema.ListSchemas())
            {
                if (schema.SchemaName.Equals(name))
                {
                    DB.ExtensibleStorage.Entity entity = elem.GetEntity(schema);
                    if (entity.Schema != null)
                    {
                        return schema;
                    }
                }
            }

            return null;
        }

        #endregion  静态方法

        #region 动态方法

        /// <summary>
        /// 获取检查列表
        /// </summary>
        public void GetCheck()
        {
            // The window is closed first, but its filePaths1 and filePaths2 fields stay readable
            // on the object below.
            mainWindows.Close();
            try
            {
                string[] filePaths1 = mainWindows.filePaths1;
                string[] filePaths2 = mainWindows.filePaths2;
                // Both lists must be chosen and non-empty; otherwise the user is asked to pick
                // files and nothing is opened.
                if (filePaths1 != null && filePaths2 != null&& filePaths1.Length != 0 && filePaths2.Length != 0)
                {
                    Dictionary<string, string> projectInfoGUID1 = new Dictionary<string, string>();
                    Dictionary<string, string> projectInfoGUID2 = new Dictionary<string, string>();

                    // Keyed by path, so Add throws on a repeated path within one list; that
                    // exception, like a file that fails to open, ends in the catch below, which
                    // shows the message and stack trace.
                    foreach (string filepath in filePaths1)
                    {
                        projectInfoGUID1.Add(filepath, GetProjectInfoGUID(filepath));
                        
                    }

                    foreach (string filepath in filePaths2)
                    {
                        projectInfoGUID2.Add(filepath, GetProjectInfoGUID(filepath));
                    }

                    StringBuilder sb = new StringBuilder();


                    // Each second-list file is compared with every first-list file except one at
                    // the same path. With A and B in list 1 and C in list 2 sharing A's non-empty
                    // GUID, one entry naming C and A is written.
                    foreach (var item in projectInfoGUID2)
                    {

                        foreach (var item1 in projectInfoGUID1)
                        {
                            if (item.Key.Equals(item1.Key))
                            {
                                continue;
                            }

                            if (item.Value != "" && item.Value.Equals(item1.Value))
                            {
                                sb.AddLine("\n文件名称：\n" + item.Key + "^^^" + item.Value + "\n" + item1.Key + "^^^" + item.Value + "\n");
                            }

                        }
                    }

                    if (sb.Length > 0)
                    {
                        ObnoRex.RevitCommon.LogHelper.DebugLog debugLog = new ObnoRex.RevitCommon.LogHelper.DebugLog("模型审核结果", ObnoRex.RevitCommon.XmlConfig.Global.GetDriveLetterExceptC());

                        debugLog.Error(sb.ToString());
                        // The log name is the short date with slashes removed plus the result
                        // suffix, under the "//log//" folder of the drive the Global helper
                        // returns.
                        string fileNameLog =DateTime.Now.ToShortDateString().Replace("/","")+ "_模型审核结果.log";
                        Process.Start("notepad.exe", ObnoRex.RevitCommon.XmlConfig.Global.GetDriveLetterExceptC() + "//log//" + fileNameLog);
                    }
                    else
                    {

                        MessageBox.Show("全部审核通过！");
                    }

                   
                }
                else
                {
                    MessageBox.Show("请先完成rvt文件选择！");
                }

            }
            catch (Exception ex)
            {

                System.Windows.MessageBox.Show(ex.Message+"\n"+ex.StackTrace);
            }
        }

        #endregion 动态方法
    }
}
