using System;
using System.Collections;
using System.Collections.Generic;
using SourceCode.Hosting.Client.BaseAPI;
using SourceCode.Hosting.Server.Interfaces;

namespace SourceCode.Security.UserRoleManager.Client
{
    /// <summary>
    /// Wraps the user role manager server interface
    /// </summary>
    public class UserRoleManagerServer : BaseAPI
    {
        /// <summary>
        /// Every remote call is dispatched by this type name, so it must match the server-side type
        /// exactly.
        /// </summary>
        private const string SERVER_TYPE_NAME = "SourceCode.Security.UserRoleManager.Runtime.UserRoleManagerServer";
        
        /// <summary>
        /// Gets the specified user.
        /// </summary>
        /// <param name="name">
        /// If labelName is defined this should be just the user name else it should be the fully qualified name (LabelName:UserName)
        /// </param>
        /// <param name="labelName">
        /// The name of the security label that owns the user. If this is passed in the format should be UserName as opposed to LabelName:UserName
        /// </param>
        public IUser GetUser(string name, string labelName, string extraData)
        {
            string fullyQualified = string.Empty;

            if (string.IsNullOrEmpty(name))
            {
                throw new ArgumentException(Properties.Resources.errorNameParamNotNullEmpty);
            }

            // Any colon makes the name count as fully qualified, and labelName is then ignored.
            // "Label1:user1" with label "X" stays "Label1:user1"; "user1" with label "Label1"
            // becomes "Label1:user1".
            if (name.Contains(":"))
            {
                fullyQualified = name;
            }
            else if (!string.IsNullOrEmpty(labelName))
            {
                fullyQualified = labelName + ":" + name;
            }
            else
            {
                throw new ArgumentException(Properties.Resources.errorFQNFormatLabelNameIncorrect);
            }

            try
            {
                // A null extraData is sent as an empty string. The flag array has one entry per
                // argument, and its second entry is true only when extraData was null.
                string serializedUser = (string)base.RemoteSessionCall(SERVER_TYPE_NAME, "GetUser", new object[] { fullyQualified, (extraData == null) ? string.Empty : extraData }, new bool[] { false, extraData == null ? true : false });
                if (!string.IsNullOrEmpty(serializedUser))
                {
                    User user = new User(serializedUser);

                    // The server sends all certificates as one string of Base64 blocks joined by
                    // the marker "BREAKHERE". Two blocks give a list of two byte arrays, and empty
                    // pieces are dropped.
                    if (user.Properties.ContainsKey("UserCertificate"))
                    {
                        string[] certificates = user.Properties["UserCertificate"].ToString().Split(new string[] { "BREAKHERE" }, StringSplitOptions.RemoveEmptyEntries);
                        List<byte[]> userCertificates = new List<byte[]>();
                        
                        foreach (string certificate in certificates)
                        {
                            // An invalid Base64 block throws FormatException, and no user is
                            // returned.
                            byte[] certificateInBytes = Convert.FromBase64String(certificate);
                            userCertificates.Add(certificateInBytes);
                        }

                        // From here on the property holds a List<byte[]>, not a string, so readers
                        // must cast to match.
                        user.Properties["UserCertificate"] = userCertificates;
                    }

                    return user;
                }

                // A null or empty reply means no such user, so null is returned rather than an
                // exception thrown.
                return null;
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Gets the specified User passing in the Fully Qualified User Name (LabelName:User Name)
        /// </summary>
        /// <param name="FQN">The fully qualified name of the user</param>
        public IUser GetUser(string FQN, string extraData)
        {
            // FQN must contain a colon and must not be null, since ValidateFQN calls Contains on
            // it directly.
            ValidateFQN(FQN);
            return GetUser(FQN, string.Empty, extraData);
        }

        public List<byte[]> GetUserCertificates(string FQN)
        {
            try
            {
                // A null or empty FQN is rejected before the server is called.
                if (string.IsNullOrEmpty(FQN))
                {
                    throw new Exception("");
                }
                // Unlike GetUser, the server returns the certificates already as byte arrays.
                return (List<byte[]>)base.RemoteSessionCall(SERVER_TYPE_NAME, "GetUserCertificates", new object[] { FQN });
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Gets the specified group.
        /// </summary>
        /// <param name="name">
        /// If labelName is defined this should be just the group name else it should be the fully qualified name (LabelName:GroupName)
        /// </param>
        /// <param name="labelName">
        /// The name of the security label that owns the group. If this is passed in the format should be GroupName as opposed to LabelName:GroupName
        /// </param>
        public IGroup GetGroup(string name, string labelName, string extraData)
        {
            string fullyQualified = string.Empty;

            if (string.IsNullOrEmpty(name))
            {
                throw new ArgumentException(Properties.Resources.errorNameParamNotNullEmpty);
            }

            // Same naming rule as GetUser: a colon means fully qualified and labelName is ignored.
            if (name.Contains(":"))
            {
                fullyQualified = name;
            }
            else if (!string.IsNullOrEmpty(labelName))
            {
                fullyQualified = labelName + ":" + name;
            }
            else
            {
                throw new ArgumentException(Properties.Resources.errorFQNFormatLabelNameIncorrect);
            }

            try
            {
                // A null extraData is sent as an empty string, with the second flag set only in
                // that case.
                string serializedGroup = (string)base.RemoteSessionCall(SERVER_TYPE_NAME, "GetGroup", new object[] { fullyQualified, (extraData == null) ? string.Empty : extraData }, new bool[] { false, extraData==null?true:false });
                if (!string.IsNullOrEmpty(serializedGroup))
                {
                    Group group = new Group(serializedGroup);
                    return group;
                }

                // A null or empty reply returns null. Groups get no certificate handling.
                return null;
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Gets a group based on the fully qualified group name. labelName is set to null.
        /// </summary>
        /// <param name="FQN">The fully qualified name of the group</param>
        public IGroup GetGroup(string FQN, string extraData)
        {
            // FQN must contain a colon and must not be null.
            ValidateFQN(FQN);
            return GetGroup(FQN, string.Empty, extraData);
        }

        /// <summary>
        /// Finds users based on the parameters passed in. This queries against the labelName provider.
        /// </summary>
        /// <param name="groupName">The group that the user must belong to</param>
        /// <param name="properties">The properties to query for, and their values</param>
        /// <returns>Users that match the criteria</returns>
        public IUserCollection FindUsers(string groupName, IDictionary<string, object> properties, string labelName)
        {
            if (string.IsNullOrEmpty(labelName))
            {
                throw new ArgumentException(Properties.Resources.errorLabelNameNotNullOrEmpty);
            }

            // A null groupName is sent as the SCNULL resource marker, but an empty string is
            // passed unchanged.
            if (groupName == null)
            {
                groupName = Properties.Resources.SCNULL;
            }

            // The copy leaves the caller's dictionary untouched while null values become the
            // SCNULL marker. properties itself must not be null, or the loop throws.
            Dictionary<string, object> propertyCollection = new Dictionary<string, object>();
            foreach (string key in properties.Keys)
            {
                if (properties[key] == null)
                {
                    propertyCollection.Add(key, Properties.Resources.SCNULL);
                }
                else
                {
                    propertyCollection.Add(key, properties[key]);
                }
            }

            string usersData = (string)base.RemoteSessionCall(SERVER_TYPE_NAME, "FindUsers", new object[] { groupName, propertyCollection, labelName });

            if (!string.IsNullOrEmpty(usersData))
            {
                return UserCollection.Deserialize(usersData);
            }

            // An empty reply returns null, not an empty collection.
            return null;
        }

        /// <summary>
        /// Finds users based on the parameters passed in. This queries against the labelName provider.
        /// </summary>
        /// <param name="groupName">The group that the user must belong to</param>
        /// <param name="properties">The properties to query for, and their values</param>
        /// <param name="labelName">The name of the round trip provider to query</param>
        /// <param name="extraData">Extra data is passed into the options for the specified round trip provider</param>
        /// <returns>Users that match the criteria</returns>
        public IUserCollection FindUsers(string groupName, IDictionary<string, object> properties, string labelName, string extraData)
        {
            if (string.IsNullOrEmpty(labelName))
            {
                throw new ArgumentException(Properties.Resources.errorLabelNameNotNullOrEmpty);
            }

            if (groupName == null)
            {
                groupName = Properties.Resources.SCNULL;
            }

            Dictionary<string, object> propertyCollection = new Dictionary<string, object>();
            foreach (string key in properties.Keys)
            {
                if (properties[key] == null)
                {
                    propertyCollection.Add(key, Properties.Resources.SCNULL);
                }
                else
                {
                    propertyCollection.Add(key, properties[key]);
                }
            }

            // Here a null extraData becomes the SCNULL marker, while GetUser sends an empty string
            // instead.
            if (extraData == null)
            {
                extraData = Properties.Resources.SCNULL;
            }

            string usersData = (string)base.RemoteSessionCall(SERVER_TYPE_NAME, "FindUsers", new object[] { groupName, propertyCollection, labelName, extraData });

            if (!string.IsNullOrEmpty(usersData))
            {
                return UserCollection.Deserialize(usersData);
            }

            return null;
        }

        /// <summary>
        /// Finds groups based on the parameters passed in. This queries against the labelName provider.
        /// </summary>
        /// <param name="userName">The user that owns the queried group</param>
        /// <param name="properties">The properties to query for, and their values</param>
        /// <returns>Groups that match the criteria</returns>
        public IGroupCollection FindGroups(string userName, IDictionary<string, object> properties, string labelName)
        {
            // Every failure in this overload returns null, including the label check and server
            // errors. Only this overload returns an empty collection for an empty reply; the
            // four-argument overload throws instead and returns null.
            try
            {
                if (string.IsNullOrEmpty(labelName))
                {
                    throw new ArgumentException(Properties.Resources.errorLabelNameNotNullOrEmpty);
                }

                if (userName == null)
                {
                    userName = Properties.Resources.SCNULL;
                }

                Dictionary<string, object> propertyCollection = new Dictionary<string, object>();
                foreach (string key in properties.Keys)
                {
                    if (properties[key] == null)
                    {
                        propertyCollection.Add(key, Properties.Resources.SCNULL);
                    }
                    else
                    {
                        propertyCollection.Add(key, properties[key]);
                    }
                }

                string groupsData = (string)base.RemoteSessionCall(SERVER_TYPE_NAME, "FindGroups", new object[] { userName, propertyCollection, labelName });

                if (!string.IsNullOrEmpty(groupsData))
                {
                    return GroupCollection.Deserialize(groupsData);
                }

                // An empty reply gives an empty collection here, unlike the other Find methods.
                return new GroupCollection();
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Finds groups based on the parameters passed in. This queries against the labelName provider.
        /// </summary>
        /// <param name="userName">The user that owns the queried group</param>
        /// <param name="properties">The properties to query for, and their values</param>
        /// <param name="labelName">The name of the round trip provider to query</param>
        /// <param name="extraData">Extra data is passed into the options for the specified round trip provider</param>
        /// <returns>Groups that match the criteria</returns>
        public IGroupCollection FindGroups(string userName, IDictionary<string, object> properties, string labelName, string extraData)
        {
            if (string.IsNullOrEmpty(labelName))
            {
                throw new ArgumentException(Properties.Resources.errorLabelNameNotNullOrEmpty);
            }

            if (userName == null)
            {
                userName = Properties.Resources.SCNULL;
            }

            Dictionary<string, object> propertyCollection = new Dictionary<string, object>();
            foreach (string key in properties.Keys)
            {
                if (properties[key] == null)
                {
                    propertyCollection.Add(key, Properties.Resources.SCNULL);
                }
                else
                {
                    propertyCollection.Add(key, properties[key]);
                }
            }

            if (extraData == null)
            {
                extraData = Properties.Resources.SCNULL;
            }

            string groupsData = (string)base.RemoteSessionCall(SERVER_TYPE_NAME, "FindGroups", new object[] { userName, propertyCollection, labelName, extraData });

            if (!string.IsNullOrEmpty(groupsData))
            {
                return GroupCollection.Deserialize(groupsData);
            }

            // An empty reply returns null here.
            return null;
        }

        /// <summary>
        /// Returns a list of the group properties that can be queried on for a labelName
        /// </summary>
        /// <param name="labelName">Name of the provider.</param>
        public Dictionary<string, string> QueryGroupProperties(string labelName)
        {
            if (string.IsNullOrEmpty(labelName))
            {
                throw new ArgumentException(Properties.Resources.errorLabelNameNotNullOrEmpty);
            }

            // The server reply is cast directly, so it must be a Dictionary<string, string>.
            return (Dictionary<string, string>)base.RemoteSessionCall(SERVER_TYPE_NAME, "QueryGroupProperties", new object[] { labelName });
        }

        /// <summary>
        /// Returns a list of the user properties that can be queried on for a labelName
        /// </summary>
        /// <param name="labelName">Name of the provider.</param>
        public Dictionary<string, string> QueryUserProperties(string labelName)
        {
            if (string.IsNullOrEmpty(labelName))
            {
                throw new ArgumentException(Properties.Resources.errorLabelNameNotNullOrEmpty);
            }

            return (Dictionary<string, string>)base.RemoteSessionCall(SERVER_TYPE_NAME, "QueryUserProperties", new object[] { labelName });
        }

        /// <summary>
        /// Returns all of the security labels.
        /// </summary>
        public string[] GetLabels()
        {
            // A null argument array is sent because the remote method takes no parameters.
            return (string[])base.RemoteSessionCall(SERVER_TYPE_NAME, "GetLabels", (object[])null);
        }

        /// <summary>
        /// Gets the security labels that are being used by the SmartObject framework for authentication
        /// </summary>
        public string[] GetAuthLabels()
        {
            return (string[])base.RemoteSessionCall(SERVER_TYPE_NAME, "GetAuthLabels", (object[])null);
        }

        /// <summary>
        /// Gets the label provider for the specified security label.
        /// </summary>
        /// <param name="securityLabel">The security label.</param>
        public string GetLabelProvider(string securityLabel)
        {
            try
            {
                // securityLabel is forwarded without any check.
                return (string)base.RemoteSessionCall(SERVER_TYPE_NAME, "GetLabelProvider", new object[] { securityLabel });
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// The label name to use when non is specifed. This might be the 'internal database' provider or some other provider depending on the setup.
        /// </summary>
        public string GetDefaultLabelName()
        {
            return (string)base.RemoteSessionCall(SERVER_TYPE_NAME, "GetDefaultLabelName", (object[])null);
        }

        /// <summary>
        /// Gets the fully qualified name of the user based on labelName and name, where labelName is the directory and name is the item name.
        /// </summary>
        public string FormatItemName(string name, string labelName)
        {
            if (string.IsNullOrEmpty(labelName))
            {
                throw new ArgumentException(Properties.Resources.errorLabelNameNotNullOrEmpty);
            }

            // Only labelName is checked; name is forwarded as given, null included.
            return (string)base.RemoteSessionCall(SERVER_TYPE_NAME, "FormatItemName", new object[] { name, labelName });
        }

        /// <summary>
        /// Resolves the queue. 
        /// </summary>
        /// <param name="data">The data.</param>
        /// <param name="labelName">Name of the provider.</param>
        public ArrayList ResolveQueue(string labelName, string data)
        {
            if (string.IsNullOrEmpty(labelName))
            {
                throw new ArgumentException(Properties.Resources.errorLabelNameNotNullOrEmpty);
            }

            // Argument order is labelName, then data. The result is whatever ArrayList the server
            // returns.
            return (ArrayList)base.RemoteSessionCall(SERVER_TYPE_NAME, "ResolveQueue", new object[] { labelName, data });
        }

        /// <summary>
        /// Resolves the queue by Role Name
        /// </summary>
        /// <param name="roleName">Fully Qualified Role Name</param>
        public IUserCollection ResolveQueue(string roleName)
        {
            // roleName should be fully qualified. Null or empty throws ArgumentException, and an
            // empty reply returns null.
            if (string.IsNullOrEmpty(roleName))
            {
                throw new ArgumentException(Properties.Resources.errorLabelNameNotNullOrEmpty);
            }

            string usersData = (string)base.RemoteSessionCall(SERVER_TYPE_NAME, "ResolveQueue", new object[] { roleName });

            if (!string.IsNullOrEmpty(usersData))
            {
                return UserCollection.Deserialize(usersData);
            }

            return null;
        }

        public IUserCollection ResolveQueue(string roleName, bool useCache)
        {
            if (string.IsNullOrEmpty(roleName))
            {
                throw new ArgumentException(Properties.Resources.errorLabelNameNotNullOrEmpty);
            }

            // useCache is sent as a second argument to the same remote method.
            string usersData = (string)base.RemoteSessionCall(SERVER_TYPE_NAME, "ResolveQueue", new object[] { roleName, useCache });

            if (!string.IsNullOrEmpty(usersData))
            {
                return UserCollection.Deserialize(usersData);
            }

            return null;
        }

        public string[] ResolveQueueEx(string roleName)
        {
            // Every failure returns null, including an empty roleName, so callers cannot tell an
            // error from a null reply.
            try
            {
                if (string.IsNullOrEmpty(roleName))
                {
                    throw new ArgumentException(Properties.Resources.errorLabelNameNotNullOrEmpty);
                }

                return (string[])base.RemoteSessionCall(SERVER_TYPE_NAME, "ResolveQueueEx", new object[] { roleName });
            }
            catch
            {
                return null;
            }
        }

        public List<string> ResolveQueueEx(string roleName, bool useCache)
        {
            try
            {
                if (string.IsNullOrEmpty(roleName))
                {
                    throw new ArgumentException(Properties.Resources.errorLabelNameNotNullOrEmpty);
                }

                // Same rules as the one-argument overload, but the server reply must be a
                // List<string>.
                return (List<string>)base.RemoteSessionCall(SERVER_TYPE_NAME, "ResolveQueueEx", new object[] { roleName, useCache });
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Gets the group membership change set for the specified group duration the time specified
        /// </summary>
        /// <param name="groupName">The Fully Qualified name of the group</param>
        /// <param name="timeStamp">Gets all the users added from the is timestamp</param>
        /// <param name="changeType">The change type of the users. Supported values Added, Removed, or All</param>
        public List<string> GetGroupMembershipChangeSet(string groupName, DateTime timeStamp, ChangeSetType changeType)
        {
            // changeType is sent as its number, so ChangeSetType values must match the server's
            // numbering.
            return (List<string>)base.RemoteSessionCall(SERVER_TYPE_NAME, "GetGroupMembershipChangeSet", new object[] { groupName, timeStamp, (Int32)changeType });
        }

        /// <summary>
        /// SCIM calls pass the JSON through and return the server's string unparsed. No arguments
        /// are checked, and the flag array has one false entry per argument.
        /// </summary>
        public string CreateUser(string providerInstanceId, string resourceJson)
        {
            object[] input = new object[] { providerInstanceId, resourceJson };
            bool[] serilaizePara = new bool[] { false, false };

            string scimResource = (string)base.RemoteSessionCall(SERVER_TYPE_NAME, "CreateUser", input, serilaizePara);

            return scimResource;
        }

        public string DeleteUser(string providerInstanceId, string scimId)
        {
            object[] input = new object[] { providerInstanceId, scimId };
            bool[] serilaizePara = new bool[] { false, false };

            string scimResource = (string)base.RemoteSessionCall(SERVER_TYPE_NAME, "DeleteUser", input, serilaizePara);

            return scimResource;
        }

        public string ReplaceUser(string providerInstanceId, string scimId, string resourceJson)
        {
            object[] input = new object[] { providerInstanceId, scimId, resourceJson };
            bool[] serilaizePara = new bool[] { false, false, false };

            string scimResource = (string)base.RemoteSessionCall(SERVER_TYPE_NAME, "ReplaceUser", input, serilaizePara);

            return scimResource;
        }

        public string UpdateUser(string providerInstanceId, string scimId, string resourceJson)
        {
            object[] input = new object[] { providerInstanceId, scimId, resourceJson };
            bool[] serilaizePara = new bool[] { false, false, false };

            string scimResource = (string)base.RemoteSessionCall(SERVER_TYPE_NAME, "UpdateUser", input, serilaizePara);

            return scimResource;
        }

        public string GetUserScim(string providerInstanceId, string scimId)
        {
            object[] input = new object[] { providerInstanceId, scimId };
            bool[] serilaizePara = new bool[] { false, false };

            string scimResource = (string)base.RemoteSessionCall(SERVER_TYPE_NAME, "GetUserScim", input, serilaizePara);

            return scimResource;
        }

        public string ListUsers(string providerInstanceId, string requestJson)
        {
            object[] input = new object[] { providerInstanceId, requestJson };
            bool[] serilaizePara = new bool[] { false, false };

            string scimResource = (string)base.RemoteSessionCall(SERVER_TYPE_NAME, "ListUsers", input, serilaizePara);

            return scimResource;
        }

        /// <summary>
        /// Group SCIM calls follow the same rules as the user calls above: no checks, and the reply
        /// is returned unparsed.
        /// </summary>
        public string CreateGroup(string providerInstanceId, string resourceJson)
        {
            object[] input = new object[] { providerInstanceId, resourceJson };
            bool[] serilaizePara = new bool[] { false, false };

            string scimResource = (string)base.RemoteSessionCall(SERVER_TYPE_NAME, "CreateGroup", input, serilaizePara);

            return scimResource;
        }

        public string DeleteGroup(string providerInstanceId, string scimId)
        {
            object[] input = new object[] { providerInstanceId, scimId };
            bool[] serilaizePara = new bool[] { false, false };

            string scimResource = (string)base.RemoteSessionCall(SERVER_TYPE_NAME, "DeleteGroup", input, serilaizePara);

            return scimResource;
        }

        public string ReplaceGroup(string providerInstanceId, string scimId, string resourceJson)
        {
            object[] input = new object[] { providerInstanceId, scimId, resourceJson };
            bool[] serilaizePara = new bool[] { false, false, false };

            string scimResource = (string)base.RemoteSessionCall(SERVER_TYPE_NAME, "ReplaceGroup", input, serilaizePara);

            return scimResource;
        }

        public string UpdateGroup(string providerInstanceId, string scimId, string resourceJson)
        {
            object[] input = new object[] { providerInstanceId, scimId, resourceJson };
            bool[] serilaizePara = new bool[] { false, false, false };

            string scimResource = (string)base.RemoteSessionCall(SERVER_TYPE_NAME, "UpdateGroup", input, serilaizePara);

            return scimResource;
        }

        public string GetGroupScim(string providerInstanceId, string scimId)
        {
            object[] input = new object[] { providerInstanceId, scimId };
            bool[] serilaizePara = new bool[] { false, false };

            string scimResource = (string)base.RemoteSessionCall(SERVER_TYPE_NAME, "GetGroupScim", input, serilaizePara);

            return scimResource;
        }

        public string ListGroups(string providerInstanceId, string requestJson)
        {
            object[] input = new object[] { providerInstanceId, requestJson };
            bool[] serilaizePara = new bool[] { false, false };

            string scimResource = (string)base.RemoteSessionCall(SERVER_TYPE_NAME, "ListGroups", input, serilaizePara);

            return scimResource;
        }

        public string[] GetRolesForUser(string userFqn)
        {
            if (String.IsNullOrEmpty(userFqn))
            {
                throw new ArgumentException(@"userFqn cannot be null or empty.", "userFqn");
            }

            object[] input = new object[] { userFqn };
            // This flag is always false, because null was already rejected above.
            bool[] serilaizePara = { userFqn == null ? true : false };

            string[] roles = (string[])base.RemoteSessionCall(SERVER_TYPE_NAME, "GetRolesForUser", input, serilaizePara);

            return roles;
        }

        public bool CheckUserInRole(string roleFqn)
        {
            // Passes an empty user name; empty is accepted while null throws.
            return CheckUserInRole(roleFqn, String.Empty);
        }

        public bool CheckUserInRole(string roleFqn, string userFQN)
        {
            if (String.IsNullOrEmpty(roleFqn))
            {
                throw new ArgumentException(@"roleFqn cannot be null or empty.", "roleFqn");
            }

            if (userFQN == null)
            {
                throw new ArgumentException(@"userFQN cannot be null.", "userFQN");
            }

            try
            {
                // The reply is unboxed to bool, so a non-bool reply throws InvalidCastException.
                bool outcome = (bool)base.RemoteSessionCall(SERVER_TYPE_NAME, "CheckUserInRole", new object[] { roleFqn, userFQN });

                return outcome;
            }
            catch (Exception)
            {
                throw;
            }
        }
        /// <summary>
        /// These values go over the wire as integers, so renumbering them changes what the server
        /// receives.
        /// </summary>
        public enum ChangeSetType
        {
            Added = 0,
            Removed = 1,
            All = 2
        }

        public void AddResourceOperationLog(
                Guid correlationId,
                string providerInstanceId,
                ResourceOperationLog logType, 
                string url, 
                string data, 
                string user, 
                DateTime timestamp,
                string operationName,
                int durationTime)
        {            
            // logType is sent as an int, and the nine flags match the nine arguments one for one.
            object[] input = new object[] { correlationId, providerInstanceId, (int)logType, url, data, user, timestamp, operationName, durationTime };
            bool[] serilaizePara = new bool[] { false, false, false, false, false, false, false, false, false };

            base.RemoteSessionCall(SERVER_TYPE_NAME, "AddResourceOperationLog", input, serilaizePara);
        }

        /// <summary>
        /// These values are sent as integers, so their numbers must stay as they are.
        /// </summary>
        public enum ResourceOperationLog
        {
            Request = 0,
            Response = 1,
            Error = 2
        }

        #region Private
        private void ValidateFQN(string FQN)
        {
            // Only checks that a colon appears somewhere, so ":" and "Label1:" both pass. A null
            // FQN throws NullReferenceException.
            if (!FQN.Contains(":"))
            {
                throw new ArgumentException(Properties.Resources.errorFQNIncorrectFormat);
            }
        }
        #endregion
    }
}
