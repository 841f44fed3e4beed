/*
 * Deserialization target for an object description, mapping its capability flags, fields, child
 * relationships and URL block from the matching JSON names. Name serves as both display name and
 * system name, and Label serves as the description. The overloads that take a field prefix the
 * field's own name with the object's name, so the same field name on two objects gives different
 * results.
 */
using System.Collections.Generic;
using System.Globalization;
using Newtonsoft.Json;

namespace SourceCode.SmartObjects.Services.Endpoints.Salesforce.RestApi.Model
{
    internal class SObject
    {
        [JsonProperty("activateable")]
        internal bool Activateable { get; set; }

        [JsonProperty("childRelationships")]
        internal List<ChildRelationship> ChildRelationships { get; set; }

        [JsonProperty("createable")]
        internal bool Createable { get; set; }

        [JsonProperty("custom")]
        internal bool Custom { get; set; }

        [JsonProperty("customSetting")]
        internal bool CustomSetting { get; set; }

        [JsonProperty("deletable")]
        internal bool Deletable { get; set; }

        [JsonProperty("feedEnabled")]
        internal bool FeedEnabled { get; set; }

        [JsonProperty("fields")]
        internal SObjectField[] Fields { get; set; }

        [JsonProperty("keyPrefix")]
        internal string KeyPrefix { get; set; }

        [JsonProperty("label")]
        internal string Label { get; set; }

        [JsonProperty("labelPlural")]
        internal string LabelPlural { get; set; }

        [JsonProperty("layoutable")]
        internal string Layoutable { get; set; }

        [JsonProperty("mergeable")]
        internal bool Mergeable { get; set; }

        [JsonProperty("name")]
        internal string Name { get; set; }

        [JsonProperty("queryable")]
        internal bool Queryable { get; set; }

        [JsonProperty("replicateable")]
        internal bool Replicateable { get; set; }

        [JsonProperty("retrieveable")]
        internal bool Retrieveable { get; set; }

        [JsonProperty("searchable")]
        internal bool Searchable { get; set; }

        [JsonProperty("urls")]
        internal SObjectUrls SObjectUrls { get; set; }

        [JsonProperty("triggerable")]
        internal bool Triggerable { get; set; }

        [JsonProperty("undeletable")]
        internal bool Undeletable { get; set; }

        [JsonProperty("updateable")]
        internal bool Updateable { get; set; }

        internal string GetDescription()
        {
            return Label;
        }

        /// <summary>
        /// Joins with a space: object "Account" and field "Industry" give "Account Industry".
        /// SObjectField.GetDisplayName calls this for picklist fields, and a null field throws.
        /// </summary>
        internal string GetDisplayName(SObjectField sObjectField)
        {
            return string.Format(CultureInfo.InvariantCulture, "{0} {1}", GetDisplayName(), sObjectField.GetDisplayName());
        }

        internal string GetDisplayName()
        {
            return Name;
        }

        internal string GetSystemName()
        {
            return Name;
        }

        internal string GetSystemName(SObjectField sObjectField)
        {
            // Joins with an underscore: "Account" and "Industry" give "Account_Industry". Unlike
            // the display form, this is not limited to picklists.
            return string.Format(CultureInfo.InvariantCulture, "{0}_{1}", GetSystemName(), sObjectField.GetSystemName());
        }
    }
}
