/*
 * Holds a process's data fields. They are parsed from a JSON object whose property names are the
 * field names, or filled from workflow client data fields whose values are turned into strings by
 * type. Clone copies each field, LookupValue finds a value by name, and WriteJson writes the
 * fields back as one object.
 */
#pragma warning disable 1591

namespace SourceCode.Forms.Runtime.Execution
{
	using System;
	using System.Collections.Generic;
	using System.Collections.ObjectModel;
	using System.Globalization;

	using SourceCode.Json;

	internal class BrokerProcessDataFieldCollection : Collection<BrokerProcessDataField>
	{
		internal BrokerProcessDataFieldCollection()
		{
		}

		internal BrokerProcessDataFieldCollection(IList<BrokerProcessDataField> list)
			: base(list)
		{
		}

		internal BrokerProcessDataFieldCollection(JsonReader reader)
		{
			ReadJson(reader);
		}

		/// <summary>
		/// Each BrokerProcessDataField reads one name and its value, which advances the reader
		/// until the closing brace ends the loop.
		/// </summary>
		void ReadJson(JsonReader reader)
		{
			if(reader == null)
				throw new ArgumentNullException("reader");

			reader.ReadStartObject();
			while(reader.JsonType != JsonReaderTypes.EndObject)
			{
				var field = new BrokerProcessDataField(reader);
				Add(field);
			}
			reader.ReadEndObject();
		}

		/// <summary>
		/// Each field is cloned, but a field's clone shares its Value object with the original.
		/// </summary>
		internal BrokerProcessDataFieldCollection Clone()
		{
			var list = new List<BrokerProcessDataField>(Count);

			foreach( BrokerProcessDataField dataField in this )
			{
				list.Add(dataField.Clone());
			}

			var clone = new BrokerProcessDataFieldCollection(list);
			return clone;
		}

		/// <summary>
		/// The name comparison is exact and case-sensitive. The first field with that name and a
		/// non-null value wins, and null means no such field was found.
		/// </summary>
		internal string LookupValue(string name)
		{
			foreach(BrokerProcessDataField field in this )
			{
				if(field.Name == name && field.Value != null)
					return field.Value.Value;
			}

			return null;
		}

		/// <summary>
		/// Appends to whatever the collection already holds, so callers start from a new collection
		/// to avoid duplicates.
		/// </summary>
		internal void LoadFromWorkflowClient(SourceCode.Workflow.Client.DataFields dataFields)
		{
			foreach(SourceCode.Workflow.Client.DataField dataField in dataFields)
			{
				var brokerProcDataField = new BrokerProcessDataField();

				brokerProcDataField.Name = dataField.Name;
				brokerProcDataField.Value = new BrokerComplexItemCollection(ReturnValueFromDataFieldAccordingToType(dataField));

				Add(brokerProcDataField);
			}
		}

		/// <summary>
		/// Returns an empty string when the value is null or its type is not listed. Binary bytes
		/// become Base64, so {1, 2, 3} gives "AQID". Numeric and string values use ToString(),
		/// whose number formatting follows the current culture.
		/// </summary>
		private string ReturnValueFromDataFieldAccordingToType(SourceCode.Workflow.Client.DataField thisField)
		{
			string returnString = string.Empty;
			SourceCode.Workflow.Client.DataType thisType = thisField.ValueType;
			if(thisField.Value != null)
			{
				switch(thisType)
				{
					case SourceCode.Workflow.Client.DataType.TypeBinary:
						returnString = Convert.ToBase64String((byte[])thisField.Value);
						break;
					case SourceCode.Workflow.Client.DataType.TypeBoolean:
						returnString = AppFramework.FormRuntime.ReturnYesNo(thisField.Value.ToString()).ToString(CultureInfo.InvariantCulture);
						break;
					case SourceCode.Workflow.Client.DataType.TypeDate:
						returnString = AppFramework.FormRuntime.ReturnDate(thisField.Value.ToString());
						break;
					case SourceCode.Workflow.Client.DataType.TypeDecimal:
					case SourceCode.Workflow.Client.DataType.TypeDouble:
					case SourceCode.Workflow.Client.DataType.TypeInteger:
					case SourceCode.Workflow.Client.DataType.TypeLong:
					case SourceCode.Workflow.Client.DataType.TypeString:
						returnString = thisField.Value.ToString();
						break;
					default:
						break;
				}
			}
			return returnString;
		}

		internal void WriteJson(JsonWriter writer)
		{
			if(writer == null)
				throw new ArgumentNullException("writer");

			writer.WriteStartObject();
			foreach(BrokerProcessDataField dataField in this)
			{
				dataField.WriteJson(writer);
			}
			writer.WriteEndObject();
		}
	}
}
	
	#pragma warning restore 1591
