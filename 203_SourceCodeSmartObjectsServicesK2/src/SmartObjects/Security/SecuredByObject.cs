/*
 * Converts the description of a SmartObject secured through an association, between the
 * management-service type and a flat record. Thirteen scalar fields are copied one-to-one in both
 * directions. The only member that changes shape is AssociationPathIds, a list of long IDs on the
 * service side and a JSON array string on the record.
 */
namespace SourceCode.SmartObjects.Services.K2Management.SmartObjects.Security
{
    using System;
    using System.Collections.Generic;
    using Newtonsoft.Json;
    using SourceCode.SmartObjects.Services.K2Management.Properties;

    public class SecuredByObject
    {
        public Guid PolicyGuid { get; set; }

        public Guid SmartObjectGuid { get; set; }

        public string SmartObjectDisplayName { get; set; }

        public string SystemName { get; set; }

        public string DisplayName { get; set; }

        public string AssociationName { get; set; }

        public string IdColumnName { get; set; }

        public string Prop1SysName { get; set; }

        public string Prop1DisplayName { get; set; }

        public string Prop2SysName { get; set; }

        public string Prop2DisplayName { get; set; }

        public string AssociationPath { get; set; }

        public string AssociationPathIds { get; set; }

        public Guid ParentSmartObjectGuid { get; set; }

        internal static SecuredByObject Convert(SourceCode.SmartObjects.Services.SmartBox.Management.SecuredByObject securedByObject)
        {
            if (securedByObject == null)
            {
                return null;
            }

            // Both Convert overloads list the same thirteen fields, so a field added to one has to
            // be added to the other for it to survive a round trip.
            var result = new SecuredByObject
            {
                AssociationName = securedByObject.AssociationName,
                AssociationPath = securedByObject.AssociationPath,
                DisplayName = securedByObject.DisplayName,
                IdColumnName = securedByObject.IdColumnName,
                ParentSmartObjectGuid = securedByObject.ParentSmartObjectGuid,
                PolicyGuid = securedByObject.PolicyGuid,
                Prop1DisplayName = securedByObject.Prop1DisplayName,
                Prop1SysName = securedByObject.Prop1SysName,
                Prop2DisplayName = securedByObject.Prop2DisplayName,
                Prop2SysName = securedByObject.Prop2SysName,
                SmartObjectGuid = securedByObject.SmartObjectGuid,
                SmartObjectDisplayName = securedByObject.SmartObjectDisplayName,
                SystemName = securedByObject.SystemName
            };

            // A null or empty ID list leaves AssociationPathIds null rather than "[]"; a list
            // holding 12 and 34 becomes "[12,34]".
            if (securedByObject.AssociationPathIds != null && securedByObject.AssociationPathIds.Count > 0)
            {
                result.AssociationPathIds = JsonConvert.SerializeObject(securedByObject.AssociationPathIds);
            }

            return result;
        }

        internal static SourceCode.SmartObjects.Services.SmartBox.Management.SecuredByObject Convert(SecuredByObject securedByObject)
        {
            if (securedByObject == null)
            {
                return null;
            }

            var result = new SourceCode.SmartObjects.Services.SmartBox.Management.SecuredByObject
            {
                AssociationName = securedByObject.AssociationName,
                AssociationPath = securedByObject.AssociationPath,
                DisplayName = securedByObject.DisplayName,
                IdColumnName = securedByObject.IdColumnName,
                ParentSmartObjectGuid = securedByObject.ParentSmartObjectGuid,
                PolicyGuid = securedByObject.PolicyGuid,
                Prop1DisplayName = securedByObject.Prop1DisplayName,
                Prop1SysName = securedByObject.Prop1SysName,
                Prop2DisplayName = securedByObject.Prop2DisplayName,
                Prop2SysName = securedByObject.Prop2SysName,
                SmartObjectGuid = securedByObject.SmartObjectGuid,
                SmartObjectDisplayName = securedByObject.SmartObjectDisplayName,
                SystemName = securedByObject.SystemName
            };

            // A null, empty or whitespace string skips parsing and leaves the new object's list as
            // constructed; otherwise the parsed IDs are appended to that list with AddRange.
            if (!string.IsNullOrWhiteSpace(securedByObject.AssociationPathIds))
            {
                try
                {
                    result.AssociationPathIds.AddRange(JsonConvert.DeserializeObject<List<long>>(securedByObject.AssociationPathIds));
                }
                catch (Exception ex)
                {
                    // Malformed JSON, or numbers that do not fit a long, are rethrown as a
                    // SerializationException carrying the AssociationPathIdsIncorrectFormat
                    // message and the original exception.
                    throw new System.Runtime.Serialization.SerializationException(Resources.AssociationPathIdsIncorrectFormat, ex);
                }
            }

            return result;
        }
    }
}
