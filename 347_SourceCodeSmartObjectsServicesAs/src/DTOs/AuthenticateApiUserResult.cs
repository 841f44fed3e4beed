using Newtonsoft.Json;

namespace SourceCode.SmartObjects.Services.AssureSign.DTOs
{
    /// <summary>
    /// The session token a successful sign-in returns; later calls send it as a bearer token.
    /// </summary>
    public class AuthenticateApiUserResult
    {
        [JsonProperty("token")]
        public string Token { get; set; }
    }
}
