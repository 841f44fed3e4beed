/*
 * Resolves a named variable and writes its value as a string, or an empty string when nothing is
 * found. The in-process variable store is checked first. If the store has no such variable, a
 * database is queried through the given connection string or the default host connection string.
 * Smart variables are tried only when both give nothing. Any exception is swallowed, so the value
 * reached before the failure is written.
 */
using System;
using SourceCode.Install.Logging;
using SourceCode.Install.Package;
using SourceCode.Install.System;
using System.Management.Automation;

namespace SourceCode.Install.Powershell
{
    [Cmdlet(VerbsCommon.Get, "K2Variable")]
    [OutputType(typeof(string))]
    public class GetK2Variable : Cmdlet
    {
        [Parameter]
        [Alias("c", "Conn")]
        public string ConnectionString { get; set; }

        [Parameter(Mandatory =true, ValueFromPipeline = true, Position =0)]
        public string Name { get; set; }

        [Parameter]
        public SwitchParameter Encrypted { get; set; }

        protected override void ProcessRecord()
        {
            Init.All();
            
            string value = string.Empty;
            try
            {
                if (VariableStore.Store.VariableExists(Name))
                {
                    value = VariableStore.Store.GetVariable(Name);                    
                    Log.WriteDebug("Got variable from store");
                }
                else
                {
                    if (string.IsNullOrEmpty(ConnectionString))
                        ConnectionString = Windows.DefaultFolderPaths.GetHostServerConnectionString();

                    if (!string.IsNullOrEmpty(ConnectionString))
                    {
                        value = VariableHelper.GetVariableFromDb(Name, ConnectionString);
                        Log.WriteDebug("Got variable from DB");
                    }
                }

                //Do smart vars after to make sure we do not use than to set vars that can be dynamic and possibly changed
                if (string.IsNullOrEmpty(value))
                {
                    value = VariableStore.SmartVariables.GetSmartVariable(Name);
                    // A smart variable result equal to the requested name counts as no value and
                    // is cleared to an empty string.
                    if (value.Equals(Name))
                        value = string.Empty;
                }
            }
            catch
            {
            }

            WriteObject(value);
        }
    }
}
