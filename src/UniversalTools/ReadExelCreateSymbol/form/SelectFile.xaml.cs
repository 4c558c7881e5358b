/*
 * Lets the user pick one Excel workbook and then queues a creation command through a Revit
 * external event. The chosen path is kept in the public filePath field and shown in the
 * directoryAddress text box. The second button clears the event's delegate, points it at
 * cmdReadExelCreateSymbol.Create and triggers it, so the work goes through the external event
 * instead of running in the click handler.
 */
using ObnoRex.RevitCommon.ExternalEventHelper;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using UniversalTools.ExtEvent;
using UniversalTools.ReadExelFamilyParemter;

namespace UniversalTools.ReadExelCreateSymbol.form
{
    /// <summary>
    /// SelectFile.xaml 的交互逻辑
    /// </summary>
    public partial class SelectFile : Window
    {
        public string filePath;
        private ExternalEventPro externalEvent;
        private CmdReadExelCreateSymbol cmdReadExelCreateSymbol;
        public SelectFile(ExternalEventPro externalEvent, CmdReadExelCreateSymbol cmdReadExelCreateSymbol)
        {
            this.externalEvent = externalEvent;
            this.cmdReadExelCreateSymbol = cmdReadExelCreateSymbol;
            InitializeComponent();
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            Microsoft.Win32.OpenFileDialog openFileDialog = new Microsoft.Win32.OpenFileDialog();
            openFileDialog.Filter = "Excel文件|*.xls;*.xlsx";
            bool? userClickedOK = openFileDialog.ShowDialog();

            // Process open file dialog box results
            if (userClickedOK == true)
            {

                // Multiselect is left off, so FileNames holds a single path here; a cancelled
                // dialog leaves the earlier path and text untouched.
                filePath = openFileDialog.FileNames.First();
                directoryAddress.Text = filePath;

            }
        }

        private void Button_Click_1(object sender, RoutedEventArgs e)
        {
            externalEvent.ClearExecutedDelegate();

            externalEvent.ExecutedDelegate = new ExecutedDelegate(cmdReadExelCreateSymbol.Create);

            externalEvent.TriggerExecute();
        }
    }
}
