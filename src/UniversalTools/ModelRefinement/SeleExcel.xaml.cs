/*
 * Lets the user pick an .xlsx file and start the parameter import. The chosen path is kept in
 * filePath, which EntryInformation.SetValue reads along with the Isck checkbox. The second button
 * points the shared external event at SetValue and raises it, so the import runs in Revit's API
 * context.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Electrical;
using Autodesk.Revit.DB.Mechanical;
using Autodesk.Revit.DB.Plumbing;
using Autodesk.Revit.UI.Selection;
using ObnoRex.Common.Bim.RevitTools;
using ObnoRex.RevitCommon;
using Microsoft.Win32;
using System.Linq;
using System.Windows;
using UniversalTools.ExtEvent;

namespace UniversalTools.ModelRefinement
{
    /// <summary>
    /// SeleExcel.xaml 的交互逻辑
    /// </summary>
    public partial class SeleExcel : Window
    {
        public string filePath;
        private ExternalEventPro externalEvent;
        private EntryInformation entryInformation;
        public SeleExcel(EntryInformation entryInformation, ExternalEventPro externalEvent)
        {
            this.externalEvent = externalEvent;
            this.entryInformation = entryInformation;
            InitializeComponent();
        }

        /// <summary>
        /// 选择文件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            OpenFileDialog dialog = new OpenFileDialog
            {
                Filter = "Excel文件|*.xlsx"
            };
            if (dialog.ShowDialog() == true)
            {
                //返回选中文件的路径
                filePath = dialog.FileNames.First();
                directoryAddress.Text = filePath;
            }

        }

        private void Button_Click1(object sender, RoutedEventArgs e)
        {
            // The import does not run during this click: SetValue runs when Revit next handles the
            // raised event.
            externalEvent.ClearExecutedDelegate();
            externalEvent.ExecutedDelegate = entryInformation.SetValue;
            externalEvent.TriggerExecute();
        }
    }
}
