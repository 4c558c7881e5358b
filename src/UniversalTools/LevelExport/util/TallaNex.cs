/*
 * Extension method on Exception: turns it into a message through RevitShowMessage.ExceptionMessage
 * and writes that message as an error to the ZalbeRel.log log on the D: drive root.
 */
using ObnoRex.Common.Bim.RevitTools;
using System;

namespace UniversalTools.LevelExport.util
{
    public static class TallaNex
    {
        private static ObnoRex.Common.Entity.DebugLog.DebugLog Log = new ObnoRex.Common.Entity.DebugLog.DebugLog("ZalbeRel.log", "D:\\");

        public static void ExportErrorHandling(this Exception exception)
        {
            string message = RevitShowMessage.ExceptionMessage(exception);
            Log.Error(message);
        }
    }
}
