/*
 * Converts row access entries between the management-service type and a flat record. Going in, the
 * GroupType string selects the identity type and the Identifier is resolved through the shared
 * identity service to get a display name; going out, the record's fields are copied back, except
 * GroupTypeName.
 */
namespace SourceCode.SmartObjects.Services.K2Management.SmartObjects.Security
{
    using System;
    using SourceCode.Hosting.Server.Interfaces;
    using SourceCode.SmartObjects.Services.K2Management.Properties;

    public class RowAccess
    {
        public string Id { get; set; }

        public string GroupType { get; set; }

        public string GroupTypeName { get; set; }

        public string DisplayName { get; set; }

        public string Identifier { get; set; }

        public int SecuredItemCount { get; set; }

        internal static RowAccess Convert(SourceCode.SmartObjects.Services.SmartBox.Management.RowAccess rowAccess)
        {
            if (rowAccess == null)
            {
                return null;
            }

            var securityLabel = new FQName(rowAccess.Identifier);

            IdentityType targetIdentityType;
            // Enum.TryParse is case-sensitive here, so GroupType must match an IdentityType name
            // exactly (a numeric string also parses); anything else throws with the
            // InvalidIdentityType resource message.
            if (!Enum.TryParse(rowAccess.GroupType, out targetIdentityType))
            {
                throw new Exception(string.Format(Resources.InvalidIdentityType, rowAccess.GroupType));
            }

            ICachedIdentity identity = K2ManagementServerBase.IdentityService.GetIdentityFromName(securityLabel, targetIdentityType);

            // An identity with a null or empty display name falls back to the Name of its fully
            // qualified name; GroupTypeName is the parsed enum's name.
            return new RowAccess
            {
                DisplayName = !string.IsNullOrEmpty(identity.DisplayName) ? identity.DisplayName : identity.FullyQualifiedName.Name,
                GroupType = rowAccess.GroupType,
                GroupTypeName = targetIdentityType.ToString(),
                Id = rowAccess.Id,
                Identifier = rowAccess.Identifier,
                SecuredItemCount = rowAccess.SecuredItemCount
            };
        }

        internal static SourceCode.SmartObjects.Services.SmartBox.Management.RowAccess Convert(RowAccess rowAccess)
        {
            if (rowAccess == null)
            {
                return null;
            }

            return new SourceCode.SmartObjects.Services.SmartBox.Management.RowAccess
            {
                DisplayName = rowAccess.DisplayName,
                GroupType = rowAccess.GroupType,
                Id = rowAccess.Id,
                Identifier = rowAccess.Identifier,
                SecuredItemCount = rowAccess.SecuredItemCount
            };
        }
    }
}
