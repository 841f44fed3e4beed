/*
 * Copies configuration files aside before setup changes them and puts component backup files back
 * afterwards. On construction it gathers the config file list for installed components from
 * Product.config and Configuration.config. Backup copies those files into a new dated, numbered
 * folder under the setup directory, mirroring each file's drive and folder path. It then copies
 * each present component's listed backup files next to themselves with the IO.BackupFileAppend
 * suffix. The static Restore copies those suffixed copies back over their destinations, so it
 * depends on the copies made by that earlier step.
 */
namespace SourceCode.SetupManager.Files
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Xml;

    using SourceCode.Configuration.Authoring;
    using SourceCode.Install.Common;
    using SourceCode.Install.Common.Classes;

    internal class ConfigurationBackup
    {
        /// <summary>
        /// Source name written to the setup log for messages from the component backup and restore
        /// steps.
        /// </summary>
        public const string Name = "ConfigurationBackup";

        /// <summary>
        /// Config files to copy, keyed by the raw file name from the XML lists. It is filled once
        /// in the constructor, so files listed after construction are not seen by this instance.
        /// </summary>
        private readonly Dictionary<string, ConfigUpdateSettings> _cfgFiles;
        public ConfigurationBackup()
        {
            this._cfgFiles = GetConfigFiles();
        }

        /// <summary>
        /// Runs the dated folder backup and then the component-specific backup, and returns the new
        /// folder path. If the folder backup throws, the exception is only logged, the result stays
        /// the empty string, and the component-specific backup still runs. An exception in that
        /// second step is not caught here and reaches the caller.
        /// </summary>
        public string Backup()
        {
            string strBackup = string.Empty;
            try
            {
                SC_Trace.WriteIndent("Starting backup process of config files...");
                SourceCodeLog.LogMsg("Backup", "Starting backup process of config files", SourceCodeLog.MSG_ID.NONE);
                strBackup = this.BackUpConfigFiles(this._cfgFiles);
                SourceCodeLog.LogMsg("Backup", "Finished backup process of config files to " + strBackup, SourceCodeLog.MSG_ID.NONE);
                SC_Trace.WriteUnindent("Finished backup process of config files. Path of new backup: " + strBackup);
            }
            catch (Exception ex)
            {
                SourceCodeLog.LogMsg("Backup", "Exception occurred during backup of configuration files: " + ex, SourceCodeLog.MSG_ID.NONE);
                SC_Trace.WriteUnindent("Exception occurred during backup of configuration files: " + ex);
            }

            DoComponentSpesificBackup();

            return strBackup;
        }

        /// <summary>
        /// Copies each installed component's suffixed backup copy over its destination, but only
        /// for upgrade, repair, rollback, suite upgrade or modify runs. For any other install type
        /// nothing is copied and the result is true. A missing backup copy is logged and sets the
        /// result to false, yet the loop carries on, so one gap does not stop the remaining files
        /// from being restored.
        /// </summary>
        public static bool Restore()
        {
            SC_Trace.WriteIndent("Start Restore Component Backup Files");

            bool success = true;
            foreach (SC_Component component in Global.ProductConfig.Components)
            {
                if (component.ComponentInstalled)
                {
                    SC_Trace.Write("Restoring backups for: {0}", component.Name);
                    foreach (BackupFile bak in component.BackupFiles)
                    {
                        if (Global.ProductConfig.InstallType == SC_Product.INSTALLTYPE.UPGRADE ||
                            Global.ProductConfig.InstallType == SC_Product.INSTALLTYPE.REPAIR ||
                            Global.ProductConfig.InstallType == SC_Product.INSTALLTYPE.ROLLBACK ||
                            Global.ProductConfig.InstallType == SC_Product.INSTALLTYPE.UPGRADE_SUITE ||
                            Global_Setup.bModify)
                        {
                            if (bak.Restore)
                            {
                                // The backup copy is located as the resolved source path plus the
                                // suffix, the same name DoComponentSpesificBackup writes, while
                                // the copy goes to the separately configured destination path.
                                string dest = Config.ReplaceVars(bak.DestinationFile);
                                string driveFile = Config.ReplaceVars(bak.SourceFile);
                                string source = driveFile + IO.BackupFileAppend;

                                SC_Trace.Write("Restoring {0} to {1}", source, dest);
                                if (File.Exists(source))
                                {
                                    IO.CopyFile(source, dest);
                                    SC_Trace.Write("Restored: {0}", dest);
                                }
                                else
                                {
                                    success = false;
                                    SourceCodeLog.LogMsg(Name, string.Format("Could not find backup file to restore: {0}", source));
                                }
                            }
                            else
                            {
                                SC_Trace.Write("File flagged to not restore");
                            }
                        }
                    }
                }
            }

            SC_Trace.WriteIndent("End Restore Component Backup Files. Sucess: {0}", success);

            return success;
        }

    /// <summary>
    /// Checks components marked present, whereas Restore checks installed ones. For each listed
    /// source it copies the file to source plus suffix beside it. An older copy is deleted first so
    /// the copy holds the current file. A missing source is only traced and logged, and the loop
    /// moves on.
    /// </summary>
    private static void DoComponentSpesificBackup()
        {
            SC_Trace.WriteIndent("Start Component Specific Backup");

            foreach (SC_Component component in Global.ProductConfig.Components)
            {
                if (component.ComponentPresent)
                {
                    SC_Trace.Write("Checking files to backup for: {0}", component.Name);
                    foreach (BackupFile bak in component.BackupFiles)
                    {
                        string source = Config.ReplaceVars(bak.SourceFile);

                        SC_Trace.Write("Attempting to backup: {0}", source);

                        if (File.Exists(source))
                        {
                            SC_Trace.Write("Found file to backup.");
                            string dest = source + IO.BackupFileAppend;
                            if (File.Exists(dest))
                            {
                                IO.DeleteFile(dest, false);
                            }
                            IO.CopyFile(source, dest);
                        }
                        else
                        {
                            SC_Trace.Write("Could not find file to backup. ");
                            SourceCodeLog.LogMsg(Name, string.Format("Could not find file to backup: {0}", bak.SourceFile));
                        }
                    }
                }
            }

            SC_Trace.WriteUnindent("End Component Specific Backup");
        }



        /// <summary>
        /// Builds path\yyMMdd_N for today. N is one more than the index on an existing folder for
        /// the same day, or 1 if no folder matches or the path does not exist. Each match
        /// overwrites backupIndex, so the folder that GetDirectories lists last decides: if
        /// &lt;today&gt;_1 and &lt;today&gt;_2 exist and _2 comes last, N is 3. Folders whose text
        /// after the underscore is not a number are skipped. The folder itself is not created here.
        /// </summary>
        private string getBackupFolderName(string path)
        {
            string rootFolderName = Path.Combine(path, DateTime.Now.ToString("yyMMdd"));
            int backupIndex = 1;
            if (Directory.Exists(path))
            {
                foreach (string dirpath in Directory.GetDirectories(path))
                {
                    // The last underscore in the full path separates the date prefix from the
                    // index, so underscores in parent folder names do not matter.
                    int separatorIndex = dirpath.LastIndexOf('_');
                    if (separatorIndex > -1)
                    {
                        // Equals is an ordinal, case-sensitive comparison, so a prefix that
                        // differs only in letter case does not count as the same day.
                        if (dirpath.Substring(0, separatorIndex).Equals(rootFolderName))
                        {
                            int pastBackupIndex;
                            if (int.TryParse(dirpath.Substring(separatorIndex + 1), out pastBackupIndex))
                            {
                                backupIndex = pastBackupIndex + 1;
                            }
                        }
                    }
                }
            }

            rootFolderName = rootFolderName + "_" + backupIndex.ToString();
            return rootFolderName;
        }

        private string BackUpConfigFiles(Dictionary<string, ConfigUpdateSettings> cfgFiles)
        {
            // The backup root sits under the setup directory, not under the install directory from
            // which Configuration.config is read.
            string rootPath = Path.Combine(Global.ProductConfig.SetupDir, @"Configuration\Backup");

            rootPath = this.getBackupFolderName(rootPath);

            // With no config files nothing is created, yet the folder path is still returned to
            // Backup.
            foreach (var key in cfgFiles.Keys)
            {
                ConfigUpdateSettings setting = cfgFiles[key];
                this.createDir(rootPath, setting.FileName);
                SC_Trace.Write("Successfully backed up file: " + setting.FileName);
            }

            return rootPath;
        }

        /// <summary>
        /// Copies one config file into the backup folder, under a "Drive - X" folder followed by
        /// the file's folder path without its drive. For C:\Apps\Web\web.config, fileDir is
        /// C:\Apps\Web. The colon is at index 1, so skipping two characters gives Apps\Web, and the
        /// root C:\ gives drive letter C. The copy lands at rootPath\Drive - C\Apps\Web\web.config.
        /// An existing backup file is left as it is, and a missing source is only logged.
        /// </summary>
        private void createDir(string rootPath, string filePath)
        {
            string fileDir = Path.GetDirectoryName(filePath);
            string fileName = Path.GetFileName(filePath);

            // Get the name of the drive the file is on. Then remove the drive from the path
            string prunedFileDir = fileDir.Substring(fileDir.IndexOf(Path.VolumeSeparatorChar) + 2);
            string driveName = Path.GetPathRoot(fileDir);
            string driveLetter = driveName.Substring(0, driveName.IndexOf(Path.VolumeSeparatorChar));

            //Create subdir structure
            string backupFileDir = Path.Combine(Path.Combine(rootPath, "Drive - " + driveLetter), prunedFileDir);
            if (!Directory.Exists(backupFileDir))
            {
                Directory.CreateDirectory(backupFileDir);
            }

            // copy file
            string backupFilePath = Path.Combine(backupFileDir, fileName);
            if (!File.Exists(backupFilePath))
            {
                if (File.Exists(filePath))
                {
                    File.Copy(filePath, backupFilePath);
                    SourceCodeLog.LogMsg("Backup", "Sucessfully backed up " + filePath + " to " + backupFilePath);
                }
                else
                {
                    SourceCodeLog.LogMsg("Backup", "Could not backup " + filePath + " because it does not exist.");
                }
            }
        }

        /// <summary>
        /// Collects the config files of installed components from two XML lists: first
        /// Product.config in the current working directory, then Configuration.config under the
        /// install directory. Each file is keyed by its raw name, so when both lists name a file,
        /// the first entry and its duplicate64 flag are kept. An exception while reading one list
        /// is logged and ends that list only; entries added before it stay in the result.
        /// </summary>
        private Dictionary<string, ConfigUpdateSettings> GetConfigFiles()
        {
            Dictionary<string, ConfigUpdateSettings> filePaths = new Dictionary<string, ConfigUpdateSettings>();
            XmlDocument doc = new XmlDocument();

            // Product.config
            string filePath = Path.Combine(Environment.CurrentDirectory, "Product.config");
            if (File.Exists(filePath))
            {
                try
                {
                    doc.Load(filePath);
                    // SelectNodes is relative to the document element, so
                    // product/components/component must sit below the root element, not at it.
                    foreach (XmlNode componentNode in doc.DocumentElement.SelectNodes("product/components/component"))
                    {
                        XmlNodeList fileNodes = componentNode.SelectNodes("current/configs/file");
                        // A component without a type attribute, or a file node without a name,
                        // makes GetNamedItem return null, and reading Value then throws. That ends
                        // reading of this list through the catch below.
                        string componentType = componentNode.Attributes.GetNamedItem("type").Value;
                        if (Global.ProductConfig.GetComponent(componentType).ComponentInstalled)
                        {
                            foreach (XmlNode fileNode in fileNodes)
                            {
                                string configFile = fileNode.Attributes.GetNamedItem("name").Value;
                                string duplicateValue = this.GetAttributeNamedItem(fileNode, "duplicate64");
                                bool duplicate64 = false;
                                // A missing attribute leaves the flag false. bool.TryParse accepts
                                // only true or false, in any case and with surrounding whitespace,
                                // and sets the flag to false for anything else.
                                if (duplicateValue != null)
                                {
                                    bool.TryParse(duplicateValue, out duplicate64);
                                }

                                if (!filePaths.ContainsKey(configFile))
                                {
                                    ConfigUpdateSettings setting = new ConfigUpdateSettings(configFile, duplicate64, false);
                                    new ConfigureBase { InstallDirectory = Global.ProductConfig.InstallDir, VarArray = Global.ConfigVariables }.ReplaceVars(setting);
                                    filePaths.Add(configFile, setting);
                                }

                                // Only in a 64-bit process does a duplicate64 file also get a
                                // 32-bit counterpart: [COMMONFILESFOLDER] becomes
                                // [COMMONFILESFOLDER86], and [PROGRAMFILES] is replaced by the
                                // ProgramFiles(x86) environment variable. If that variable is
                                // unset, Replace with null removes the token. The counterpart is
                                // always created with its duplicate flag set to true.
                                if (duplicate64 && IntPtr.Size == 8)
                                {
                                    string configFile86 = configFile.Replace("[COMMONFILESFOLDER]", "[COMMONFILESFOLDER86]").Replace("[PROGRAMFILES]", Environment.GetEnvironmentVariable("ProgramFiles(x86)"));
                                    if (!filePaths.ContainsKey(configFile86))
                                    {
                                        ConfigUpdateSettings setting86 = new ConfigUpdateSettings(configFile86, true, false);
                                        new ConfigureBase { InstallDirectory = Global.ProductConfig.InstallDir, VarArray = Global.ConfigVariables }.ReplaceVars(setting86);
                                        filePaths.Add(configFile86, setting86);
                                    }
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    SourceCodeLog.LogMsg(this.ToString(), "Failed to read list of config files from " + filePath + " Exception: " + ex, SourceCodeLog.MSG_ID.NONE);
                }
            }

            // Configuration.config
            filePath = Path.Combine(Global.ProductConfig.InstallDir, @"Configuration\Configuration.config");
            if (File.Exists(filePath))
            {
                try
                {
                    // A fresh document is used so that nothing loaded from Product.config carries
                    // over.
                    doc = new XmlDocument();
                    doc.Load(filePath);
                    // This list uses components/add and config/files/file. Its duplicate64 flag is
                    // only stored on the setting; no 32-bit counterpart is added here.
                    foreach (XmlNode componentNode in doc.DocumentElement.SelectNodes("components/add"))
                    {
                        XmlNodeList fileNodes = componentNode.SelectNodes("config/files/file");
                        string componentType = componentNode.Attributes.GetNamedItem("type").Value;
                        if (Global.ProductConfig.GetComponent(componentType).ComponentInstalled)
                        {
                            foreach (XmlNode fileNode in fileNodes)
                            {
                                string configFile = fileNode.Attributes.GetNamedItem("name").Value;
                                string duplicateValue = this.GetAttributeNamedItem(fileNode, "duplicate64");
                                bool duplicate64 = false;
                                if (duplicateValue != null)
                                {
                                    bool.TryParse(duplicateValue, out duplicate64);
                                }

                                if (!filePaths.ContainsKey(configFile))
                                {
                                    ConfigUpdateSettings setting = new ConfigUpdateSettings(configFile, duplicate64, false);
                                    new ConfigureBase { InstallDirectory = Global.ProductConfig.InstallDir, VarArray = Global.ConfigVariables }.ReplaceVars(setting);
                                    filePaths.Add(configFile, setting);
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    SourceCodeLog.LogMsg(this.ToString(), "Failed to read list of config files from " + filePath + " Exception: " + ex, SourceCodeLog.MSG_ID.NONE);
                }
            }

            return filePaths;
        }

        /// <summary>
        /// Returns the attribute's value, or null when the node lacks it, so callers can treat the
        /// attribute as optional.
        /// </summary>
        private string GetAttributeNamedItem(XmlNode node, string item)
        {
            XmlNode attribute = node.Attributes.GetNamedItem(item);
            if (attribute != null)
            {
                return attribute.Value;
            }

            return null;
        }
    }
}
