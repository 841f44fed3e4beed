/*
 * Connects a UserRoleManagerServer through BaseClientWrapper and exposes its label and user
 * queries one to one. Each method calls Svr directly when it is set and otherwise throws an
 * Exception with the NullServer text, which is what happens after Dispose has cleared Svr.
 * Results, including the collections from FindUsers and GetLabels, are returned as the server
 * gives them.
 */
using System;
using System.Collections.Generic;
using System.Security.Principal;
using System.Data.SqlClient;

using SourceCode.Hosting.Client;
using SourceCode.Security.UserRoleManager.Client;
using SourceCode.Hosting.Server.Interfaces;

namespace SourceCode.Workflow.TaskList
{
    public class UserRoleManagerClient : BaseClientWrapper<UserRoleManagerServer>
    {
        protected override string NullServer
        {
            get { return "User Role Manager Server is null"; }
        }

        public UserRoleManagerClient(string serverName, uint serverPort)
            : base(serverName, serverPort)
        { }

        public UserRoleManagerClient(string serverName, int serverPort)
            : base(serverName, serverPort)
        { }

        public UserRoleManagerClient(string connectionString)
            : base(connectionString)
        { }


        public string GetLabelProvider(string label)
        {
            if (Svr != null)
                return Svr.GetLabelProvider(label);
            throw new Exception(NullServer);
        }

        /// <summary>
        /// The group name, property filter and label are passed through unchanged; this class adds
        /// no filtering of its own.
        /// </summary>
        public IUserCollection FindUsers(string groupName, IDictionary<string, object> properties, string label)
        {
            if (Svr != null)
                return Svr.FindUsers(groupName, properties, label);
            throw new Exception(NullServer);
        }

        public IUser GetUser(string userName, string labelName, string extraData)
        {
            if (Svr != null)
                return Svr.GetUser(userName, labelName, extraData);
            throw new Exception(NullServer);
        }

        public string GetDefaultLabelName()
        {
            if (Svr != null)
                return Svr.GetDefaultLabelName();
            throw new Exception(NullServer);
        }

        public string[] GetLabels()
        {
            if (Svr != null)
                return Svr.GetLabels();
            throw new Exception(NullServer);
        }
    }
}
