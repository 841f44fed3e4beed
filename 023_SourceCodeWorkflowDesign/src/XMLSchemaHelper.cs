/*
 * Static helpers build an XML Schema in memory from System.Xml.Schema objects and serialize it to
 * text. A caller starts with CreateBlankSchema, which returns the schema and its root element. It
 * then nests groups with AddGroup and adds leaf elements or attributes with AddElementField and
 * AddAttributeField; each returns the new object so it can serve as the next parent.
 * GetSchemaString renders the result. Children are attached by reaching into the parent's complex
 * type and its sequence particle, so parents need the shape these helpers create. The instance
 * side holds only a disposal flag.
 */
using System;
using System.Xml;
using System.Xml.Schema;
using System.IO;

namespace SourceCode.Workflow.Design
{
    public class XMLSchemaHelper : IDisposable
    {
        private bool _isDisposed;

        #region Schema creation Methods

        #region AddGroup
        /// <summary>
        /// Creates a new group element with an empty sequence and adds it to the
        /// schema or as a child of the element provided.
        /// </summary>
        /// <param name="name">The name of the new element</param>
        internal static XmlSchemaObject AddGroup(XmlSchemaObject parent, string name, bool repeating, bool required, bool isRootElement)
        {
            // Name "Item" with repeating and required gives maxOccurs="unbounded" minOccurs="1".
            // For the root element, minOccurs stays 0 regardless of required.
            XmlSchemaElement element = new XmlSchemaElement();
            element.Name = name;

            if (repeating)
                element.MaxOccursString = "unbounded";

            if (required && !isRootElement)
                element.MinOccurs = 1;
            else
                element.MinOccurs = 0;

            // Later AddGroup and AddElementField calls append their children to this empty
            // sequence inside an anonymous complex type.
            XmlSchemaComplexType complextype = new XmlSchemaComplexType();
            XmlSchemaSequence sequence = new XmlSchemaSequence();
            complextype.Particle = sequence;
            element.SchemaType = complextype;

            // A parent that is neither a schema nor an element gets nothing attached, but the
            // element is still returned.
            if (parent is XmlSchema)
                (parent as XmlSchema).Items.Add(element);
            else if (parent is XmlSchemaElement)
                (((parent as XmlSchemaElement).SchemaType as XmlSchemaComplexType).Particle as XmlSchemaSequence).Items.Add(element);

            return element;
        }
        #endregion

        #region AddElementField
        internal static XmlSchemaObject AddElementField(XmlSchemaObject parent, string name, string type, bool repeating, bool required, string defaultValue)
        {
            XmlSchemaElement element = new XmlSchemaElement();
            element.Name = name;
            // type is the local name of a built-in XSD type such as "string" or "decimal",
            // qualified with the XML Schema namespace. MapSPtoSchemaType produces names of this
            // form.
            element.SchemaTypeName = new XmlQualifiedName(type, "http://www.w3.org/2001/XMLSchema");

            if (repeating)
                element.MaxOccursString = "unbounded";

            if (required)
                element.MinOccurs = 1;
            else
                element.MinOccurs = 0;

            if (!string.IsNullOrEmpty(defaultValue))
                element.DefaultValue = defaultValue;

            if (parent is XmlSchemaElement)
            {
                XmlSchemaElement schemaElement = (parent as XmlSchemaElement);
                // Without an inline SchemaType, the post-compilation ElementSchemaType is used
                // instead, which is set only once the schema has been compiled. Either way the
                // element goes into the parent's sequence.
                if (schemaElement.SchemaType != null)
                    (((schemaElement.SchemaType as XmlSchemaComplexType).Particle as XmlSchemaSequence)).Items.Add(element);
                else
                    (((schemaElement.ElementSchemaType as XmlSchemaComplexType).Particle as XmlSchemaSequence)).Items.Add(element);
            }

            return element;
        }
        #endregion

        #region AddAttributeField
        internal static XmlSchemaObject AddAttributeField(XmlSchemaObject parent, string name, string type, bool required, string defaultValue)
        {
            XmlSchemaAttribute attribute = new XmlSchemaAttribute();
            attribute.Name = name;

            attribute.SchemaTypeName = new XmlQualifiedName(type, "http://www.w3.org/2001/XMLSchema");

            if (!string.IsNullOrEmpty(defaultValue))
                attribute.DefaultValue = defaultValue;

            if (parent is XmlSchemaElement)
            {
                XmlSchemaElement schemaElement = (parent as XmlSchemaElement);

                // A parent typed only by name, such as an element from AddElementField, becomes a
                // complex type with simple content that extends that named type. The text value
                // keeps its type and can carry attributes. SchemaTypeName is cleared because an
                // element cannot have both a type name and an inline type.
                if (schemaElement.SchemaType == null)
                {
                    XmlSchemaComplexType complex = new XmlSchemaComplexType();
                    XmlSchemaSimpleContent simplecontent = new XmlSchemaSimpleContent();
                    XmlSchemaSimpleContentExtension extension = new XmlSchemaSimpleContentExtension();
                    extension.BaseTypeName = schemaElement.SchemaTypeName;
                    schemaElement.SchemaTypeName = null;

                    simplecontent.Content = extension;
                    complex.ContentModel = simplecontent;
                    schemaElement.SchemaType = complex;
                    extension.Attributes.Add(attribute);
                }
                else if (schemaElement.SchemaType is XmlSchemaSimpleType)
                {
                    XmlSchemaComplexType complex = new XmlSchemaComplexType();
                    XmlSchemaSimpleContent simplecontent = new XmlSchemaSimpleContent();
                    XmlSchemaSimpleContentExtension extension = new XmlSchemaSimpleContentExtension();
                    extension.BaseTypeName = schemaElement.SchemaTypeName;
                    schemaElement.SchemaTypeName = null;

                    simplecontent.Content = extension;
                    complex.ContentModel = simplecontent;
                    schemaElement.SchemaType = complex;
                    extension.Attributes.Add(attribute);
                }
                else
                {
                    // An existing complex type takes the attribute on its simple-content extension
                    // if it has one, otherwise directly on itself, as for a group from AddGroup.
                    XmlSchemaComplexType complex = schemaElement.SchemaType as XmlSchemaComplexType;
                    if (complex != null)
                    {
                        XmlSchemaSimpleContent simplecontent = (complex.ContentModel as XmlSchemaSimpleContent);
                        if (simplecontent != null)
                            (simplecontent.Content as XmlSchemaSimpleContentExtension).Attributes.Add(attribute);
                        else
                            complex.Attributes.Add(attribute);
                    }
                }
            }
            return attribute;
        }
        #endregion

        #region GetScheamString
        /// <summary>
        /// Returns the schema as a string
        /// </summary>
        /// <param name="schema"></param>
        /// <returns></returns>
        internal static string GetSchemaString(XmlSchema schema)
        {
            // The returned text is the schema document as XmlSchema.Write produces it.
            StringWriter writer = new StringWriter();
            schema.Write(writer);
            writer.Flush();
            string result = writer.ToString();
            writer.Close();
            return result;
        }
        #endregion

        #region CreateBlankSchema
        /// <summary>
        /// The root gets the same anonymous complex type with an empty sequence that AddGroup
        /// builds, so it can be passed as parent to the other helpers.
        /// </summary>
        internal static XmlSchema CreateBlankSchema(string rootElementName, out XmlSchemaElement rootElement)
        {
            XmlSchema schema = new XmlSchema();
            XmlSchemaComplexType complex = new XmlSchemaComplexType();
            XmlSchemaSequence sequence = new XmlSchemaSequence();
            complex.Particle = sequence;

            rootElement = new XmlSchemaElement();
            rootElement.SchemaType = complex;
            rootElement.Name = rootElementName;
            schema.Items.Add(rootElement);

            return schema;
        }
        #endregion

        internal static string MapSPtoSchemaType(string spType)
        {
            string retval = string.Empty;

            // Matching is case-insensitive, and any unlisted name falls back to "string". For
            // example, "Currency" gives "decimal" and "YesNo" gives "boolean".
            switch (spType.ToLower())
            {
                case "text":
                case "note":
                case "choice":
                case "lookup":
                case "user":
                case "url":
                    retval = "string";
                    break;
                case "number":
                case "currency":
                    retval = "decimal";
                    break;
                case "datetime":
                    retval = "dateTime";
                    break;
                case "yesno":
                    retval = "boolean";
                    break;
                default:
                    retval = "string";
                    break;
            }
            
            return retval;
        }
        #endregion

        #region Destructor

        ~XMLSchemaHelper()
        {
            Dispose(false);
            _isDisposed = true;
        }
        #endregion

        #region IDisposable Members

        public void Dispose()
        {
            // The flag makes a second Dispose a no-op. SuppressFinalize keeps the finalizer from
            // running Dispose(false) after an explicit dispose.
            if (_isDisposed)
                return;
            Dispose(true);
            GC.SuppressFinalize(this);
            _isDisposed = true;
        }

        /// <summary>
        /// Empty here. A subclass can override it to release resources, and it receives disposing
        /// as false when called from the finalizer.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
        }

        public bool IsDisposed
        {
            get
            {
                return _isDisposed;
            }
        }
        #endregion
    }
}
