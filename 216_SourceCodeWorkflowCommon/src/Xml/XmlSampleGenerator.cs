/*
 * Builds a sample instance document from a schema set. WriteXml compiles the set and picks the
 * root element. WriteElement and WriteParticle then call each other down through nested content,
 * and GenerateValue makes the text for simple values. _typesInUse holds the complex types open on
 * the current path from the root; it is pushed and popped around each element's content, and it is
 * what ends recursion in types that contain themselves. A value is taken from the fixed value,
 * then the default, then an enumeration facet, then a set token for each numeric or date type, and
 * otherwise from the item's name shaped by its length facets.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using System.Xml;
using System.Xml.Schema;

namespace SourceCode.Workflow.Common.Xml
{
    /// <summary>
    /// Writes a sample XML instance of a schema: the given root element, or the first global element when the root
    /// is empty, with its attributes and content, each value made to fit the type's facets.
    /// </summary>
    public class XmlSampleGenerator
    {
        /// <summary>
        /// Set once by the constructor; the single-schema constructor then adds its schema to it.
        /// </summary>
        private readonly XmlSchemaSet _schemas;
        private readonly XmlQualifiedName _rootElement;
        /// <summary>
        /// Holds the type of every complex element now open on the path from the root. Only named
        /// types are checked against it, so anonymous types can repeat at any depth.
        /// </summary>
        private readonly Stack<XmlSchemaType> _typesInUse = new Stack<XmlSchemaType>();

        public XmlSampleGenerator(XmlSchemaSet schemas, XmlQualifiedName rootElement)
        {
            _schemas = schemas;
            // A null root is treated like an empty name, which means the first global element is
            // used.
            _rootElement = rootElement ?? XmlQualifiedName.Empty;
            // By default, at most two copies of a repeating particle are written.
            MaxThreshold = 2;
        }

        /// <summary>
        /// A schema with no items but a source URI is read from that URI.
        /// </summary>
        public XmlSampleGenerator(XmlSchema schema, XmlQualifiedName rootElement)
            : this(new XmlSchemaSet(), rootElement)
        {
            // A schema with items is added as it is. A schema without items but with a source URI
            // is loaded from that URI instead.
            if (schema.Items.Count == 0 && !string.IsNullOrEmpty(schema.SourceUri))
                _schemas.Add(null, schema.SourceUri);
            else
                _schemas.Add(schema);
        }

        /// <summary>
        /// The most instances written of an element that may repeat.
        /// </summary>
        public int MaxThreshold { get; set; }

        public void WriteXml(XmlWriter writer)
        {
            // Compiling fills GlobalElements and the compiled types read later, such as
            // ElementSchemaType and AttributeUses. A set that is already compiled is left alone,
            // and an invalid schema throws here.
            if (!_schemas.IsCompiled)
                _schemas.Compile();

            XmlSchemaElement root = null;
            if (_rootElement.IsEmpty)
            {
                // The first value the table yields is used, so which element that is depends on
                // the table's enumeration order.
                foreach (XmlSchemaElement element in _schemas.GlobalElements.Values)
                {
                    root = element;
                    break;
                }
            }
            else
                root = _schemas.GlobalElements[_rootElement] as XmlSchemaElement;
            // This is also reached when the schema has no global elements at all; the message then
            // ends with an empty name.
            if (root == null)
                throw new XmlSchemaException("The schema has no root element " + _rootElement);

            writer.WriteStartDocument();
            WriteElement(writer, root);
            writer.WriteEndDocument();
            writer.Flush();
        }

        private void WriteElement(XmlWriter writer, XmlSchemaElement element)
        {
            // ElementSchemaType is only filled after compiling, which WriteXml does before any
            // call here.
            XmlSchemaType type = element.ElementSchemaType;
            // A type that contains itself is written once down each branch.
            if (type is XmlSchemaComplexType && type.QualifiedName != null && !type.QualifiedName.IsEmpty && _typesInUse.Contains(type))
                return;

            // The element is opened before its type is looked at, so simple and complex elements
            // share the single close at the end.
            writer.WriteStartElement(element.QualifiedName.Name, element.QualifiedName.Namespace);
            XmlSchemaComplexType complexType = type as XmlSchemaComplexType;
            if (complexType == null)
            {
                // A fixed value wins over a default, and a default wins over a generated value;
                // attributes below follow the same order.
                writer.WriteString(element.FixedValue ?? element.DefaultValue ?? GenerateValue(type as XmlSchemaSimpleType, element.QualifiedName.Name));
            }
            else
            {
                // The type is pushed before the content, so a child of the same named type at any
                // depth is skipped. It is popped afterwards, so sibling elements can still use the
                // type.
                _typesInUse.Push(type);
                foreach (XmlSchemaAttribute attribute in complexType.AttributeUses.Values)
                {
                    // Only prohibited attributes are left out; optional attributes are written
                    // just like required ones.
                    if (attribute.Use == XmlSchemaUse.Prohibited)
                        continue;
                    writer.WriteAttributeString(attribute.QualifiedName.Name, attribute.QualifiedName.Namespace,
                        attribute.FixedValue ?? attribute.DefaultValue ?? GenerateValue(attribute.AttributeSchemaType, attribute.QualifiedName.Name));
                }
                // Simple content takes its value from the compiled datatype. No restriction is
                // passed here, so the value is built without facets.
                if (complexType.ContentType == XmlSchemaContentType.TextOnly)
                    writer.WriteString(GenerateValue(complexType.Datatype, element.QualifiedName.Name));
                else
                    WriteParticle(writer, complexType.ContentTypeParticle);
                _typesInUse.Pop();
            }
            writer.WriteEndElement();
        }

        private void WriteParticle(XmlWriter writer, XmlSchemaParticle particle)
        {
            // A null particle, which means empty content, or a particle with maxOccurs 0 writes
            // nothing.
            if (particle == null || particle.MaxOccurs == 0)
                return;
            // MaxOccurs is a decimal, and unbounded is its maximum value. With the default
            // threshold of 2, an unbounded particle is written twice and maxOccurs 1 once.
            // MinOccurs is never read.
            int count = particle.MaxOccurs > MaxThreshold ? MaxThreshold : (int)particle.MaxOccurs;
            // Math.Max makes the loop run at least once, even when MaxThreshold is zero or
            // negative.
            for (int i = 0; i < Math.Max(count, 1); i++)
            {
                if (particle is XmlSchemaElement)
                    WriteElement(writer, (XmlSchemaElement)particle);
                else if (particle is XmlSchemaChoice)
                {
                    // One branch of a choice is written: the first.
                    XmlSchemaObjectCollection items = ((XmlSchemaChoice)particle).Items;
                    // An empty choice writes nothing.
                    if (items.Count > 0)
                        WriteParticle(writer, items[0] as XmlSchemaParticle);
                }
                else if (particle is XmlSchemaGroupBase)
                {
                    // Sequences and all groups write every member in order, and the group itself
                    // repeats count times. For example, a sequence with maxOccurs 3 writes all of
                    // its members twice. A wildcard matches none of these branches and writes
                    // nothing.
                    foreach (XmlSchemaObject item in ((XmlSchemaGroupBase)particle).Items)
                        WriteParticle(writer, item as XmlSchemaParticle);
                }
            }
        }

        private string GenerateValue(XmlSchemaSimpleType type, string name)
        {
            // An attribute or element with no resolved simple type gets the generator's value for
            // any type.
            if (type == null)
                return new Generator_anyType().GenerateValue();
            // Only the facets of this type's own restriction are read; facets on its base types
            // are not gathered.
            return GenerateValue(type.Datatype, name, type.Content as XmlSchemaSimpleTypeRestriction);
        }

        private string GenerateValue(XmlSchemaDatatype datatype, string name)
        {
            return GenerateValue(datatype, name, null);
        }

        private string GenerateValue(XmlSchemaDatatype datatype, string name, XmlSchemaSimpleTypeRestriction restriction)
        {
            // Length facet values are parsed with int.Parse, so a value that is not a number
            // throws FormatException out of WriteXml.
            CompiledFacets facets = new CompiledFacets();
            if (restriction != null)
            {
                foreach (XmlSchemaFacet facet in restriction.Facets)
                {
                    if (facet is XmlSchemaEnumerationFacet)
                    {
                        // Enumeration values are gathered in the order they appear in the schema.
                        if (facets.Enumeration == null)
                            facets.Enumeration = new ArrayList();
                        facets.Enumeration.Add(facet.Value);
                        facets.Flags |= RestrictionFlags.Enumeration;
                    }
                    else if (facet is XmlSchemaLengthFacet)
                    {
                        facets.Length = int.Parse(facet.Value);
                        facets.Flags |= RestrictionFlags.Length;
                    }
                    else if (facet is XmlSchemaMinLengthFacet)
                    {
                        facets.MinLength = int.Parse(facet.Value);
                        facets.Flags |= RestrictionFlags.MinLength;
                    }
                    else if (facet is XmlSchemaMaxLengthFacet)
                    {
                        facets.MaxLength = int.Parse(facet.Value);
                        facets.Flags |= RestrictionFlags.MaxLength;
                    }
                }
            }
            Generator_facetBase generator = new Generator_facetBase();
            generator.CheckFacets(facets);
            // Once any enumeration is present, the value comes from the generator's enumeration
            // pick, and the datatype and length facets are not used.
            if (facets.Enumeration != null)
                return generator.GetEnumerationValue().ToString();

            // The datatype is null only when the caller passes a type that has none; the generic
            // value is used then.
            if (datatype == null)
                return new Generator_anySimpleType().GenerateValue();
            switch (datatype.TypeCode)
            {
                case XmlTypeCode.Boolean:
                    // Each numeric type gets a value inside its range: 1 for every type that
                    // allows positive numbers, and -1 for the two that allow no positive value.
                    return "true";
                case XmlTypeCode.Decimal:
                case XmlTypeCode.Float:
                case XmlTypeCode.Double:
                case XmlTypeCode.Integer:
                case XmlTypeCode.NonNegativeInteger:
                case XmlTypeCode.PositiveInteger:
                case XmlTypeCode.Long:
                case XmlTypeCode.Int:
                case XmlTypeCode.Short:
                case XmlTypeCode.Byte:
                case XmlTypeCode.UnsignedLong:
                case XmlTypeCode.UnsignedInt:
                case XmlTypeCode.UnsignedShort:
                case XmlTypeCode.UnsignedByte:
                    return "1";
                case XmlTypeCode.NegativeInteger:
                case XmlTypeCode.NonPositiveInteger:
                    return "-1";
                case XmlTypeCode.DateTime:
                    // Dates and date-times use today at local midnight, so the sample changes from
                    // day to day.
                    return XmlConvert.ToString(DateTime.Today, "yyyy-MM-ddTHH:mm:ss");
                case XmlTypeCode.Date:
                    return XmlConvert.ToString(DateTime.Today, "yyyy-MM-dd");
                case XmlTypeCode.Time:
                    return "00:00:00";
                case XmlTypeCode.AnyAtomicType:
                    return new Generator_anySimpleType().GenerateValue();
            }

            // Text values are the item's name and a number, fitted to the length facets.
            StringBuilder value = new StringBuilder(name);
            // The three length facets are applied to the name in this order, before the number is
            // added.
            if ((facets.Flags & RestrictionFlags.Length) != 0)
                generator.ProcessLengthFacet(ref value, 1);
            if ((facets.Flags & RestrictionFlags.MinLength) != 0)
                generator.ProcessMinLengthFacet(ref value, 1);
            if ((facets.Flags & RestrictionFlags.MaxLength) != 0)
                generator.ProcessMaxLengthFacet(ref value, 1);
            // The trailing 1 is added after the facets have run. For example, an element named
            // code with no facets gets the value code1.
            return value.Append(1).ToString();
        }
    }
}
