/*
 * Deserialization target for one field of an object description, mapping its JSON flags, sizes,
 * type and picklist values. Properties whose JSON shape is not fixed are typed object so that any
 * token deserializes. The helper methods classify the field from Type, NameField and
 * PicklistValues. They name it from Name, adding the owning object's qualified display name only
 * for picklist fields.
 */
using System.Collections.Generic;
using System.Globalization;
using Newtonsoft.Json;

namespace SourceCode.SmartObjects.Services.Endpoints.Salesforce.RestApi.Model
{
    internal class SObjectField
    {
        [JsonProperty("autoNumber")]
        internal bool AutoNumber { get; set; }

        [JsonProperty("byteLength")]
        internal int ByteLength { get; set; }

        [JsonProperty("calculated")]
        internal bool Calculated { get; set; }

        [JsonProperty("calculatedFormula")]
        internal object CalculatedFormula { get; set; }

        [JsonProperty("cascadeDelete")]
        internal bool CascadeDelete { get; set; }

        [JsonProperty("caseSensitive")]
        internal bool CaseSensitive { get; set; }

        [JsonProperty("controllerName")]
        internal object ControllerName { get; set; }

        [JsonProperty("createable")]
        internal bool Createable { get; set; }

        [JsonProperty("custom")]
        internal bool Custom { get; set; }

        [JsonProperty("defaultedOnCreate")]
        internal bool DefaultedOnCreate { get; set; }

        [JsonProperty("defaultValue")]
        internal object DefaultValue { get; set; }

        [JsonProperty("defaultValueFormula")]
        internal object DefaultValueFormula { get; set; }

        [JsonProperty("dependentPicklist")]
        internal bool DependentPicklist { get; set; }

        [JsonProperty("digits")]
        internal int Digits { get; set; }

        [JsonProperty("displayLocationInDecimal")]
        internal bool DisplayLocationInDecimal { get; set; }

        [JsonProperty("externalId")]
        internal bool ExternalId { get; set; }

        [JsonProperty("extraTypeInfo")]
        internal object ExtraTypeInfo { get; set; }

        [JsonProperty("filterable")]
        internal bool Filterable { get; set; }

        [JsonProperty("filteredLookupInfo")]
        internal object FilteredLookupInfo { get; set; }

        [JsonProperty("groupable")]
        internal bool Groupable { get; set; }

        [JsonProperty("htmlFormatted")]
        internal bool HtmlFormatted { get; set; }

        [JsonProperty("idLookup")]
        internal bool IdLookup { get; set; }

        [JsonProperty("inlineHelpText")]
        internal object InlineHelpText { get; set; }

        [JsonProperty("label")]
        internal string Label { get; set; }

        [JsonProperty("length")]
        internal int Length { get; set; }

        [JsonProperty("mask")]
        internal object Mask { get; set; }

        [JsonProperty("maskType")]
        internal object MaskType { get; set; }

        [JsonProperty("name")]
        internal string Name { get; set; }

        [JsonProperty("nameField")]
        internal bool NameField { get; set; }

        [JsonProperty("namePointing")]
        internal bool NamePointing { get; set; }

        [JsonProperty("nillable")]
        internal bool Nillable { get; set; }

        [JsonProperty("permissionable")]
        internal bool Permissionable { get; set; }

        /// <summary>
        /// A populated list here is what makes IsPicklist true; a missing or empty list leaves the
        /// field a plain value field.
        /// </summary>
        [JsonProperty("picklistValues")]
        internal List<PicklistValue> PicklistValues { get; set; }

        [JsonProperty("precision")]
        internal int Precision { get; set; }

        [JsonProperty("queryByDistance")]
        internal bool QueryByDistance { get; set; }

        [JsonProperty("referenceTargetField")]
        internal object ReferenceTargetField { get; set; }

        [JsonProperty("referenceTo")]
        internal List<string> ReferenceTo { get; set; }

        [JsonProperty("relationshipName")]
        internal string RelationshipName { get; set; }

        [JsonProperty("relationshipOrder")]
        internal object RelationshipOrder { get; set; }

        [JsonProperty("restrictedDelete")]
        internal bool RestrictedDelete { get; set; }

        [JsonProperty("restrictedPicklist")]
        internal bool RestrictedPicklist { get; set; }

        [JsonProperty("scale")]
        internal int Scale { get; set; }

        [JsonProperty("soapType")]
        internal string SoapType { get; set; }

        [JsonProperty("sortable")]
        internal bool Sortable { get; set; }

        /// <summary>
        /// IsId and IsValid compare this as an exact string.
        /// </summary>
        [JsonProperty("type")]
        internal string Type { get; set; }

        [JsonProperty("unique")]
        internal bool Unique { get; set; }

        [JsonProperty("updateable")]
        internal bool Updateable { get; set; }

        [JsonProperty("writeRequiresMasterRead")]
        internal bool WriteRequiresMasterRead { get; set; }

        internal string GetDescription()
        {
            return Label;
        }

        /// <summary>
        /// The optional object matters only for picklists. With it, field "Industry" on "Account"
        /// becomes "Industry (Account Industry)". Without it, or for a non-picklist field, the bare
        /// Name is returned.
        /// </summary>
        internal string GetDisplayName(SObject sObject = null)
        {
            var displayName = Name;

            if (sObject != null && IsPicklist())
            {
                return string.Format(CultureInfo.InvariantCulture, "{0} ({1})", displayName, sObject.GetDisplayName(this));
            }

            return displayName;
        }

        internal string GetSystemName()
        {
            return Name;
        }

        internal bool IsId()
        {
            // Exact, case-sensitive comparison with the lowercase type string, so "ID" would not
            // match.
            return Type == "id";
        }

        internal bool IsName()
        {
            // Uses the nameField flag from the description rather than anything about the field's
            // name.
            return NameField;
        }

        internal bool IsPicklist()
        {
            // Null and empty lists both count as not a picklist, so callers need not check
            // PicklistValues for null first.
            return PicklistValues != null && PicklistValues.Count > 0;
        }

        internal bool IsValid()
        {
            // Only the "address" and "location" types are rejected. Every other value, including a
            // null Type, falls to the default case and is accepted.
            switch (Type)
            {
                case "address":
                case "location":
                    return false;
                default:
                    return true;
            }
        }
    }
}
