/*
 * Returns a file's Win32 file version text, read through FileVersionInfo, from a static method
 * marked as available as a variable.
 */
using System.Diagnostics;
using static SourceCode.Install.Logging.CommonAttribute;

namespace SourceCode.Install.IO
{
    public class VersionInfo
    {
        [AvailableAsVariable()]
        public static string GetVersionFromFile(string filePath)
        {
            var fileVersion = FileVersionInfo.GetVersionInfo(filePath).FileVersion;
            return fileVersion;
        }
    }
}
