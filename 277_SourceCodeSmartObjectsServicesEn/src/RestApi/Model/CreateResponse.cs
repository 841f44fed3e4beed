using Newtonsoft.Json;
using System.Globalization;
using System.Text;

namespace SourceCode.SmartObjects.Services.Endpoints.Salesforce.RestApi.Model
{
    /// <summary>
    /// Response from a create.
    /// </summary>
    internal class CreateResponse
    {
        /// <summary>
        /// Errors from an asynchronous action.
        /// </summary>
        [JsonProperty("errors")]
        internal string[] Errors
        {
            get;
            set;
        }
        /// <summary>
        /// Id of the created object.
        /// </summary>
        [JsonProperty("id")]
        internal string Id
        {
            get;
            set;
        }
        /// <summary>
        /// True response with no errors, else false.
        /// </summary>
        [JsonProperty("success")]
        internal bool Success
        {
            get;
            set;
        }

        /// <summary>
        /// Builds "Id: {Id}", then an "Errors:" line, then one line for each error; with Errors
        /// null only the first two lines are written.
        /// </summary>
        internal string GetErrorMessage()
        {
            var sb = new StringBuilder();
            sb.AppendFormat(CultureInfo.InvariantCulture, "Id: {0}", Id).AppendLine();
            sb.AppendFormat(CultureInfo.InvariantCulture, "Errors: " 
            ).AppendLine();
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
