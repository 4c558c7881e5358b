/*
 * Collects two multi-file Revit selections and starts the cross-check. Each picker button fills
 * filePaths1 or filePaths2 and turns its button green, and cancelling keeps the earlier selection
 * and colour. The check button sets RevitBaseInfoCmd.GetCheck as the external event's delegate and
 * triggers it, and GetCheck reads both public arrays from this window.
 */
using ObnoRex.RevitCommon.ExternalEventHelper;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using UniversalTools.RevitBaseInfo.Cmd;

namespace UniversalTools.RevitBaseInfo.Form
{
    /// <summary>
    /// MainWindow.xaml 的交互逻辑
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Public so RevitBaseInfoCmd.GetCheck can read them; they stay null until a dialog is
        /// confirmed, which GetCheck treats as nothing selected.
        /// </summary>
        public String[] filePaths1;
        public String[] filePaths2;
        private RevitBaseInfoCmd revitBaseInfo;
        private ExternalEventUtil externalEvent;
        public MainWindow(RevitBaseInfoCmd revitBaseInfoCmd,ExternalEventUtil externalEventPro)
        {
            revitBaseInfo = revitBaseInfoCmd;
            externalEvent = externalEventPro;
            InitializeComponent();
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {

            // The delegate is cleared and set again on every press, so the event runs GetCheck
            // with the current selections.
            externalEvent.ClearExecutedDelegate();

            externalEvent.ExecutedDelegate = new ExecutedDelegate(revitBaseInfo.GetCheck);

            externalEvent.TriggerExecute();

        }

        private void Button_Click2(object sender, RoutedEventArgs e)
        {

            Microsoft.Win32.OpenFileDialog openFileDialog = new Microsoft.Win32.OpenFileDialog();
            openFileDialog.Filter = "Revit文件|*.rvt";
            openFileDialog.Multiselect = true;
            bool? userClickedOK = openFileDialog.ShowDialog();

            // Process open file dialog box results
            if (userClickedOK == true)
            {
                filePaths2 = openFileDialog.FileNames;
                select2.Background = Brushes.Green;
            }
        }

        private void Button_Click1(object sender, RoutedEventArgs e)
        {

            Microsoft.Win32.OpenFileDialog openFileDialog = new Microsoft.Win32.OpenFileDialog();
            openFileDialog.Filter= "Revit文件|*.rvt";
            openFileDialog.Multiselect = true;
            bool? userClickedOK = openFileDialog.ShowDialog();

            // Process open file dialog box results
            if (userClickedOK == true)
            {
                filePaths1 = openFileDialog.FileNames;
                select1.Background = Brushes.Green;
            }
        }
    }
}
