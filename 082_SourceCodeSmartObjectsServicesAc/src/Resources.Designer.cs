namespace SourceCode.SmartObjects.Services.ActiveDirectoryAccountManagement {
    using System;

    /// <summary>
    ///   A strongly-typed resource class, for looking up localized strings, etc.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "17.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class Resources {

        private static global::System.Resources.ResourceManager resourceMan;

        private static global::System.Globalization.CultureInfo resourceCulture;

        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal Resources() {
        }

        /// <summary>
        ///   Returns the cached ResourceManager instance used by this class.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("SourceCode.SmartObjects.Services.ActiveDirectoryAccountManagement.Resources", typeof(Resources).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }

        /// <summary>
        ///   Overrides the current thread's CurrentUICulture property for all
        ///   resource lookups using this strongly typed resource class.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Adds users or groups to a group..
        /// </summary>
        internal static string AddMembersToGroupMethodDescription {
            get {
                return ResourceManager.GetString("AddMembersToGroupMethodDescription", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to AddMembers.
        /// </summary>
        internal static string AddMembersToGroupMethodName {
            get {
                return ResourceManager.GetString("AddMembersToGroupMethodName", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Adds the user to groups..
        /// </summary>
        internal static string AddUserToGroupsMethodDescription {
            get {
                return ResourceManager.GetString("AddUserToGroupsMethodDescription", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to AddToGroups.
        /// </summary>
        internal static string AddUserToGroupsMethodName {
            get {
                return ResourceManager.GetString("AddUserToGroupsMethodName", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Creates a group..
        /// </summary>
        internal static string CreateGroupMethodDescription {
            get {
                return ResourceManager.GetString("CreateGroupMethodDescription", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Create.
        /// </summary>
        internal static string CreateGroupMethodName {
            get {
                return ResourceManager.GetString("CreateGroupMethodName", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Creates a user account..
        /// </summary>
        internal static string CreateUserMethodDescription {
            get {
                return ResourceManager.GetString("CreateUserMethodDescription", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Create.
        /// </summary>
        internal static string CreateUserMethodName {
            get {
                return ResourceManager.GetString("CreateUserMethodName", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Disables a user account..
        /// </summary>
        internal static string DisableUserMethodDescription {
            get {
                return ResourceManager.GetString("DisableUserMethodDescription", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Disable.
        /// </summary>
        internal static string DisableUserMethodName {
            get {
                return ResourceManager.GetString("DisableUserMethodName", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to The DefaultDomain setting needs a domain and its suffix, such as DOMAIN1.COM..
        /// </summary>
        internal static string DomainSuffixExc {
            get {
                return ResourceManager.GetString("DomainSuffixExc", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Creates, updates and removes Active Directory groups and their members..
        /// </summary>
        internal static string GroupDesc {
            get {
                return ResourceManager.GetString("GroupDesc", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to AD Groups.
        /// </summary>
        internal static string GroupDisplayName {
            get {
                return ResourceManager.GetString("GroupDisplayName", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to ADGroups.
        /// </summary>
        internal static string GroupSO {
            get {
                return ResourceManager.GetString("GroupSO", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to The DefaultDomain setting is missing from the service instance..
        /// </summary>
        internal static string LDAPSetExc {
            get {
                return ResourceManager.GetString("LDAPSetExc", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Removes a group..
        /// </summary>
        internal static string RemoveGroupMethodDescription {
            get {
                return ResourceManager.GetString("RemoveGroupMethodDescription", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Remove.
        /// </summary>
        internal static string RemoveGroupMethodName {
            get {
                return ResourceManager.GetString("RemoveGroupMethodName", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Removes users or groups from a group..
        /// </summary>
        internal static string RemoveMembersFromGroupMethodDescription {
            get {
                return ResourceManager.GetString("RemoveMembersFromGroupMethodDescription", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to RemoveMembers.
        /// </summary>
        internal static string RemoveMembersFromGroupMethodName {
            get {
                return ResourceManager.GetString("RemoveMembersFromGroupMethodName", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Removes the user from all of its groups..
        /// </summary>
        internal static string RemoveUserFromAllGroupsMethodDescription {
            get {
                return ResourceManager.GetString("RemoveUserFromAllGroupsMethodDescription", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to RemoveFromAllGroups.
        /// </summary>
        internal static string RemoveUserFromAllGroupsMethodName {
            get {
                return ResourceManager.GetString("RemoveUserFromAllGroupsMethodName", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Removes the user from groups..
        /// </summary>
        internal static string RemoveUserFromGroupsMethodDescription {
            get {
                return ResourceManager.GetString("RemoveUserFromGroupsMethodDescription", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to RemoveFromGroups.
        /// </summary>
        internal static string RemoveUserFromGroupsMethodName {
            get {
                return ResourceManager.GetString("RemoveUserFromGroupsMethodName", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Creates and maintains Active Directory user accounts and groups..
        /// </summary>
        internal static string ServiceDescription {
            get {
                return ResourceManager.GetString("ServiceDescription", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Active Directory Account Management.
        /// </summary>
        internal static string ServiceDisplayName {
            get {
                return ResourceManager.GetString("ServiceDisplayName", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to ActiveDirectoryAccountManagement.
        /// </summary>
        internal static string ServiceName {
            get {
                return ResourceManager.GetString("ServiceName", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Updates a group..
        /// </summary>
        internal static string UpdateGroupMethodDescription {
            get {
                return ResourceManager.GetString("UpdateGroupMethodDescription", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Update.
        /// </summary>
        internal static string UpdateGroupMethodName {
            get {
                return ResourceManager.GetString("UpdateGroupMethodName", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Updates a user account..
        /// </summary>
        internal static string UpdateUserMethodDescription {
            get {
                return ResourceManager.GetString("UpdateUserMethodDescription", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Update.
        /// </summary>
        internal static string UpdateUserMethodName {
            get {
                return ResourceManager.GetString("UpdateUserMethodName", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Creates, updates and disables Active Directory user accounts and their group memberships..
        /// </summary>
        internal static string UserDesc {
            get {
                return ResourceManager.GetString("UserDesc", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to AD User.
        /// </summary>
        internal static string UserDisplayName {
            get {
                return ResourceManager.GetString("UserDisplayName", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to ADUser.
        /// </summary>
        internal static string UserSO {
            get {
                return ResourceManager.GetString("UserSO", resourceCulture);
            }
        }
    }
}
