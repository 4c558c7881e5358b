/*
 * A window with three buttons, each sending one covertType step to Revit through the shared
 * external event: PickSize, PickTable and CovertTypeSymbol. Every handler follows the same order:
 * clear the event's delegate, assign the step, then trigger it.
 */
using ObnoRex.Common.Util;
using ObnoRex.RevitCommon.ExternalEventHelper;
using System.Windows;
using System.Windows.Controls;
using UniversalTools.ChartConversionType.cmd;
using UniversalTools.ExtEvent;

namespace UniversalTools.ChartConversionType.form
{
    /// <summary>
    /// SelectionLayer.xaml 的交互逻辑
    /// </summary>
    public partial class SelectionLayer : Window
    {
        ExternalEventPro externalEvent = null;
        CovertType covertType = null;


        /// <summary>
        /// Both references come from the caller; the window does not create its own event or
        /// CovertType.
        /// </summary>
        public SelectionLayer(ExternalEventPro externalEventPro, CovertType covertType)
        {
            InitializeComponent();
            externalEvent = externalEventPro;
            this.covertType = covertType;
        }

        private void Button_Size(object sender, RoutedEventArgs e)
        {
            externalEvent.ClearExecutedDelegate();
            externalEvent.ExecutedDelegate = covertType.PickSize;
            externalEvent.TriggerExecute();
        }

        private void Button_Table(object sender, RoutedEventArgs e)
        {

            externalEvent.ClearExecutedDelegate();
            externalEvent.ExecutedDelegate = covertType.PickTable;
            externalEvent.TriggerExecute();
        }

        private void Button_Covert(object sender, RoutedEventArgs e)
        {
            externalEvent.ClearExecutedDelegate();
            externalEvent.ExecutedDelegate = covertType.CovertTypeSymbol;
            externalEvent.TriggerExecute();
        }
    }
}
