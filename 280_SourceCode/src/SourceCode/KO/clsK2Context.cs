/*
 * Defines remotable objects (MarshalByRefObject) for the workflow server. A context object holds a
 * process instance, an activity instance and a writable SucceedingRule flag that starts as true.
 * User fetches identity details, managed users and groups, and merged rights from K2Server's
 * identity and security services on first use, then caches them. ActivityInstances keeps activity
 * instances keyed by id, with a second index by activity name. User and ActivityInstances write
 * themselves to an ArchiveX in a fixed order that depends on the archive Version, so their Load
 * methods must read fields back in that same order. Each of the three remotable classes returns
 * null from InitializeLifetimeService unless K2Server.m_MakeUseOfLeases is set, and its Dispose
 * disconnects it from remoting.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IdentityModel.Tokens;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;
using System.Runtime.Remoting;
using System.Runtime.Serialization;
using SourceCode.Hosting.Server.Interfaces;
using SourceCode.Workflow.Runtime;

/// <summary>
/// BootstrapContext subclass whose only member forwards the serialization constructor to the base,
/// so a BootstrapContext can be rebuilt from a SerializationInfo through this type.
/// </summary>
internal class CustomBootstrapContext : BootstrapContext
{
    public CustomBootstrapContext(SerializationInfo serializationInfo, StreamingContext streamingContext)
      : base(serializationInfo, streamingContext)
    {
    }

}

namespace SourceCode.KO
{
    /// <summary>
    /// Remotable holder of a process instance, an activity instance and a boolean result; callers
    /// read the instances and may set SucceedingRule, which the constructor sets to true.
    /// </summary>
    public class SucceedingRuleContext : MarshalByRefObject, IDisposable
    {
        #region "Members"
        internal ProcessInstance m_ProcInst;
        internal ActivityInstance m_ActInst;
        internal bool m_SucRule;
        #endregion

        public ProcessInstance ProcessInstance
        {
            get
            {
                return m_ProcInst;
            }
        }

        public ActivityInstance ActivityInstance
        {
            get
            {
                return m_ActInst;
            }
        }

        public bool SucceedingRule
        {
            // MarshalAs U1 makes the bool cross interop boundaries as a single byte, on both the
            // getter's return and the setter's parameter.
            [return: MarshalAs(UnmanagedType.U1)]
            get
            {
                return m_SucRule;
            }
            [param: MarshalAs(UnmanagedType.U1)]
            set
            {
                m_SucRule = value;
            }
        }

        /// <summary>
        /// Reaches through the process instance to its process's string table, so it throws
        /// NullReferenceException once Dispose has cleared m_ProcInst.
        /// </summary>
        public StringTable StringTable
        {
            get
            {
                return m_ProcInst.m_Process.m_StringTable;
            }
        }

        /// <summary>
        /// Returning null gives the remoting object an unlimited lease, so it lives until it is
        /// disconnected; with m_MakeUseOfLeases set, the base class's default lease applies
        /// instead.
        /// </summary>
        public override object InitializeLifetimeService()
        {
            if (K2Server.m_MakeUseOfLeases)
            {
                return base.InitializeLifetimeService();
            }
            return null;
        }

        #region "Constructor"
        /// <summary>
        /// Internal, so only server code creates these contexts; the result flag starts as true.
        /// </summary>
        internal SucceedingRuleContext(ProcessInstance ProcInst, ActivityInstance ActInst)
        {
            this.m_ProcInst = ProcInst;
            this.m_ActInst = ActInst;
            this.m_SucRule = true;
        }
        #endregion

        private void DisposeManaged()
        {
            this.ReleaseResources();
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Drops the references to both instances without disposing them, then disconnects this
        /// object from remoting so remote proxies can no longer reach it.
        /// </summary>
        private void ReleaseResources()
        {
            if (this.m_ProcInst != null)
            {
                this.m_ProcInst = null;
            }
            if (this.m_ActInst != null)
            {
                this.m_ActInst = null;
            }
            RemotingServices.Disconnect(this);
        }

        /// <summary>
        /// Both branches end in ReleaseResources; the disposing branch also suppresses
        /// finalization.
        /// </summary>
        [HandleProcessCorruptedStateExceptions]
        protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
        {
            if (disposing)
            {
                this.DisposeManaged();
            }
            else
            {
                this.ReleaseResources();
            }
        }

        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }
    }

    /// <summary>
    /// A user or group identity known by name and FQN. Descriptive fields, managed users and
    /// groups, and rights are fetched from K2Server's services when first needed, then cached
    /// behind m_Loaded, m_LoadedUsers, m_LoadedGroups and m_RightsList.
    /// </summary>
    public class User : MarshalByRefObject, IDisposable
    {
        #region "Members"
        /// <summary>
        /// Set before the details are fetched, so a failed lookup is not retried.
        /// </summary>
        internal bool m_Loaded;
        /// <summary>
        /// m_LoadedGroups and m_LoadedUsers mark a managed list as filled or deliberately left
        /// empty; they stop LoadGroups and LoadUsers from querying again and decide whether Save
        /// writes the list or a 0 count.
        /// </summary>
        internal bool m_LoadedGroups;
        internal bool m_LoadedUsers;
        internal string m_Name;
        internal string m_FQN;
        internal string m_Description;
        internal string m_Email;
        internal string m_Manager;
        internal string m_Label;
        /// <summary>
        /// Cache for GetAllRights; null means the rights have not been computed yet.
        /// </summary>
        internal RightsList m_RightsList;
        internal string m_DisplayName;
        /// <summary>
        /// Identity service id. A value of 0 means it has not been resolved yet; LoadGroups and
        /// GetAllRights then look it up by FQN.
        /// </summary>
        internal int m_IdentityId;
        internal GroupList m_ManagedGroups;
        internal UserList m_ManagedUsers;
        /// <summary>
        /// When true, details are looked up as a group identity, and the managed lists and rights
        /// stay empty.
        /// </summary>
        internal bool bIsGroup;

        #endregion

        public string Name
        {
            get
            {
                return m_Name;
            }
        }

        public string FQN
        {
            get
            {
                return m_FQN;
            }
        }

        /// <summary>
        /// Calls Load, which fetches the details from the identity service only once; Email,
        /// Manager and DisplayName work the same way.
        /// </summary>
        public string Description
        {
            get
            {
                this.Load();
                return m_Description;
            }
        }

        public string Email
        {
            get
            {
                this.Load();
                return m_Email;
            }
        }

        public string Manager
        {
            get
            {
                this.Load();
                return m_Manager;
            }
        }

        /// <summary>
        /// Queries only when the list already exists and the identity is not a group. For a group,
        /// every call replaces the list with a new empty one. For a user whose list was null, the
        /// first call installs an empty list marked as loaded, and later calls return that same
        /// list.
        /// </summary>
        public UserList ManagedUsers
        {
            get
            {
                if ((this.m_ManagedUsers != null && !this.bIsGroup))
                {
                    this.LoadUsers();
                    return this.m_ManagedUsers;
                }
                UserList list = new UserList();
                this.m_ManagedUsers = list;
                this.m_LoadedUsers = true;
                return list;
            }
        }

        /// <summary>
        /// Same pattern as ManagedUsers, but for groups, through LoadGroups.
        /// </summary>
        public GroupList ManagedGroups
        {
            get
            {
                if ((this.m_ManagedGroups != null && !this.bIsGroup))
                {
                    this.LoadGroups();
                    return this.m_ManagedGroups;
                }
                GroupList list = new GroupList();
                this.m_ManagedGroups = list;
                this.m_LoadedGroups = true;
                return list;
            }
        }

        public string UserLabel
        {
            get
            {
                return m_Label;
            }
        }

        public string DisplayName
        {
            get
            {
                this.Load();
                return m_DisplayName;
            }
        }

        public override object InitializeLifetimeService()
        {
            if (K2Server.m_MakeUseOfLeases)
            {
                return base.InitializeLifetimeService();
            }
            return null;
        }

        #region "Constructor"
        /// <summary>
        /// Strips any security label from name to get m_Name, asks the security manager for the
        /// fully qualified name, and takes the label from that FQN; a null or empty name leaves
        /// name, FQN and label null. The managed lists stay null, so ManagedUsers and ManagedGroups
        /// return empty lists without querying.
        /// </summary>
        internal User(string name, [MarshalAs(UnmanagedType.U1)] bool isGroup)
        {
            this.m_Loaded = false;
            this.m_LoadedGroups = false;
            this.m_LoadedUsers = false;
            string text;
            string text2;
            string text4;
            if (!string.IsNullOrEmpty(name))
            {
                text2 = Module1.RemoveSecurityLabel(name);
            }
            else
            {
                text2 = null;
            }
            this.m_Name = text2;
            if (!string.IsNullOrEmpty(name))
            {
                text = K2Server.m_SecurityManager.GetFullyQualifiedName(name).FQN;
            }
            else
            {
                text = null;
            }
            this.m_FQN = text;
            this.m_Description = string.Empty;
            this.m_Email = string.Empty;
            this.m_Manager = string.Empty;
            this.m_Label = null;
            this.m_RightsList = null;
            this.m_DisplayName = string.Empty;
            this.m_ManagedGroups = null;
            this.m_ManagedUsers = null;
            this.bIsGroup = isGroup;
            if (!string.IsNullOrEmpty(this.m_FQN))
            {
                text4 = Module1.GetSecurityLabel(this.m_FQN);
            }
            else
            {
                text4 = null;
            }
            this.m_Label = text4;
        }

        /// <summary>
        /// Like the other constructor for a non-group, except that it creates empty managed lists
        /// when the server flags m_bManagedGroupForWorklist or m_bManagedUserForWorklist are set. A
        /// non-null list is what lets ManagedGroups, ManagedUsers and GetAllRights fill it from the
        /// identity service.
        /// </summary>
        internal User(string name)
        {
            this.m_Loaded = false;
            this.m_LoadedGroups = false;
            this.m_LoadedUsers = false;
            string text;
            string text2;
            string text4;
            if (!string.IsNullOrEmpty(name))
            {
                text2 = Module1.RemoveSecurityLabel(name);
            }
            else
            {
                text2 = null;
            }
            this.m_Name = text2;
            if (!string.IsNullOrEmpty(name))
            {
                text = K2Server.m_SecurityManager.GetFullyQualifiedName(name).FQN;
            }
            else
            {
                text = null;
            }
            this.m_FQN = text;
            this.m_Description = string.Empty;
            this.m_Email = string.Empty;
            this.m_Manager = string.Empty;
            this.m_Label = null;
            this.m_RightsList = null;
            this.m_DisplayName = string.Empty;
            this.m_ManagedGroups = null;
            this.m_ManagedUsers = null;
            this.bIsGroup = false;
            if (K2Server.m_bManagedGroupForWorklist)
            {
                this.m_ManagedGroups = new GroupList();
            }
            if (K2Server.m_bManagedUserForWorklist)
            {
                this.m_ManagedUsers = new UserList();
            }
            if (!string.IsNullOrEmpty(this.m_FQN))
            {
                text4 = Module1.GetSecurityLabel(this.m_FQN);
            }
            else
            {
                text4 = null;
            }
            this.m_Label = text4;
        }
        #endregion

        private void DisposeManaged()
        {
            this.ReleaseResources();
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Disposes both managed lists if present and clears them, then disconnects from remoting.
        /// </summary>
        private void ReleaseResources()
        {
            GroupList list = this.m_ManagedGroups;
            if (list != null)
            {
                ((IDisposable)list).Dispose();
                this.m_ManagedGroups = null;
            }
            UserList list2 = this.m_ManagedUsers;
            if (list2 != null)
            {
                ((IDisposable)list2).Dispose();
                this.m_ManagedUsers = null;
            }
            RemotingServices.Disconnect(this);
        }

        /// <summary>
        /// Writes the fields in a fixed order, adding newer fields only for higher archive
        /// versions; Load(ArchiveX) reads them back in the same sequence. A managed list is written
        /// only when its loaded flag is true; otherwise a 0 count takes its place, which reads back
        /// as an empty list.
        /// </summary>
        internal void Save(ArchiveX ar)
        {
            if (ar.Version >= 21)
            {
                ar.AddBool(this.m_Loaded);
            }
            if (ar.Version >= 10)
            {
                ar.AddString(this.m_Label);
            }
            ar.AddString(this.m_Name);
            ar.AddString(this.m_Description);
            ar.AddString(this.m_Email);
            ar.AddString(this.m_Manager);
            if (ar.Version >= 15)
            {
                ar.AddBool(this.m_LoadedUsers);
            }
            if (this.m_LoadedUsers)
            {
                this.m_ManagedUsers.Save(ar);
            }
            else
            {
                ar.AddInt32(0);
            }
            ar.AddString(this.m_FQN);
            if (ar.Version >= 15)
            {
                ar.AddBool(this.m_LoadedGroups);
            }
            if (this.m_LoadedGroups)
            {
                this.m_ManagedGroups.Save(ar);
            }
            else
            {
                ar.AddInt32(0);
            }
            if (ar.Version >= 22)
            {
                ar.AddString(this.m_DisplayName);
            }
            if (ar.Version >= 28)
            {
                ar.AddInt32(this.m_IdentityId);
            }
            if (ar.Version >= 50)
            {
                ar.AddBool(this.bIsGroup);
            }
        }

        /// <summary>
        /// Picks group or user detail loading from bIsGroup; both paths return at once after their
        /// first run.
        /// </summary>
        internal void Load()
        {
            if ((this.bIsGroup))
            {
                this.LoadGroupDetails();
            }
            else
            {
                this.LoadUserDetails();
            }
        }

        /// <summary>
        /// Reads the fields in Save's order. Any existing managed list is cleared before its loaded
        /// flag is read back. When the flag is true, the list is filled through the ManagedUsers or
        /// ManagedGroups getter, which creates the list if needed and, because the flag is already
        /// true, skips the identity-service query.
        /// </summary>
        internal void Load(ArchiveX ar)
        {
            if (ar.Version >= 10)
            {
                if (ar.Version >= 21)
                {
                    ar.GetBool();
                }
                else
                {
                    this.m_Loaded = false;
                }
                this.m_Label = ar.GetString();
            }
            this.m_Name = ar.GetString();
            this.m_Description = ar.GetString();
            this.m_Email = ar.GetString();
            this.m_Manager = ar.GetString();
            if (this.m_LoadedUsers)
            {
                UserList list = this.m_ManagedUsers;
                if (list != null)
                {
                    list.Clear();
                }
            }
            if (ar.Version >= 15)
            {
                this.m_LoadedUsers = ar.GetBool();
            }
            if (this.m_LoadedUsers)
            {
                this.ManagedUsers.Load(ar);
            }
            else
            {
                // Consumes the 0 count that Save wrote for an unloaded list, keeping the archive
                // position aligned.
                ar.GetInt32();
            }
            this.m_FQN = ar.GetString();
            if (ar.Version >= 12)
            {
                if (this.m_LoadedGroups)
                {
                    GroupList list2 = this.m_ManagedGroups;
                    if (list2 != null)
                    {
                        list2.Clear();
                    }
                }
                if (ar.Version >= 15)
                {
                    this.m_LoadedGroups = ar.GetBool();
                }
                if (this.m_LoadedGroups)
                {
                    this.ManagedGroups.Load(ar);
                }
                else
                {
                    ar.GetInt32();
                }
            }
            if (ar.Version >= 22)
            {
                this.m_DisplayName = ar.GetString();
            }
            if (ar.Version >= 28)
            {
                this.m_IdentityId = ar.GetInt32();
            }
            // bIsGroup is read last, so the getters used above still see the value from before
            // this call.
            if (ar.Version >= 50)
            {
                this.bIsGroup = ar.GetBool();
            }
            // Fetches details from the identity service unless m_Loaded is already true.
            this.Load();
        }

        /// <summary>
        /// Fills m_ManagedGroups with the FQNs of every group that contains this user, directly or
        /// through nesting (Recursive | IncludeGroups). It does nothing for groups or when already
        /// loaded. A null list is not queried but is still marked loaded. An exception is logged
        /// and leaves m_LoadedGroups false, so the next access tries again.
        /// </summary>
        internal void LoadGroups()
        {
            ICachedIdentity item = null;
            IEnumerable<SourceCode.Hosting.Server.Interfaces.ICachedIdentity> collection = null;
            IEnumerator<SourceCode.Hosting.Server.Interfaces.ICachedIdentity> enumerator = null;
            SourceCode.Hosting.Server.Interfaces.ICachedIdentity current = null;
            Exception exception = null;
            if ((!this.m_LoadedGroups && !this.bIsGroup))
            {
                try
                {
                    if (this.m_ManagedGroups != null)
                    {
                        // Resolves and caches the identity id by FQN on first use; if the lookup
                        // finds nothing, the id stays 0 and no groups are added.
                        if (this.m_IdentityId == 0)
                        {
                            item = K2Server.m_IdentityService.GetIdentityFromName(new FQName(this.m_FQN), IdentityType.User, null);
                            if (item != null)
                            {
                                this.m_IdentityId = item.ID;
                            }
                        }
                        int id = this.m_IdentityId;
                        if (id > 0)
                        {
                            collection = K2Server.m_IdentityService.GetIdentityContainers(id, (IdentitySearchOptions.Recursive | IdentitySearchOptions.IncludeGroups));
                            if (collection != null)
                            {
                                enumerator = collection.GetEnumerator();
                                try
                                {
                                    while (enumerator.MoveNext())
                                    {
                                        current = enumerator.Current;
                                        if ((current != null))
                                        {
                                            this.m_ManagedGroups.Add(current.FullyQualifiedName.FQN);
                                        }
                                    }
                                }
                                finally
                                {
                                    if (enumerator != null)
                                    {
                                        enumerator.Dispose();
                                    }
                                }
                            }
                        }
                    }
                    this.m_LoadedGroups = true;
                }
                catch (Exception ex)
                {
                    exception = ex;
                    K2Server.GetLogger().LogExceptionMsg("User.LoadGroups", 1L, new string[] { exception.Message.ToString() }, exception);
                }
            }
        }

        /// <summary>
        /// Fills m_ManagedUsers with the FQNs of user identities whose Manager property equals this
        /// user's Name. The query starts from the dictionary the identity service returns for this
        /// user's label, with Manager and IdentityType added. The flags and failure handling follow
        /// LoadGroups.
        /// </summary>
        internal void LoadUsers()
        {
            IDictionary<string, object> queryValues = null;
            Exception exception = null;
            IEnumerable<SourceCode.Hosting.Server.Interfaces.ICachedIdentity> collection = null;
            IEnumerator<SourceCode.Hosting.Server.Interfaces.ICachedIdentity> enumerator = null;
            SourceCode.Hosting.Server.Interfaces.ICachedIdentity current = null;
            if ((!this.m_LoadedUsers && !this.bIsGroup))
            {
                try
                {
                    if (this.m_ManagedUsers != null)
                    {
                        queryValues = K2Server.m_IdentityService.QueryUserProperties(this.m_Label);
                        // Manager is matched against m_Name, the name without its label, not
                        // against the FQN.
                        queryValues["Manager"] = this.m_Name;
                        queryValues["IdentityType"] = IdentityType.User;
                        collection = K2Server.m_IdentityService.FindIdentities(queryValues, IdentitySearchOptions.IncludeUsers);
                        if (collection != null)
                        {
                            enumerator = collection.GetEnumerator();
                            try
                            {
                                while (enumerator.MoveNext())
                                {
                                    current = enumerator.Current;
                                    if ((current != null))
                                    {
                                        this.m_ManagedUsers.Add(current.FullyQualifiedName.FQN);
                                    }
                                }
                            }
                            finally
                            {
                                if (enumerator != null)
                                {
                                    enumerator.Dispose();
                                }
                            }
                        }
                    }
                    this.m_LoadedUsers = true;
                }
                catch (Exception ex)
                {
                    exception = ex;
                    K2Server.GetLogger().LogExceptionMsg("User.LoadUsers", 1L, new string[] { exception.Message.ToString() }, exception);
                }
            }
        }

        /// <summary>
        /// Loads details, then returns true if user equals any ManagedUsers entry, ignoring case
        /// under the current culture. Entries added by LoadUsers are FQNs, so a bare name does not
        /// match them. Reading ManagedUsers may query the identity service the first time.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        internal bool IsManaging(string user)
        {
            this.Load();
            if (this.ManagedUsers != null)
            {
                IEnumerator enumerator = this.ManagedUsers.GetEnumerator();
                try
                {
                    while (enumerator.MoveNext())
                    {
                        if (((string)enumerator.Current).Equals(user, StringComparison.CurrentCultureIgnoreCase))
                        {
                            return true;
                        }
                    }
                }
                finally
                {
                    IDisposable disposable = enumerator as IDisposable;
                    if ((disposable != null))
                    {
                        disposable.Dispose();
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// With appendLabel, rebuilds the FQN as m_Label, a colon and the FQN without its label;
        /// without it, keeps only the FQN without its label. A null m_Label concatenates as empty,
        /// leaving a leading colon.
        /// </summary>
        internal void SetFQNFormat([MarshalAs(UnmanagedType.U1)] bool appendLabel)
        {
            if (appendLabel)
            {
                string str = Module1.RemoveSecurityLabel(this.m_FQN);
                this.m_FQN = str;
                this.m_FQN = this.m_Label + ":" + str;
            }
            else
            {
                this.m_FQN = Module1.RemoveSecurityLabel(this.m_FQN);
            }
        }

        /// <summary>
        /// Computes and caches the union of this user's own rights, the rights of each group it
        /// belongs to, and the rights of the group named Everyone. Groups come from m_ManagedGroups
        /// when that list exists, otherwise straight from the identity service's recursive
        /// container query. On an exception it logs and returns null, while the partly merged list
        /// stays cached and is returned by later calls.
        /// </summary>
        internal RightsList GetAllRights()
        {
            RightsList list = null;
            ICachedIdentity item = null;
            SourceCode.Hosting.Server.Interfaces.ICachedIdentity current = null;
            string groupName = null;
            IEnumerable<SourceCode.Hosting.Server.Interfaces.ICachedIdentity> collection = null;
            IEnumerator<SourceCode.Hosting.Server.Interfaces.ICachedIdentity> enumerator = null;
            IEnumerator enumerator2 = null;
            RightsList groupRights = null;
            RightsList list3 = null;
            RightsList list4 = null;
            Exception exception = null;
            list4 = this.m_RightsList;
            if (list4 != null)
            {
                return list4;
            }
            list3 = new RightsList();
            this.m_RightsList = list3;
            // The empty list is cached, so a group never gets any rights from this method.
            if (this.bIsGroup)
            {
                return list3;
            }

            // The user's own rights form the base; the group rights below are merged into it.
            this.m_RightsList.Copy(K2UserRights.GetUserRights(this.m_FQN));
            try
            {
                if (this.m_ManagedGroups != null)
                {
                    // Reading the ManagedGroups property runs LoadGroups if needed before the
                    // count is checked, so the loop sees the loaded list.
                    if (this.ManagedGroups.Count > 0)
                    {
                        enumerator2 = this.m_ManagedGroups.GetEnumerator();
                        try
                        {
                            while (enumerator2.MoveNext())
                            {
                                groupName = (string)enumerator2.Current;
                                groupRights = K2GroupRights.GetGroupRights(groupName);
                                if (groupRights != null)
                                {
                                    this.m_RightsList.Merge(groupRights);
                                }
                            }
                        }
                        finally
                        {
                            IDisposable disposable = enumerator2 as IDisposable;
                            if (disposable != null)
                            {
                                disposable.Dispose();
                            }
                        }
                    }
                }
                else
                {
                    if (this.m_IdentityId == 0)
                    {
                        item = K2Server.m_IdentityService.GetIdentityFromName(new FQName(this.m_FQN), IdentityType.User, null);
                        if (item != null)
                        {
                            this.m_IdentityId = item.ID;
                        }
                    }
                    int id = this.m_IdentityId;
                    if (id > 0)
                    {
                        collection = K2Server.m_IdentityService.GetIdentityContainers(id, (IdentitySearchOptions.Recursive | IdentitySearchOptions.IncludeGroups));
                        if (collection != null)
                        {
                            enumerator = collection.GetEnumerator();
                            try
                            {
                                while (enumerator.MoveNext())
                                {
                                    current = enumerator.Current;
                                    if ((current != null))
                                    {
                                        list = K2GroupRights.GetGroupRights(current.FullyQualifiedName.FQN);
                                        if (list != null)
                                        {
                                            this.m_RightsList.Merge(list);
                                        }
                                    }
                                }
                            }
                            finally
                            {
                                if (enumerator != null)
                                {
                                    enumerator.Dispose();
                                }
                            }
                        }
                    }
                }
                // Everyone's rights are merged for every non-group identity, after the membership
                // rights.
                list = K2GroupRights.GetGroupRights("Everyone");
                if (list != null)
                {
                    this.m_RightsList.Merge(list);
                }
                return this.m_RightsList;
            }
            catch (Exception ex)
            {
                exception = ex;
                K2ErrorFile.Add("User.GetAllRights", exception);
            }
            return null;
        }

        /// <summary>
        /// Fetches Description, Email, Manager, DisplayName and the id for a user, once.
        /// DisplayName falls back to Name when the identity has none, and a non-empty Manager is
        /// expanded to an FQN under the user's own label. Because m_Loaded is set first, a missing
        /// identity or a logged exception leaves earlier values in place and is not retried.
        /// </summary>
        internal void LoadUserDetails()
        {
            SourceCode.Hosting.Server.Interfaces.ICachedIdentity user = null;
            Exception exception = null;
            string str = null;
            if (!this.m_Loaded)
            {
                this.m_Loaded = true;
                try
                {
                    user = K2Server.m_IdentityService.GetIdentityFromName(K2Server.m_SecurityManager.GetFullyQualifiedName(this.m_FQN), IdentityType.User, null);
                    if ((user != null))
                    {
                        this.m_Description = user.Properties["Description"].ToString();
                        this.m_Email = user.Properties["Email"].ToString();
                        if (user.Properties["Manager"] != null)
                        {
                            this.m_Manager = user.Properties["Manager"].ToString();
                        }
                        else
                        {
                            this.m_Manager = string.Empty;
                        }
                        if ((user.Properties.ContainsKey("DisplayName")))
                        {
                            str = user.Properties["DisplayName"] as string;
                            if ((!string.IsNullOrEmpty(str)))
                            {
                                this.m_DisplayName = str;
                            }
                        }
                        if (string.IsNullOrEmpty(this.m_DisplayName))
                        {
                            this.m_DisplayName = this.m_Name;
                        }
                        this.m_IdentityId = user.ID;
                        if (!string.IsNullOrEmpty(this.m_Manager))
                        {
                            // Resolving under the user's label keeps the manager in the same
                            // security label as the user.
                            this.m_Manager = K2Server.m_SecurityManager.GetFullyQualifiedName(user.FullyQualifiedName.Label, this.m_Manager).FQN;
                        }
                        else
                        {
                            this.m_Manager = string.Empty;
                        }
                        this.m_Loaded = true;
                    }
                }
                catch (Exception ex)
                {
                    exception = ex;
                    K2Server.GetLogger().LogExceptionMsg("User.LoadUserDetails", 1L, new string[] { exception.Message.ToString() }, exception);
                }
            }
        }

        /// <summary>
        /// Group counterpart of LoadUserDetails: it reads only Description, Email and the id, so
        /// Manager and DisplayName keep their constructor values.
        /// </summary>
        internal void LoadGroupDetails()
        {
            SourceCode.Hosting.Server.Interfaces.ICachedIdentity group = null;
            Exception exception = null;
            if (!this.m_Loaded)
            {
                this.m_Loaded = true;
                try
                {
                    group = K2Server.m_IdentityService.GetIdentityFromName(K2Server.m_SecurityManager.GetFullyQualifiedName(this.m_FQN), IdentityType.Group, null);
                    if ((group != null))
                    {
                        this.m_Description = group.Properties["Description"].ToString();
                        this.m_Email = group.Properties["Email"].ToString();
                        this.m_IdentityId = group.ID;
                    }
                }
                catch (Exception ex)
                {
                    exception = ex;
                    K2Server.GetLogger().LogExceptionMsg("User.LoadGroupDetails", 1L, new string[] { exception.Message.ToString() }, exception);
                }
            }
        }

        [HandleProcessCorruptedStateExceptions]
        protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
        {
            if (disposing)
            {
                this.DisposeManaged();
            }
            else
            {
                this.ReleaseResources();
            }
        }

        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }
    }

    /// <summary>
    /// Activity instances of one process instance, keyed by instance id. A second index maps each
    /// activity name, compared case-insensitively under the current culture, to the ids of that
    /// activity's instances. Add is the only method that writes both maps, so every rebuild goes
    /// through it.
    /// </summary>
    public class ActivityInstances : MarshalByRefObject, IEnumerable, IDisposable
    {
        #region "Members"
        internal ProcessInstance m_ProcInst;
        internal Dictionary<int, ActivityInstance> m_Items;
        /// <summary>
        /// Name index; each id list stays free of duplicates and is kept in step with m_Items
        /// through Add.
        /// </summary>
        internal Dictionary<string, IntArrayList> m_NamedItems;
        #endregion

        public virtual IEnumerator GetEnumerator()
        {
            return this.m_Items.Values.GetEnumerator();
        }

        /// <summary>
        /// Returns null, not an empty sequence, when no instance has that activity name.
        /// </summary>
        public IEnumerable<ActivityInstance> this[string actName]
        {
            get
            {
                return Find(actName);
            }
        }

        /// <summary>
        /// Walks the enumerator Index+1 steps, so the cost grows linearly with Index; for Index 2
        /// it calls MoveNext three times and returns the third value. Indexes outside 0..Count-1
        /// throw ArgumentOutOfRangeException.
        /// </summary>
        public ActivityInstance this[int Index]
        {
            get
            {
                if (((Index >= 0) && (Index < this.m_Items.Count)))
                {
                    IEnumerator enumerator = this.GetEnumerator();
                    try
                    {
                        if (!enumerator.MoveNext())
                        {
                            return null;
                        }
                        for (int i = 0; i < Index; i++)
                        {
                            if (!enumerator.MoveNext())
                            {
                                return null;
                            }
                        }
                        return (enumerator.Current as ActivityInstance);
                    }
                    finally
                    {
                        IDisposable disposable = enumerator as IDisposable;
                        if ((disposable != null))
                        {
                            disposable.Dispose();
                        }
                    }
                }
                throw new ArgumentOutOfRangeException("Index");
            }
        }

        public int Count
        {
            get
            {
                return this.m_Items.Count;
            }
        }

        public override object InitializeLifetimeService()
        {
            if (K2Server.m_MakeUseOfLeases)
            {
                return base.InitializeLifetimeService();
            }
            return null;
        }

        internal ActivityInstances(ProcessInstance pi)
        {
            this.m_ProcInst = pi;
            this.m_Items = new Dictionary<int, ActivityInstance>();
            // With this comparer, activity names differing only in letter case share one id list.
            this.m_NamedItems = new Dictionary<string, IntArrayList>(StringComparer.CurrentCultureIgnoreCase);
        }

        private void DisposeManaged()
        {
            this.ReleaseResources();
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Disposes every contained instance, clears and drops both maps, clears the process
        /// reference and disconnects from remoting; the collection cannot be used afterwards.
        /// </summary>
        private void ReleaseResources()
        {
            if (this.m_ProcInst != null)
            {
                this.m_ProcInst = null;
            }
            IEnumerator enumerator;
            IDisposable disposable;
            Dictionary<int, ActivityInstance> items = this.m_Items;
            if (items != null)
            {
                IEnumerator itemEnumerator = items.Values.GetEnumerator();
                if (itemEnumerator.MoveNext())
                {
                    do
                    {
                        ActivityInstance instance = (ActivityInstance)itemEnumerator.Current;
                        if (instance != null)
                        {
                            ((IDisposable)instance).Dispose();
                        }
                    }
                    while (itemEnumerator.MoveNext());
                }
                this.m_Items.Clear();
                IDisposable itemsDisposable = this.m_Items as IDisposable;
                if (itemsDisposable != null)
                {
                    itemsDisposable.Dispose();
                }
                this.m_Items = null;
            }
            Dictionary<string, IntArrayList> dictionary = this.m_NamedItems;
            if (dictionary != null)
            {
                enumerator = dictionary.GetEnumerator();
                if (enumerator.MoveNext())
                {
                    do
                    {
                        _ = enumerator.Current;
                    }
                    while (enumerator.MoveNext());
                }
                this.m_NamedItems.Clear();
                disposable = this.m_NamedItems as IDisposable;
                if ((disposable != null))
                {
                    disposable.Dispose();
                }
                this.m_NamedItems = null;
            }
            RemotingServices.Disconnect(this);
        }

        internal void SetSaved()
        {
            if ((this.m_Items.Count > 0))
            {
                IEnumerator enumerator = this.GetEnumerator();
                try
                {
                    while (enumerator.MoveNext())
                    {
                        (enumerator.Current as ActivityInstance).SetSaved();
                    }
                }
                finally
                {
                    IDisposable disposable = enumerator as IDisposable;
                    if ((disposable != null))
                    {
                        disposable.Dispose();
                    }
                }
            }
        }

        /// <summary>
        /// Writes a count placeholder, then only the instances whose MustKeepState is true, then
        /// overwrites the placeholder at its recorded position with the real count. For example, 5
        /// instances of which 2 are not kept write 5, then three instances, then patch the count to
        /// 3.
        /// </summary>
        internal void Save(ArchiveX ar)
        {
            int num = ar.Position;
            int nCount = Count;
            ar.AddInt32(nCount);
            if (nCount > 0)
            {
                IEnumerator enumerator = this.GetEnumerator();
                try
                {
                    while (enumerator.MoveNext())
                    {
                        ActivityInstance current = enumerator.Current as ActivityInstance;
                        if (current.MustKeepState)
                        {
                            current.Save(ar);
                        }
                        else
                        {
                            nCount--;
                        }
                    }
                }
                finally
                {
                    IDisposable disposable = enumerator as IDisposable;
                    if ((disposable != null))
                    {
                        disposable.Dispose();
                    }
                }
                // The header is patched only when some instance was skipped; otherwise the count
                // written first is already right.
                if (nCount < Count)
                {
                    ar.SetInt32(num, nCount);
                }
            }
        }

        /// <summary>
        /// Disposes and clears the current instances and both maps, then reads the count and that
        /// many instances, each built against m_ProcInst. Instances whose m_Activity did not
        /// resolve are still read, which keeps the archive aligned, but they are not added.
        /// </summary>
        internal void Load(ArchiveX ar)
        {
            int num2 = ar.GetInt32();
            if ((this.m_Items != null))
            {
                IEnumerator enumerator = this.GetEnumerator();
                if (enumerator.MoveNext())
                {
                    do
                    {
                        IDisposable current = enumerator.Current as IDisposable;
                        if ((current != null))
                        {
                            current.Dispose();
                        }
                    }
                    while (enumerator.MoveNext());
                }
                this.m_Items.Clear();
                this.m_NamedItems.Clear();
            }
            if (((num2 > 0) && (0 < num2)))
            {
                int num = num2;
                do
                {
                    ActivityInstance instance = new ActivityInstance(this.m_ProcInst);
                    instance.Load(ar);
                    if ((instance.m_Activity != null))
                    {
                        this.Add(instance);
                    }
                    num--;
                }
                while ((num > 0));
            }
        }

        /// <summary>
        /// Rebuilds the item dictionary keeping only entries with MustKeepState. The name index is
        /// rebuilt with it, so it holds no ids that were dropped.
        /// </summary>
        internal void CheckState()
        {
            ActivityInstance current;
            Dictionary<int, ActivityInstance> dictionary = this.m_Items;
            this.m_Items = new Dictionary<int, ActivityInstance>();
            this.m_NamedItems.Clear();
            Dictionary<int, ActivityInstance>.ValueCollection.Enumerator enumerator = dictionary.Values.GetEnumerator();
            if (enumerator.MoveNext())
            {
                do
                {
                    current = enumerator.Current;
                    if (current.MustKeepState)
                    {
                        this.Add(current);
                    }
                }
                while (enumerator.MoveNext());
            }
            // Only the old dictionary is cleared; dropped instances are not disposed here.
            dictionary.Clear();
        }

        /// <summary>
        /// Rebuilds m_Items by adding instances in ascending id order through Add. m_NamedItems is
        /// not cleared, so Add's Contains check keeps the name lists from gaining duplicate ids.
        /// </summary>
        internal void OrderAsc()
        {
            SortedDictionary<int, ActivityInstance> dictionary = new SortedDictionary<int, ActivityInstance>(this.m_Items);
            this.m_Items = new Dictionary<int, ActivityInstance>();
            ActivityInstance actinst;
            SortedDictionary<int, ActivityInstance>.ValueCollection.Enumerator enumerator = dictionary.Values.GetEnumerator();
            if (enumerator.MoveNext())
            {
                do
                {
                    actinst = enumerator.Current;
                    this.Add(actinst);
                }
                while (enumerator.MoveNext());
            }
            dictionary.Clear();
        }

        /// <summary>
        /// Throws ArgumentException if the id is already in m_Items, and needs actinst.m_Activity
        /// to be non-null for the name lookup.
        /// </summary>
        internal void Add(ActivityInstance actinst)
        {
            IntArrayList list = null;
            this.m_Items.Add(actinst.m_ID, actinst);
            list = null;
            if (!this.m_NamedItems.TryGetValue(actinst.m_Activity.m_Name, out list))
            {
                list = new IntArrayList();
                this.m_NamedItems.Add(actinst.m_Activity.m_Name, list);
            }
            // Skips ids already listed, which happens when a rebuild re-adds instances whose names
            // are still indexed.
            if (!list.Contains(actinst.m_ID))
            {
                list.Add(actinst.m_ID);
            }
        }

        /// <summary>
        /// Maps each id listed under the name to its instance, keeping list order, and returns null
        /// when the name is unknown or has no ids. An id of 0 or less leaves a null entry at that
        /// position; an id missing from m_Items throws KeyNotFoundException.
        /// </summary>
        internal ActivityInstance[] Find(string name)
        {
            int index;
            int count;
            IntArrayList list = null;
            ActivityInstance[] instanceArray = null;
            list = null;
            if (((this.m_NamedItems.TryGetValue(name, out list) && (list != null)) && list.Count > 0))
            {
                count = list.Count;
                instanceArray = new ActivityInstance[count];
                index = 0;
                if ((0 < count))
                {
                    do
                    {
                        int num3 = list[index];
                        if ((num3 > 0))
                        {
                            instanceArray[index] = this.m_Items[num3];
                        }
                        index++;
                    }
                    while (index < count);
                }
            }
            return instanceArray;
        }

        /// <summary>
        /// Returns null for an unknown id instead of throwing.
        /// </summary>
        internal ActivityInstance Find(int id)
        {
            ActivityInstance instance = null;
            if (this.m_Items.TryGetValue(id, out instance))
            {
                return instance;
            }
            return null;
        }

        [HandleProcessCorruptedStateExceptions]
        protected virtual void Dispose([MarshalAsAttribute(UnmanagedType.U1)] bool disposing)
        {
            if (disposing)
            {
                this.DisposeManaged();
            }
            else
            {
                this.ReleaseResources();
            }
        }

        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
