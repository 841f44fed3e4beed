using System;
using System.Runtime.Serialization;

namespace Microsoft.WindowsAzure.ActiveDirectory.GraphHelper
{
    /// <summary>
    /// The token answer of the Azure AD token endpoint, as its JSON names its members.
    /// </summary>
    [DataContract]
    public class AadJwtToken
    {
        [DataMember(Name = "token_type")]
        public string TokenType { get; set; }

        /// <summary>
        /// Seconds from the time the token was issued.
        /// </summary>
        [DataMember(Name = "expires_in")]
        public long ExpiresIn { get; set; }

        [DataMember(Name = "access_token")]
        public string AccessToken { get; set; }

        /// <summary>
        /// Set by CalculateExpirationTimeStamp.
        /// </summary>
        public DateTime ExpiresOn { get; private set; }

        /// <summary>
        /// The UTC time the token expires, counted from now.
        /// </summary>
        public void CalculateExpirationTimeStamp()
        {
            ExpiresOn = DateTime.UtcNow.AddSeconds(ExpiresIn);
        }
    }
}
