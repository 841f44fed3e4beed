/*
 * Describes a lookup read from XML: a method name and type, plus two lists of property names, one
 * for key properties and one for display properties. ReadXml fills these from child elements, and
 * Equals and GetCheckSum cover all four members.
 */
using System;
using System.Collections.Generic;
using System.Xml;

using SourceCode.SmartObjects.ServiceBrokerStore.Extensions;
using SourceCode.SmartObjects.ServiceBrokerStore.Tools;

namespace SourceCode.SmartObjects.ServiceBrokerStore.Model
{
	public class Lookup
		: IBaseXmlSerializable, IEquatable<Lookup>, ICheckSum
	{
		#region Properties

		public IEnumerable<string> DisplayProperties { get; internal set; }

		public IEnumerable<string> KeyProperties { get; internal set; }

		public string MethodName { get; internal set; }

		public MethodType MethodType { get; internal set; }

		#endregion

		#region Public Methods

		public bool Equals(Lookup other)
		{
			if (other is null)
			{
				return false;
			}

			return MethodName == other.MethodName
				&& MethodType == other.MethodType
				&& DisplayProperties.SequenceEqualWithNullCheck(other.DisplayProperties)
				&& KeyProperties.SequenceEqualWithNullCheck(other.KeyProperties);
		}

		public override bool Equals(object other) => Equals(other as Lookup);

		public int GetCheckSum() => 17.Hash(MethodName)
						.Hash(MethodType)
						.HashEnumerable(DisplayProperties)
						.HashEnumerable(KeyProperties);

		public override int GetHashCode() => GetCheckSum();

		public void ReadXml(XmlReader reader)
		{
			reader.ThrowIfNull(nameof(reader));

			var name = reader.Name;
			var isEmptyElement = reader.IsEmptyElement;

			reader.ReadStartElement();

			if (isEmptyElement)
			{
				return;
			}

			while (!(reader.NodeType == XmlNodeType.EndElement && reader.Name == name))
			{
				switch (reader.Name)
				{
					case "method":
						// Both values come from attributes of the method element without moving
						// the reader, and GetAttribute gives null for a missing attribute. Skip
						// then consumes the whole element, children included.
						MethodName = reader.GetAttribute("name");
						MethodType = EnumLookupCache<MethodType>.Parse(reader.GetAttribute("type"));
						reader.Skip();

						break;
					case "key":
						// An empty key element is skipped rather than opened. ReadStartElement
						// would consume it whole, and the ReadEndElement below would then find no
						// end tag to match.
						if (reader.IsEmptyElement)
						{
							reader.Skip();
							break;
						}

						reader.ReadStartElement();
						KeyProperties = reader.ReadNameCollection("property");
						reader.ReadEndElement();

						break;
					case "display":
						if (reader.IsEmptyElement)
						{
							reader.Skip();
							break;
						}

						reader.ReadStartElement();
						// Same pattern as key: open the wrapper, read its property names, then
						// close it.
						DisplayProperties = reader.ReadNameCollection("property");
						reader.ReadEndElement();

						break;
					default:
						reader.Skip();
						break;
				}
			}

			reader.ReadEndElement();
		}

		#endregion
	}
}
