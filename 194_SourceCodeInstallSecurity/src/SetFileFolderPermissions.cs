/*
 * Grants a user a file-system right on a folder path and reports the outcome as a bool instead of
 * throwing. SetPermissions logs the request, calls GrantPermissions, and turns any exception into
 * a logged warning and a false result. GrantPermissions first copies the folder's existing rules
 * back onto it. It then re-reads the access list, sets one inheritable rule for the account and
 * writes it back.
 */
namespace SourceCode.Install.Security
{
    using System;
    using System.IO;
    using System.Security.AccessControl;
    using System.Security.Principal;

    public static class SetFileFolderPermissions
    {
        /// <summary>
        /// Returns true only if GrantPermissions finishes. Any exception becomes a warning and
        /// false, so callers must check the result.
        /// </summary>
        static public bool SetPermissions(string userName, string fullFileFolderPath, FileSystemRights rights, AccessControlType accessControl)
        {
            bool fileSetSuccessful = false;
            try
            {
                SourceCode.Install.Logging.Log.Write("Setting: {0},{1} Permissions on {2} for {3}",
                    accessControl, rights, fullFileFolderPath, userName);
                GrantPermissions(userName, fullFileFolderPath, rights, accessControl);
                fileSetSuccessful = true;
            }
            catch (Exception ex)
            {
                SourceCode.Install.Logging.Log.WriteWarning("Could not set {0} on {1} for {2}. The following exception occurred: {3}", rights, fullFileFolderPath, userName, ex);
                fileSetSuccessful = false;
            }
            return fileSetSuccessful;
        }

        static private void GrantPermissions(string account, string fileName, FileSystemRights rights, AccessControlType controlType)
        {
            bool result;

            DirectoryInfo dInfo = new DirectoryInfo(fileName);

            //Get existing permissions
            DirectorySecurity dSecurity = Directory.GetAccessControl(fileName);
            //create new permissions

            DirectorySecurity securityRules = new System.Security.AccessControl.DirectorySecurity();

            SourceCode.Install.Logging.Log.Write("Rebuild permission list");
            //Copy existing permissions to new list
            foreach (FileSystemAccessRule rule in dSecurity.GetAccessRules(true, true, typeof(System.Security.Principal.SecurityIdentifier)))
            {
                SourceCode.Install.Logging.Log.Write("Added {0} to security list", rule.FileSystemRights);
                securityRules.AddAccessRule(rule);
            }

            dInfo.SetAccessControl(securityRules);

            // Only the Access section is re-read, so the final write changes just the access list.
            dSecurity = dInfo.GetAccessControl(System.Security.AccessControl.AccessControlSections.Access);

            SecurityIdentifier sid;
            // Only the exact string "AU" is parsed as a SID string; any other value is resolved as
            // an account name.
            if (account == "AU")
            {
                sid = new SecurityIdentifier(account);
            }
            else
            {
                sid = null;
            }
            // ContainerInherit plus ObjectInherit with no propagation flags makes the rule apply
            // to the folder, its subfolders and its files.
            FileSystemAccessRule accessRule = new FileSystemAccessRule(account, rights,
                InheritanceFlags.ContainerInherit | InheritanceFlags.ObjectInherit,
                PropagationFlags.None, controlType);
            if(sid != null)
            {
                accessRule = new FileSystemAccessRule(sid, rights,
                InheritanceFlags.ContainerInherit | InheritanceFlags.ObjectInherit,
                PropagationFlags.None, controlType);
            }
            // Set replaces this identity's existing rules of the same access type rather than
            // merging with them. The result is only logged.
            dSecurity.ModifyAccessRule(AccessControlModification.Set, accessRule, out result);
            SourceCode.Install.Logging.Log.Write("GrantPermssions Result {0}", result.ToString());

            dInfo.SetAccessControl(dSecurity);
        }

    }
}
