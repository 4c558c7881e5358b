namespace ObnoRex.Common.Bim.RevitTools
{
    using System;
    using System.IO;
    using ObnoRex.Common.Entity.DebugLog;

    /// <summary>The error log D:\Revitlog.txt, which users send to the administrator.</summary>
    public static class JtCath
    {
        public const string LogFolder = @"D:\";
        public const string LogFileName = "Revitlog.txt";

        /// <summary>Deletes the given log file, by default the error log, so a run starts with an empty log.</summary>
        public static void DeleteLog(string file = null)
        {
            file = (file ?? LogFolder + LogFileName).Replace('\\', Path.DirectorySeparatorChar);
            if (File.Exists(file))
                File.Delete(file);
        }

        /// <summary>Appends the exception, with its source (Revit, CAD ...), to the error log.</summary>
        public static void WriteLog(string source, Exception exception)
        {
            new DebugLog(LogFileName, LogFolder).Error(source + ": " + RevitShowMessage.ExceptionMessage(exception));
        }
    }

    /// <summary>Errors raised by Revit calls.</summary>
    public static class JtRevitCath
    {
        public static void RVTErrorHandling(this Exception exception) => JtCath.WriteLog("Revit", exception);
    }

    /// <summary>Errors raised while reading a drawing.</summary>
    public static class JtCADCath
    {
        public static void CADErrorHandling(this Exception exception) => JtCath.WriteLog("CAD", exception);
    }
}
