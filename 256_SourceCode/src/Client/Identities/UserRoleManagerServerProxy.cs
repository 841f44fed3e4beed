/*
 * Adapts a user role manager server connection to IUserRoleManagerServer. It turns server users
 * into User objects and server groups into GroupProxy instances whose members come from FindUsers.
 * The constructor opens the connection from the server binding and Dispose releases it; afterwards
 * _server is null, so no other method may be called. A label prefix before the first colon in
 * names is split off by GetLabel and FindGroups.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using SourceCode.Hosting.Client.BaseAPI;
using SourceCode.Hosting.Server.Interfaces;
using SourceCode.Security.UserRoleManager.Client;

namespace SourceCode.Client.Identities
{
    public class UserRoleManagerServerProxy: IUserRoleManagerServer, IDisposable
    {
        private UserRoleManagerServer _server;
        private static string _defaultSecurityLabel;

        public UserRoleManagerServerProxy(IServerBinding serverBinding)
        {
            _server = new UserRoleManagerServer { Connection = serverBinding.CreateHostServerConnection() };
        }

        public IGroup GetGroup(string fqn, string extraData)
        {
            var group = _server.GetGroup(fqn, extraData);
            if (group == null) return null;
            // An fqn without a colon makes GetLabel throw ArgumentException. Members are
            // FindUsers' deferred sequence, queried with no search properties.
            return new GroupProxy(group, FindUsers(group.GroupName, new Dictionary<string, object>(), GetLabel(fqn)));
        }

        /// <summary>
        /// An iterator: the server is queried only when the result is enumerated, and again on each
        /// enumeration.
        /// </summary>
        public IEnumerable<IUser> FindUsers(string groupName, IDictionary<string, object> searchProperties, string label)
        {
            var users = _server.FindUsers(groupName, searchProperties, label);
            foreach (SourceCode.Hosting.Server.Interfaces.IUser tmp in users)
            {
                var user = new User();
                user.Refresh(tmp);
                yield return user;
            }
        }

        public IEnumerable<IGroup> FindGroups(string username, IDictionary<string, object> searchProperties, string label)
        {
            // backward compatbility.
            if (string.IsNullOrEmpty(label) && username.IndexOf(':') >= 0)
            {
                var items = username.Split(new [] { ':' }, 2);
                label = items[0];
                username = items[1];
            }

            var groups = _server.FindGroups(username, searchProperties, label);
            foreach (SourceCode.Hosting.Server.Interfaces.IGroup group in groups)
            {
                yield return new GroupProxy(group, FindUsers(group.GroupName, new Dictionary<string, object>(), label));
            }
        }

        public IUser GetUser(string fqn, string extraData)
        {
            var user = _server.GetUser(fqn, extraData);
            if (user == null) return null;
            var userProxy = new User();
            userProxy.Refresh(user);
            return userProxy;
        }

        /// <summary>
        /// Returns null when the server finds no queue or the queue has no users. Any exception is
        /// logged through Elmah with the current HTTP context and status 500, and turned into an
        /// empty group, so callers get a group instead of the exception.
        /// </summary>
        public IGroup ResolveQueue(string roleName)
        {
            try
            {
                var queue = _server.ResolveQueue(roleName, true);
                if (queue == null) return null;
                var users = queue.Cast<SourceCode.Hosting.Server.Interfaces.IUser>().ToList();
                if (users.Any())
                    return new GroupProxy(roleName, users.Select(x => GetUser(x)));
                return null;
            }
            catch (Exception x)
            {
                var context = System.Web.HttpContext.Current;
                var error = new Elmah.Error(x, context) { StatusCode = 500 };
                Elmah.ErrorLog.GetDefault(context).Log(error);
                return new GroupProxy(roleName, Enumerable.Empty<IUser>());
            }
        }

        public string GetDefaultLabelName()
        {
            // The static cache is shared by all instances. The app setting wins, otherwise the
            // server default is used; only a null result leads to another lookup.
            if (_defaultSecurityLabel == null)
            {
                _defaultSecurityLabel = ConfigurationManager.AppSettings["CALRELIO.Workflow.DefaultImpersonationLabel"];
                if (string.IsNullOrEmpty(_defaultSecurityLabel))
                    _defaultSecurityLabel = _server.GetDefaultLabelName();
            }
            return _defaultSecurityLabel;
        }

        /// <summary>
        /// Used by ResolveQueue to wrap hosting server users; it differs from the public GetUser
        /// only by parameter list.
        /// </summary>
        static User GetUser(SourceCode.Hosting.Server.Interfaces.IUser user)
        {
            var userProxy = new User();
            userProxy.Refresh(user);
            return userProxy;
        }

        string GetLabel(string fqn)
        {
            int slot = fqn.IndexOf(':');
            if (slot < 0) throw new ArgumentException(string.Format("{0} is not a valid fqn", fqn));
            return fqn.Substring(0, slot);
        }

        public void Dispose()
        {
            // Exchange takes the server and nulls the field in one step, so repeated or concurrent
            // Dispose calls clean up once. The connection is closed only if connected, then
            // disposed, before DeleteConnection.
            var temp = System.Threading.Interlocked.Exchange(ref _server, null);
            if (temp != null)
            {
                if (temp.Connection != null)
                {
                    if (temp.Connection.IsConnected)
                        temp.Connection.Close();
                    temp.Connection.Dispose();
                }
                temp.DeleteConnection();
            }
        }

        public string FormatItemName(string item, string label)
        {
            return _server.FormatItemName(item, label);
        }

        public string[] GetLabels()
        {
            return _server.GetLabels();
        }

        public Dictionary<string, string> QueryUserProperties(string labelName)
        {
            return _server.QueryUserProperties(labelName);
        }
    }
}
