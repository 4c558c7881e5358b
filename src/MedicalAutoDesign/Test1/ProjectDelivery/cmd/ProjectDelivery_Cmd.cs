/*
 * Revit command that copies door and/or window families from another model into the active
 * project. DoWork captures the document and application handles, then opens SelectFile_WPF
 * modally. The dialog sets filePath and familyTypes and then calls SaveFamilyAndLoadToDocument, so
 * both must be set before that call. The method opens the source model and saves each chosen
 * family to a temporary folder. It then loads the saved files in one transaction, reports counts
 * through the dialog's Information_Info text, empties the folder and closes the source model.
 */
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using ObnoRex.Common.Bim.Revit;
using MedicalAutoDesign.Test1.ProjectDelivery.form;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Diagnostics;
using Autodesk.Revit.UI.Selection;
using System.Windows;
using EL = Autodesk.Revit.DB.ExternalService.ExternalServiceRegistry;
using System.IO;

namespace MedicalAutoDesign.Test1.ProjectDelivery.cmd
{
    /// <summary>
    /// Manual mode is required because SaveFamilyAndLoadToDocument starts and commits its own
    /// Transaction on Doc.
    /// </summary>
    [Transaction(TransactionMode.Manual)]
    /// <summary>
    /// 工程交付
    /// </summary>
    public class ProjectDelivery_Cmd : YjBaseCommand
    {
        /// <summary>
        /// Kept so the loading code can write progress text into the dialog's Information_Info
        /// block.
        /// </summary>
        public SelectFile_WPF selectFile_WPF;
        /// <summary>
        /// Category keys chosen in the dialog. Only "门" and "窗" exist in the lookup built during
        /// loading, so any other key throws and the outer catch reports it.
        /// </summary>
        public List<String> familyTypes;
        public string filePath;
        private Document fileDoc;//被交付文档
        private Document Doc;
        private Selection sel;
        private UIApplication uiapp;
        private UIDocument uidoc;
        private Autodesk.Revit.ApplicationServices.Application app;

        /// <summary>
        /// Returns Succeeded once the dialog closes, whether or not any family was loaded; all the
        /// work happens inside the modal dialog.
        /// </summary>
        public override Result DoWork(ExternalCommandData commandData, ref string message, Autodesk.Revit.DB.ElementSet elements)
        {
            Doc = commandData.Application.ActiveUIDocument.Document;
            sel = commandData.Application.ActiveUIDocument.Selection;
            uiapp = commandData.Application;
            uidoc = uiapp.ActiveUIDocument;
            app = uiapp.Application;

            selectFile_WPF = new SelectFile_WPF(this, Doc);
            selectFile_WPF.ShowDialog();
            return Result.Succeeded;
        }
        /// <summary>
        /// Errors in the copy or load steps are shown in a TaskDialog instead of being rethrown,
        /// and the finally closes the source model in every case.
        /// </summary>
        public void SaveFamilyAndLoadToDocument()
        {
            try
            {
                OpenOptions openOptions = new OpenOptions();
                // DoNotDetach opens a workshared source without detaching it from its central
                // model.
                openOptions.DetachFromCentralOption = DetachFromCentralOption.DoNotDetach;
                ModelPath modelPath = new FilePath(filePath);
                fileDoc = app.OpenDocumentFile(modelPath, openOptions);
                List<Family> WindowsList = new FilteredElementCollector(fileDoc).OfClass(typeof(Family)).Cast<Family>().Where(x => x.FamilyCategory.GetHashCode() == BuiltInCategory.OST_Windows.GetHashCode()).ToList();
                List<Family> DoorsList = new FilteredElementCollector(fileDoc).OfClass(typeof(Family)).Cast<Family>().Where(x => x.FamilyCategory.GetHashCode() == BuiltInCategory.OST_Doors.GetHashCode()).ToList();
                // Maps the dialog's category keys to the family lists, so each chosen key indexes
                // straight into this dictionary.
                Dictionary<string, List<Family>> families = new Dictionary<string, List<Family>>();
                families.Add("门", DoorsList);
                families.Add("窗", WindowsList);
                string folderPath = @"D:\族临时文件夹";
                // The folder is created on demand. Files left in it by a run that stopped before
                // Clear_Files are matched by name below.
                if (!Directory.Exists(folderPath))
                    Directory.CreateDirectory(folderPath);
                List<string> paths = new List<string>();
                foreach (string family in familyTypes)
                {
                    List<Family> familyList = families[family];
                    selectFile_WPF.Information_Info.Text = "正在获取目标文件的"+family;
                    int num = 0;
                    foreach (Family item in familyList)
                    {
                        // EditFamily opens a separate family document, and both branches below
                        // close it without saving so none stays open.
                        Document familyDoc = fileDoc.EditFamily(item);
                        string familyPath = folderPath + "\\" + item.Name;
                        // If a file with the family's name already exists, the family is skipped
                        // entirely: it is neither saved nor added to paths, so it is never loaded.
                        // As a result num counts only newly saved families, and it restarts at
                        // zero for each category.
                        if (File.Exists(familyPath))
                        {
                            familyDoc.Close(false);
                            continue;
                        }
                        else
                        {
                            num++;
                            selectFile_WPF.Information_Info.Text = "正在获取目标文件的第"+num+"个"+ family;
                            // The finally closes the family document even if SaveAs throws. The
                            // exception then reaches the outer catch, and the load step never
                            // runs.
                            try
                            {
                                familyDoc.SaveAs(familyPath);
                            }
                            finally
                            {
                                familyDoc.Close(false);
                            }
                            paths.Add(familyPath);
                        }
                    }
                }
                int successNum = 0;
                int failedNum = 0;
                int familynums = 0;
                // All loads share one transaction and one commit. A failed load only increments
                // failedNum, but an exception leaves the transaction uncommitted, so disposing it
                // rolls everything back. Example: with three paths whose loads return true, false
                // and true, the report shows 2 loaded and 1 failed.
                using (Transaction tr = new Transaction(Doc, "事务"))
                {
                    tr.Start();
                    foreach (string item in paths)
                    {
                        familynums++;
                        selectFile_WPF.Information_Info.Text = "正在载入第" + familynums + "个族" ;
                        bool loaded = Doc.LoadFamily(item);
                        if(loaded)
                        {
                            successNum++;
                        }
                        else
                        {
                            failedNum++;
                        }
                    }
                    tr.Commit();
                }
                selectFile_WPF.Information_Info.Text = "载入成功"+successNum+"个,载入失败"+failedNum+"个!";          
                // Deleting the saved files afterwards lets the next run save fresh copies instead
                // of skipping them by name.
                Clear_Files(folderPath);
                
            }
            catch (Exception ex)
            {
                TaskDialog.Show("1", ex.Message + "\n" + ex.StackTrace);
            }
            finally
            {
                // The model was opened only to copy its families out.
                fileDoc?.Close(false);
                fileDoc = null;
            }

        }
        /// <summary>
        /// 清空指定文件夹
        /// </summary>
        /// <param name="path"></param>
        public void Clear_Files(string path)
        {
            // Deletes top-level files only; subfolders are left in place, and a missing folder is
            // ignored.
            if (Directory.Exists(path))
            {
                string[] files = Directory.GetFiles(path);  //文件夹中的所有文件
                foreach (string file in files)
                {
                    File.Delete(file);
                }
            }

        }
    }
}
