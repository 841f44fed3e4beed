/*
 * Data-access contract for SCIM users and groups, extending IDataContext. Every member returns
 * void and reports its outcome by invoking the supplied callback, which ScimApiController reads
 * right after the call returns. User and group operations are keyed by provInstId plus, where
 * needed, a user or group id.
 */
using System.Net;
using SourceCode.Models.Scim;
using SourceCode.Models.Scim.RequestOptions;
using SourceCode.Web.Api.Common.DataContexts;
using SourceCode.Web.Api.Scim.Models;

namespace SourceCode.Web.Api.Scim.DataContext
{
    /// <summary>
    /// Common interface for architecture specific ways of dealing with scim environment
    /// data access.
    /// </summary>
    public interface IScimDataContext: IDataContext
    {
        /// <summary>
        /// The callback receives a validity flag, an error message and the HTTP status that
        /// ScimApiController uses for the error response when the flag is false.
        /// </summary>
        void ValidateUser(System.Action<bool, string, HttpStatusCode> actionContext);

        /// <summary>
        /// Listing takes request options and reports either a paged response or a ScimError through
        /// the callback.
        /// </summary>
        void GetUsers(string provInstId, ScimRequestOptions scimRequestOptions, System.Action<ScimPagedResponse<ScimUserResponse>, ScimError> actionContext);
        void GetUser(string provInstId, string userId, System.Action<ScimUserResponse, ScimError> actionContext);
        void CreateUser(string provInstId, ScimUserRequest scimUserRequest, System.Action<ScimUserResponse, ScimError> actionContext);
        void ReplaceUser(string provInstId, string userId, ScimReplaceUserRequest scimReplaceUserRequest, System.Action<ScimUserResponse, ScimError> actionContext);
        void UpdateUser(string provInstId, string userId, ScimUserPatchRequest scimUserPatchRequest, System.Action<ScimUserResponse, ScimError> actionContext);
        /// <summary>
        /// Deletes report only a ScimError, since there is no resource to return.
        /// </summary>
        void DeleteUser(string provInstId, string userId, System.Action<ScimError> actionContext);

        void GetGroups(string provInstId, ScimRequestOptions scimRequestOptions, System.Action<ScimPagedResponse<ScimGroupResponse>, ScimError> actionContext);
        void GetGroup(string provInstId, string groupId, System.Action<ScimGroupResponse, ScimError> actionContext);
        void CreateGroup(string provInstId, ScimGroupRequest scimGroupRequest, System.Action<ScimGroupResponse, ScimError> actionContext);
        void ReplaceGroup(string provInstId, string groupId, ScimReplaceGroupRequest scimReplaceGroupRequest, System.Action<ScimGroupResponse, ScimError> actionContext);
        void UpdateGroup(string provInstId, string groupId, ScimGroupPatchRequest scimGroupPatchRequest, System.Action<ScimGroupResponse, ScimError> actionContext);
        void DeleteGroup(string provInstId, string groupId, System.Action<ScimError> actionContext);
    }
}
