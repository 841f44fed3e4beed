using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Globalization;
using SI = SourceCode.Hosting.Server.Interfaces;
using SourceCode.Hosting.Client.BaseAPI;
using SourceCode.Security.UserRoleManager.Client;
using SourceCode.Workflow.Client;

namespace SourceCode.Client.Identities
{
    /// <summary>
    /// Provides a place to interface with the URM.
    /// </summary>
    internal class NativeUserRoleManagerConnection : INativeUserRoleManagerConnection
    {
        private BaseAPIConnection _baseAPIConnection;
        private UserRoleManagerServer _urmServer;
        private static string _defaultLabel;

        #region Implementation of INativeUserRoleManagerConnection

        /// <summary>
        /// Always returns an empty array.
        /// </summary>
        public IEnumerable<IUser> LocalItems
        {
            get { return System.Linq.Enumerable.Empty<IUser>(); }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="NativeUserRoleManagerConnection"/> class.
        /// </summary>
        /// <param name="baseAPIConnection">The base API connection to use.</param>
        public NativeUserRoleManagerConnection(BaseAPIConnection baseAPIConnection)
        {
            _baseAPIConnection = baseAPIConnection;
            _urmServer = new UserRoleManagerServer();
            _urmServer.Connection = _baseAPIConnection;
            // The default label is static and fetched only by the first instance, so later
            // connections reuse it even if the server setting changes.
            _defaultLabel = _defaultLabel == null ? _urmServer.GetDefaultLabelName() : _defaultLabel;
        }

        /// <summary>
        /// A lazy iterator: no URM call happens until enumeration starts. A null input becomes an
        /// empty search, which searches every label.
        /// </summary>
        public System.Collections.Generic.IEnumerable<IUser> FindUsers(System.Collections.Generic.IDictionary<string, object> searchProperties)
        {
            if (searchProperties == null)
                searchProperties = new Dictionary<string, object>();
            else if (searchProperties.Count == 1 && searchProperties.ContainsKey("Fqn"))  //Special case to check for simple seraches by user fqn
            {
                string fqn = searchProperties["Fqn"].ToString();

                // A lone Fqn without a leading or trailing wildcard takes a single direct GetUser
                // call instead of a search over every label.
                if ((fqn.StartsWith("*") == false) && (fqn.EndsWith("*") == false))
                {
                    //URM only returns single user for the call to GetUser(string userFqn, string securityLabelName) of for the given Fqn
                    //there is no need to query GetLabels and use FindUsers for each label
                    SI.IUser userInfo = _urmServer.GetUser(fqn, null);
                    if (userInfo == null) yield break;
                    User user = new User();
                    user.Refresh(userInfo);
                    yield return user;
                    yield break;
                }
            }

            foreach (string label in _urmServer.GetLabels())
            {
                IDictionary<string, string> props = _urmServer.QueryUserProperties(label);
                if (searchProperties.ContainsKey("DisplayName") &&
                    !props.ContainsKey("DisplayName") && props.ContainsKey("Name"))
                {
                    // Copies DisplayName into Name for labels whose provider has Name but not
                    // DisplayName; the change remains in the caller's dictionary for later labels.
                    searchProperties["Name"] = searchProperties["DisplayName"];
                }

                // For other user proeprties as well, the provider might not support it,
                // therefore set such properties to null
                if (props != null)
                {
                    foreach (string prop in props.Keys)
                    {
                        if (!searchProperties.ContainsKey(prop))
                        {
                            // Properties the caller did not set are added as null, which changes
                            // the caller's dictionary and carries into the searches of later
                            // labels.
                            searchProperties.Add(prop, null);
                        }
                    }
                }

                SI.IUserCollection userInfos = _urmServer.FindUsers(null, searchProperties, label);
                foreach (SI.IUser userInfo in userInfos)
                {
                    User user = new User();
                    user.Refresh(userInfo);
                    yield return user;
                }
            }
        }

        /// <summary>
        /// Appends a label if the username lacks one.
        /// The default label will be used.
        /// </summary>
        /// <param name="username">The username to be appended with a label.</param>
        /// <returns>The username with a label appended.</returns>
        public string FormatUsername(string username)
        {
            // Grab the first colon, but if we detect a backslash before that, then keep looking.
            int colonIndex = username.IndexOf(':');
            int backslashIndex = username.IndexOf('\\');
            if (colonIndex < 0 || (colonIndex > backslashIndex && backslashIndex >= 0))
            {
                return (string.Format(CultureInfo.InvariantCulture, "{0}:{1}", _defaultLabel, username));
            }
            else
            {
                return username;
            }
        }
        #endregion Implementation of INativeUserRoleManagerConnection

        #region Implementation of IDisposable

        /// <summary>
        /// Does nothing; the base API connection belongs to whoever supplied it.
        /// </summary>
        public void Dispose()
        {
        }
        #endregion Implementation of IDisposable
    }
}
