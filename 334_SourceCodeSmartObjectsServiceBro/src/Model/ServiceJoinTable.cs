/*
 * Describes the table side of a join, read from XML. Attributes name the service, its GUID,
 * object, result and execution block. A conditions child element lists ServiceJoinCondition
 * entries. ServiceJoin reads one of these from its table child. Equals compares the conditions
 * along with the attribute values, and GetCheckSum chains their checksums last.
 */
using System;
using System.Collections.Generic;
using System.Xml;

using SourceCode.SmartObjects.ServiceBrokerStore.Extensions;

namespace SourceCode.SmartObjects.ServiceBrokerStore.Model
{
	public class ServiceJoinTable
		: IBaseXmlSerializable, IEquatable<ServiceJoinTable>, ICheckSum
	{
		#region Properties

		public IEnumerable<ServiceJoinCondition> Conditions { get; internal set; }

		public int ExecutionBlock { get; internal set; }

		public string ResultName { get; internal set; }

		public Guid ServiceGuid { get; internal set; }

		public string ServiceName { get; internal set; }

		public string ServiceObject { get; internal set; }

		#endregion

		#region Public Methods

		public bool Equals(ServiceJoinTable other)
		{
			if (other is null)
			{
				return false;
			}

			return ExecutionBlock == other.ExecutionBlock
				&& ResultName == other.ResultName
				&& ServiceGuid == other.ServiceGuid
				&& ServiceName == other.ServiceName
				&& ServiceObject == other.ServiceObject
				&& Conditions.SequenceEqualWithNullCheck(other.Conditions);
		}

		public override bool Equals(object other) => Equals(other as ServiceJoinTable);

		public int GetCheckSum() => 17.Hash(ExecutionBlock)
			.Hash(ResultName)
			.Hash(ServiceGuid)
			.Hash(ServiceObject)
			.CheckSumEnumerable(Conditions);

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
						case "servicename":
							ServiceName = reader.Value;
							break;
						case "serviceguid":
							// XmlConvert.ToGuid and ToInt32 below throw on malformed text, so a
							// bad serviceguid or execblock stops the read partway through the
							// attributes.
							ServiceGuid = XmlConvert.ToGuid(reader.Value);
							break;
						case "execblock":
							ExecutionBlock = XmlConvert.ToInt32(reader.Value);
							break;
						case "resultname":
							ResultName = reader.Value;
							break;
						case "serviceobject":
							ServiceObject = reader.Value;
							break;
					}
				}
				while (reader.MoveToNextAttribute());

				reader.MoveToElement();
			}

			// Captured before ReadStartElement moves past the start tag; the loop ends only at the
			// end tag with this same name.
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
					case "conditions":
						// ReadCollection reads each condition element of the list into a
						// ServiceJoinCondition; Conditions stays null when the child is absent.
						Conditions = reader.ReadCollection<ServiceJoinCondition>("condition");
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
