/*
 * Exposes SCIM user and group operations by turning each request into a call on a
 * UserRoleManagerServer client and reporting the outcome through a caller-supplied callback
 * instead of a return value. Each public method asks the connection factory for a client, maps the
 * request model with AutoMapper, serializes it to JSON with the shared settings, passes it to the
 * server, then deserializes the JSON reply and maps it to a response type. Every public method
 * catches any exception, logs it, reports an error through the callback and releases the client in
 * a finally block. ValidateUser gates access on membership of the "SCIM API" role, and a static
 * flag records that the role exists with items so later calls skip that lookup. The create methods
 * first search by name and answer with a Conflict error on any match.
 */
using AutoMapper;
using Newtonsoft.Json;
using SourceCode.Forms.AppFramework;
using SourceCode.Models.Scim;
using SourceCode.Models.Scim.Patching;
using SourceCode.Models.Scim.RequestOptions;
using SourceCode.Security.UserRoleManager.Client;
using SourceCode.Security.UserRoleManager.Management;
using SourceCode.Web.Api.Common.DataContexts;
using SourceCode.Web.Api.Common.Logging;
using SourceCode.Web.Api.Scim.Interfaces;
using SourceCode.Web.Api.Scim.Models;
using System;
using System.Linq;
using System.Net;

namespace SourceCode.Web.Api.Scim.DataContext
{
    public class ScimDataContext : K2DataContext, IScimDataContext
    {
        /// <summary>
        /// Set by the constructors; the Client property replaces a null value with a new
        /// ScimConnectionFactory and logs a warning, so a null passed to the internal constructor
        /// is tolerated rather than failing on first use.
        /// </summary>
        private IConnectionFactory _clientFactory;
        private IConnectionFactory Client
        {
            get
            {
                if (_clientFactory == null)
                {
                    DevLog.Warn("{0}.{1} is null; Getting actual {2}.", nameof(ScimDataContext), nameof(IConnectionFactory), nameof(ScimConnectionFactory));
                    _clientFactory = new ScimConnectionFactory();
                }

                return _clientFactory;
            }
        }
        /// <summary>
        /// Static, so it is shared by every instance: once any ValidateUser call finds the role
        /// with at least one item, all later calls in the process skip the role lookup and go
        /// straight to the membership check.
        /// </summary>
        private static bool _roleExists;
        /// <summary>
        /// Shared by the methods that pass settings: no type-name metadata is written or read,
        /// nulls and default values are written out, unknown members in server replies are ignored,
        /// and reference loops are skipped instead of throwing.
        /// </summary>
        private readonly JsonSerializerSettings _jsonSerializerSettings = new JsonSerializerSettings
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
        /// Uses the real connection factory; the internal constructor lets another
        /// IConnectionFactory be injected in its place.
        /// </summary>
        public ScimDataContext() : this(new ScimConnectionFactory())
        {
        }

        internal ScimDataContext(IConnectionFactory connectionFactory)
        {
            _clientFactory = connectionFactory;
        }

        /// <summary>
        /// Check to see if the request came from a valid user
        /// </summary>
        public void ValidateUser(Action<bool, string, HttpStatusCode> actionContext)
        {
            // Obtained before the try, so if GetUrmClient throws, no callback is invoked and the
            // exception reaches the caller.
            UserRoleManagerServer urm = Client.GetUrmClient(false);

            try
            {
                // Only runs until the role has once been found with items; a failed check leaves
                // the flag false so the lookup repeats on the next call.
                if (!_roleExists)
                {
                    UserRoleManager manager = new UserRoleManager { Connection = urm.Connection };
                    try
                    {
                        // A missing role, a role whose RoleItems is null and a role with zero
                        // items are all reported the same way, as 404 with a message asking for
                        // the role to be set up.
                        Role role = manager.GetRole("SCIM API");
                        if (role == null || role.RoleItems == null || role.RoleItems.Count == 0)
                        {
                            actionContext.Invoke(false, "Role 'SCIM API' does not exist or contains no Users or Groups. Please create the role and add users or groups that can access the SCIM API.", HttpStatusCode.NotFound);
                            return;
                        }

                        // Set only after a successful, non-empty lookup, so a transient failure
                        // never caches a positive result.
                        _roleExists = true;
                    }
                    catch (Exception ex)
                    {
                        // The inner catch reports a lookup failure as 500 and returns; the outer
                        // finally still cleans up the client.
                        DevLog.Error(ex);
                        actionContext.Invoke(false, "Unexpected failure happend during SCIM API role exist check", HttpStatusCode.InternalServerError);
                        return;
                    }
                }

                // The server decides membership for the identity of the connection; a true result
                // returns 200 with a null message, and the callback runs before the finally
                // releases the client.
                if (urm.CheckUserInRole("SCIM API"))
                {
                    actionContext.Invoke(true, null, HttpStatusCode.OK);
                    return;
                }
            }
            catch (Exception ex)
            {
                // Catches failures of the membership check itself; role-lookup failures are
                // handled by the inner catch and never reach here.
                DevLog.Error(ex);
                actionContext.Invoke(false, "Unexpected failure happend during user validation against the SCIM API role", HttpStatusCode.InternalServerError);
                return;
            }
            finally
            {
                // Runs on every path, including the early returns, so the client is released once
                // per call whatever the outcome.
                if (urm != null)
                {
                    ConnectionClass.Cleanup(urm);
                }
            }

            // Reached only when the membership check returned false without throwing; by now the
            // finally has already released the client.
            actionContext.Invoke(false, "You do not have the required role to access this endpoint.", HttpStatusCode.Forbidden);
        }

        /// <summary>
        /// Get a list of Users
        /// </summary>
        public void GetUsers(string provInstId, ScimRequestOptions scimRequestOptions, Action<ScimPagedResponse<ScimUserResponse>, ScimError> actionContext)
        {
            SourceCode.Security.UserRoleManager.Client.UserRoleManagerServer urm = Client.GetUrmClient(false);

            try
            {
                // The whole options object is sent as JSON, so filtering, sorting and paging are
                // done by the server, not here.
                var scimRequestOptionsJson = JsonConvert.SerializeObject(scimRequestOptions, _jsonSerializerSettings);
                // The reply is a paged result whose Results, TotalRowCount, PageSize and
                // StartIndex are copied into the SCIM response below.
                var list = JsonConvert.DeserializeObject<SourceCode.Models.Scim.Paging.ScimPagedResult<SourceCode.Models.Scim.ScimUser>>(urm.ListUsers(provInstId, scimRequestOptionsJson));
                var resources = new ScimPagedResponse<ScimUserResponse>();

                // Each user is mapped one by one; an empty Results gives an empty Resources list,
                // while a null Results throws and is reported through the catch.
                foreach (var user in list.Results)
                {
                    var mappedUser = Mapper.Map<ScimUserResponse>(user);
                    resources.Resources.Add(mappedUser);
                }
                // TotalResults is always set, but ItemsPerPage and StartIndex only when the
                // request carried paging options; for example, a paged request answered with
                // TotalRowCount 25, PageSize 10 and StartIndex 11 yields TotalResults 25,
                // ItemsPerPage 10, StartIndex 11, while an unpaged request leaves the last two at
                // their defaults.
                resources.TotalResults = list.TotalRowCount;
                if (scimRequestOptions.PagingOptions != null)
                {
                    resources.ItemsPerPage = list.PageSize;
                    resources.StartIndex = list.StartIndex;
                }

                actionContext.Invoke(resources, null);
            }
            catch (Exception ex)
            {
                // Any failure, including a malformed reply, is logged and passed to the callback
                // as a ScimError with a null response.
                DevLog.Error(ex);
                actionContext.Invoke(null, GetScimErrorFromEx(ex));
            }
            finally
            {
                if (urm != null)
                {
                    ConnectionClass.Cleanup(urm);
                }
            }
        }

        /// <summary>
        /// Get details for a specific user
        /// </summary>
        public void GetUser(string provInstId, string userId, Action<ScimUserResponse, ScimError> actionContext)
        {
            SourceCode.Security.UserRoleManager.Client.UserRoleManagerServer urm = Client.GetUrmClient(false);
            try
            {
                // The server returns the user as JSON; how a missing user is reported depends on
                // the exception type, which GetScimErrorFromEx turns into a status.
                var user = JsonConvert.DeserializeObject<SourceCode.Models.Scim.ScimUser>(urm.GetUserScim(provInstId, userId), _jsonSerializerSettings);
                var mappedUser = Mapper.Map<ScimUserResponse>(user);
                actionContext.Invoke(mappedUser, null);
            }
            catch (Exception ex)
            {
                DevLog.Error(ex);
                actionContext.Invoke(null, GetScimErrorFromEx(ex));
            }
            finally
            {
                if (urm != null)
                {
                    ConnectionClass.Cleanup(urm);
                }
            }
        }

        /// <summary>
        /// Adds the user to CALRELIO
        /// </summary>
        public void CreateUser(string provInstId, ScimUserRequest scimUserRequest, Action<ScimUserResponse, ScimError> actionContext)
        {
            SourceCode.Security.UserRoleManager.Client.UserRoleManagerServer urm = Client.GetUrmClient(false);
            try
            {
                // Serializing the username yields a quoted, escaped JSON string, so characters
                // such as quotes and backslashes can't break the hand-built filter; for example
                // a"b becomes "a\"b", and a null username becomes the literal null.
                var userNameJson = JsonConvert.SerializeObject(scimUserRequest.Username, _jsonSerializerSettings);
                // Doubled braces are literal braces in the interpolated string; the filter has one
                // query option whose Value is the escaped username and whose other fields are
                // fixed.
                var filter = $"{{\"QueryOption\":[{{\"Attribute\":0,\"Operator\":0,\"Value\":{userNameJson},\"AdditionalOption\":null}}]}}";
                var existingUser = JsonConvert.DeserializeObject<SourceCode.Models.Scim.Paging.ScimPagedResult<SourceCode.Models.Scim.ScimUser>>(urm.ListUsers(provInstId, filter));
                // One or more matches stop the create with 409 and the Uniqueness kind; the
                // duplicate check and the create are two separate server calls.
                if (existingUser.TotalRowCount > 0)
                {
                    // ErrorResponse is built here only to supply the Message used in the
                    // ScimError.
                    var duplicateError = new ErrorResponse(Guid.Empty, Guid.Empty, Guid.Empty, "Duplicate resource.");
                    var err = new ScimError(
                        HttpStatusCode.Conflict,
                        duplicateError.Message,
                        SourceCode.Models.Scim.ScimErrorKind.Uniqueness);

                    actionContext.Invoke(null, err);
                    return;
                }

                // The request is mapped to the SCIM user model and sent as JSON; the user the
                // server returns, not the request, is what the caller receives.
                var user = JsonConvert.SerializeObject(Mapper.Map<SourceCode.Models.Scim.ScimUser>(scimUserRequest), _jsonSerializerSettings);
                var addedUser = JsonConvert.DeserializeObject<SourceCode.Models.Scim.ScimUser>(urm.CreateUser(provInstId, user), _jsonSerializerSettings);
                var mappedUser = Mapper.Map<ScimUserResponse>(addedUser);
                actionContext.Invoke(mappedUser, null);
            }
            catch (Exception ex)
            {
                // Failures in either the duplicate search or the create itself end up here and are
                // turned into a ScimError.
                DevLog.Error(ex);
                actionContext.Invoke(null, GetScimErrorFromEx(ex));
            }
            finally
            {
                if (urm != null)
                {
                    ConnectionClass.Cleanup(urm);
                }
            }
        }

        /// <summary>
        /// Replace an existing user
        /// </summary>
        public void ReplaceUser(string provInstId, string userId, ScimReplaceUserRequest scimReplaceUserRequest, Action<ScimUserResponse, ScimError> actionContext)
        {
            SourceCode.Security.UserRoleManager.Client.UserRoleManagerServer urm = Client.GetUrmClient(false);
            try
            {
                // Replace sends the full mapped user for the given id; unlike create, it performs
                // no duplicate-name check first.
                var user = JsonConvert.SerializeObject(Mapper.Map<ScimUser>(scimReplaceUserRequest), _jsonSerializerSettings);
                var updatedUser = JsonConvert.DeserializeObject<SourceCode.Models.Scim.ScimUser>(urm.ReplaceUser(provInstId, userId, user), _jsonSerializerSettings);
                var mappedUser = Mapper.Map<ScimUserResponse>(updatedUser);
                actionContext.Invoke(mappedUser, null);
            }
            catch (Exception ex)
            {
                DevLog.Error(ex);
                actionContext.Invoke(null, GetScimErrorFromEx(ex));
            }
            finally
            {
                if (urm != null)
                {
                    ConnectionClass.Cleanup(urm);
                }
            }
        }

        /// <summary>
        /// Update an existing user's details
        /// </summary>
        public void UpdateUser(string provInstId, string userId, ScimUserPatchRequest scimUserPatchRequest, Action<ScimUserResponse, ScimError> actionContext)
        {
            SourceCode.Security.UserRoleManager.Client.UserRoleManagerServer urm = Client.GetUrmClient(false);

            try
            {
                // The patch request is mapped to a patch model and sent as JSON; the server
                // applies it and returns the whole updated user, which is mapped back for the
                // response.
                var patch = JsonConvert.SerializeObject(Mapper.Map<ScimUserPatch>(scimUserPatchRequest), _jsonSerializerSettings);
                var updatedUser = JsonConvert.DeserializeObject<SourceCode.Models.Scim.ScimUser>(urm.UpdateUser(provInstId, userId, patch), _jsonSerializerSettings);
                var mappedUser = Mapper.Map<ScimUserResponse>(updatedUser);
                actionContext.Invoke(mappedUser, null);
            }
            catch (Exception ex)
            {
                DevLog.Error(ex);
                actionContext.Invoke(null, GetScimErrorFromEx(ex));
            }
            finally
            {
                if (urm != null)
                {
                    ConnectionClass.Cleanup(urm);
                }
            }
        }

        /// <summary>
        /// Delete an existing user
        /// </summary>
        public void DeleteUser(string provInstId, string userId, Action<ScimError> actionContext)
        {
            SourceCode.Security.UserRoleManager.Client.UserRoleManagerServer urm = Client.GetUrmClient(false);

            try
            {
                // Deletion returns nothing to map, so success is signalled by invoking the
                // callback with a null error.
                urm.DeleteUser(provInstId, userId);
                actionContext.Invoke(null);
            }
            catch (Exception ex)
            {
                DevLog.Error(ex);
                actionContext.Invoke(GetScimErrorFromEx(ex));
            }
            finally
            {
                if (urm != null)
                {
                    ConnectionClass.Cleanup(urm);
                }
            }
        }

        /// <summary>
        /// Get a list of Groups
        /// </summary>
        public void GetGroups(string provInstId, ScimRequestOptions scimRequestOptions, Action<ScimPagedResponse<ScimGroupResponse>, ScimError> actionContext)
        {
            SourceCode.Security.UserRoleManager.Client.UserRoleManagerServer urm = Client.GetUrmClient(false);

            try
            {
                // As for users, the options go to the server as JSON and filtering and paging
                // happen there.
                var scimRequestOptionsJson = JsonConvert.SerializeObject(scimRequestOptions, _jsonSerializerSettings);
                var list = JsonConvert.DeserializeObject<SourceCode.Models.Scim.Paging.ScimPagedResult<SourceCode.Models.Scim.ScimGroup>>(urm.ListGroups(provInstId, scimRequestOptionsJson));
                var resources = new ScimPagedResponse<ScimGroupResponse>();

                // Each group is mapped individually into the response resources.
                foreach (var group in list.Results)
                {
                    var mappedGroup = Mapper.Map<ScimGroupResponse>(group);
                    resources.Resources.Add(mappedGroup);
                }
                resources.TotalResults = list.TotalRowCount;
                // ItemsPerPage and StartIndex are copied only for paged requests; TotalResults is
                // always set from TotalRowCount.
                if (scimRequestOptions.PagingOptions != null)
                {
                    resources.ItemsPerPage = list.PageSize;
                    resources.StartIndex = list.StartIndex;
                }

                actionContext.Invoke(resources, null);
            }
            catch (Exception ex)
            {
                DevLog.Error(ex);
                actionContext.Invoke(null, GetScimErrorFromEx(ex));
            }
            finally
            {
                if (urm != null)
                {
                    ConnectionClass.Cleanup(urm);
                }
            }
        }

        /// <summary>
        /// Get details for a specific group
        /// </summary>
        public void GetGroup(string provInstId, string groupId, Action<ScimGroupResponse, ScimError> actionContext)
        {
            SourceCode.Security.UserRoleManager.Client.UserRoleManagerServer urm = Client.GetUrmClient(false);

            try
            {
                // The server returns the group as JSON, which is deserialized with the shared
                // settings and mapped to the response type.
                var group = JsonConvert.DeserializeObject<SourceCode.Models.Scim.ScimGroup>(urm.GetGroupScim(provInstId, groupId), _jsonSerializerSettings);
                var mappedGroup = Mapper.Map<ScimGroupResponse>(group);
                actionContext.Invoke(mappedGroup, null);
            }
            catch (Exception ex)
            {
                DevLog.Error(ex);
                actionContext.Invoke(null, GetScimErrorFromEx(ex));
            }
            finally
            {
                if (urm != null)
                {
                    ConnectionClass.Cleanup(urm);
                }
            }
        }

        /// <summary>
        /// Adds the group to CALRELIO
        /// </summary>
        public void CreateGroup(string provInstId, ScimGroupRequest scimGroupRequest, Action<ScimGroupResponse, ScimError> actionContext)
        {
            SourceCode.Security.UserRoleManager.Client.UserRoleManagerServer urm = Client.GetUrmClient(false);

            try
            {
                // For groups the uniqueness key is DisplayName, escaped as a JSON string in the
                // same way as the username for users.
                var groupNameJson = JsonConvert.SerializeObject(scimGroupRequest.DisplayName, _jsonSerializerSettings);
                var filter = $"{{\"QueryOption\":[{{\"Attribute\":0,\"Operator\":0,\"Value\":{groupNameJson},\"AdditionalOption\":null}}]}}";
                var existingGroup = JsonConvert.DeserializeObject<SourceCode.Models.Scim.Paging.ScimPagedResult<SourceCode.Models.Scim.ScimGroup>>(urm.ListGroups(provInstId, filter));
                // Any existing group with that display name yields 409 with the Uniqueness kind,
                // and no create call is made.
                if (existingGroup.TotalRowCount > 0)
                {
                    var duplicateError = new ErrorResponse(Guid.Empty, Guid.Empty, Guid.Empty, "Duplicate resource.");
                    var err = new ScimError(
                        HttpStatusCode.Conflict,
                        duplicateError.Message,
                        SourceCode.Models.Scim.ScimErrorKind.Uniqueness);

                    actionContext.Invoke(null, err);
                    return;
                }

                // The request is mapped to the SCIM group model and sent as JSON; the caller
                // receives the group the server returns.
                var group = JsonConvert.SerializeObject(Mapper.Map<SourceCode.Models.Scim.ScimGroup>(scimGroupRequest), _jsonSerializerSettings);
                var addedGroup = JsonConvert.DeserializeObject<SourceCode.Models.Scim.ScimGroup>(urm.CreateGroup(provInstId, group), _jsonSerializerSettings);
                var mappedGroup = Mapper.Map<ScimGroupResponse>(addedGroup);
                actionContext.Invoke(mappedGroup, null);
            }
            catch (Exception ex)
            {
                DevLog.Error(ex);
                actionContext.Invoke(null, GetScimErrorFromEx(ex));
            }
            finally
            {
                if (urm != null)
                {
                    ConnectionClass.Cleanup(urm);
                }
            }
        }

        /// <summary>
        /// Replace an existing group
        /// </summary>
        public void ReplaceGroup(string provInstId, string groupId, ScimReplaceGroupRequest scimReplaceGroupRequest, Action<ScimGroupResponse, ScimError> actionContext)
        {
            SourceCode.Security.UserRoleManager.Client.UserRoleManagerServer urm = Client.GetUrmClient(false);
            try
            {
                // Replace sends the full mapped group for the given id without a duplicate-name
                // check.
                var group = JsonConvert.SerializeObject(Mapper.Map<ScimGroup>(scimReplaceGroupRequest), _jsonSerializerSettings);
                var updatedGroup = JsonConvert.DeserializeObject<SourceCode.Models.Scim.ScimGroup>(urm.ReplaceGroup(provInstId, groupId, group), _jsonSerializerSettings);
                var mappedGroup = Mapper.Map<ScimGroupResponse>(updatedGroup);
                actionContext.Invoke(mappedGroup, null);
            }
            catch (Exception ex)
            {
                DevLog.Error(ex);
                actionContext.Invoke(null, GetScimErrorFromEx(ex));
            }
            finally
            {
                if (urm != null)
                {
                    ConnectionClass.Cleanup(urm);
                }
            }
        }

        /// <summary>
        /// Update an existing group's details
        /// </summary>
        public void UpdateGroup(string provInstId, string groupId, ScimGroupPatchRequest scimGroupPatchRequest, Action<ScimGroupResponse, ScimError> actionContext)
        {
            SourceCode.Security.UserRoleManager.Client.UserRoleManagerServer urm = Client.GetUrmClient(false);

            try
            {
                // The patch is mapped and sent as JSON; the server returns the whole updated group
                // for mapping.
                var patch = JsonConvert.SerializeObject(Mapper.Map<ScimGroupPatch>(scimGroupPatchRequest), _jsonSerializerSettings);
                var updatedGroup = JsonConvert.DeserializeObject<SourceCode.Models.Scim.ScimGroup>(urm.UpdateGroup(provInstId, groupId, patch), _jsonSerializerSettings);
                var mappedGroup = Mapper.Map<ScimGroupResponse>(updatedGroup);
                actionContext.Invoke(mappedGroup, null);
            }
            catch (Exception ex)
            {
                DevLog.Error(ex);
                actionContext.Invoke(null, GetScimErrorFromEx(ex));
            }
            finally
            {
                if (urm != null)
                {
                    ConnectionClass.Cleanup(urm);
                }
            }
        }

        /// <summary>
        /// Delete an existing group
        /// </summary>
        public void DeleteGroup(string provInstId, string groupId, Action<ScimError> actionContext)
        {
            SourceCode.Security.UserRoleManager.Client.UserRoleManagerServer urm = Client.GetUrmClient(false);

            try
            {
                // A successful delete invokes the callback with a null error.
                urm.DeleteGroup(provInstId, groupId);
                actionContext.Invoke(null);
            }
            catch (Exception ex)
            {
                DevLog.Error(ex);
                actionContext.Invoke(GetScimErrorFromEx(ex));
            }
            finally
            {
                if (urm != null)
                {
                    ConnectionClass.Cleanup(urm);
                }
            }
        }

        /// <summary>
        /// The two SCIM exception types are checked in order and carry their own status code and
        /// error kind through to the ScimError; any other exception becomes 500 with the
        /// ServerError kind and the exception's message. Each message passes through an
        /// ErrorResponse before use, so the text sent back is ErrorResponse.Message rather than the
        /// raw exception message.
        /// </summary>
        private ScimError GetScimErrorFromEx(Exception ex)
        {
            if (ex is SourceCode.Models.Scim.Exceptions.ScimRequestProcessingException specificScimResultException)
            {
                var serr = new ErrorResponse(Guid.Empty, Guid.Empty, Guid.Empty, specificScimResultException.Message);
                return new ScimError(specificScimResultException.StatusCode, serr.Message, specificScimResultException.ErrorKind);
            }
            if (ex is SourceCode.Models.Scim.Exceptions.ScimModelException specificScimModelException)
            {
                var serr = new ErrorResponse(Guid.Empty, Guid.Empty, Guid.Empty, specificScimModelException.Message);
                return new ScimError(specificScimModelException.StatusCode, serr.Message, specificScimModelException.ErrorKind);
            }

            return new ScimError(HttpStatusCode.InternalServerError, new ErrorResponse(Guid.Empty, Guid.Empty, Guid.Empty, ex.Message).Message, SourceCode.Models.Scim.ScimErrorKind.ServerError);
        }
    }
}
