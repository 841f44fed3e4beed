/*
 * A list of broker items, each a BrokerObject or a BrokerProcess, together with optional result
 * information about an executed method such as paging flags, affected records, metadata and result
 * mappings. XML reading collects object elements into BrokerObjects, and JSON reading expects an
 * array of objects. WriteJson writes the items as an unnamed array value and then writes the
 * result information as further members of the enclosing object. The caller must therefore have
 * written a member name and opened an object beforehand.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Xml;
using SourceCode.Json;

namespace SourceCode.Forms.Runtime.Execution
{
	internal class BrokerObjectCollection : Collection<BrokerItem>
	{
		#region Properties

		internal BrokerMappingCollection Results { get; set; }
		internal string MethodTypeExecuted { get; set; }
		internal int? NumberOfPages { get; set; }
		internal bool? HasRowCount { get; set; }
		internal bool? HasMorePages { get; set; }
		internal BrokerMetaData MetaData { get; set; }
		internal int? RecordsAffected { get; set; }
		internal string WorkflowMethodResult { get; set; }
		internal bool? ResetPageNumber { get; set; }

		#endregion

		#region Constructors

		internal BrokerObjectCollection()
		{
		}
		internal BrokerObjectCollection(IList<BrokerItem> list) : base(list)
		{
		}
		internal BrokerObjectCollection(XmlReader reader)
		{
			ReadXml(reader);
		}
		internal BrokerObjectCollection(JsonReader reader)
		{
			ReadJson(reader);
		}

		#endregion

		#region Methods

		/// <summary>
		/// Items are appended in enumeration order. A null sequence throws before anything is
		/// added.
		/// </summary>
		internal void AddRange(IEnumerable<BrokerObject> items)
		{
			if(items == null)
				throw new ArgumentNullException("items");

			foreach(BrokerObject brokerObject in items)
				Add(brokerObject);
		}
		private void ReadXml(XmlReader reader)
		{
			#region Validate

			if(reader == null)
				throw new ArgumentNullException("reader");

			#endregion

			// Uses the current element if it is already named object, and otherwise moves forward
			// to the next one. ReadToFollowing searches the rest of the document rather than only
			// the children, so every later object element is collected. Each BrokerObject consumes
			// its element through the end tag, which leaves the reader on the following node for
			// the next test.
			while(reader.Name == "object" || reader.ReadToFollowing("object"))
			{
				var obj = new BrokerObject(reader);
				Add(obj);
			}
		}
		private void ReadJson(JsonReader reader)
		{
			#region Validate

			if(reader == null)
				throw new ArgumentNullException("reader");

			#endregion

			// Each BrokerObject consumes exactly one JSON object, so the loop ends when the reader
			// reaches the closing bracket.
			reader.ReadStartArray();

			while(reader.JsonType != JsonReaderTypes.EndArray)
			{
				var obj = new BrokerObject(reader);
				Add(obj);
			}

			reader.ReadEndArray();
		}
		internal void WriteJson(JsonWriter writer)
		{
			#region Validate

			if(writer == null)
				throw new ArgumentNullException("writer");

			#endregion

			writer.WriteStartArray();

			// Items that are neither a BrokerObject nor a BrokerProcess are left out of the array.
			foreach(BrokerItem item in this)
			{
				var obj = item as BrokerObject;

				if(obj != null)
				{
					// The braces are written here because the item's WriteJson emits only its
					// members.
					writer.WriteStartObject();

					obj.WriteJson(writer);

					writer.WriteEndObject();
				}
				else
				{
					var proc = item as BrokerProcess;

					if(proc != null)
					{
						writer.WriteStartObject();

						proc.WriteJson(writer);

						writer.WriteEndObject();
					}
				}
			}

			writer.WriteEndArray();

			if(!string.IsNullOrEmpty(MethodTypeExecuted))
				writer.WriteNameValue("MethodTypeExecuted", MethodTypeExecuted);

			if(RecordsAffected != null)
				writer.WriteNameValue("RecordsAffected", RecordsAffected.Value.ToString(CultureInfo.InvariantCulture));

			// Booleans are written as the strings "true" and "false", and numbers are written in
			// invariant culture. A null property is omitted.
			if(HasMorePages != null)
				writer.WriteNameValue("HasMorePages", HasMorePages.Value ? "true" : "false");

			if(HasRowCount != null)
				writer.WriteNameValue("HasRowCount", HasRowCount.Value ? "true" : "false");

			if(NumberOfPages != null)
				writer.WriteNameValue("NumberOfPages", NumberOfPages.Value.ToString(CultureInfo.InvariantCulture));

			if(ResetPageNumber != null)
				writer.WriteNameValue("ResetPageNumber", ResetPageNumber.Value ? "true" : "false");

			if(!string.IsNullOrEmpty(WorkflowMethodResult))
				writer.WriteNameValue("WorkflowMethodResult", WorkflowMethodResult);

			if(MetaData != null)
			{
				writer.WriteName("metadata");
				writer.WriteStartObject();

				MetaData.WriteJson(writer);

				writer.WriteEndObject();
			}

			// Results is written only when it holds at least one mapping, inside an array opened
			// here.
			if(Results != null && Results.Count > 0)
			{
				writer.WriteName("results");
				writer.WriteStartArray();

				Results.WriteJson(writer);

				writer.WriteEndArray();
			}
		}
		/// <summary>
		/// Each item is replaced by the result of its own Clone, cast back to BrokerItem, and the
		/// list is passed to the list-wrapping constructor.
		/// </summary>
		internal BrokerObjectCollection Clone()
		{
			var list = new List<BrokerItem>(Count);
			foreach(BrokerItem item in this)
				list.Add((BrokerItem)item.Clone());

			return new BrokerObjectCollection(list);
		}

		#endregion
	}
}
