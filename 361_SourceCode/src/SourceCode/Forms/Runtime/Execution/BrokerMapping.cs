/*
 * Holds one source-to-target value mapping and moves it to and from the runtime's JSON form. A
 * mapping is filled from a JSON object whose property names are matched case-insensitively.
 * BrokerMappingCollection reads an array of such objects by constructing one BrokerMapping per
 * element, relying on each element's read to leave the reader just past its closing brace. On
 * output, each mapping emits only its non-empty members, and the collection wraps each mapping in
 * its own object. Both types offer Clone, which gives copies whose properties can be changed
 * without touching the original.
 */
using SourceCode.Json;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Xml;

namespace SourceCode.Forms.Runtime.Execution
{
	[DebuggerDisplay("SourceType={SourceType}, SourcePath={SourcePath}, SourceID={SourceID}, SourceInstanceID={SourceInstanceID}, SourceSubFormID={SourceSubFormID}, TargetType={TargetType}, TargetPath={TargetPath}, TargetID={TargetID}, TargetInstanceID={TargetInstanceID}, TargetSubFormID={TargetSubFormID}, IsRequired={IsRequired}, Cleared={Cleared}, Value={Value}")]
	class BrokerMapping
	{
		/// <summary>
		/// These are set only by ReadJson from the matching JSON names, and WriteJson writes them
		/// back whenever they are non-empty.
		/// </summary>
		internal string SourceTransferredID { get; private set; }
		internal string SourceRuntimeContextID { get; private set; }
		internal string SourceOrigInstanceID { get; private set; }
		internal string TargetTransferredID { get; private set; }
		internal string TargetRuntimeContextID { get; private set; }
		internal string TargetOrigInstanceID { get; private set; }

		/// <summary>
		/// The Guid members stay Guid.Empty unless ReadJson parses a valid GUID. WriteJson also
		/// treats Guid.Empty as absent and omits it.
		/// </summary>
		internal Guid SourceSubFormID { get; set; }
		internal Guid SourceInstanceID { get; set; }
		internal string SourceID { get; set; }
		internal string SourceType { get; set; }
		internal string SourcePath { get; set; }
		internal Guid TargetSubFormID { get; set; }
		internal Guid TargetInstanceID { get; set; }
		internal string TargetID { get; set; }
		internal string TargetType { get; set; }
		internal string TargetPath { get; set; }
		/// <summary>
		/// These are nullable so that an unset flag can be told apart from false. WriteJson omits
		/// null and otherwise writes "true" or "false".
		/// </summary>
		internal bool? IsRequired { get; set; }
		internal bool? Cleared { get; set; }
		internal string Value { get; set; }

		internal BrokerMapping() : base()
		{
		}

		/// <summary>
		/// Reads the mapping at once, so the reader must be positioned at the start of a JSON
		/// object.
		/// </summary>
		internal BrokerMapping(JsonReader reader)
		{
			ReadJson(reader);
		}

		internal void ReadJson(JsonReader reader)
		{
			if (reader == null)
				throw new ArgumentNullException("reader");

			// Consumes the opening brace. Each case below must then consume exactly one value, so
			// that the next ReadName lands on a name or the loop reaches the end-object token.
			reader.ReadStartObject();
			while (reader.JsonType != JsonReaderTypes.EndObject)
			{
				var name = reader.ReadName();
				// Names are compared in upper case, so "sourceId" and "SOURCEID" reach the same
				// case.
				switch (name.ToUpperInvariant())
				{
					case "SOURCESUBFORMID":
						Guid srcSubFormID;
						// An unparsable GUID string is ignored, and the property keeps its earlier
						// value, which is Guid.Empty on a fresh mapping.
						if (Guid.TryParse(reader.ReadString(), out srcSubFormID))
							SourceSubFormID = srcSubFormID;
						break;
					case "SOURCEINSTANCEID":
						Guid srcInstanceID;
						if (Guid.TryParse(reader.ReadString(), out srcInstanceID))
							SourceInstanceID = srcInstanceID;
						break;
					case "SOURCEID":
						SourceID = reader.ReadString();
						break;
					case "SOURCETYPE":
						SourceType = reader.ReadString();
						break;
					case "SOURCEPATH":
						SourcePath = reader.ReadString();
						break;
					case "TARGETSUBFORMID":
						Guid targetSubFormID;
						if (Guid.TryParse(reader.ReadString(), out targetSubFormID))
							TargetSubFormID = targetSubFormID;
						break;
					case "TARGETINSTANCEID":
						Guid targetInstanceID;
						if (Guid.TryParse(reader.ReadString(), out targetInstanceID))
							TargetInstanceID = targetInstanceID;
						break;
					case "TARGETID":
						TargetID = reader.ReadString();
						break;
					case "TARGETTYPE":
						TargetType = reader.ReadString();
						break;
					case "TARGETPATH":
						TargetPath = reader.ReadString();
						break;
					case "ISREQUIRED":
						// The text is lowered first so that "True" or "FALSE" parse.
						// XmlConvert.ToBoolean also accepts "1" and "0" and throws FormatException
						// on anything else.
						IsRequired = XmlConvert.ToBoolean(reader.ReadString().ToLowerInvariant());
						break;
					case "SOURCEVALUE":
						Value = reader.ReadString();
						break;
					case "SOURCEORIGINSTANCEID":
						SourceOrigInstanceID = reader.ReadString();
						break;
					case "TARGETORIGINSTANCEID":
						TargetOrigInstanceID = reader.ReadString();
						break;
					case "SOURCETRANSFERREDID":
						SourceTransferredID = reader.ReadString();
						break;
					case "SOURCERUNTIMECONTEXTID":
						SourceRuntimeContextID = reader.ReadString();
						break;
					case "TARGETTRANSFERREDID":
						TargetTransferredID = reader.ReadString();
						break;
					case "TARGETRUNTIMECONTEXTID":
						TargetRuntimeContextID = reader.ReadString();
						break;
					default:
						// Any name not listed aborts the whole read with NotSupportedException and
						// leaves the mapping partly filled.
						throw new NotSupportedException(SR.GetString("ErrorPropertyNotSupported", GetType().FullName, name));
				}
			}
			reader.ReadEndObject();
		}

		/// <summary>
		/// Writes only name/value pairs, so the caller must already have opened the enclosing
		/// object, as BrokerMappingCollection.WriteJson does. Empty strings, Guid.Empty and null
		/// flags are left out, so a default mapping writes nothing.
		/// </summary>
		internal void WriteJson(JsonWriter writer)
		{
			if (writer == null)
				throw new ArgumentNullException("writer");

			if (!string.IsNullOrEmpty(SourceType))
				writer.WriteNameValue("SourceType", SourceType);
			if (!string.IsNullOrEmpty(SourcePath))
				writer.WriteNameValue("SourcePath", SourcePath);
			if (!string.IsNullOrEmpty(SourceID))
				writer.WriteNameValue("SourceID", SourceID);
			if (!SourceInstanceID.Equals(Guid.Empty))
				writer.WriteNameValue("SourceInstanceID", SourceInstanceID.ToString());
			if (!SourceSubFormID.Equals(Guid.Empty))
				writer.WriteNameValue("SourceSubFormID", SourceSubFormID.ToString());
			if (!string.IsNullOrEmpty(SourceTransferredID))
				writer.WriteNameValue("SourceTransferredID", SourceTransferredID);
			if (!string.IsNullOrEmpty(SourceRuntimeContextID))
				writer.WriteNameValue("SourceRuntimeContextID", SourceRuntimeContextID);
			if (!string.IsNullOrEmpty(SourceOrigInstanceID))
				writer.WriteNameValue("SourceOrigInstanceID", SourceOrigInstanceID);
			if (!string.IsNullOrEmpty(TargetType))
				writer.WriteNameValue("TargetType", TargetType);
			if (!string.IsNullOrEmpty(TargetPath))
				writer.WriteNameValue("TargetPath", TargetPath);
			if (!string.IsNullOrEmpty(TargetID))
				writer.WriteNameValue("TargetID", TargetID);
			if (!TargetInstanceID.Equals(Guid.Empty))
				writer.WriteNameValue("TargetInstanceID", TargetInstanceID.ToString());
			if (!TargetSubFormID.Equals(Guid.Empty))
				writer.WriteNameValue("TargetSubFormID", TargetSubFormID.ToString());
			if (!string.IsNullOrEmpty(TargetTransferredID))
				writer.WriteNameValue("TargetTransferredID", TargetTransferredID);
			if (!string.IsNullOrEmpty(TargetRuntimeContextID))
				writer.WriteNameValue("TargetRuntimeContextID", TargetRuntimeContextID);
			if (!string.IsNullOrEmpty(TargetOrigInstanceID))
				writer.WriteNameValue("TargetOrigInstanceID", TargetOrigInstanceID);
			if (IsRequired != null)
				writer.WriteNameValue("IsRequired", IsRequired.Value ? "true" : "false");
			if (Cleared != null)
				writer.WriteNameValue("Cleared", Cleared.Value ? "true" : "false");
			if (!string.IsNullOrEmpty(Value))
				writer.WriteNameValue("Value", Value);
		}

		internal BrokerMapping Clone()
		{
			// A shallow copy is enough here because every member is a string, a Guid or a nullable
			// bool.
			return MemberwiseClone() as BrokerMapping;
		}
	}

	class BrokerMappingCollection : Collection<BrokerMapping>
	{
		internal BrokerMappingCollection()
		{
		}

		internal BrokerMappingCollection(IList<BrokerMapping> list)
			: base(list)
		{
		}

		internal BrokerMappingCollection(JsonReader reader)
		{
			ReadJson(reader);
		}

		internal void ReadJson(JsonReader reader)
		{
			if (reader == null)
				throw new ArgumentNullException("reader");

			// Expects a JSON array. The BrokerMapping constructor consumes each element's closing
			// brace, so the loop then sees either the next object or the end of the array. An
			// empty array yields an empty collection.
			reader.ReadStartArray();
			while (reader.JsonType != JsonReaderTypes.EndArray)
			{
				BrokerMapping fp = new BrokerMapping(reader);
				Add(fp);
			}
			reader.ReadEndArray();
		}

		/// <summary>
		/// Emits one object per mapping but no array brackets, so the caller must write the
		/// surrounding array or other container.
		/// </summary>
		internal void WriteJson(JsonWriter writer)
		{
			if (writer == null)
				throw new ArgumentNullException("writer");

			foreach (var item in this)
			{
				writer.WriteStartObject();
				item.WriteJson(writer);
				writer.WriteEndObject();
			}
		}

		internal BrokerMappingCollection Clone()
		{
			// Copies each mapping into a new list, so edits to the clone's items do not reach the
			// original collection.
			var list = new List<BrokerMapping>(Count);
			foreach (BrokerMapping item in this)
				list.Add(item.Clone());
			return new BrokerMappingCollection(list);
		}
	}
}
