using System.Collections.Generic;
using System.Data;
using System.Linq;
using SourceCode.Data;
using SourceCode.Hosting.Server.Interfaces;

namespace SourceCode.Hosting.Runtime.IdentityService
{
    /// <summary>
    /// Represents cached identities that are stored in a specific <see cref="DataTable"/> representation.
    /// </summary>
    /// <seealso cref="DbArrayValue" />
    internal sealed class CachedIdentityArrayValue : DbArrayValue
    {
        /// <summary>
        /// The cached identities.
        /// </summary>
        private readonly IEnumerable<ICachedIdentity> _cachedIdentities;

        /// <summary>
        /// Gets the type of the user-defined table type.
        /// </summary>
        /// <returns>The type of the table type.</returns>
        protected override string SubType =>
            "[Identity].[IdentityBatch]";

        /// <summary>
        /// Initializes a new instance of the <see cref="CachedIdentityArrayValue"/> class.
        /// </summary>
        /// <param name="cachedIdentities">The cached identities.</param>
        public CachedIdentityArrayValue(IEnumerable<ICachedIdentity> cachedIdentities)
        {
            _cachedIdentities = cachedIdentities;
        }

        /// <summary>
        /// Gets a representative data table that demonstrates the full schema of the associated user-defined table type.
        /// </summary>
        /// <returns>The representative data table.</returns>
        protected override DataTable GetRepresentativeTable()
        {
            // Column order and types must match [Identity].[IdentityBatch] and the slot order in
            // the enumerator below; adding a column means changing both places and the array size.
            return new DataTable
            {
                Columns =
                {
                    {"FQN", typeof (string)},
                    {"Name", typeof (string)},
                    {"Label", typeof (string)},
                    {"Type", typeof (byte)},
                    {"Enabled", typeof (bool)},
                    {"Properties", typeof (string)},
                    {"ExpireOn", typeof (System.DateTime)},
                    {"ExpireInterval", typeof (int)},
                    {"Resolved", typeof (bool)},
                    {"ContainersResolved", typeof (bool)},
                    {"ContainersExpireOn", typeof (System.DateTime)},
                    {"MembersResolved", typeof (bool)},
                    {"MembersExpireOn", typeof (System.DateTime)},
                    {"Dynamic", typeof (bool)},
                    {"ProviderData", typeof(string) }
                }
            };
        }

        /// <summary>
        /// Gets the enumerator.
        /// </summary>
        /// <returns>The enumerator</returns>
        public override IEnumerator<object[]> GetEnumerator()
        {
            // One array is reused for every row and returned each time, so a consumer that keeps
            // the arrays ends up with copies of the last identity.
            var values = new object[15];
            return
                _cachedIdentities.Select(
                    x =>
                    {
                        // Called first so its result can limit Resolved below; when it returns
                        // false, the row is stored as not resolved.
                        var result = x.GetPropertiesAsXml(out var propertiesAsXml);
                        values[0] = x.FullyQualifiedName.FQN;
                        values[1] = x.FullyQualifiedName.FullName;
                        values[2] = x.FullyQualifiedName.Label;
                        values[3] = (byte) x.Type;
                        values[4] = x.Enabled;
                        values[5] = propertiesAsXml;
                        values[6] = x.ExpireOn;
                        // The interval is sent in whole seconds cast to int, so 90.7 seconds is
                        // stored as 90.
                        values[7] = (int) x.ExpireInterval.TotalSeconds;
                        values[8] = x.Resolved && result;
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
