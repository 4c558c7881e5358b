/*
 * WPF window whose constructor only loads the layout defined in its XAML.
 */
using System.Windows;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;

namespace UniversalTools.ModeLayering.form
{
    public partial class LayerModelForm : Window
    {
        public LayerModelForm()
        {
            // Named controls from the XAML exist only after this call.
            InitializeComponent();
        }
    }
}
