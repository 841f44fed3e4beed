/*
 * Finds the installed node directory and launcher executable from app settings, checking that the
 * files exist before returning. The public methods pass in the process's app settings and the real
 * file-existence check. The internal overloads take both as parameters, so the lookup can run
 * against any settings collection and existence test.
 */
using System;
using System.Collections.Specialized;
using System.Configuration;
using System.IO;

namespace SourceCode.Forms.Utilities
{
    /// <summary>
    /// Resolves the K2 node.exe directory.
    /// </summary>
    internal static class NodeDirectory
    {
        internal const string AppSettingKey = "K2NodeDirectory";
        internal const string ExecutableAppSettingKey = "K2NodeExecutable";
        internal const string NodeExeFileName = "node.exe";

        /// <summary>
        /// Resolves K2NodeDirectory from app.config and verifies the launcher files exist.
        /// </summary>
        public static string Resolve(params string[] requiredFiles)
        {
            return Resolve(ConfigurationManager.AppSettings, File.Exists, requiredFiles);
        }

        /// <summary>
        /// Resolves the executable path used by launchers in the configured directory.
        /// </summary>
        public static string ResolveExecutable(string directory)
        {
            return ResolveExecutable(ConfigurationManager.AppSettings, directory);
        }

        internal static string ResolveExecutable(NameValueCollection settings, string directory)
        {
            // A blank or whitespace value falls back to node.exe inside the directory. Otherwise
            // the trimmed value becomes a full path, with a relative value resolved against the
            // current working directory.
            var executable = settings[ExecutableAppSettingKey];
            return string.IsNullOrWhiteSpace(executable)
                ? Path.Combine(directory, NodeExeFileName)
                : Path.GetFullPath(executable.Trim());
        }

        internal static string Resolve(NameValueCollection settings, Func<string, bool> fileExists, params string[] requiredFiles)
        {
            var configuredDirectory = settings[AppSettingKey];
            if (string.IsNullOrWhiteSpace(configuredDirectory))
            {
                throw new ConfigurationErrorsException(
                    "The K2NodeDirectory app setting must specify the installed K2 Node directory. Repair the K2 installation using the installer.");
            }

            // The result is normalized and has trailing separators removed, so "C:\K2\Node\" comes
            // back as "C:\K2\Node".
            var directory = Path.GetFullPath(configuredDirectory.Trim()).TrimEnd(
                Path.DirectorySeparatorChar,
                Path.AltDirectorySeparatorChar);
            var executable = ResolveExecutable(settings, directory);
            // If the executable is already an absolute path, Path.Combine returns it unchanged, so
            // the check looks outside the directory. The first missing file throws, and files
            // after it are never checked.
            VerifyFile(directory, executable, fileExists);

            // With no required files, only the executable is checked.
            foreach (var requiredFile in requiredFiles)
            {
                VerifyFile(directory, requiredFile, fileExists);
            }

            return directory;
        }

        private static void VerifyFile(string directory, string relativePath, Func<string, bool> fileExists)
        {
            var fullPath = Path.Combine(directory, relativePath);
            if (!fileExists(fullPath))
            {
                // The missing full path is also stored as the exception's FileName.
                throw new FileNotFoundException(
                    $"Required K2 Node file is missing: {fullPath}. Check K2NodeDirectory and repair the K2 installation using the installer.",
                    fullPath);
            }
        }
    }
}
