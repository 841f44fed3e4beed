/*
 * Describes one callable method of a script service and fills it from a JavaScript object.
 * FromJavascript requires a recognized method type and copies the inputs, required inputs,
 * required parameters and outputs arrays via ScriptService.GetArrayValues. It builds Parameters
 * from the parameters object, one PropertyModel per entry. SystemName comes from the constructor
 * and appears in the error text.
 */
using System.Diagnostics.CodeAnalysis;
using Microsoft.ClearScript;
using SourceCode.JsServiceProvider.Clearscript.Properties;
using SourceCode.JsServiceProvider.Clearscript.Services;
using SourceCode.JsServiceProvider.Domain;
using SourceCode.JsServiceProvider.Domain.Models;

namespace SourceCode.JsServiceProvider.Clearscript.Model;

internal class MethodModel : IMethodModel
{
    internal ScriptService ScriptService = new();

    [SetsRequiredMembers]
    public MethodModel(string systemName)
    {
        SystemName = systemName;
    }

    public required string SystemName { get; set; }
    public string? DisplayName { get; set; }
    public string? Description { get; set; }
    public MethodType Type { get; set; }
    
    public IReadOnlyList<IPropertyModel>? Parameters { get; internal set; }
    public IReadOnlyList<string>? Inputs { get; private set; }
    public IReadOnlyList<string>? RequiredInputs { get; private set; }
    public IReadOnlyList<string>? RequiredParameters { get; private set; }
    public IReadOnlyList<string>? Outputs { get; private set; }

    internal void FromJavascript(IScriptObject obj)
    {
        DisplayName = ScriptService.GetPropertyValue<string>(obj, "displayName");
        Description = ScriptService.GetPropertyValue<string>(obj, "description");
        var method = ScriptService.GetPropertyValue<string>(obj, "type");
        // A missing type, or one that isn't a MethodType member (matched ignoring case), aborts
        // loading with a JavascriptException naming the type text and SystemName. The display name
        // and description are already set by then.
        if (method == null || !Enum.TryParse(method, true, out MethodType methodType))
        {
            throw new JavascriptException(string.Format(Resources.MethodTypeNotSupportedException,method, SystemName ));
        }

        Type = methodType;
        Inputs = ScriptService.GetArrayValues(obj.GetProperty("inputs"));
        RequiredInputs = ScriptService.GetArrayValues(obj.GetProperty("requiredInputs"));
        RequiredParameters = ScriptService.GetArrayValues(obj.GetProperty("requiredParameters"));
        Outputs = ScriptService.GetArrayValues(obj.GetProperty("outputs"));
        var properties = new List<IPropertyModel>();
        // Each entry's name becomes the PropertyModel's system name, and the entry parses itself.
        ScriptService.IterateProperties(obj, "parameters", (item, systemName) =>
        {
            var parameter = new PropertyModel(systemName);
            parameter.FromJavascript(item);
            properties.Add(parameter);
        });
        Parameters = properties;
    }
}
