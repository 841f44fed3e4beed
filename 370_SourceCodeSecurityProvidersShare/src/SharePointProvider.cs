/*
 * Acts as a pass-through group and membership provider for one label. It reads the label name from
 * XML init data and takes a security manager from server marshaling. For each query it walks every
 * group provider registered under that label and merges their answers into dictionaries or an
 * SPGroupCollection. Every public query runs inside ProviderOperationKey.Guard, which records
 * operation, label and identity in a per-thread set, so a nested call with the same key on the
 * same thread is skipped instead of repeated. Both Init overloads must run before any query,
 * because queries use fields from each.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Xml;
using SourceCode.Hosting.Server.Interfaces;
using SourceCode.Logging;

namespace SourceCode.Security.Providers.SharePoint
{
	public class SharePointProvider : IGroupProviderManager, IGroupProvider, IHostableType, IMembershipProvider
	{
		private IRoleProvider _roleProviderContext;
		/// <summary>
		/// Assigned by the marshaling Init only when the host reports a Logger service; the catch
		/// blocks use it to record an exception before deciding whether to rethrow.
		/// </summary>
		private Logger _logger;
		/// <summary>
		/// The name handed to the XML Init; together with _targetLabel it selects the provider that
		/// GroupProvider resolves for this instance.
		/// </summary>
		private string _groupProviderName;

		private string _targetLabel;

		/// <summary>
		/// Both marshaling fields come from the second Init overload; every query and the
		/// GroupProvider property depend on _securityManager.
		/// </summary>
		private IServiceMarshalling _serviceMarshal;
		private ISecurityManager _securityManager;

		/// <summary>
		/// Lazily filled by IdentityService and cleared by Unload.
		/// </summary>
		private IIdentityService _identityService;

		/// <summary>
		/// Lazily filled by GroupProvider and cleared by Unload.
		/// </summary>
		private IGroupProvider _groupProvider;

		/// <summary>
		/// Resolves the hosted identity service on first use and caches it. If the service is not
		/// hosted, the field stays null and each later read checks again.
		/// </summary>
		private IIdentityService IdentityService
		{
			get
			{
				// Asking whether the service is hosted first avoids calling GetHostedService for a
				// service the host does not have.
				if (_identityService == null && _serviceMarshal.IsServiceHosted(typeof(IIdentityService).FullName))
				{
					_identityService = (IIdentityService)_serviceMarshal.GetHostedService(typeof(IIdentityService));
				}

				return _identityService;
			}
		}

		/// <summary>
		/// Resolves this provider's own context by label and name on first read. Only a non-null
		/// result is kept, so a null answer is retried on the next read. QueryGroupProperties is
		/// its only caller here.
		/// </summary>
		public IGroupProvider GroupProvider
		{
			get
			{
				if (_groupProvider == null)
				{
					_groupProvider = _securityManager.GetGroupProviderContext(_targetLabel, _groupProviderName);
				}

				return _groupProvider;
			}
		}

		/// <summary>
		/// Expects XML of the form &lt;init&gt;&lt;label name="..."/&gt;&lt;/init&gt;. LoadXml
		/// throws XmlException on malformed text. If the attribute is missing, SelectSingleNode
		/// yields null and reading InnerText throws NullReferenceException.
		/// </summary>
		public void Init(string initializationData, IRoleProvider roleProviderContext, string name)
		{
			var initializationDataAsXML = new XmlDocument();

			_roleProviderContext = roleProviderContext;

			_groupProviderName = name;

			initializationDataAsXML.LoadXml(initializationData);

			// The XPath picks the name attribute of the label element directly under the init
			// root.
			_targetLabel = initializationDataAsXML.SelectSingleNode("init/label/@name").InnerText;
        }

        /// <summary>
        /// Must run before any query, since it supplies _securityManager; the logger is optional
        /// and depends on what the host offers.
        /// </summary>
        public void Init(IServiceMarshalling ServiceMarshalling, IServerMarshaling ServerMarshaling)
        {
            _serviceMarshal = ServiceMarshalling;
            _securityManager = ServerMarshaling.GetSecurityManagerContext();

            if (ServiceMarshalling.IsServiceHosted(typeof(Logger).FullName))
            {
                _logger = (Logger)ServiceMarshalling.GetHostedService(
                    typeof(Logger));
            }
        }

        /// <summary>
        /// Delegates to the provider named by the group's prefix. If a GETGROUP for the same label
        /// and name is already running on this thread, Guard returns null without calling the
        /// delegate.
        /// </summary>
        public IGroup GetGroup(string groupName)
		{
			return ProviderOperationKey.Guard(
				"GETGROUP",
				_targetLabel,
				groupName,
				() =>
				{
					// this is the case where multiple groups are being resolved in the pass-through
					// check the prefix of the group to see if it belongs to this provider because SharePoint
					// will not return a group when it does not belong to the expected group provider
					var fqn = new FQName(groupName);

					// find specific group provider context
					var groupProviderContext = _securityManager.GetGroupProviderContext(_targetLabel, fqn.ProviderName);

					// The label has no provider by that name, so the group is reported as not
					// found.
					if (groupProviderContext != null)
					{
						// The provider receives fqn.FullName, not the raw string that was passed
						// in.
						return groupProviderContext.GetGroup(fqn.FullName);
					}

					return null;
				});
		}

		/// <summary>
		/// Returns the merged containers as an empty dictionary when nothing is collected. That
		/// happens when the group's prefix resolves to a provider under the label, or when Guard
		/// skips a nested call with the same key.
		/// </summary>
		public IDictionary<string, IdentityType> GetGroupContainers(string groupName)
		{
			var fqn = new FQName(groupName);
			var groupContainers = new Dictionary<string, IdentityType>();

			ProviderOperationKey.Guard(
				"GETGROUPCONTAINERS",
				_targetLabel,
				groupName,
				() =>
				{
					// IsSharePointGroup is true when a provider context exists for the group's
					// prefix, so the loop below runs only when no such context was found.
					if (!IsSharePointGroup(groupName))
					{
						//this loops through all label group providers and will attempt to get container groups from whichever provider
						//contains the group
						foreach (var sLabelProviderName in _securityManager.GetLabelGroupProviders(_targetLabel))
						{
							try
							{
								// find specific group provider context
								var groupProviderContext =
									_securityManager.GetGroupProviderContext(_targetLabel, sLabelProviderName);

								if (groupProviderContext != null)
								{
									// Here the provider is asked with fqn.FQN, whereas GetGroup
									// and GetGroupMembers pass fqn.FullName.
									var providerGroupContainers = groupProviderContext.GetGroupContainers(fqn.FQN);

									foreach (var pGroupContainer in providerGroupContainers)
									{
										// The first provider to report a key wins; the same key
										// from a later provider is dropped, along with its
										// IdentityType.
										if (!groupContainers.ContainsKey(pGroupContainer.Key))
											groupContainers.Add(pGroupContainer.Key, pGroupContainer.Value);
									}
								}
							}
							catch (Exception ex)
							{
								_logger.LogExceptionMsg("SharePointProvider.GetGroupContainers", 1, new[] {ex.Message}, ex);
								// Rethrowing ends the loop, so the remaining providers are not
								// asked, and the caller gets the exception instead of a partial
								// dictionary.
								throw;
							}
						}
					}
				});

			return groupContainers;
		}

		/// <summary>
		/// Unlike GetGroupContainers, this asks every provider under the label without first
		/// checking the group's prefix.
		/// </summary>
		public IDictionary<string, IdentityType> GetGroupMembers(string groupName)
		{
			var fqn = new FQName(groupName);
			var groupMembers = new Dictionary<string, IdentityType>();

			ProviderOperationKey.Guard(
				"GETGROUPMEMBERS",
				_targetLabel,
				groupName,
				() =>
				{
					//this loops through all user group providers and will attempt to get group members from whichever provider
					//contains the group
					foreach (var sLabelProviderName in _securityManager.GetLabelGroupProviders(_targetLabel))
					{
						try
						{
							// find specific group provider context
							var groupProviderContext = _securityManager.GetGroupProviderContext(_targetLabel, sLabelProviderName);

							if (groupProviderContext != null)
							{
								var providerGroupMembers = groupProviderContext.GetGroupMembers(fqn.FullName);

								foreach (var pGroupMember in providerGroupMembers)
								{
									// First provider wins for duplicate member keys, matching
									// GetGroupContainers.
									if (!groupMembers.ContainsKey(pGroupMember.Key))
										groupMembers.Add(pGroupMember.Key, pGroupMember.Value);
								}
							}
						}
						catch (Exception ex)
						{
							_logger.LogExceptionMsg("SharePointProvider.GetGroupMembers", 1, new[] {ex.Message}, ex);
							// One failing provider aborts the whole call after logging.
							throw;
						}
					}
				});

			return groupMembers;
		}

		/// <summary>
		/// Searches all providers under the label with the same property criteria and concatenates
		/// their groups. It is the only query that can skip a failing provider, and it does so when
		/// the thread's IS_ResumeOnError slot holds true.
		/// </summary>
		public IGroupCollection GetGroups(IDictionary<string, object> properties)
		{
            SPGroupCollection spGroups = new SPGroupCollection();

			// The identity part of the key is an empty string. All property searches on one label
			// therefore share a key, and a nested search on the same thread is skipped whatever
			// its criteria.
			ProviderOperationKey.Guard(
				"GETGROUPSDICTIONARY",
				_targetLabel,
				"",
				() =>
				{
					//this loops through all label group providers and will attempt to search groups from whichever provider
					//contains the criteria in search properties
					foreach (var sLabelProviderName in _securityManager.GetLabelGroupProviders(_targetLabel))
					{
						try
						{
							// find specific group provider context
							var groupProviderContext = _securityManager.GetGroupProviderContext(_targetLabel, sLabelProviderName);

							if (groupProviderContext != null)
							{
								var groups = groupProviderContext.GetGroups(properties);

								if (groups != null)
								{
									foreach (IGroup g in groups)
									{
										// No deduplication: a group returned by two providers
										// appears twice in the collection.
										spGroups.Add(g);
									}
								}
							}
						}
						catch (Exception ex)
						{
							_logger.LogExceptionMsg("SharePointProvider.GetGroups", 1, new[] {ex.Message}, ex);
							// With the flag set, the exception is logged and the loop moves on to
							// the next provider; otherwise it propagates.
							if (!ShouldContinueOnError()) throw;
						}
					}
				});

			return spGroups;
		}

		/// <summary>
		/// Collects the groups each provider under the label reports for the given user,
		/// concatenated in provider order.
		/// </summary>
		public IGroupCollection GetGroups(string userName)
		{
			SPGroupCollection spGroups = new SPGroupCollection();

			ProviderOperationKey.Guard(
				"GETGROUPS",
				_targetLabel,
				userName,
				() =>
				{
					//this loops through all label group providers and will attempt to get groups from whichever provider
					//contains the user
					foreach (var sLabelProviderName in _securityManager.GetLabelGroupProviders(_targetLabel))
					{
						try
						{
							// find specific group provider context
							var groupProviderContext = _securityManager.GetGroupProviderContext(_targetLabel, sLabelProviderName);

							if (groupProviderContext != null)
							{
                                // The raw user name is passed through; no FQName parsing is done
                                // here.
                                var groups = groupProviderContext.GetGroups(userName);

								if (groups != null)
								{
									foreach (IGroup g in groups)
									{
										spGroups.Add(g);
									}
								}
							}
						}
						catch (Exception ex)
						{
							_logger.LogExceptionMsg("SharePointProvider.GetGroups", 1, new[] {ex.Message}, ex);
							// This overload always rethrows; it does not consult
							// ShouldContinueOnError.
							throw;
						}
					}
				});

			return spGroups;
		}

		/// <summary>
		/// Falls back to a dictionary with empty Name and Description in three cases. These are
		/// when GroupProvider is null, when it returns null, and when Guard skips a nested
		/// QUERYGROUPPROPERTIES call on the same thread.
		/// </summary>
		public IDictionary<string, object> QueryGroupProperties()
		{
			var properties = ProviderOperationKey.Guard(
				"QUERYGROUPPROPERTIES",
				_targetLabel,
				"",
				() => GroupProvider?.QueryGroupProperties());

			return properties ?? new Dictionary<string, object>
			{
				{"Name", ""},
				{"Description", ""}
			};
		}

		/// <summary>
		/// True when the security manager has a provider context for the group's prefix under this
		/// label.
		/// </summary>
		private bool IsSharePointGroup(string groupName)
		{
			var fqn = new FQName(groupName);

			// validate group provider context
			var gpContext = _securityManager.GetGroupProviderContext(_targetLabel, fqn.ProviderName);

			return gpContext != null;
		}

		/// <summary>
		/// Clears only the two cached lookups, so the next IdentityService or GroupProvider read
		/// resolves them again; label, names and security manager are kept.
		/// </summary>
		public void Unload()
		{
			if (_identityService != null)
			{
				_identityService = null;
			}

			if (_groupProvider != null)
			{
				_groupProvider = null;
			}
		}

        /// <summary>
        /// Looks up any named provider under this label, guarded per name so that a nested lookup
        /// of the same name on one thread returns null.
        /// </summary>
        public IGroupProvider GetGroupProviderContext(string name)
        {
            return ProviderOperationKey.Guard(
                "GETGROUPPROVIDERCONTEXT",
                _targetLabel,
                name,
                () => _securityManager.GetGroupProviderContext(_targetLabel, name));
        }

        /// <summary>
        /// Maps each requested identity to the groups containing it, merged over all providers
        /// under the label. Providers that implement IMembershipProvider answer for all identities
        /// in one call. Others are asked per identity through GetGroups.
        /// </summary>
        public IDictionary<IdentityReference, ICollection<IdentityData>> GetContainers(IEnumerable<IdentityReference> identities)
        {
            IDictionary<IdentityReference, ICollection<IdentityData>> containers = new Dictionary<IdentityReference, ICollection<IdentityData>>();

            ProviderOperationKey.Guard(
                "GETCONTAINERS",
                _targetLabel,
                "",
                () =>
                {
                    //this loops through all label group providers and will attempt to get the containers of the identities
                    //from whichever provider holds them
                    foreach (var sLabelProviderName in _securityManager.GetLabelGroupProviders(_targetLabel))
                    {
                        try
                        {
                            // find specific group provider context
                            var groupProviderContext = _securityManager.GetGroupProviderContext(_targetLabel, sLabelProviderName);

                            if (groupProviderContext != null)
                            {
                                if (groupProviderContext is IMembershipProvider)
                                {
                                    foreach (var container in (groupProviderContext as IMembershipProvider).GetContainers(identities))
                                    {
                                        // A new identity gets the provider's collection as its
                                        // value. A known identity has the new entries appended to
                                        // the collection already stored, without removing
                                        // duplicates.
                                        if (!containers.ContainsKey(container.Key))
                                        {
                                            containers.Add(container.Key, container.Value);
                                        }
                                        else
                                        {
                                            foreach (var c in container.Value)
                                            {
                                                containers[container.Key].Add(c);
                                            }
                                        }
                                    }
                                }
                                else
                                {
                                    // Fallback for plain group providers: one GetGroups call per
                                    // identity, using the identity's FullName.
                                    foreach (var identity in identities)
                                    {
                                        var groups = groupProviderContext.GetGroups(identity.FullyQualifiedName.FullName);

                                        if (groups != null)
                                        {
                                            ICollection<IdentityData> idContainers = new List<IdentityData>();

                                            foreach (IGroup g in groups)
                                            {
                                                IDictionary<string, object> propb = new Dictionary<string, object>();
                                                // Only Name, DisplayName and Description are carried
                                                // over from each group's properties.
                                                propb.Add("Name", g.Properties["Name"]);
                                                propb.Add("DisplayName", g.Properties["DisplayName"]);
                                                propb.Add("Description", g.Properties["Description"]);

                                                // Every result from this path is typed as a group
                                                // and named by the group's GroupName.
                                                idContainers.Add(new IdentityData(new FQName(g.GroupName), IdentityType.Group, propb));
                                            }

                                            // Appending keeps results from earlier providers for
                                            // the same identity instead of replacing them.
                                            if (containers.ContainsKey(identity))
                                            {
                                                foreach (var c in idContainers)
                                                {
                                                    containers[identity].Add(c);
                                                }
                                            }
                                            else
                                            {
                                                containers.Add(identity, idContainers);
                                            }
                                        }
                                    }
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            _logger.LogExceptionMsg("SharePointProvider.GetGroups", 1, new string[] { ex.Message }, ex);
                            throw;
                        }
                    }
                });

            return containers;
        }

        /// <summary>
        /// Mirrors GetContainers but maps each identity to its members. Bulk answers come from
        /// IMembershipProvider implementations, and per-identity GetGroupMembers calls are used for
        /// the rest.
        /// </summary>
        public IDictionary<IdentityReference, ICollection<IdentityData>> GetMembers(IEnumerable<IdentityReference> identities)
        {
            IDictionary<IdentityReference, ICollection<IdentityData>> members = new Dictionary<IdentityReference, ICollection<IdentityData>>();

            ProviderOperationKey.Guard(
                "GETMEMBERS",
                _targetLabel,
                "",
                () =>
                {
                    //this loops through all label group providers and will attempt to get the members of the identities
                    //from whichever provider holds them
                    foreach (var sLabelProviderName in _securityManager.GetLabelGroupProviders(_targetLabel))
                    {
                        try
                        {
                            // find specific group provider context
                            var groupProviderContext = _securityManager.GetGroupProviderContext(_targetLabel, sLabelProviderName);

                            if (groupProviderContext != null)
                            {
                                if (groupProviderContext is IMembershipProvider)
                                {
                                    foreach (var member in (groupProviderContext as IMembershipProvider).GetMembers(identities))
                                    {
                                        if (!members.ContainsKey(member.Key))
                                        {
                                            members.Add(member.Key, member.Value);
                                        }
                                        else
                                        {
                                            foreach (var m in member.Value)
                                            {
                                                members[member.Key].Add(m);
                                            }
                                        }
                                    }
                                }
                                else
                                {
                                    foreach (var identity in identities)
                                    {
                                        // A list is built for every identity on this path, so an
                                        // identity with no members still ends up with an empty
                                        // collection in the result.
                                        var idMembers = new List<IdentityData>();
                                        var groupMembers = groupProviderContext.GetGroupMembers(identity.FullyQualifiedName.FullName);

                                        foreach (var member in groupMembers)
                                        {
                                            IDictionary<string, object> properties = new Dictionary<string, object>();
                                            // GetGroupMembers yields only a name and a type per
                                            // member, so the name fills Name, DisplayName and
                                            // Description alike.
                                            properties.Add("Name", member.Key);
                                            properties.Add("DisplayName", member.Key);
                                            properties.Add("Description", member.Key);

                                            // The member's IdentityType from the provider becomes
                                            // the IdentityData type.
                                            idMembers.Add(new IdentityData(new FQName(member.Key), member.Value, properties));
                                        }

                                        if (members.ContainsKey(identity))
                                        {
                                            foreach (var m in idMembers)
                                            {
                                                members[identity].Add(m);
                                            }
                                        }
                                        else
                                        {
                                            members.Add(identity, idMembers);
                                        }
                                    }
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            _logger.LogExceptionMsg("SharePointProvider.GetGroups", 1, new string[] { ex.Message }, ex);
                            throw;
                        }
                    }
                });

            return members;
        }

        /// <summary>
        /// Reads a per-thread flag from the named data slot IS_ResumeOnError. An empty slot means
        /// false. A stored value that is not a bool would throw InvalidCastException on the
        /// unboxing cast.
        /// </summary>
        internal bool ShouldContinueOnError()
        {
            object value = System.Threading.Thread.GetData(System.Threading.Thread.GetNamedDataSlot("IS_ResumeOnError"));
            return (value != null && (bool)value);
        }
    }

    /// <summary>
    /// Identifies one in-flight provider operation by method, label and identity, compared
    /// case-insensitively, so Guard can detect the same operation nested on one thread.
    /// </summary>
    internal sealed class ProviderOperationKey
    {
        public readonly string Method;
        public readonly string Label;
        public readonly string Identity;
        /// <summary>
        /// Computed once in the constructor, because the key is only used as a HashSet entry and
        /// its fields are readonly.
        /// </summary>
        public readonly int HashCode;

        /// <summary>
        /// Each thread gets its own set through ThreadSingleton, so guards on different threads
        /// never see each other's keys and the set needs no locking.
        /// </summary>
        private static HashSet<ProviderOperationKey> RunningOperations => ThreadSingleton.Get<HashSet<ProviderOperationKey>>();

        public ProviderOperationKey(string method, string label, string identity)
        {
            // Null parts become empty strings, so a null identity and an empty identity produce
            // equal keys.
            Method = method ?? "";
            Label = label ?? "";
            Identity = identity ?? "";

            // Weighting Label by 3 and Identity by 7 keeps swapped values apart. For example,
            // method A with label B hashes to h(A)^3h(B), while method B with label A gives
            // h(B)^3h(A); plain XOR would make both equal. In C#'s default unchecked context the
            // products wrap on overflow.
            HashCode =
                StringComparer.OrdinalIgnoreCase.GetHashCode(Method) ^
                StringComparer.OrdinalIgnoreCase.GetHashCode(Label) * 3 ^
                StringComparer.OrdinalIgnoreCase.GetHashCode(Identity) * 7;
        }

        /// <summary>
        /// Uses the same OrdinalIgnoreCase comparer as the hash, so keys that are equal here always
        /// hash equally; "GetGroup" and "GETGROUP" count as the same method.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (!(obj is ProviderOperationKey other))
            {
                return false;
            }

            return
                StringComparer.OrdinalIgnoreCase.Equals(Method, other.Method) &&
                StringComparer.OrdinalIgnoreCase.Equals(Label, other.Label) &&
                StringComparer.OrdinalIgnoreCase.Equals(Identity, other.Identity);
        }

        public override int GetHashCode()
        {
            return HashCode;
        }

        /// <summary>
        /// HashSet.Add returns false when an equal key is already present. In that case execute is
        /// not run, and the result comes from otherwise or is default(T), which is null for
        /// reference types. The finally block removes the key even when execute throws, so a failed
        /// call never blocks later ones.
        /// </summary>
        public static T Guard<T>(string method, string label, string identity, Func<T> execute, Func<T> otherwise = null)
        {
            var key = new ProviderOperationKey(method, label, identity);

            if (RunningOperations.Add(key))
            {
                try
                {
                    return execute();
                }
                finally
                {
                    RunningOperations.Remove(key);
                }
            }
            else
            {
                return otherwise != null ? otherwise() : default(T);
            }
        }

        /// <summary>
        /// Same rule as the generic overload; without an otherwise action a nested call is simply
        /// skipped and nothing is returned.
        /// </summary>
        public static void Guard(string method, string label, string identity, Action execute, Action otherwise = null)
        {
            var key = new ProviderOperationKey(method, label, identity);

            if (RunningOperations.Add(key))
            {
                try
                {
                    execute();
                }
                finally
                {
                    RunningOperations.Remove(key);
                }
            }
            else if (otherwise != null)
            {
                otherwise();
            }
        }
    }

    /// <summary>
    /// Strongly typed access to named strings in the SimplifiedWebExceptions resource. Each
    /// property looks up its key through one shared ResourceManager, in the culture set on Culture.
    /// A null culture means the current UI culture, and a missing key yields null from GetString.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class SimplifiedWebExceptions {
        private static global::System.Resources.ResourceManager resourceMan;
        private static global::System.Globalization.CultureInfo resourceCulture;
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal SimplifiedWebExceptions() {
        }
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                // Created on first use and then reused for every lookup.
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("SourceCode.Security.Providers.SharePoint.SimplifiedWebExceptions", typeof(SimplifiedWebExceptions).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
        internal static string BadRequest {
            get {
                return ResourceManager.GetString("BadRequest", resourceCulture);
            }
        }
        internal static string Forbidden {
            get {
                return ResourceManager.GetString("Forbidden", resourceCulture);
            }
        }
        internal static string Generic {
            get {
                return ResourceManager.GetString("Generic", resourceCulture);
            }
        }
        internal static string InternalServerError {
            get {
                return ResourceManager.GetString("InternalServerError", resourceCulture);
            }
        }
        internal static string NotFound {
            get {
                return ResourceManager.GetString("NotFound", resourceCulture);
            }
        }
        internal static string NotImplemented {
            get {
                return ResourceManager.GetString("NotImplemented", resourceCulture);
            }
        }
        internal static string PaymentRequired {
            get {
                return ResourceManager.GetString("PaymentRequired", resourceCulture);
            }
        }
        internal static string ProxyAuthenticationRequired {
            get {
                return ResourceManager.GetString("ProxyAuthenticationRequired", resourceCulture);
            }
        }
        internal static string RequestEntityTooLarge {
            get {
                return ResourceManager.GetString("RequestEntityTooLarge", resourceCulture);
            }
        }
        internal static string RequestTimeout {
            get {
                return ResourceManager.GetString("RequestTimeout", resourceCulture);
            }
        }
        internal static string RequestUriTooLong {
            get {
                return ResourceManager.GetString("RequestUriTooLong", resourceCulture);
            }
        }
        internal static string ServiceUnavailable {
            get {
                return ResourceManager.GetString("ServiceUnavailable", resourceCulture);
            }
        }
        internal static string Unauthorized {
            get {
                return ResourceManager.GetString("Unauthorized", resourceCulture);
            }
        }
        internal static string UseProxy {
            get {
                return ResourceManager.GetString("UseProxy", resourceCulture);
            }
        }
    }

    /// <summary>
    /// Keeps the group's ID and name inside Properties under the keys "ID" and "Name", so GroupID
    /// and GroupName always read and write the same dictionary that callers see.
    /// </summary>
    [Serializable]
    public class SPGroup : IGroup
    {
        public string GroupID
        {
            get => GetPropertyForName("ID");
            set => SetPropertyForName("ID", value);
        }

        public string GroupName
        {
            get => GetPropertyForName("Name");
            set => SetPropertyForName("Name", value);
        }

        public IDictionary<string, object> Properties { get; set; }

        public SPGroup()
        {
        }

        /// <summary>
        /// The dictionary is stored by reference, so the setters below also change the caller's
        /// dictionary.
        /// </summary>
        public SPGroup(Dictionary<string, object> properties)
        {
            Properties = properties;
        }

        /// <summary>
        /// For example, setting GroupName to null stores null under "Name", and reading GroupName
        /// back returns an empty string.
        /// </summary>
        private string GetPropertyForName(string name)
        {
            // Missing keys, null values and values whose text is empty all give string.Empty.
            if (Properties != null && Properties.ContainsKey(name) && !string.IsNullOrEmpty(Properties[name]?.ToString()))
            {
                return Properties[name].ToString();
            }
            else
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// Creates the dictionary on first write, so setting GroupID on an instance built with the
        /// parameterless constructor works.
        /// </summary>
        private void SetPropertyForName(string name, string value)
        {
            if (Properties == null)
            {
                Properties = new Dictionary<string, object>();
            }

            if (Properties.ContainsKey(name))
            {
                Properties[name] = value;
            }
            else
            {
                Properties.Add(name, value);
            }
        }
    }

    /// <summary>
    /// List-backed group collection in insertion order. Add is internal, so only code in this
    /// assembly can fill it, and an out-of-range index throws ArgumentOutOfRangeException from the
    /// list.
    /// </summary>
    public class SPGroupCollection : IGroupCollection, IEnumerable
    {
        private List<IGroup> _collection;

        internal SPGroupCollection()
        {
            _collection = new List<IGroup>();
        }

        public IGroup this[int index] => _collection[index];

        public IEnumerator GetEnumerator()
        {
            return _collection.GetEnumerator();
        }

        internal void Add(IGroup group)
        {
            _collection.Add(group);
        }
    }
    /// <summary>
    /// Provides access to a type T with a distinct instance per execution thread.
    /// </summary>
    /// <typeparam name="T">The type that will be exposed exclusively per thread.</typeparam>
    internal sealed class ThreadSingleton<T> where T : class, new()
    {
        /// <summary>
        /// ThreadStatic gives each thread its own field, and a field initializer would run on one
        /// thread only, so the instance is created lazily in Instance instead.
        /// </summary>
        [ThreadStatic]
        static T _instance;

        /// <summary>
        /// Retrieves a reference to a per thread static instance of type T.
        /// </summary>
        public static T Instance => _instance ?? (_instance = new T());
    }

    /// <summary>
    /// Lets callers write ThreadSingleton.Get&lt;T&gt;() instead of naming the generic class, as
    /// RunningOperations does.
    /// </summary>
    internal static class ThreadSingleton
    {
        public static T Get<T>() where T : class, new() => ThreadSingleton<T>.Instance;
    }
}
