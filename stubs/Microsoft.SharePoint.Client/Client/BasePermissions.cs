// Stand-in for SharePoint's client object model (see Microsoft.SharePoint.Client.csproj).

namespace Microsoft.SharePoint.Client
{
    /// <summary>A set of permissions, one bit a permission kind.</summary>
    public class BasePermissions : ClientValue
    {
        private ulong _bits;
        public void Set(PermissionKind perm) => _bits |= 1UL << (int)perm;
        public void Clear(PermissionKind perm) => _bits &= ~(1UL << (int)perm);
        public bool Has(PermissionKind perm) => (_bits & (1UL << (int)perm)) != 0;
        public long High { get { return (long)(_bits >> 32); } set { _bits = (_bits & 0xFFFFFFFFUL) | ((ulong)value << 32); } }
        public long Low { get { return (long)(_bits & 0xFFFFFFFFUL); } set { _bits = (_bits & 0xFFFFFFFF00000000UL) | ((ulong)value & 0xFFFFFFFFUL); } }
    }
}
