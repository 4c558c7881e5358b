/*
 * Dialog that drives a cross-layer export through a command object and an external event wrapper,
 * both passed in by the caller. Loading the window queues the command's member loading, the OK
 * button queues its member export, and the folder button puts the chosen directory into the path
 * text box. The form never calls the command directly; it only sets the wrapper's delegate and
 * triggers it.
 */
using ObnoRex.RevitCommon;
using System.Windows;
using System.Windows.Controls;
using UniversalTools.ExtEvent;
using UniversalTools.LevelExport.cmd;
namespace UniversalTools.LevelExport.form
{
    /// <summary>
    /// FormCrossLayerExport.xaml 的交互逻辑
    /// </summary>
    public partial class FormCrossLayerExport : Window
    {
        private CmdCrossLayerExport cmdCrossLayer;
        /// <summary>
        /// The wrapper's delegate slot is overwritten by each handler below, so the handler that
        /// ran last decides what the next trigger executes.
        /// </summary>
        private ExternalEventPro externalEvent;
        public FormCrossLayerExport(CmdCrossLayerExport cmdCrossLayer, ExternalEventPro externalEvent)
        {
            InitializeComponent();
            this.cmdCrossLayer = cmdCrossLayer;
            this.externalEvent = externalEvent;
        }
        #region 窗口加载时自动触发
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            externalEvent.ClearExecutedDelegate();
            externalEvent.ExecutedDelegate = cmdCrossLayer.LoadMember;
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
        private void btn_ok_Click (object sender, RoutedEventArgs e)
        {
            // This is the same reset, assign and trigger sequence as on load, with the export
            // method in place of the loading one.
            externalEvent.ClearExecutedDelegate();
            externalEvent.ExecutedDelegate = cmdCrossLayer.ExportMember;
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
                // A chosen folder such as C:\Out becomes C:\Out\ in the text box, so the text
                // always ends in a separator.
                string fname = fdir.SelectedPath + pp;

                txt_filepath.Text = fname;
            }

        }
    }
}
