/*
 * Converts a SmartObject on a secured association path between the management-service type and a
 * flat record. The forward Convert turns the GUID path and association IDs into JSON strings,
 * joins the path display names with "//", builds Association as a JSON array of path steps with
 * their parents, and sets an Explanation text. The reverse Convert parses only the GUID path and
 * association IDs back, so Level, the joined names, Association and Explanation are not carried
 * back.
 */
namespace SourceCode.SmartObjects.Services.K2Management.SmartObjects.Security
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Newtonsoft.Json;
    using SourceCode.SmartObjects.Services.K2Management.Properties;

    public class SecuredObject
    {
        public Guid SmartObjectGuid { get; set; }

        public string SmartObjectGuidPath { get; set; }

        public string SmartObjectPathDisplayNames { get; set; }

        public string SmartObjectDisplayName { get; set; }

        public string AssociationDisplayName { get; set; }

        public string AssociationSystemName { get; set; }

        public string AssociationPathIds { get; set; }

        /// <summary>
        /// Association and Explanation have private setters and are filled only by the forward
        /// Convert.
        /// </summary>
        public string Association { get; private set; }

        public int Level { get; set; }

        public bool IsSecured { get; set; }

        public string Explanation { get; private set; }

        internal static SecuredObject Convert(SourceCode.SmartObjects.Services.SmartBox.Management.SecuredObject securedObject)
        {
            if (securedObject == null)
            {
                return null;
            }

            var result = new SecuredObject
            {
                SmartObjectGuid = securedObject.SmartObjectGuid,
                SmartObjectDisplayName = securedObject.SmartObjectDisplayName,
                AssociationDisplayName = securedObject.AssociationDisplayName,
                AssociationSystemName = securedObject.AssociationSystemName,
            };

            if (securedObject.SmartObjectGuidPath != null)
            {
                if (securedObject.SmartObjectGuidPath.Any())
                {
                    result.SmartObjectGuidPath = JsonConvert.SerializeObject(securedObject.SmartObjectGuidPath);
                }
            }

            if (securedObject.SmartObjectPathDisplayNames != null)
            {
                if (securedObject.SmartObjectPathDisplayNames.Any())
                {
                    // Example: names "Customer" and "Order" become "Customer//Order"; a null or
                    // empty list leaves the property null.
                    result.SmartObjectPathDisplayNames = string.Join("//", securedObject.SmartObjectPathDisplayNames);
                }
            }

            if (securedObject.AssociationPathIds != null)
            {
                if (securedObject.AssociationPathIds.Any())
                {
                    result.AssociationPathIds = JsonConvert.SerializeObject(securedObject.AssociationPathIds);
                }
            }

            result.Level = securedObject.Level;

            // Set Association as a JSON array 
            var items = new SecuredObjectPathItem[securedObject.SmartObjectGuidPath.Count];
            var parent = Guid.Empty;
            // One item per GUID in the path, each paired with the display name at the same index.
            // Example: path A, B with names "Customer", "Order" gives Customer with GUID A and
            // parent Guid.Empty, then Order with GUID B and parent A.
            for (int i = 0; i < securedObject.SmartObjectGuidPath.Count; i++)
            {
                var value = securedObject.SmartObjectGuidPath[i];
                var item = securedObject.SmartObjectPathDisplayNames[i];

                // Skip the parent of the first item
                if (i > 0)
                {
                    // parent is reassigned from the previous path entry on every later step, so
                    // only the item at index 0 keeps Guid.Empty.
                    parent = securedObject.SmartObjectGuidPath[i - 1];
                }

                items[i] = new SecuredObjectPathItem
                {
                    SmartObjectDisplayName = item,
                    SmartObjectGuid = value.ToString("D"), // D = 12345678-1234-1234-1234-123456789abc
                    SmartObjectParent = parent.ToString("D")
                };
            }

            result.IsSecured = securedObject.IsSecured;
            result.Association = JsonConvert.SerializeObject(items);
            // Explanation is the SecuredObjectMessage_Policy resource text when secured and an
            // empty string otherwise, never null.
            result.Explanation = CreateExplanation(securedObject.IsSecured);

            return result;
        }

        internal static SourceCode.SmartObjects.Services.SmartBox.Management.SecuredObject Convert(SecuredObject securedObject)
        {
            if (securedObject == null)
            {
                return null;
            }

            var result = new SourceCode.SmartObjects.Services.SmartBox.Management.SecuredObject
            {
                SmartObjectGuid = securedObject.SmartObjectGuid,
                SmartObjectDisplayName = securedObject.SmartObjectDisplayName,
                AssociationDisplayName = securedObject.AssociationDisplayName,
                AssociationSystemName = securedObject.AssociationSystemName,
                IsSecured = securedObject.IsSecured
            };

            // Each list string is parsed only when it is not null or whitespace, and the parsed
            // values are appended to the list held by the new service object; malformed JSON
            // raises a SerializationException with a message resource for that list and the
            // original exception inside.
            if (!string.IsNullOrWhiteSpace(securedObject.SmartObjectGuidPath))
            {
                try
                {
                    result.SmartObjectGuidPath.AddRange(JsonConvert.DeserializeObject<List<Guid>>(securedObject.SmartObjectGuidPath));
                }
                catch (Exception ex)
                {
                    throw new System.Runtime.Serialization.SerializationException(Resources.SmartObjectGuidPathIncorrectFormat, ex);
                }
            }

            if (!string.IsNullOrWhiteSpace(securedObject.AssociationPathIds))
            {
                try
                {
                    result.AssociationPathIds.AddRange(JsonConvert.DeserializeObject<List<long>>(securedObject.AssociationPathIds));
                }
                catch (Exception ex)
                {
                    throw new System.Runtime.Serialization.SerializationException(Resources.AssociationPathIdsIncorrectFormat, ex);
                }
            }

            return result;
        }

        private static string CreateExplanation(bool isSecured)
        {
            if (isSecured)
            {
                return Resources.SecuredObjectMessage_Policy;
            }

            return string.Empty;
        }

        /// <summary>
        /// Used only to build the Association JSON, so its property names become the keys of each
        /// array element.
        /// </summary>
        private class SecuredObjectPathItem
        {
            public string SmartObjectDisplayName { get; set; }

            public string SmartObjectGuid { get; set; }

            public string SmartObjectParent { get; set; }
        }
    }
}
