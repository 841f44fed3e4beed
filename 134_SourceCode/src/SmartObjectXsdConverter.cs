/*
 * Renders an XML schema as a tree of nested HTML div elements, built in a private XmlDocument, and
 * collects the ids of the nodes that can be mapped. WriteSchemaToHTML writes the first top-level
 * element. It then rewrites each ref placeholder in the tree whose name matches a later top-level
 * element. The private writers recurse through elements, complex types, sequences and attributes,
 * each adding one div per node plus a sibling container div for complex children. The output
 * document, namespace prefixes and mappable list live in fields, so one instance handles one
 * conversion at a time.
 */
using System;
using System.Xml;
using System.Xml.Schema;
using System.Text;

public class SmartObjectXsdConverter
{

    /// <summary>
    /// Namespace URI to prefix pairs used when building xpaths. Attribute namespaces can replace
    /// them in the middle of a conversion.
    /// </summary>
    XmlSchema _svcXmlSchema;
    XmlQualifiedName[] _namespaces;
    /// <summary>
    /// Comma-terminated ids: xml_ plus the xpath with '/' turned into '_' and '()' and '@' removed,
    /// so /Order/Id/text() becomes xml__Order_Id_text,.
    /// </summary>
    StringBuilder _mappableProps;
    XmlDocument _xdoc;

    /// <summary>
    /// Only stores the schema; all work happens in WriteSchemaToHTML.
    /// </summary>
    public SmartObjectXsdConverter(XmlSchema SvcXmlSchema)
    {
        _svcXmlSchema = SvcXmlSchema;
        XmlDocument xdoc = new XmlDocument();
    }

    /// <summary>
    /// Returns the tree without its wrapper div and hands back the mappable ids as one string.
    /// </summary>
    public String WriteSchemaToHTML(out String mappableProps)
    {
        _mappableProps = new StringBuilder();

        // Namespace prefixes are taken from the schema here; attribute handling later
        // overwrites this list only when the attribute declares namespaces of its own.
        _namespaces = _svcXmlSchema.Namespaces.ToArray();
        _xdoc = new XmlDocument();
        XmlElement xmltree = _xdoc.CreateElement("div");
        _xdoc.AppendChild(xmltree);
        String xpath = "";
        int handledIdx = -1;
        // Only the first top-level XmlSchemaElement becomes the visible root. Other top-level
        // elements appear only where the next loop finds a ref placeholder for them.
        for (int i = 0; i < _svcXmlSchema.Items.Count; i++)
        {
            // select main root
            if (_svcXmlSchema.Items[i] is XmlSchemaElement && handledIdx == -1)
            {
                WriteXmlSchemaElement((XmlSchemaElement)_svcXmlSchema.Items[i], xpath, 0, xmltree, null);
                handledIdx = i;
                break;
            }
        }
        for (int i = 0; i < _svcXmlSchema.Items.Count; i++)
        {
            bool recursiveElement = false;
            // fix recursion for arcane services like SmartBox
            if (_svcXmlSchema.Items[i] is XmlSchemaElement && handledIdx != i)
            {
                // find existing tree element to follow up the recursion
                XmlElement foundXmlElem = FindInTree((XmlSchemaElement)_svcXmlSchema.Items[i], xmltree);
                if (foundXmlElem != null)
                {
                    XmlElement oldElem = foundXmlElem;
                    // indent counts the placeholder's element ancestors up to and including the
                    // wrapper, less one, and is scaled by 19 px. A placeholder in the root's
                    // container has two such ancestors, giving 1 and an offset of 19.
                    int indent = 0;
                    XmlElement parentNode = foundXmlElem.ParentNode as XmlElement;
                    while (parentNode != null)
                    {
                        indent++;
                        parentNode = parentNode.ParentNode as XmlElement;
                    }
                    if (indent > 0)
                        indent--;
                    // A placeholder's parent is a container div whose previous sibling is the
                    // element div that owns it. That div's xpath is the base the rewritten element
                    // extends.
                    String parentXpath = ((XmlElement)foundXmlElem.ParentNode.PreviousSibling).GetAttribute("xpath");
                    // A placeholder with xpath /Root/Item/text() gives xml__Root_Item_text, which
                    // is the exact entry writeToMappableProp recorded for it. Replace removes
                    // every occurrence of that string.
                    String repProp = "" + "xml_" +
                          foundXmlElem.GetAttribute("xpath").Replace("/", "_").Replace("()", "").Replace("@", "") + ",";
                    // strip existing mapped property to avoide duplicates
                    this._mappableProps.Replace(repProp, "");
                    // replace the found element with follow up recursion
                    WriteXmlSchemaElement((XmlSchemaElement)_svcXmlSchema.Items[i], parentXpath,
                        indent * 19, (XmlElement)foundXmlElem.ParentNode, oldElem);
                }
            }
        }

        mappableProps = _mappableProps.ToString();
        return _xdoc.DocumentElement.InnerXml;
    }

    /// <summary>
    /// Appends one div for the element, or swaps it in for replaceElem. Complex content then gets a
    /// container div and a recursion at indent + 20, while leaf content is recorded as mappable.
    /// xpath is the parent's path that this element extends.
    /// </summary>
    private void WriteXmlSchemaElement(XmlSchemaElement element, String xpath, int indent, XmlElement parentElem, XmlElement replaceElem)
    {
        String name = "";
        // QualifiedName is filled in by schema compilation. When it is empty the declared Name is
        // used, and a null name marks a ref declaration handled below.
        if (String.IsNullOrEmpty(element.QualifiedName.Namespace))
        {
            if (element.QualifiedName.Name != "")
            {
                xpath = xpath + "/" + element.QualifiedName.Name;
                name = element.QualifiedName.Name;
            }
            else
            {
                if (element.Name != null)
                    xpath = xpath + "/" + element.Name;
                name = element.Name;
            }
        }
        else
        {
            name = element.QualifiedName.Name;
            // A namespace found in _namespaces becomes a prefixed step, for example /Root/tns:Item
            // when the URI maps to tns. An unlisted namespace falls back to /Root/Item.
            String nsPrefix = GetNamespacePrefix(element.QualifiedName.Namespace);
            if (nsPrefix != "")
            {
                xpath += String.Format("/{0}:{1}", nsPrefix, element.QualifiedName.Name);
            }
            else
            {
                xpath = xpath + "/" + element.QualifiedName.Name;
            }
        }


        // Ref declarations are labelled ref:Name. FindInChildren looks for exactly this text so
        // that WriteSchemaToHTML can replace the node with the referenced top-level element.
        if (name == null)
        {
            name = "ref:" + element.RefName.Name;
            String nsPrefix = GetNamespacePrefix(element.RefName.Namespace);
            if (nsPrefix != "")
            {
                xpath += String.Format("/{0}:{1}", nsPrefix, element.RefName.Name);
            }
            else
            {
                xpath = xpath + "/" + element.RefName.Name;
            }
        }


        // A named type is looked up among the top-level schema items, and its namespace must match
        // exactly. When nothing matches, foundComplexType stays null and only the inline or
        // compiled type decides the layout.
        XmlSchemaComplexType foundComplexType = null;
        if (!element.SchemaTypeName.IsEmpty)
        {
            for (int i = 0; i < _svcXmlSchema.Items.Count; i++)
            {
                if (_svcXmlSchema.Items[i] is XmlSchemaComplexType)
                {
                    XmlSchemaComplexType complexType = (XmlSchemaComplexType)_svcXmlSchema.Items[i];
                    String complexTypeName = "";
                    if (String.IsNullOrEmpty(complexType.QualifiedName.Namespace))
                    {
                        if (element.QualifiedName.Name != "")
                        {
                            complexTypeName = complexType.QualifiedName.Name;
                        }
                        else
                        {
                            complexTypeName = complexType.Name;
                        }
                    }
                    else
                    {
                        complexTypeName = complexType.QualifiedName.Name; 
                    }
                    if (complexTypeName.Equals(element.SchemaTypeName.Name)
                        && complexType.QualifiedName.Namespace.Equals(element.SchemaTypeName.Namespace))
                    {
                        foundComplexType = complexType;
                        break;
                    }
                }
            }
        }

        // /text() marks the element's own text as the mapped value. It is added for simple types
        // and for complex types with a content model, but never when a named complex type was
        // found, so an xs:string element Name under Root gets /Root/Name/text().
        String textEnd = "";
        if (((element.SchemaType is XmlSchemaComplexType
            && ((XmlSchemaComplexType)element.SchemaType).ContentModel != null)
            || (element.ElementSchemaType is XmlSchemaComplexType
            && ((XmlSchemaComplexType)element.ElementSchemaType).ContentModel != null)
            || (!(element.SchemaType is XmlSchemaComplexType)
            && !(element.ElementSchemaType is XmlSchemaComplexType)))
            && foundComplexType == null)
        {
            textEnd = "/text()";
        }

        XmlElement elem = _xdoc.CreateElement("div");
        // With replaceElem the new div takes the placeholder's position, so sibling order is kept.
        if (replaceElem == null)
        {
            parentElem.AppendChild(elem);
        }
        else
        {
            parentElem.ReplaceChild(elem, replaceElem);
        }
        if (name != "")
        {
            elem.SetAttribute("xpath", xpath + textEnd);
        }
        // Only slashes and the parentheses of text() are rewritten. /Root/Name plus /text() gives
        // xml__Root_Name_text, which matches the mappable id and the end of the mapped_ and
        // contextImg_ image ids.
        elem.SetAttribute("id", "xml_" + xpath.Replace("/", "_") +
            textEnd.Replace("/", "_").Replace("()", ""));
        elem.SetAttribute("style", "position:relative;padding:2px;");
        elem.SetAttribute("onmouseover", "javascript:highlightMyDivBorder(this);");
        elem.SetAttribute("onmouseout", "javascript:normalizeMyDivBorder(event,this);");
        elem.SetAttribute("textIDs", "");

        // MaxOccurs is a decimal, and unbounded is decimal.MaxValue, so maxOccurs="2" and
        // "unbounded" both open the context menu as multivalue.
        bool isArray = element.MaxOccurs > 1m;
		// count in all nodes and list interfaces
		if (isArray)
		{
			elem.SetAttribute("onclick", "javascript:showXmlPropContext(event,'xml_" + xpath.Replace("/", "_") +
				textEnd.Replace("/", "_").Replace("()", "") + "','" + name + "','multivalue');");
			elem.SetAttribute("sotype", "text");
			elem.SetAttribute("display", name);

		}
		else
		{
			elem.SetAttribute("onclick", "javascript:showXmlPropContext(event,'xml_" + xpath.Replace("/", "_") +
                textEnd.Replace("/", "_").Replace("()", "") + "','" + name + "','text');");
			elem.SetAttribute("sotype", "text");
			elem.SetAttribute("display", name);

		}

        bool addedContBox = false;
        // Any complex type, whether inline, compiled or found by name, gets a collapse image. Its
        // handler targets the contDiv_ plus raw xpath id that the container div receives further
        // down.
        if (((element.SchemaType != null && element.SchemaType is XmlSchemaComplexType)
            || (element.ElementSchemaType != null && element.ElementSchemaType is XmlSchemaComplexType))
            || (foundComplexType != null))
        {
            XmlElement minImg = _xdoc.CreateElement("img");
            elem.AppendChild(minImg);
            minImg.SetAttribute("src", "images/min.gif");
            minImg.SetAttribute("onclick", "expandCollapse('contDiv_" + xpath + "',this)");
            minImg.SetAttribute("style", "position:relative; left:" + indent + "px");
            addedContBox = true;
        }

        XmlElement img = _xdoc.CreateElement("img");
        elem.AppendChild(img);
        // Leaf icons shift 12 px right so they line up with nodes that start with the collapse
        // image.
        if (textEnd.Equals("/text()"))
        {
            img.SetAttribute("src", "images/element.gif");
            img.SetAttribute("style", "position:relative; left:" + (indent + 12) + "px");

        }
        else
        {
            img.SetAttribute("src", "images/elementFolder.gif");
            img.SetAttribute("style", "position:relative; left:" + indent + "px");
        }
        XmlElement span = _xdoc.CreateElement("span");
        elem.AppendChild(span);
        if (addedContBox)
        {
            span.SetAttribute("style", " position:relative;  left:" + indent + "px");
        }
        else
        {
            span.SetAttribute("style", "position:relative;  left:" + (indent + 12) + "px");
        }
        span.InnerText = name;

        writeMapImages(xpath + textEnd, indent, elem);
        if (element.SchemaType != null && element.SchemaType is XmlSchemaComplexType
                    || element.ElementSchemaType != null && element.ElementSchemaType is XmlSchemaComplexType)
        {
            // The inline SchemaType is preferred over the compiled ElementSchemaType. Both
            // branches record the element's text only when the type has a content model, then
            // build the container and recurse 20 px deeper.
            if (element.SchemaType is XmlSchemaComplexType)
            {
                if (((XmlSchemaComplexType)element.SchemaType).ContentModel != null)
                {
                    writeToMappableProp(xpath + "/text()");
                }
                XmlElement div = _xdoc.CreateElement("div");
                if (replaceElem == null)
                {
                    parentElem.AppendChild(div);
                }
                else
                {
                    // When replacing, the container must sit directly after the new div, because
                    // FindInChildren pairs each container with the div just before it.
                    parentElem.InsertAfter(div, elem);
                }
                div.SetAttribute("id", "contDiv_" + xpath);
                div.SetAttribute("style", "position:relative;");
                WriteXmlSchemaComplexType((XmlSchemaComplexType)element.SchemaType, xpath,
                    indent + 20, div);
            }
            else if (element.ElementSchemaType is XmlSchemaComplexType)
            {
                if (((XmlSchemaComplexType)element.ElementSchemaType).ContentModel != null)
                {
                    writeToMappableProp(xpath + "/text()");
                }
                XmlElement div = _xdoc.CreateElement("div");
                if (replaceElem == null)
                {
                    parentElem.AppendChild(div);
                }
                else
                {
                    parentElem.InsertAfter(div, elem);
                }
                div.SetAttribute("id", "contDiv_" + xpath);
                div.SetAttribute("style", "position:relative;");
                WriteXmlSchemaComplexType((XmlSchemaComplexType)element.ElementSchemaType,
                    xpath, indent + 20, div);
            }
        }
        else if (foundComplexType != null)
        {
            if (foundComplexType.ContentModel != null)
            {
                writeToMappableProp(xpath + "/text()");
            }
            XmlElement newDiv = _xdoc.CreateElement("div");
            if (replaceElem == null)
            {
                parentElem.AppendChild(newDiv);
            }
            else
            {
                parentElem.InsertAfter(newDiv, elem);
            }
            newDiv.SetAttribute("id", "contDiv_" + xpath);
            newDiv.SetAttribute("style", "position:relative;");
            WriteXmlSchemaComplexType(foundComplexType, xpath, indent + 20, newDiv);
        }
        else
        {
            // Elements without any complex type are leaves, so their text is the mappable value.
            writeToMappableProp(xpath + "/text()");
        }
    }

    private void WriteXmlSchemaAttribute(XmlSchemaAttribute attribute, String xpath,
        int indent, XmlElement parentElem)
    {

        // Attribute-level namespace declarations replace _namespaces for the rest of the
        // conversion, not just for this attribute.
        if (attribute.Namespaces.Count > 0)
            _namespaces = attribute.Namespaces.ToArray();
        String name = "";
        if (String.IsNullOrEmpty(attribute.QualifiedName.Namespace))
        {
            if (attribute.QualifiedName.Name != "")
            {
                xpath = xpath + "/@" + attribute.QualifiedName.Name;
                name = attribute.QualifiedName.Name;
            }
            else
            {
                if (attribute.Name != null)
                {
                    xpath = xpath + "/@" + attribute.Name;
                }
                name = attribute.Name;
            }
        }
        else
        {
            String nsPrefix = GetNamespacePrefix(attribute.QualifiedName.Namespace);
            if (nsPrefix != "")
            {
                xpath += String.Format("/@{0}:{1}", nsPrefix, attribute.QualifiedName.Name);
            }
            else
            {
                xpath = xpath + "/@" + attribute.QualifiedName.Name;
            }
            name = attribute.QualifiedName.Name;

        }
        if (name == null)
        {
            name = attribute.RefName.Name;
            xpath = xpath + "/@" + attribute.RefName.Name;
        }

        XmlElement topDiv = _xdoc.CreateElement("div");
        parentElem.AppendChild(topDiv);
        // Ref attributes have no declared Name, so they get an id and label but no xpath
        // attribute.
        if (attribute.Name != null)
        {
            topDiv.SetAttribute("xpath", xpath);
        }
        // Stripping '/' and '@' turns /Root/@code into xml__Root_code, the same string
        // writeToMappableProp records.
        topDiv.SetAttribute("id", "xml_" + xpath.Replace("/", "_").Replace("@", ""));
        topDiv.SetAttribute("style", "position:relative; padding:2px;");
        topDiv.SetAttribute("onmouseover", "javascript:highlightMyDivBorder(this);");
        topDiv.SetAttribute("onmouseout", "javascript:normalizeMyDivBorder(event,this);");
        topDiv.SetAttribute("textIDs", "");
        topDiv.SetAttribute("onclick", "javascript:showXmlPropContext(event,'xml_" + xpath.Replace("/", "_").Replace("@", "") +
            "','" + name + "','text');");
        topDiv.SetAttribute("sotype", "text");
        topDiv.SetAttribute("display", name);

        XmlElement img = _xdoc.CreateElement("img");
        topDiv.AppendChild(img);
        img.SetAttribute("src", "images/attribute.gif");
        img.SetAttribute("style", "position:relative; left:" + (indent + 12) + "px");
        XmlElement span = _xdoc.CreateElement("span");
        topDiv.AppendChild(span);
        span.SetAttribute("style", "position:relative; left:" + (indent + 12) + "px");
        span.InnerText = name;

        writeMapImages(xpath, indent, topDiv);
        writeToMappableProp(xpath);
    }

    /// <summary>
    /// With a content model only its simple-content attributes are written. Otherwise attributes
    /// are written before the particle, so they appear above child elements.
    /// </summary>
    private void WriteXmlSchemaComplexType(XmlSchemaComplexType complexType, String xpath,
        int indent, XmlElement parentElem)
    {
        // A type reached at indent 200 or more is drawn from the left edge again instead of
        // drifting further right.
        if (indent >= 200)
        {
            indent = 0;
        }
        if (complexType.ContentModel != null)
            WriteXmlContentModel(complexType.ContentModel, xpath, indent, parentElem);
        else
        {
            if (complexType.Attributes.Count > 0)
            {
                foreach (XmlSchemaObject i in complexType.Attributes)
                {
                    XmlSchemaAttribute attribute = i as XmlSchemaAttribute;
                    if (attribute != null)
                        WriteXmlSchemaAttribute(attribute, xpath, indent, parentElem);
                }
            }
            if (complexType.Particle != null)
                WriteXmlSchemaParticle(complexType.Particle, xpath, indent, parentElem);
        }
    }

    /// <summary>
    /// Only a simple-content extension adds anything, and only its attributes. The element's own
    /// text was already recorded by the caller.
    /// </summary>
    private void WriteXmlContentModel(XmlSchemaContentModel xmlSchemaContentModel, String xpath,
        int indent, XmlElement parentElem)
    {
        XmlSchemaSimpleContentExtension simpleContentExt = xmlSchemaContentModel.Content
            as XmlSchemaSimpleContentExtension;
        if (simpleContentExt != null)
        {
            foreach (XmlSchemaObject i in simpleContentExt.Attributes)
            {
                XmlSchemaAttribute attribute = i as XmlSchemaAttribute;
                if (attribute != null)
                    WriteXmlSchemaAttribute(attribute, xpath, indent, parentElem);
            }
        }
    }

    /// <summary>
    /// Sequences are flattened: their children, nested sequences included, go into the same parent
    /// at the same indent.
    /// </summary>
    private void WriteXmlSchemaParticle(XmlSchemaParticle particle, String xpath, int indent,
        XmlElement parentElem)
    {
        if (particle is XmlSchemaElement)
            WriteXmlSchemaElement((XmlSchemaElement)particle, xpath, indent, parentElem, null);
        else if (particle is XmlSchemaSequence)
        {
            foreach (XmlSchemaObject i in ((XmlSchemaSequence)particle).Items)
            {
                XmlSchemaParticle childParticle = (XmlSchemaParticle)i;
                WriteXmlSchemaParticle(childParticle, xpath, indent, parentElem);
            }
        }
        else
            Console.WriteLine("Not Implemented for this type: {0}", particle.ToString());
    }

    /// <summary>
    /// Compares namespace URIs case-insensitively and returns the first matching prefix, or an
    /// empty string when none matches. _namespaces must already be set, which WriteSchemaToHTML
    /// does before any writing.
    /// </summary>
    public String GetNamespacePrefix(String fullyQualifiedNamespace)
    {
        foreach (XmlQualifiedName xmlQual in _namespaces)
        {
            if (String.Compare(fullyQualifiedNamespace, xmlQual.Namespace, true) == 0)
            {
                return xmlQual.Name;
            }
        }
        return String.Empty;
    }

    /// <summary>
    /// Adds a hidden mapped marker and a configure image at a fixed left position: 250 px, or 350
    /// px from indent 80 onwards. Their ids are the mappable id with a mapped_ or contextImg_
    /// prefix.
    /// </summary>
    private void writeMapImages(String xpath, int indent, XmlElement parentElem)
    {
        int imgIndent = 250;
        if (indent > 60)
        {
            imgIndent = 350;
        }
        XmlElement mapImg = _xdoc.CreateElement("img");
        parentElem.AppendChild(mapImg);
        mapImg.SetAttribute("id", "mapped_xml_" + xpath.Replace("/", "_").Replace("()", "").Replace("@", ""));
        mapImg.SetAttribute("style", "display:none; position:absolute; left:" + imgIndent + "px");
        mapImg.SetAttribute("src", "images/mapped_property.gif");
        XmlElement contextImg = _xdoc.CreateElement("img");
        parentElem.AppendChild(contextImg);
        contextImg.SetAttribute("id", "contextImg_" + xpath.Replace("/", "_").Replace("()", "").Replace("@", ""));
        contextImg.SetAttribute("style", " position:absolute; left:" + (imgIndent + 20) + "px");
        contextImg.SetAttribute("src", "images/configureSvcMethod.gif");
    }

    private void writeToMappableProp(String xpath)
    {
        _mappableProps.Append("xml_");
        _mappableProps.Append(xpath.Replace("/", "_").Replace("()", "").Replace("@", ""));
        _mappableProps.Append(",");
    }

   /// <summary>
   /// Finds the ref placeholder that a later top-level element should replace. The wrapper's first
   /// div is the root element, and the first container among its later divs holds the root's
   /// children. Returns null when the wrapper has fewer than two divs, that is when the root had no
   /// container.
   /// </summary>
   private XmlElement FindInTree(XmlSchemaElement element, XmlElement root)
    {
        String name = "";
        if (String.IsNullOrEmpty(element.QualifiedName.Namespace))
        {
            if (element.QualifiedName.Name != "")
            {
                name = element.QualifiedName.Name;
            }
            else
            {
                name = element.Name;
            }
        }
        else
        {
            name = element.QualifiedName.Name;
            String nsPrefix = GetNamespacePrefix(element.QualifiedName.Namespace);
        }
        XmlElement retval = null;
        if (root.SelectNodes("div").Count > 1)
        {
            //description element -> Skip it
            XmlNodeList boxes = root.SelectNodes("div");
            XmlElement contDiv = null;
            for (int i = 1; i < boxes.Count; i++)
            {
                String idAttr = ((XmlElement)boxes[i]).GetAttribute("id");
                if (idAttr.StartsWith("contDiv_"))
                {
                    contDiv = (XmlElement)boxes[i];
                    break;
                }
            }
            retval = FindInChildren(name, (XmlElement)root.ChildNodes[0], contDiv);
        }
        return retval;
    }

    /// <summary>
    /// Depth-first search for a div whose span text is ref: plus name. Inside contNode, each
    /// container is searched together with the element div just before it, and a div not followed
    /// by a container is searched alone. Matches below parentNode win over parentNode itself, and
    /// the first match found in document order is returned.
    /// </summary>
    private XmlElement FindInChildren(String name, XmlElement parentNode, XmlElement contNode)
    {
        XmlElement retVal = null;
        if (contNode != null)
        {
            // get the contDiv inside
            XmlNodeList boxes = contNode.SelectNodes("div");
            XmlElement contDiv = null;
            for (int i = 0; i < boxes.Count; i++)
            {
                String idAttr = ((XmlElement)boxes[i]).GetAttribute("id");
                if (idAttr.StartsWith("contDiv_"))
                {
                    contDiv = (XmlElement)boxes[i];
                    retVal = FindInChildren(name, (XmlElement)boxes[i - 1], contDiv);
                    if (retVal != null)
                    {
                        break;
                    }
                }
                else if ((i >= boxes.Count - 1) ||
                    !((XmlElement)boxes[i + 1]).GetAttribute("id").StartsWith("contDiv_"))
                {
                    retVal = FindInChildren(name, (XmlElement)boxes[i], null);
                    if (retVal != null)
                    {
                        break;
                    }
                }
            }
        }
        if (retVal == null)
        {
            // Every element and attribute div holds a span with its label, which is what the ref:
            // text is compared against.
            String nodeName = ((XmlElement)parentNode).SelectSingleNode("span").InnerText;
            if (nodeName.Equals("ref:" + name))
            {
                return parentNode;
            }
        }
        return retVal;
    }

}
