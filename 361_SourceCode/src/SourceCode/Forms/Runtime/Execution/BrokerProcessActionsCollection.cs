/*
 * An ordered list of BrokerProcessAction entries. It can be read from a JSON array, appended to
 * from the workflow client's Actions, cloned entry by entry, and written back as a JSON array of
 * objects. HasData is true when the list holds at least one action, and BrokerProcess uses it to
 * decide whether to write an Actions member at all.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using SourceCode.Json;
using SourceCode.Workflow.Client;

namespace SourceCode.Forms.Runtime.Execution
{
	internal class BrokerProcessActionsCollection : Collection<BrokerProcessAction>
	{
		#region Properties

		public bool HasData
		{
			get { return Count > 0; }
		}

		#endregion

		#region Constructors

		internal BrokerProcessActionsCollection()
		{
		}
		internal BrokerProcessActionsCollection(IList<BrokerProcessAction> list) : base(list)
		{
		}
		internal BrokerProcessActionsCollection(JsonReader reader)
		{
			ReadJson(reader);
		}

		#endregion

		#region Methods

		private void ReadJson(JsonReader reader)
		{
			#region Read

			if(reader == null)
				throw new ArgumentNullException("reader");

			#endregion

			// Each BrokerProcessAction consumes one object, so the loop ends on the closing
			// bracket. An empty array leaves the collection empty.
			reader.ReadStartArray();

			while(reader.JsonType != JsonReaderTypes.EndArray)
			{
				var obj = new BrokerProcessAction(reader);
				Add(obj);
			}

			reader.ReadEndArray();
		}

		#endregion

		#region ICloneable

		internal BrokerProcessActionsCollection Clone()
		{
			var list = new List<BrokerProcessAction>(Count);

			foreach(var item in this)
				list.Add(item.Clone());

			return new BrokerProcessActionsCollection(list);
		}

		#endregion

		#region Methods
		/// <summary>
		/// Adds one entry per workflow action, copying only its name. Existing entries are kept, so
		/// repeated calls accumulate.
		/// </summary>
		internal void LoadFromWorkflowClient(Actions actions)
		{
			foreach(SourceCode.Workflow.Client.Action action in actions)
			{
				var brokerAction = new BrokerProcessAction();
				brokerAction.Name = action.Name;
				Add(brokerAction);
			}
		}
		#endregion

		#region Json Methods

		internal void WriteJson(JsonWriter writer)
		{
			#region Write
			if(writer == null)
				throw new ArgumentNullException("writer");
			#endregion

			writer.WriteStartArray();

			foreach(var item in this)
			{
				// The braces are written here because each action's WriteJson emits only its Name
				// member.
				writer.WriteStartObject();
				item.WriteJson(writer);
				writer.WriteEndObject();
			}

			writer.WriteEndArray();
		}
		#endregion
	}
}
