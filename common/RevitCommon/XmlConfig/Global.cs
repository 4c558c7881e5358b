using System;
using System.IO;
using System.Linq;

namespace ObnoRex.RevitCommon.XmlConfig
{
    public static class Global
    {
        /// <summary>
        /// The root of the first ready local drive other than C:, where logs are kept away from the
        /// system drive; C:\ when there is no other.
        /// </summary>
        public static string GetDriveLetterExceptC()
        {
            DriveInfo drive = DriveInfo.GetDrives().FirstOrDefault(d => d.IsReady && d.DriveType == DriveType.Fixed
                && !d.Name.StartsWith("C", StringComparison.OrdinalIgnoreCase));
            return drive != null ? drive.RootDirectory.FullName : @"C:\";
        }
    }
}
