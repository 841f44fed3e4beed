/*
 * Static path helpers for relative paths, theme folders and virtual path mapping, with replaceable
 * delegates for mapping and file listing.
 */
using System;
using System.IO;
using System.Web.Hosting;

namespace SourceCode.Forms.Utilities
{
    public class DirectoryHelper
    {
        public static string MakeRelativePath(string fromPath, string toPath)
        {
            if (string.IsNullOrEmpty(fromPath))
                throw new ArgumentNullException("fromPath");

            if (string.IsNullOrEmpty(toPath))
                throw new ArgumentNullException("toPath");

            const StringComparison comparer = StringComparison.CurrentCultureIgnoreCase;

            var fromDirectory = Path.GetDirectoryName(fromPath);
            var toDirectory = Path.GetDirectoryName(toPath);

            // One path must lie under the other's directory; for example "C:\a\b\x.txt" and
            // "C:\a\y.txt" pass, because the first starts with "C:\a".
            if(!fromPath.StartsWith(toDirectory, comparer) && !toPath.StartsWith(fromDirectory, comparer))
                throw new InvalidOperationException(string.Format("'fromPath' and 'toPath' are not in the same folder structure \nfromPath: '{0}'\ntoPath: '{1}'", fromPath, toPath));

            // Both paths must be absolute for these Uri constructors; continuing the example, the
            // relative result is "../y.txt".
            var fromUri = new Uri(fromPath);
            var toUri = new Uri(toPath);

            return fromUri.MakeRelativeUri(toUri).ToString();
        }

        public static bool IsThemeDirectory(string directory, string themeInstallationDirectory, out string themeName)
        {
            if (string.IsNullOrEmpty(directory))
                throw new ArgumentNullException("directory");

            if (string.IsNullOrEmpty(themeInstallationDirectory))
                throw new ArgumentNullException("themeInstallationDirectory");

            if (!Path.IsPathRooted(directory))
                throw new ArgumentException("directory is not rooted");

            if (!Path.IsPathRooted(themeInstallationDirectory))
                throw new ArgumentException("themeInstallationDirectory is not rooted");

            // compare paths without casing, and get the themeName out of it
            directory = NormalizeFolderPath(directory);
            // After normalizing, both paths are lower-case and end with a separator, so the prefix
            // test works on whole folder names.
            themeInstallationDirectory = NormalizeFolderPath(themeInstallationDirectory);

            // The install folder itself is not a theme folder. For "C:\Themes\Blue\css" under
            // "C:\Themes", the remainder "blue\css\" yields the lower-cased theme name "blue".
            if (directory.StartsWith(themeInstallationDirectory) && !directory.Equals(themeInstallationDirectory))
            {
                var splitedPath = directory.Substring(themeInstallationDirectory.Length).Split(Path.DirectorySeparatorChar);
                themeName = splitedPath.Length > 0 ? splitedPath[0] : string.Empty;

                return true;
            }

            themeName = null;
            return false;
        }

        /// <summary>
        /// Returns a path in the same casing and correct directory chars.
        /// </summary>
        public static string NormalizeFolderPath(string path)
        {
            // A null path throws here, before any trimming.
            var normalized = path.ToLower().Trim().Replace("/", Path.DirectorySeparatorChar.ToString());

            if (!normalized.EndsWith(Path.DirectorySeparatorChar.ToString()))
                normalized = normalized + Path.DirectorySeparatorChar;

            return normalized;
        }

        /// <summary>
        /// MapVirtualPath and GetFiles are static and settable, so any replacement applies to every
        /// caller; the static constructor sets them to the defaults below.
        /// </summary>
        public static Func<string, string> MapVirtualPath { get; set; }

        static DirectoryHelper()
        {
            MapVirtualPath = DefaultMapVirtualPath;
            GetFiles = DefaultGetFiles;
        }

        private static string DefaultMapVirtualPath(string virtualPath)
        {
            // Paths without a leading "~" get one, so HostingEnvironment.MapPath resolves them
            // from the application root.
            if (!virtualPath.StartsWith("~"))
            {
                virtualPath = Path.Combine("~", virtualPath);
            }

            return HostingEnvironment.MapPath(virtualPath);
        }

        public static Func<string, string, SearchOption, String[]> GetFiles { get; set; }

        private static string[] DefaultGetFiles(string path, string searchPattern, SearchOption searchOption)
        {
            return Directory.GetFiles(path, searchPattern, searchOption);
        }
    }
}
