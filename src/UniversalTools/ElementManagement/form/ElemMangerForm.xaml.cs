/*
 * Lets the user pick a view detail level and a display style, then applies them through an
 * external event rather than from the button handler. Confirming installs the command's SetOption
 * as the event delegate and triggers it. The restore button first reselects the entries matching
 * the values the command saved, then takes the same path.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using UniversalTools.ElementManagement.cmd;
using UniversalTools.ExtEvent;

namespace UniversalTools.ElementManagement.form
{
    /// <summary>
    /// ElemMangerForm.xaml 的交互逻辑
    /// </summary>
    public partial class ElemMangerForm : Window
    {
        private readonly ExternalEventPro _externalEvent;
        private readonly CmdElementManagement _elementManagement;

        public ElemMangerForm(ExternalEventPro externalEvent, CmdElementManagement elementManagement)
        {
            _externalEvent = externalEvent;
            _elementManagement = elementManagement;
            InitializeComponent();
        }

        private void repair_Click(object sender, RoutedEventArgs e)
        {
            // Puts back what the view had when the command started.
            ViewAccuracy.SelectedIndex = Array.IndexOf(CmdElementManagement.DetailLevels, _elementManagement.detailLevel);
            // The lists are matched to the command's arrays by position, so their item order must
            // follow DetailLevels and DisplayStyles. A value missing from an array makes
            // Array.IndexOf return -1, which leaves the list with no selection.
            GraphicDisplay.SelectedIndex = Array.IndexOf(CmdElementManagement.DisplayStyles, _elementManagement.displayStyle);
            successful_Click(sender, e);
        }

        private void successful_Click(object sender, RoutedEventArgs e)
        {
            _externalEvent.ClearExecutedDelegate();
            _externalEvent.ExecutedDelegate = _elementManagement.SetOption;
            _externalEvent.TriggerExecute();
        }


        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            //视图精度
            ViewAccuracy.ItemsSource = new List<string>() { "粗略", "中等", "精细" };
            ViewAccuracy.SelectedIndex = 0;
            //图形显示
            GraphicDisplay.ItemsSource = new List<string>() { "线框", "隐藏线", "着色", "一致的颜色", "真实" };
        }
    }
}
