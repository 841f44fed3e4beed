/*
 * Models one extend object of a service instance as read from XML. ReadXml takes the name and type
 * from attributes, then reads the metadata, properties and methods children into Metadata,
 * ExtendObjectProperty and ExtendObjectMethod instances. Equals, GetCheckSum and GetHashCode all
 * work from the same five members: Name, Type, Metadata, Methods and Properties. Clone builds a
 * detached copy by cloning each method and property into new arrays.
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
    /// Defines an extend object in the service instance.
    /// </summary>
    public class ExtendObject : IBaseXmlSerializable, IEquatable<ExtendObject>, ICheckSum
    {
        /// <inheritdoc cref="Metadata.Description"/>
        public string Description => Metadata?.Description;

        /// <inheritdoc cref="Metadata.DisplayName"/>
        public string DisplayName => Metadata?.DisplayName;

        /// <summary>
        /// Gets the enumeration of methods that are on the extend object.
        /// </summary>
        public IEnumerable<ExtendObjectMethod> Methods { get; internal set; }

        /// <summary>
        /// Gets the name of the extend object.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Gets an enumeration of extend object properties defined on the extend object.
        /// </summary>
        public IEnumerable<ExtendObjectProperty> Properties { get; set; }

        /// <inheritdoc cref="Metadata.ServiceKeyCollection"/>
        public IEnumerable<ServiceKey> ServiceKeys => Metadata?.ServiceKeyCollection;

        /// <summary>
        /// Gets the type of the extend object.
        /// </summary>
        public string Type { get; internal set; }

        /// <summary>
        /// Backs Description, DisplayName and ServiceKeys, which all return null until a metadata
        /// child has been read.
        /// </summary>
        internal Metadata Metadata { get; set; }

        #region Equatable

        /// <inheritdoc/>
        public bool Equals(ExtendObject other)
        {
            if (other == null) { return false; }

            // GetCheckSum, and so GetHashCode, folds in these same five members. Changing Name or
            // Properties through their public setters while the object sits in a hashed collection
            // therefore changes its hash.
            return Name == other.Name
                && Type == other.Type
                && this.Metadata.EqualsWithNullCheck(other.Metadata)
                && Methods.SequenceEqualWithNullCheck(other.Methods)
                && Properties.SequenceEqualWithNullCheck(other.Properties);
        }

        /// <inheritdoc/>
        public override bool Equals(object other)
         => Equals(other as ExtendObject);

        /// <inheritdoc/>
        public int GetCheckSum()
        {
            const int hash = 17;
            return hash.Hash(this.Name)
                .Hash(this.Type)
                .CheckSum(this.Metadata)
                .CheckSumEnumerable(this.Methods)
                .CheckSumEnumerable(this.Properties);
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
                        case "type":
                            Type = reader.Value;
                            break;
                    }
                } while (reader.MoveToNextAttribute());
                // Moves the reader from the last attribute back to the element node, so
                // IsEmptyElement and Name below describe the element itself. Attributes other than
                // name and type are ignored.
                reader.MoveToElement();
            }

            var parent = reader.Name;
            // Read before ReadStartElement, because after the start tag is consumed the reader no
            // longer reports whether the element was self-closing. A self-closing element has no
            // end tag, so the method returns right after.
            bool isEmpty = reader.IsEmptyElement;

            reader.ReadStartElement();

            if (isEmpty) { return; }

            // Runs until this element's own end tag, so every branch must move the reader forward
            // or the loop never ends. Whitespace and unknown children fall to Skip, which advances
            // one node or one whole subtree. If a child appears twice, the later one replaces the
            // earlier.
            while (reader.NodeType != XmlNodeType.EndElement || reader.Name != parent)
            {
                switch (reader.Name)
                {
                    case "metadata":
                        this.Metadata = reader.ReadObject<Metadata>();
                        break;
                    case "properties":
                        this.Properties = reader.ReadCollection<ExtendObjectProperty>("propertydata");
                        break;
                    case "methods":
                        this.Methods = reader.ReadCollection<ExtendObjectMethod>("methoddata");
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

        internal ExtendObject Clone()
        {
            // Strings are shared because they are immutable. A null Metadata, Methods or
            // Properties stays null in the copy; otherwise each item is cloned into a new array,
            // so edits to the copy leave this instance alone.
            return new ExtendObject
            {
                Name = Name,
                Type = Type,
                Metadata = Metadata?.Clone(),
                Methods = Methods?.Select(i => i.Clone()).ToArray(),
                Properties = Properties?.Select(i => i.Clone()).ToArray(),
            };
        }

        #endregion
    }
}
