/*
 * Describes how a client should present an error, serialized with camelCase JSON names. Every flag
 * defaults to false and every string to null, so a fresh instance requests no toaster,
 * confirmation, error bar, redirect or hub disabling.
 */
using Newtonsoft.Json;

namespace SourceCode.BeltaTia.SignalR
{
    #region Error Behaviour

    [System.Serializable]
    public class ErrorBehaviour
    {
        [JsonProperty("requiresToaster")]
        public bool RequiresToaster { get; set; } = false;

        [JsonProperty("requiresErrorConfirmation")]
        public bool RequiresErrorConfirmation { get; set; } = false;

        [JsonProperty("requiresErrorBar")]
        public bool RequiresErrorBar { get; set; } = false;

        [JsonProperty("requiresRedirect")]
        public bool RequiresRedirect { get; set; } = false;

        /// <summary>
        /// Null unless set, matching the other string options.
        /// </summary>
        [JsonProperty("redirectUrl")]
        public string RedirectUrl { get; set; } = null;

        [JsonProperty("messageHeader")]
        public string MessageHeader { get; set; } = null;

        [JsonProperty("disableHub")]
        public bool DisableHub { get; set; } = false;

        [JsonProperty("vanityErrorMessage")]
        public string VanityErrorMessage { get; set; } = null;
    }

    #endregion Error Behaviour
}
