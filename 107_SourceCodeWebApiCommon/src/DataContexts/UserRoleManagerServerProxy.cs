/*
 * Wraps a user-role manager client that is obtained with ConnectAsAppPool set, and forwards label
 * and name-formatting calls to it. The default label is cached for the whole process, and Dispose
 * closes, disposes and deletes the client's connection.
 */
using SourceCode.Security.UserRoleManager.Client;
using System;
using System.Configuration;
using SourceCode.Forms.Controls.Web.Utilities;

namespace SourceCode.Web.Api.Common.DataContexts
{
    public class UserRoleManagerServerProxy : IUserRoleManagerServer
    {
        public UserRoleManagerServerProxy()
        {
            // ConnectAsAppPool is set only while the client is created, and finally restores it
            // even if creation throws.
            var orgValue = ConnectionClass.ConnectAsAppPool;
            try
            {
                ConnectionClass.ConnectAsAppPool = true;
                _server = ConnectionClass.GetUserRoleManagerClient();
            }
            finally
            {
                ConnectionClass.ConnectAsAppPool = orgValue;
            }
        }

        private readonly UserRoleManagerServer _server;
        private bool _disposed;

        /// <summary>
        /// Static, so the first label found by any instance is reused by every later instance for
        /// the life of the process.
        /// </summary>
        private static string _defaultSecurityLabel;

        /// <summary>
        /// The appSetting takes precedence, and the server is asked only when the setting is
        /// missing or empty. A null answer from the server leaves the field null, so the next call
        /// looks again.
        /// </summary>
        public string GetDefaultLabelName()
        {
            if (_defaultSecurityLabel == null)
            {
                _defaultSecurityLabel = ConfigurationManager.AppSettings["CALRELIO.Workflow.DefaultImpersonationLabel"];
                if (string.IsNullOrEmpty(_defaultSecurityLabel))
                {
                    _defaultSecurityLabel = _server.GetDefaultLabelName();
                }
            }

            return _defaultSecurityLabel;
        }

        public string FormatItemName(string item, string label)
        {
            return _server.FormatItemName(item, label);
        }

        public string[] GetLabels()
        {
            return _server.GetLabels();
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Does its work once; later calls return at once. The connection is closed only when it is
        /// still connected, then it is disposed and deleted.
        /// </summary>
        protected void Dispose(bool disposing)
        {
            if (_disposed)
                return;

            if (_server != null)
            {
                // Close connection
                if (_server.Connection != null)
                {
                    if (_server.Connection.IsConnected)
                    {
                        _server.Connection.Close();
                    }

                    _server.Connection.Dispose();
                }

                // Delete the connection.
                _server.DeleteConnection();
            }

            _disposed = true;
        }
    }
}
