/*
 * Resolves a named variable to a string for PowerShell, first from the variable store and
 * otherwise from a database. Each pipeline input runs the same sequence: initialise, optionally
 * mark the name as encrypted, look it up, unmark it, and write the value. The Encrypted switch
 * puts the name into the shared VariableHelper.EncryptedVariables collection only for the duration
 * of the lookup.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Management.Automation;
using SourceCode.Install.VariableStore;
using SourceCode.Install.Windows;
using SourceCode.Install.Security;
using SourceCode.Install.System;
using SourceCode.Install.SQL;
using SourceCode.Install.Logging;

namespace SourceCode.Install.Powershell
{
    [Cmdlet(VerbsCommon.Get, "K2Variable")]
    [OutputType(typeof(string))]
    public class K2Variable : Cmdlet
    {
        [Alias("c", "Conn")]
        [Parameter()]
        public string ConnectionString { get; set; }        

        [Parameter(Mandatory = true, ValueFromPipeline = true, Position = 0)]
        public string Name { get; set; }

        [Parameter()]
        public SwitchParameter Encrypted { get; set; }

        protected override void ProcessRecord()
        {
            // Runs once per pipeline record, before any store or database access.
            Init.All();
            if (Encrypted) VariableHelper.EncryptedVariables.Add(Name);
            string val;
            // The store takes precedence, so the database is queried only for names the store
            // lacks.
            if (Store.VariableExists(Name))
            {
                val = Store.GetVariable(Name);
                Log.WriteDebug("Got variable from store");
            }
            else
            {
                // A null or empty connection string is replaced by the host server's, and the
                // assignment stays on the property for later pipeline records.
                if (String.IsNullOrEmpty(ConnectionString)) ConnectionString = DefaultFolderPaths.GetHostServerConnectionString();
                val = DatabaseVariableHelper.GetVariableFromDb(Name, ConnectionString, false);
                Log.WriteDebug("Got variable from DB");
            }

            // Takes the name back out of the shared collection, so the marking added above lasts
            // only for this lookup.
            if (Encrypted) VariableHelper.EncryptedVariables.Remove(Name);
            WriteObject(val);
        }
    }
}
