/*
 * Maps the parameters of an executable member call to K2 field values, keyed by each parameter's
 * reflection metadata token, and serializes those mappings. The ParameterInfo indexer and Contains
 * scan the items in order and compare tokens, so the first mapping with a matching token wins.
 * GetXML renders the mappings as an XML string. GetParts writes the same
 * ParameterMappings/ParameterMapping/MapTo/Parameter shape into K2 field parts through
 * XmlPartWriter. Both writers ignore every mapping when the parent call has no
 * ExecutableMethodItem, and both skip mappings whose MapTo or Parameter is null.
 */
using SourceCode.Framework;
using System;
using System.Linq;
using System.Reflection;

namespace SourceCode.Workflow.Design.References.Event
{
    public class ParameterMappingCollection : PersistableObjectCollectionBase<ExecutableMemberCall, ParameterMapping>
    {
        bool _warringshowed;
        public ParameterMappingCollection(ExecutableMemberCall executableMemberCall)
            : base(executableMemberCall)
        {
        }

        /// <summary>
        /// Finds the mapping whose parameter has the same MetadataToken as info, comparing tokens
        /// rather than object references; the getter returns null when no item matches, including
        /// on an empty collection.
        /// </summary>
        public ParameterMapping this[ParameterInfo info]
        {
            get
            {
                foreach (ParameterMapping item in this)
                {
                    if (item.Parameter.MetadataToken == info.MetadataToken)
                        return item;
                }
                return null;
            }
            set
            {
                // The slot is chosen by info alone and value's own Parameter is not checked. A
                // match is replaced at its current index, so order is kept; for example, a token
                // already held by the third item swaps that item, while an unknown token appends
                // and grows the collection by one.
                ParameterMapping existing = this[info];
                if (existing != null)
                    this[IndexOf(existing)] = value;
                else
                    Add(value);
            }
        }

        internal ExecutableMemberCall MemberCall
        {
            get { return Parent; }
        }

        public override int Add(ParameterMapping item)
        {
            return base.Add(item);
        }

        /// <summary>
        /// Uses the same token comparison as the indexer and returns as soon as one match is found;
        /// an empty collection yields false.
        /// </summary>
        public bool Contains(ParameterInfo info)
        {
            foreach (ParameterMapping item in this)
            {
                if (item.Parameter.MetadataToken == info.MetadataToken)
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Items have no name key, so name-based lookup always reports not found (-1); mappings are
        /// found by parameter token instead.
        /// </summary>
        protected override int GetItemIndexByName(string name)
        {
            return -1;
        }

        /// <summary>
        /// Builds the mapping XML with the System.Xml DOM and returns its OuterXml, with one
        /// ParameterMapping element for each mapping that has both MapTo and Parameter.
        /// </summary>
        public string GetXML()
        {
            System.Xml.XmlDocument xmlDoc = new System.Xml.XmlDocument();
            System.Xml.XmlElement mapToElement = null;
            System.Xml.XmlElement parameterElement = null;
            System.Xml.XmlElement mappingElement = null;
            System.Xml.XmlElement root = null;

            root = xmlDoc.CreateElement("ParameterMappings");
            xmlDoc.AppendChild(root);


            // When the parent call has no ExecutableMethodItem, mappings are ignored and the
            // result is just the empty ParameterMappings root element.
            if (Parent.ExecutableMethodItem == null)
                return xmlDoc.OuterXml;

            foreach (ParameterMapping pm in this)
            {
                if (pm.MapTo != null && pm.Parameter != null)
                {
                    mappingElement = xmlDoc.CreateElement("ParameterMapping");
                    mapToElement = xmlDoc.CreateElement("MapTo");

                    // ResolverData always carries the set-side runtime data of MapTo, passed
                    // through Utility.FixupNoEncode with the parameter's type, whatever MapTo's
                    // CanWrite says; GetParts instead chooses between set-side and get-side data
                    // by CanWrite.
                    var roA = xmlDoc.CreateAttribute("ResolverData");
                    roA.Value = Utility.FixupNoEncode(pm.MapTo, pm.Parameter.ParameterType, x => x.GetSetRuntimeData());
                    mapToElement.Attributes.Append(roA);

                    // Only a MapTo with exactly one part gets typed attributes; zero or several
                    // parts take the else branch, with empty Type, Scope, Name and path
                    // attributes.
                    if (pm.MapTo != null && pm.MapTo.Parts.Count == 1)
                    {
                        // The part's exact runtime type picks the branch, so a subclass of one of
                        // these part types, or any other part type, matches nothing and MapTo ends
                        // up with ResolverData only.
                        if (pm.MapTo.Parts[0].GetType().Equals(typeof(DataFieldPart)))
                        {
                            mapToElement.SetAttribute("Type", SourceCode.Workflow.Common.K2FieldTypes.Field.ToString());
                            mapToElement.SetAttribute("Scope", (pm.MapTo.Parts[0] as DataFieldPart).Scope);
                            mapToElement.SetAttribute("Name", (pm.MapTo.Parts[0] as DataFieldPart).DataFieldName);
                            mapToElement.SetAttribute("XPath", string.Empty);
                            mapToElement.SetAttribute("ExtendedXPath", string.Empty);
                            if (pm.Parameter != null)
                            {
                                mapToElement.SetAttribute("ParamaterType", pm.Parameter.ParameterType.FullName);
                            }
                        }
                        else if (pm.MapTo.Parts[0].GetType().Equals(typeof(XmlFieldPart)))
                        {
                            // XML fields are the only kind that carry real XPath and ExtendedXPath
                            // values; data fields write both as empty strings.
                            mapToElement.SetAttribute("Type", SourceCode.Workflow.Common.K2FieldTypes.XmlField.ToString());
                            mapToElement.SetAttribute("Scope", (pm.MapTo.Parts[0] as XmlFieldPart).Scope);
                            mapToElement.SetAttribute("Name", (pm.MapTo.Parts[0] as XmlFieldPart).XmlFieldName);
                            mapToElement.SetAttribute("XPath", (pm.MapTo.Parts[0] as XmlFieldPart).XPath);
                            mapToElement.SetAttribute("ExtendedXPath", (pm.MapTo.Parts[0] as XmlFieldPart).ExtendedXPath);
                            if (pm.Parameter != null)
                            {
                                mapToElement.SetAttribute("ParamaterType", pm.Parameter.ParameterType.FullName);
                            }
                        }
                        else if (pm.MapTo.Parts[0].GetType().Equals(typeof(ValueTypePart)))
                        {
                            // A literal value has no scope or name, so those are empty, and its
                            // value goes into MapTo's inner text through ToString().
                            mapToElement.SetAttribute("Type", SourceCode.Workflow.Common.K2FieldTypes.ValueType.ToString());
                            mapToElement.SetAttribute("Scope", string.Empty);
                            mapToElement.SetAttribute("Name", string.Empty);
                            mapToElement.SetAttribute("XPath", string.Empty);
                            mapToElement.SetAttribute("ExtendedXPath", string.Empty);
                            mapToElement.SetAttribute("ParamaterType", pm.Parameter.ParameterType.FullName);
                            if (pm.Parameter != null)
                            {
                                mapToElement.InnerText = (pm.MapTo.Parts[0] as ValueTypePart).Value.ToString();
                            }
                        }
                    }
                    else
                    {
                        mapToElement.SetAttribute("Type", string.Empty);
                        mapToElement.SetAttribute("Scope", string.Empty);
                        mapToElement.SetAttribute("Name", string.Empty);
                        mapToElement.SetAttribute("XPath", string.Empty);
                        mapToElement.SetAttribute("ExtendedXPath", string.Empty);
                        if (pm.Parameter != null)
                        {
                            mapToElement.SetAttribute("ParamaterType", pm.Parameter.ParameterType.FullName);
                        }
                    }

                    // The parameter is written as its metadata token in decimal text, the same key
                    // the indexer and Contains match on; for example, a token of 0x08000003
                    // becomes "134217731".
                    parameterElement = xmlDoc.CreateElement("Parameter");
                    if (pm.Parameter != null)
                    {
                        parameterElement.InnerText = pm.Parameter.MetadataToken.ToString();
                    }

                    mappingElement.AppendChild(mapToElement);
                    mappingElement.AppendChild(parameterElement);

                    root.AppendChild(mappingElement);
                }
            }
            return xmlDoc.OuterXml;
        }

        /// <summary>
        /// Writes the same mapping shape as GetXML through an XmlPartWriter and returns the
        /// accumulated K2 field parts, so a mapped part can be embedded as a part rather than
        /// flattened to text.
        /// </summary>
        internal Authoring.K2FieldPart[] GetParts()
        {
            var xml = new XmlPartWriter();
            xml.WriteStartElement("ParameterMappings");

            // This is the same guard as in GetXML, but here the root element is still opened and
            // closed, so an empty ParameterMappings element is produced.
            if (Parent.ExecutableMethodItem != null)
            {
                foreach (ParameterMapping pm in this)
                {
                    if (pm.MapTo != null && pm.Parameter != null)
                    {
                        xml.WriteStartElement("ParameterMapping");
                        xml.WriteStartElement("MapTo");
                        // A writable MapTo contributes its set-side runtime data and a read-only
                        // one contributes its get-side data; each is passed through Utility.Fixup
                        // with the parameter's type.
                        if (pm.MapTo.CanWrite)
                        {
                            xml.WriteAttributeValue("ResolverData", Utility.Fixup(pm.MapTo, pm.Parameter.ParameterType, x => x.GetSetRuntimeData()));
                        }
                        else
                        {
                            xml.WriteAttributeValue("ResolverData", Utility.Fixup(pm.MapTo, pm.Parameter.ParameterType, x => x.GetGetRuntimeData()));
                        }

                        if (pm.MapTo != null && pm.MapTo.Parts.Count == 1)
                        {
                            // ParameterInfo.Position is zero or more for an ordinary parameter and
                            // -1 for a method's return parameter. So ordinary parameters are
                            // always written as ValueType, with the part itself as MapTo's value,
                            // and the field-specific branches below are reached only for a return
                            // parameter.
                            if (pm.Parameter.Position >= 0)
                            {
                                xml.WriteAttributeValue("Type", SourceCode.Workflow.Common.K2FieldTypes.ValueType.ToString());
                                xml.WriteAttributeValue("Scope", string.Empty);
                                xml.WriteAttributeValue("Name", string.Empty);
                                xml.WriteAttributeValue("XPath", string.Empty);
                                xml.WriteAttributeValue("ExtendedXPath", string.Empty);
                                xml.WriteAttributeValue("ParamaterType", pm.Parameter.ParameterType.FullName);
                                xml.WriteValue(new Authoring.K2FieldPart[] { pm.MapTo.Parts[0] });
                            }
                            else
                            {
                                // As in GetXML, the branch is chosen by exact runtime type; here
                                // any other single part falls through to the empty-attribute
                                // branch.
                                if (pm.MapTo.Parts[0].GetType().Equals(typeof(DataFieldPart)))
                                {
                                    xml.WriteAttributeValue("Type", SourceCode.Workflow.Common.K2FieldTypes.Field.ToString());
                                    xml.WriteAttributeValue("Scope", (pm.MapTo.Parts[0] as DataFieldPart).Scope);
                                    xml.WriteAttributeValue("Name", (pm.MapTo.Parts[0] as DataFieldPart).DataFieldName);
                                    xml.WriteAttributeValue("XPath", string.Empty);
                                    xml.WriteAttributeValue("ExtendedXPath", string.Empty);
                                    if (pm.Parameter != null)
                                    {
                                        xml.WriteAttributeValue("ParamaterType", pm.Parameter.ParameterType.FullName);
                                    }
                                }
                                else if (pm.MapTo.Parts[0].GetType().Equals(typeof(XmlFieldPart)))
                                {
                                    xml.WriteAttributeValue("Type", SourceCode.Workflow.Common.K2FieldTypes.XmlField.ToString());
                                    xml.WriteAttributeValue("Scope", (pm.MapTo.Parts[0] as XmlFieldPart).Scope);
                                    xml.WriteAttributeValue("Name", (pm.MapTo.Parts[0] as XmlFieldPart).XmlFieldName);
                                    xml.WriteAttributeValue("XPath", (pm.MapTo.Parts[0] as XmlFieldPart).XPath);
                                    xml.WriteAttributeValue("ExtendedXPath", (pm.MapTo.Parts[0] as XmlFieldPart).ExtendedXPath);
                                    if (pm.Parameter != null)
                                    {
                                        xml.WriteAttributeValue("ParamaterType", pm.Parameter.ParameterType.FullName);
                                    }
                                }
                                else
                                {
                                    xml.WriteAttributeValue("Type", string.Empty);
                                    xml.WriteAttributeValue("Scope", string.Empty);
                                    xml.WriteAttributeValue("Name", string.Empty);
                                    xml.WriteAttributeValue("XPath", string.Empty);
                                    xml.WriteAttributeValue("ExtendedXPath", string.Empty);
                                    if (pm.Parameter != null)
                                    {
                                        xml.WriteAttributeValue("ParamaterType", pm.Parameter.ParameterType.FullName);
                                    }
                                }
                            }
                        }
                        else
                        {
                            // Zero or several parts give empty descriptive attributes, though
                            // ResolverData above still describes the whole MapTo.
                            xml.WriteAttributeValue("Type", string.Empty);
                            xml.WriteAttributeValue("Scope", string.Empty);
                            xml.WriteAttributeValue("Name", string.Empty);
                            xml.WriteAttributeValue("XPath", string.Empty);
                            xml.WriteAttributeValue("ExtendedXPath", string.Empty);
                            if (pm.Parameter != null)
                            {
                                xml.WriteAttributeValue("ParamaterType", pm.Parameter.ParameterType.FullName);
                            }
                        }

                        // Closes MapTo. The Parameter element that follows carries the metadata
                        // token as text, and the next WriteEndElement closes ParameterMapping, so
                        // every start stays paired with an end.
                        xml.WriteEndElement();

                        xml.WriteStartElement("Parameter");
                        if (pm.Parameter != null)
                        {
                            xml.WriteValue(pm.Parameter.MetadataToken.ToString());
                        }
                        xml.WriteEndElement();

                        xml.WriteEndElement();
                    }
                }
            }

            // Closes the root element, which is written even when no mapping qualifies.
            xml.WriteEndElement();

            return xml.Parts;
        }
    }
}
