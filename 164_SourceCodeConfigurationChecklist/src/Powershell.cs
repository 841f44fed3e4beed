/*
 * Runs PowerShell commands and scripts from managed code in three ways: synchronously on one
 * shared runspace that has a snap-in loaded, synchronously on a fresh runspace per call, or
 * asynchronously with output drained and the instance disposed by event handlers.
 */
using System;
using System.Collections.ObjectModel;
using System.Management.Automation;
using System.Management.Automation.Runspaces;

namespace SourceCode.Configuration.Checklist
{
    public class Powershell
    {
        /// <summary>
        /// Shared by every RunCommand call and created lazily on first use.
        /// </summary>
        private static Runspace _runspace;
        private static Runspace Runspace
        {
            get
            {
                // Built once with the snap-in named below, opened, and made the default runspace
                // for the current thread.
                if (_runspace == null)
                {
                    RunspaceConfiguration runspaceConfiguration = RunspaceConfiguration.Create();
                    PSSnapInException snapInException = null;
                    PSSnapInInfo info = runspaceConfiguration.AddPSSnapIn("Microsoft.SharePoint.PowerShell", out snapInException);

                    _runspace = RunspaceFactory.CreateRunspace(runspaceConfiguration);
                    _runspace.Open();
                    Runspace.DefaultRunspace = _runspace;
                }

                return _runspace;
            }
        }

        /// <summary>
        /// Each call creates a new PowerShell instance attached to the shared runspace, adds
        /// parameters by name and value, and blocks in Invoke until the output is returned.
        /// </summary>
        public static Collection<PSObject> RunCommand(string command, params CommandParameter[] commandParemeters)
        {
            PowerShell PowerShellInstance = PowerShell.Create();
            PowerShellInstance.Runspace = Runspace;

            PowerShellInstance.Commands.AddCommand(command);
            foreach (CommandParameter commandParameter in commandParemeters)
            {
                PowerShellInstance.AddParameter(commandParameter.Name, commandParameter.Value);
            }

            var outputCollection = new Collection<PSObject>();
            return PowerShellInstance.Invoke();
        }

        /// <summary>
        /// Opens a new runspace without the snap-in on every call; the string is run as a command,
        /// so it can name a script file, with the given parameters attached.
        /// </summary>
        public static Collection<PSObject> Runscript(string scriptfile, params CommandParameter[] commandParemeters)
        {
            Runspace rs = RunspaceFactory.CreateRunspace(RunspaceConfiguration.Create());
            rs.Open();
            RunspaceInvoke scriptInvoker = new RunspaceInvoke(rs);

            Pipeline pipeline = rs.CreatePipeline();
            Command scriptfilename = new Command(scriptfile);

            foreach (CommandParameter commandParemeter in commandParemeters)
            {
                scriptfilename.Parameters.Add(commandParemeter);
            }

            pipeline.Commands.Add(scriptfilename);

            return pipeline.Invoke();
        }

        /// <summary>
        /// Newlines are stripped from the command text; BeginInvoke returns at once, and the two
        /// handlers below consume output and dispose the instance.
        /// </summary>
        public static void RunScriptAsync(string scriptfile, params CommandParameter[] commandParemeters)
        {
            PowerShell PowerShellInstance = PowerShell.Create();
            RunspaceInvoke scriptInvoker = new RunspaceInvoke(PowerShellInstance.Runspace);

            Command scriptfilename = new Command(scriptfile.Replace(Environment.NewLine, String.Empty));


            PowerShellInstance.Commands.AddCommand(scriptfilename);


            // prepare a new collection to store output stream objects
            PSDataCollection<PSObject> outputCollection = new PSDataCollection<PSObject>();
            outputCollection.DataAdded += output_DataAdded;

            // the streams (Error, Debug, Progress, etc) are available on the PowerShell instance.
            // we can review them during or after execution.
            PowerShellInstance.InvocationStateChanged += new EventHandler<PSInvocationStateChangedEventArgs>(ps_InvocationStateChanged);

            IAsyncResult result = PowerShellInstance.BeginInvoke<PSObject, PSObject>(null, outputCollection);
        }



        private static void ps_InvocationStateChanged(object sender, PSInvocationStateChangedEventArgs e)
        {
            PSInvocationState state = e.InvocationStateInfo.State;
            // Completed, Failed and Stopped are the terminal states, so disposal happens once the
            // run has ended whichever way it ended.
            if (state == PSInvocationState.Completed || state == PSInvocationState.Failed || state == PSInvocationState.Stopped)
            {
                ((PowerShell)sender).Dispose();
            }
        }

        /// <summary>
        /// ReadAll takes out every item added so far, so output does not pile up in the collection
        /// during a long run.
        /// </summary>
        private static void output_DataAdded(object sender, DataAddedEventArgs e)
        {
            ((PSDataCollection<PSObject>)sender).ReadAll();
        }

    }
}
