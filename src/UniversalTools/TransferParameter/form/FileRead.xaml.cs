/*
 * WPF window that gathers two paths for a family-parameter transfer: a folder picked through a
 * folder dialog and a single .xlsx file picked through a file dialog. The paths are kept in public
 * fields. The third button points the shared external event at AutoFamilyParameter.GetExcelDatas
 * and triggers it. Exceptions from the dialogs are shown through DFExecption rather than thrown
 * out of the click handlers.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using UniversalTools.ExtEvent;
using UniversalTools.TransferParameter.cmd;

namespace UniversalTools.TransferParameter.form
{
    /// <summary>
    /// FileRead.xaml 的交互逻辑
    /// </summary>
    public partial class FileRead : Window
    {
        /// <summary>
        /// Holds the folder path chosen in the folder dialog.
        /// </summary>
        public string folderPath;       //rfa文件 路径
        /// <summary>
        /// Stays null until an .xlsx file is confirmed in the dialog.
        /// </summary>
        public string excelfilePath;     //excel 路径
        private ExternalEventPro externalEvent;
        private AutoFamilyParameter autoFamilyParameter;

        public FileRead(AutoFamilyParameter autoFamilyParameter, ExternalEventPro externalEvent)
        {
            this.autoFamilyParameter = autoFamilyParameter;
            this.externalEvent = externalEvent;
            InitializeComponent();
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {

            try
            {
                System.Windows.Forms.FolderBrowserDialog m_Dialog = new System.Windows.Forms.FolderBrowserDialog();
                // SelectedPath is taken only when the user confirms; a cancel keeps the folder
                // chosen before.
                if (m_Dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                    folderPath = m_Dialog.SelectedPath;
            }
            catch (Exception ex)
            {
                ObnoRex.Common.Util.DFExecption.ShowException(ex);
            }
        }

        private void Button_Click_1(object sender, RoutedEventArgs e)
        {
            // Any earlier delegate is cleared before GetExcelDatas is assigned, so the triggered
            // event runs this handler and not one left by another window.
            externalEvent.ClearExecutedDelegate();
            externalEvent.ExecutedDelegate = new ObnoRex.RevitCommon.ExternalEventHelper.ExecutedDelegate(autoFamilyParameter.GetExcelDatas);
            externalEvent.TriggerExecute();
        }

        //选择excel文件路径
        private void Button_xlsx(object sender, RoutedEventArgs e)
        {
            try 
            {
                Microsoft.Win32.OpenFileDialog m_Dialog = new Microsoft.Win32.OpenFileDialog();                 //打开文件选择框
            m_Dialog.Filter = "参数文件|*.xlsx";
            bool? result = m_Dialog.ShowDialog();
            if (result == true)
            {
                // OpenFileDialog allows a single file by default, so First is the chosen file. A
                // cancel keeps the earlier path.
                excelfilePath = m_Dialog.FileNames.First();
            }
            }
            catch(Exception ex)
            {
                ObnoRex.Common.Util.DFExecption.ShowException(ex);
            }
        }
    }
}
