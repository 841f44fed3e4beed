/*
 * Exposes a workflow client User as IUser, forwarding each profile field and the managed group and
 * user lists on every read.
 */
using SourceCode.Web.Api.Workflow.Interfaces;
using SourceCode.Workflow.Client;

namespace SourceCode.Web.Api.Workflow.Wrappers
{
    public class UserWrapper : IUser
    {
        /// <summary>
        /// Private, so the only way to set it is the constructor that takes a User.
        /// </summary>
        private User User { get; set; }

        /// <summary>
        /// Leaves User null, so reading any property throws NullReferenceException.
        /// </summary>
        public UserWrapper()
        {
        }

        public UserWrapper(User usr) => User = usr;

        public string Description => User.Description;
        public string DisplayName => User.DisplayName;
        public string Email => User.Email;
        public string FQN => User.FQN;
        public GroupList ManagedGroups => User.ManagedGroups;
        public UserList ManagedUsers => User.ManagedUsers;
        public string Manager => User.Manager;
        public string Name => User.Name;
        public string UserLabel => User.UserLabel;
    }
}
