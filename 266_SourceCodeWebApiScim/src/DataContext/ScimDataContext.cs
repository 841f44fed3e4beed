/*
 * Serves SCIM user and group requests by forwarding them to a user role manager server, which
 * takes and returns JSON strings. Each public operation opens a URM client from ConnectionClass
 * and serializes its input with the shared serializer settings. It then calls the server, maps the
 * deserialized reply with AutoMapper, and reports the outcome through the caller's callback
 * instead of a return value. A finally block cleans up the client on the success, early-return and
 * exception paths alike. ValidateUser checks that the caller belongs to the "SCIM API" role and
 * caches, in a static flag, that the role has members. GetClientConnection takes a separate path
 * through the instance's connection factory, applying the current-user setting first.
 */
using AutoMapper;
using Newtonsoft.Json;
using SourceCode.Forms.AppFramework;
using SourceCode.Hosting.Client.BaseAPI;
using SourceCode.Models.Scim;
using SourceCode.Models.Scim.Exceptions;
using SourceCode.Models.Scim.Paging;
using SourceCode.Models.Scim.Patching;
using SourceCode.Models.Scim.RequestOptions;
using SourceCode.Security.UserRoleManager.Client;
using SourceCode.Security.UserRoleManager.Management;
using SourceCode.Web.Api.Common.DataContexts;
using SourceCode.Web.Api.Common.Extensions;
using SourceCode.Web.Api.Common.Logging;
using SourceCode.Web.Api.Scim.Interfaces;
using SourceCode.Web.Api.Scim.Models;
using SourceCode.Web.Api.Scim.Resources;
using System;
using System.Net;
using System.Net.Http;
using System.Web;
using System.Web.Http;

namespace SourceCode.Web.Api.Scim.DataContext
{
    /// <summary>
    /// SCIM API class to access User and Group data from the K2 server.
    /// </summary>
    public class ScimDataContext : K2DataContext, IScimDataContext
    {
        /// <summary>
        /// Factory used only by the Client property. The public constructor supplies a
        /// ScimConnectionFactory. The internal constructor stores whatever it is given, so this can
        /// be null until Client is first read.
        /// </summary>
        private IConnectionFactory _clientFactory;
        /// <summary>
        /// Static, so it is shared by every instance in the process. Once a role lookup finds
        /// members, every later ValidateUser call skips the lookup. Nothing here sets it back to
        /// false, so removing the role or its members afterwards goes unnoticed by this check.
        /// </summary>
        private static bool _roleExists;

        /// <summary>
        /// The current client connection to the K2 Server.
        /// <para>If the client connection isn't set, then this will get a new client after assigning an instance of <see cref="ScimConnectionFactory"/>.</para>
        /// </summary>
        private IConnectionFactory Client
        {
            get
            {
                // Only reachable as null when the internal constructor received null. The fallback
                // is logged as a warning and then kept for later reads.
                if (_clientFactory == null)
                {
                    DevLog.Warn("{0}.{1} is null; Getting actual {2}.", nameof(ScimDataContext), nameof(IConnectionFactory), nameof(ScimConnectionFactory));
                    _clientFactory = new ScimConnectionFactory();
                }

                return _clientFactory;
            }
        }

        /// <summary>
        /// Constructor for the ScimDataContext
        /// </summary>
        public ScimDataContext() : this(new ScimConnectionFactory()) { }

        /// <summary>
        /// The settings that need to be applied when serializing or deserializing the User/Group Objects.
        /// </summary>
        private JsonSerializerSettings _jsonSerializerSettings = new JsonSerializerSettings
        {
            TypeNameHandling = TypeNameHandling.None,
            TypeNameAssemblyFormatHandling = TypeNameAssemblyFormatHandling.Full,
            NullValueHandling = NullValueHandling.Include,
            ObjectCreationHandling = ObjectCreationHandling.Replace,
            MissingMemberHandling = MissingMemberHandling.Ignore,
            ReferenceLoopHandling = ReferenceLoopHandling.Ignore,
            ConstructorHandling = ConstructorHandling.AllowNonPublicDefaultConstructor,
            DefaultValueHandling = DefaultValueHandling.Include,
            Formatting = Formatting.None,
            PreserveReferencesHandling = PreserveReferencesHandling.None
        };

        /// <summary>
        /// Internal constructor that takes in an IConnectionFactory instance, mostly used for testing purposes.
        /// </summary>
        /// <param name="connectionFactory"></param>
        internal ScimDataContext(IConnectionFactory connectionFactory)
        {
            // No null check here, because the Client property substitutes a real factory on first
            // use.
            _clientFactory = connectionFactory;
        }

        /// <summary>
        /// Validates if the current user is apart of the SCIM API role or not, and handles the results from the action. 
        /// </summary>
        /// <param name="actionContext"></param>
        public void ValidateUser(Action<bool, string, HttpStatusCode> actionContext)
        {
            // Acquired before the try, so a failure to get the client propagates to the caller as
            // an exception and the callback is never invoked. Inside the try, every path reaches
            // the finally that cleans up this client.
            UserRoleManagerServer urmClient = ConnectionClass.GetUserRoleManagerClient();

            // The callback gets OK when the user is in the role. It gets Forbidden when control
            // falls out of this block without returning, NotFound when the role is missing or
            // empty, and InternalServerError when anything throws.
            try
            {
                // The role lookup runs only until one succeeds with members. After that, only the
                // membership check below is made.
                if (!_roleExists)
                {
                    #region Validate Role Exists

                    // The manager borrows the URM client's existing connection rather than opening
                    // its own. That connection is released by the same finally cleanup.
                    UserRoleManager urmManager = new UserRoleManager
                    {
                        Connection = urmClient.Connection
                    };
                    // Inner try so a lookup failure gets a role-check message instead of the
                    // generic validation message. Its return statements still pass through the
                    // outer finally.
                    try
                    {
                        //Get the role.
                        Role role = urmManager.GetRole("SCIM API");

                        //Make sure the role has at least 1 user before continuing and the role exists.
                        if (role == null || role.RoleItems == null || role.RoleItems.Count == 0)
                        {
                            // A missing role, a null item list and an empty item list are all
                            // reported the same way. The flag stays false, so the next request
                            // repeats the lookup.
                            actionContext.Invoke(false, "Role 'SCIM API' does not exist or contains no Users or Groups. Please create the role and add users or groups that can access the SCIM API.", HttpStatusCode.NotFound);
                            return;
                        }
                        // Set only after a lookup returns a role with at least one item.
                        _roleExists = true;
                    }
                    catch (Exception e)
                    {
                        //Log the exception issue.
                        DevLog.Error(e);

                        //Return a message to the caller saying an unexpected failure happened.
                        actionContext.Invoke(false, "Unexpected failure happend during SCIM API role exist check", HttpStatusCode.InternalServerError);
                        return;
                    }

                    #endregion
                }

                //Then check if the current user is in the SCIM API role.
                if (urmClient.CheckUserInRole("SCIM API"))
                {
                    //If they are apart of the role, return a success status.
                    actionContext.Invoke(true, null, HttpStatusCode.OK);
                    return;
                }
            }
            catch (Exception ex)
            {
                //Log the exception issue.
                DevLog.Error(ex);

                //Return a message to the caller saying an unexpected failure happend.
                actionContext.Invoke(false, "Unexpected failure happend during user validation against the SCIM API role", HttpStatusCode.InternalServerError);
                // The outer catch covers the membership check and any failure outside the inner
                // try.
                return;
            }
            finally
            {
                //Cleanup the URM client connection;
                if (urmClient != null) ConnectionClass.Cleanup(urmClient);
            }

            //If they aren't apart of the role, return a Forbidden status.
            actionContext.Invoke(false, "You do not have the required role to access this endpoint.", HttpStatusCode.Forbidden);
        }

        #region Users

        /// <summary>
        /// Gets all schemas for User objects.
        /// </summary>
        /// <param name="provInstId"></param>
        /// <param name="scimRequestOptions"></param>
        /// <param name="actionContext"></param>
        public void GetUsers(string provInstId, ScimRequestOptions scimRequestOptions, Action<ScimPagedResponse<ScimUserResponse>, ScimError> actionContext)
        {
            // Taken outside the try, as in ValidateUser, so only failures after this point become
            // a ScimError.
            UserRoleManagerServer urmClient = ConnectionClass.GetUserRoleManagerClient();
            try
            {
                // The caller's filter and paging options travel to the server as one JSON string
                // built with the shared settings. These settings include nulls and defaults rather
                // than dropping them.
                var scimUserRequestOptionsJson = JsonConvert.SerializeObject(scimRequestOptions, _jsonSerializerSettings);
                // The server's reply is itself JSON, deserialized into a paged result of ScimUser
                // models.
                var pagedResult = JsonConvert.DeserializeObject<ScimPagedResult<ScimUser>>(urmClient.ListUsers(provInstId, scimUserRequestOptionsJson));
                var scimUsers = new ScimPagedResponse<ScimUserResponse>();

                // Each server model is mapped individually into the response shape. If the reply
                // carries no Results list, the loop throws and the catch reports it as a 500 with
                // ScimErrorKind.Other.
                foreach (var scimUser in pagedResult.Results)
                {
                    var scimUserResponse = Mapper.Map<ScimUserResponse>(scimUser);
                    scimUsers.Resources.Add(scimUserResponse);
                }
                // The total comes from the server's row count, not from Resources.Count. With a
                // page of 10 out of 250 users, TotalResults is 250 while Resources holds 10.
                scimUsers.TotalResults = pagedResult.TotalRowCount;
                // ItemsPerPage and StartIndex are filled only when the caller asked for paging.
                // Otherwise they keep the defaults of ScimPagedResponse.
                if (scimRequestOptions.PagingOptions != null)
                {
                    scimUsers.ItemsPerPage = pagedResult.PageSize;
                    scimUsers.StartIndex = pagedResult.StartIndex;
                }

                // A null error argument is how the callback recognises success.
                actionContext.Invoke(scimUsers, null);
                return;
            }
            catch (Exception ex)
            {
                DevLog.Error(ex);
                // On failure the result argument is null and the exception is translated by
                // GetScimErrorFromEx.
                actionContext.Invoke(null, GetScimErrorFromEx(ex));
                return;
            }
            finally { if (urmClient != null) ConnectionClass.Cleanup(urmClient); }
        }

        /// <summary>
        /// Gets the schema for a specific User object.
        /// </summary>
        /// <param name="provInstId"></param>
        /// <param name="userId"></param>
        /// <param name="actionContext"></param>
        public void GetUser(string provInstId, string userId, Action<ScimUserResponse, ScimError> actionContext)
        {
            UserRoleManagerServer urmClient = ConnectionClass.GetUserRoleManagerClient();
            try
            {
                // Server call, deserialization and mapping form one expression. A failure in any
                // of the three steps reaches the same catch.
                var scimUser = Mapper.Map<ScimUserResponse>(JsonConvert.DeserializeObject<ScimUser>(urmClient.GetUserScim(provInstId, userId), _jsonSerializerSettings));

                actionContext.Invoke(scimUser, null);
                return;
            }
            catch (Exception ex)
            {
                DevLog.Error(ex);
                actionContext.Invoke(null, GetScimErrorFromEx(ex));
                return;
            }
            finally { if (urmClient != null) ConnectionClass.Cleanup(urmClient); }
        }

        /// <summary>
        /// Creates a new User object in the desired file provider instance.
        /// </summary>
        /// <param name="provInstId"></param>
        /// <param name="scimUserRequest"></param>
        /// <param name="actionContext"></param>
        public void CreateUser(string provInstId, ScimUserRequest scimUserRequest, Action<ScimUserResponse, ScimError> actionContext)
        {
            UserRoleManagerServer urmClient = ConnectionClass.GetUserRoleManagerClient();
            try
            {
                // The username is serialized rather than concatenated so it arrives as a correctly
                // quoted and escaped JSON string. For example, jdoe becomes "jdoe" with its
                // quotes, and a null username becomes null.
                var userValueJson = JsonConvert.SerializeObject(scimUserRequest.Username, _jsonSerializerSettings);
                // The doubled braces are format escapes. For jdoe the result is
                // {"QueryOption":[{"Attribute":0,"Operator":0,"Value":"jdoe","AdditionalOption":null}]}.
                // The attribute and operator codes are passed through exactly as written.
                var userExistingRequestOptions = string.Format("{{\"QueryOption\":[{{\"Attribute\":0,\"Operator\":0,\"Value\":{0},\"AdditionalOption\":null}}]}}", userValueJson);

                var pagedResult = JsonConvert.DeserializeObject<ScimPagedResult<ScimUser>>(urmClient.ListUsers(provInstId, userExistingRequestOptions));
                // Any match at all blocks creation. The existence check and the create below are
                // two separate server calls.
                if (pagedResult.TotalRowCount > 0)
                {
                    // The ErrorResponse is built only to produce its message. The three empty
                    // Guids carry no information.
                    var errorContent = new ErrorResponse(Guid.Empty, Guid.Empty, Guid.Empty, "Duplicate resource.");
                    // Duplicates are reported as 409 Conflict, and CreateUser on the server is
                    // never called.
                    var scimError = new ScimError(HttpStatusCode.Conflict, errorContent.Message, ScimErrorKind.Conflict);

                    actionContext.Invoke(null, scimError);
                    return;
                }

                // The request is mapped into the ScimUser model before serializing, because the
                // server expects that model's JSON. The created user it returns is mapped back
                // into the response shape.
                var scimUserJson = JsonConvert.SerializeObject(Mapper.Map<ScimUser>(scimUserRequest), _jsonSerializerSettings);
                var scimUserResponse = Mapper.Map<ScimUserResponse>(JsonConvert.DeserializeObject<ScimUser>(urmClient.CreateUser(provInstId, scimUserJson), _jsonSerializerSettings));

                actionContext.Invoke(scimUserResponse, null);
                return;
            }
            catch (Exception ex)
            {
                DevLog.Error(ex);
                actionContext.Invoke(null, GetScimErrorFromEx(ex));
                return;
            }
            finally { if (urmClient != null) ConnectionClass.Cleanup(urmClient); }

        }

        /// <summary>
        /// Updates a User object in the desired file provider instance.
        /// </summary>
        /// <param name="provInstId"></param>
        /// <param name="userId"></param>
        /// <param name="scimReplaceUserRequest"></param>
        /// <param name="actionContext"></param>
        public void ReplaceUser(string provInstId, string userId, ScimReplaceUserRequest scimReplaceUserRequest, Action<ScimUserResponse, ScimError> actionContext)
        {
            UserRoleManagerServer urmClient = ConnectionClass.GetUserRoleManagerClient();

            try
            {
                // Replace sends the whole request mapped to a full ScimUser. The target user is
                // identified by userId, passed separately.
                var scimUserJson = JsonConvert.SerializeObject(Mapper.Map<ScimUser>(scimReplaceUserRequest), _jsonSerializerSettings);
                var scimUserResponse = Mapper.Map<ScimUserResponse>(JsonConvert.DeserializeObject<ScimUser>(urmClient.ReplaceUser(provInstId, userId, scimUserJson), _jsonSerializerSettings));

                actionContext.Invoke(scimUserResponse, null);
                return;
            }
            catch (Exception ex)
            {
                DevLog.Error(ex);
                actionContext.Invoke(null, GetScimErrorFromEx(ex));
                return;
            }
            finally { if (urmClient != null) ConnectionClass.Cleanup(urmClient); }
        }

        /// <summary>
        /// Updates a User object in the desired file provider instance.
        /// </summary>
        /// <param name="provInstId"></param>
        /// <param name="userId"></param>
        /// <param name="scimUserPatchRequest"></param>
        /// <param name="actionContext"></param>
        public void UpdateUser(string provInstId, string userId, ScimUserPatchRequest scimUserPatchRequest, Action<ScimUserResponse, ScimError> actionContext)
        {
            UserRoleManagerServer urmClient = ConnectionClass.GetUserRoleManagerClient();

            try
            {
                // Unlike ReplaceUser, the patch request maps to ScimUserPatch. The server still
                // replies with the full user, which is deserialized as ScimUser.
                var scimUserJson = JsonConvert.SerializeObject(Mapper.Map<ScimUserPatch>(scimUserPatchRequest), _jsonSerializerSettings);
                var scimUserResponse = Mapper.Map<ScimUserResponse>(JsonConvert.DeserializeObject<ScimUser>(urmClient.UpdateUser(provInstId, userId, scimUserJson), _jsonSerializerSettings));

                actionContext.Invoke(scimUserResponse, null);
                return;
            }
            catch (Exception ex)
            {
                DevLog.Error(ex);
                actionContext.Invoke(null, GetScimErrorFromEx(ex));
                return;
            }
            finally { if (urmClient != null) ConnectionClass.Cleanup(urmClient); }
        }

        /// <summary>
        /// Deletes a specific User object.
        /// </summary>
        /// <param name="provInstId"></param>
        /// <param name="userId"></param>
        /// <param name="actionContext"></param>
        public void DeleteUser(string provInstId, string userId, Action<ScimError> actionContext)
        {
            UserRoleManagerServer urmClient = ConnectionClass.GetUserRoleManagerClient();
            try
            {
                // Deletion returns nothing to inspect, so reaching the next line without an
                // exception is the success signal.
                urmClient.DeleteUser(provInstId, userId);

                // Success is a callback with a null error.
                actionContext.Invoke(null);
                return;
            }
            catch (Exception ex)
            {
                DevLog.Error(ex);
                actionContext.Invoke(GetScimErrorFromEx(ex));
                return;
            }
            finally { if (urmClient != null) ConnectionClass.Cleanup(urmClient); }
        }
        #endregion

        #region Groups

        /// <summary>
        /// Gets all schemas for Group objects.
        /// </summary>
        /// <param name="provInstId"></param>
        /// <param name="scimRequestOptions"></param>
        /// <param name="actionContext"></param>
        public void GetGroups(string provInstId, ScimRequestOptions scimRequestOptions, Action<ScimPagedResponse<ScimGroupResponse>, ScimError> actionContext)
        {
            // Same acquire, call and cleanup pattern as GetUsers, applied to groups.
            UserRoleManagerServer urmClient = ConnectionClass.GetUserRoleManagerClient();
            try
            {
                var scimGroupRequestOptionsJson = JsonConvert.SerializeObject(scimRequestOptions, _jsonSerializerSettings);
                // Group options are serialized the same way as user options and deserialized into
                // a paged result of ScimGroup.
                var pagedResult = JsonConvert.DeserializeObject<ScimPagedResult<ScimGroup>>(urmClient.ListGroups(provInstId, scimGroupRequestOptionsJson));
                var scimGroups = new ScimPagedResponse<ScimGroupResponse>();

                foreach (var scimGroup in pagedResult.Results)
                {
                    var scimGroupResponse = Mapper.Map<ScimGroupResponse>(scimGroup);
                    scimGroups.Resources.Add(scimGroupResponse);
                }
                scimGroups.TotalResults = pagedResult.TotalRowCount;
                // As with users, paging fields are copied only when paging was requested, while
                // TotalResults is always the server's row count.
                if (scimRequestOptions.PagingOptions != null)
                {
                    scimGroups.ItemsPerPage = pagedResult.PageSize;
                    scimGroups.StartIndex = pagedResult.StartIndex;
                }

                actionContext.Invoke(scimGroups, null);
                return;
            }
            catch (Exception ex)
            {
                DevLog.Error(ex);
                actionContext.Invoke(null, GetScimErrorFromEx(ex));
                return;
            }
            finally { if (urmClient != null) ConnectionClass.Cleanup(urmClient); }
        }

        /// <summary>
        /// Gets the schema for a specific Group object.
        /// </summary>
        /// <param name="provInstId"></param>
        /// <param name="groupId"></param>
        /// <param name="actionContext"></param>
        public void GetGroup(string provInstId, string groupId, Action<ScimGroupResponse, ScimError> actionContext)
        {
            UserRoleManagerServer urmClient = ConnectionClass.GetUserRoleManagerClient();
            try
            {
                // Single JSON round trip, mapped from ScimGroup into the response shape.
                var scimGroup = Mapper.Map<ScimGroupResponse>(JsonConvert.DeserializeObject<ScimGroup>(urmClient.GetGroupScim(provInstId, groupId), _jsonSerializerSettings));

                actionContext.Invoke(scimGroup, null);
                return;
            }
            catch (Exception ex)
            {
                DevLog.Error(ex);
                actionContext.Invoke(null, GetScimErrorFromEx(ex));
                return;
            }
            finally { if (urmClient != null) ConnectionClass.Cleanup(urmClient); }
        }

        /// <summary>
        /// Creates a new Group object in the desired file provider instance.
        /// </summary>
        /// <param name="provInstId"></param>
        /// <param name="scimGroupRequest"></param>
        /// <param name="actionContext"></param>
        public void CreateGroup(string provInstId, ScimGroupRequest scimGroupRequest, Action<ScimGroupResponse, ScimError> actionContext)
        {
            UserRoleManagerServer urmClient = ConnectionClass.GetUserRoleManagerClient();
            try
            {
                // Groups are checked for duplicates by DisplayName, serialized so the template
                // receives a quoted JSON string. For example, Sales becomes "Sales".
                var userValueJson = JsonConvert.SerializeObject(scimGroupRequest.DisplayName, _jsonSerializerSettings);
                // Same one-entry QueryOption template as CreateUser, so any group already matching
                // the display name is found.
                var groupExistingRequestOptions = string.Format("{{\"QueryOption\":[{{\"Attribute\":0,\"Operator\":0,\"Value\":{0},\"AdditionalOption\":null}}]}}", userValueJson);

                var pagedResult = JsonConvert.DeserializeObject<ScimPagedResult<ScimGroup>>(urmClient.ListGroups(provInstId, groupExistingRequestOptions));
                // A match yields 409 Conflict without calling CreateGroup.
                if (pagedResult.TotalRowCount > 0)
                {
                    var errorContent = new ErrorResponse(Guid.Empty, Guid.Empty, Guid.Empty, "Duplicate resource.");
                    var scimError = new ScimError(HttpStatusCode.Conflict, errorContent.Message, ScimErrorKind.Conflict);

                    actionContext.Invoke(null, scimError);
                    return;
                }

                // The request is mapped into the ScimGroup model before serialization, and the
                // server's created group is mapped back.
                var scimGroupJson = JsonConvert.SerializeObject(Mapper.Map<ScimGroup>(scimGroupRequest), _jsonSerializerSettings);
                var scimGroupResponse = Mapper.Map<ScimGroupResponse>(JsonConvert.DeserializeObject<ScimGroup>(urmClient.CreateGroup(provInstId, scimGroupJson), _jsonSerializerSettings));

                actionContext.Invoke(scimGroupResponse, null);
                return;
            }
            catch (Exception ex)
            {
                DevLog.Error(ex);
                actionContext.Invoke(null, GetScimErrorFromEx(ex));
                return;
            }
            finally { if (urmClient != null) ConnectionClass.Cleanup(urmClient); }

        }

        /// <summary>
        /// Updates a Group object in the desired file provider instance.
        /// </summary>
        /// <param name="provInstId"></param>
        /// <param name="groupId"></param>
        /// <param name="scimReplaceGroupRequest"></param>
        /// <param name="actionContext"></param>
        public void ReplaceGroup(string provInstId, string groupId, ScimReplaceGroupRequest scimReplaceGroupRequest, Action<ScimGroupResponse, ScimError> actionContext)
        {
            UserRoleManagerServer urmClient = ConnectionClass.GetUserRoleManagerClient();

            try
            {
                // Full replacement of the group identified by groupId, using the whole request
                // mapped to ScimGroup.
                var scimGroupJson = JsonConvert.SerializeObject(Mapper.Map<ScimGroup>(scimReplaceGroupRequest), _jsonSerializerSettings);
                var scimGroupResponse = Mapper.Map<ScimGroupResponse>(JsonConvert.DeserializeObject<ScimGroup>(urmClient.ReplaceGroup(provInstId, groupId, scimGroupJson), _jsonSerializerSettings));

                actionContext.Invoke(scimGroupResponse, null);
                return;
            }
            catch (Exception ex)
            {
                DevLog.Error(ex);
                actionContext.Invoke(null, GetScimErrorFromEx(ex));
                return;
            }
            finally { if (urmClient != null) ConnectionClass.Cleanup(urmClient); }
        }

        /// <summary>
        /// Updates a Group object in the desired file provider instance.
        /// </summary>
        /// <param name="provInstId"></param>
        /// <param name="groupId"></param>
        /// <param name="scimGroupPatchRequest"></param>
        /// <param name="actionContext"></param>
        public void UpdateGroup(string provInstId, string groupId, ScimGroupPatchRequest scimGroupPatchRequest, Action<ScimGroupResponse, ScimError> actionContext)
        {
            UserRoleManagerServer urmClient = ConnectionClass.GetUserRoleManagerClient();

            try
            {
                // Patches map to ScimGroupPatch, while the reply is deserialized as a complete
                // ScimGroup.
                var scimGroupJson = JsonConvert.SerializeObject(Mapper.Map<ScimGroupPatch>(scimGroupPatchRequest), _jsonSerializerSettings);
                var scimGroupResponse = Mapper.Map<ScimGroupResponse>(JsonConvert.DeserializeObject<ScimGroup>(urmClient.UpdateGroup(provInstId, groupId, scimGroupJson), _jsonSerializerSettings));

                actionContext.Invoke(scimGroupResponse, null);
                return;
            }
            catch (Exception ex)
            {
                DevLog.Error(ex);
                actionContext.Invoke(null, GetScimErrorFromEx(ex));
                return;
            }
            finally { if (urmClient != null) ConnectionClass.Cleanup(urmClient); }
        }

        /// <summary>
        /// Deletes a specific Group object.
        /// </summary>
        /// <param name="provInstId"></param>
        /// <param name="groupId"></param>
        /// <param name="actionContext"></param>
        public void DeleteGroup(string provInstId, string groupId, Action<ScimError> actionContext)
        {
            UserRoleManagerServer urmClient = ConnectionClass.GetUserRoleManagerClient();
            try
            {
                // As with DeleteUser, the absence of an exception is the only success signal.
                urmClient.DeleteGroup(provInstId, groupId);

                actionContext.Invoke(null);
                return;
            }
            catch (Exception ex)
            {
                DevLog.Error(ex);
                actionContext.Invoke(GetScimErrorFromEx(ex));
                return;
            }
            finally { if (urmClient != null) ConnectionClass.Cleanup(urmClient); }
        }

        #endregion

        #region Private methods

        /// <summary>
        /// Gets a ScimError object that is made up of the exception.
        /// </summary>
        /// <param name="ex"></param>
        /// <returns></returns>
        private ScimError GetScimErrorFromEx(Exception ex)
        {
            // Request-processing exceptions carry their own HTTP status and error kind, and both
            // are kept.
            if (ex is ScimRequestProcessingException rEx)
            {
                return new ScimError(rEx.StatusCode, new ErrorResponse(Guid.Empty, Guid.Empty, Guid.Empty, rEx.Message).Message, rEx.ErrorKind);
            }
            // Model exceptions are translated the same way, keeping their own status and kind.
            if (ex is ScimModelException mEx)
            {
                return new ScimError(mEx.StatusCode, new ErrorResponse(Guid.Empty, Guid.Empty, Guid.Empty, mEx.Message).Message, mEx.ErrorKind);
            }
            else
            {
                // Every other exception becomes a 500 with ScimErrorKind.Other, exposing the
                // exception's raw message to the caller.
                return new ScimError(HttpStatusCode.InternalServerError, new ErrorResponse(Guid.Empty, Guid.Empty, Guid.Empty, ex.Message).Message, ScimErrorKind.Other);
            }
        }

        /// <summary>
        /// Inside an HTTP request it turns ConnectAsAppPool off on ConnectionClass. Outside one it
        /// leaves that setting unchanged and only logs a warning.
        /// </summary>
        private void AssertCurrentUser()
        {
            if (HttpContext.Current != null)
            {
                ConnectionClass.ConnectAsAppPool = false;
            }
            else
            {
                DevLog.Warn("Cannot assert use of current user ({0}.{1}) because HttpContext is null.", nameof(ScimDataContext), nameof(AssertCurrentUser));
            }
        }

        #endregion

        #region Internal methods

        /// <summary>
        /// Gets the current client connection from the <see cref="ScimConnectionFactory"/>.
        /// </summary>
        /// <returns>An instance of a SCIM API client connection - <see cref="HostApiConnection"/>.</returns>
        internal virtual IConnection GetClientConnection()
        {
            // Runs before the connection is requested so the ConnectAsAppPool setting is already
            // applied when the factory connects.
            AssertCurrentUser();

            try
            {
                // Goes through the Client property, so a null factory is replaced before use.
                return Client.GetConnection();
            }
            catch (Exception e) when (e.Message.Contains(Common.Resources.ExceptionMsg.ServerMsg_AudienceValidationFailed, true))
            {
                // Reached only for exceptions whose message contains the audience-validation text;
                // any other exception propagates unchanged. ErrorHelper.Unauthorized may yield
                // null, so a response is then built directly with the same invalid-auth message.
                var httpResponse = ErrorHelper.Unauthorized(HttpResponses.InvalidAuthConfiguration, e);
                if (httpResponse == null)
                    httpResponse = new HttpResponseException(ErrorHelper.CreateResponse(null, null, HttpResponses.InvalidAuthConfiguration, e));

                // Rethrown as an HTTP response exception so the web layer returns the prepared
                // response instead of the original error.
                throw httpResponse;
            }
        }

        #endregion
    }
}
