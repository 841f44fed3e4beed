/*
 * Describes a join condition read from XML. The name, on, propertyname and frompropertyname
 * attributes give its strings, and to and from wrapper elements each hold one service object
 * property. Equals and GetCheckSum use only the four strings. Two conditions with the same strings
 * but different property objects therefore count as equal and hash alike.
 */
using System;
using System.Xml;

using SourceCode.SmartObjects.ServiceBrokerStore.Extensions;

namespace SourceCode.SmartObjects.ServiceBrokerStore.Model
{
	public class ServiceJoinCondition
		: IBaseXmlSerializable, IEquatable<ServiceJoinCondition>, ICheckSum
	{
		#region Properties

		public ServiceObjectProperty FromProperty { get; internal set; }

		public string FromPropertyName { get; internal set; }

		public string Name { get; internal set; }

		public string On { get; internal set; }

		public string PropertyName { get; internal set; }

		public ServiceObjectProperty ToProperty { get; internal set; }

		#endregion

		#region Public Methods

		public bool Equals(ServiceJoinCondition other)
		{
			if (other is null)
			{
				return false;
			}

			return FromPropertyName == other.FromPropertyName
				&& Name == other.Name
				&& On == other.On
				&& PropertyName == other.PropertyName;
		}

		public override bool Equals(object other) => Equals(other as ServiceJoinCondition);

		public int GetCheckSum() => 17.Hash(FromPropertyName)
			.Hash(Name)
			.Hash(On)
			.Hash(PropertyName);

		public override int GetHashCode() => GetCheckSum();

		public void ReadXml(XmlReader reader)
		{
			reader.ThrowIfNull(nameof(reader));

			if (reader.HasAttributes)
			{
				reader.MoveToFirstAttribute();
				do
				{
					// Attribute names are matched exactly; any attribute not listed is ignored.
					switch (reader.Name)
					{
						case "name":
							Name = reader.Value;
							break;
						case "on":
							On = reader.Value;
							break;
						case "propertyname":
							PropertyName = reader.Value;
							break;
						case "frompropertyname":
							FromPropertyName = reader.Value;
							break;
					}
				}
				while (reader.MoveToNextAttribute());

				reader.MoveToElement();
			}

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
					// Both wrappers go through ReadProperty, and the lambda picks which member
					// receives the property found inside.
					case "to":
						ReadProperty(
							reader,
							(property) =>
							{
								ToProperty = property;
							});
						break;
					case "from":
						ReadProperty(
							reader,
							(property) =>
							{
								FromProperty = property;
							});
						break;
					default:
						reader.Skip();
						break;
				}
			}

			reader.ReadEndElement();
		}

		#endregion

		#region Private Methods

		/// <param name="setProperty"> Action to set property </param>
		/// <param name="reader"></param>
		private void ReadProperty(XmlReader reader, Action<ServiceObjectProperty> setProperty)
		{
			// Reads one to or from wrapper and passes each property child to setProperty. With two
			// property children the second overwrites the first. An empty or property-less wrapper
			// never calls the setter, leaving the member unchanged, which is null on a fresh
			// object.
			reader.ThrowIfNull(nameof(reader));

			var name = reader.Name;
			var isEmptyElement = reader.IsEmptyElement;

			// Entering the wrapper moves to its first child. For an empty wrapper this consumes it
			// whole, so returning early avoids reading an end tag that does not exist.
			reader.ReadStartElement();

			if (isEmptyElement)
			{
				return;
			}

			while (!(reader.NodeType == XmlNodeType.EndElement && reader.Name == name))
			{
				switch (reader.Name)
				{
					case "property":
						setProperty(reader.ReadObject<ServiceObjectProperty>());
						break;
					default:
						// Non-property children inside the wrapper are skipped so the loop reaches
						// the wrapper's end tag.
						reader.Skip();
						break;
				}
			}

			reader.ReadEndElement();
		}

		#endregion
	}
}
