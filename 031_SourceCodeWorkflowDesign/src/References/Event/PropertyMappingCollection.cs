/*
 * Holds the property mappings of one ExecutableMemberCall and turns them into XML in two forms.
 * Mappings are keyed by the reflected property's metadata token: the PropertyInfo indexer and
 * Contains both scan the list in order and compare tokens, and the indexer's setter either
 * replaces a match in place or appends. GetXML builds an XmlDocument and returns its markup as a
 * string, while GetParts writes the same element layout through an XmlPartWriter and returns
 * K2FieldPart objects. Both skip any mapping that lacks an Assign, a Retrieve or a Property, and
 * mostly describe each side by the kind of its single part.
 */
using System;
using System.Reflection;
using System.Linq;
using System.Web;
using System.Xml;
using SourceCode.Workflow.Authoring;
using SourceCode.Framework.Assemblies;
using SourceCode.Framework.Serialization;
using SourceCode.Workflow.Images;
using SourceCode.EnvironmentSettings.Client;
using SourceCode.ResolverFramework;
using SourceCode.Framework;
using SourceCode.Framework.Data;
using SourceCode.Framework.CodeDom.Compiler;
using SourceCode.Workflow.Design;
using SourceCode.Workflow.Design.References;
using SourceCode.Workflow.Common;

namespace SourceCode.Workflow.Design.References.Event
{
    /// <summary>
    /// Owned by an ExecutableMemberCall, which the base class keeps as Parent and MemberCall
    /// exposes; items are found by PropertyInfo, not by name.
    /// </summary>
    public class PropertyMappingCollection : SourceCode.Framework.PersistableObjectCollectionBase<ExecutableMemberCall, PropertyMapping>
    {
        /// <summary>
        /// The member call passed in becomes the parent that MemberCall returns later.
        /// </summary>
        public PropertyMappingCollection(ExecutableMemberCall executableMemberCall)
            : base(executableMemberCall)
        {
        }

        /// <summary>
        /// Returns the first mapping whose Property has the same MetadataToken as info, or null
        /// when none does; the match is on the token, not on the PropertyInfo instance, so a
        /// PropertyInfo obtained afresh by reflection still finds its mapping. Once the list holds
        /// a mapping, a null info throws NullReferenceException at the token read.
        /// </summary>
        public PropertyMapping this[PropertyInfo info]
        {
            get
            {
                foreach (PropertyMapping mapping in this)
                {
                    if (mapping.Property.MetadataToken == info.MetadataToken)
                        return mapping;
                }

                return null;
            }

            // Upsert: with mappings for properties A and B held and value aimed at B, the getter
            // finds B's mapping, IndexOf gives 1 and slot 1 is overwritten, so Count stays 2; for
            // a new property C the value is appended and Count becomes 3. The lookup uses info,
            // not value.Property, so value lands at info's slot whatever property it names itself.
            set
            {
                PropertyMapping existing = this[info];
                if (existing == null)
                    Add(value);
                else
                    this[IndexOf(existing)] = value;
            }
        }

        /// <summary>
        /// The ExecutableMemberCall given to the constructor, read back from the base class.
        /// </summary>
        internal ExecutableMemberCall MemberCall
        {
            get { return base.Parent; }
        }

        /// <summary>
        /// Forwards to the base Add unchanged and returns the index it gives.
        /// </summary>
        public override int Add(PropertyMapping item)
        {
            return base.Add(item);
        }

        /// <summary>
        /// Same token comparison as the indexer getter, returning true at the first match; an empty
        /// collection gives false.
        /// </summary>
        public bool Contains(PropertyInfo info)
        {
            foreach (PropertyMapping mapping in this)
            {
                if (mapping.Property.MetadataToken == info.MetadataToken)
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Reports no item for any name by returning -1; the PropertyInfo indexer is the lookup key
        /// here.
        /// </summary>
        protected override int GetItemIndexByName(string name)
        {
            return -1;
        }

        /// <summary>
        /// Builds a standalone XmlDocument with a PropertyMappingCollection root and one
        /// PropertyMapping child per complete mapping, then returns its markup; an empty collection
        /// yields just the empty root element.
        /// </summary>
        public string GetXML()
        {
            XmlDocument xmlDocument = new XmlDocument();
            XmlElement xmlAssign = null;
            XmlElement xmlAssignBefore = null;
            XmlElement xmlAssignAfter = null;
            XmlElement xmlProperty = null;
            XmlElement xmlRetrieve = null;
            XmlElement xmlRetrieveBefore = null;
            XmlElement xmlRetrieveAfter = null;
            XmlElement xmlPropertyMapping = null;
            XmlElement xmlPropertyMappingCollection = null;
            xmlPropertyMappingCollection = xmlDocument.CreateElement("PropertyMappingCollection");
            xmlDocument.AppendChild(xmlPropertyMappingCollection);

            foreach (PropertyMapping mapping in this)
            {
                // A mapping missing Assign, Retrieve or Property is left out without notice, so
                // the output can hold fewer PropertyMapping elements than the collection has
                // items.
                if (mapping.Assign != null && mapping.Retrieve != null && mapping.Property != null)
                {
                    xmlPropertyMapping = xmlDocument.CreateElement("PropertyMapping");
                    xmlAssign = xmlDocument.CreateElement("Assign");
                    XmlAttribute atribute = xmlDocument.CreateAttribute("ResolverData");
                    // ResolverData for the Assign side comes from Utility.FixupNoEncode given the
                    // assigned value, the property's type and a selector for GetGetRuntimeData;
                    // GetParts uses Fixup instead.
                    atribute.Value = Utility.FixupNoEncode(mapping.Assign, mapping.Property.PropertyType, x => x.GetGetRuntimeData());
                    xmlAssign.Attributes.Append(atribute);

                    // Only a single-part value is described by attributes; the branch is chosen by
                    // the part's exact runtime type through GetType().Equals, so a type derived
                    // from one of the three matches none and the element then carries ResolverData
                    // alone.
                    if (mapping.Assign != null && mapping.Assign.Parts.Count == 1)
                    {
                        if (mapping.Assign.Parts[0].GetType().Equals(typeof(DataFieldPart)))
                        {
                            // A data field records its scope and name; XPath and ExtendedXPath are
                            // written empty so each variant has the same attribute set.
                            xmlAssign.SetAttribute("Type", K2FieldTypes.Field.ToString());
                            xmlAssign.SetAttribute("Scope", ((DataFieldPart)mapping.Assign.Parts[0]).Scope);
                            xmlAssign.SetAttribute("Name", ((DataFieldPart)mapping.Assign.Parts[0]).DataFieldName);
                            xmlAssign.SetAttribute("XPath", string.Empty);
                            xmlAssign.SetAttribute("ExtendedXPath", string.Empty);
                            xmlAssign.SetAttribute("PropertyType", mapping.Property.PropertyType.FullName);
                        }
                        else if (mapping.Assign.Parts[0].GetType().Equals(typeof(XmlFieldPart)))
                        {
                            // An XML field also keeps the XPath and ExtendedXPath stored on the
                            // part.
                            xmlAssign.SetAttribute("Type", K2FieldTypes.XmlField.ToString());
                            xmlAssign.SetAttribute("Scope", ((XmlFieldPart)mapping.Assign.Parts[0]).Scope);
                            xmlAssign.SetAttribute("Name", ((XmlFieldPart)mapping.Assign.Parts[0]).XmlFieldName);
                            xmlAssign.SetAttribute("XPath", ((XmlFieldPart)mapping.Assign.Parts[0]).XPath);
                            xmlAssign.SetAttribute("ExtendedXPath", ((XmlFieldPart)mapping.Assign.Parts[0]).ExtendedXPath);
                            xmlAssign.SetAttribute("PropertyType", mapping.Property.PropertyType.FullName);
                        }
                        else if (mapping.Assign.Parts[0].GetType().Equals(typeof(ValueTypePart)))
                        {
                            // A literal value has no scope or name; the ToString() text of its
                            // Value becomes the element's inner text.
                            xmlAssign.SetAttribute("Type", K2FieldTypes.ValueType.ToString());
                            xmlAssign.SetAttribute("Scope", string.Empty);
                            xmlAssign.SetAttribute("Name", string.Empty);
                            xmlAssign.SetAttribute("XPath", string.Empty);
                            xmlAssign.SetAttribute("ExtendedXPath", string.Empty);
                            xmlAssign.SetAttribute("PropertyType", mapping.Property.PropertyType.FullName);
                            xmlAssign.InnerText = ((K2FieldPart)(ValueTypePart)mapping.Assign.Parts[0]).Value.ToString();
                        }
                    }
                    else
                    {
                        // Zero or several parts: every attribute is written empty except
                        // PropertyType, leaving ResolverData as the only description of the value.
                        xmlAssign.SetAttribute("Type", string.Empty);
                        xmlAssign.SetAttribute("Scope", string.Empty);
                        xmlAssign.SetAttribute("Name", string.Empty);
                        xmlAssign.SetAttribute("XPath", string.Empty);
                        xmlAssign.SetAttribute("ExtendedXPath", string.Empty);
                        xmlAssign.SetAttribute("PropertyType", mapping.Property.PropertyType.FullName);
                    }

                    // AssignBefore and AssignAfter hold the ToString() text of the mapping's
                    // values as sibling elements of Assign, not as attributes.
                    xmlAssignBefore = xmlDocument.CreateElement("AssignBefore");
                    xmlAssignBefore.InnerText = mapping.AssignBefore.ToString();
                    xmlAssignAfter = xmlDocument.CreateElement("AssignAfter");
                    xmlAssignAfter.InnerText = mapping.AssignAfter.ToString();

                    xmlRetrieve = xmlDocument.CreateElement("Retrieve");
                    atribute = xmlDocument.CreateAttribute("ResolverData");
                    // Retrieve mirrors Assign but its ResolverData selects GetSetRuntimeData.
                    atribute.Value = Utility.FixupNoEncode(mapping.Retrieve, mapping.Property.PropertyType, x => x.GetSetRuntimeData());
                    xmlRetrieve.Attributes.Append(atribute);

                    if (mapping.Retrieve != null && mapping.Retrieve.Parts.Count == 1)
                    {
                        if (mapping.Retrieve.Parts[0].GetType().Equals(typeof(DataFieldPart)))
                        {
                            xmlRetrieve.SetAttribute("Type", K2FieldTypes.Field.ToString());
                            xmlRetrieve.SetAttribute("Scope", ((DataFieldPart)mapping.Retrieve.Parts[0]).Scope);
                            xmlRetrieve.SetAttribute("Name", ((DataFieldPart)mapping.Retrieve.Parts[0]).DataFieldName);
                            xmlRetrieve.SetAttribute("XPath", string.Empty);
                            xmlRetrieve.SetAttribute("ExtendedXPath", string.Empty);
                            xmlRetrieve.SetAttribute("PropertyType", mapping.Property.PropertyType.FullName);
                        }
                        else if (mapping.Retrieve.Parts[0].GetType().Equals(typeof(XmlFieldPart)))
                        {
                            xmlRetrieve.SetAttribute("Type", K2FieldTypes.XmlField.ToString());
                            xmlRetrieve.SetAttribute("Scope", ((XmlFieldPart)mapping.Retrieve.Parts[0]).Scope);
                            xmlRetrieve.SetAttribute("Name", ((XmlFieldPart)mapping.Retrieve.Parts[0]).XmlFieldName);
                            xmlRetrieve.SetAttribute("XPath", ((XmlFieldPart)mapping.Retrieve.Parts[0]).XPath);
                            xmlRetrieve.SetAttribute("ExtendedXPath", ((XmlFieldPart)mapping.Retrieve.Parts[0]).ExtendedXPath);
                            xmlRetrieve.SetAttribute("PropertyType", mapping.Property.PropertyType.FullName);
                        }
                        else if (mapping.Retrieve.Parts[0].GetType().Equals(typeof(ValueTypePart)))
                        {
                            xmlRetrieve.SetAttribute("Type", K2FieldTypes.ValueType.ToString());
                            xmlRetrieve.SetAttribute("Scope", string.Empty);
                            xmlRetrieve.SetAttribute("Name", string.Empty);
                            xmlRetrieve.SetAttribute("XPath", string.Empty);
                            xmlRetrieve.SetAttribute("ExtendedXPath", string.Empty);
                            xmlRetrieve.SetAttribute("PropertyType", mapping.Property.PropertyType.FullName);
                            xmlRetrieve.InnerText = ((K2FieldPart)(ValueTypePart)mapping.Retrieve.Parts[0]).Value.ToString();
                        }
                    }
                    else
                    {
                        xmlRetrieve.SetAttribute("Type", string.Empty);
                        xmlRetrieve.SetAttribute("Scope", string.Empty);
                        xmlRetrieve.SetAttribute("Name", string.Empty);
                        xmlRetrieve.SetAttribute("XPath", string.Empty);
                        xmlRetrieve.SetAttribute("ExtendedXPath", string.Empty);
                        xmlRetrieve.SetAttribute("PropertyType", mapping.Property.PropertyType.FullName);
                    }

                    xmlRetrieveBefore = xmlDocument.CreateElement("RetrieveBefore");
                    xmlRetrieveBefore.InnerText = mapping.RetrieveBefore.ToString();
                    xmlRetrieveAfter = xmlDocument.CreateElement("RetrieveAfter");
                    xmlRetrieveAfter.InnerText = mapping.RetrieveAfter.ToString();
                    xmlProperty = xmlDocument.CreateElement("Property");
                    // The property is stored as its MetadataToken in decimal, the same key the
                    // indexer and Contains compare.
                    xmlProperty.InnerText = mapping.Property.MetadataToken.ToString();
                    // Children are appended in fixed order: Assign, AssignBefore, AssignAfter,
                    // Retrieve, RetrieveBefore, RetrieveAfter, Property; GetParts writes the same
                    // order.
                    xmlPropertyMapping.AppendChild(xmlAssign);
                    xmlPropertyMapping.AppendChild(xmlAssignBefore);
                    xmlPropertyMapping.AppendChild(xmlAssignAfter);
                    xmlPropertyMapping.AppendChild(xmlRetrieve);
                    xmlPropertyMapping.AppendChild(xmlRetrieveBefore);
                    xmlPropertyMapping.AppendChild(xmlRetrieveAfter);
                    xmlPropertyMapping.AppendChild(xmlProperty);
                    xmlPropertyMappingCollection.AppendChild(xmlPropertyMapping);
                }
            }

            // The returned string has no XML declaration, since none was added to the document.
            return xmlDocument.OuterXml;
        }

        /// <summary>
        /// Writes the same element layout as GetXML into an XmlPartWriter and returns its
        /// K2FieldPart array, where a single Assign part is written as a part rather than as text.
        /// ResolverData here comes from Utility.Fixup rather than FixupNoEncode.
        /// </summary>
        internal K2FieldPart[] GetParts()
        {
            XmlPartWriter xmlWriter = new XmlPartWriter();
            xmlWriter.WriteStartElement("PropertyMappingCollection");

            foreach (PropertyMapping mapping in this)
            {
                // Same skip rule as GetXML: incomplete mappings produce no PropertyMapping
                // element.
                if (mapping.Assign != null && mapping.Retrieve != null && mapping.Property != null)
                {
                    xmlWriter.WriteStartElement("PropertyMapping");
                    xmlWriter.WriteStartElement("Assign");
                    xmlWriter.WriteAttributeValue("ResolverData", Utility.Fixup(mapping.Assign, mapping.Property.PropertyType, x => x.GetGetRuntimeData()));

                    // Unlike GetXML and the Retrieve side below, a single Assign part of any kind
                    // is labelled ValueType with empty scope and name, and the part object itself
                    // is written as the element's value.
                    if (mapping.Assign != null && mapping.Assign.Parts.Count == 1)
                    {
                        xmlWriter.WriteAttributeValue("Type", K2FieldTypes.ValueType.ToString());
                        xmlWriter.WriteAttributeValue("Scope", string.Empty);
                        xmlWriter.WriteAttributeValue("Name", string.Empty);
                        xmlWriter.WriteAttributeValue("XPath", string.Empty);
                        xmlWriter.WriteAttributeValue("ExtendedXPath", string.Empty);
                        xmlWriter.WriteAttributeValue("PropertyType", mapping.Property.PropertyType.FullName);
                        xmlWriter.WriteValue(new K2FieldPart[] { mapping.Assign.Parts[0] });
                    }
                    else
                    {
                        xmlWriter.WriteAttributeValue("Type", string.Empty);
                        xmlWriter.WriteAttributeValue("Scope", string.Empty);
                        xmlWriter.WriteAttributeValue("Name", string.Empty);
                        xmlWriter.WriteAttributeValue("XPath", string.Empty);
                        xmlWriter.WriteAttributeValue("ExtendedXPath", string.Empty);
                        xmlWriter.WriteAttributeValue("PropertyType", mapping.Property.PropertyType.FullName);
                    }

                    // Each WriteEndElement closes the latest open element: this one Assign, the
                    // one after the Retrieve branch closes Retrieve, the next closes
                    // PropertyMapping, and the one after the loop closes the root.
                    xmlWriter.WriteEndElement();
                    xmlWriter.WriteElementValue("AssignBefore", mapping.AssignBefore.ToString());
                    xmlWriter.WriteElementValue("AssignAfter", mapping.AssignAfter.ToString());

                    xmlWriter.WriteStartElement("Retrieve");
                    xmlWriter.WriteAttributeValue("ResolverData", Utility.Fixup(mapping.Retrieve, mapping.Property.PropertyType, x => x.GetSetRuntimeData()));

                    // Retrieve keeps GetXML's per-type attributes, exact-type matching included,
                    // so a derived part type gets ResolverData only.
                    if (mapping.Retrieve != null && mapping.Retrieve.Parts.Count == 1)
                    {
                        if (mapping.Retrieve.Parts[0].GetType().Equals(typeof(DataFieldPart)))
                        {
                            xmlWriter.WriteAttributeValue("Type", K2FieldTypes.Field.ToString());
                            xmlWriter.WriteAttributeValue("Scope", ((DataFieldPart)mapping.Retrieve.Parts[0]).Scope);
                            xmlWriter.WriteAttributeValue("Name", ((DataFieldPart)mapping.Retrieve.Parts[0]).DataFieldName);
                            xmlWriter.WriteAttributeValue("XPath", string.Empty);
                            xmlWriter.WriteAttributeValue("ExtendedXPath", string.Empty);
                            xmlWriter.WriteAttributeValue("PropertyType", mapping.Property.PropertyType.FullName);
                        }
                        else if (mapping.Retrieve.Parts[0].GetType().Equals(typeof(XmlFieldPart)))
                        {
                            xmlWriter.WriteAttributeValue("Type", K2FieldTypes.XmlField.ToString());
                            xmlWriter.WriteAttributeValue("Scope", ((XmlFieldPart)mapping.Retrieve.Parts[0]).Scope);
                            xmlWriter.WriteAttributeValue("Name", ((XmlFieldPart)mapping.Retrieve.Parts[0]).XmlFieldName);
                            xmlWriter.WriteAttributeValue("XPath", ((XmlFieldPart)mapping.Retrieve.Parts[0]).XPath);
                            xmlWriter.WriteAttributeValue("ExtendedXPath", ((XmlFieldPart)mapping.Retrieve.Parts[0]).ExtendedXPath);
                            xmlWriter.WriteAttributeValue("PropertyType", mapping.Property.PropertyType.FullName);
                        }
                        else if (mapping.Retrieve.Parts[0].GetType().Equals(typeof(ValueTypePart)))
                        {
                            xmlWriter.WriteAttributeValue("Type", K2FieldTypes.ValueType.ToString());
                            xmlWriter.WriteAttributeValue("Scope", string.Empty);
                            xmlWriter.WriteAttributeValue("Name", string.Empty);
                            xmlWriter.WriteAttributeValue("XPath", string.Empty);
                            xmlWriter.WriteAttributeValue("ExtendedXPath", string.Empty);
                            xmlWriter.WriteAttributeValue("PropertyType", mapping.Property.PropertyType.FullName);
                            // A literal Retrieve value is written as ToString() text, not as the
                            // part object.
                            xmlWriter.WriteValue(((K2FieldPart)(ValueTypePart)mapping.Retrieve.Parts[0]).Value.ToString());
                        }
                    }
                    else
                    {
                        xmlWriter.WriteAttributeValue("Type", string.Empty);
                        xmlWriter.WriteAttributeValue("Scope", string.Empty);
                        xmlWriter.WriteAttributeValue("Name", string.Empty);
                        xmlWriter.WriteAttributeValue("XPath", string.Empty);
                        xmlWriter.WriteAttributeValue("ExtendedXPath", string.Empty);
                        xmlWriter.WriteAttributeValue("PropertyType", mapping.Property.PropertyType.FullName);
                    }

                    xmlWriter.WriteEndElement();
                    xmlWriter.WriteElementValue("RetrieveBefore", mapping.RetrieveBefore.ToString());
                    xmlWriter.WriteElementValue("RetrieveAfter", mapping.RetrieveAfter.ToString());
                    // Property again holds the MetadataToken in decimal, matching GetXML.
                    xmlWriter.WriteElementValue("Property", mapping.Property.MetadataToken.ToString());
                    xmlWriter.WriteEndElement();
                }
            }

            xmlWriter.WriteEndElement();
            // Parts is read only after the root element is closed.
            return xmlWriter.Parts;
        }
    }
}
