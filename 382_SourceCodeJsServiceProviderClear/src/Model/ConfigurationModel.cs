/*
 * Describes one configuration setting of a script service and fills itself from a JavaScript
 * object. FromJavascript reads the type, display name, value, required flag and extended type
 * through its own ScriptService, while SystemName comes only from the constructor.
 */
using System.Diagnostics.CodeAnalysis;
using Microsoft.ClearScript;
using SourceCode.JsServiceProvider.Clearscript.Services;
using SourceCode.JsServiceProvider.Domain.Models;

namespace SourceCode.JsServiceProvider.Clearscript.Model;

internal class ConfigurationModel : IConfigurationModel
{
    internal ScriptService ScriptService = new();

    [SetsRequiredMembers]
    public ConfigurationModel(string systemName)
    {
        SystemName = systemName;
    }

    public required string SystemName { get; set; }
    public string? DisplayName { get; set; }
    public string? Value { get; set; }

    public bool? Required { get; set; }
    public required ServiceKeyType Type { get; set; }

    public string? ExtendedType { get; set; }

    public void FromJavascript(IScriptObject item)
    {
        if (item is null)
        {
            throw new ArgumentNullException(nameof(item));
        }

        // The parse result is discarded and case is ignored, so type text that matches no
        // ServiceKeyType member leaves Type at the enum's default value instead of failing.
        _ = Enum.TryParse<ServiceKeyType>(ScriptService.GetPropertyValue<string>(item, "type"), true, out var type);
        Type = type;
        DisplayName = ScriptService.GetPropertyValue<string>(item, "displayName");
        Value = ScriptService.GetPropertyValue<string>(item, "value");
        Required = ScriptService.GetPropertyValue<bool>(item, "required");
        ExtendedType = ScriptService.GetPropertyValue<string>(item, "extendedType");
    }
}
