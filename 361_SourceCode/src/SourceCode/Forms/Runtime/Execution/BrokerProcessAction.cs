/*
 * A single workflow action identified only by its name, read from and written to JSON as a
 * one-member object and cloned by copying the name.
 */
using System;
using SourceCode.Json;

namespace SourceCode.Forms.Runtime.Execution
{
	internal class BrokerProcessAction
	{
		#region Properties

		internal string Name { get; set; }

		#endregion

		#region Constructors

		internal BrokerProcessAction()
		{
		}
		internal BrokerProcessAction(JsonReader reader)
		{
			ReadJson(reader);
		}

		#endregion

		#region Methods

		internal void WriteJson(JsonWriter writer)
		{
			#region Write
			if(writer == null)
				throw new ArgumentNullException("writer");
			#endregion

			// Only the member is written, and the caller supplies the surrounding braces, as
			// BrokerProcessActionsCollection.WriteJson does.
			writer.WriteNameValue("Name", Name);
		}
		private void ReadJson(JsonReader reader)
		{
			#region Read
			if(reader == null)
				throw new ArgumentNullException("reader");
			#endregion

			// Only a Name property is accepted, in any letter case. Any other property throws
			// NotSupportedException.
			reader.ReadStartObject();

			while(reader.JsonType != JsonReaderTypes.EndObject)
			{
				string name = reader.ReadName();

				switch(name.ToUpperInvariant())
				{
					case "NAME":
						Name = reader.ReadString();
						break;
					default:
						throw new NotSupportedException(SR.GetString("ErrorPropertyNotSupported", GetType().FullName, name));
				}
			}

			reader.ReadEndObject();
		}
		#endregion

		#region ICloneable

		internal BrokerProcessAction Clone()
		{
			return new BrokerProcessAction
			{
				Name = Name
			};
		}

		#endregion
	}
}
