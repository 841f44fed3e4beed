/*
 * Pairs one broker item, either a smart object or a process, with optional metadata, read from a
 * JSON object whose property names are matched case-insensitively. If both smartobject and process
 * appear, the later property overwrites Item, so Item holds the last one read. Any other property
 * name throws NotSupportedException.
 */
using System;
using SourceCode.Forms.Authoring;
using SourceCode.Json;

namespace SourceCode.Forms.Runtime.Execution
{
	internal class BrokerPackage
	{
		#region Properties

		internal BrokerItem Item { get; set; }
		internal BrokerMetaData MetaData { get; set; }

		#endregion

		#region Constructors

		internal BrokerPackage()
		{
		}
		internal BrokerPackage(JsonReader reader) : this()
		{
			ReadJson(reader);
		}

		#endregion

		#region Methods
		private void ReadJson(JsonReader reader)
		{
			#region Validate
			if(reader == null)
				throw new ArgumentNullException("reader");
			#endregion

			// The reader must be on the package's opening brace. Each constructor or helper below
			// consumes its whole property value before the loop tests for the closing brace again.
			reader.ReadStartObject();

			while(reader.JsonType != JsonReaderTypes.EndObject)
			{
				string name = reader.ReadName();

				#region Properties

				switch(name.ToUpperInvariant())
				{
					case "SMARTOBJECT":
						Item = new BrokerSmartObject(reader);
						break;
					case "PROCESS":
						Item = new BrokerProcess(reader);
						break;
					case "METADATA":
						// The metadata object is parsed by MetaDataXmlHelper.ReadJson. If the
						// property is absent, MetaData stays null.
						MetaData = MetaDataXmlHelper.ReadJson(reader);
						break;
					default:
						throw new NotSupportedException(SR.GetString("ErrorPropertyNotSupported", GetType().FullName, name));
				}

				#endregion
			}

			reader.ReadEndObject();
		}

		#endregion

		#region ICloneable

		/// <summary>
		/// Throws NullReferenceException when Item is null. A null MetaData, for example when the
		/// package had no "metadata" property, is copied as null.
		/// </summary>
		internal BrokerPackage Clone()
		{
			return new BrokerPackage
			{
				Item = (BrokerItem) Item.Clone(), MetaData = MetaData == null ? null : (BrokerMetaData) MetaData.Clone()
			};
		}

		#endregion
	}
}
