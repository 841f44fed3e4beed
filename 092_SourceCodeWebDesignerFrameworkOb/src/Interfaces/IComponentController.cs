/*
 * Declares the contract for a disposable controller that holds a Component with its host,
 * environment and session variables, and builds model objects from Newtonsoft.Json input: whole
 * components from JSON text, typed objects from a JToken under a parent, and variant lists and
 * dictionaries from a JArray or JObject. It also exposes loaded assemblies and deployment lookups
 * by string key, resolves string references, optionally against a given root object, and supplies
 * typed importers and exporters.
 */
using System;
using System.Collections.Generic;
using System.Reflection;

using Newtonsoft.Json.Linq;

using SourceCode.WebDesigner.Framework.ObjectModel.Core.Collections;
using SourceCode.WebDesigner.Framework.ObjectModel.Core.Deployment;
using SourceCode.WebDesigner.Framework.ObjectModel.Core.Model;

namespace SourceCode.WebDesigner.Framework.ObjectModel.Core.Interfaces
{
	public interface IComponentController : IDisposable
	{
		Component ComponentObject { get; set; }

		string Environment { get; set; }

		string Host { get; set; }

		/// <summary>
		/// Only a getter is declared, so callers can change the dictionary's entries but cannot
		/// replace the instance.
		/// </summary>
		Dictionary<string, Assembly> LoadedAssemblyNames { get; }

		Dictionary<string, DeploymentLookup> LookupDictionary { get; }

		IServiceProvider ServiceProvider { get; }

		Dictionary<string, object> SessionVariables { get; }

		T CreateModel<T>() where T : Component, new();

		VariantDictionaryCollection<TKey, TValue> CreateVariantDictionary<TKey, TValue>(object parent, JObject item) where TValue : class, new();

		VariantListCollection<T> CreateVariantList<T>(object parent, JArray items) where T : class, new();

		int GetComponentId(JToken item, Type type);
		T GetExporter<T>(Component component, params object[] args);

		T GetImporter<T>(object persistableObject, params object[] args);

		T GetObject<T>(object parent, JToken tokenObject) where T : new();

		T GetObject<T>(object parent, JToken tokenObject, int componentId) where T : new();

		T LoadFromJson<T>(string json) where T : Component, new();

		T ResolveReference<T>(string reference) where T : class;

		T ResolveReferenceWithObject<T>(string reference, object root) where T : class;

		T SessionVariable<T>(string name) where T : new();

		T SessionVariable<T>(string name, T value) where T : new();
	}
}
