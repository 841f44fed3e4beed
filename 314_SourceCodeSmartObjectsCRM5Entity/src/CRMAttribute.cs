/*
 * Turns one CRM attribute's metadata into a SmartObject property and appends it to the given
 * service object. DescribeSchema picks a display name and makes it unique against properties
 * already on the object. It records the primary key name on the object, maps the CRM attribute
 * type to an SoType and a .NET type name, and stores extra mapping data such as the CRM type, a
 * subtype and lookup targets in the property's service properties. Unsupported types and names
 * already present are not added, so calling it once per attribute builds the object up step by
 * step.
 */
using System;
using System.Linq;
using Microsoft.Xrm.Sdk.Metadata;
using SO = SourceCode.SmartObjects.Services.ServiceSDK.Objects;

namespace SourceCode.SmartObjects.CRM5Entity.Definition
{
    /// <summary>
    /// Represents the field on a CRM entity and handles its respective schema mappings.
    /// </summary>
    internal class CRMAttribute
    {
        /// <summary>
        /// Builds the service object property an attribute by mapping its CRM schema to CX.
        /// </summary>
        /// <param name="serviceObject">Service object on which to build properties</param>
        /// <param name="attributeMetadata">Metadata of the source CRM attribute</param>
        /// <param name="isPrimary">Boolean whether the property is the primary key.</param>
        internal void DescribeSchema(SO.ServiceObject serviceObject, AttributeMetadata attributeMetadata, Boolean isPrimary)
        {
            // Stays true unless the type switch reaches its default branch; in that case the
            // property is still fully built but is never added to the service object.
            var isSupported = true;

            var property = new SO.Property();
            // The logical name is the key used later for the duplicate check, the primary-key
            // record and the nested-field switch.
            property.Name = attributeMetadata.LogicalName;

            //Localized Label
            property.MetaData.DisplayName = attributeMetadata.DisplayName != null && attributeMetadata.DisplayName.UserLocalizedLabel != null && !String.IsNullOrEmpty(attributeMetadata.DisplayName.UserLocalizedLabel.Label) ? attributeMetadata.DisplayName.UserLocalizedLabel.Label : attributeMetadata.LogicalName;

            //Append the Logical Name to the Display Name to make it unique
            foreach (SO.Property SoProp in serviceObject.Properties)
            {
                // Only properties added by earlier calls are compared, so the first attribute with
                // a label keeps it and later ones get the logical name appended. For example, if
                // two attributes share the label "Owner" and ownerid was added first, owneridname
                // is shown as "Owner (owneridname)". The loop stops at the first match, and the
                // suffixed name is not checked again.
                if (SoProp.MetaData.DisplayName == property.MetaData.DisplayName)
                {
                    property.MetaData.DisplayName = property.MetaData.DisplayName + " (" + property.Name + ")";
                    break;
                }
            }

            //Set it to the Primary Key
            if (isPrimary && !serviceObject.MetaData.ServiceProperties.Contains("PrimaryKey"))
            {
                // Only the first primary attribute passed in is recorded; a later call with
                // isPrimary true leaves the stored key unchanged because of the Contains guard.
                serviceObject.MetaData.ServiceProperties.Add("PrimaryKey", property.Name);
            }

            //Save the CRM type
            property.MetaData.ServiceProperties.Add("CrmType", attributeMetadata.AttributeType.Value.ToString());

            //Map the CRM Type to the Source Code Type
            switch (attributeMetadata.AttributeType.Value)
            {
                case AttributeTypeCode.Boolean:

                    property.SoType = Services.ServiceSDK.Types.SoType.YesNo;
                    property.Type = typeof(System.Boolean).FullName;
                    break;

                case AttributeTypeCode.DateTime:

                    // The behavior is read only when the metadata is the DateTime subtype and
                    // carries a behavior; otherwise the field falls back to plain DateTime and no
                    // behavior is stored.
                    if (attributeMetadata is DateTimeAttributeMetadata && ((DateTimeAttributeMetadata)attributeMetadata).DateTimeBehavior != null)
                    {
                        // The behavior value is kept so it is available later; a DateOnly format
                        // alone is not enough to get the Date SoType, because the behavior must
                        // also match.
                        property.MetaData.ServiceProperties.Add(Definition.Resources.DateTimeBehavior, ((DateTimeAttributeMetadata)attributeMetadata).DateTimeBehavior.Value);

                        // date only DateTime fields need to be mapped to SmartObject Date
                        if (((DateTimeAttributeMetadata)attributeMetadata).Format == DateTimeFormat.DateOnly && String.CompareOrdinal(((DateTimeAttributeMetadata)attributeMetadata).DateTimeBehavior.Value, Definition.Resources.DateOnly) == 0)
                            property.SoType = Services.ServiceSDK.Types.SoType.Date;
                        else
                            property.SoType = Services.ServiceSDK.Types.SoType.DateTime;
                    }
                    else
                    {
                        property.SoType = Services.ServiceSDK.Types.SoType.DateTime;
                    }

                    // Both the Date and DateTime SoTypes carry System.DateTime as the .NET type.
                    property.Type = typeof(DateTime).FullName;
                    break;

                case AttributeTypeCode.Decimal:

                    property.SoType = Services.ServiceSDK.Types.SoType.Decimal;
                    property.Type = typeof(System.Decimal).FullName;
                    property.MetaData.ServiceProperties.Add("SubType", "Decimal");
                    break;

                case AttributeTypeCode.Double:

                    // Double shares the Decimal SoType and System.Decimal with the Decimal case;
                    // only the SubType, "Float" versus "Decimal", keeps them apart.
                    property.SoType = Services.ServiceSDK.Types.SoType.Decimal;
                    property.Type = typeof(System.Decimal).FullName;
                    property.MetaData.ServiceProperties.Add("SubType", "Float");
                    break;

                case AttributeTypeCode.BigInt:

                    // BigInt and Integer both become Number with SubType "Integer" and differ only
                    // in the .NET type, Int64 versus Int32.
                    property.SoType = Services.ServiceSDK.Types.SoType.Number;
                    property.Type = typeof(System.Int64).FullName;
                    property.MetaData.ServiceProperties.Add("SubType", "Integer");
                    break;

                case AttributeTypeCode.Integer:

                    property.SoType = Services.ServiceSDK.Types.SoType.Number;
                    property.Type = typeof(System.Int32).FullName;
                    property.MetaData.ServiceProperties.Add("SubType", "Integer");
                    break;

                case AttributeTypeCode.Owner:

                    // Owner is exposed as a Guid without recording any lookup targets, unlike
                    // Customer and Lookup below.
                    property.SoType = Services.ServiceSDK.Types.SoType.Guid;
                    property.Type = typeof(System.Guid).FullName;
                    break;

                case AttributeTypeCode.Customer:
                case AttributeTypeCode.Lookup:

                    property.SoType = Services.ServiceSDK.Types.SoType.Guid;
                    property.Type = typeof(System.Guid).FullName;

                    //Save the target entities of the lookup
                    LookupAttributeMetadata lookupAttribute = (LookupAttributeMetadata)attributeMetadata;
                    // The targets are flattened into a count plus numbered keys. For example,
                    // targets account and contact give CrmTargetCount 2, CrmTarget0 account and
                    // CrmTarget1 contact.
                    property.MetaData.ServiceProperties.Add("CrmTargetCount", lookupAttribute.Targets.Length);
                    int lookupTargetIndex = 0;
                    foreach (string target in lookupAttribute.Targets)
                    {
                        property.MetaData.ServiceProperties.Add("CrmTarget" + lookupTargetIndex, target);
                        lookupTargetIndex++;
                    }
                    break;

                case AttributeTypeCode.Memo:

                    property.SoType = Services.ServiceSDK.Types.SoType.Memo;
                    property.Type = typeof(String).FullName;
                    break;

                case AttributeTypeCode.Money:

                    property.SoType = Services.ServiceSDK.Types.SoType.Decimal;
                    property.Type = typeof(System.Decimal).FullName;
                    property.MetaData.ServiceProperties.Add("SubType", "Money");
                    break;

                case AttributeTypeCode.PartyList:

                    // A party list is exposed as text, but its targets are recorded in the same
                    // count-and-index form as lookups, and the SubType marks it as a party list.
                    property.SoType = Services.ServiceSDK.Types.SoType.Text;
                    property.Type = typeof(String).FullName;

                    //Save the target entities of the party list
                    LookupAttributeMetadata partyListAttribute = (LookupAttributeMetadata)attributeMetadata;
                    property.MetaData.ServiceProperties.Add("CrmTargetCount", partyListAttribute.Targets.Length);
                    int partyListTargetIndex = 0;
                    foreach (string target in partyListAttribute.Targets)
                    {
                        property.MetaData.ServiceProperties.Add("CrmTarget" + partyListTargetIndex, target);
                        partyListTargetIndex++;
                    }
                    property.MetaData.ServiceProperties.Add("SubType", "PartyList");
                    break;

                case AttributeTypeCode.Picklist:

                    // The picklist option value is carried as an Int32 number; the SubType
                    // "PickList" is the only marker that separates it from a plain integer.
                    property.SoType = Services.ServiceSDK.Types.SoType.Number;
                    property.Type = typeof(System.Int32).FullName;
                    property.MetaData.ServiceProperties.Add("SubType", "PickList");
                    break;

                case AttributeTypeCode.State:
                case AttributeTypeCode.Status:

                    // State and Status share one mapping, so the SubType "Status" does not say
                    // which of the two the attribute is; "CrmType" still holds that.
                    property.SoType = Services.ServiceSDK.Types.SoType.Number;
                    property.Type = typeof(System.Int32).FullName;
                    property.MetaData.ServiceProperties.Add("SubType", "Status");
                    break;

                case AttributeTypeCode.String:

                    property.SoType = Services.ServiceSDK.Types.SoType.Text;
                    property.Type = typeof(String).FullName;
                    break;

                case AttributeTypeCode.Uniqueidentifier:

                    property.SoType = Services.ServiceSDK.Types.SoType.Guid;
                    property.Type = typeof(System.Guid).FullName;
                    break;

                case AttributeTypeCode.EntityName:

                    property.SoType = Services.ServiceSDK.Types.SoType.Text;
                    property.Type = typeof(String).FullName;
                    // AttributeOf names the attribute this field belongs to and is stored under
                    // the "entityname" key.
                    property.MetaData.ServiceProperties.Add("entityname", attributeMetadata.AttributeOf);
                    break;

                default:

                    // Any type not listed above leaves SoType and Type unset, and the property is
                    // discarded at the end.
                    isSupported = false;
                    break;
            }

            //The primary key always gets set to this
            if (attributeMetadata.IsPrimaryId.Value)
            {
                // This runs after the type switch, so it overrides whatever type was chosen. It
                // depends on the metadata's IsPrimaryId flag, not on the isPrimary argument.
                property.SoType = Services.ServiceSDK.Types.SoType.AutoGuid;
                property.Type = typeof(System.Guid).FullName;
            }

            // add a nested properties to fields
            switch (property.Name)
            {
                // These three name fields are tagged with the field they come from and the member
                // to read, for example createdbyname gets parent createdby and value Name. The
                // tags are added whether or not the type is supported.
                case "createdbyname":
                    property.MetaData.ServiceProperties.Add("parent", "createdby");
                    property.MetaData.ServiceProperties.Add("value", "Name");
                    break;
                case "modifiedbyname":
                    property.MetaData.ServiceProperties.Add("parent", "modifiedby");
                    property.MetaData.ServiceProperties.Add("value", "Name");
                    break;
                case "owneridname":
                    property.MetaData.ServiceProperties.Add("parent", "ownerid");
                    property.MetaData.ServiceProperties.Add("value", "Name");
                    break;
            }

            //If the attribute is supported (and not already existing in the SO)
            if (isSupported && !serviceObject.Properties.Contains(property.Name))
            {
                // Contains matches by property name, so if an attribute's logical name is already
                // on the object, the existing property is kept and this one is dropped.
                serviceObject.Properties.Add(property);
            }
        }
    }
}
