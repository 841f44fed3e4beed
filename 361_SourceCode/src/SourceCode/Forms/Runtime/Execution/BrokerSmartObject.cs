/*
 * Describes a SmartObject call: its GUID, result name, method, parameters, properties, result
 * mappings and associations. It is read from a JSON object and can be copied with Clone. The
 * parameterless constructor gives the method and every collection an empty instance, so members
 * missing from the JSON end up empty rather than null.
 */
using SourceCode.Json;
using System;
using System.Diagnostics;

namespace SourceCode.Forms.Runtime.Execution
{
	[DebuggerDisplay("Guid={Guid}, ResultName={ResultName}")]
	class BrokerSmartObject : BrokerItem
	{

		internal Guid Guid { get; set; }
		internal string ResultName { get; set; }
		internal BrokerMethod Method { get; set; }
		internal BrokerParameterCollection Parameters { get; private set; }
		internal BrokerPropertyCollection Properties { get; private set; }
		internal BrokerMappingCollection Results { get; private set; }
		internal BrokerAssociationCollection Associations { get; set; }

		internal BrokerSmartObject()
		{
			Parameters = new BrokerParameterCollection();
			Properties = new BrokerPropertyCollection();
			Method = new BrokerMethod();
			Associations = new BrokerAssociationCollection();
			Results = new BrokerMappingCollection();
		}

		public BrokerSmartObject(Guid guid, string resultName)
				: this()
		{
			Guid = guid;
			ResultName = resultName;
		}

		internal BrokerSmartObject(JsonReader reader)
			: this()
		{
			ReadJson(reader);
		}

		private void ReadJson(JsonReader reader)
		{
			if (reader == null)
				throw new ArgumentNullException("reader");

			reader.ReadStartObject();
			while (reader.JsonType != JsonReaderTypes.EndObject)
			{
				var name = reader.ReadName();
				switch (name.ToUpperInvariant())
				{
					case "GUID":
						// Unlike the mapping GUIDs, an invalid value here is not ignored: the Guid
						// constructor throws FormatException.
						Guid = new Guid(reader.ReadString());
						break;
					case "RESULTNAME":
						ResultName = reader.ReadString();
						break;
					case "METHOD":
						// Each nested member is read by its own constructor from the same reader
						// and replaces the empty default built by the parameterless constructor.
						Method = new BrokerMethod(reader);
						break;
					case "PARAMETERS":
						Parameters = new BrokerParameterCollection(reader);
						break;
					case "PROPERTIES":
						Properties = new BrokerPropertyCollection(reader);
						break;
					case "RESULTS":
						Results = new BrokerMappingCollection(reader);
						break;
					case "ASSOCIATIONS":
						Associations = new BrokerAssociationCollection(reader);
						break;
					default:
						throw new NotSupportedException(SR.GetString("ErrorPropertyNotSupported", GetType().FullName, name));
				}
			}
			reader.ReadEndObject();
		}

		internal override object Clone()
		{
			// Results is rebuilt mapping by mapping. Method, Parameters, Properties and
			// Associations are copied through their own Clone methods, while Guid and ResultName
			// are copied as values.
			return
				new BrokerSmartObject
				{
					Guid = Guid,
					ResultName = ResultName,
					Method = Method.Clone(),
					Parameters = Parameters.Clone(),
					Properties = Properties.Clone(),
					Results = Results.Clone(),
					Associations = Associations.Clone(),
				};
		}

		internal override void WriteJson(JsonWriter writer)
		{
			if (writer == null)
				throw new ArgumentNullException("writer");
			throw new NotImplementedException();
		}
	}
}
