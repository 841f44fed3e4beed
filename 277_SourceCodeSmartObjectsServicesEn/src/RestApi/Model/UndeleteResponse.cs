using Newtonsoft.Json;
using System.Text;

namespace SourceCode.SmartObjects.Services.Endpoints.Salesforce.RestApi.Model
{
    /// <summary>
    /// Undelete response.
    /// </summary>
    internal class UndeleteResponse
    {
        /// <summary>
        /// Errors on failure.
        /// </summary>
        [JsonProperty("errors")]
        internal string[] Errors
        {
            get;
            set;
        }
        /// <summary>
        /// Record id of the undeleted object.
        /// </summary>
        [JsonProperty("id")]
        internal string Id
        {
            get;
            set;
        }
        /// <summary>
        /// Was the call successful?
        /// </summary>
        [JsonProperty("success")]
        internal bool Success
        {
            get;
            set;
        }

        /// <summary>
        /// One line per error; empty when Errors is null.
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
