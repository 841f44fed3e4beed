/*
 * Runs the language pack setup from the console, driven by argument strings. ConfigureLanguages
 * goes on only if one of two product checks passes. It then loads each .kifx package under the
 * Packages folder. For each argument whose lowercased text contains a package abbreviation, it
 * gives every component an uninstall, repair or change action and executes it unless it is
 * skipped. The FirstPanel language lists collect the results, and these decide whether WorkerPanel
 * and LastPanel create the structure and the Start menu shortcut at the end.
 */
using System;
using System.IO;
using System.Windows.Forms;
using Microsoft.Win32;
using SourceCode.Install.Common.Classes;
using SourceCode.Install.Components;
using SourceCode.Install.Logging;
using SourceCode.Install.Package.Components;
using Panel = SourceCode.SetupManager.Panels.Panel;


using SourceCode.Install.Package;
using SourceCode.SetupManager.Panels;
using SourceCode.Install.Package.Factories;

namespace SourceCode.SetupManager.UI.Panels.Simple
{
    public class LangConsolePanel
    {
        /// <summary>
        /// Every argument is tried against every package, so one argument can act on several
        /// packages and one package can be handled by several arguments.
        /// </summary>
        public void ConfigureLanguages(string[] languagesToBeInstalled)
        {
            
            var firstPanel = new FirstPanel();
            var workerPanel = new WorkerPanel();
            var lastPanel = new LastPanel();
            bool alreadyCommitted = false;
            // Set from the current argument on every pass before the switch reads it, so no value
            // carries over between arguments.
            var cmdOption = string.Empty;

            

            Log.Write("Start LanguagePack Silent install");
            Console.WriteLine("Start LanguagePack Silent install");
            try
            {
                // If both checks fail, it waits for a key and kills its own process, so nothing
                // after this runs.
                if (!firstPanel.isBPInstalled() && (!firstPanel.isSFInstalled()))
                {
                    silentWriteError("No valid CALRELIO belbera or CALRELIO smartforms components detected. Setup will now terminate.");
                    Log.Write("No BP|SF installed. Terminating...");
                    Console.ReadKey();
                    System.Diagnostics.Process.GetCurrentProcess().Kill();
                }
                // The relative folder is resolved against the current working directory and
                // searched recursively; if it is missing the call throws and the catch below ends
                // the run before any argument is read.
                foreach (string packagepath in System.IO.Directory.GetFiles("Packages", "*.kifx", System.IO.SearchOption.AllDirectories))
                {
                    InstallPackage package = PackageFactory.Load(packagepath);
                    package.FriendlyName = string.Format("CALRELIO Language Pack {0} {1}", package.Version, package.NativeName);
                    // The friendly name, "CALRELIO Language Pack {Version} {NativeName}", is the
                    // key for every list lookup and update below.
                    firstPanel.AllLanguages.Add(package.FriendlyName);


					//Remove any prev registry keys of specific language
					workerPanel.RemoveRegistryKeys(firstPanel.PrevReleases);
                   
                    foreach (var lang in languagesToBeInstalled)
                    {
                        // True for any argument that does not start with "/"; arguments that do
                        // are never matched to a package.
                        var uninstall = !lang.StartsWith("/");


                        // Only the prefix picks the case: "-fabc" gives "-f" (repair), "r:abc"
                        // gives "r:" (removal), and "abc" stays "abc", which falls to the default
                        // case (install).
                        if (lang.StartsWith("r:"))
                        {
                            cmdOption = "r:";
                        }
                        else if (lang.StartsWith("-f"))
                        {
                            cmdOption = "-f";
                        }
                        else
                        {
                            cmdOption = lang;
                        }
                        // The match is a substring test on the whole lowercased argument, prefix
                        // included.
                        if (uninstall && lang.ToLower().Contains(package.Abbreviation))
                        {
                            package.LoadData(true);
                            foreach (IComponent component in package.Components)
                            {

                                var prompt = true;
                                bool continous = true;
                                switch (cmdOption)
                                {
                                    case "r:":
                                        // Removal checks isLanguagesInstalled, a separate list
                                        // from the InstalledLanguages list this method fills.
                                        if (firstPanel.isLanguagesInstalled.Contains(package.FriendlyName))
                                        {



                                            component.ComponentAction = ComponentAction.Uninstall;

                                            // A removed language still goes into
                                            // InstalledLanguages, so a run with only removals
                                            // still reaches the structure and shortcut step after
                                            // the loops.
                                            firstPanel.SelectedLanguages.Remove(package.FriendlyName);
                                            // mark InstalledLanguages as selected installed languages
                                            firstPanel.InstalledLanguages.Add(package.FriendlyName);

											if (prompt)
											{
												prompt = false;
												Console.WriteLine(string.Format("You are about to uninstall {0}. Continue? Y/N", package.FriendlyName));
												// "N" or "n" stops, and so does the end of redirected
												// input; any other answer continues. The flag is set
												// back for each component, so only this one is skipped.
												var response = Console.ReadLine();
												if (response == null || response.Equals("N", StringComparison.OrdinalIgnoreCase))
												{
													continous = false;
												}
											}

                                        }
                                        else
                                        {
                                            silentWriteError(string.Format("{0} is not installed. Please specify valid parameters", package.FriendlyName));
                                            // A removal requested for a language that is not
                                            // installed skips this component.
                                            continous = false;
                                        }
                                        break;
                                    // Repair runs with no prompt and no check that the language is
                                    // installed.
                                    case "-f":
                                        component.ComponentAction = ComponentAction.Repair;

                                        firstPanel.SelectedLanguages.Remove(package.FriendlyName);
                                        // mark InstalledLanguages as selected installed languages
                                        firstPanel.InstalledLanguages.Add(package.FriendlyName);
                                        break;
                                    default:
                                            Log.Write(string.Format("Install language {0}", package.FriendlyName));
                                            // An argument with no known prefix installs the
                                            // language, which is recorded as both selected and
                                            // installed.
                                            component.ComponentAction = ComponentAction.Change;

                                            firstPanel.SelectedLanguages.Add(package.FriendlyName);
                                            // mark InstalledLanguages as selected installed languages
                                            firstPanel.InstalledLanguages.Add(package.FriendlyName);

                                        break;
                                }



                                // Skipped components are neither executed nor reported; the others
                                // print a line such as "Repair : " followed by the native name.
                                if (continous)
                                {
                                    component.Execute(true);
                                    Console.WriteLine(string.Format("{0} : {1}", component.ComponentAction.ToString(), package.NativeName));


                                }

                            }

                        }
                    }
                }
                // Any handled removal, repair or install leaves InstalledLanguages non-empty, so
                // once all packages are done the structure is created first and the Start menu
                // shortcut second.
                if ((firstPanel.InstalledLanguages.Count > 0) && (alreadyCommitted == false))
                {
                    workerPanel.CreateStructure(); 

                    lastPanel.CreateStartMenuShortcut();
                    alreadyCommitted = true;
                }
                else if (firstPanel.SelectedLanguages.Count < 0)
                {
                    lastPanel.registryCleanup();
                    lastPanel.fileCleanup();
                    lastPanel.RemoveOnRestart();
                }
            }
            catch (Exception ex)
            {
                // The full exception text is printed, and no further package or argument is
                // processed.
                silentWriteError(string.Format("Exception occurred whilst executing the silent install for Language Pack. Please contact CALRELIO support. {0}", ex)); ;
            }
        }



        /// <summary>
        /// The color is not reset afterwards, so later console output stays red until something
        /// changes it.
        /// </summary>
        public void silentWriteError(string message)
        {
            Console.ForegroundColor = ConsoleColor.Red;
            Console.WriteLine(message);
        }

        public void silentWriteSuccess(string message)
        {
            Console.ForegroundColor = ConsoleColor.Green;
            Console.WriteLine(message);
        }
    }
}
