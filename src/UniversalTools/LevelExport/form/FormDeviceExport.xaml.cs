/*
 * Window that runs a device export through a command object and an external event wrapper, both
 * supplied by the caller. On load it queues the command's level loading, OK queues its main
 * routine, and the folder button writes the chosen path into the text box. Each call goes through
 * the wrapper: the handler clears the delegate, sets it and triggers the wrapper.
 */
using ObnoRex.RevitCommon;
using System.Windows;
using System.Windows.Controls;
using UniversalTools.ExtEvent;
using UniversalTools.LevelExport.cmd;
namespace UniversalTools.LevelExport.form
{
    /// <summary>
    /// FormDeviceExport.xaml 的交互逻辑
    /// </summary>
    public partial class FormDeviceExport : Window
    {
        /// <summary>
        /// One wrapper serves both the load and OK handlers, and each replaces its delegate before
        /// triggering.
        /// </summary>
        private ExternalEventPro externalEvent;
        private CmdDeviceExport cmdDevice;
        public FormDeviceExport(CmdDeviceExport cmdDevice,ExternalEventPro externalEvent)
        {
            InitializeComponent();
            this.cmdDevice = cmdDevice;
            this.externalEvent = externalEvent;
        }
        #region 窗口加载时自动触发
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            externalEvent.ClearExecutedDelegate();
            externalEvent.ExecutedDelegate = cmdDevice.LoadLevel;
            externalEvent.TriggerExecute();
        }
        #endregion

        #region 关闭
        private void btn_close_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
        #endregion

        #region 按钮确认
        private void btn_ok_Click(object sender, RoutedEventArgs e)
        {
            externalEvent.ClearExecutedDelegate();
            externalEvent.ExecutedDelegate = cmdDevice.CmdMain;
            externalEvent.TriggerExecute();
        }
        #endregion

        private void btn_loadfile_Click(object sender, RoutedEventArgs e)
        {
            System.Windows.Forms.FolderBrowserDialog fdir = new System.Windows.Forms.FolderBrowserDialog();
            fdir.Description = "请选择文件夹";
            if (fdir.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                // An OK result with an empty path shows a notice and returns, leaving the text box
                // unchanged.
                if (string.IsNullOrEmpty(fdir.SelectedPath))
                {
                    MessageBox.Show(this, "文件夹路径不能为空", "提示");
                    return;
                }
                string pp = "\\";
                // The backslash is appended, so a selected C:\Out is stored as C:\Out\.
                string fname = fdir.SelectedPath + pp;

                txt_filepath.Text = fname;
            }

        }
    }
}
