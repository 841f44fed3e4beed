using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using SourceCode.Json;
using SourceCode.Forms.Runtime.Server.Execution.Sources;
using SourceCode.Forms.Runtime.Server.Execution.Targets;
using SourceCode.Forms.Runtime.Server.Model;
using SourceCode.Forms.Runtime.Server.Resolvers;
using SourceCode.Forms.Runtime.Execution;

namespace SourceCode.Forms.Runtime.Server
{
	/// <summary>
	/// Container for server-side evaluation data.
	/// </summary>
	public class ServerData
	{
		private ISourceResolver _sourceResolver;
		private ITargetResolver _targetResolver;

		#region Properties

		/// <summary>
		/// Uses the default case-sensitive comparer, unlike the other keyed stores here.
		/// </summary>
		internal RuntimeServerDataCollection PreRenderProperties { get; set; } = new RuntimeServerDataCollection();

		/// <summary>
		/// The View Parameters.
		/// </summary>
		internal RuntimeServerDataCollection ViewParameters { get; set; } = new RuntimeServerDataCollection(StringComparer.InvariantCultureIgnoreCase);

		/// <summary>
		/// The Form Parameters.
		/// </summary>
		internal RuntimeServerDataItems FormParameters { get; set; } = new RuntimeServerDataItems(StringComparer.InvariantCultureIgnoreCase);

		/// <summary>
		/// The System Variables.
		/// </summary>
		internal RuntimeServerDataItems SystemVariables { get; set; } = new RuntimeServerDataItems(StringComparer.InvariantCultureIgnoreCase);

		/// <summary>
		/// The Control Values.
		/// </summary>
		internal RuntimeServerDataItems ControlValues { get; set; } = new RuntimeServerDataItems(StringComparer.InvariantCultureIgnoreCase);

		/// <summary>
		/// The Field Values.
		/// </summary>
		internal RuntimeServerDataCollection FieldValues { get; set; } = new RuntimeServerDataCollection(StringComparer.InvariantCultureIgnoreCase);

		/// <summary>
		/// The SmartObject Results.
		/// </summary>
		internal RuntimeServerViewDataCollection ViewData { get; set; } = new RuntimeServerViewDataCollection();

		/// <summary>
		/// Process Data
		/// </summary>
		internal RuntimeServerProcessData ProcessData { get; set; } = new RuntimeServerProcessData();

		/// <summary>
		/// The source resolver.
		/// </summary>
		internal ISourceResolver SourceResolver
		{
			// Created lazily on first use. A value set from outside, for example in tests,
			// replaces the default.
			get
			{
				if (_sourceResolver == null)
				{
					_sourceResolver = new SourceResolver();
				}
				return _sourceResolver;
			}
			set
			{
				_sourceResolver = value;
			}
		}

		/// <summary>
		/// The target resolver.
		/// </summary>
		internal ITargetResolver TargetResolver
		{
			get
			{
				if (_targetResolver == null)
				{
					_targetResolver = new TargetResolver();
				}
				return _targetResolver;
			}
			set
			{
				_targetResolver = value;
			}
		}

		#endregion Properties

		#region Methods

		/// <summary>
		/// Evaluates the specified sources.
		/// </summary>
		/// <param name="sources">Sources what will be evaluated.</param>
		/// <param name="executionContext">The execution context for the action event.</param>
		/// <returns>Evaluated source.</returns>
		internal string EvaluateSources(List<SourceModel> sources, ServerEventRuntime executionContext)
		{
			var returnSource = String.Empty;

			foreach (var source in sources)
			{
				// Results are concatenated in list order. An unresolved source adds nothing.
				returnSource += EvaluateSource(source, executionContext);
			}

			return returnSource;
		}

		/// <summary>
		/// Evaluates the specified source.
		/// </summary>
		/// <param name="sourceModel">Source what will be evaluated.</param>
		/// <param name="executionContext">The execution context for the action event.</param>
		/// <returns>Evaluated source.</returns>
		internal string EvaluateSource(SourceModel sourceModel, ServerEventRuntime executionContext)
		{
			var returnSource = String.Empty;

			// A null resolve result is skipped silently, so this returns an empty string.
			BaseSource source = SourceResolver.Resolve(sourceModel);
			if (source != null)
			{
				source.Initialize(sourceModel, this, executionContext);
				returnSource += source.Evaluate();
			}

			return returnSource;
		}

		/// <summary>
		/// Updates the target.
		/// </summary>
		/// <param name="targetModel">The target.</param>
		/// <param name="value">The value.</param>
		internal void UpdateTarget(TargetModel targetModel, string value)
		{
			// An unresolved target is ignored, and the value is dropped.
			var target = TargetResolver.Resolve(targetModel);
			if (target != null)
			{
				target.Initialize(targetModel, this);
				target.Apply(value);
			}
		}

		#endregion Methods
	}

	#region RuntimeServerDataItems
	/// <summary>
	/// Our internal broker results store, key is resultName and value is the actual result
	/// </summary>
	internal class RuntimeServerDataItems : Dictionary<string, string>
	{
		internal RuntimeServerDataItems() : base()
		{

		}

		internal RuntimeServerDataItems(StringComparer comparer)
		: base(comparer)
		{

		}
		internal string ToJson(string itemType)
		{
			var sb = new StringBuilder();
			using (var writer = new JsonWriter(sb))
			{
				WriteJson(writer, itemType);
			}
			return sb.ToString();
		}

		/// <summary>
		/// Produces {"itemType":{key:value,...}}. Entry order follows dictionary enumeration.
		/// </summary>
		internal void WriteJson(JsonWriter writer, string itemType)
		{
			writer.WriteStartObject();
			writer.WriteName(itemType);
			writer.WriteStartObject();

			foreach (var item in this)
			{
					writer.WriteNameValue(item.Key, item.Value);
			}

			writer.WriteEndObject();
			writer.WriteEndObject();
		}

	}
	#endregion RuntimeServerDataItems

	#region RuntimeServerDataCollection
	/// <summary>
	/// Our internal broker results store, key is resultName and value is the actual result
	/// </summary>
	internal class RuntimeServerDataCollection : Dictionary<string, RuntimeServerDataItems>
	{
		internal RuntimeServerDataCollection() : base()
		{

		}

		internal RuntimeServerDataCollection(StringComparer comparer)
		: base(comparer)
		{

		}

		/// <summary>
		/// Entries share the same inner dictionaries, so changes through the result show up in this
		/// collection. The new outer dictionary is case-sensitive, whatever comparer this
		/// collection uses.
		/// </summary>
		internal Dictionary<string, Dictionary<string, string>> TranslateToBase()
		{
			Dictionary<string, Dictionary<string, string>> newDictionary =
				new Dictionary<string, Dictionary<string, string>>();

			foreach (KeyValuePair<string, RuntimeServerDataItems> kvp in this)
			{
				newDictionary.Add(kvp.Key, kvp.Value);
			}

			return newDictionary;
		}

		/// <summary>
		/// Get-or-create. New inner items use the default case-sensitive comparer, not the comparer
		/// of this collection.
		/// </summary>
		internal RuntimeServerDataItems EnsureCollectionItems(string collectionIdentifier)
		{
			RuntimeServerDataItems items;
			if (!this.TryGetValue(collectionIdentifier, out items))
			{
				items = new RuntimeServerDataItems();
				this.Add(collectionIdentifier, items);
			}
			return items;
		}


		internal string ToJson(string itemType, string childType)
		{
			var sb = new StringBuilder();

			using (var writer = new JsonWriter(sb))
			{
				writer.WriteStartObject();
				writer.WriteName(itemType);
				writer.WriteStartObject();

				foreach (var item in this)
				{
					writer.WriteName(item.Key);
					item.Value.WriteJson(writer, childType);
				}

				writer.WriteEndObject();
				writer.WriteEndObject();
			}

			return sb.ToString();
		}
	}

	#endregion RuntimeServerDataCollection
	#region RuntimeServerViewData

	/// <summary>
	/// InstanceId, ViewId and BrokerObject Instances (C) of this instance so we can determine if already collected trhough being a Join of a SmartObject (ensure no duplicates)
	/// </summary>

	internal class RuntimeServerViewData
	{
		internal RuntimeServerViewData()
		{
			BrokerObjects = new BrokerObjectCollection();
		}

		/// <summary>
		/// The Unique ID for the View
		/// </summary>
		internal Guid ViewGuid;
		/// <summary>
		/// The Unique ID for the Instance pertaining to the View
		/// </summary>
		internal Guid InstanceGuid;
		/// <summary>
		/// The control ID (optional)
		/// </summary>
		internal string ControlId;
		/// <summary>
		/// The Broker Action Guid (This identifies the Post that contained the View and thus this data)
		/// </summary>
		internal Guid PreviousActionGuid;
		internal BrokerObjectCollection BrokerObjects { get; set; }

		/// <summary>
		/// The "collection" key is always written, even when BrokerObjects is empty.
		/// </summary>
		internal void WriteJson(JsonWriter writer)
		{
			writer.WriteStartObject();
			if (PreviousActionGuid != Guid.Empty)
				writer.WriteNameValue("PreviousActionID", PreviousActionGuid.ToString());
			if (ViewGuid != Guid.Empty)
				writer.WriteNameValue("ViewID", ViewGuid.ToString());
			if (InstanceGuid != Guid.Empty)
				writer.WriteNameValue("InstanceID", InstanceGuid.ToString());
			if (!string.IsNullOrEmpty(ControlId))
				writer.WriteNameValue("ControlID", ControlId);
			writer.WriteName("collection");
			BrokerObjects.WriteJson(writer);
			writer.WriteEndObject();
		}

		/// <summary>
		/// Returns the first match, checking each broker object's own fields before its joins.
		/// Returns null, not empty, when nothing matches.
		/// </summary>
		internal string ReturnViewFieldData(FieldModel fieldModel)
		{
			string value = String.Empty;
			BrokerField bf = null;
			foreach (var item in BrokerObjects)
			{
				var bo = item as BrokerObject;
				bf = LocateBrokerField(bo, fieldModel);
				if (bf == null && bo != null && bo.Joins?.Count > 0)
				{
					foreach (var join in bo.Joins)
					{
						bf = LocateBrokerField(join as BrokerObject, fieldModel);
						if (bf != null)
							break;
					}
				}
				if (bf != null)
					break;
			}

			if (bf != null)
			{
				value = bf.Value;
			}
			else
			{
				value = null;
			}
			return value;
		}

		private BrokerField LocateBrokerField(BrokerObject bo, FieldModel fieldModel)
		{
			BrokerField bf = null;
			// A field counts only when its context guid and type both match. Name comparison is
			// ordinal and case-sensitive.
			if (bo != null && bo.Group.ContextGuid == fieldModel.ContextGuid && bo.Group.ContextType == fieldModel.ContextType)
			{
				bf = bo.Fields.FirstOrDefault(f => f.Name == fieldModel.PropertyName);
			}
			return bf;
		}

	}

	#endregion RuntimeServerViewData

	#region RuntimeServerViewDataCollection

	internal class RuntimeServerViewDataCollection : List<RuntimeServerViewData>
	{
		internal RuntimeServerViewDataCollection() : base()
		{
		}


		internal string ToJson()
		{
			var sb = new StringBuilder();
			using (var writer = new JsonWriter(sb))
			{
				writer.WriteStartObject();
				writer.WriteName("FC");
				writer.WriteStartArray();

				foreach (var item in this)
				{
					item.WriteJson(writer);
				}

				writer.WriteEndArray();
				writer.WriteEndObject();
			}
			return sb.ToString();
		}

		/// <summary>
		/// Upserts on the view, instance and control triple. An existing entry takes the new broker
		/// objects, but keeps its previous action guid when the incoming one is empty.
		/// </summary>
		internal void Include(RuntimeServerViewData item)
		{
			var data = this.FirstOrDefault(i => i.ViewGuid == item.ViewGuid && i.InstanceGuid == item.InstanceGuid && i.ControlId == item.ControlId);
			if (data == null)
			{
				Add(item);
			}
			else
			{
				data.BrokerObjects = item.BrokerObjects;
				if (item.PreviousActionGuid != Guid.Empty)
					data.PreviousActionGuid = item.PreviousActionGuid;
			}
		}
	}


	#endregion RuntimeServerViewDataCollection
}
