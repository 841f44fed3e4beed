/*
 * Carries one request to resolve a section of a cached identity through the AsyncWorkItem
 * machinery. The constructor calls CheckState on the identity for the requested section before
 * storing it, and OnCompleted calls ResetState once the work finishes, so the two calls bracket
 * each request. Two requests count as equal when their identity FQN, type and section produce the
 * same hash from IdentityLockItemKey.GenerateHashCode.
 */
using SourceCode.Collections.Concurrent;
using SourceCode.Hosting.Server.Interfaces;
using SourceCode.Threading;

namespace SourceCode.Hosting.Runtime
{
    internal class IdentityResolveRequest : AsyncWorkItem
    {
        private volatile ICachedIdentity _identity;

        /// <summary>
        /// Creates the identity from its name and type through SqlCacheManager; the shorter
        /// overloads default to OperationSyncOption.Default and no manual refresh.
        /// </summary>
        public IdentityResolveRequest(FQName fqn, IdentityType type, IdentitySection section)
            : this((ICachedIdentity)SqlCacheManager.CreateIdentity(fqn, type), section)
        {
        }

        public IdentityResolveRequest(ICachedIdentity identity, IdentitySection section)
            : this(identity, section, OperationSyncOption.Default)
        {
        }

        public IdentityResolveRequest(ICachedIdentity identity, IdentitySection section, OperationSyncOption syncOption)
            : this(identity, section, syncOption, false)
        {
        }

        public IdentityResolveRequest(ICachedIdentity identity, IdentitySection section, OperationSyncOption syncOption, bool manualRefresh)
        {
            ((Identity)identity).CheckState(section);
            _identity = identity;
            Section = section;
            CurrentSyncOption = syncOption;
            ManualRefresh = manualRefresh;
        }

        protected override void OnCompleted()
        {
            ((Identity)_identity).ResetState();
        }

        public IdentitySection Section { get; set; }

        public bool ManualRefresh { get; set; }

        public ICachedIdentity Identity
        {
            get { return _identity; }
            set { _identity = value; }
        }

        public override int GetHashCode()
        {
            return IdentityLockItemKey.GenerateHashCode(this.Identity, Section);
        }

        public override bool Equals(object obj)
        {
            var other = obj as IdentityResolveRequest;
            if (other != null)
                return GetHashCode().Equals(other.GetHashCode());

            return false;
        }
    }
}
