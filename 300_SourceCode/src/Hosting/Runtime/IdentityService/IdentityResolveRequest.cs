using SourceCode.Collections.Concurrent;
using SourceCode.Hosting.Runtime.IdentityService.Threading;
using SourceCode.Hosting.Server.Interfaces;
using SourceCode.Threading;

namespace SourceCode.Hosting.Runtime.IdentityService
{
    /// <summary>
    /// Identity resolve request from a cold start
    /// </summary>
    internal class IdentityResolveRequest : AsyncWorkItem
    {
        /// <summary>
        /// The _identity
        /// </summary>
        private volatile ICachedIdentity _identity;

        /// <summary>
        /// Initializes a new instance of the <see cref="IdentityResolveRequest"/> class.
        /// </summary>
        /// <param name="fqn">The FQN.</param>
        /// <param name="type">The type.</param>
        /// <param name="section">The section.</param>
        public IdentityResolveRequest(FQName fqn, IdentityType type, IdentitySection section)
            : this(SqlCacheManager.CreateIdentity(fqn, type), section)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="IdentityResolveRequest"/> class.
        /// </summary>
        /// <param name="identity">The identity.</param>
        /// <param name="section">The section.</param>
        public IdentityResolveRequest(ICachedIdentity identity, IdentitySection section)
            : this(identity, section, OperationSyncOption.Block)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="IdentityResolveRequest"/> class.
        /// </summary>
        /// <param name="identity">The identity.</param>
        /// <param name="section">The section.</param>
        /// <param name="syncOption">The sync option.</param>
        public IdentityResolveRequest(ICachedIdentity identity, IdentitySection section, OperationSyncOption syncOption)
            : this(identity, section, syncOption, false)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="IdentityResolveRequest"/> class.
        /// </summary>
        /// <param name="identity">The identity.</param>
        /// <param name="section">The section.</param>
        /// <param name="syncOption">The sync option.</param>
        /// <param name="manualRefresh">If true, will get latest regardless</param>
        public IdentityResolveRequest(ICachedIdentity identity, IdentitySection section, OperationSyncOption syncOption, bool manualRefresh)
        {
            // The field is volatile, so a new Identity value set on one thread is seen by readers
            // on other threads.
            this._identity = identity;
            Section = section;
            CurrentSyncOption = syncOption;
            ManualRefresh = manualRefresh;
        }

        /// <summary>
        /// Called when [completed].
        /// </summary>
        protected override void OnCompleted()
        {
        }

        /// <summary>
        /// Gets or sets the section.
        /// </summary>
        /// <value>The section.</value>
        public IdentitySection Section { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether [manual refresh].
        /// </summary>
        /// <value><c>true</c> if [manual refresh]; otherwise, <c>false</c>.</value>
        public bool ManualRefresh { get; set; }

        /// <summary>
        /// Gets or sets the identity.
        /// </summary>
        /// <value>The identity.</value>
        public ICachedIdentity Identity
        {
            get { return _identity; }
            set { _identity = value; }
        }

        /// <summary>
        /// Serves as a hash function for a particular type.
        /// </summary>
        /// <returns>
        /// A hash code for the current <see cref="T:System.Object" />.
        /// </returns>
        public override int GetHashCode()
        {
            // The hash code depends only on the identity and section, so two requests for the same
            // pair count as equal.
            return IdentityLockItemKey.GenerateHashCode(Identity, Section);
        }

        /// <summary>
        /// Determines whether the specified <see cref="object" />, is equal to this instance.
        /// </summary>
        /// <param name="obj">The <see cref="object" /> to compare with this instance.</param>
        /// <returns>
        ///   <c>true</c> if the specified <see cref="object" /> is equal to this instance; otherwise, <c>false</c>.
        /// </returns>
        public override bool Equals(object obj)
        {
            var request = obj as IdentityResolveRequest;
            if (request != null)
            {
                // Equality compares hash codes only, so requests for different identities whose
                // codes collide are also treated as equal.
                return GetHashCode().Equals(request.GetHashCode());
            }

            return false;
        }
    }
}
