using System;
using System.Collections.Generic;
using System.Data;
using System.Text.RegularExpressions;
using SourceCode.EnvironmentSettings.Client;

namespace SourceCode.EnvironmentLibrary.Management
{
    /// <summary>
    /// Client of the environment settings hostable server's user and role mappings: who holds which
    /// object action on an environment library template or environment (objects), and on the library
    /// itself (application). The server keeps them in the host server's security store under the
    /// EnvironmentLibrary application.
    /// </summary>
    public class EnvironmentLibraryManagementServer : SourceCode.Hosting.Client.BaseAPI.BaseAPI
    {
        private const string HostName = "SourceCode.EnvironmentSettings.Runtime.EnvironmentSettingsHostableServer";

        public enum ConnectionState
        {
            Closed,
            Open
        }

        /// <summary>
        /// Opens a connection to the host server the connection string names when openConnection is
        /// set; the object action names need none.
        /// </summary>
        public EnvironmentLibraryManagementServer(string connectionString, bool openConnection)
        {
            this.CreateConnection();
            if (openConnection)
            {
                this.Connection.Open(connectionString);
            }
        }

        public ConnectionState EnvironmentConnectionState
        {
            get { return this.Connection != null && this.Connection.IsConnected ? ConnectionState.Open : ConnectionState.Closed; }
        }

        /// <summary>
        /// The object actions a user or role may hold, by the name the server authorises them under
        /// (the environment settings' object permission types, "ObjectAction_ReadOnly"), with the name
        /// shown for each ("Read Only").
        /// </summary>
        public Dictionary<string, string> GetObjectManagementNames()
        {
            Dictionary<string, string> names = new Dictionary<string, string>();
            foreach (string action in Enum.GetNames(typeof(EnvironmentSettingsHelper.ObjectPermissionTypes)))
            {
                string name = action.Substring(action.IndexOf('_') + 1);
                names.Add(action, Regex.Replace(name, "(?<=[a-z])(?=[A-Z])", " "));
            }
            return names;
        }

        public DataTable GetObjectUserMappings(DataTable dtActions, string objectId)
        {
            return (DataTable)this.RemoteSessionCall(HostName, "GetObjectUserMappings", dtActions, objectId);
        }

        public DataTable GetObjectRoleMappings(DataTable dtActions, string objectId)
        {
            return (DataTable)this.RemoteSessionCall(HostName, "GetObjectRoleMappings", dtActions, objectId);
        }

        public DataTable GetApplicationUserMappings(DataTable dtActions)
        {
            return (DataTable)this.RemoteSessionCall(HostName, "GetApplicationUserMappings", dtActions);
        }

        public DataTable GetApplicationRoleMappings(DataTable dtActions)
        {
            return (DataTable)this.RemoteSessionCall(HostName, "GetApplicationRoleMappings", dtActions);
        }

        public bool SaveObjectUserMappings(DataTable dtActions, string objectId)
        {
            return (bool)this.RemoteSessionCall(HostName, "SaveObjectUserMappings", dtActions, objectId);
        }

        public bool SaveObjectRoleMappings(DataTable dtActions, string objectId)
        {
            return (bool)this.RemoteSessionCall(HostName, "SaveObjectRoleMappings", dtActions, objectId);
        }

        public bool SaveApplicationUserMappings(DataTable dtActions)
        {
            return (bool)this.RemoteSessionCall(HostName, "SaveApplicationUserMappings", dtActions);
        }

        public bool SaveApplicationRoleMappings(DataTable dtActions, string objectId)
        {
            return (bool)this.RemoteSessionCall(HostName, "SaveApplicationRoleMappings", dtActions, objectId);
        }
    }
}
