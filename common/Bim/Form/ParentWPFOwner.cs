namespace ObnoRex.Common.Bim.Form
{
    using System.Diagnostics;
    using System.Windows;
    using System.Windows.Interop;
    using Autodesk.Revit.UI;

    /// <summary>
    /// Makes Revit's main window the owner of a WPF window, so a modeless window stays above Revit.
    /// </summary>
    public static class ParentWPFOwner
    {
        public static void SetWinOwner(this Window window)
        {
            UIApplication revit = RevitWindow.Application;
            new WindowInteropHelper(window).Owner = revit != null ? revit.MainWindowHandle : Process.GetCurrentProcess().MainWindowHandle;
        }
    }

    /// <summary>The running Revit, kept when a command starts (apart from ParentWPFOwner, so no WPF type is loaded for it).</summary>
    internal static class RevitWindow
    {
        internal static UIApplication Application;
    }
}
