/*
 * Finds and checks the folder holding the Node runtime and the files NodeJsProcess needs. Resolve
 * reads the folder from the AppSettingKey setting, normalizes it, then verifies that the
 * executable and each required relative file exist. It throws ConfigurationErrorsException when
 * the setting is blank and FileNotFoundException naming the first missing path. The internal
 * overloads take the settings and a file-exists function, so the checks can run without real
 * configuration or disk access.
 */
namespace SourceCode.Forms.Utilities
{
    using System;
    using System.Collections.Specialized;
    using System.Configuration;
    using System.IO;

    internal static class NodeDirectory
    {
        internal const string AppSettingKey = "K2NodeDirectory";

        internal const string ExecutableAppSettingKey = "K2NodeExecutable";

        internal const string NodeExeFileName = "node.exe";

        public static string Resolve(params string[] requiredFiles)
        {
            return Resolve(ConfigurationManager.AppSettings, File.Exists, requiredFiles);
        }

        public static string ResolveExecutable(string directory)
        {
            return ResolveExecutable(ConfigurationManager.AppSettings, directory);
        }

        internal static string ResolveExecutable(NameValueCollection settings, string directory)
        {
            var executablePath = settings[ExecutableAppSettingKey];
            if (!string.IsNullOrWhiteSpace(executablePath))
            {
                // An explicit executable setting wins and is made absolute; otherwise node.exe
                // inside the folder is used.
                return Path.GetFullPath(executablePath.Trim());
            }

            return Path.Combine(directory, NodeExeFileName);
        }

        internal static string Resolve(NameValueCollection settings, Func<string, bool> fileExists, params string[] requiredFiles)
        {
            var nodeDirectory = settings[AppSettingKey];

            if (string.IsNullOrWhiteSpace(nodeDirectory))
            {
                throw new ConfigurationErrorsException("The K2NodeDirectory app setting must specify the installed CALRELIO Node directory. Repair the CALRELIO installation using the installer.");
            }

            // Example: " C:\Node\ " becomes "C:\Node"; relative values resolve against the
            // process's current directory.
            var resolvedDirectory = Path.GetFullPath(nodeDirectory.Trim())
                .TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
            // The executable is checked first; because Path.Combine returns its second argument
            // when that argument is rooted, an absolute executable path is checked as given.
            VerifyFile(resolvedDirectory, ResolveExecutable(settings, resolvedDirectory), fileExists);

            foreach (var requiredFile in requiredFiles)
            {
                // Files are checked in the caller's order, and the first missing one stops
                // resolution.
                VerifyFile(resolvedDirectory, requiredFile, fileExists);
            }

            return resolvedDirectory;
        }

        private static void VerifyFile(string directory, string relativePath, Func<string, bool> fileExists)
        {
            var fullPath = Path.Combine(directory, relativePath);
            if (!fileExists(fullPath))
            {
                throw new FileNotFoundException("Required CALRELIO Node file is missing: " + fullPath + ". Check K2NodeDirectory and repair the CALRELIO installation using the installer.", fullPath);
            }
        }
    }
}
