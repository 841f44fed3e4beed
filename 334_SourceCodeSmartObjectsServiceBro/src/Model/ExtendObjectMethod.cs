/*
 * Models one method of an extend object: its name, type and defined flag, its parameters, and
 * three pairs of name lists for input, return and required properties and extend types. ReadXml
 * reads the attributes first and then dispatches on child elements. The input and return children
 * go straight to ReadExtendMethodPropertyXml, while the required lists arrive through
 * ReadValidation, which calls the same helper on its requiredproperties child. The helper takes
 * setter delegates, so one parsing routine fills whichever pair of properties the caller picks.
 * Equals, GetCheckSum and Clone each cover every member that ReadXml fills.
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
    /// Defines a method on an extend object.
    /// </summary>
    public class ExtendObjectMethod : IBaseXmlSerializable, IEquatable<ExtendObjectMethod>, ICheckSum
    {
        /// <inheritdoc cref="Metadata.Description"/>
        public string Description => Metadata?.Description;

        /// <inheritdoc cref="Metadata.DisplayName"/>
        public string DisplayName => Metadata?.DisplayName;

        /// <summary>
        /// Gets the input extend types.
        /// </summary>
        public IEnumerable<string> InputExtendTypes { get; internal set; }

        /// <summary>
        /// Gets the input properties.
        /// </summary>
        public IEnumerable<string> InputProperties { get; internal set; }

        /// <summary>
        /// Gets a value indicating whether the extend object method is defined on the service instance.
        /// </summary>
        public bool? IsDefined { get; internal set; }

        /// <summary>
        /// Gets the name of the method.
        /// </summary>
        public string Name { get; internal set; }

        /// <summary>
        /// Gets a collection of extend object parameters.
        /// </summary>
        public IEnumerable<ExtendObjectProperty> Parameters { get; internal set; }

        /// <summary>
        /// Gets the required extend types.
        /// </summary>
        public IEnumerable<string> RequiredExtendTypes { get; internal set; }

        /// <summary>
        /// Gets the required properties.
        /// </summary>
        public IEnumerable<string> RequiredProperties { get; internal set; }

        /// <summary>
        /// Gets the return extend objects.
        /// </summary>
        public IEnumerable<string> ReturnExtendTypes { get; internal set; }

        /// <summary>
        /// Gets the return properties.
        /// </summary>
        public IEnumerable<string> ReturnProperties { get; internal set; }

        /// <inheritdoc cref="Metadata.ServiceKeyCollection"/>
        public IEnumerable<ServiceKey> ServiceKeys => Metadata?.ServiceKeyCollection;

        /// <summary>
        /// Gets the service instance type.
        /// </summary>
        public string Type { get; internal set; }

        /// <summary>
        /// Backs Description, DisplayName and ServiceKeys, which return null until a metadata child
        /// has been read.
        /// </summary>
        internal Metadata Metadata { get; set; }

        #region Equatable

        /// <inheritdoc/>
        public bool Equals(ExtendObjectMethod other)
        {
            if (other == null) { return false; }

            // IsDefined is a nullable bool, so a method read without an isdefined attribute (null)
            // is not equal to one read with isdefined="false".
            return Name == other.Name
                && Type == other.Type
                && this.Metadata.EqualsWithNullCheck(other.Metadata)
                && IsDefined == other.IsDefined
                && InputExtendTypes.SequenceEqualWithNullCheck(other.InputExtendTypes)
                && InputProperties.SequenceEqualWithNullCheck(other.InputProperties)
                && Parameters.SequenceEqualWithNullCheck(other.Parameters)
                && RequiredExtendTypes.SequenceEqualWithNullCheck(other.RequiredExtendTypes)
                && RequiredProperties.SequenceEqualWithNullCheck(other.RequiredProperties)
                && ReturnExtendTypes.SequenceEqualWithNullCheck(other.ReturnExtendTypes)
                && ReturnProperties.SequenceEqualWithNullCheck(other.ReturnProperties);
        }

        /// <inheritdoc/>
        public override bool Equals(object other)
         => Equals(other as ExtendObjectMethod);

        /// <inheritdoc/>
        public int GetCheckSum()
        {
            const int hash = 17;
            // The string lists go through HashEnumerable, while Parameters, being
            // ExtendObjectProperty instances, go through CheckSumEnumerable.
            return hash.Hash(this.Name)
                .Hash(this.Type)
                .CheckSum(this.Metadata)
                .Hash(this.IsDefined)
                .HashEnumerable(this.InputExtendTypes)
                .HashEnumerable(this.InputProperties)
                .CheckSumEnumerable(this.Parameters)
                .HashEnumerable(this.RequiredExtendTypes)
                .HashEnumerable(this.RequiredProperties)
                .HashEnumerable(this.ReturnExtendTypes)
                .HashEnumerable(this.ReturnProperties);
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
                        case "isdefined":
                            // XmlConvert.ToBoolean accepts only "true", "false", "1" and "0", and
                            // throws FormatException for other text such as "True" or "yes". When
                            // the attribute is absent, IsDefined stays null.
                            IsDefined = XmlConvert.ToBoolean(reader.Value);
                            break;
                        case "type":
                            Type = reader.Value;
                            break;
                    }
                } while (reader.MoveToNextAttribute());
                reader.MoveToElement();
            }

            var parent = reader.Name;
            // Read before ReadStartElement consumes the tag. A self-closing method element has no
            // end tag, so the method returns right after.
            bool isEmpty = reader.IsEmptyElement;
            reader.ReadStartElement();
            if (isEmpty) { return; }

            // Runs until this element's own end tag. ReadExtendMethodPropertyXml and
            // ReadValidation each consume their element through its end tag, and the default Skip
            // steps over whitespace and unknown children, so each pass advances.
            while (reader.NodeType != XmlNodeType.EndElement || reader.Name != parent)
            {
                switch (reader.Name)
                {
                    case "metadata":
                        this.Metadata = reader.ReadObject<Metadata>();
                        break;
                    case "validation":
                        ReadValidation(reader);
                        break;
                    case "parameters":
                        // Uses the same ExtendObjectProperty reader that ExtendObject uses for its
                        // propertydata items, here with items named parameter.
                        this.Parameters = reader.ReadCollection<ExtendObjectProperty>("parameter");
                        break;
                    case "input":
                        // The lambdas send the two lists of the input element into InputProperties
                        // and InputExtendTypes. The return case below reuses the helper with the
                        // Return setters.
                        ReadExtendMethodPropertyXml(reader, properties => InputProperties = properties, extendTypes => InputExtendTypes = extendTypes);
                        break;
                    case "return":
                        ReadExtendMethodPropertyXml(reader, properties => ReturnProperties = properties, extendTypes => ReturnExtendTypes = extendTypes);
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

        internal ExtendObjectMethod Clone()
        {
            // The string lists are copied with ToArray so the clone does not share the source's
            // sequences, and parameters are cloned one by one. Null lists stay null.
            return new ExtendObjectMethod
            {
                Name = Name,
                Type = Type,
                Metadata = Metadata?.Clone(),
                IsDefined = IsDefined,
                InputExtendTypes = InputExtendTypes?.ToArray(),
                InputProperties = InputProperties?.ToArray(),
                Parameters = Parameters?.Select(i => i.Clone()).ToArray(),
                RequiredExtendTypes = RequiredExtendTypes?.ToArray(),
                RequiredProperties = RequiredProperties?.ToArray(),
                ReturnExtendTypes = ReturnExtendTypes?.ToArray(),
                ReturnProperties = ReturnProperties?.ToArray(),
            };
        }

        #endregion

        /// <summary>
        /// Reads an element with optional properties and extendtypes children, read by
        /// ReadNameCollection with item names property and extendtype, and passes the results to
        /// the two setters. Example: an input element holding only a properties child sets
        /// InputProperties from it and InputExtendTypes to an empty sequence. If the input element
        /// is absent altogether, both stay null.
        /// </summary>
        static void ReadExtendMethodPropertyXml(XmlReader reader, Action<IEnumerable<string>> setProperties, Action<IEnumerable<string>> setExtendTypes)
        {
            var parent = reader.Name;
            bool isEmpty = reader.IsEmptyElement;
            reader.ReadStartElement();
            // Called before the empty check so that even a self-closing element sets both lists to
            // empty sequences rather than leaving them unset.
            setProperties.Invoke(Enumerable.Empty<string>());
            setExtendTypes.Invoke(Enumerable.Empty<string>());
            if (isEmpty) { return; }
            while (reader.NodeType != XmlNodeType.EndElement || reader.Name != parent)
            {
                switch (reader.Name)
                {
                    case "properties":
                        setProperties.Invoke(reader.ReadNameCollection("property"));
                        break;
                    case "extendtypes":
                        setExtendTypes.Invoke(reader.ReadNameCollection("extendtype"));
                        break;
                    default:
                        reader.Skip();
                        break;
                }
            }
            // Consumes this element's end tag so the caller's loop resumes at the next sibling.
            reader.ReadEndElement();
        }

        /// <summary>
        /// Reads the validation element, whose only recognized child is requiredproperties. That
        /// child fills RequiredProperties and RequiredExtendTypes through the shared helper, and
        /// any other child is skipped.
        /// </summary>
        void ReadValidation(XmlReader reader)
        {
            var parent = reader.Name;
            bool isEmpty = reader.IsEmptyElement;
            reader.ReadStartElement();
            // Skips whitespace after the start tag so the loop begins on a child or the end tag.
            // For a self-closing validation element this lands on the following sibling before
            // returning.
            reader.MoveToContent();
            if (isEmpty) { return; }
            while (reader.NodeType != XmlNodeType.EndElement || reader.Name != parent)
            {
                switch (reader.Name)
                {
                    case "requiredproperties":
                        ReadExtendMethodPropertyXml(reader, properties => RequiredProperties = properties, extendTypes => RequiredExtendTypes = extendTypes);
                        break;
                    default:
                        reader.Skip();
                        break;
                }
            }
            reader.ReadEndElement();
        }
    }
}
