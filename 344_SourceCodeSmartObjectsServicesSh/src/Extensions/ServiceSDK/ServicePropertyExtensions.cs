/*
 * Extension methods that shape a Property from SharePoint field metadata. AssignTypeMapping reads
 * the SharePoint type name held in Property.Type and replaces it with a SmartObject type and a CLR
 * type name. Lookup fields are typed by the field they point at, which is read from the property's
 * service properties, so that metadata must be in place before mapping. The other helpers set or
 * add service property entries, and AddServiceObjectProperty returns the same property for
 * chaining.
 */
using System.Globalization;

using SourceCode.SmartObjects.Services.ServiceSDK.Objects;
using SourceCode.SmartObjects.Services.ServiceSDK.Types;
using SourceCode.SmartObjects.Services.SharePoint15.Common.Constants;
using SourceCode.SmartObjects.Services.SharePoint15.Common.Models.Interfaces;

namespace SourceCode.SmartObjects.Services.SharePoint15.Common.Extensions.ServiceSDK
{
    /// <summary>
    /// Extension to the <see cref="Property" />
    /// </summary>
    public static class ServicePropertyExtensions
    {
        /// <summary>
        /// Assign the correct type to a <see cref="Property"/>
        /// </summary>
        /// <param name="property"></param>
        public static void AssignTypeMapping(this Property property)
        {
            // A null property is ignored rather than reported.
            if (property == null)
                return;

            // Type holds the SharePoint type name on entry and a CLR type name on exit, so a
            // second call on the same property, for example with Type now 'System.Int32', falls to
            // the default branch and ends as Text/System.String.
            switch (property.Type)
            {
                case "File":
                    // File fields are exposed as hyperlinks that carry a string value.
                    property.SoType = SoType.HyperLink;
                    property.Type = "System.String";
                    break;
                case "Integer":
                case "Counter":
                    property.SoType = SoType.Number;
                    property.Type = "System.Int32";
                    break;
                case "Number":
                    // Number fields map to Decimal carried as a double, while Currency fields map
                    // to Decimal carried as System.Decimal.
                    property.SoType = SoType.Decimal;
                    property.Type = "System.Double";
                    break;
                case "Currency":
                    property.SoType = SoType.Decimal;
                    property.Type = "System.Decimal";
                    break;
                case "Text":
                case "Choice":
                case "MultiChoice":
                    property.SoType = SoType.Text;
                    property.Type = "System.String";
                    break;
                case "Note":
                    property.SoType = SoType.Memo;
                    property.Type = "System.String";
                    break;
                case "URL":
                    property.SoType = SoType.Text;
                    property.Type = "System.String";
                    break;
                case "DateTime":
                case "PublishingScheduleStartDateFieldType":
                case "PublishingScheduleEndDateFieldType":
                    property.SoType = SoType.DateTime;
                    property.Type = "System.DateTime";
                    break;
                case "Boolean":
                case "Attachments":
                case "Recurrence":
                case "AllDayEvent":
                    property.SoType = SoType.YesNo;
                    property.Type = "System.Boolean";
                    break;
                case "User":
                    property.SoType = SoType.Text;
                    property.Type = "System.String";
                    // Besides the text mapping, a User=true service property marks the property as
                    // a user field.
                    property.MetaData.ServiceProperties.Add("User", "true");
                    break;
                case "Lookup":
                    // Lookups are typed by the field they point at, as chosen in AssignLookupType.
                    property.AssignLookupType();
                    break;
                // Any type name not listed above, including one that has already been mapped,
                // becomes plain text.
                default:
                    property.SoType = SoType.Text;
                    property.Type = "System.String";
                    break;
            }
        }

        private static void AssignLookupType(this Property property)
        {
            // Without a lookupfield entry nothing changes: SoType keeps its previous value and
            // Type stays 'Lookup'.
            if (property.MetaData.ServiceProperties.Contains("lookupfield"))
            {
                // The target field name is upper-cased with the invariant culture, so 'Modified',
                // 'modified' and 'MODIFIED' all map to DateTime; ID maps to an integer and every
                // other name maps to text.
                switch (property.MetaData.ServiceProperties["lookupfield"].ToString().ToUpper(CultureInfo.InvariantCulture))
                {
                    case "MODIFIED":
                        property.SoType = SoType.DateTime;
                        property.Type = "System.DateTime";
                        break;
                    case "ID":
                        property.SoType = SoType.Number;
                        property.Type = "System.Int32";
                        break;
                    default:
                        property.SoType = SoType.Text;
                        property.Type = "System.String";
                        break;
                }
            }
        }

        /// <summary>
        /// Change the Value property internal type from Lookup to Text
        /// </summary>
        /// <param name="property"></param>
        public static void ChangeInternalValuePropertyType(this Property property)
        {
            // The check lowercases the name first, so any name containing Value in any case, such
            // as Editor_Value, matches.
            if (property.Name.ToLower().Contains("value"))
            {
                // The key is the lowercased SharePointField.TypeAsString name, so the property's
                // metadata records the field type as Text.
                property.MetaData.ServiceProperties[SharePointField.TypeAsString.ToLower()] = "Text";
            }
        }

        public static Property AddServiceObjectProperty<T>(this Property serviceProperty, global::System.Collections.Generic.KeyValuePair<string, T> serviceObjectKeyValuePair)
        {
            // The pair's key and value become a service property entry, and the same property is
            // returned so calls can be chained.
            serviceProperty.MetaData.ServiceProperties.Add(serviceObjectKeyValuePair.Key, serviceObjectKeyValuePair.Value);
            return serviceProperty;
        }
    }
}
