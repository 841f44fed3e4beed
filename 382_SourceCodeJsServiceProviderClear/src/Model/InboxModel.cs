/*
 * Describes an inbox of a script service and loads its system name, display name and description
 * from a JavaScript object through its own ScriptService.
 */
using System.Diagnostics.CodeAnalysis;
using Microsoft.ClearScript;
using SourceCode.JsServiceProvider.Clearscript.Services;
using SourceCode.JsServiceProvider.Domain.Models;

namespace SourceCode.JsServiceProvider.Clearscript.Model;

internal class InboxModel : IInboxModel
{
    internal ScriptService ScriptService = new();

    [SetsRequiredMembers]
    public InboxModel(string systemName)
    {
        SystemName = systemName;
    }

    public string SystemName { get; set; }
    public string? DisplayName { get; set; }
    public string? Description { get; set; }

    public void FromJavascript(IScriptObject item)
    {
        if (item is null)
        {
            throw new ArgumentNullException(nameof(item));
        }

        // The script's systemName replaces the value given to the constructor, even when the
        // script value is null or empty, since nothing here checks it.
        SystemName = ScriptService.GetPropertyValue<string>(item, "systemName");
        DisplayName = ScriptService.GetPropertyValue<string>(item, "displayName");
        Description = ScriptService.GetPropertyValue<string>(item, "description");
    }
}
