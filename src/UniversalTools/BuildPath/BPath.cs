using System.IO;

namespace UniversalTools.BuildPath
{
    /// <summary>
    /// Paths of the add-in's own files.
    /// </summary>
    public static class BPath
    {
        /// <summary>
        /// The folder the add-in assembly was loaded from; callers append "\\sub\\file".
        /// </summary>
        public static string ProgramPath
        {
            get { return Path.GetDirectoryName(typeof(BPath).Assembly.Location); }
        }
    }
}
