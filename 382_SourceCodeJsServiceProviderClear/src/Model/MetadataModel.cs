/*
 * Holds a script service's top-level metadata and loads it from a JavaScript object.
 * FromJavascript requires a non-blank systemName, then reads the display name and description. It
 * turns each entry of the configuration object into a ConfigurationModel that parses itself.
 */
using Microsoft.ClearScript;
using SourceCode.JsServiceProvider.Clearscript.Properties;
using SourceCode.JsServiceProvider.Clearscript.Services;
using SourceCode.JsServiceProvider.Domain;
using SourceCode.JsServiceProvider.Domain.Models;
using System.Diagnostics.CodeAnalysis;

namespace SourceCode.JsServiceProvider.Clearscript.Model;

internal class MetadataModel : IMetadataModel
{
    internal ScriptService ScriptService = new();

    public required string SystemName { get; set; } = string.Empty;

    public List<IConfigurationModel> Configuration { get; set; } = [];

    [SetsRequiredMembers]
    public MetadataModel()
    {
        SystemName = string.Empty;
    }

    public string? DisplayName { get; set; }
    public string? Description { get; set; }

    public void FromJavascript(IScriptObject item)
    {
        if (item is null)
        {
            throw new ArgumentNullException(nameof(item));
        }

        // A null, empty or whitespace systemName stops loading here with a JavascriptException,
        // before any other field is touched.
        SystemName = ScriptService.GetPropertyValue<string>(item, "systemName");
        if (string.IsNullOrWhiteSpace(SystemName))
        {
            throw new JavascriptException(Resources.MetadataSystemNameRequired);
        }

        DisplayName = ScriptService.GetPropertyValue<string>(item, "displayName");
        Description = ScriptService.GetPropertyValue<string>(item, "description");
        var configurations = new List<IConfigurationModel>();
        // The callback's name argument becomes each ConfigurationModel's system name. The
        // collected list replaces Configuration only after all entries load, so a failure partway
        // leaves the previous list in place.
        ScriptService.IterateProperties(item, "configuration", (config, systemName) =>
        {
            var configuration = new ConfigurationModel(systemName);
            configuration.FromJavascript(config);
            configurations.Add(configuration);
        });

        Configuration = configurations;
    }
}
