/*
 * Code-behind for the window whose three buttons each run one CmdFireHydrant method through the
 * external event: pick the hydrant layer, pick the extinguisher layer, or create the families.
 */
using UniversalTools.FireHydrant.cmd;
using UniversalTools.ExtEvent;
using System.Windows;
using System.Windows.Controls;

namespace UniversalTools.FireHydrant.form
{
    /// <summary>
    /// FireHydrantForm.xaml 的交互逻辑
    /// </summary>
    public partial class FireHydrantForm : Window
    {
        private CmdFireHydrant fireHydrant;
        private ExternalEventPro externalEventPro;
        public FireHydrantForm(ExternalEventPro externalEventPro, CmdFireHydrant fireHydrant)
        {
            this.fireHydrant = fireHydrant;
            this.externalEventPro = externalEventPro;
            InitializeComponent();
            
        }
        private void Button_Pickxhs(object sender, RoutedEventArgs e)
        {
            // Clearing and replacing the delegate makes the event run only this button's method.
            // Revit calls that method later in a valid API context, not inside this click handler.
            externalEventPro.ClearExecutedDelegate();
            externalEventPro.ExecutedDelegate = new ObnoRex.RevitCommon.ExternalEventHelper.ExecutedDelegate(fireHydrant.Pickxhs);
            externalEventPro.TriggerExecute();
            
        }

        

        private void Button_Pickmhq(object sender, RoutedEventArgs e)
        {
            externalEventPro.ClearExecutedDelegate();
            externalEventPro.ExecutedDelegate = new ObnoRex.RevitCommon.ExternalEventHelper.ExecutedDelegate(fireHydrant.Pickmhq);
            externalEventPro.TriggerExecute();
        }

        private void Button_Create(object sender, RoutedEventArgs e)
        {
            externalEventPro.ClearExecutedDelegate();
            // CreateFamily closes this window itself as soon as it starts.
            externalEventPro.ExecutedDelegate = new ObnoRex.RevitCommon.ExternalEventHelper.ExecutedDelegate(fireHydrant.CreateFamily);
            externalEventPro.TriggerExecute();
        }
    }
}
