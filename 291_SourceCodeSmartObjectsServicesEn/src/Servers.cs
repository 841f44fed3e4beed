/*
 * Holds the url of one entry in an OpenAPI servers list.
 */
using Newtonsoft.Json;

public class Servers
{
    [JsonProperty("url")]
    public string Url { get; set; }
}
