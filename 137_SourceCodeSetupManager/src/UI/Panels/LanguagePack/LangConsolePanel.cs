/*
 * Runs a language pack install, upgrade or uninstall from command-line arguments.
 * ConfigureLanguages loads every package file in the Packages folder, names it, and checks each
 * argument against the package's abbreviation. The argument's prefix picks the action, which is
 * set on every component of a matched package before that component executes. Choices are recorded
 * in FirstPanel's shared static lists (AllLanguages, SelectedLanguages, InstalledLanguages). Once
 * all packages are processed, those lists decide whether WorkerPanel.CreateStructure runs and
 * LastPanel creates the Start Menu shortcut. Errors go to the console in red through
 * silentWriteError.
 */
using SourceCode.Install;
using SourceCode.Install.Logging;
using SourceCode.Install.Package.Components;
using SourceCode.Install.Package.Factories;
using SourceCode.Install.VariableStore;
using SourceCode.Install.Windows;
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;

namespace SourceCode.SetupManager.UI.Panels.LanguagePack
{
    public class LangConsolePanel
    {
        /// <summary>
        /// This Method is called when installing/Uninstalling via the command line 
        /// Each argument names the languages to process; an argument starting with "r:" removes them
        /// Examples 
        ///  "r:KN"
        ///  "-f"
        /// </summary>
        /// <param name="languagesToBeInstalled"></param>
        public void ConfigureLanguages(string[] languagesToBeInstalled)
        {
            // These helpers are reused for every package; LastPanel is a WinForms panel, so
            // constructing it runs its designer setup even though this method only calls its
            // cleanup and shortcut methods.
            WorkerPanel Worker = new WorkerPanel();
            var lastPanel = new LastPanel();
            var hasError = false;
            // Reassigned from each argument before it is used, so one argument's action never
            // carries over to the next.
            var packageOperation = string.Empty;
            
            Log.Write("Start LanguagePack Silent install");
            Console.WriteLine("Start LanguagePack Silent install");

            try
            {
                // The relative path resolves against the current working directory, and only
                // top-level .kifx files are read; a missing folder throws, which the catch below
                // reports.
                foreach (var f in Directory.GetFiles("Packages", "*.kifx", SearchOption.TopDirectoryOnly))
                {
                    var package = PackageFactory.Load(f);
                    package.FriendlyName = "CALRELIO Language Pack " + VersionData.ThisRelease.DisplayVersion + " " + package.NativeName;
                    // FriendlyName is the key in every FirstPanel list, and the uninstall check
                    // compares it with GetInstalledLanguagePacks, so the two must agree.
                    FirstPanel.AllLanguages.Add(package.FriendlyName);
                    // Runs once per package file, each time with the same PreviousReleases list.
                    Worker.RemoveRegistryKeys(FirstPanel.PreviousReleases);


                    //Loop through all of the parameters of the console application 
                    foreach (var arg in languagesToBeInstalled)
                    {
                        // Arguments starting with "/" are never matched against packages, though
                        // they still set packageOperation.
                        var IsParameter = !arg.StartsWith("/");

                        // Only the prefix decides the action; anything else, including a bare
                        // language code, means install.
                        if (arg.StartsWith("r:"))
                            packageOperation = "r:";
                        else if (arg.StartsWith("-f"))
                            packageOperation = "-f";
                        else
                            packageOperation = arg;


                        // Contains is case-sensitive, so a package matches only when its
                        // abbreviation appears in the lowercased argument: "r:KN" becomes "r:kn"
                        // and matches abbreviation "kn". The code therefore shares one argument
                        // with its prefix, and one argument can match several packages.
                        if (IsParameter && arg.ToLower().Contains(package.Abbreviation))
                        {
                            package.LoadData();

                            // The chosen action is applied to every component of the matched
                            // package, and each component is executed on its own.
                            foreach (IComponent component in package.Components)
                            {

                                // Reset for each component, so the uninstall question is asked
                                // once per component, not once per package.
                                var userConfirmed = true;
                                var validinputs = true;

                                switch (packageOperation)
                                {
                                    case "r:":
                                        // Only packs already reported as installed can be
                                        // uninstalled; the lists are updated before the prompt, so
                                        // they change even if the user answers N.
                                        if (FirstPanel.GetInstalledLanguagePacks().Contains(package.FriendlyName))
                                        {
                                            component.ComponentAction = ComponentAction.Uninstall;
                                            FirstPanel.SelectedLanguages.Remove(package.FriendlyName);
                                            FirstPanel.InstalledLanguages.Add(package.FriendlyName);
                                            if (userConfirmed)
                                            {
                                                userConfirmed = false;
                                                Console.WriteLine("You are about to uninstall {0}. Continue? Y/N", package.FriendlyName);
                                                // "N" or "n" cancels; an empty line or anything
                                                // else continues. ReadLine returns null when input
                                                // is redirected and ends, which also cancels.
                                                var response = Console.ReadLine();
                                                if (response == null || response.Equals("N", StringComparison.OrdinalIgnoreCase))
                                                {
                                                    // This flag is set back to true for each component, so
                                                    // a refusal or invalid package only skips the current
                                                    // component.
                                                    validinputs = false;
                                                }
                                            }
                                        }
                                        else
                                        {
                                            // Printed once for each component of the package, and
                                            // that component is skipped.
                                            silentWriteError(string.Format("{0} is not installed. Please specify valid parameters", package.FriendlyName));
                                            validinputs = false;
                                            break;
                                        }
                                        break;
                                    case "-f":

                                        // Upgrade does not check whether the pack is currently
                                        // installed.
                                        component.ComponentAction = ComponentAction.Upgrade;
                                        FirstPanel.SelectedLanguages.Remove(package.FriendlyName);
                                        FirstPanel.InstalledLanguages.Add(package.FriendlyName);
                                        break;

                                    // Any argument without a recognised prefix installs the
                                    // matched package and marks it as both selected and installed.
                                    default:
                                        Log.Write(string.Format("Install language {0}", package.FriendlyName));
                                        component.ComponentAction = ComponentAction.Install;
                                        FirstPanel.SelectedLanguages.Add(package.FriendlyName);
                                        FirstPanel.InstalledLanguages.Add(package.FriendlyName);
                                        break;

                                }


                                // False only after an N answer, end of input, or an uninstall of a
                                // pack that is not installed.
                                if (validinputs)
                                {
                                    component.Execute(true);
                                    // Printed only after Execute returns; an exception from
                                    // Execute ends the whole run in the catch below.
                                    Console.WriteLine("{0} : {1}", component.ComponentAction.ToString(), package.NativeName);
                                }
                            }
                        }
                    }


                }
                // InstalledLanguages gains an entry for each processed component of an install, an
                // upgrade or an uninstall of an installed pack, declined or not. Any such match
                // therefore makes Count non-zero and leads to CreateStructure and the shortcut.
                if (FirstPanel.InstalledLanguages.Count > 0 && !hasError)
                {

                    Worker.CreateStructure();
                    lastPanel.CreateStartMenuShortcut();
                }
                else if (FirstPanel.SelectedLanguages.Count < 0)
                {
                    //Remove all entries from registry
                    lastPanel.RegistryCleanup();
                    lastPanel.FileCleanup();
                    lastPanel.RemoveOnRestart();                                        
                }
            }
            catch(Exception e)
            {
                // Catching here stops all remaining packages and arguments; the exception text is
                // included in the red console message.
                silentWriteError(string.Format("Exception occurred whilst executing the silent install for Language Pack. Please contact CALRELIO support. {0}",e));
            }
                 
        }

     /// <summary>
     /// Leaves the console foreground red after writing, so any later console output also appears
     /// red.
     /// </summary>
     public  void silentWriteError(string message)
        {
             Console.ForegroundColor = ConsoleColor.Red;
            Console.WriteLine(message);
      
        }
    }
}
