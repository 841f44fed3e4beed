using Newtonsoft.Json;

namespace SourceCode.SmartObjects.Services.Endpoints.Salesforce.RestApi.Model
{
    /// <summary>
    /// Lead convert request data.
    /// </summary>
    internal class LeadConvertRequest
    {
        /// <summary>
        /// Account id.
        /// </summary>
        [JsonProperty("accountId")]
        internal string AccountId
        {
            get;
            set;
        }

        /// <summary>
        /// Contact id.
        /// </summary>
        [JsonProperty("contactId")]
        internal string ContactId
        {
            get;
            set;
        }

        /// <summary>
        /// Lead converted status name.
        /// </summary>
        [JsonProperty("convertedStatus")]
        internal string ConvertedStatus
        {
            get;
            set;
        }

        /// <summary>
        /// Do not create opportunity.
        /// </summary>
        [JsonProperty("doNotCreateOpportunity")]
        internal bool? DoNotCreateOpportunity
        {
            // Nullable so that leaving it unset differs from sending false.
            get;
            set;
        }

        /// <summary>
        /// Lead id.
        /// </summary>
        [JsonProperty("leadId")]
        internal string LeadId
        {
            get;
            set;
        }

        /// <summary>
        /// Opportunity name.
        /// </summary>
        [JsonProperty("opportunityName")]
        internal string OpportunityName
        {
            get;
            set;
        }

        /// <summary>
        /// Overwrite lead source.
        /// </summary>
        [JsonProperty("overwriteLeadSource")]
        internal bool? OverwriteLeadSource
        {
            // Nullable so that leaving it unset differs from sending false.
            get;
            set;
        }

        /// <summary>
        /// Owner id.
        /// </summary>
        [JsonProperty("ownerId")]
        internal string OwnerId
        {
            get;
            set;
        }

        /// <summary>
        /// Send notification email.
        /// </summary>
        [JsonProperty("sendNotificationEmail")]
        internal bool? SendNotificationEmail
        {
            // Nullable so that leaving it unset differs from sending false.
            get;
            set;
        }
    }
}
