namespace SourceCode.Forms.Utilities
{
    using Newtonsoft.Json;

    /// <summary>
    /// The request the Node process reads to minify CSS.
    /// </summary>
    internal class CSSMinifyRequest
    {
        public CSSMinifyRequest(string command, string code)
        {
            this.Command = command;
            this.Code = code;
        }

        [JsonProperty("command")]
        public string Command { get; }

        [JsonProperty("code")]
        public string Code { get; }
    }
}
