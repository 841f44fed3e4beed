/*
 * Deserialization target for the block of resource URLs in an object description. Each value is
 * kept as the string the JSON holds, with no parsing or validation, and any key absent from the
 * JSON leaves its property null.
 */
using Newtonsoft.Json;

namespace SourceCode.SmartObjects.Services.Endpoints.Salesforce.RestApi.Model
{
    internal class SObjectUrls
    {
        [JsonProperty("approvalLayouts")]
        internal string ApprovalLayouts { get; set; }

        [JsonProperty("caseArticleSuggestions")]
        internal string CaseArticleSuggestions { get; set; }

        [JsonProperty("caseRowArticleSuggestions")]
        internal string CaseRowArticleSuggestions { get; set; }

        [JsonProperty("compactLayouts")]
        internal string CompactLayouts { get; set; }

        /// <summary>
        /// Holds the describe resource path exactly as returned; nothing in this type joins it to a
        /// base address.
        /// </summary>
        [JsonProperty("describe")]
        internal string Describe { get; set; }

        [JsonProperty("layouts")]
        internal string Layouts { get; set; }

        [JsonProperty("listviews")]
        internal string Listviews { get; set; }

        [JsonProperty("namedLayouts")]
        internal string NamedLayouts { get; set; }

        [JsonProperty("passwordUtilities")]
        internal string PasswordUtilities { get; set; }

        [JsonProperty("quickActions")]
        internal string QuickActions { get; set; }

        [JsonProperty("rowTemplate")]
        internal string RowTemplate { get; set; }

        [JsonProperty("sobject")]
        internal string SObject { get; set; }
    }
}
