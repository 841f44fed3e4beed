using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.AccessControl;
using System.Security.Principal;
using SourceCode.Install.Logging;

namespace SourceCode.Install.Security
{
    /// <summary>
    /// Grants and reads file system rights for accounts.
    /// </summary>
    public static class Permissions
    {
        /// <summary>
        /// Grants the rights on the folder, inherited by everything below it.
        /// </summary>
        public static bool SetFolderPermissions(string userName, string path, FileSystemRights rights)
        {
            return SetFileFolderPermissions.SetPermissions(userName, path, rights, AccessControlType.Allow);
        }

        /// <summary>
        /// Grants the rights on the folder; with propagate they are inherited by its subfolders and files, else they
        /// hold on the folder alone. Never throws: a failure is logged as a warning and returned as false.
        /// </summary>
        public static bool SetFolderPermissions(string userName, string path, FileSystemRights rights, bool propagate)
        {
            try
            {
                Log.Write("Setting: {0} Permissions on {1} for {2}, propagate: {3}", rights, path, userName, propagate);
                var inheritance = propagate ? InheritanceFlags.ContainerInherit | InheritanceFlags.ObjectInherit : InheritanceFlags.None;
                var security = Directory.GetAccessControl(path);
                security.AddAccessRule(new FileSystemAccessRule(userName, rights, inheritance, PropagationFlags.None, AccessControlType.Allow));
                Directory.SetAccessControl(path, security);
                return true;
            }
            catch (System.Exception ex)
            {
                Log.WriteWarning("Could not set {0} on {1} for {2}. The following exception occurred: {3}", rights, path, userName, ex);
                return false;
            }
        }

        /// <summary>
        /// Grants the rights on one file. Never throws: a failure is logged as a warning and returned as false.
        /// </summary>
        public static bool SetFilePermissions(string userName, string path, FileSystemRights rights)
        {
            try
            {
                Log.Write("Setting: {0} Permissions on {1} for {2}", rights, path, userName);
                var security = File.GetAccessControl(path);
                security.AddAccessRule(new FileSystemAccessRule(userName, rights, AccessControlType.Allow));
                File.SetAccessControl(path, security);
                return true;
            }
            catch (System.Exception ex)
            {
                Log.WriteWarning("Could not set {0} on {1} for {2}. The following exception occurred: {3}", rights, path, userName, ex);
                return false;
            }
        }

        /// <summary>
        /// Every access rule on the folder, explicit and inherited.
        /// </summary>
        public static List<FileSystemAccessRule> GetAllFolderPermissions(string path)
        {
            return Directory.GetAccessControl(path)
                .GetAccessRules(true, true, typeof(SecurityIdentifier))
                .Cast<FileSystemAccessRule>()
                .ToList();
        }
    }
}
