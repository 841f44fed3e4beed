/*
 * Models a folder tree read from XML. ReadXml takes the name from an attribute and the metadata,
 * child folders and object names from child elements. Equals, GetCheckSum and Clone then work over
 * those same four members. Child folders are Folder instances too, so reading, comparing, hashing
 * and cloning all recurse down the tree. Description, display name and service keys come from the
 * metadata, so they are null until a metadata element has been read.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;

using SourceCode.SmartObjects.ServiceBrokerStore.Extensions;

namespace SourceCode.SmartObjects.ServiceBrokerStore.Model
{
	public class Folder
		: IBaseXmlSerializable, IEquatable<Folder>, ICheckSum
	{
		#region Properties

		public string Description => Metadata?.Description;

		public string DisplayName => Metadata?.DisplayName;

		public IEnumerable<Folder> Folders { get; internal set; }

		public string Name { get; internal set; }

		public IEnumerable<string> Objects { get; internal set; }

		public IEnumerable<ServiceKey> ServiceKeys => Metadata?.ServiceKeyCollection;

		#endregion

		#region Internal Properties

		internal Metadata Metadata { get; set; }

		#endregion

		#region Public Methods

		public bool Equals(Folder other)
		{
			if (other is null)
			{
				return false;
			}

			return Name == other.Name
				&& Metadata.EqualsWithNullCheck(other.Metadata)
				&& Objects.SequenceEqualWithNullCheck(other.Objects)
				&& Folders.SequenceEqualWithNullCheck(other.Folders);
		}

		public override bool Equals(object other) => Equals(other as Folder);

		/// <summary>
		/// Seeds with 17 and chains the four members Equals compares. The metadata and child
		/// folders go through the checksum helpers, and the name and object names through the hash
		/// helpers.
		/// </summary>
		public int GetCheckSum() => 17.Hash(Name)
			.CheckSum(Metadata)
			.HashEnumerable(Objects)
			.CheckSumEnumerable(Folders);

		public override int GetHashCode() => GetCheckSum();

		public void ReadXml(XmlReader reader)
		{
			reader.ThrowIfNull(nameof(reader));

			if (reader.HasAttributes)
			{
				reader.MoveToFirstAttribute();
				do
				{
					// Only the name attribute is kept; any other attribute is passed over.
					switch (reader.Name)
					{
						case "name":
							Name = reader.Value;
							break;
					}
				}
				while (reader.MoveToNextAttribute());

				// Returns to the element node so that the name and emptiness checks below read the
				// element, not the last attribute.
				reader.MoveToElement();
			}

			// Both values are taken before ReadStartElement moves onto the first child. An empty
			// folder element has no end tag, so the method stops right after the start element.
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
					case "metadata":
						Metadata = reader.ReadObject<global::SourceCode.SmartObjects.ServiceBrokerStore.Model.Metadata>();
						break;
					case "folders":
						Folders = reader.ReadCollection<Folder>("folder");
						break;
					case "objects":
						Objects = reader.ReadNameCollection("object");
						break;
					default:
						// Unknown children, whitespace included, are skipped whole so the loop
						// always advances to a new node.
						reader.Skip();
						break;
				}
			}

			reader.ReadEndElement();
		}

		#endregion

		#region Internal Methods

		internal Folder Clone()
		{
			// Object names go into a new array and child folders are cloned one by one, so the
			// copy shares no collection with the original; a null collection stays null.
			var newFolder = new Folder
			{
				Name = Name,
				Metadata = Metadata?.Clone(),
				Objects = Objects?.ToArray(),
				Folders = Folders?.Select(i => i.Clone()).ToArray()
			};

			return newFolder;
		}

		#endregion
	}
}
