/*
 * Holds the column tool's window: each of the three buttons queues one CmdColumnType routine on
 * the shared external event, so the model work runs in Revit's API context and not in the click
 * handler. On load, it fills the colour box with 绿色 and 蓝色, the two values selColumnnumber and
 * columnmedia handle.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using UniversalTools.ExtEvent;

namespace MedicalModelAutoDesign.TestAAA
{
    /// <summary>
    /// FormColumnType.xaml 的交互逻辑
    /// </summary>
    public partial class FormColumnType : Window
    {
        ExternalEventPro externalEvent;
        CmdColumnType cmdColumn;
        public FormColumnType(CmdColumnType cmdColumn, ExternalEventPro externalEvent)
        {
            InitializeComponent();
            this.externalEvent = externalEvent;
            this.cmdColumn = cmdColumn;
        }

        /// <summary>
        /// Adds the missing "混凝土柱-矩形" types to "族1".
        /// </summary>
        private void Btn_type_Click(object sender, RoutedEventArgs e)
        {
            externalEvent.ClearExecutedDelegate();
            externalEvent.ExecutedDelegate = cmdColumn.AddType;
            externalEvent.TriggerExecute();
        }

        /// <summary>
        /// Switches picked columns to their same-named "族1" types.
        /// </summary>
        private void Btn_tihuan_Click(object sender, RoutedEventArgs e)
        {
            externalEvent.ClearExecutedDelegate();
            externalEvent.ExecutedDelegate = cmdColumn.selColumn;
            externalEvent.TriggerExecute();
        }

        /// <summary>
        /// Writes zone letter, floor number and colour onto picked columns; the text boxes are read
        /// when the event runs, not at click time.
        /// </summary>
        private void Btn_ok_Click(object sender, RoutedEventArgs e)
        {
            externalEvent.ClearExecutedDelegate();
            externalEvent.ExecutedDelegate = cmdColumn.selColumnnumber;
            externalEvent.TriggerExecute();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            List<string> colorName = new List<string>();
            colorName.Add("绿色");
            colorName.Add("蓝色");
            cb_color.ItemsSource = colorName;
            // Starts on 绿色, so a colour is always set unless the user types other text.
            cb_color.SelectedIndex = 0;
        }
    }
}
