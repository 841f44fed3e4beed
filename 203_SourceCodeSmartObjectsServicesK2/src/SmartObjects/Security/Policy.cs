/*
 * Converts a security policy between the management-service type and this flat record, in both
 * directions. The forward direction also turns the creator and modifier account names into display
 * names, through the IdentityService and SecurityManager held statically on the server base class,
 * so it depends on that shared state. Enabled on the service side maps to IsEnabled here.
 */
namespace SourceCode.SmartObjects.Services.K2Management.SmartObjects.Security
{
    using System;
    using SourceCode.Hosting.Server.Interfaces;

    public class Policy
    {
        public Guid PolicyGuid { get; set; }

        public Guid SmartObjectGuid { get; set; }

        public Guid SmartBoxGuid { get; set; }

        public bool IsEnabled { get; set; }

        public bool IsSmartObjectSecured { get; set; }

        public string CreatedBy { get; set; }

        public string CreatedByDisplayName { get; set; }

        public DateTime CreatedDate { get; set; }

        public string ModifiedBy { get; set; }

        public string ModifiedByDisplayName { get; set; }

        public DateTime ModifiedDate { get; set; }

        internal static Policy Convert(SourceCode.SmartObjects.Services.SmartBox.Management.Policy policy)
        {
            Policy result = null;

            // A null source does not give null: it gives a placeholder with empty GUIDs, disabled,
            // marked as SmartObject-secured, with minimum dates and no creator, modifier or
            // display names.
            if (policy == null)
            {
                result = new Policy
                 {
                     PolicyGuid = Guid.Empty,
                     SmartObjectGuid = Guid.Empty,
                     SmartBoxGuid = Guid.Empty,
                     IsEnabled = false,
                     IsSmartObjectSecured = true,
                     CreatedDate = DateTime.MinValue,
                     CreatedBy = null,
                     ModifiedBy = null,
                     ModifiedDate = DateTime.MinValue
                 };
            }
            else
            {
                result = new Policy
                {
                    PolicyGuid = policy.PolicyGuid,
                     SmartObjectGuid = policy.SmartObjectGuid,
                     SmartBoxGuid = policy.SmartBoxGuid,
                     IsEnabled = policy.Enabled,
                     IsSmartObjectSecured = policy.IsSmartObjectSecured,
                     CreatedDate = policy.CreatedDate,
                     CreatedBy = policy.CreatedBy,
                     ModifiedBy = policy.ModifiedBy,
                     ModifiedDate = policy.ModifiedDate
                 };

                // Each account name is first made fully qualified, then looked up as a User
                // identity, and only that identity's DisplayName is kept; these two lookups are
                // the only calls to the shared services in this file.
                result.CreatedByDisplayName = K2ManagementServerBase.IdentityService.GetIdentityFromName(K2ManagementServerBase.SecurityManager.GetFullyQualifiedName(policy.CreatedBy), IdentityType.User).DisplayName;
                result.ModifiedByDisplayName = K2ManagementServerBase.IdentityService.GetIdentityFromName(K2ManagementServerBase.SecurityManager.GetFullyQualifiedName(policy.ModifiedBy), IdentityType.User).DisplayName;
            }

            return result;
        }

        /// <summary>
        /// Returns null for null; the two display names are not carried back, since the forward
        /// direction only derives them from CreatedBy and ModifiedBy.
        /// </summary>
        internal static SourceCode.SmartObjects.Services.SmartBox.Management.Policy Convert(Policy policy)
        {
            if (policy == null)
            {
                return null;
            }

            return new SourceCode.SmartObjects.Services.SmartBox.Management.Policy
                {
                    PolicyGuid = policy.PolicyGuid,
                    SmartObjectGuid = policy.SmartObjectGuid,
                    SmartBoxGuid = policy.SmartBoxGuid,
                    Enabled = policy.IsEnabled,
                    IsSmartObjectSecured = policy.IsSmartObjectSecured,
                    CreatedDate = policy.CreatedDate,
                    CreatedBy = policy.CreatedBy,
                    ModifiedBy = policy.ModifiedBy,
                    ModifiedDate = policy.ModifiedDate
                };
        }
    }
}
