using System;
using Autodesk.Revit.UI;
using ObnoRex.Common.Bim.RevitTools;

namespace ObnoRex.Common.Util
{
    /// <summary>Reports an exception: logged to the error log and shown through Revit's TaskDialog.</summary>
    public static class DFExecption
    {
        public static void ShowException(Exception exception, TaskDialog dialog = null) => exception.ShowExceptionMessage(dialog);
    }

    /// <summary>Reports an exception raised in a window, as DFExecption does.</summary>
    public static class EvlaRix
    {
        public static void ShowException(Exception exception) => exception.ShowExceptionMessage();
    }
}
