/*
 * Installs one file described by an XML node into a target directory, subject to optional checks.
 * The constructor captures source, target, crc, the flags and an InstallWindow, which defaults to
 * PostConfig. Install resolves variables in the paths, then narrows a single yes/no decision in a
 * fixed order: an existing-target requirement, a file-version comparison, then a named condition.
 * If the decision survives, the file is copied with overwrite and can also be put in the GAC. Any
 * exception is traced and turned into a false return.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Xml;
using SourceCode.Install.IO;

namespace SourceCode.Install.Common.Classes.ProductConfig
{
    public class InstallFile
    {
        private readonly bool _checkVersion;
        private readonly bool _gac;
        private readonly bool _onlyOverwrite;
        private string _condition;

        public string Source;
        public string Target;
        public string Crc;
        public InstallWindow Window;

        public InstallFile(XmlNode node)
        {
            Source = Helper.GetAttributeValue(node, "source", true);
            Target = Helper.GetAttributeValue(node, "target", true);
            Crc = Helper.GetAttributeValue(node, "crc");
            // A flag counts as set only for the text true, in any letter case; every other value
            // leaves it false.
            _gac = Helper.GetAttributeValue(node, "gac").Equals("true", StringComparison.OrdinalIgnoreCase);
            _onlyOverwrite = Helper.GetAttributeValue(node, "onlyOverwrite").Equals("true", StringComparison.OrdinalIgnoreCase);
            _checkVersion = Helper.GetAttributeValue(node, "checkVersion").Equals("true", StringComparison.OrdinalIgnoreCase);
            _condition = Helper.GetAttributeValue(node, "condition");
            var window = Helper.GetAttributeValue(node, "window");
            if (!string.IsNullOrEmpty(window))
            {
                // Enum.Parse with this overload is case-sensitive and throws ArgumentException for
                // a name that is not an InstallWindow member.
                Window = (InstallWindow)Enum.Parse(typeof(InstallWindow), window);
            }
            else
            {
                Window = InstallWindow.PostConfig;
            }
        }

        public bool Install(Dictionary<string, string> configVars)
        {
            bool success = true;
            try
            {
                // Source and Target are overwritten in place with resolved values. Target becomes
                // the resolved directory joined with the source file name; for example, target
                // C:\App and source D:\media\a.dll give C:\App\a.dll.
                Source = Helper.ReplaceVars(Source, configVars);
                Target = Path.Combine(Helper.ReplaceVars(Target, configVars), Path.GetFileName(Source));
                SC_Trace.Write("Source: {0}", Source);
                SC_Trace.Write("Target: {0}", Target);
                // With onlyOverwrite set, the file is installed only if it already exists at the
                // target path.
                var install = !_onlyOverwrite || File.Exists(Target);
                SC_Trace.Write("Install assembly: {0}", install);

                //Check version info if we need to
                if (install && _checkVersion)
                {
                    SC_Trace.Write("Checking versions");
                    try
                    {
                        if (File.Exists(Target))
                        {
                            var installedFile = FileVersionInfo.GetVersionInfo(Target);
                            var newFile = FileVersionInfo.GetVersionInfo(Source);
                            SC_Trace.Write("Source: {0} vs Target: {1}", newFile.FileVersion, installedFile.FileVersion);
                            if (new Version(newFile.FileVersion) < new Version(installedFile.FileVersion))
                            {
                                SC_Trace.Write("Version check fail");
                                install = false;
                            }
                            else
                            {
                                SC_Trace.Write("Version check pass");
                            }
                        }
                    }
                    catch (Exception)
                    {
                        // A missing or non-numeric FileVersion makes the Version constructor
                        // throw, which lands here and leaves install unchanged.
                        SC_Trace.Write("Unable to determine version.  Asume install=true");
                    }
                }

                //Check conditions if we need to
                if (install)
                {
                    SC_Trace.Write("Checking condition: {0}", _condition);
                    // The condition result replaces install outright. It is evaluated only when
                    // the earlier checks passed.
                    install = Helper.ConditionValid(_condition, configVars);
                }
                else
                {
                    SC_Trace.Write("Skip condition check, previous tests fail");
                }

                SC_Trace.Write("Install assembly: {0}", install);
                if (install)
                {
                    // The target folder is created up front; CreateDirectory does nothing when the
                    // folder already exists.
                    Directory.CreateDirectory(Path.GetDirectoryName(Target));
                    IOHelper.CopyFile(Source, Target, true);
                    SC_Trace.Write("File installed, attempt GAC file: {0}", _gac);
                    if (_gac)
                    {
                        // The source path, not the copied target, is what gets passed to the GAC
                        // step.
                        GacInfo.GacAssembly(Source);
                    }
                }
                else
                {
                    SC_Trace.Write("Install creteria not met, will not install.");
                }
            }
            catch (Exception ex)
            {
                SC_Trace.Write("Exception installing file: {0}", ex);
                success = false;
            }

            return success;
        }
    }
}
