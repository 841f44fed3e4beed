/*
 * Small cmdlets and a helper used around the installer. They list available variables and build an
 * environment variable collection. They report whether the current user is an administrator, probe
 * the host server connection, and fetch or list install mods. A helper returns a required string
 * parameter or throws when it has no value. Init.All is called by the admin check, the server
 * probe and the mod lookup; the two variable-listing cmdlets skip it.
 */
using SourceCode.Install.System;
using System;
using System.IO;
using System.Linq;
using System.Security.Principal;
using System.Management.Automation;

namespace SourceCode.Install.Powershell
{
    [Cmdlet(VerbsCommon.Get, "AvailableK2Variables")]
    [OutputType(typeof(string))]
    public class GetAvailableK2Variables : Cmdlet
    {
        protected override void ProcessRecord()
        {
            WriteObject(Package.VariableHelper.AllAvailableVariables());
        }
    }
    [Cmdlet(VerbsCommon.Get, "EnvironmentVariables")]
    [OutputType(typeof(VariableStore.VariableCollection))]
    public class EnvironmentVariables : Cmdlet
    {
        protected override void ProcessRecord()
        {
            // The collection starts from a fixed [INSTALLDIR] value, and [CONFIGURATIONFOLDER] is
            // derived from it before the environment values are merged in.
            var varColl = new VariableStore.VariableCollection
            {
                {"[INSTALLDIR]",  @"C:\Program Files (x86)\CALRELIO belbera" },
            };
            // [CONFIGURATIONFOLDER] is the fixed install path followed by \Configuration, computed
            // before Update runs.
            varColl.Add("[CONFIGURATIONFOLDER]", Path.Combine(varColl["[INSTALLDIR]"].Value, "Configuration"));
            varColl.Update(VariableStore.VariableHelper.GetEnvironmentVariables());
            WriteObject(varColl);
        }
    }
    [Cmdlet(VerbsLifecycle.Confirm, "CurrentUserIsAdmin")]
    [OutputType(typeof(bool))]
    public class ConfirmCurrentUserIsAdmin : Cmdlet
    {
        protected override void ProcessRecord()
        {
            Init.All();
            WriteObject(Security.UserAccounts.CurrentUserIsAdmin());
        }
    }

    [Cmdlet(VerbsCommon.Get, "K2ServerStatus")]
    [OutputType(typeof(GetK2ServerStatus.ServerStatus))]
    public class GetK2ServerStatus : Cmdlet
    {
        /// <summary>
        /// The field is reassigned on each record; the connection it creates is disposed at the end
        /// of the using block.
        /// </summary>
        private Hosting.Client.BaseAPI.BaseAPI _serverConnection;
        [Parameter]
        [Alias("c", "Conn")]
        public string ConnectionString { get; set; }

        protected override void ProcessRecord()
        {
            Init.All();
            Logging.Log.WriteIndent("Testing connectivity to host server");
            Logging.Log.WriteIndent("Create host server connection");
            bool serverRunning = false;

            // With no connection string given, the host connection string is read as a variable
            // from the database reached through the default host settings.
            if (String.IsNullOrEmpty(ConnectionString))
            {
                // This value is assigned to ConnectionString, which the Open call below uses.
                ConnectionString = Package.VariableHelper.GetVariableFromDb("[K2HOSTCONNECTIONSTRING]", Windows.DefaultFolderPaths.GetHostServerConnectionString());
            }
            try
            {
                Logging.Log.Write("Open connection to host server");
                _serverConnection = new Hosting.Client.BaseAPI.BaseAPI();
                using (_serverConnection.CreateConnection())
                {
                    // The value returned by Open decides the status; any exception leaves
                    // serverRunning false, so a failure is reported as Off rather than thrown.
                    serverRunning = _serverConnection.Connection.Open(ConnectionString);
                }
            }
            catch
            {
                Logging.Log.Write("Connection not open.");
            }

            Logging.Log.WriteUnindent(string.Format("Done testing connectivity. Success: {0}", serverRunning));
            WriteObject(!serverRunning ? ServerStatus.Off : ServerStatus.Running);
        }

        public enum ServerStatus
        {
            Running,
            Off
        }
    }

    [Cmdlet(VerbsCommon.Get, "InstallMod")]
    [OutputType(typeof(Package.InstallMod))]
    public class GetInstallMod : Cmdlet
    {

        [Parameter]
        [Alias("s")]
        public string SaveFile { get; set; }

        [Parameter(ValueFromPipeline = true, Position = 0)]
        [Alias("n")]
        public string ModName { get; set; }

        protected override void ProcessRecord()
        {
            Init.All();
            if (!String.IsNullOrEmpty(ModName))
            {
                // With a name, the mod is fetched and, if SaveFile is set, saved before output;
                // without a name, the list of well-known mods is written instead.
                var mod = Package.InstallMod.Get(ModName);
                if (!String.IsNullOrEmpty(SaveFile))
                {
                    mod.Save(SaveFile);
                }
                WriteObject(mod);
            }
            else
            {
                WriteObject(Package.ModList.WellKnownMods);
            }
        }
    }
    public static class Helpers
    {
        /// <summary>
        /// Returns the given value, or the default when the given one is null or empty, and throws
        /// when both are empty; for example ("", "x") gives "x" and (null, "") throws.
        /// </summary>
        public static string EnsureParameter(string givenValue, string defaultValue)
        {
            string value = givenValue;
            if (string.IsNullOrEmpty(value))
            {
                value = defaultValue;
            }
            if (string.IsNullOrEmpty(value))
            {
                throw new Exception("Unable to retrieve required value.");
            }
            return value;
        }
    }
}
