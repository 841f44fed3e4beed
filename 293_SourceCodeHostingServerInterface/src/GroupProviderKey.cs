/*
 * Key that names a group provider by security label and provider name, with equality and hashing
 * that ignore case so it can index a dictionary or set.
 */
using System;

namespace SourceCode.Hosting.Server.Interfaces
{
    public sealed class GroupProviderKey
    {
        public string ProviderName { get; set; }

        public string SecurityLabelName { get; set; }

        public GroupProviderKey(string securityLabelName, string providerName)
        {
            SecurityLabelName = securityLabelName;
            ProviderName = providerName;
        }

        public override bool Equals(object obj)
        {
            var rhs = obj as GroupProviderKey;

            if (rhs == null)
            {
                return false;
            }

            // Both names must match ordinally ignoring case, so "Label"/"AD" equals "LABEL"/"ad",
            // and two null names count as equal.
            return String.Equals(SecurityLabelName, rhs.SecurityLabelName, StringComparison.OrdinalIgnoreCase)
                && String.Equals(ProviderName, rhs.ProviderName, StringComparison.OrdinalIgnoreCase);
        }

        public override int GetHashCode()
        {
            return StringComparer.OrdinalIgnoreCase.GetHashCode(SecurityLabelName) * 7
                ^ StringComparer.OrdinalIgnoreCase.GetHashCode(ProviderName);
        }
    }
}
