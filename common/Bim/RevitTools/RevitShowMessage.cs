namespace ObnoRex.Common.Bim.RevitTools
{
    using System;
    using System.Text;
    using Autodesk.Revit.UI;

    /// <summary>Messages shown through Revit's TaskDialog.</summary>
    public static class RevitShowMessage
    {
        /// <summary>Shows a message through the command's dialog.</summary>
        public static void ShowDebug(TaskDialog dialog, string message) => JtTaskDialog.Show(dialog, message);

        /// <summary>The exception's type and message, those of its inner exceptions, and its stack trace.</summary>
        public static string ExceptionMessage(Exception exception)
        {
            var sb = new StringBuilder();
            for (Exception e = exception; e != null; e = e.InnerException)
                sb.AppendLine(e.GetType().Name + ": " + e.Message);
            sb.Append(exception.StackTrace);
            return sb.ToString();
        }

        /// <summary>Writes the exception to the error log and shows it.</summary>
        public static void ShowExceptionMessage(this Exception exception, TaskDialog dialog = null)
        {
            JtCath.WriteLog("Error", exception);
            JtTaskDialog.Show(dialog, ExceptionMessage(exception));
        }
    }

    public static class JtTaskDialog
    {
        /// <summary>Shows the message in the given dialog, or in a new one when none is given.</summary>
        public static void Show(TaskDialog dialog, string message)
        {
            if (dialog == null)
            {
                TaskDialog.Show("提示", message);
                return;
            }
            dialog.MainContent = message;
            dialog.Show();
        }
    }
}
