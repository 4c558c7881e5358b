using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;

namespace UniversalTools.FenroTor
{
    /// <summary>
    /// Tick list in a drop-down: each item shows a check box bound to its IsSelect, labelled with its Name.
    /// </summary>
    public class NativeCombox : ComboBox
    {
        public NativeCombox()
        {
            var check = new FrameworkElementFactory(typeof(CheckBox));
            check.SetBinding(ContentControl.ContentProperty, new Binding("Name"));
            check.SetBinding(ToggleButton.IsCheckedProperty, new Binding("IsSelect") { Mode = BindingMode.TwoWay });
            ItemTemplate = new DataTemplate { VisualTree = check };
        }

        /// <summary>
        /// The items, read back as the list that was put in.
        /// </summary>
        public new List<NativeDataInfo> ItemsSource
        {
            get { return base.ItemsSource as List<NativeDataInfo>; }
            set { base.ItemsSource = value; }
        }
    }
}
