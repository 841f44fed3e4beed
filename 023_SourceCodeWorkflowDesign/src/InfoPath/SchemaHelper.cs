/*
 * Builds XML Schema object-model pieces for InfoPath data sources: group elements with an
 * anonymous complex type holding a sequence, leaf elements typed from the XSD namespace, and
 * attributes. A caller usually creates a group with AddGroup and then passes the returned element
 * as the parent to AddElementField, AddGroup or AddAttributeField, which append into that group's
 * sequence or type. The public overloads only turn their Yes/No enum arguments into booleans for
 * the internal ones.
 */
using System.Xml;
using System.Xml.Schema;

namespace SourceCode.Workflow.Design.InfoPath
{
    /// <summary>
    /// Schema indicators/methods used in Generating InfoPath items.
    /// </summary>
    [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Naming", "CA1708:IdentifiersShouldDifferByMoreThanCase")]
    public class SchemaHelper
    {
        public static XmlSchemaObject AddElementField(XmlSchemaObject parent, string name, string type, Repeating repeating, Required required, string defaultValue)
        {
            return AddElementField(parent, name, type, repeating == Repeating.Yes, required == Required.Yes, defaultValue);
        }

        /// <summary>
        /// The type is a local name qualified with the XSD namespace, so "string" becomes
        /// xs:string. A parent that is not an XmlSchemaElement leaves the new element unattached
        /// for the caller to place.
        /// </summary>
        internal static XmlSchemaObject AddElementField(XmlSchemaObject parent, string name, string type, bool repeating, bool required, string defaultValue)
        {
            XmlSchemaElement element = new XmlSchemaElement();
            element.Name = name;
            element.SchemaTypeName = new XmlQualifiedName(type, "http://www.w3.org/2001/XMLSchema");

            // Only the upper bound changes for repeating fields; MaxOccurs otherwise keeps its
            // default of 1.
            if (repeating)
            {
                element.MaxOccursString = "unbounded";
            }

            if (required)
            {
                element.MinOccurs = 1;
            }
            else
            {
                element.MinOccurs = 0;
            }

            if (!string.IsNullOrEmpty(defaultValue))
            {
                element.DefaultValue = defaultValue;
            }

            // The parent must carry a complex type whose particle is a sequence, as AddGroup
            // builds; any other shape makes these casts throw InvalidCastException.
            if (parent is XmlSchemaElement)
            {
                ((XmlSchemaSequence)((XmlSchemaComplexType)((XmlSchemaElement)parent).SchemaType).Particle).Items.Add(element);
            }

            return element;
        }

        public static XmlSchemaObject AddAttributeField(XmlSchemaObject parent, string name, string type, Required required, string defaultValue)
        {
            return AddAttributeField(parent, name, type, required == Required.Yes, defaultValue);
        }

        internal static XmlSchemaObject AddAttributeField(XmlSchemaObject parent, string name, string type, bool required, string defaultValue)
        {
            XmlSchemaAttribute attribute = new XmlSchemaAttribute();
            attribute.Name = name;
            attribute.SchemaTypeName = new XmlQualifiedName(type, "http://www.w3.org/2001/XMLSchema");

            if (!string.IsNullOrEmpty(defaultValue))
            {
                attribute.DefaultValue = defaultValue;
            }

            // Parents other than XmlSchemaElement leave the attribute detached and simply return
            // it.
            if (parent is XmlSchemaElement)
            {
                XmlSchemaElement element = ((XmlSchemaElement)parent);

                // ElementSchemaType is filled only by schema compilation, so an uncompiled element
                // with a named simple type lands here. Its type moves into a complex type with
                // simple content whose extension base is the old type, and the attribute goes on
                // that extension. For example, an xs:decimal element given attribute "currency"
                // becomes complexType/simpleContent/extension base="xs:decimal" holding currency.
                if (element.ElementSchemaType == null && !(element.SchemaType is XmlSchemaComplexType))
                {
                    XmlSchemaComplexType typeComplextType = new XmlSchemaComplexType();
                    XmlSchemaSimpleContent simpleContent = new XmlSchemaSimpleContent();
                    XmlSchemaSimpleContentExtension simpleContentExtension = new XmlSchemaSimpleContentExtension();

                    simpleContentExtension.BaseTypeName = element.SchemaTypeName;
                    element.SchemaTypeName = null;

                    simpleContent.Content = simpleContentExtension;
                    typeComplextType.ContentModel = simpleContent;
                    element.SchemaType = typeComplextType;
                    simpleContentExtension.Attributes.Add(attribute);
                }
                else if (element.ElementSchemaType is XmlSchemaSimpleType)
                {
                    XmlSchemaComplexType typeComplextType = new XmlSchemaComplexType();
                    XmlSchemaSimpleContent simpleContent = new XmlSchemaSimpleContent();
                    XmlSchemaSimpleContentExtension simpleContentExtension = new XmlSchemaSimpleContentExtension();

                    simpleContentExtension.BaseTypeName = element.SchemaTypeName;
                    element.SchemaTypeName = null;

                    simpleContent.Content = simpleContentExtension;
                    typeComplextType.ContentModel = simpleContent;
                    element.SchemaType = typeComplextType;
                    simpleContentExtension.Attributes.Add(attribute);
                }
                else
                {
                    // The element already has a complex type, either from an earlier attribute or
                    // from AddGroup. A simple-content type built above takes further attributes on
                    // its extension, while a group's sequence type takes them directly on the
                    // complex type.
                    XmlSchemaComplexType typeComplextType = (element.ElementSchemaType ?? element.SchemaType) as XmlSchemaComplexType;

                    if (typeComplextType != null)
                    {
                        XmlSchemaSimpleContent simpleContent = typeComplextType.ContentModel as XmlSchemaSimpleContent;

                        if (simpleContent != null)
                        {
                            ((XmlSchemaSimpleContentExtension)simpleContent.Content).Attributes.Add(attribute);
                        }
                        else
                        {
                            typeComplextType.Attributes.Add(attribute);
                        }
                    }
                }
            }

            return attribute;
        }

        public static XmlSchemaObject AddGroup(XmlSchemaObject parent, string name, Repeating repeating, Required required, RootElement isRootElement)
        {
            return AddGroup(parent, name, repeating == Repeating.Yes, required == Required.Yes, isRootElement == RootElement.Yes);
        }

        internal static XmlSchemaObject AddGroup(XmlSchemaObject parent, string name, bool repeating, bool required, bool isRootElement)
        {
            XmlSchemaElement element = new XmlSchemaElement();
            element.Name = name;

            if (repeating)
            {
                element.MaxOccursString = "unbounded";
            }

            // A root element keeps MinOccurs at its default of 1 whatever required says; non-root
            // groups get 1 or 0.
            if (required && !isRootElement)
            {
                element.MinOccurs = 1;
            }
            else if (!isRootElement)
            {
                element.MinOccurs = 0;
            }

            XmlSchemaComplexType type = new XmlSchemaComplexType();
            XmlSchemaSequence sequence = new XmlSchemaSequence();
            type.Particle = sequence;
            element.SchemaType = type;

            // Only schema and element parents attach the group. With any other parent, such as the
            // XmlSchemaAll used by SmartObjectMethodSchema, the caller adds the returned element
            // itself.
            if (parent is XmlSchema)
            {
                ((XmlSchema)parent).Items.Add(element);
            }
            else if (parent is XmlSchemaElement)
            {
                ((XmlSchemaSequence)((XmlSchemaComplexType)((XmlSchemaElement)parent).SchemaType).Particle).Items.Add(element);
            }

            return element;
        }
    }
}
