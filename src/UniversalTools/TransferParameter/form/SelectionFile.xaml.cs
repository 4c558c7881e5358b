/*
 * WPF window for choosing one .rfa family file, whose path is kept in filePath and shown in the
 * directoryAddress box. The confirm button routes PassParameters.SetValue through the shared
 * external event.
 */
using System.Linq;
using System.Windows;
using UniversalTools.ExtEvent;
using UniversalTools.TransferParameter.cmd;

namespace UniversalTools.TransferParameter.form
{
    /// <summary>
    /// SelectionFile.xaml 的交互逻辑
    /// </summary>
    public partial class SelectionFile : Window
    {
        public string filePath;     //rfa文件 路径
        private PassParameters passParameters;
        private ExternalEventPro externalEvent;

        public SelectionFile(
            PassParameters passParameters,
            ExternalEventPro externalEvent)
        {
            this.externalEvent = externalEvent;
            this.passParameters = passParameters;
            InitializeComponent();
        }
        //选择单个文件 按钮
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            Microsoft.Win32.OpenFileDialog m_Dialog = new Microsoft.Win32.OpenFileDialog();                 //打开文件选择框
            m_Dialog.Filter = "族文件|*.rfa";
            bool? result = m_Dialog.ShowDialog();
            if (result == true)
            {
                // Only a confirmed dialog updates the field and the text box, so a cancel leaves
                // both unchanged.
                filePath = m_Dialog.FileNames.First();
                directoryAddress.Text = filePath;
            }
        }

        //确定按钮
        private void Button_Click_1(object sender, RoutedEventArgs e)
        {
            // The previous delegate is cleared before SetValue is assigned, so that only it runs
            // when the event is triggered.
            externalEvent.ClearExecutedDelegate();
            externalEvent.ExecutedDelegate = new ObnoRex.RevitCommon.ExternalEventHelper.ExecutedDelegate(passParameters.SetValue);
            externalEvent.TriggerExecute();

        }



    }
}
