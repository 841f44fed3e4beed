// Stand-in for PowerShell's command base class: the engine that binds parameters and runs commands is not on
// these machines, so Invoke runs the command's own processing steps and hands back what it wrote. Errors,
// warnings and verbose lines go to the console, as a console host shows them.
using System.Collections;
using System.Collections.Generic;

namespace System.Management.Automation
{
    public abstract class Cmdlet
    {
        private List<object> _output;

        protected virtual void BeginProcessing()
        {
        }

        protected virtual void ProcessRecord()
        {
        }

        protected virtual void EndProcessing()
        {
        }

        protected virtual void StopProcessing()
        {
        }

        public void WriteObject(object sendToPipeline)
        {
            _output?.Add(sendToPipeline);
        }

        public void WriteError(ErrorRecord errorRecord)
        {
            Console.Error.WriteLine(errorRecord);
        }

        public void WriteWarning(string text)
        {
            Console.WriteLine("WARNING: " + text);
        }

        public void WriteVerbose(string text)
        {
            Console.WriteLine("VERBOSE: " + text);
        }

        public void WriteDebug(string text)
        {
            Console.WriteLine("DEBUG: " + text);
        }

        /// <summary>
        /// No host is here to ask for confirmation, so the operation goes ahead, as it does when the
        /// confirmation preference is above the command's impact.
        /// </summary>
        public bool ShouldProcess(string target)
        {
            Console.WriteLine("Performing the operation on target \"" + target + "\".");
            return true;
        }

        public void WriteProgress(ProgressRecord progressRecord)
        {
        }

        /// <summary>
        /// Runs the command once over the parameters already set on it, and returns the objects it wrote.
        /// </summary>
        public IEnumerable Invoke()
        {
            _output = new List<object>();
            try
            {
                BeginProcessing();
                ProcessRecord();
                EndProcessing();
                return _output;
            }
            finally
            {
                _output = null;
            }
        }
    }
}
