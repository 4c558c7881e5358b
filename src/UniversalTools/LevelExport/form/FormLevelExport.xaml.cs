/*
 * Window for level export that hands its work to a caller-supplied command object through an
 * external event wrapper. When the window loads, the command's level loading is queued. OK queues
 * the command's main routine. The folder button fills the path text box. The delegate is reset and
 * reassigned before every trigger, so the load and OK actions never share a stale delegate.
 */
using ObnoRex.RevitCommon;
using System.Windows;
using System.Windows.Controls;
using UniversalTools.ExtEvent;
using UniversalTools.LevelExport.cmd;
namespace UniversalTools.LevelExport.form
{
    /// <summary>
    /// FormLevelExport.xaml 的交互逻辑
    /// </summary>
    public partial class FormLevelExport : Window
    {
        private ExternalEventPro externalEvent;
        private CmdLevelExport cmdLevel;
        public FormLevelExport(CmdLevelExport cmdLevel, ExternalEventPro externalEvent)
        {
            InitializeComponent();
            this.cmdLevel = cmdLevel;
            this.externalEvent = externalEvent;
        }
        #region 窗口加载时自动触发
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Clearing first leaves the wrapper with only the loading method assigned when it is
            // triggered.
            externalEvent.ClearExecutedDelegate();
            externalEvent.ExecutedDelegate = cmdLevel.LoadLevel;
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
            externalEvent.ExecutedDelegate = cmdLevel.CmdMain;
            externalEvent.TriggerExecute();
        }
        #endregion

        private void btn_loadfile_Click(object sender, RoutedEventArgs e)
        {
            System.Windows.Forms.FolderBrowserDialog fdir = new System.Windows.Forms.FolderBrowserDialog();
            fdir.Description = "请选择文件夹";
            if (fdir.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                if (string.IsNullOrEmpty(fdir.SelectedPath))
                {
                    MessageBox.Show(this, "文件夹路径不能为空", "提示");
                    return;
                }
                string pp = "\\";
                // The separator is appended, so picking C:\Out puts C:\Out\ in the text box; an
                // empty selection never reaches here.
                string fname = fdir.SelectedPath + pp;

                txt_filepath.Text = fname;
            }
        }
    }
}
