/*
 * Converts secured items between the management-service type and a flat record that carries its
 * lists as strings. Display properties become one comma-separated string, and the primary key
 * column values become both a readable comma-separated IdDisplay and a JSON copy in
 * ColumnNameValues. The reverse direction rebuilds both lists from those strings and does not read
 * IdDisplay.
 */
namespace SourceCode.SmartObjects.Services.K2Management.SmartObjects.Security
{
    using System;
    using System.Linq;
    using Newtonsoft.Json;
    using SourceCode.SmartObjects.Services.K2Management.Properties;
    using SourceCode.SmartObjects.Services.SmartBox.Management;

    public class SecuredByItem
    {
        public string IdDisplay { get; set; }

        public string DisplayProperty { get; set; }

        public int MembershipCount { get; set; }

        public bool IsSecured { get; set; }

        public string ColumnNameValues { get; set; }

        internal static SecuredByItem Convert(SourceCode.SmartObjects.Services.SmartBox.Management.SecuredByItem securedByItem)
        {
            if (securedByItem == null)
            {
                return null;
            }

            var result = new SecuredByItem
            {
                DisplayProperty = string.Join(", ", securedByItem.DisplayProperties),
                IsSecured = securedByItem.IsSecured,
                MembershipCount = securedByItem.MembershipCount,
            };

            if (securedByItem.ColumnNameValues != null && securedByItem.ColumnNameValues.Count() > 0)
            {
                // Example: key column values 7 and EU give IdDisplay "7, EU"; with a null or empty
                // key list, both IdDisplay and ColumnNameValues stay null.
                result.IdDisplay = string.Join(", ", securedByItem.ColumnNameValues.Select(a => a.ColumnValue));
                result.ColumnNameValues = JsonConvert.SerializeObject(securedByItem.ColumnNameValues);
            }

            return result;
        }

        internal static SourceCode.SmartObjects.Services.SmartBox.Management.SecuredByItem Convert(SecuredByItem securedByItem)
        {
            if (securedByItem == null)
            {
                return null;
            }

            var svalue = new SourceCode.SmartObjects.Services.SmartBox.Management.SecuredByItem
            {
                IsSecured = securedByItem.IsSecured,
                MembershipCount = securedByItem.MembershipCount
            };

            if (!string.IsNullOrWhiteSpace(securedByItem.DisplayProperty))
            {
                // Splitting on every comma and trimming undoes the ", " join: "Name, Email"
                // becomes the entries "Name" and "Email".
                svalue.DisplayProperties = securedByItem.DisplayProperty.Split(',').Select(d => d.Trim()).ToList();
            }

            if (!string.IsNullOrWhiteSpace(securedByItem.ColumnNameValues))
            {
                try
                {
                    svalue.ColumnNameValues = JsonConvert.DeserializeObject<System.Collections.Generic.IList<PrimaryKeyValue>>(securedByItem.ColumnNameValues);
                }
                catch (Exception ex)
                {
                    // Any deserialization failure is rethrown as a SerializationException with the
                    // SecuredByItemColumnNameValuesIncorrectJson message and the original
                    // exception inside.
                    throw new System.Runtime.Serialization.SerializationException(Resources.SecuredByItemColumnNameValuesIncorrectJson, ex);
                }
            }

            return svalue;
        }
    }
}
