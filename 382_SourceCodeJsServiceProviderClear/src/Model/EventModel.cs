/*
 * Describes a script event and loads it from a JavaScript object. The display name, description
 * and associated method are read as text, and the event's property list is built from the keys of
 * its nested properties object. SystemName is set only by the constructor.
 */
using System.Diagnostics.CodeAnalysis;
using Microsoft.ClearScript;
using SourceCode.JsServiceProvider.Clearscript.Services;
using SourceCode.JsServiceProvider.Domain.Models;

namespace SourceCode.JsServiceProvider.Clearscript.Model;

public class EventModel : IEventModel
{
    internal ScriptService ScriptService = new();

    [SetsRequiredMembers]
    public EventModel(string systemName)
    {
        SystemName = systemName;
    }
    public required string SystemName { get; set; }
    public string? DisplayName { get; set; }
    public string? Description { get; set; }
    public string? AssociatedMethod { get; set; }
    public IReadOnlyList<string>? Properties { get; set; }

    internal void FromJavascript(IScriptObject item)
    {
        if (item is null)
        {
            throw new ArgumentNullException(nameof(item));
        }

        // The ?? string.Empty turns a null read into an empty string, so these three are non-null
        // after loading.
        DisplayName = ScriptService.GetPropertyValue<string>(item, "displayName") ?? string.Empty;
        Description = ScriptService.GetPropertyValue<string>(item, "description") ?? string.Empty;
        AssociatedMethod = ScriptService.GetPropertyValue<string>(item, "associatedMethod") ?? string.Empty;
        List<string> propertyList = [];
        // Only the key names of the properties object are kept, in PropertyNames order; their
        // values are ignored.
        var properties = (IScriptObject)item.GetProperty("properties");
        foreach (string property in properties.PropertyNames)
        {
            propertyList.Add(property);
        }
        Properties = propertyList;

    }
}
