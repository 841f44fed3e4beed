/*
 * Stores one data field as a name and a complex value, read from and written as a single JSON
 * name/value pair.
 */
#pragma warning disable 1591

namespace SourceCode.Forms.Runtime.Execution
{
	using System;

	using SourceCode.Json;

	internal class BrokerProcessDataField
	{
		internal BrokerProcessDataField()
		{
		}

		internal BrokerProcessDataField(JsonReader reader)
		{
			ReadJson(reader);
		}

		internal virtual void WriteJson(JsonWriter writer)
		{
			if(writer == null)
				throw new ArgumentNullException("writer");

			// Writes only the name/value pair with no enclosing braces, so it must be called
			// inside an object the caller has opened.
			writer.WriteNameValue(this.Name, this.Value.Value);
		}

		void ReadJson(JsonReader reader)
		{
			if(reader == null)
				throw new ArgumentNullException("reader");

			Name = reader.ReadName();
			Value = new BrokerComplexItemCollection(reader);
		}

		/// <summary>
		/// The clone shares the same Value object with this field.
		/// </summary>
		internal BrokerProcessDataField Clone()
		{
			var clone = new BrokerProcessDataField
							{
								Name = Name,
								Value = Value
							};
			return clone;
		}

		internal string Name { get; set; }
		internal BrokerComplexItemCollection Value { get; set; }
	}
}
	
	#pragma warning restore 1591
