/*
 * Places a file from the package into a Silverlight .xap archive at a fixed path under the install
 * folder and updates that archive's AppManifest.xaml. Execute and Uninstall both derive a culture
 * folder name from the zip file's name via languageAbbreviation. They extract the file into
 * Destination\<culture>, then call SilverlightManagement, which adds or removes the archive entry
 * and its AssemblyPart element. languageAbbreviation also stores its result in GacCulture as a
 * side effect.
 */
using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Ionic.Zip;
using SourceCode.Install.Logging;
using SourceCode.Install.Package.Targets;
using SourceCode.Install.Windows;
using static SourceCode.Install.Windows.DefaultFolderPaths;
using static SourceCode.Install.Package.Factories.PackageFactory;


namespace SourceCode.Install.Package.Actions
{
    public class InsertIntoXap : InstallFile
    {
        /// <summary>
        /// Every call to SilverlightManagement opens and rewrites this one archive.
        /// </summary>
        public static string xapPath = $@"{InstallDir}WebServices\ViewFlow\ClientBin\SourceCode.Viewflow.SLViewer.xap";
        public string GacCulture;

        public override bool Uninstall(ITarget target)
        {
            //Get the target path to insert the dll into
            string str = _zipFile.Name;//get name of data.BgQ2/ extra folder
            string tmp = ((target as Target)).GetValue(TargetParameters["Destination"]);//get Target path of the folder 
            // If languageAbbreviation returns an empty string, Path.Combine leaves tmp unchanged
            // and the file lands directly in Destination.
            string destinationFile = Path.Combine(tmp, languageAbbreviation(str));//Get destination path to insert the dll
            Directory.CreateDirectory(destinationFile);

            //Create full destination path and extract file
            string destination = Path.Combine(destinationFile, Name);
            // The extracted path is still passed on here; on removal SilverlightManagement uses
            // only its file name to build the entry name.
            ExtractFile(destination, this);
            //Insert the file into the Full target path
            return SilverlightManagement(destination, languageAbbreviation(str), false);
        }


        public override bool Execute(ITarget target)
        {
            //Get the target path to insert the dll into
            string str = _zipFile.Name;//get name of data.BgQ2/ extra folder
            string tmp = ((target as Target)).GetValue(TargetParameters["Destination"]);//get Target path of the folder 
            string destinationFile = Path.Combine(tmp, languageAbbreviation(str));//Get destination path to insert the dll
            Directory.CreateDirectory(destinationFile);

            //Create full destination path and extract file
            string destination = Path.Combine(destinationFile, Name);
            ExtractFile(destination, this);

            //Insert the file into the Full target path
            return SilverlightManagement(destination, languageAbbreviation(str), true);
        }

        /// <summary>
        /// Opens the xap as a zip, rewrites AppManifest.xaml and saves it back. It returns false
        /// when the manifest root or its Deployment.Parts element is missing, leaving the archive
        /// unsaved, or when any step throws.
        /// </summary>
        public static bool SilverlightManagement(string fileName, string folderName, bool Install)
        {
            ZipEntry manifest = null;
            bool result = false;

            try
            {
                using (ZipFile viewflowSLXap = ZipFile.Read(xapPath))
                {
                    foreach (ZipEntry entry in viewflowSLXap.Entries)
                    {
                        // Matched case-insensitively; if no entry matches, manifest stays null and
                        // OpenReader below throws, which the catch reports as false.
                        if (string.Compare(entry.FileName, "AppManifest.xaml", StringComparison.OrdinalIgnoreCase) == 0)
                        {
                            manifest = entry;
                            break;
                        }
                    }

                    XDocument doc = null;
                    using (Stream manifestStream = manifest.OpenReader())
                    {
                        doc = XDocument.Load(manifestStream);
                        XElement root = doc.Root;
                        XNamespace ns = root.Name.Namespace;

                        if (root != null)
                        {
                            XElement depParts = root.Element(ns + "Deployment.Parts");
                            if (depParts != null)
                            {
                                // Entry name inside the archive, e.g. folderName "de" and fileName
                                // "C:\Dest\de\A.dll" give "de/A.dll".
                                string manifestSource = folderName + @"/" + Path.GetFileName(fileName);

                                if (Install)
                                {
                                    // Removing an existing entry first lets AddFile store the new
                                    // file without clashing with an entry of the same name;
                                    // AddFile places it under the folderName directory, matching
                                    // manifestSource.
                                    if (viewflowSLXap.ContainsEntry(manifestSource))
                                    {
                                        viewflowSLXap.RemoveEntry(manifestSource);
                                    }

                                    XElement assemblyPart = new XElement(ns + "AssemblyPart");
                                    assemblyPart.Add(new XAttribute("Source", manifestSource));
                                    depParts.Add(assemblyPart);

                                    viewflowSLXap.AddFile(fileName, folderName);
                                    result = true;
                                }
                                else
                                {
                                    // Removes every child whose first attribute contains
                                    // manifestSource as a substring, not only exact matches.
                                    depParts.Elements().Where(e => e.FirstAttribute.Value.Contains(manifestSource)).Remove();
                                    if (viewflowSLXap.ContainsEntry(manifestSource))
                                    {
                                        viewflowSLXap.RemoveEntry(manifestSource);
                                    }
                                    result = true;
                                }

                                // The old manifest entry is removed and the archive saved before
                                // the rewritten XML is added under the same name and saved again.
                                viewflowSLXap.RemoveEntry(manifest.FileName);
                                viewflowSLXap.Save();
                                viewflowSLXap.AddEntry(manifest.FileName, doc.ToString());
                                viewflowSLXap.Save();
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                result = false;
                Log.WriteError($"Could not add/remove file from xap: {ex}");
            }

            return result;
        }
        /// <summary>
        /// Takes the text after a backslash in packName, offset by two characters: for "ab\cdef"
        /// IndexOf returns 2, start becomes 4 and the result is "def". It searches the Packages
        /// folder under the current directory for files whose names contain that text, loads each
        /// and keeps the last one's Abbreviation.
        /// </summary>
        public string languageAbbreviation(string packName)
        {
            GacCulture = string.Empty;
            
                try
                {
                    int start = packName.IndexOf("\\", StringComparison.OrdinalIgnoreCase);
                    // With no backslash IndexOf returns -1, so start is 1 and only the first
                    // character is skipped. A start past the end makes Substring throw, which is
                    // caught and leaves GacCulture empty.
                    start = start + 2;
                    int end = packName.Length;
                    string packName2 = packName.Substring(start, end - start);
                    string[] packNameFiles = Directory.GetFiles("Packages", "*" + packName2 + "*", SearchOption.AllDirectories);
                    foreach (string packageName in packNameFiles)
                    {
                        InstallPackage package = Factories.PackageFactory.Load(packageName);
                        package.LoadData(true);
                        GacCulture = package.Abbreviation; ;
                    }
                }
                catch (Exception ex)
                {
                    Log.WriteError($"Could not determine the Culture of the Language to be installed {ex}");
                }
            
            return GacCulture;

        }

        /// <summary>
        /// Specification for the action created.
        /// </summary>
        public override TargetParameterCollection TargetParameters { get; set; } = new TargetParameterCollection {
            new TargetParameter("Destination", true)
            {
                DesiredvalueType = DesiredValueType.Folder,
            }
        };
    }
}
