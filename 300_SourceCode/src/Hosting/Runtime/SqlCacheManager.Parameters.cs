/*
 * Turns a sequence of cached identities into rows of the [Identity].[IdentityBatch] table type for
 * a database array parameter. GetRepresentativeTable declares 15 columns, and GetEnumerator yields
 * one object array per identity with its slots in the same column order. A column added or moved
 * in one of them must be matched in the other.
 */
using SourceCode.Hosting.Server.Interfaces;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace SourceCode.Hosting.Runtime
{
    internal sealed class CachedIdentityArrayValue : SourceCode.Data.DbArrayValue
    {
        private readonly IEnumerable<ICachedIdentity> _cachedIdentities;

        protected override string SubType => "[Identity].[IdentityBatch]";

        public CachedIdentityArrayValue(IEnumerable<ICachedIdentity> cachedIdentities)
        {
            _cachedIdentities = cachedIdentities;
        }

        protected override DataTable GetRepresentativeTable()
        {
            return new DataTable
            {
                Columns = {
                {"FQN", typeof(string)},
                {"Name", typeof(string)},
                {"Label", typeof(string)},
                {"Type", typeof(byte)},
                {"Enabled", typeof(bool)},
                {"Properties", typeof(string)},
                {"ExpireOn", typeof(System.DateTime)},
                {"ExpireInterval", typeof(int)},
                {"Resolved", typeof(bool)},
                {"ContainersResolved", typeof(bool)},
                {"ContainersExpireOn", typeof(System.DateTime)},
                {"MembersResolved", typeof(bool)},
                {"MembersExpireOn", typeof(System.DateTime)},
                {"Dynamic", typeof(bool)},
                {"ProviderData", typeof(string)},
                }
            };
        }

        public override IEnumerator<object[]> GetEnumerator()
        {
            // One array is reused for every row, so each yielded row is overwritten when the
            // enumerator advances and must be consumed before moving on.
            object[] values = new object[15];
            return _cachedIdentities.Select(x =>
            {
                bool propertiesSerialized = IdentityExtensions.GetPropertiesAsXml(x, out string props);

                values[0] = x.FullyQualifiedName.FQN;
                values[1] = x.FullyQualifiedName.FullName;
                values[2] = x.FullyQualifiedName.Label;
                values[3] = (byte)x.Type;
                values[4] = x.Enabled;
                values[5] = props;
                values[6] = x.ExpireOn;
                // Stored as whole seconds with the fraction dropped, so 90.7 seconds becomes 90.
                values[7] = (int)x.ExpireInterval.TotalSeconds;
                // An identity is sent as resolved only if its properties were also serialized to
                // XML; otherwise Resolved is false.
                values[8] = x.Resolved & propertiesSerialized;
                values[9] = x.ContainersResolved;
                values[10] = x.ContainersExpireOn;
                values[11] = x.MembersResolved;
                values[12] = x.MembersExpireOn;
                values[13] = x.Dynamic;
                values[14] = x.ProviderData;
                return values;
            }).GetEnumerator();
        }
    }
}
