using Newtonsoft.Json;
using System.Text;

namespace SourceCode.SmartObjects.Services.Endpoints.Salesforce.RestApi.Model
{
    /// <summary>
    /// Salesforce API error.
    /// </summary>
    internal class ApiError
    {
        /// <summary>
        /// Error code.
        /// </summary>
        [JsonProperty("errorCode")]
        internal string ErrorCode
        {
            get;
            set;
        }

        /// <summary>
        /// Fields in error.
        /// </summary>
        [JsonProperty("fields")]
        internal string[] Fields
        {
            get;
            set;
        }

        /// <summary>
        /// Error message.
        /// </summary>
        [JsonProperty("message")]
        internal string Message
        {
            get; set;
        }

        /// <summary>
        /// Returns the message alone; the code and fields are not included.
        /// </summary>
        internal string GetErrorMessage()
        {
            return new StringBuilder(Message).ToString();
        }
    }
}
