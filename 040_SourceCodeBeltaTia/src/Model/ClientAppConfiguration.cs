namespace SourceCode.BeltaTia.Model
{
  using System.Collections.Generic;
  using Newtonsoft.Json;
  using SourceCode.WebDesigner.Interfaces.Models;

  /// <summary>
  /// Configuration data structure that will be injected in client sdk containing the designer which will be received from server.
  /// </summary>
  public class ClientAppConfiguration : IClientAppConfiguration
  {
    /// <summary>
    /// Use to detect which external libraries to access
    /// </summary>
    [JsonProperty("libUrls", Required = Required.Always)]
    public List<string> libUrls { get; set; } // external libraries

    /// <summary>
    /// Contains array of strings having the core application urls.
    /// </summary>
    [JsonProperty("coreAppUrls", Required = Required.Always)]
    public List<string> coreAppUrls { get; set; }

    /// <summary>
    /// To detect which application service to contact.
    /// </summary>
    [JsonProperty("serviceUrls", Required = Required.Always)]
    public List<string> serviceUrls { get; set; }

    /// <summary>
    /// Holds the CALRELIO instance environmental configuration
    /// </summary>
    [JsonProperty("environmentConfig", Required = Required.Always)]
    public string environmentConfig { get; set; }

    /// <summary>
    /// State the designer should display additional Debug functionality or not
    /// </summary>
    [JsonProperty("beltaTiaDebugging", Required = Required.Always)]
    public bool beltaTiaDebugging { get; set; } // CALRELIO Designer debugging

    /// <summary>
    /// File version, informational.
    /// </summary>
    [JsonProperty("assemblyFileVersion", Required = Required.Always)]
    public string assemblyFileVersion { get; set; } // Informational file version

    /// <summary>
    /// Gets or sets the version of CALRELIO.
    /// </summary>
    [JsonProperty("appVersion", Required = Required.Always)]
    public string appVersion { get; set; }

    /// <summary>
    /// Gets or sets the help link.
    /// </summary>
    [JsonProperty("helpLink", Required = Required.Always)]
    public string helpLink { get; set; }

    /// <summary>
    /// Gets or sets a value indicating whether [anti XSRF enabled].
    /// </summary>
    [JsonProperty("antiXsrfEnabled", Required = Required.Always)]
    public bool antiXsrfEnabled { get; set; } // Antiforgery cookie enabled?

    /// <summary>
    /// Gets or sets the name of the XSRF token.
    /// </summary>
    [JsonProperty("xsrfTokenName", Required = Required.Always)]
    public string xsrfTokenName { get; set; } // Antiforgery tokenName

    /// <summary>
    /// Gets or sets the name of the XSRF cookie.
    /// </summary>
    [JsonProperty("xsrfCookieName", Required = Required.Always)]
    public string xsrfCookieName { get; set; } // Antiforgery cookieName

    /// <summary>
    /// Gets or sets a value indicating whether [event platform enabled].
    /// </summary>
    [JsonProperty("eventPlatformEnabled", Required = Required.Always)]
    public bool eventPlatformEnabled { get; set; } // Event platform enabled?

    /// <summary>
    /// Gets or sets a value indicating whether [right to left].
    /// </summary>
    [JsonProperty("rightToLeft", Required = Required.Always)]
    public bool rightToLeft { get; set; } // Right to left

    /// <summary>
    /// Gets or sets a value indicating whether [template caching enabled].
    /// </summary>
    [JsonProperty("templateCachingEnabled", Required = Required.Always)]
    public bool templateCachingEnabled { get; set; }
  }
}
