/*
 * Window code-behind that lets the user run the shaped-column command in two steps through one
 * external event. Each button replaces the event's delegate with a method of the shared
 * SpecialShapedColumn and then raises the event, so picking and family creation go through the
 * same event instance. Closing the window asks for confirmation first.
 */
using System.Windows;
using System.Windows.Controls;
using UniversalTools.ExtEvent;
using UniversalTools.SpecialShapedColumnFamily.cmd;

namespace UniversalTools.SpecialShapedColumnFamily.form
{
    /// <summary>
    /// ShapedForm.xaml 的交互逻辑
    /// </summary>
    public partial class ShapedForm : System.Windows.Window
    {
        private ExternalEventPro externalEvent;
        private SpecialShapedColumn specialShapedColumn;
        public ShapedForm(ExternalEventPro externalEvent, SpecialShapedColumn specialShapedColumn)
        {
            this.externalEvent = externalEvent;
            this.specialShapedColumn = specialShapedColumn;
            this.InitializeComponent();
            
        }

        private void Button_Pick(object sender, RoutedEventArgs e)
        {
            // The old delegate is cleared before the new one is assigned, so only GetColumnLine is
            // queued for this trigger.
            this.externalEvent.ClearExecutedDelegate();
            this.externalEvent.ExecutedDelegate = new ObnoRex.RevitCommon.ExternalEventHelper.ExecutedDelegate(this.specialShapedColumn.GetColumnLine);
            this.externalEvent.TriggerExecute();

        }

        private void Button_Success(object sender, RoutedEventArgs e)
        {
            // Same swap-and-raise steps as the pick button, with CreateColumnFamily as the
            // delegate.
            this.externalEvent.ClearExecutedDelegate();
            this.externalEvent.ExecutedDelegate = new ObnoRex.RevitCommon.ExternalEventHelper.ExecutedDelegate(this.specialShapedColumn.CreateColumnFamily);
            this.externalEvent.TriggerExecute();
        }
        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Yes lets the close go ahead and No cancels it; a YesNo box gives no other answers.
            MessageBoxResult result = MessageBox.Show("确定是退出吗？", "询问", MessageBoxButton.YesNo, MessageBoxImage.Question);
            if (result == MessageBoxResult.Yes)
                e.Cancel = false;
            if (result == MessageBoxResult.No)
                e.Cancel = true;
        }
    }
}
