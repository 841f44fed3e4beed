/*
 * Holds the metadata that travels with a SmartObject broker call, such as the executed method,
 * paging values and instance and object GUIDs, and converts it to and from JSON. ReadJson runs
 * inside an object the caller has already opened. It stops at the first name it does not know,
 * records that name and marks the metadata invalid, so that MetaDataXmlHelper can switch to
 * workflow metadata. ToJson wraps the output of WriteJson in an outer object under a "metadata"
 * name.
 */
using SourceCode.Forms.AppFramework;
using SourceCode.Json;
using System;
using System.Text;

namespace SourceCode.Forms.Runtime.Execution
{
	internal class SmartObjectBrokerMetaData : BrokerMetaData
	{
		internal string ID { get; set; }

		internal string MethodExecuted { get; set; }

		internal string TypeOfView { get; set; }

		internal string ActualValue { get; set; }

		internal int? RowCounter { get; set; }

		internal int? PageNumber { get; set; }

		internal int? PageSize { get; set; }

		internal Guid InstanceGuid { get; set; }

		internal bool? FieldBehaviorIgnoreResults { get; set; }

		internal string IDOfControl { get; set; }

		internal string CompositeResult { get; set; }

		/// <summary>
		/// This is true after ReadJson unless the read met a name outside its known set; in that
		/// case ProcessMetaDataNodeName holds that name.
		/// </summary>
		internal bool ValidMetadata { get; set; }

		internal string ProcessMetaDataNodeName { get; set; }

		internal Guid ObjectID { get; set; }

		/// <summary>
		/// Does not open or close the object: the caller must read the opening brace before and the
		/// closing brace after. The loop ends at the end of the object, or right after an unknown
		/// name whose value is left unread.
		/// </summary>
		internal override void ReadJson(JsonReader reader)
		{
			ValidMetadata = true;
			while (reader.JsonType != JsonReaderTypes.EndObject && ValidMetadata)
			{
				var name = reader.ReadName();
				// Switching on an uppercase version of name allows us to handle old serialized components which might be in uppercase forever.
				// Lowercase all new writings using WriteNameValue.
				switch (name.ToUpperInvariant())
				{
					case "ID":
						ID = reader.ReadString();
						break;
					case "METHODEXECUTED":
						MethodExecuted = reader.ReadString();
						break;
					case "TYPEOFVIEW":
						TypeOfView = reader.ReadString();
						break;
					case "ACTUALVALUE":
						ActualValue = reader.ReadString();
						break;
					case "ROWCOUNTER":
						// Convert.ToInt32 turns a null string into 0 and throws FormatException on
						// non-numeric text; for example, "12" gives 12, but "abc" throws.
						RowCounter = Convert.ToInt32(reader.ReadString());
						break;
					case "IDOFCONTROL":
						IDOfControl = reader.ReadString();
						break;
					case "PAGENUMBER":
						PageNumber = Convert.ToInt32(reader.ReadString());
						break;
					case "PAGESIZE":
						PageSize = Convert.ToInt32(reader.ReadString());
						break;
					case "INSTANCEID":
						Guid inst;
						// An unparsable GUID leaves InstanceGuid unchanged instead of failing the
						// read.
						if (!GuidHelper.TryParse(reader.ReadString(), out inst))
							break;
						InstanceGuid = inst;
						break;
					case "FIELDBEHAVIORIGNORERESULTS":
						// bool.Parse ignores case but throws on any text other than true or false.
						FieldBehaviorIgnoreResults = bool.Parse(reader.ReadString());
						break;
					case "OBJECTID":
						Guid obj;
						if (!GuidHelper.TryParse(reader.ReadString(), out obj))
							break;
						ObjectID = obj;
						break;

					default:
						ValidMetadata = false;
						ProcessMetaDataNodeName = name;
						break;
				}
			}
		}


		/// <summary>
		/// Helper to generate the JSON as expected by the RE components.
		/// Note type='object' property names (not including Results<BrokerMapping>) must be all lower case!!
		/// </summary>
		internal string ToJson()
		{
			var sb = new StringBuilder();
			using (var writer = new JsonWriter(sb))
			{
				// outer node
				writer.WriteStartObject();

				// The result has the shape {"metadata":{...}}, with the inner names written in
				// lower case by WriteJson.
				writer.WriteName("metadata");
				// contain
				writer.WriteStartObject();

				WriteJson(writer);

				// close '}'.
				writer.WriteEndObject();
				// close '}'.
				writer.WriteEndObject();
			}
			return (sb.ToString());
		}

		internal override void WriteJson(JsonWriter writer)
		{
			if (writer == null)
				throw new ArgumentNullException("writer");

			if (!string.IsNullOrEmpty(ID))
				writer.WriteNameValue("id", ID);
			if (!string.IsNullOrEmpty(MethodExecuted))
				writer.WriteNameValue("methodexecuted", MethodExecuted);
			if (!string.IsNullOrEmpty(TypeOfView))
				writer.WriteNameValue("typeofview", TypeOfView);
			if (!string.IsNullOrEmpty(ActualValue))
				writer.WriteNameValue("actualvalue", ActualValue);
			// Numbers are formatted with the invariant culture so the JSON text does not depend on
			// the server's locale.
			if (RowCounter != null)
				writer.WriteNameValue("rowcounter", RowCounter.Value.ToString(System.Globalization.CultureInfo.InvariantCulture));
			if (!string.IsNullOrEmpty(IDOfControl))
				writer.WriteNameValue("idofcontrol", IDOfControl);
			if (PageNumber != null)
				writer.WriteNameValue("pagenumber", PageNumber.Value.ToString(System.Globalization.CultureInfo.InvariantCulture));
			if (PageSize != null)
				writer.WriteNameValue("pagesize", PageSize.Value.ToString(System.Globalization.CultureInfo.InvariantCulture));
			if (InstanceGuid != Guid.Empty)
				writer.WriteNameValue("instanceid", InstanceGuid.ToString());
			if (!string.IsNullOrEmpty(CompositeResult))
				writer.WriteNameValue("compositeresult", CompositeResult);
			// bool.ToString gives "True" or "False", so the value is lowered to match the JSON
			// literals.
			if (FieldBehaviorIgnoreResults != null)
				writer.WriteNameValue("fieldbehaviorignoreresults", FieldBehaviorIgnoreResults.Value.ToString().ToLowerInvariant());
			if (ObjectID != Guid.Empty)
				writer.WriteNameValue("objectid", ObjectID.ToString());
		}

		internal override object Clone()
		{
			// This is a shallow copy. The members declared here are strings, Guids and nullable
			// values, so setting them on the copy leaves the original unchanged.
			return MemberwiseClone() as SmartObjectBrokerMetaData;
		}
	}
}
