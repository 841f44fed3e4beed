/*
 * Options bound from the configuration section named by Section, giving the configuration service
 * endpoint, client certificate settings and development-only variable values.
 */
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;

namespace SourceCode.JsServiceProvider.Host.Config;

[ExcludeFromCodeCoverage]
public sealed class ConfigurationServiceSettings
{
    public const string Section = "ConfigurationServiceSettings";

    public string? Endpoint { get; set; }

    public CertificateSettings? Certificate { get; set; }

    public IDictionary<string, string>? DevelopmentValues { get; set; }
}
