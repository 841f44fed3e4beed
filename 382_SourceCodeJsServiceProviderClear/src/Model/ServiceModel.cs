/*
 * Builds the service description from a script object. The object must have an objects member,
 * whose entries become ObjectModel instances. Metadata, schema text and inboxes keep the
 * constructor's defaults.
 */
using Microsoft.ClearScript;
using SourceCode.JsServiceProvider.Clearscript.Services;
using SourceCode.JsServiceProvider.Domain.Models;
using System.Diagnostics.CodeAnalysis;

namespace SourceCode.JsServiceProvider.Clearscript.Model;

internal class ServiceModel : IServiceModel
{
	[SetsRequiredMembers]
	public ServiceModel()
	{
		// These defaults satisfy the required members, so a parameterless construction yields an
		// empty but non-null model.
		VerbatimSchema = string.Empty;
		Metadata = new MetadataModel();
		Objects = new List<IObjectModel>();
		Inboxes = new List<IInboxModel>();
	}

	public required string VerbatimSchema { get; set; }
	public required IMetadataModel Metadata { get; set; }
	public IReadOnlyList<IObjectModel> Objects { get; set; }
	public IReadOnlyList<IInboxModel> Inboxes { get; set; }

	internal ScriptService ScriptService = new();

	public void FromJavascript(IScriptObject obj)
	{
		// A missing objects member stops the build with a plain Exception before any iteration
		// happens.
		if (!obj.PropertyNames.Contains("objects"))
			throw new Exception("Service object does not contain objects property");
		List<IObjectModel> objects = [];

		ScriptService.IterateProperties(obj, "objects", (item, systemName) =>
		{
			var o = new ObjectModel(systemName);
			o.FromJavascript(item);
			objects.Add(o);
		});
		Objects = objects;
	}
}
