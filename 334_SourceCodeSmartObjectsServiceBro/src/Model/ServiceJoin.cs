/*
 * Describes one join of a service, read from XML. Attributes give its name, join type, scope,
 * execution block and the service, object and result it joins from. A table child element gives
 * the ServiceJoinTable being joined. Equals includes the table, so two joins that differ only in
 * their table are unequal, and GetCheckSum chains the table's checksum after the attribute values.
 */
using System;
using System.Xml;

using SourceCode.SmartObjects.ServiceBrokerStore.Extensions;
using SourceCode.SmartObjects.ServiceBrokerStore.Tools;

namespace SourceCode.SmartObjects.ServiceBrokerStore.Model
{
	public class ServiceJoin
		: IBaseXmlSerializable, IEquatable<ServiceJoin>, ICheckSum
	{
		#region Properties

		public int ExecutionBlock { get; internal set; }

		public string FromResultName { get; internal set; }

		public Guid FromServiceGuid { get; internal set; }

		public string FromServiceName { get; internal set; }

		public string FromServiceObject { get; internal set; }

		public string Name { get; internal set; }

		public ServiceJoinScope Scope { get; internal set; }

		public ServiceJoinTable Table { get; internal set; }

		public ServiceJoinType Type { get; internal set; }

		#endregion

		#region Public Methods

		public bool Equals(ServiceJoin other)
		{
			if (other is null)
			{
				return false;
			}

			return ExecutionBlock == other.ExecutionBlock
				&& FromResultName == other.FromResultName
				&& FromServiceGuid == other.FromServiceGuid
				&& FromServiceName == other.FromServiceName
				&& FromServiceObject == other.FromServiceObject
				&& Name == other.Name
				&& Scope == other.Scope
				&& Type == other.Type
				&& Table.EqualsWithNullCheck(other.Table);
		}

		public override bool Equals(object other) => Equals(other as ServiceJoin);

		public int GetCheckSum() => 17.Hash(ExecutionBlock)
			.Hash(FromResultName)
			.Hash(FromServiceGuid)
			.Hash(FromServiceObject)
			.Hash(Name)
			.Hash(Scope)
			.Hash(Type)
			.CheckSum(Table);

		public override int GetHashCode() => GetCheckSum();

		public void ReadXml(XmlReader reader)
		{
			reader.ThrowIfNull(nameof(reader));

			if (reader.HasAttributes)
			{
				reader.MoveToFirstAttribute();
				do
				{
					switch (reader.Name)
					{
						case "name":
							Name = reader.Value;
							break;
						case "type":
							Type = EnumLookupCache<ServiceJoinType>.Parse(reader.Value);
							break;
						case "scope":
							Scope = EnumLookupCache<ServiceJoinScope>.Parse(reader.Value);
							break;
						case "fromservicename":
							FromServiceName = reader.Value;
							break;
						case "fromserviceguid":
							// XmlConvert.ToGuid throws a FormatException for text that is not a
							// GUID. ToInt32 below throws for non-numbers or values beyond the
							// Int32 range: execblock="3" gives 3, but "3000000000" overflows.
							FromServiceGuid = XmlConvert.ToGuid(reader.Value);
							break;
						case "fromserviceobject":
							FromServiceObject = reader.Value;
							break;
						case "fromresultname":
							FromResultName = reader.Value;
							break;
						case "execblock":
							ExecutionBlock = XmlConvert.ToInt32(reader.Value);
							break;
					}
				}
				while (reader.MoveToNextAttribute());

				// Back on the element so its name and empty flag can be captured below.
				reader.MoveToElement();
			}

			var name = reader.Name;
			var isEmptyElement = reader.IsEmptyElement;

			reader.ReadStartElement();

			// A self-closing join element has no table. ReadStartElement has already consumed it,
			// so there is no end tag left to read.
			if (isEmptyElement)
			{
				return;
			}

			while (!(reader.NodeType == XmlNodeType.EndElement && reader.Name == name))
			{
				switch (reader.Name)
				{
					case "table":
						// A second table child would replace the first, since each one overwrites
						// Table.
						Table = reader.ReadObject<ServiceJoinTable>();
						break;
					default:
						// Any other child is skipped whole so the loop keeps moving toward the
						// closing tag.
						reader.Skip();
						break;
				}
			}

			reader.ReadEndElement();
		}

		#endregion
	}
}
