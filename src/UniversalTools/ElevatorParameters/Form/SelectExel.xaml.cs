/*
 * A window that lets the user pick an .xlsx file and then starts the owning command's work through
 * an external event. The first button stores the chosen path in the public filePath field, which
 * commands read back. The second button asks GetExecutedDelegate which method of the owning
 * command to run, installs it on the event helper and triggers it.
 */
using ObnoRex.Common.Bim.Revit;
using ObnoRex.RevitCommon.ExternalEventHelper;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using UniversalTools.ElevatorParameters.Cmd;

namespace UniversalTools.ElevatorParameters.Form
{
    /// <summary>
    /// SelectExel.xaml 的交互逻辑
    /// </summary>
    public partial class SelectExel : Window
    {

        public string filePath;

        private ExternalEventUtil externalEvent;
        private YjBaseCommand command;
        public SelectExel(YjBaseCommand yjBaseCommand, ExternalEventUtil externalEvent)
        {
            this.externalEvent = externalEvent;
            this.command = yjBaseCommand;
            InitializeComponent();
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            Microsoft.Win32.OpenFileDialog dialog = new Microsoft.Win32.OpenFileDialog();
            dialog.Filter = "Excel文件|*.xlsx";
            if (dialog.ShowDialog() == true)
            {
                // Only the first selected name is kept. If the dialog is cancelled, the previous
                // path stays.
                filePath = dialog.FileNames.First();
                directoryAddress.Text = filePath;
            }
        }

        private void Button_Click_2(object sender, RoutedEventArgs e)
        {
            var task = GetExecutedDelegate();
            if (task == null) return;

            // Clearing first leaves only this task on the helper before it is triggered.
            externalEvent.ClearExecutedDelegate();
            externalEvent.ExecutedDelegate = task;
            externalEvent.TriggerExecute();
        }

        /// <summary>
        /// Maps the concrete command type to its worker method. Any other command type gives null,
        /// and the second button then does nothing.
        /// </summary>
        public ExecutedDelegate GetExecutedDelegate() 
        {
            if (command is ElevatorParametersCmd elevatorParametersCmd)
            {
                return new ExecutedDelegate(elevatorParametersCmd.Create);
            }
            else if (command is RenameElevatorCategory renameElevatorCategory)
            {
                return new ExecutedDelegate(renameElevatorCategory.RepaiCategory);
            }            
            else if (command is AddParameterDesigon addParameterDesigon)
            {
                return new ExecutedDelegate(addParameterDesigon.AddParameter);
            }
            else
            {
                return null;
            }
        }


    }
}
