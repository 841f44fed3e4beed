/*
 * Describes the group service object's operations as sixteen Method definitions. Each definition
 * has a name, an operation type, a display label taken from Resources, and input and return
 * property lists drawn from the shared PropertyDefinitions set. Create is the single entry point:
 * it calls one private builder per operation and gathers the results into a list. The builders
 * share no state and read only static definitions and resources, so their call order has no effect
 * on what each one produces. Most operations that find a group by Title have a twin that finds it
 * by Id, and each twin has the same return list.
 */
using SourceCode.SmartObjects.Services.ServiceSDK.Objects;
using SourceCode.SmartObjects.Services.ServiceSDK.Types;
using SourceCode.SmartObjects.Services.SharePoint.Factories;
using SourceCode.SmartObjects.Services.SharePoint.Properties;
using SourceCode.SmartObjects.Services.SharePoint15.Common.Models.Definitions.Properties;
using SourceCode.SmartObjects.Services.SharePoint15.Common.Extensions.ServiceSDK;
using System.Collections.Generic;

namespace SourceCode.SmartObjects.Services.SharePoint.Operations.SPGroup.Builders
{
    /// <summary>
    /// Represents a builder used to create the methods of the group service object.
    /// </summary>
    internal class GroupServiceObjectMethodBuilder : IServiceObjectMethodBuilder<IList<Method>>
    {
        /// <summary>
        /// Builds a new list on every call, with one freshly constructed Method per builder, in the
        /// order written below; nothing is cached between calls. An operation exists only if its
        /// builder is listed here, so a new builder that is never added to this list never reaches
        /// callers.
        /// </summary>
        public IList<Method> Create()
        {
            // The collection initializer evaluates each builder call in turn. If any builder
            // throws, the whole Create call fails and returns no partial list.
            return new List<Method>
            {
                CreateGetGroupsMethod(),
                CreateCreateGroupMethod(),
                CreateGetGroupMethod(),
                CreateGetGroupByIdMethod(),
                CreateUpdateGroupMethod(),
                CreateUpdateGroupByIdMethod(),
                CreateDeleteGroupMethod(),
                CreateDeleteGroupByIdMethod(),
                CreateGetUsersForGroupMethod(),
                CreateGetMembersForGroupMethod(),
                CreateGetMembersForGroupByIdMethod(),
                CreateGetUsersForGroupByIdMethod(),
                CreateIsUserInAnyGroupMethod(),
                CreateGetGroupTitlesByIdsMethod(),
                CreateGetGroupsForSiteMethod(),
                CreateGetPrincipalsMethod()
            };
        }

        /// <summary>
        /// Builds the GetGroups Method.
        /// </summary>
        /// <returns>Method object for GetGroups</returns>
        private Method CreateGetGroupsMethod()
        {
            // The nested initializer MetaData = { DisplayName = ... } sets DisplayName on the
            // MetaData object the Method already holds; it does not assign a new one. It therefore
            // relies on the constructor having created MetaData, and a null MetaData would throw
            // here. Every builder below repeats this pattern.
            var method = new Method("GetGroups")
            {
                Type = MethodType.List,
                MetaData = { DisplayName = Resources.label_GetGroups }
            };

            // Input properties
            method.AddInputProperty(PropertyDefinitions.Title);
            // Together with Title, this list has fourteen inputs, and none of them gets the true
            // argument used by the single-group methods. The inputs include the CanCurrentUser
            // flags, OwnerTitle and PrincipalType, which the update methods do not accept as
            // inputs.
            method.AddInputProperty(PropertyDefinitions.Description);
            method.AddInputProperty(PropertyDefinitions.Id);
            method.AddInputProperty(PropertyDefinitions.Owner);
            method.AddInputProperty(PropertyDefinitions.AllowEditMembership);
            method.AddInputProperty(PropertyDefinitions.AllowRequestToJoin);
            method.AddInputProperty(PropertyDefinitions.AutoAcceptRequestToJoin);
            method.AddInputProperty(PropertyDefinitions.OnlyAllowViewMembership);
            method.AddInputProperty(PropertyDefinitions.RequestToJoinLeaveEmailSetting);
            method.AddInputProperty(PropertyDefinitions.CanCurrentUserEditMembership);
            method.AddInputProperty(PropertyDefinitions.CanCurrentUserManageGroup);
            method.AddInputProperty(PropertyDefinitions.CanCurrentUserViewMembership);
            method.AddInputProperty(PropertyDefinitions.OwnerTitle);
            method.AddInputProperty(PropertyDefinitions.PrincipalType);


            // Return Properties
            method.AddReturnProperty(PropertyDefinitions.InternalGroupId);
            // There are sixteen return properties here; InternalGroupId and Url are returned but
            // are not among the inputs. GetGroup, GetGroupById, UpdateGroup and UpdateGroupById
            // repeat this exact list in this order, so a change to the group's returned shape must
            // be made in all five builders.
            method.AddReturnProperty(PropertyDefinitions.Id);
            method.AddReturnProperty(PropertyDefinitions.Title);
            method.AddReturnProperty(PropertyDefinitions.Url);
            method.AddReturnProperty(PropertyDefinitions.Description);
            method.AddReturnProperty(PropertyDefinitions.Owner);
            method.AddReturnProperty(PropertyDefinitions.OwnerTitle);
            method.AddReturnProperty(PropertyDefinitions.AllowEditMembership);
            method.AddReturnProperty(PropertyDefinitions.AllowRequestToJoin);
            method.AddReturnProperty(PropertyDefinitions.AutoAcceptRequestToJoin);
            method.AddReturnProperty(PropertyDefinitions.CanCurrentUserManageGroup);
            method.AddReturnProperty(PropertyDefinitions.CanCurrentUserEditMembership);
            method.AddReturnProperty(PropertyDefinitions.CanCurrentUserViewMembership);
            method.AddReturnProperty(PropertyDefinitions.OnlyAllowViewMembership);
            method.AddReturnProperty(PropertyDefinitions.PrincipalType);
            method.AddReturnProperty(PropertyDefinitions.RequestToJoinLeaveEmailSetting);

            // The Method is returned fully configured; the caller only collects it into the list.
            return method;
        }

        /// <summary>
        /// Builds the CreateGroup Method.
        /// </summary>
        /// <returns>Method object for CreateGroup</returns>
        private Method CreateCreateGroupMethod()
        {
            // This Create-type operation takes only two inputs, Title and Description, the fewest
            // of the methods that write group data.
            var method = new Method("CreateGroup")
            {
                Type = MethodType.Create,
                MetaData = { DisplayName = Resources.label_CreateGroup }
            };


            // Input properties.
            method.AddInputProperty(PropertyDefinitions.Title, true);
            // Title, added just above, gets the true argument; Description is added without it.
            method.AddInputProperty(PropertyDefinitions.Description);

            // Return Properties
            method.AddReturnProperty(PropertyDefinitions.InternalGroupId);
            // Returns the first five entries of the full group return list: InternalGroupId, Id,
            // Title, Url and Description. None of the owner or membership settings appear in this
            // method's result.
            method.AddReturnProperty(PropertyDefinitions.Id);
            method.AddReturnProperty(PropertyDefinitions.Title);
            method.AddReturnProperty(PropertyDefinitions.Url);
            method.AddReturnProperty(PropertyDefinitions.Description);

            return method;
        }

        /// <summary>
        /// Builds the GetGroup Method.
        /// </summary>
        /// <returns>Method object for GetGroup</returns>
        private Method CreateGetGroupMethod()
        {
            // This Read-type lookup uses Title as its only input, passed with true, and returns
            // the full sixteen-property group shape.
            var method = new Method("GetGroup")
            {
                Type = MethodType.Read,
                MetaData = { DisplayName = Resources.label_GetGroup }
            };

            // Input properties.
            method.AddInputProperty(PropertyDefinitions.Title, true);

            // Return Properties
            method.AddReturnProperty(PropertyDefinitions.InternalGroupId);
            // Same sixteen return properties, in the same order, as GetGroups.
            method.AddReturnProperty(PropertyDefinitions.Id);
            method.AddReturnProperty(PropertyDefinitions.Title);
            method.AddReturnProperty(PropertyDefinitions.Url);
            method.AddReturnProperty(PropertyDefinitions.Description);
            method.AddReturnProperty(PropertyDefinitions.Owner);
            method.AddReturnProperty(PropertyDefinitions.OwnerTitle);
            method.AddReturnProperty(PropertyDefinitions.AllowEditMembership);
            method.AddReturnProperty(PropertyDefinitions.AllowRequestToJoin);
            method.AddReturnProperty(PropertyDefinitions.AutoAcceptRequestToJoin);
            method.AddReturnProperty(PropertyDefinitions.CanCurrentUserManageGroup);
            method.AddReturnProperty(PropertyDefinitions.CanCurrentUserEditMembership);
            method.AddReturnProperty(PropertyDefinitions.CanCurrentUserViewMembership);
            method.AddReturnProperty(PropertyDefinitions.OnlyAllowViewMembership);
            method.AddReturnProperty(PropertyDefinitions.PrincipalType);
            method.AddReturnProperty(PropertyDefinitions.RequestToJoinLeaveEmailSetting);

            return method;
        }

        /// <summary>
        /// Builds the GetGroupById Method.
        /// </summary>
        /// <returns>Method object for GetGroupById</returns>
        private Method CreateGetGroupByIdMethod()
        {
            // Counterpart of GetGroup that uses Id instead of Title. The two differ only in name,
            // display label and that one input.
            var method = new Method("GetGroupById")
            {
                Type = MethodType.Read,
                MetaData = { DisplayName = Resources.label_GetGroupById }
            };

            // Input properties.
            method.AddInputProperty(PropertyDefinitions.Id, true);

            // Return Properties
            method.AddReturnProperty(PropertyDefinitions.InternalGroupId);
            // The return list is identical to GetGroup's, so either lookup yields the same set of
            // properties.
            method.AddReturnProperty(PropertyDefinitions.Id);
            method.AddReturnProperty(PropertyDefinitions.Title);
            method.AddReturnProperty(PropertyDefinitions.Url);
            method.AddReturnProperty(PropertyDefinitions.Description);
            method.AddReturnProperty(PropertyDefinitions.Owner);
            method.AddReturnProperty(PropertyDefinitions.OwnerTitle);
            method.AddReturnProperty(PropertyDefinitions.AllowEditMembership);
            method.AddReturnProperty(PropertyDefinitions.AllowRequestToJoin);
            method.AddReturnProperty(PropertyDefinitions.AutoAcceptRequestToJoin);
            method.AddReturnProperty(PropertyDefinitions.CanCurrentUserManageGroup);
            method.AddReturnProperty(PropertyDefinitions.CanCurrentUserEditMembership);
            method.AddReturnProperty(PropertyDefinitions.CanCurrentUserViewMembership);
            method.AddReturnProperty(PropertyDefinitions.OnlyAllowViewMembership);
            method.AddReturnProperty(PropertyDefinitions.PrincipalType);
            method.AddReturnProperty(PropertyDefinitions.RequestToJoinLeaveEmailSetting);

            return method;
        }

        /// <summary>
        /// Builds the UpdateGroup Method.
        /// </summary>
        /// <returns>Method object for UpdateGroup.</returns>
        private Method CreateUpdateGroupMethod()
        {
            // This Update-type operation uses Title, passed with true, plus seven further inputs,
            // eight in all. The CanCurrentUser flags, OwnerTitle, PrincipalType, InternalGroupId
            // and Url are not inputs, so they are returned but cannot be supplied here.
            var method = new Method("UpdateGroup")
            {
                Type = MethodType.Update,
                MetaData = { DisplayName = Resources.label_UpdateGroup }
            };

            // Input properties.
            method.AddInputProperty(PropertyDefinitions.Title, true);
            method.AddInputProperty(PropertyDefinitions.Description);
            method.AddInputProperty(PropertyDefinitions.Owner);
            method.AddInputProperty(PropertyDefinitions.AllowEditMembership);
            method.AddInputProperty(PropertyDefinitions.AllowRequestToJoin);
            method.AddInputProperty(PropertyDefinitions.AutoAcceptRequestToJoin);
            method.AddInputProperty(PropertyDefinitions.OnlyAllowViewMembership);
            method.AddInputProperty(PropertyDefinitions.RequestToJoinLeaveEmailSetting);

            // Return Properties
            method.AddReturnProperty(PropertyDefinitions.InternalGroupId);
            // Returns the full group shape, the same list as GetGroups and GetGroup.
            method.AddReturnProperty(PropertyDefinitions.Id);
            method.AddReturnProperty(PropertyDefinitions.Title);
            method.AddReturnProperty(PropertyDefinitions.Url);
            method.AddReturnProperty(PropertyDefinitions.Description);
            method.AddReturnProperty(PropertyDefinitions.Owner);
            method.AddReturnProperty(PropertyDefinitions.OwnerTitle);
            method.AddReturnProperty(PropertyDefinitions.AllowEditMembership);
            method.AddReturnProperty(PropertyDefinitions.AllowRequestToJoin);
            method.AddReturnProperty(PropertyDefinitions.AutoAcceptRequestToJoin);
            method.AddReturnProperty(PropertyDefinitions.CanCurrentUserManageGroup);
            method.AddReturnProperty(PropertyDefinitions.CanCurrentUserEditMembership);
            method.AddReturnProperty(PropertyDefinitions.CanCurrentUserViewMembership);
            method.AddReturnProperty(PropertyDefinitions.OnlyAllowViewMembership);
            method.AddReturnProperty(PropertyDefinitions.PrincipalType);
            method.AddReturnProperty(PropertyDefinitions.RequestToJoinLeaveEmailSetting);

            return method;
        }

        /// <summary>
        /// Builds the UpdateGroupById Method.
        /// </summary>
        /// <returns>Method object for UpdateGroupById.</returns>
        private Method CreateUpdateGroupByIdMethod()
        {
            // By-Id twin of UpdateGroup. Id gets the true argument, and Title moves into the plain
            // inputs beside the same seven settings, giving nine inputs instead of eight.
            var method = new Method("UpdateGroupById")
            {
                Type = MethodType.Update,
                MetaData = { DisplayName = Resources.label_UpdateGroupById }
            };

            // Input properties.
            method.AddInputProperty(PropertyDefinitions.Id, true);
            // Title is added without true here, unlike in UpdateGroup, where it is the flagged
            // input.
            method.AddInputProperty(PropertyDefinitions.Title);
            method.AddInputProperty(PropertyDefinitions.Description);
            method.AddInputProperty(PropertyDefinitions.Owner);
            method.AddInputProperty(PropertyDefinitions.AllowEditMembership);
            method.AddInputProperty(PropertyDefinitions.AllowRequestToJoin);
            method.AddInputProperty(PropertyDefinitions.AutoAcceptRequestToJoin);
            method.AddInputProperty(PropertyDefinitions.OnlyAllowViewMembership);
            method.AddInputProperty(PropertyDefinitions.RequestToJoinLeaveEmailSetting);

            // Return Properties
            method.AddReturnProperty(PropertyDefinitions.InternalGroupId);
            // Same sixteen return properties as UpdateGroup, so both update variants report the
            // group in one shape.
            method.AddReturnProperty(PropertyDefinitions.Id);
            method.AddReturnProperty(PropertyDefinitions.Title);
            method.AddReturnProperty(PropertyDefinitions.Url);
            method.AddReturnProperty(PropertyDefinitions.Description);
            method.AddReturnProperty(PropertyDefinitions.Owner);
            method.AddReturnProperty(PropertyDefinitions.OwnerTitle);
            method.AddReturnProperty(PropertyDefinitions.AllowEditMembership);
            method.AddReturnProperty(PropertyDefinitions.AllowRequestToJoin);
            method.AddReturnProperty(PropertyDefinitions.AutoAcceptRequestToJoin);
            method.AddReturnProperty(PropertyDefinitions.CanCurrentUserManageGroup);
            method.AddReturnProperty(PropertyDefinitions.CanCurrentUserEditMembership);
            method.AddReturnProperty(PropertyDefinitions.CanCurrentUserViewMembership);
            method.AddReturnProperty(PropertyDefinitions.OnlyAllowViewMembership);
            method.AddReturnProperty(PropertyDefinitions.PrincipalType);
            method.AddReturnProperty(PropertyDefinitions.RequestToJoinLeaveEmailSetting);

            return method;
        }

        /// <summary>
        /// Builds the DeleteGroup Method.
        /// </summary>
        /// <returns>Method object for DeleteGroup.</returns>
        private Method CreateDeleteGroupMethod()
        {
            // This Delete-type operation has a single input, Title, passed with true. It declares
            // no return properties, so its result carries no group data.
            var method = new Method("DeleteGroup")
            {
                Type = MethodType.Delete,
                MetaData = { DisplayName = Resources.label_DeleteGroup }
            };

            // Input properties
            method.AddInputProperty(PropertyDefinitions.Title, true);

            // Nothing is added after the input, and the returned Method's return list stays empty.
            return method;
        }

        /// <summary>
        /// Builds the DeleteGroupById Method.
        /// </summary>
        /// <returns>Method object for DeleteGroupById.</returns>
        private Method CreateDeleteGroupByIdMethod()
        {
            // By-Id variant of DeleteGroup: Id, passed with true, is the only input, and again no
            // return properties are declared.
            var method = new Method("DeleteGroupById")
            {
                Type = MethodType.Delete,
                MetaData = { DisplayName = Resources.label_DeleteGroupById }
            };

            // Input properties
            method.AddInputProperty(PropertyDefinitions.Id, true);

            return method;
        }

        /// <summary>
        /// Builds the GetUsersForGroup Method.
        /// </summary>
        /// <returns>Method object for GetUsersForGroup.</returns>
        private Method CreateGetUsersForGroupMethod()
        {
            // This List-type operation covers the principals of a group chosen by Title, passed
            // with true. The five remaining inputs are the same properties it returns, so each
            // returned field also appears as an input.
            var method = new Method("GetUsersForGroup")
            {
                Type = MethodType.List,
                MetaData = { DisplayName = Resources.label_GetUsersForGroup }
            };

            // Input properties
            method.AddInputProperty(PropertyDefinitions.Title, true);
            // UserId, UserLogInName, UserEmail, UserTitle and PrincipalType are added without
            // true.
            method.AddInputProperty(PropertyDefinitions.UserId);
            method.AddInputProperty(PropertyDefinitions.UserLogInName);
            method.AddInputProperty(PropertyDefinitions.UserEmail);
            method.AddInputProperty(PropertyDefinitions.UserTitle);
            method.AddInputProperty(PropertyDefinitions.PrincipalType);

            // Return properties
            method.AddReturnProperty(PropertyDefinitions.UserId);
            // These five return properties are shared unchanged by GetMembersForGroup,
            // GetMembersForGroupById and GetUsersForGroupById.
            method.AddReturnProperty(PropertyDefinitions.UserLogInName);
            method.AddReturnProperty(PropertyDefinitions.UserEmail);
            method.AddReturnProperty(PropertyDefinitions.UserTitle);
            method.AddReturnProperty(PropertyDefinitions.PrincipalType);

            return method;
        }

        /// <summary>
        /// Builds the GetMembersForGroup Method.
        /// </summary>
        /// <returns>Method object for GetMembersForGroup.</returns>
        private Method CreateGetMembersForGroupMethod()
        {
            // Its property lists match GetUsersForGroup entry for entry; in this definition only
            // the method name and display label set the two apart.
            var method = new Method("GetMembersForGroup")
            {
                Type = MethodType.List,
                MetaData = { DisplayName = Resources.label_GetMembersForGroup }
            };

            // Input properties
            method.AddInputProperty(PropertyDefinitions.Title, true);
            method.AddInputProperty(PropertyDefinitions.UserId);
            method.AddInputProperty(PropertyDefinitions.UserLogInName);
            method.AddInputProperty(PropertyDefinitions.UserEmail);
            method.AddInputProperty(PropertyDefinitions.UserTitle);
            method.AddInputProperty(PropertyDefinitions.PrincipalType);

            // Return properties
            method.AddReturnProperty(PropertyDefinitions.UserId);
            method.AddReturnProperty(PropertyDefinitions.UserLogInName);
            method.AddReturnProperty(PropertyDefinitions.UserEmail);
            method.AddReturnProperty(PropertyDefinitions.UserTitle);
            method.AddReturnProperty(PropertyDefinitions.PrincipalType);

            return method;
        }

        /// <summary>
        /// Builds the GetMembersForGroupById Method.
        /// </summary>
        /// <returns>Method object for GetMembersForGroupById.</returns>
        private Method CreateGetMembersForGroupByIdMethod()
        {
            // By-Id form of GetMembersForGroup: Id, passed with true, replaces Title as the first
            // input, and the other five inputs and all five returns are unchanged.
            var method = new Method("GetMembersForGroupById")
            {
                Type = MethodType.List,
                MetaData = { DisplayName = Resources.label_GetMembersForGroupById }
            };

            // Input properties
            method.AddInputProperty(PropertyDefinitions.Id, true);
            method.AddInputProperty(PropertyDefinitions.UserId);
            method.AddInputProperty(PropertyDefinitions.UserLogInName);
            method.AddInputProperty(PropertyDefinitions.UserEmail);
            method.AddInputProperty(PropertyDefinitions.UserTitle);
            method.AddInputProperty(PropertyDefinitions.PrincipalType);

            // Return properties
            method.AddReturnProperty(PropertyDefinitions.UserId);
            method.AddReturnProperty(PropertyDefinitions.UserLogInName);
            method.AddReturnProperty(PropertyDefinitions.UserEmail);
            method.AddReturnProperty(PropertyDefinitions.UserTitle);
            method.AddReturnProperty(PropertyDefinitions.PrincipalType);

            return method;
        }

        /// <summary>
        /// Builds the GetUsersForGroupById Method.
        /// </summary>
        /// <returns>Method object for GetUsersForGroupById.</returns>
        private Method CreateGetUsersForGroupByIdMethod()
        {
            // By-Id form of GetUsersForGroup, built the same way as GetMembersForGroupById apart
            // from its name and label.
            var method = new Method("GetUsersForGroupById")
            {
                Type = MethodType.List,
                MetaData = { DisplayName = Resources.label_GetUsersForGroupById }
            };

            // Input properties
            method.AddInputProperty(PropertyDefinitions.Id, true);
            method.AddInputProperty(PropertyDefinitions.UserId);
            method.AddInputProperty(PropertyDefinitions.UserLogInName);
            method.AddInputProperty(PropertyDefinitions.UserEmail);
            method.AddInputProperty(PropertyDefinitions.UserTitle);
            method.AddInputProperty(PropertyDefinitions.PrincipalType);

            // Return properties
            method.AddReturnProperty(PropertyDefinitions.UserId);
            method.AddReturnProperty(PropertyDefinitions.UserLogInName);
            method.AddReturnProperty(PropertyDefinitions.UserEmail);
            method.AddReturnProperty(PropertyDefinitions.UserTitle);
            method.AddReturnProperty(PropertyDefinitions.PrincipalType);

            return method;
        }

        /// <summary>
        /// Builds a Read-type method that takes a login name and a set of group ids and returns a
        /// single InGroup value.
        /// </summary>
        private Method CreateIsUserInAnyGroupMethod()
        {
            // The string given to the constructor, IsUserInAnyOneGroup, is the method's name; the
            // display text comes from the label_IsUserInAnyOneGroupDesc resource.
            var method = new Method("IsUserInAnyOneGroup")
            {
                Type = MethodType.Read,
                MetaData = { DisplayName = Resources.label_IsUserInAnyOneGroupDesc }
            };

            // Input properties
            method.AddInputProperty(PropertyDefinitions.SubSiteRelativeUrl);
            // GroupIds and UserLogInName both get the true argument; SubSiteRelativeUrl, added
            // just above, does not.
            method.AddInputProperty(PropertyDefinitions.GroupIds, true);
            method.AddInputProperty(PropertyDefinitions.UserLogInName, true);

            // Return Properties
            method.AddReturnProperty(PropertyDefinitions.InGroup);

            // InGroup is the only return property, so this Read method reports no group fields,
            // unlike GetGroup and GetGroupById.
            return method;
        }

        /// <summary>
        /// Builds a List-type method that takes GroupIds and an optional-looking SubSiteRelativeUrl
        /// input and returns only Title.
        /// </summary>
        private Method CreateGetGroupTitlesByIdsMethod()
        {
            // The constructor name is GetGroupTitlesForIds, which is the name the Method carries,
            // while the display text comes from label_GetGroupTitlesByIds.
            var method = new Method("GetGroupTitlesForIds")
            {
                Type = MethodType.List,
                MetaData = { DisplayName = Resources.label_GetGroupTitlesByIds }
            };

            // Input properties
            method.AddInputProperty(PropertyDefinitions.SubSiteRelativeUrl);
            // GroupIds is the one input passed with true, as in IsUserInAnyOneGroup; the two
            // methods share both inputs but return different properties.
            method.AddInputProperty(PropertyDefinitions.GroupIds, true);

            // Return Properties
            method.AddReturnProperty(PropertyDefinitions.Title);

            return method;
        }

        /// <summary>
        /// Builds a List-type method that takes SubSiteRelativeUrl alone, without true, and returns
        /// only Title. GetGroups returns sixteen properties but has no SubSiteRelativeUrl input.
        /// </summary>
        private Method CreateGetGroupsForSiteMethod()
        {
            // The display label comes from label_GetGroupForSite, while the method name is
            // GetGroupsForSite.
            var method = new Method("GetGroupsForSite")
            {
                Type = MethodType.List,
                MetaData = { DisplayName = Resources.label_GetGroupForSite }
            };

            // Input properties
            method.AddInputProperty(PropertyDefinitions.SubSiteRelativeUrl);

            // Return Properties
            method.AddReturnProperty(PropertyDefinitions.Title);

            return method;
        }

        /// <summary>
        /// Builds a List-type method whose only input is Id, added without true. It returns Id,
        /// Name, GroupDisplayName and PrincipalType.
        /// </summary>
        private Method CreateGetPrincipalsMethod()
        {
            // Listed last in Create, so it is the final element of the returned list.
            var method = new Method("GetPrincipals")
            {
                Type = MethodType.List,
                MetaData = { DisplayName = Resources.label_GetPrincipals }
            };

            // Input properties
            method.AddInputProperty(PropertyDefinitions.Id);

            // Return Properties
            method.AddReturnProperty(PropertyDefinitions.Id);
            // Name and GroupDisplayName are returned by no other method in this builder; Id and
            // PrincipalType also appear in the group and user lists above.
            method.AddReturnProperty(PropertyDefinitions.Name);
            method.AddReturnProperty(PropertyDefinitions.GroupDisplayName);
            method.AddReturnProperty(PropertyDefinitions.PrincipalType);

            // Like every builder here, it returns a new Method, so repeated Create calls never
            // share Method instances.
            return method;
        }
    }
}
