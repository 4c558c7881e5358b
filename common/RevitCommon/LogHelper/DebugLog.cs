namespace ObnoRex.RevitCommon.LogHelper
{
    /// <summary>
    /// The same log under the name the RevitCommon callers use, kept as one file a day:
    /// &lt;folder&gt;//log//&lt;date&gt;_&lt;fileName&gt;.log, the path RevitBaseInfoCmd opens.
    /// </summary>
    public class DebugLog : ObnoRex.Common.Entity.DebugLog.DebugLog
    {
        public DebugLog(string fileName, string folder) : base(fileName, folder)
        {
        }

        public override string FilePath =>
            (Folder + "//log//" + System.DateTime.Now.ToShortDateString().Replace("/", "") + "_" + FileName + ".log")
            .Replace('\\', System.IO.Path.DirectorySeparatorChar);
    }
}
