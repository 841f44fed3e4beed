using System;
using System.IO;
using System.Linq;
using System.Web.Hosting;

namespace SourceCode.Forms.Utilities
{
    /// <summary>
    /// Class with utility/helper methods to manage the contents of a directory.
    /// </summary>
    public class DirectoryHelper : IDirectoryHelper
    {
        /// <summary>
        /// Creates path going from one to the other
        /// fromPath and toPath can be files or directories.
        /// fromPath and toPath must be rooted.
        /// 
        /// Example:
        /// 
        /// fromPath = "C:\temp\UserConfig\1111\INFOPATH\SubmitConfig\"
        /// toPath = "C:\temp\UserConfig\1111\INFOPATH\SubmitConfig\Default\Default.html"
        /// --------------------------------------------------------
        /// Returns:  "Default/Default.html"
        /// </summary>
        /// <param name="fromPath"></param>
        /// <param name="toPath"></param>
        /// <returns></returns>
        public static string MakeRelativePath(string fromPath, string toPath)
        {
            if (string.IsNullOrEmpty(fromPath))
            {
                throw new ArgumentNullException("fromPath");
            }
            if (string.IsNullOrEmpty(toPath))
            {
                throw new ArgumentNullException("toPath");
            }

            // Case-insensitive because Windows paths are compared here.
            StringComparison compSensitivity = StringComparison.CurrentCultureIgnoreCase;
            // A trailing separator counts: "C:\temp\a\" gives "C:\temp\a", and "C:\temp\a" gives
            // "C:\temp".
            string fromParent = Path.GetDirectoryName(fromPath);
            string toParent = Path.GetDirectoryName(toPath);

            // fromPath and toPath are not in the same folder structure
            if (!fromPath.StartsWith(toParent, compSensitivity) && !toPath.StartsWith(fromParent, compSensitivity))
            {
                // Thrown when neither path starts with the other's parent folder.
                throw new InvalidOperationException(string.Format("'fromPath' and 'toPath' are not in the same folder structure \nfromPath: '{0}'\ntoPath: '{1}'", fromPath, toPath));
            }

            // Both paths must be absolute; Uri throws UriFormatException for relative paths.
            var fromUri = new Uri(fromPath);
            var toUri = new Uri(toPath);

            // The result uses forward slashes. fromPath needs a trailing separator to act as a
            // folder: from "C:\temp\a" to "C:\temp\a\b.html" gives "a/b.html", not "b.html".
            return fromUri.MakeRelativeUri(toUri).ToString();
        }

        /// <summary>
        /// Checks if directory is a theme folder
        /// </summary>
        /// <param name="directory">directory to check</param>
        /// /// <param name="themeInstallationDirectory">Theme Installation directory so it knows the correct root of the path</param>
        /// <param name="themeName">the name of the theme, empty string if it doesn't have a theme name.
        /// null if not directory is not in the theme folder.</param>
        /// <returns>true if the directory name is one down from the themeInstallationDirectory</returns>
        public static bool IsThemeDirectory(string directory, string themeInstallationDirectory, out string themeName)
        {
            if (string.IsNullOrEmpty(directory))
            {
                throw new ArgumentNullException("directory");
            }
            if (string.IsNullOrEmpty(themeInstallationDirectory))
            {
                throw new ArgumentNullException("themeInstallationDirectory");
            }
            if (!Path.IsPathRooted(directory))
            {
                throw new ArgumentException("directory is not rooted");
            }
            if (!Path.IsPathRooted(themeInstallationDirectory))
            {
                throw new ArgumentException("themeInstallationDirectory is not rooted");
            }

            // Both sides are lowercased with a trailing separator, so the prefix test is
            // case-insensitive and cannot match a partial folder name.
            directory = NormalizeFolderPath(directory);
            themeInstallationDirectory = NormalizeFolderPath(themeInstallationDirectory);

            // Any folder below the installation directory qualifies, at any depth. The
            // installation directory itself does not.
            if (directory.StartsWith(themeInstallationDirectory) && !directory.Equals(themeInstallationDirectory))
            {
                // Example: install "C:\Themes", directory "C:\Themes\Blue\css" gives the remainder
                // "blue\css\", so themeName is "blue". The name comes back lowercased.
                string[] path = directory.Substring(themeInstallationDirectory.Length).Split(Path.DirectorySeparatorChar);
                themeName = path.Length > 0 ? path[0] : string.Empty;
                return true;
            }
            themeName = null;
            return false;

        }

        /// <summary>
        /// Normalize path folder by lower-casing everything and adding a folder delimiter to the end.
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        public static string NormalizeFolderPath(string path)
        {
            // Example: " C:/Themes/Blue " becomes "c:\themes\blue\". Note that ToLower uses the
            // current culture.
            string normalized = path.ToLower().Trim().Replace("/", Path.DirectorySeparatorChar.ToString());
            if (!normalized.EndsWith(Path.DirectorySeparatorChar.ToString()))
            {
                normalized = normalized + Path.DirectorySeparatorChar.ToString();
            }
            return normalized;
        }

        /// <summary>
        /// Function to override how we map a virtual path to a non-virtual path.  
        /// Defaults to checking the ~ path and then HostingEnvironment.MapPath
        /// </summary>
        public static Func<string, string> MapVirtualPath { get; set; } = DefaultMapVirtualPath;

        /// <summary>
        /// Paths without "~" are combined under it, e.g. "Themes" becomes "~\Themes". A rooted
        /// argument such as "/Themes" is returned unchanged by Path.Combine.
        /// </summary>
        private static string DefaultMapVirtualPath(string virtualPath)
        {
            if (!virtualPath.StartsWith("~"))
            {
                virtualPath = Path.Combine("~", virtualPath);
            }
            return HostingEnvironment.MapPath(virtualPath);
        }

        /// <summary>
        /// Function to override how we get the files in a directory.
        /// Defaults to Directory.Getfiles
        /// </summary>
        public static Func<string, string, SearchOption, string[]> GetFiles { get; set; } = DefaultGetFiles;

        /// <inheritdoc/>
        public DirectoryInfo CreateDirectory(string path)
        {
            return Directory.CreateDirectory(path);
        }

        /// <inheritdoc/>
        public bool Exists(string path)
        {
            return Directory.Exists(path);
        }

        /// <summary>
        /// Default for the static GetFiles property. Replacing that property changes it for every
        /// caller in the process.
        /// </summary>
        private static string[] DefaultGetFiles(string path, string searchPattern, SearchOption searchOption)
        {
            return Directory.GetFiles(path, searchPattern, searchOption);
        }
    }
}
