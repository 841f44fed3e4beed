using System;

namespace SourceCode.Hosting.Server.Interfaces
{
    /// <summary>
    /// Controls the resolved identity results, and setting the optional
    /// resolve match delegate.
    /// NOTE: Update the ResolvedIdentityResultFlags if this is updated
    /// </summary>
    [Flags]
    public enum IdentityResolveOptions : int
    {
        /// <summary>
        /// Resolve identities.
        /// </summary>
        Identity = 1,
        /// <summary>
        /// Resolve containers.
        /// NOTE: This only applies if using UseSearchTokenResolution.
        /// </summary>
        Containers = 2,
        /// <summary>
        /// Resolve members for containers, and member of for member objects.
        /// </summary>
        Members = 4,
        /// <summary>
        /// Only return results that have already been resolved, and fully expanded.
        /// <para>If any object/container node has been resolved before, and was
        /// NOT fully expanded, then the call will stop at that node, and
        /// will return any partially resolved results (if remote)
        /// or will return the fully resolved identity (if on the local
        /// machine).</para>
        /// <para>This is a high performance option, but may return
        /// partially resolved results, when remote.</para>
        /// <para>If a resolved group contained a resolved user, but, the
        /// user was added to the cache before the group, and the group didn't
        /// fully expand, the second attempt to resolve the user will not
        /// fully resolve, since the group has already been marked as partially
        /// resolved.</para>
        /// <para>NOTE: This option also applies to containers in the recursive
        /// cache.</para>
        /// </summary>
        OnlyPreviouslyResolvedSections = 8,
        /// <summary>
        /// The resolve call will wait for AD to return all relevant results,
        /// before returning, if calling on the local machine.
        /// This is typically slow, and not required if you call the instance method.
        /// </summary>
        WaitForUpdatedResults = 64,
        /// <summary>
        /// Indicates that we will traverse the tree.
        /// </summary>
        Recursive = 128,
        RequestSelf = Identity,
        ExpandExpiredOnly = OnlyPreviouslyResolvedSections,
        IgnoreCache = WaitForUpdatedResults,
        Recurse = Recursive
    }

    /// <summary>
    /// Options for searching for identities.
    /// </summary>
    [Flags]
    public enum IdentitySearchOptions : int
    {
        /// <summary>
        /// No other options are needed.
        /// </summary>
        None = 0,
        /// <summary>
        /// Deep search option for container nodes.
        /// </summary>
        Recursive = 1,
        /// <summary>
        /// Include User objects.
        /// </summary>
        Users = 2,
        /// <summary>
        /// Include Group objects.
        /// </summary>
        Groups = 4,
        /// <summary>
        /// Include Role objects.
        /// </summary>
        Roles = 8,
        /// <summary>
        /// Option to not filter out disabled users and groups.
        /// </summary>
        IncludeDisabledIdentities = 16,
        /// <summary>
        /// Only search the cached data - no on-demand users and groups.
        /// </summary>
        CachedOnly = 32,
        /// <summary>
        /// The resolve call will wait for AD to return all relevant results,
        /// before returning. This is typically slow, and not required if you call the instance method.
        /// </summary>
        WaitForUpdatedResults = 64,
        ReleaseLockOnDisabledIdentity = 128,
        Default = None,
        // Disabled identities are left out unless IncludeDisabledIdentities is given.
        EnabledOnly = None,
        IncludeUsers = Users,
        IncludeGroups = Groups,
        IncludeRoles = Roles,
        RetrieveAssociatedUsersOnly = Users,
        RetrieveAssociatedGroupsOnly = Groups,
        RetrieveAssociatedRolesOnly = Roles,
        IncludeDisabled = IncludeDisabledIdentities,
        UseCacheOnly = CachedOnly,
        IgnoreCache = WaitForUpdatedResults,
        // Every user beneath a group, through its nested groups.
        AllRecursiveUsers = Recursive | Users,
        // Names of the older identity API: members and groups are always searched in depth here,
        // searches always match the given properties, and results come in no set order.
        RecursiveMembers = Recursive,
        RecursiveGroups = Recursive,
        PropertiesFilter = None,
        // Names of the management broker: searches match the given properties, enabled identities
        // are the default, members are searched in depth, and no option limits the provider.
        Exact = None,
        IncludeEnabled = None,
        IncludeMembers = Recursive,
        IncludeNestedMembers = Recursive,
        IncludeIgnoreProviderName = None,
        // Names of the feature settings broker: users only, disabled identities left out (the default).
        FindUsers = Users,
        FilterDisabled = None,
        Ascending = None,
        Descending = None
    }

    /// <summary>
    /// Impersonation is used to tell CALRELIO server if the impersonation is controlled by the teilnehmer or the CALRELIO server.
    /// One Would Use This Via the ClientConnection Connection Set Impersonate <see cref="SourceCode.Hosting.Client.BaseAPI.SCConnection.ImpersonateUserEx(string,SourceCode.Hosting.Server.Interfaces.ImpersonationType)"/>
    /// </summary>
    public enum ImpersonationType : ushort
    {
        /// <summary>
        /// Teilnehmer User Defined Impersonation - ie IIdentityImpersonation, SetImpersonate, VB6 and most Certainly Designer.
        /// </summary>
        UserRequested = 1,
        /// <summary>
        /// CALRELIO Sever Control and Definsition of Behaviours - i.e. Disptaching pegotiations. 
        /// </summary>
        PassThrough = 2,
        /// <summary>
        /// The server impersonates a domain user by name on an integrated session, as a service broker does for a SmartObject's caller.
        /// </summary>
        Domain = 3
    }

    /// <summary>
    /// Defines the various types of Service Events used within CALRELIO Services.
    /// </summary>
    public enum LicenseServiceEvents : int
    {
        /// <summary>
        /// Raised when a User is added to the Form User Collection
        /// </summary>
        FormUserAdded = 0,
        /// <summary>
        /// Raised when a User is added to the Licensed User Collection
        /// </summary>
        LicensedUserAdded = 1,
        /// <summary>
        /// Raised when a User moves from the Form to Licensed
        /// </summary>
        UserChangedToLicensedUser = 2,
        /// <summary>
        /// Raised when a User is Removed Completely from the System as Licensed or Form User.
        /// </summary>
        UserRemoved = 3,
        Insert = 4,
        Update = 5,
        Delete = 6,
        Logon = 7,
    }

    /// <summary>
    /// Defines the License Type that a Client has been Assigned.
    /// </summary>
    public enum LicensedUserType : int
    {
        /// <summary>
        /// Indicates that a User has been added to the Licensed Users
        /// </summary>
        Licensed = 0,
        /// <summary>
        /// Indicates that a User has been added to the License Form
        /// </summary>
        Form = 1,
        Named = 2,
        Concurrent = 3
    }

    /// <summary>
    /// Used to differentiate between IIdentity Object Types.
    /// </summary>
    public enum MemberType : int
    {
        /// <summary>
        /// Not Defined.
        /// </summary>
        Unknown = 0,
        /// <summary>
        /// A Human being
        /// </summary>
        User = 1,
        /// <summary>
        /// A Group of Users.
        /// </summary>
        Group = 2
    }

    /// <summary>
    /// Defines the signature of an event in the events enumeration
    /// </summary>
    /// <param name="eventID">The ID of the raised event.</param>
    /// <param name="eventObj">Any events object that were passed back to the license manager service.</param>
    public delegate void ServiceEvent(int eventID, object eventObj);
}
