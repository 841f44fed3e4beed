/*
 * Describes one property of an object. FromJavascript fills it from a script object, reading its
 * display text, its extended type and a type name that is parsed into PropertyType.
 */
using Microsoft.ClearScript;
using SourceCode.JsServiceProvider.Clearscript.Services;
using SourceCode.JsServiceProvider.Domain.Models;
using System.Diagnostics.CodeAnalysis;

namespace SourceCode.JsServiceProvider.Clearscript.Model;

internal class PropertyModel : IPropertyModel
{
	[SetsRequiredMembers]
	public PropertyModel(string systemName)
	{
		// An empty name is rejected too, although the exception raised is ArgumentNullException.
		if (string.IsNullOrEmpty(systemName))
			throw new ArgumentNullException(nameof(systemName));
		SystemName = systemName;
	}

	public required string SystemName { get; set; }
	public string? DisplayName { get; set; }
	public string? Description { get; set; }
	public string? ExtendedType { get; set; }
	public PropertyType Type { get; set; }

	internal ScriptService ScriptService = new();

	internal void FromJavascript(IScriptObject obj)
	{
		DisplayName = ScriptService.GetPropertyValue<string>(obj, "displayName");
		Description = ScriptService.GetPropertyValue<string>(obj, "description");
		ExtendedType = ScriptService.GetPropertyValue<string>(obj, "extendedType");
		var rawType = ScriptService.GetPropertyValue<string>(obj, "type");
		// Parsing ignores case, so "string" and "String" match alike. When the type is missing or
		// unknown, TryParse returns false and leaves the default PropertyType, so no exception is
		// thrown.
		Enum.TryParse(rawType, true, out PropertyType parsedType);
		Type = parsedType;
	}
}
