/*
 * Describes the source side of a set of joins, read from XML. Attributes name the service, its
 * GUID, object, result and execution block. A joins child element holds a list that ReadCollection
 * turns into ServiceJoin entries, one per join element. Equals compares those entries along with
 * the attribute values, and GetCheckSum chains their checksums after the attributes.
 */
using System;
using System.Collections.Generic;
using System.Xml;

using SourceCode.SmartObjects.ServiceBrokerStore.Extensions;

namespace SourceCode.SmartObjects.ServiceBrokerStore.Model
{
	public class ServiceJoinDetailsFrom
		: IBaseXmlSerializable, IEquatable<ServiceJoinDetailsFrom>, ICheckSum
	{
		#region Properties

		public int ExecutionBlock { get; internal set; }

		public IEnumerable<ServiceJoin> Joins { get; internal set; }

		public string Name { get; internal set; }

		public string ResultName { get; internal set; }

		public Guid ServiceGuid { get; internal set; }

		public string ServiceName { get; internal set; }

		public string ServiceObject { get; internal set; }

		#endregion

		#region Public Methods

		public bool Equals(ServiceJoinDetailsFrom other)
		{
			if (other is null)
			{
				return false;
			}

			return ExecutionBlock == other.ExecutionBlock
				&& Name == other.Name
				&& ResultName == other.ResultName
				&& ServiceGuid == other.ServiceGuid
				&& ServiceName == other.ServiceName
				&& ServiceObject == other.ServiceObject
				&& Joins.SequenceEqualWithNullCheck(other.Joins);
		}

		public override bool Equals(object other) => Equals(other as ServiceJoinDetailsFrom);

		public int GetCheckSum() => 17.Hash(ExecutionBlock)
			.Hash(Name)
			.Hash(ResultName)
			.Hash(ServiceGuid)
			.Hash(ServiceObject)
			.CheckSumEnumerable(Joins);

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
						case "resultname":
							ResultName = reader.Value;
							break;
						case "servicename":
							ServiceName = reader.Value;
							break;
						case "serviceguid":
							// Malformed GUID or execblock text makes XmlConvert throw and ends the
							// read, leaving the attributes handled earlier already set on the
							// object.
							ServiceGuid = XmlConvert.ToGuid(reader.Value);
							break;
						case "serviceobject":
							ServiceObject = reader.Value;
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

			// For a self-closing element this consumes it whole, so the early return below skips
			// the end tag read.
			reader.ReadStartElement();

			if (isEmptyElement)
			{
				return;
			}

			while (!(reader.NodeType == XmlNodeType.EndElement && reader.Name == name))
			{
				switch (reader.Name)
				{
					case "joins":
						// Joins stays null when no joins child is present.
						Joins = reader.ReadCollection<ServiceJoin>("join");
						break;
					default:
						// Any other child is skipped whole so the loop reaches the closing tag.
						reader.Skip();
						break;
				}
			}

			reader.ReadEndElement();
		}

		#endregion
	}
}
