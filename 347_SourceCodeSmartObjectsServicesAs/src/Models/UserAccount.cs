using Newtonsoft.Json;

namespace SourceCode.SmartObjects.Services.AssureSign.Models
{
    /// <summary>
    /// An account the user may act in; one of them is the user's default.
    /// </summary>
    public class UserAccount
    {
        [JsonProperty("accountID")]
        public string AccountID { get; set; }
        [JsonProperty("accountName")]
        public string AccountName { get; set; }
        [JsonProperty("isDefault")]
        public bool IsDefault { get; set; }
        [JsonProperty("isDisabled")]
        public bool IsDisabled { get; set; }
    }
}
