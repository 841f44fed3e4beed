/*
 * Holds the result of converting a lead: the ids of the lead and of the account, contact and
 * opportunity involved, a success flag and error strings, all filled from JSON by property name.
 */
using Newtonsoft.Json;
using System.Text;

namespace SourceCode.SmartObjects.Services.Endpoints.Salesforce.RestApi.Model
{
    /// <summary>
    /// Leadconvert response
    /// </summary>
    internal class LeadConvertResponse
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
        /// Errors.
        /// </summary>
        [JsonProperty("errors")]
        internal string[] Errors
        {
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
        /// Opportunity id.
        /// </summary>
        [JsonProperty("opportunityId")]
        internal string OpportunityId
        {
            get;
            set;
        }

        /// <summary>
        /// Was it a success.
        /// </summary>
        [JsonProperty("success")]
        internal bool Success
        {
            get;
            set;
        }

        /// <summary>
        /// Joins the errors, each followed by a line break; with null or no errors it returns an
        /// empty string, and unlike CreateResponse it adds no id header.
        /// </summary>
        internal string GetErrorMessage()
        {
            var sb = new StringBuilder();
            if (Errors != null)
            {
                foreach (var error in Errors)
                {
                    sb.AppendLine(error);
                } 
            }
            return sb.ToString();
        }
    }
}
