/*
 * Turns a compiled XML schema into a tree of named properties, each carrying an XPath that locates
 * its value in a matching document. Construction compiles the schema set and walks the first
 * global element of the first schema, recursing through elements, complex types, sequences,
 * attributes and attribute groups. Each step appends a child to the property it was given, so the
 * tree is complete once a constructor returns. BuildTopLevelNodesList flattens the tree to its
 * leaves. Parent links give each property a space- or underscore-joined full name, and disposing
 * the helper disposes the whole tree.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;
using System.Xml.XPath;

namespace SourceCode.Common
{
    internal class SmartObjectXmlServicePropertySchemaHelper : IDisposable
    {
        private XmlSchema _mainSchema;
        /// <summary>
        /// Local names of elements already expanded through a ref. A later non-ref element with one
        /// of these names is skipped.
        /// </summary>
        private List<String> _referencedNames = new List<String>();
        /// <summary>
        /// Complex types whose particle is being expanded on the current recursion path. Entries
        /// are removed in a finally block, so only ancestors of the current element are listed.
        /// </summary>
        private readonly List<XmlSchemaComplexType> _typesInProgress = new List<XmlSchemaComplexType>();
        private SmartObjectXmlServicePropertySchemaProperty _rootProperty;
        private bool _isDisposed;

        /// <summary>
        /// Wraps the single schema in a new set and compiles it before walking, because the walk
        /// reads post-compilation values such as QualifiedName and ElementSchemaType. Compile
        /// errors surface here as exceptions from XmlSchemaSet.
        /// </summary>
        public SmartObjectXmlServicePropertySchemaHelper(string name, XmlSchema xmlSchema)
        {
            XmlSchemas = new XmlSchemaSet();
            XmlSchemas.Add(xmlSchema);
            XmlSchemas.Compile();
            RootProperty = new SmartObjectXmlServicePropertySchemaProperty(name, "/");
            Initialize();
        }

        /// <summary>
        /// Keeps the caller's set object and compiles it only if that has not been done yet.
        /// </summary>
        public SmartObjectXmlServicePropertySchemaHelper(string name, XmlSchemaSet xmlSchemaSet)
        {
            XmlSchemas = xmlSchemaSet;
            if (!XmlSchemas.IsCompiled)
            {
                XmlSchemas.Compile();
            }
            // The root's own Xpath is "/", but Initialize passes an empty prefix. The first
            // element's path is therefore "/Order" rather than "//Order".
            RootProperty = new SmartObjectXmlServicePropertySchemaProperty(name, "/");
            Initialize();
        }

        public XmlSchemaSet XmlSchemas { get; private set; }

        /// <summary>
        /// Caches the first schema that Schemas() yields. Element, type, attribute group and prefix
        /// lookups all go through this one schema, so items defined only in other schemas of the
        /// set are not found.
        /// </summary>
        private XmlSchema MainSchema
        {
            get
            {
                if (_mainSchema == null)
                {
                    foreach (XmlSchema schema in XmlSchemas.Schemas())
                    {
                        _mainSchema = schema;
                        break;
                    }
                }
                return _mainSchema;
            }
        }

        public SmartObjectXmlServicePropertySchemaProperty RootProperty
        {
            get { return _rootProperty; }
            set { _rootProperty = value; }
        }

        /// <summary>
        /// Returns the leaves of the tree, meaning properties with no children, in depth-first
        /// document order. Branch properties and the root itself are left out. Example: root with
        /// child Order, which holds Id and Lines, where Lines holds Qty, gives [Id, Qty].
        /// </summary>
        public List<SmartObjectXmlServicePropertySchemaProperty> BuildTopLevelNodesList()
        {
            var flatStringList = new List<SmartObjectXmlServicePropertySchemaProperty>();
            BuildTopLevelNodeList(flatStringList, RootProperty);
            return flatStringList;
        }

        private static void BuildTopLevelNodeList(ICollection<SmartObjectXmlServicePropertySchemaProperty> list, SmartObjectXmlServicePropertySchemaProperty prop)
        {
            foreach (SmartObjectXmlServicePropertySchemaProperty cProp in prop.Items)
            {
                BuildTopLevelNodeList(list, cProp);
                if (!cProp.HasChild)
                {
                    list.Add(cProp);
                }
            }
        }

        /// <summary>
        /// Only the first entry of the compiled global element table is walked, under RootProperty
        /// with an empty path prefix and in append mode.
        /// </summary>
        private void Initialize()
        {
            if (XmlSchemas != null)
            {
                _referencedNames.Clear();
                foreach (DictionaryEntry element in MainSchema.Elements)
                {
                    WriteXmlSchemaElement(element.Value as XmlSchemaElement, RootProperty, string.Empty, -1, false);
                    break;
                }
            }
        }

        /// <summary>
        /// Maps a namespace URI to the prefix declared for it on the main schema, comparing URIs
        /// case-insensitively and returning the first match. An empty result makes callers write an
        /// unprefixed step. Example: xmlns:tns="urn:orders" gives "tns", so an element Order in
        /// that namespace becomes "/tns:Order".
        /// </summary>
        private string GetNamespacePrefix(string fullyQualifiedNamespace)
        {
            XmlQualifiedName[] names = MainSchema.Namespaces.ToArray();
            foreach (XmlQualifiedName name in names)
            {
                if (string.Compare(fullyQualifiedNamespace, name.Namespace, true) == 0)
                {
                    return name.Name;
                }
            }
            return string.Empty;
        }

        /// <summary>
        /// Adds a property for one element under parentNode and expands its type. xpath is the
        /// parent's path. replacePos -1 appends, and any other value replaces the child at that
        /// index. isReference marks an element reached through a ref, which lets it bypass the
        /// duplicate-name skip.
        /// </summary>
        private void WriteXmlSchemaElement(XmlSchemaElement element, SmartObjectXmlServicePropertySchemaProperty parentNode, string xpath, int replacePos, bool isReference)
        {
            string propName;
            // Unqualified names give a plain "/name" step. Qualified ones give "/prefix:name" when
            // the namespace has a prefix on the main schema, and "/name" otherwise.
            if (String.IsNullOrEmpty(element.QualifiedName.Namespace))
            {
                if (!string.IsNullOrEmpty(element.QualifiedName.Name))
                {
                    xpath = xpath + "/" + element.QualifiedName.Name;
                    propName = element.QualifiedName.Name;
                }
                else
                {
                    if (element.Name != null)
                        xpath = xpath + "/" + element.Name;
                    propName = element.Name;
                }
            }
            else
            {
                propName = element.QualifiedName.Name;
                string ns = GetNamespacePrefix(element.QualifiedName.Namespace);
                if (!string.IsNullOrEmpty(ns))
                {
                    xpath += string.Format("/{0}:{1}", ns, element.QualifiedName.Name);
                }
                else
                {
                    xpath = xpath + "/" + element.QualifiedName.Name;
                }
            }

            // A null name leaves xpath unchanged. The element found by RefName then takes this
            // element's place with the same path and position, and the ref name is recorded only
            // after that subtree is written.
            if (propName == null)
            {
                //Should only happen if element is a reference, and the node should be a reference. Do a look up on that type
                WriteXmlSchemaElement(FindReferencedNode(element.RefName.Name, MainSchema.Items), parentNode, xpath, replacePos, true);
                _referencedNames.Add(element.RefName.Name);
                return;
            }

            //Should not Process reference Type Elements more than once
            if (_referencedNames.Contains(propName) && !isReference)
            {
                return;
            }

            XmlSchemaComplexType typeComplexType = null;
            // Looks for a named complex type among the main schema's top-level items, requiring
            // SchemaTypeName's name and namespace to match. For a type in a namespace, the name
            // compared is the element's own name, so the match holds only when element and type
            // share a name.
            if (!element.SchemaTypeName.IsEmpty)
            {
                for (int i = 0; i < MainSchema.Items.Count; i++)
                {
                    if (MainSchema.Items[i] is XmlSchemaComplexType)
                    {
                        var x = (XmlSchemaComplexType)MainSchema.Items[i];
                        var qName = string.Empty;
                        if (string.IsNullOrEmpty(x.QualifiedName.Namespace))
                        {
                            qName = !string.IsNullOrEmpty(element.QualifiedName.Name) ? x.QualifiedName.Name : x.Name;
                        }
                        else
                        {
                            qName = element.QualifiedName.Name;
                        }

                        if (qName.Equals(element.SchemaTypeName.Name) && x.QualifiedName.Namespace.Equals(element.SchemaTypeName.Namespace))
                        {
                            typeComplexType = (XmlSchemaComplexType)MainSchema.Items[i];
                            break;
                        }
                    }
                }
            }

            // Appends a /text() step for simple-typed elements and for complex types with a
            // content model, unless a named complex type was found above. Example: Name of type
            // xs:string under /Order gives "/Order/Name/text()". A simple-content Price with
            // attribute currency gives "/Order/Price/text()/@currency", since its attributes
            // extend this path.
            if ((element.SchemaType is XmlSchemaComplexType && ((XmlSchemaComplexType)element.SchemaType).ContentModel != null) ||
                (element.ElementSchemaType is XmlSchemaComplexType  && ((XmlSchemaComplexType)element.ElementSchemaType).ContentModel != null) ||
                (!(element.SchemaType is XmlSchemaComplexType)  && !(element.ElementSchemaType is XmlSchemaComplexType)))
            {
                //We only want to write out text() nodes if there is content to this element
                if (typeComplexType == null)
                {
                    xpath += "/text()";
                }
            }

            var node = new SmartObjectXmlServicePropertySchemaProperty(propName, xpath);
            // Replacement keeps the child at the same index, so sibling order is preserved.
            if (replacePos == -1)
            {
                parentNode.Items.Add(node);
            }
            else
            {
                parentNode.Items.RemoveAt(replacePos);
                parentNode.Items.Insert(replacePos, node);
            }

            // The element's own or compiled complex type is expanded under the new node. The named
            // type found above is used only when neither of those is complex, and simple-typed
            // elements stay leaves.
            if ((element.SchemaType != null && element.SchemaType is XmlSchemaComplexType) ||
             (element.ElementSchemaType != null && element.ElementSchemaType is XmlSchemaComplexType))
            {
                if (element.SchemaType is XmlSchemaComplexType)
                {
                    WriteXmlSchemaComplexType((XmlSchemaComplexType)element.SchemaType, node, xpath);
                    return;
                }

                if (element.ElementSchemaType is XmlSchemaComplexType)
                {
                    WriteXmlSchemaComplexType((XmlSchemaComplexType)element.ElementSchemaType, node, xpath);
                    return;
                }
            }
            else
            {
                if (typeComplexType != null)
                {
                    WriteXmlSchemaComplexType(typeComplexType, node, xpath);
                    return;
                }
            }
        }

        /// <summary>
        /// Returns the first element among the given items whose Name equals name, compared
        /// ordinally on the local name, or null when none matches.
        /// </summary>
        private static XmlSchemaElement FindReferencedNode(string name, XmlSchemaObjectCollection items)
        {
            XmlSchemaElement match = null;

            for (int i = 0; i < items.Count; i++)
            {
                if (items[i] is XmlSchemaElement)
                {
                    XmlSchemaElement einfo = (XmlSchemaElement)items[i];

                    if (einfo.Name != name) continue;

                    match = einfo;
                    break;
                }

                if (items[i] is XmlSchemaComplexType)
                {
                    XmlSchemaComplexType t = (XmlSchemaComplexType)items[i];

                    if (t.Particle != null)
                    {
                        XmlSchemaObjectCollection o = new XmlSchemaObjectCollection();

                        if (t.Particle is XmlSchemaElement)
                        {
                            o.Add(t.Particle);
                        }
                        else if (t.Particle is XmlSchemaSequence)
                        {
                            o = ((XmlSchemaSequence)t.Particle).Items;
                        }
                        FindReferencedNode(name, o);
                    }
                }
            }
            return match;
        }

        private void WriteXmlSchemaAttribute(XmlSchemaAttribute attribute, SmartObjectXmlServicePropertySchemaProperty parentnode, string xpath)
        {
            String propName = string.Empty;

            if (String.IsNullOrEmpty(attribute.QualifiedName.Namespace))
            {
                if (!String.IsNullOrEmpty(attribute.QualifiedName.Name))
                {
                    xpath = String.Format("{0}/@{1}", xpath, attribute.QualifiedName.Name);
                    propName = attribute.QualifiedName.Name;
                }
                else
                {
                    if (attribute.Name != null)
                    {
                        xpath = String.Format("{0}/@{1}", xpath, attribute.Name);
                    }
                    propName = attribute.Name;
                }
            }
            else
            {
                string ns = GetNamespacePrefix(attribute.QualifiedName.Namespace);
                if (!String.IsNullOrEmpty(ns))
                {
                    xpath += string.Format("/@{0}:{1}", ns, attribute.QualifiedName.Name);
                }
                else
                {
                    xpath = String.Format("{0}/@{1}", xpath, attribute.QualifiedName.Name);
                }
                propName = attribute.QualifiedName.Name;
            }

            //Should not be the case that both the QualifiedName AND refName are null
            if (propName == null)
            {
                propName = attribute.RefName.Name;
                xpath = String.Format("{0}/@{1}", xpath, attribute.RefName.Name);
            }

            var node = new SmartObjectXmlServicePropertySchemaProperty(propName, xpath);

            parentnode.Items.Add(node);
        }

        /// <summary>
        /// Expands one complex type under parentNode. A type with a content model contributes only
        /// its simple-content extension attributes. Any other type writes its attributes first, so
        /// attribute properties precede element children, and then its particle.
        /// </summary>
        private void WriteXmlSchemaComplexType(XmlSchemaComplexType complexType, SmartObjectXmlServicePropertySchemaProperty parentNode, string xpath)
        {
            // A type already being expanded on the current path is not expanded again.
            if (_typesInProgress.Contains(complexType))
            {
                return;
            }

            if (complexType.ContentModel != null)
            {
                WriteXmlContentModel(complexType.ContentModel, parentNode, xpath);
                return;
            }
            else
            {
                if (complexType.Attributes.Count > 0)
                {
                    WriteXmlSchemaAttributes(complexType.Attributes, parentNode, xpath);
                }

                if (complexType.Particle != null)
                {
                    // A self-recursive type stops one level down. Example: for type Node
                    // containing element child of type Node, "/Node/child" becomes a leaf because
                    // Node is still listed when child's type is reached.
                    _typesInProgress.Add(complexType);
                    try
                    {
                        WriteXmlSchemaParticle(complexType.Particle, parentNode, xpath);
                    }
                    finally
                    {
                        // Removing in finally keeps the list limited to the current path, even
                        // when the expansion throws. The same type can then still be expanded in a
                        // sibling branch.
                        _typesInProgress.Remove(complexType);
                    }
                }
            }
        }

        /// <summary>
        /// Writes each attribute as a leaf and expands attribute group references in place,
        /// recursing into nested groups. Entries of any other kind are skipped.
        /// </summary>
        private void WriteXmlSchemaAttributes(XmlSchemaObjectCollection attributes, SmartObjectXmlServicePropertySchemaProperty parentNode, string xpath)
        {
            foreach (XmlSchemaObject attr in attributes)
            {
                var attribute = attr as XmlSchemaAttribute;
                if (attribute != null)
                {
                    WriteXmlSchemaAttribute(attribute, parentNode, xpath);
                    continue;
                }
                var groupRef = attr as XmlSchemaAttributeGroupRef;
                if (groupRef == null)
                    continue;
                // The group is looked up by qualified name in the main schema only. A group not
                // found there yields null and adds nothing.
                var group = MainSchema.AttributeGroups[groupRef.RefName] as XmlSchemaAttributeGroup;
                if (group != null)
                    WriteXmlSchemaAttributes(group.Attributes, parentNode, xpath);
            }
        }

        /// <summary>
        /// Only simple-content extensions are handled, and their attributes go under the element's
        /// node. Restrictions and complex content add nothing.
        /// </summary>
        private void WriteXmlContentModel(XmlSchemaContentModel xmlSchemaContentModel, SmartObjectXmlServicePropertySchemaProperty parentnode, string xpath)
        {
            var model = xmlSchemaContentModel.Content as XmlSchemaSimpleContentExtension;
            if (model != null)
            {
                var simpleType = model;
                WriteXmlSchemaAttributes(simpleType.Attributes, parentnode, xpath);
            }
        }

        /// <summary>
        /// Elements are written in append mode, and sequences are walked item by item in order, so
        /// the tree follows document order. Any other particle, such as a choice, all or group ref,
        /// is only reported on the console and adds nothing to the tree.
        /// </summary>
        private void WriteXmlSchemaParticle(XmlSchemaParticle particle, SmartObjectXmlServicePropertySchemaProperty parentnode, string xpath)
        {
            {
                var s = particle as XmlSchemaElement;
                if (s != null)
                {
                    WriteXmlSchemaElement(s, parentnode, xpath, -1, false);
                    return;
                }
            }

            {
                var sequence = particle as XmlSchemaSequence;
                if (sequence != null)
                {
                    foreach (object part in sequence.Items)
                    {
                        var p = (XmlSchemaParticle)part;
                        WriteXmlSchemaParticle(p, parentnode, xpath);
                    }
                    return;
                }
            }
            Console.WriteLine("Not Implemented for this type: {0}", particle);
        }

        /// <summary>
        /// Dispose(false) leaves the property tree alone, since during finalization its objects may
        /// already be finalized, and only drops references.
        /// </summary>
        ~SmartObjectXmlServicePropertySchemaHelper()
        {
            Dispose(false);
            _isDisposed = true;
        }

        /// <summary>
        /// A second call returns at once. The first call disposes the tree, clears the names and
        /// suppresses finalization.
        /// </summary>
        public void Dispose()
        {
            if (_isDisposed)
                return; // Already disposed. We don't need to GC.SuppressFinalize() too.
            Dispose(true);
            GC.SuppressFinalize(this);
            _isDisposed = true;
        }

        /// <summary>
        /// With disposing true, this disposes the whole property tree and clears the name list. On
        /// both paths the fields are nulled, after which RootProperty and XmlSchemas return null.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (_rootProperty != null)
                    _rootProperty.Dispose();

                if (_referencedNames != null)
                    _referencedNames.Clear();
            }
            _rootProperty = null;
            _referencedNames = null;
            XmlSchemas = null;
        }

        public bool IsDisposed
        {
            get { return _isDisposed; }
        }
    }

    /// <summary>
    /// Typed list of child properties owned by one container property. Add stamps the container as
    /// the item's Parent, which FullName relies on. Insert and Remove leave Parent as it was.
    /// </summary>
    internal class SmartObjectXmlServicePropertySchemaPropertyCollection : CollectionBase
    {
        readonly SmartObjectXmlServicePropertySchemaProperty _container;

        public SmartObjectXmlServicePropertySchemaPropertyCollection(SmartObjectXmlServicePropertySchemaProperty container)
        {
            _container = container;
        }
        public void Add(SmartObjectXmlServicePropertySchemaProperty item)
        {
            item.Parent = _container;
            List.Add(item);
        }
        public void Remove(SmartObjectXmlServicePropertySchemaProperty item)
        {
            List.Remove(item);
        }
        public int IndexOf(SmartObjectXmlServicePropertySchemaProperty item)
        {
            return List.IndexOf(item);
        }
        public void Insert(int index, SmartObjectXmlServicePropertySchemaProperty item)
        {
            List.Insert(index, item);
        }
        public SmartObjectXmlServicePropertySchemaProperty this[int i]
        {
            get { return (SmartObjectXmlServicePropertySchemaProperty)List[i]; }
        }

        /// <summary>
        /// Returns the first child whose Name equals name, case-sensitively, or null when none
        /// does.
        /// </summary>
        public SmartObjectXmlServicePropertySchemaProperty this[String name]
        {
            get
            {
                foreach (SmartObjectXmlServicePropertySchemaProperty prop in List)
                {
                    if (prop.Name == name)
                        return prop;
                }
                return null;
            }
        }
    }

    /// <summary>
    /// One node of the property tree, holding a name, an XPath, its children in Items and a link to
    /// the Parent set when it is added.
    /// </summary>
    internal class SmartObjectXmlServicePropertySchemaProperty : IDisposable
    {
        private bool _isDisposed;

        /// <summary>
        /// Default Constructor
        /// </summary>
        public SmartObjectXmlServicePropertySchemaProperty()
        {
            // Items gets this instance as its container, so children added through Add point back
            // here.
            Items = new SmartObjectXmlServicePropertySchemaPropertyCollection(this);
        }
        /// <summary>
        /// Convenience Constructor
        /// </summary>
        /// <param name="name">Property Name</param>
        /// <param name="xpath">Xpath</param>
        public SmartObjectXmlServicePropertySchemaProperty(string name, string xpath)
            : this()
        {
            Name = name;
            Xpath = xpath;
        }

        public string Name { get; set; }
        public string Xpath { get; set; }
        public SmartObjectXmlServicePropertySchemaPropertyCollection Items { get; set; }

        public SmartObjectXmlServicePropertySchemaProperty Parent { get; internal set; }
        public bool HasChild { get { return Items.Count > 0; } }

        /// <summary>
        /// Example: root "Orders" with child "Order" holding "Id" gives "Orders Order Id" here and
        /// "Orders_Order_Id" from FullSystemName.
        /// </summary>
        public string FullName { get { return BuildFullName(this, " "); } }

        public string FullSystemName { get { return BuildFullName(this, "_"); } }

        /// <summary>
        /// Build a full name for this custom property, including parent prefixes
        /// </summary>
        /// <param name="item">Property Item</param>
        /// <param name="seperator">The Prefix Character to use between property and parents</param>
        /// <returns></returns>
        private static string BuildFullName(SmartObjectXmlServicePropertySchemaProperty item, string seperator)
        {
            string fullName = string.Empty;

            if (item.Parent != null)
                fullName += BuildFullName(item.Parent, seperator);

            if (!string.IsNullOrEmpty(fullName))
                fullName += seperator;

            fullName += item.Name;

            return fullName;
        }

        /// <summary>
        /// As in the helper, the finalizer leaves children alone and only drops references.
        /// </summary>
        ~SmartObjectXmlServicePropertySchemaProperty()
        {
            Dispose(false);
            _isDisposed = true;
        }

        public void Dispose()
        {
            if (_isDisposed)
                return; // Already disposed. We don't need to GC.SuppressFinalize() too.
            Dispose(true);
            GC.SuppressFinalize(this);
            _isDisposed = true;
        }

        /// <summary>
        /// With disposing true, each child is disposed, recursing down the tree, before Items is
        /// cleared. On both paths the name, path, children and parent link are nulled.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (Items != null)
                {
                    foreach (SmartObjectXmlServicePropertySchemaProperty item in Items)
                        item.Dispose();
                    Items.Clear();
                }
            }
            Name = null;
            Xpath = null;
            Items = null;
            Name = null;
            Xpath = null;
            Parent = null;
        }

        public bool IsDisposed
        {
            get { return _isDisposed; }
        }
    }

}
