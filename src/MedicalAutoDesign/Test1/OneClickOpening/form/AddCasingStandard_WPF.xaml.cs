/*
 * Dialog that reads one number and hands it to the OneClickOpening_Cmd passed in. OK records the
 * number against the value in the text box's Tag, leaves it as the latest value and closes. Cancel
 * only closes.
 */
using System.Windows.Controls;
using System.Windows;
using MedicalAutoDesign.Test1.OneClickOpening.cmd;
using Autodesk.Revit.UI;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI.Selection;

namespace MedicalAutoDesign.Test1.OneClickOpening.form
{
    /// <summary>
    /// AddCasingStandard.xaml 的交互逻辑
    /// </summary>
    public partial class AddCasingStandard_WPF : Window
    {
        private OneClickOpening_Cmd oneClickOpening;

        public AddCasingStandard_WPF(OneClickOpening_Cmd oneClickOpening)
        {
            this.oneClickOpening = oneClickOpening;
            WindowStartupLocation = WindowStartupLocation.CenterScreen;
            InitializeComponent();
        }

        /// <summary>
        /// Empty text leaves the window open. Non-numeric text makes double.Parse throw. Example:
        /// Tag "100" and text "150" call Add(100, 150) and set wpfD_info to 150.
        /// </summary>
        private void queding_Click(object sender, RoutedEventArgs e)
        {
            if (Num.Text!="")
            {
                double nowNum = double.Parse(Num.Text);
                double tag = double.Parse(Num.Tag.ToString());
                oneClickOpening.casingStandard.Add(tag, nowNum);
                oneClickOpening.wpfD_info = nowNum;
                this.Close();
            }
            
        }

        private void cancel_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
    }
}
