/*
 * Collects the workbook path and the device name, model and location text for
 * ReadFamilyParameter.Create, then queues Create through the external event passed in.
 * Button_Click stores the picked file in filePath and Button_Click_2 queues Create, so the file
 * must be picked before the second button is clicked.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Win32;
using ObnoRex.Common.Bim.RevitTools;
using UniversalTools.ExtEvent;

namespace UniversalTools.ReadExelFamilyParemter
{
    /// <summary>
    /// SelectExel.xaml 的交互逻辑
    /// </summary>
    public partial class SelectExel : Window
    {
        public string filePath;
        private ExternalEventPro externalEvent;
        private ReadFamilyParameter familyParameter;
        public SelectExel(ReadFamilyParameter familyParameter,ExternalEventPro externalEvent)
        {
            this.externalEvent = externalEvent;
            this.familyParameter = familyParameter;
            InitializeComponent();
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            OpenFileDialog dialog = new OpenFileDialog();
            dialog.Filter = "Excel文件|*.xls;*.xlsx";
            if (dialog.ShowDialog() == true)
            {
                // The dialog allows only one file by default, so First is the picked file.
                filePath = dialog.FileNames.First();
                directoryAddress.Text = filePath;
            }
        }

        private void Button_Click_2(object sender, RoutedEventArgs e)
        {
            externalEvent.ClearExecutedDelegate();
            externalEvent.ExecutedDelegate = familyParameter.Create;
            externalEvent.TriggerExecute();
        }
    }
}
