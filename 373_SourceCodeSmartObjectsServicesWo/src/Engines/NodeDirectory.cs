/*
 * Locates a Node installation directory from application settings and checks that the Node
 * executable and any files named by the caller exist there, throwing on a missing setting or file.
 * The public methods read ConfigurationManager.AppSettings and the real file system. The internal
 * overloads take both as parameters, and Resolve calls ResolveExecutable so that an executable
 * override is checked in the same pass.
 */
using System;
using System.Configuration;
using System.Collections.Specialized;
using System.IO;

namespace SourceCode.SmartObjects.Services.WorkflowImporter.Engines
{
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
            string configuredExecutable = settings[ExecutableAppSettingKey];
            if (!string.IsNullOrWhiteSpace(configuredExecutable))
                return Path.GetFullPath(configuredExecutable.Trim());

            return Path.Combine(directory, NodeExeFileName);
        }

        internal static string Resolve(NameValueCollection settings, Func<string, bool> fileExists, params string[] requiredFiles)
        {
            var configured = settings[AppSettingKey];
            if (string.IsNullOrWhiteSpace(configured))
                throw new ConfigurationErrorsException(
                    $"The {AppSettingKey} app setting is missing or empty. Repair the CALRELIO installation using the installer to restore the Node configuration.");

            // Trailing separators are removed, so a setting of C:\node\ becomes C:\node.
            var directory = Path.GetFullPath(configured.Trim()).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
            // When the executable path is absolute, Path.Combine in ValidateFile returns it
            // unchanged, so an override is checked where it actually points.
            ValidateFile(directory, ResolveExecutable(settings, directory), fileExists);

            foreach (var requiredFile in requiredFiles)
                ValidateFile(directory, requiredFile, fileExists);

            return directory;
        }

        private static void ValidateFile(string directory, string fileName, Func<string, bool> fileExists)
        {
            var path = Path.Combine(directory, fileName);
            // The thrown FileNotFoundException carries the full checked path as its FileName.
            if (!fileExists(path))
                throw new FileNotFoundException(
                    $"Required CALRELIO Node installation file was not found: {path}. Repair the CALRELIO installation using the installer and check antivirus quarantine or exclusions.",
                    path);
        }
    }
}
