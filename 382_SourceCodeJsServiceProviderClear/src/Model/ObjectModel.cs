/*
 * Builds an object description from a script object. It reads the scalar fields first, then turns
 * the entries of its properties and methods members into PropertyModel and MethodModel instances.
 * Each child is named by the system name the iterator supplies and fills itself from its own
 * script entry.
 */
using Microsoft.ClearScript;
using SourceCode.JsServiceProvider.Clearscript.Services;
using SourceCode.JsServiceProvider.Domain.Models;
using System.Diagnostics.CodeAnalysis;

namespace SourceCode.JsServiceProvider.Clearscript.Model;

internal class ObjectModel : IObjectModel
{
	/// <summary>
	/// SetsRequiredMembers lets callers use this constructor without an object initializer for the
	/// required SystemName.
	/// </summary>
	[SetsRequiredMembers]
	public ObjectModel(string systemName)
	{
		SystemName = systemName;
		// The lists start empty so the collections are non-null even before FromJavascript runs.
		Properties = new List<IPropertyModel>();
		Methods = new List<IMethodModel>();
		Events = new List<IEventModel>();
	}

	public required string SystemName { get; set; }
	public string? DisplayName { get; set; }
	public string? Description { get; set; }
	public bool? IsActive { get; set; }
	public string? Version { get; set; }
	public IReadOnlyList<IPropertyModel> Properties { get; internal set; }
	public IReadOnlyList<IMethodModel> Methods { get; internal set; }
	public IReadOnlyList<IEventModel> Events { get; internal set; }

	internal ScriptService ScriptService = new();

	public void FromJavascript(IScriptObject obj)
	{
		DisplayName = ScriptService.GetPropertyValue<string>(obj, "displayName");
		Description = ScriptService.GetPropertyValue<string>(obj, "description");
		Version = ScriptService.GetPropertyValue<string>(obj, "version");
		// Unlike the other reads, isActive passes a third argument of true.
		IsActive = ScriptService.GetPropertyValue<bool>(obj, "isActive", true);

		// Children are collected in a local list and assigned afterwards, so each call replaces
		// Properties rather than adding to it.
		List<IPropertyModel> properties = [];
		ScriptService.IterateProperties(obj, "properties", (item, systemName) =>
		{
			var p = new PropertyModel(systemName);
			p.FromJavascript(item);
			properties.Add(p);
		});
		Properties = properties;

		List<IMethodModel> methods = [];
		ScriptService.IterateProperties(obj, "methods", (item, systemName) =>
		{
			var m = new MethodModel(systemName);
			m.FromJavascript(item);
			methods.Add(m);
		});
		Methods = methods;
	}
}
