/*
 * Progress window driven from a caller's loop: update writes the value to the bar, then passes the
 * same value through updateProgressBaDelegate on the window's dispatcher.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace MedicalAutoDesign.Test1.OneClickOpening.form
{
    /// <summary>
    /// ProgressBar.xaml 的交互逻辑
    /// </summary>
    public partial class ProgressBar : Window
    {
        public delegate void UpdateProgressBarDelegate(DependencyProperty dp, Object value);
        public UpdateProgressBarDelegate updateProgressBaDelegate = null;

        public ProgressBar()
        {
            WindowStartupLocation = WindowStartupLocation.CenterScreen;
            InitializeComponent();
        }
        public void update(int index)
        {
            progressBar.Value = index;
            // Invoke is synchronous at Background priority, so queued higher-priority work such as
            // rendering runs first and the bar can repaint during a busy loop. The delegate must
            // be assigned beforehand, because Invoke rejects a null method.
            this.Dispatcher.Invoke(updateProgressBaDelegate, System.Windows.Threading.DispatcherPriority.Background, System.Windows.Controls.ProgressBar.ValueProperty, Convert.ToDouble(index));
        }
    }
}
