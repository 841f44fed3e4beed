using System.Collections.Generic;
using SourceCode.Sync.Providers.SP.Config;

namespace SourceCode.Sync.Providers.SP.Entities
{
    /// <summary>
    /// Entity model for SPGroup.
    /// </summary>
    public sealed class SpGroup : ISpIdentity
    {
        /// <summary>
        /// Sets value for Group Id.
        /// </summary>
        internal int Id { get; set; }

        /// <summary>
        /// Sets or gets login name of the spgroup.
        /// </summary>
        internal string LoginName { get; set; }

        /// <summary>
        /// Sets value for Title.
        /// </summary>
        internal string Title { get; set; }

        /// <summary>
        /// Sets or gets value for isHiddenInUI property.
        /// </summary>
        internal string IsHiddenInUI { get; set; }

        /// <summary>
        /// Sets or gets value for principalType property.
        /// </summary>
        internal string PrincipalType { get; set; }

        /// <summary>
        /// Sets or gets value for AllowMembersEditMembership property.
        /// </summary>
        internal bool? AllowMembersEditMembership { get; set; }

        /// <summary>
        /// Sets or gets value for AllowRequestToJoinLeave property.
        /// </summary>
        internal bool? AllowRequestToJoinLeave { get; set; }

        /// <summary>
        /// Sets or gets value for AutoAcceptRequestToJoinLeave property.
        /// </summary>
        internal bool? AutoAcceptRequestToJoinLeave { get; set; }

        /// <summary>
        /// Sets or gets value for OnlyAllowMembersViewMembership property.
        /// </summary>
        internal bool? OnlyAllowMembersViewMembership { get; set; }

        /// <summary>
        /// Sets or gets value for OwnerTitle property.
        /// </summary>
        internal string OwnerTitle { get; set; }

        /// <summary>
        /// Sets or gets value for RequestToJoinLeaveMailSetting property.
        /// </summary>
        internal string RequestToJoinLeaveMailSetting { get; set; }

        /// <summary>
        /// Sets value for Group Description.
        /// </summary>
        internal string Description { get; set; }

        /// <summary>
        /// Sets value for Group Users.
        /// </summary>
        internal IEnumerable<SpUser> Users { get; set; }

        /// <summary>
        /// Default constructor
        /// </summary>
        internal SpGroup()
        {
        }

        /// <summary>
        /// Initializes a new instance of SPGroup Class.
        /// </summary>
        /// <param name="id">Group Id.</param>
        /// <param name="loginName">Group login name.</param>
        /// <param name="title">Group title.</param>
        /// <param name="users">Users in the group.</param>
        internal SpGroup(int id, string loginName, string title, IEnumerable<SpUser> users)
        {
            // Only the identity fields and users are set here. Every other property, including the
            // nullable flags, stays null until the JSON parser fills it.
            this.Id = id;
            this.LoginName = loginName;
            this.Title = title;
            this.Users = users;
        }
    }
}
