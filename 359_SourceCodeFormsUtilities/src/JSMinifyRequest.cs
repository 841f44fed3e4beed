namespace SourceCode.Forms.Utilities
{
    using Newtonsoft.Json;

    /// <summary>
    /// The request the Node process reads to minify JavaScript with the given esbuild loader.
    /// </summary>
    internal class JSMinifyRequest
    {
        public JSMinifyRequest(string command, string code, string loader)
        {
            this.Command = command;
            this.Code = code;
            this.Loader = loader;
        }

        [JsonProperty("command")]
        public string Command { get; }

        [JsonProperty("code")]
        public string Code { get; }

        [JsonProperty("loader")]
        public string Loader { get; }
    }
}
