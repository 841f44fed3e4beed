/*
 * Represents one sort instruction received as JSON. It names the result to order by, its label,
 * the direction and the source the instruction belongs to. BrokerSorterCollection reads a JSON
 * array by building one BrokerSorter per element and can produce a copy of itself. Sorters are
 * only read here; neither type writes JSON.
 */
using SourceCode.Json;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Linq;

namespace SourceCode.Forms.Runtime.Execution
{
	[DebuggerDisplay("OrderByResultName={OrderByResultName}, OrderBy={OrderBy}, Direction={Direction}")]
	class BrokerSorter
	{
		//Received as JSON object
		// E.g.
		//"Sorters":[{"SourceType":"SmartObject",
		//            "SourceID":"a022c9dd-9118-4e6e-84ca-5f46c00acecb",
		//            "SourceName":"myObject2",
		//            "SourceDisplayName":"myObject2",
		//            "OrderByResultName":"FirstName",
		//            "OrderBy":"First Name",
		//            "Direction":"desc"}]

		internal string OrderByResultName { get; set; }
		internal string OrderBy { get; set; }
		internal string Direction { get; set; }
		internal string SourceType { get; set; }
		internal string SourceID { get; set; }
		internal string SourceName { get; set; }
		internal string SourceDisplayName { get; set; }

		internal BrokerSorter(JsonReader reader)
		{
			ReadJson(reader);
		}

		internal BrokerSorter() : base()
		{
		}

		/// <summary>
		/// Reads one object, matching names case-insensitively. Direction is kept as raw text, such
		/// as "desc" in the example above, without being checked.
		/// </summary>
		protected void ReadJson(JsonReader reader)
		{
			if (reader == null)
				throw new ArgumentNullException("reader");

			reader.ReadStartObject();
			while (reader.JsonType != JsonReaderTypes.EndObject)
			{
				var name = reader.ReadName();
				switch (name.ToUpperInvariant())
				{
					case "ORDERBY":
						OrderBy = reader.ReadString();
						break;
					case "ORDERBYRESULTNAME":
						OrderByResultName = reader.ReadString();
						break;
					case "DIRECTION":
						Direction = reader.ReadString();
						break;
					case "SOURCETYPE":
						SourceType = reader.ReadString();
						break;
					case "SOURCEID":
						SourceID = reader.ReadString();
						break;
					case "SOURCENAME":
						SourceName = reader.ReadString();
						break;
					case "SOURCEDISPLAYNAME":
						SourceDisplayName = reader.ReadString();
						break;
					// Validation data may arrive with a sorter. Skip discards its value whatever
					// its shape, so the loop resumes at the next name.
					case "VALIDATIONSTATUS":
					case "VALIDATIONMESSAGES":
						reader.Skip();
						break;
					// Any other name throws NotSupportedException, so every field the incoming
					// JSON may carry has to be listed above.
					default:
						throw new NotSupportedException(SR.GetString("ErrorPropertyNotSupported", GetType().FullName, name));
				}
			}
			reader.ReadEndObject();
		}

		internal BrokerSorter Clone()
		{
			// A shallow copy is enough here because every member is a string.
			return MemberwiseClone() as BrokerSorter;
		}
	}

	class BrokerSorterCollection : Collection<BrokerSorter>
	{
		internal BrokerSorterCollection()
		{
		}

		internal BrokerSorterCollection(IList<BrokerSorter> list)
			: base(list)
		{
		}

		internal BrokerSorterCollection(JsonReader reader)
		{
			ReadJson(reader);
		}

		private void ReadJson(JsonReader reader)
		{
			if (reader == null)
				throw new ArgumentNullException("reader");

			// The BrokerSorter constructor consumes each element's closing brace, so the loop then
			// sees either the next object or the closing bracket.
			reader.ReadStartArray();
			while (reader.JsonType != JsonReaderTypes.EndArray)
			{
				var bp = new BrokerSorter(reader);
				Add(bp);
			}
			reader.ReadEndArray();
		}

		internal BrokerSorterCollection Clone()
		{
			var list = new List<BrokerSorter>(Count);
			foreach (var item in this)
				list.Add(item.Clone());
			return new BrokerSorterCollection(list);
		}
	}
}
