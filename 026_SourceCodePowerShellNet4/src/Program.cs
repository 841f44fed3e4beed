/*
 * Builds a PowerShell script from command-line arguments that name a feature-management command,
 * runs it in a local runspace, and turns the outcome into the process exit code. Main uses args[0]
 * to pick a command template and an expected result string. When at least five arguments are
 * given, it can put an Import-Module line first. RunCommand prints and invokes the script, then
 * scans the returned objects for a value equal to the expected result. The exit code is 0 only on
 * a match; no arguments, no match or a caught exception give 1.
 */
using System;
using System.Linq;
using System.Management.Automation.Runspaces;
using System.Text;

namespace SourceCode.PowerShell.Net4
{
    static class Program
    {
        static int Main(string[] args)
        {
            try
            {
                if (args.Length > 0)
                {
                    var baseCommand = args[0];
                    var strCommand = new StringBuilder();
                    var baseExpectedResult = String.Empty;
                    // The module import line is added only when there are at least five arguments
                    // and args[2] equals "Import-Module" ignoring case; args[3] supplies the
                    // module name, and the line runs before the main command.
                    if (args.Length > 4)
                    {
                        var importModuleCommand = args[2];
                        if (!String.IsNullOrEmpty(importModuleCommand) && string.Compare(importModuleCommand, "Import-Module", true) == 0)
                        {
                            strCommand.Append(importModuleCommand);
                            strCommand.Append(" ");
                            strCommand.AppendLine(args[3]);
                        }
                    }
                    var osVersionFlag = false;
                    // The flag needs exactly five arguments and an exact, case-sensitive "OS6.1"
                    // in args[4], so the same call with extra arguments keeps the other
                    // Get-WindowsFeature form.
                    if (args.Length == 5)
                    {
                        if (string.Equals(args[4], "OS6.1"))
                        {
                            //Checking to see if the VM is an OS version 6.1 which corresponds to Windows 7/ Windows Server 2008
                            osVersionFlag = true;
                        }
                    }
                    switch (baseCommand)
                    {
                        case "Enable-WindowsOptionalFeature":
                            //FeatureInstaller Enable-WindowsOptionalFeature IIS-BasicAuthentication
                            strCommand.AppendLine($"{baseCommand} -Online -All -NoRestart -FeatureName {args[1]} | select Success");
                            baseExpectedResult = "True";
                            break;
                        case "Get-WindowsOptionalFeature":
                            //FeatureInstaller Get-WindowsOptionalFeature IIS-Metabase
                            strCommand.AppendLine($"{baseCommand} -Online -FeatureName {args[1]} | select State");
                            // A third argument that is not the Import-Module prefix supplies the
                            // expected state after its first colon, e.g. "State:Disabled" gives
                            // "Disabled". An args[2] without a colon makes the index throw, which
                            // Main catches and returns 1.
                            baseExpectedResult = args.Length > 2 && !(args.Length > 4 && string.Compare(args[2], "Import-Module", true) == 0) ? args[2].Split(':')[1] : "True";
                            break;
                        case "Add-WindowsFeature":
                            //FeatureInstaller Add-WindowsFeature IIS-BasicAuthentication
                            strCommand.AppendLine($"{baseCommand} -Name {args[1]} | select Success");
                            baseExpectedResult = "True";
                            break;
                        case "Get-WindowsFeature":
                            // With the flag the full default output is scanned, so RunCommand's
                            // "Installed" member check or its bracketed row match decides the
                            // result; otherwise only InstallState is compared against "Installed".
                            if (osVersionFlag)
                            {
                                //FeatureInstaller Get-WindowsFeature Web-Security
                                strCommand.AppendLine($"{baseCommand} -Name {args[1]}");
                            }
                            else
                            {
                                //FeatureInstaller Get-WindowsFeature IIS-Security
                                strCommand.AppendLine($"{baseCommand} -Name {args[1]} | select InstallState");
                            }
                            baseExpectedResult = "Installed";
                            break;
                        // Both args[1] and args[2] are required here, since fewer arguments throw
                        // and end in exit code 1. Switches other than the two below leave the
                        // expected result empty.
                        case "dism":
                            //FeatureInstaller dism /Online /Enable-Feature /featurename=IIS-BasicAuthentication
                            //FeatureInstaller dism /Online /Get-FeatureInfo /featurename=IIS-AdvancedLogging
                            strCommand.Append(baseCommand);
                            strCommand.Append(" /online ");
                            strCommand.Append(args[1]);
                            strCommand.Append(" ");
                            strCommand.Append(args[2]);
                            strCommand.AppendLine("");
                            if (args[1] == "/Get-FeatureInfo")
                            {
                                baseExpectedResult = "Enabled";
                            }
                            else if (args[1] == "/Enable-Feature")
                            {
                                baseExpectedResult = "The operation completed successfully.";
                            }
                            break;
                        case "ServerManagerCmd.exe":
                            //FeatureInstaller ServerManagerCmd.exe -install Web-Security
                            //FeatureInstaller ServerManagerCmd.exe -query
                            strCommand.Append(baseCommand);
                            strCommand.Append(" ");
                            strCommand.Append(args[1]);
                            if (args[1] == "-install")
                            {
                                strCommand.Append(" ");
                                strCommand.Append(args[2]);
                            }
                            strCommand.AppendLine();
                            // The expected result is always args[2], so -query also needs a third
                            // argument; for -install it is the feature name that was just
                            // appended.
                            baseExpectedResult = args[2];
                            break;
                        // Execution still reaches RunCommand, with an empty expected result and a
                        // script that holds at most the import line.
                        default:
                            System.Console.WriteLine("Command not supported: {0}", baseCommand);
                            break;
                    }

                    if (RunCommand(strCommand.ToString(), baseExpectedResult))
                    {
                        return 0;
                    }
                    return 1;
                }
                // With no arguments nothing runs and the exit code is 1.
                return 1;
            }
            catch (Exception e)
            {
                System.Console.WriteLine("Could not execute the powershell command. Exception: {0}", e.ToString());
            }
            return 1;
        }

        /// <summary>
        /// Returns true only when a result object matches expectedResult; any exception is printed
        /// and yields false.
        /// </summary>
        private static bool RunCommand(string command, string expectedResult)
        {
            var returnResult = false;

            try
            {
                System.Console.WriteLine("Command: {0}", command);
                System.Console.WriteLine("Expected Result: {0}",
                    expectedResult);
                var runspace = RunspaceFactory.CreateRunspace();
                runspace.Open();
                var pipeline = runspace.CreatePipeline();
                // The true flag treats the whole text as a script, so a multi-line import plus
                // command runs as one invocation.
                var pipelineCommand = new Command(command, true);
                pipeline.Commands.Add(pipelineCommand);
                var commandResults = pipeline.Invoke();
                System.Console.WriteLine("Command results:");
                foreach (var pso in commandResults)
                {
                    // An object with an "Installed" member settles the result from that boolean
                    // and stops the scan, even when the value is false.
                    if (pso.Members["Installed"] != null)
                    {
                        returnResult = (bool)pso.Members["Installed"].Value;
                        break;
                    }

                    // Surrounding braces and whitespace are removed so the value can be split,
                    // e.g. "@{State=Enabled}" becomes "@{State=Enabled", whose part after "=" is
                    // "Enabled".
                    var value = pso.ToString().Trim().Trim('{', '}');
                    string[] values = null;
                    if (value.Contains('='))
                    {
                        values = value.Split('=');
                    }
                    else if (value.Contains(':')) //cmd.exe dism output
                    {
                        values = value.Split(':');
                    }
                    else
                    {
                        // Lines with neither "=" nor ":" that hold a bracket are treated as a checkbox
                        // table row such as "[X] Web Server": both the name and an "X" between the
                        // brackets are required. A line with no brackets matches only when it equals
                        // a non-empty expected result.
                        if (value.Contains(expectedResult) && (value.Contains('[') ? value.Split('[', ']')[1] == "X" : value == expectedResult && value.Length > 0))
                        {
                            returnResult = true;
                            break;
                        }
                    }

                    if (values != null)
                    {
                        // A single-part split leaves value unchanged. Otherwise only the text
                        // between the first and second separator is compared, so "State : Enabled"
                        // yields "Enabled".
                        if (values.Length > 1)
                        {
                            value = values[1].Trim();
                        }
                        System.Console.WriteLine(value);

                        if (value == expectedResult)
                        {
                            returnResult = true;
                            break;
                        }
                    }
                }
                // An exception skips Close and Dispose and goes straight to the handler below.
                runspace.Close();
                runspace.Dispose();
            }
            catch (Exception e)
            {
                // Any failure while creating, opening or invoking the pipeline ends here, and
                // false or the result found so far is returned.
                System.Console.Write(e.ToString());
            }
            return returnResult;
        }
    }
}
