/*
 * Finds installed add-on products and copies or clears deployment folders.
 * GetWebDeploymentProductAddons treats each file in a folder whose name before the first dot is a
 * GUID as a product code. It looks up that product's Version under the registry uninstall key
 * chosen by process bitness and returns the installed products newest first. CopyDirectory and
 * RemoveDirectoryContent copy and clear directory trees recursively.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Win32;
using System.Text.RegularExpressions;
using SourceCode.DeploymentTasks.SharePoint.WorkflowIntegration;
using System.IO;

namespace SourceCode.DeploymentTasks.Deployment.FormsGenerationClientEvent
{
    static class Shared
    {
        /// <summary>
        /// Returns the Version value of the uninstall key named "{guid}", or -1 when the key or the
        /// value is missing. The value must be stored as a DWORD, since unboxing to int accepts
        /// only a boxed int.
        /// </summary>
        public static int GetProductVersionByGuid(Guid guid)
        {
            RegistryKey uninstall = GetRegistryUninstallNode("{" + guid.ToString() + "}");

            if (uninstall != null)
            {
                object regvalue = uninstall.GetValue("Version");

                if (regvalue != null)
                {
                    return (int)regvalue;
                }
            }

            return -1;
        }


        /// <summary>
        /// A 64-bit process, with 8-byte pointers, uses the 64-bit resource path. The GUID is
        /// appended directly with no separator added. OpenSubKey returns null for a missing key,
        /// which the caller treats as not installed.
        /// </summary>
        private static RegistryKey GetRegistryUninstallNode(string productGuid)
        {
            string uninstallPath = SourceCode.DeploymentTasks.SharePoint.WorkflowIntegration.Resource.LocalMachineRegistryUninstallNode32Bit; 
            if (IntPtr.Size.Equals(8))
                uninstallPath = SourceCode.DeploymentTasks.SharePoint.WorkflowIntegration.Resource.LocalMachineRegistryUninstallNode64Bit; 

            string registryPath = uninstallPath + productGuid;
            return Registry.LocalMachine.OpenSubKey(registryPath);                       
        }

        public static bool IsValidGUID(string GUIDCheck)
        {
            if (string.IsNullOrEmpty(GUIDCheck))
                return false;

            // Accepts hex digits in 8-4-4-4-12 groups. Each brace is optional on its own, so a
            // single leading or trailing brace also matches.
            var GuidMatcher = new Regex(
                        @"^(\{{0,1}([0-9a-fA-F]){8}-([0-9a-fA-F]){4}-([0-9a-fA-F]){4}-([0-9a-fA-F]){4}-([0-9a-fA-F]){12}\}{0,1})$");

            return GuidMatcher.IsMatch(GUIDCheck);
        }

        public static List<KeyValuePair<Guid, int>> GetWebDeploymentProductAddons(string projectFilePath)
        {
            List<KeyValuePair<Guid, int>> products = new List<KeyValuePair<Guid, int>>();
            foreach (var file in Directory.GetFiles(projectFilePath))
            {
                string fileName = Path.GetFileName(file);

                // Keeps the text before the first dot, so "<guid>.dll" and "<guid>.config.xml"
                // both give "<guid>". Only top-level files are read, and two files for one GUID
                // add that product twice.
                if (fileName.Contains("."))
                    fileName = fileName.Split('.')[0];

                if (IsValidGUID(fileName))
                {
                    int version = GetProductVersionByGuid(new Guid(fileName));
                    if (version != -1)
                    {
                        KeyValuePair<Guid, int> newValue = new KeyValuePair<Guid, int>(new Guid(fileName), version);
                        products.Add(newValue);
                    }
                }
            }


            if (products.Count > 0)
            {
                products.Sort(
                delegate(KeyValuePair<Guid, int> firstPair,
                KeyValuePair<Guid, int> nextPair)
                {
                    // Negating CompareTo orders the list by Version descending. List.Sort is not
                    // stable, so products with equal versions may come back in any order.
                    return -1 * firstPair.Value.CompareTo(nextPair.Value); //sort values descending
                }
                );
            }

            return products;
        }

        public static void CopyDirectory(string Src, string Dst)
        {
            // Dst must be non-empty. A trailing separator is added so that file names can be
            // appended directly. Existing files at the destination are overwritten.
            if (Dst[Dst.Length - 1] != Path.DirectorySeparatorChar)
                Dst += Path.DirectorySeparatorChar;
            if (!Directory.Exists(Dst)) Directory.CreateDirectory(Dst);

            //' Get all the files and sub-folders under the source folder.
            String[] strFileSystemEntries = Directory.GetFileSystemEntries(Src);

            //' Copy file by file
            foreach (String strFileSystemEntry in strFileSystemEntries)
            {
                //' If the entry is a folder then use recursion to re-create the sub-folder structure under
                //' the destination folder.
                if (Directory.Exists(strFileSystemEntry))
                {
                    CopyDirectory(strFileSystemEntry, Dst + Path.GetFileName(strFileSystemEntry));
                }
                else
                {
                    File.Copy(strFileSystemEntry, Dst + Path.GetFileName(strFileSystemEntry), true);
                }
            }
        }

        /// <summary>
        /// Deletes the files first, then the subdirectories with their contents, but leaves the
        /// directory itself. With SupressExceptions true, an item that fails to delete is skipped
        /// and the rest are still tried; otherwise the first failure is rethrown. The parameter
        /// named Directory hides the type, hence the System.IO qualification.
        /// </summary>
        public static void RemoveDirectoryContent(string Directory, bool SupressExceptions)
        {
            foreach (string file in System.IO.Directory.GetFiles(Directory))
            {
                try
                {
                    System.IO.File.Delete(file);
                }
                catch (Exception)
                {
                    if (!SupressExceptions)
                        throw;
                }
            }

            foreach (string dir in System.IO.Directory.GetDirectories(Directory))
            {
                try
                {
                    System.IO.Directory.Delete(dir, true);
                }
                catch (Exception)
                {
                    if (!SupressExceptions)
                        throw;
                }
            }            
        }
    }
}
