/*
 * TwoUserManager is a minimal user manager that K2UMProvider loads by the assembly and type named
 * in its init data. Only FindSecurityUsers returns data: ann then bob, whatever the arguments.
 * Every other lookup returns null or an empty list. The test initialises sign-in, then roles, then
 * sign-in again, and checks that a group's users can still be read by index starting at 0.
 */
using System.Collections;
using System.Collections.Generic;
using SourceCode.Hosting.Server.Interfaces;
using SourceCode.K2UMI;
using Xunit;

namespace SourceCode.Security.Providers.Tests
{
    /// <summary>
    /// A user manager that the provider loads by the type name of its label's init data: every
    /// group holds ann and bob.
    /// </summary>
    public sealed class TwoUserManager : IK2UserManager
    {
        /// <summary>
        /// Gives List&lt;IK2User&gt; the IK2Users interface, so the users can be returned in the
        /// order they were added.
        /// </summary>
        private sealed class Users : List<IK2User>, IK2Users { }

        private sealed class User : IK2User
        {
            public string Name { get; set; }
            public string Description { get; set; }
            public string Email { get; set; }
            public string Manager { get; set; }
            /// <summary>
            /// Each read returns a new empty list.
            /// </summary>
            public ArrayList ManagedUsers => new ArrayList();
        }

        public void Init(string connectionString) { }
        public string Login(string conString) => null;
        public IK2Groups FindSecurityGroups(string user, string name, string description) => null;
        /// <summary>
        /// All filter arguments are ignored, so any group, including "K2:Sales", yields these two
        /// users.
        /// </summary>
        public IK2Users FindSecurityUsers(string group, string name, string description, string email, string manager) => new Users { new User { Name = "ann" }, new User { Name = "bob" } };
        public IK2Group GetGroup(string name) => null;
        public IK2User GetUser(string name) => null;
        public ArrayList ResolveQueue(string data) => new ArrayList();
    }

    public class UserManagerProviderTests
    {
        [Fact]
        public void UserManagerProvider_InitialisedForSignInFirst_FindsAGroupsUsersFromIndexZero()
        {
            // Naming the test assembly and this class makes the provider instantiate
            // TwoUserManager. The init element is empty because its Init does nothing.
            const string init = "<init /><implementation assembly=\"SourceCode.Security.Providers.Tests\" type=\"SourceCode.Security.Providers.Tests.TwoUserManager\" />";
            IRoleProvider provider = SecurityProviderTests.UserManagerProvider("<roleprovider>" + init + "</roleprovider>", "<AuthInit>" + init + "</AuthInit>");

            // Sign-in is set up first, then roles, then sign-in again as a reload of the label does.
            ((IAuthenticationProvider)provider).Init("K2", null);
            provider.Init("K2", null);
            ((IAuthenticationProvider)provider).Init("K2", null);

            // All four user properties are passed with null values. The users must come back at
            // index 0 and 1 in the order ann, bob.
            IUserCollection users = provider.FindUsers("K2:Sales", new Dictionary<string, object> { { "Name", null }, { "Description", null }, { "Email", null }, { "Manager", null } });
            Assert.Equal(new[] { "ann", "bob" }, new[] { users[0].UserName, users[1].UserName });
        }
    }
}
