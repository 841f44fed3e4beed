/*
 * Models a single named, typed property or parameter, with sotype and extendtype values and an
 * optional metadata block. ReadXml takes the four values from attributes and only a metadata child
 * from the content, skipping anything else. The element name is not fixed, so the same reader
 * serves both propertydata and parameter items. Equals and GetCheckSum cover the same five
 * members, and Clone copies the strings and clones the metadata.
 */
using System;
using System.Xml;
using System.Collections.Generic;
using SourceCode.SmartObjects.ServiceBrokerStore.Extensions;
using SourceCode.SmartObjects.ServiceBrokerStore.Properties;

namespace SourceCode.SmartObjects.ServiceBrokerStore.Model
{
    /// <summary>
    /// Defines a property on an extend object.
    /// </summary>
    public class ExtendObjectProperty : IBaseXmlSerializable, IEquatable<ExtendObjectProperty>, ICheckSum
    {
        /// <inheritdoc cref="Metadata.Description"/>
        public string Description => Metadata?.Description;

        /// <inheritdoc cref="Metadata.DisplayName"/>
        public string DisplayName => Metadata?.DisplayName;

        /// <summary>
        /// Gets the extend type.
        /// </summary>
        public string ExtendType { get; internal set; }

        /// <summary>
        /// Gets the name of the extend object type.
        /// </summary>
        public string Name { get; internal set; }

        /// <inheritdoc cref="Metadata.ServiceKeyCollection"/>
        public IEnumerable<ServiceKey> ServiceKeys => Metadata?.ServiceKeyCollection;

        /// <summary>
        /// Gets the service object type.
        /// </summary>
        public string SoType { get; internal set; }

        /// <summary>
        /// Gets the type of the extend object property.
        /// </summary>
        public string Type { get; internal set; }

        /// <summary>
        /// Supplies Description, DisplayName and ServiceKeys, which are null until a metadata child
        /// is read.
        /// </summary>
        internal Metadata Metadata { get; set; }

        #region Equatable

        /// <inheritdoc/>
        public bool Equals(ExtendObjectProperty other)
        {
            if (other == null) { return false; }

            // String == is an ordinal, case-sensitive comparison, so "Text" against "text" in
            // name, type, sotype or extendtype makes two properties unequal.
            return Name == other.Name
                && Type == other.Type
                && this.Metadata.EqualsWithNullCheck(other.Metadata)
                && SoType == other.SoType
                && ExtendType == other.ExtendType;
        }

        /// <inheritdoc/>
        public override bool Equals(object other)
         => Equals(other as ExtendObjectProperty);

        /// <inheritdoc/>
        public int GetCheckSum()
        {
            const int hash = 17;
            return hash.Hash(this.Name)
                .Hash(this.Type)
                .CheckSum(this.Metadata)
                .Hash(this.SoType)
                .Hash(this.ExtendType);
        }

        /// <inheritdoc/>
        public override int GetHashCode()
         => GetCheckSum();

        #endregion

        #region Object Deserialization

        /// <inheritdoc/>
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
                        case "sotype":
                            SoType = reader.Value;
                            break;
                        case "type":
                            Type = reader.Value;
                            break;
                        case "extendtype":
                            ExtendType = reader.Value;
                            break;
                    }
                } while (reader.MoveToNextAttribute());
                // Returns from the attributes to the element node. Attributes other than the four
                // above are ignored, and any of the four that is absent leaves its property null.
                reader.MoveToElement();
            }

            // Remembered so the loop can stop at the matching end tag whatever this element is
            // called.
            var propertyRef = reader.Name;
            bool isEmpty = reader.IsEmptyElement;

            reader.ReadStartElement();

            if (isEmpty) { return; }

            // Whitespace and children other than metadata go to Skip, which advances at least one
            // node per pass. A self-closing element never reaches this loop, since it has no end
            // tag to look for.
            while (reader.NodeType != XmlNodeType.EndElement || reader.Name != propertyRef)
            {
                switch (reader.Name)
                {
                    case "metadata":
                        this.Metadata = reader.ReadObject<Metadata>();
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

        internal ExtendObjectProperty Clone()
        {
            // A null Metadata stays null in the copy.
            return new ExtendObjectProperty
            {
                ExtendType = ExtendType,
                Metadata = Metadata?.Clone(),
                Name = Name,
                SoType = SoType,
                Type = Type,
            };
        }

        #endregion
    }
}
