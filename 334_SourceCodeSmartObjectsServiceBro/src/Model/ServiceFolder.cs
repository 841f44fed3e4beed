/*
 * Holds the folders directly under a service instance's service folder, read from XML. ReadXml
 * reads no attributes and takes only a folders child, whose folder items become Folders. Equality,
 * checksum and hash all depend on Folders alone, and Clone copies each folder into a new array.
 */
using System;
using System.Linq;
using System.Xml;
using System.Collections.Generic;
using SourceCode.SmartObjects.ServiceBrokerStore.Extensions;
using SourceCode.SmartObjects.ServiceBrokerStore.Properties;

namespace SourceCode.SmartObjects.ServiceBrokerStore.Model
{
    /// <summary>
    /// Defines a service folder in the service instance.
    /// </summary>
    public class ServiceFolder : IBaseXmlSerializable, IEquatable<ServiceFolder>, ICheckSum
    {
        /// <summary>
        /// Gets the folders that are children of the service folder.
        /// </summary>
        public IEnumerable<Folder> Folders { get; internal set; }

        #region Equatable

        /// <inheritdoc/>
        public bool Equals(ServiceFolder other)
        {
            if (other == null) { return false; }

            return Folders.SequenceEqualWithNullCheck(other.Folders);
        }

        /// <inheritdoc/>
        public override bool Equals(object other)
         => Equals(other as ServiceFolder);

        /// <inheritdoc/>
        public int GetCheckSum()
         => 17.CheckSumEnumerable(this.Folders);

        /// <inheritdoc/>
        public override int GetHashCode()
         => GetCheckSum();

        #endregion

        #region Object Deserialization

        /// <inheritdoc/>
        public void ReadXml(XmlReader reader)
        {
            reader.ThrowIfNull(nameof(reader));

            // Element name kept so the loop stops at this element's end tag. A self-closing
            // element returns before the loop with Folders still null.
            string folder = reader.Name;
            bool isEmpty = reader.IsEmptyElement;

            reader.ReadStartElement();

            if (isEmpty) { return; }

            // Whitespace and unknown children fall to Skip, so each pass advances. If folders
            // appears twice, the later one replaces the earlier.
            while (reader.NodeType != XmlNodeType.EndElement || reader.Name != folder)
            {
                switch (reader.Name)
                {
                    case "folders":
                        this.Folders = reader.ReadCollection<Folder>("folder");
                        break;
                    default:
                        reader.Skip();
                        break;
                }
            }
            reader.ReadEndElement();
        }

        #endregion

        #region Clone

        internal ServiceFolder Clone()
        {
            // A null Folders stays null in the copy; otherwise each Folder is cloned.
            return new ServiceFolder
            {
                Folders = Folders?.Select(i => i.Clone()).ToArray(),
            };
        }

        #endregion
    }
}
