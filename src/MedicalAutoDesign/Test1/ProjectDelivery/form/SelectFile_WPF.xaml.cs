/*
 * Modal dialog that collects a source .rvt path and the door/window choice, then runs the delivery
 * command. Select_File_Click puts the chosen file's name in File_Name.Text and its full path in
 * File_Name.Tag. The checkbox handlers keep the select-all button's label in step with the two
 * boxes. Define_Click compares the Revit release that GetVersion reads from the file's bytes with
 * the running release, copies the path and category keys onto the command, and calls
 * SaveFamilyAndLoadToDocument on the UI thread.
 */
using MedicalAutoDesign.Test1.ProjectDelivery.cmd;
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using System.Windows.Forms;
using System.Windows.Controls;
using EL = Autodesk.Revit.DB.ExternalService.ExternalServiceRegistry;

namespace MedicalAutoDesign.Test1.ProjectDelivery.form
{
    /// <summary>
    /// Interaction logic for SelectFile_WPF.xaml
    /// </summary>
    public partial class SelectFile_WPF : Window
    {
        private ProjectDelivery_Cmd projectDelivery;
        private Document Doc;
        /// <summary>
        /// The lookbehinds keep the prefix out of the match, so the result is just the four-digit
        /// year; for example, the text "Format: 2018" yields "2018".
        /// </summary>
        private const string MatchVersion = @"((?<=Autodesk Revit )20\d{2})|((?<=Format: )20\d{2})";
        private static ReaderWriterLockSlim LogWriteLock = new ReaderWriterLockSlim();
        #region  构造函数
        public SelectFile_WPF(ProjectDelivery_Cmd projectDelivery, Document doc)
        {
            Doc = doc;
            this.projectDelivery = projectDelivery;
            WindowStartupLocation = WindowStartupLocation.CenterScreen;
            InitializeComponent();
        }
        #endregion
        /// <summary>
        /// 选择文件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Select_File_Click(object sender, RoutedEventArgs e)
        {
            OpenFileDialog openFileDialog = new OpenFileDialog();//记录源文件路径
            openFileDialog.InitialDirectory = @"C:\Users\Administrator\Desktop";
            openFileDialog.Filter = "rvt files (*.rvt)|*.rvt";
            openFileDialog.FilterIndex = 1;
            openFileDialog.RestoreDirectory = true;
            openFileDialog.Title = @"选择模型文件";
            string path = "";
            string fileName = "";
            if (openFileDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                // Scanning runs from the end of the full name. Whenever the name contains a
                // backslash, path and fileName receive the dialog's full name and safe name.
                for (int i = 1; i <= openFileDialog.FileName.Length; i++)
                {
                    if (openFileDialog.FileName.Substring(openFileDialog.FileName.Length - i, 1).Equals(@"\"))//截取字符
                    {
                        path = openFileDialog.FileName;
                        fileName = openFileDialog.SafeFileName;
                        openFileDialog.InitialDirectory = openFileDialog.FileName.Substring(0, openFileDialog.FileName.Length - i + 1);
                    }
                }
            }
            // If the dialog was cancelled, both values are still empty, so a previous choice is
            // cleared. Define_Click reads the full path from Tag, not from the display text.
            File_Name.Text = fileName;
            File_Name.Tag = path;
        }
        /// <summary>
        /// 全选
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void AllSelect_Click(object sender, RoutedEventArgs e)
        {
            // If either box is unchecked, both are checked; only when both are already checked are
            // both cleared. Setting IsChecked here also raises the boxes' Checked and Unchecked
            // events.
            if (Door.IsChecked == false || Window.IsChecked == false)
            {
                Door.IsChecked = true;
                Window.IsChecked = true;
                AllSelect.Content = "取消全选";
            }
            else
            {
                Door.IsChecked = false;
                Window.IsChecked = false;
                AllSelect.Content = "全选";
            }
        }

        private void Define_Click(object sender, RoutedEventArgs e)
        {
         
            try
            {
                // This check runs before the empty-path test. With no file chosen, GetVersion
                // receives "" and returns an empty string, so the message shows a blank target
                // version.
                Information_Info.Text = "正在进行版本适配性判断: 当前版本:" + Doc.Application.VersionNumber +",目标文件版本:"+GetVersion(File_Name.Tag?.ToString()??"");
                // Only this one pair is blocked: a 2018 file into 2016. Every other combination
                // goes on, including a version that could not be read.
                if(GetVersion(File_Name.Tag?.ToString() ?? "") == "2018" && Doc.Application.VersionNumber == "2016") { Information_Info.Text = "当前项目为2016版本,而您选择的项目文件为2018版本.\n因为族版本原因,您无法进行操作!"; return; }
                if (File_Name.Text!=""&&File_Name.Text!=null)
                {
                    projectDelivery.filePath = File_Name.Tag?.ToString()??"";
                }
                else
                {
                    System.Windows.MessageBox.Show("请选择文件后再进行操作!");
                    return;
                }
                // Keys are added door first, then window, and must match the command's dictionary
                // keys. With neither box checked the list is empty: the source model is still
                // opened, and the report shows zero loaded and zero failed.
                List<String> familyTypes = new List<String>();
                if(Door.IsChecked==true)
                {
                    familyTypes.Add("门");
                }
                if (Window.IsChecked == true)
                {
                    familyTypes.Add("窗");
                }
                projectDelivery.familyTypes = familyTypes;
                // This call reads filePath and familyTypes, so both must be set above before it
                // runs.
                projectDelivery.SaveFamilyAndLoadToDocument();
                
            }
            catch (Exception ex)
            {
                TaskDialog.Show("1", ex.Message+"\n"+ex.Source+"\n"+ex.StackTrace);
            }
        }
        /// <summary>
        /// 获取revit io流
        /// </summary>
        /// <param name="filePath"></param>
        /// <returns></returns>
        public static string GetVersion(string filePath)
        {
            // Stays empty when nothing matches, and is also what the catch returns on any
            // exception, such as a missing file or an empty path.
            string version = String.Empty;
            try
            {
                // Encoding.Unicode decodes the bytes as UTF-16 little-endian, two bytes per
                // character.
                Encoding encoding = Encoding.Unicode;
                using (FileStream stream = new FileStream(filePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                {
                    // Each restart offset from 0 to 19 changes how bytes pair into characters, so
                    // text stored at an odd byte offset still decodes on some pass.
                    for (int i = 0; i < 20; i++)
                    {
                        byte[] buffer = new byte[2000];
                        stream.Seek(i, SeekOrigin.Begin);
                        // Each pass reads the rest of the file in 2000-byte chunks and tests each
                        // chunk on its own. The first match found ends the whole search.
                        while (stream.Read(buffer, 0, buffer.Length) != 0)
                        {
                            string context = encoding.GetString(buffer);
                            Regex reg = new Regex(MatchVersion);
                            Match m = reg.Match(context);
                            if (m.Success)
                            {
                                version = m.ToString();
                                stream.Close();
                                return version;
                            }
                        }
                    }
                    stream.Close();
                }
                return version;

            }
            catch
            {
                return version;
            }
            finally
            {

            }
        }

        private void Door_Checked(object sender, RoutedEventArgs e)
        {
            // The label reads "取消全选" only when both boxes are checked; otherwise it reads "全选".
            if (Door.IsChecked == false || Window.IsChecked == false)
            {
                
                AllSelect.Content = "全选";
            }
            else
                if(Door.IsChecked == false && Window.IsChecked == false)
            {
                AllSelect.Content = "全选";
            }
            else
            {
                AllSelect.Content = "取消全选";
            }
        }

        /// <summary>
        /// Follows the same rule as Door_Checked, so unchecking either box restores the "全选" label.
        /// </summary>
        private void Door_Unchecked(object sender, RoutedEventArgs e)
        {
            if (Door.IsChecked == false || Window.IsChecked == false)
            {

                AllSelect.Content = "全选";
            }
            else
                if (Door.IsChecked == false && Window.IsChecked == false)
            {
                AllSelect.Content = "全选";
            }
            else
            {
                AllSelect.Content = "取消全选";
            }
        }
    }
}
