/*
 * Holds a SmartObject's lookup: one list-type method, the key properties to match in that method's
 * list, and the display properties returned after a match. The owning SmartObjectDefinition is set
 * as Container at construction, and all checks and name lookups run against it. Assigning Method
 * checks that the method belongs to that object and is a list, and adds LookUp to the object's
 * Types. OnSave and OnLoad store the method name and small XML fragments of property names, then
 * resolve them against the container's Methods and Properties, so the container must already hold
 * them when loading. ReadXml and WriteXml handle a lookup element with method, key and display
 * children.
 */
namespace SourceCode.SmartObjects.Authoring
{
    using System;
    using SourceCode.Framework;
    using System.Xml;
    using System.Xml.XPath;
    using System.IO;
    using System.Text;
    using SourceCode.SmartObjects.Authoring.Properties;

    /// <summary>
    /// Defines the Lookup Method, keyProps and dispProps
    /// of the SmartObject
    /// </summary>
    public class LookupDefinition : PersistableContainerObjectXmlTextSerializable
    {
        #region Fields
        /// <summary>
        /// Stays null until a method is assigned; while null, OnSave writes no lookup data and
        /// WriteXml writes an empty lookup element.
        /// </summary>
        private SmartMethodDefinition _method;

        /// <summary>
        /// Created lazily by LookupKeyProperties and bound to the container; null means it was
        /// never requested, and OnSave then skips keyprops.
        /// </summary>
        private SmartPropertyDefinitionCollection _lookupKeyProperties;

        /// <summary>
        /// Created lazily by LookupDisplayProperties in the same way; null or empty means OnSave
        /// writes no dispprops.
        /// </summary>
        private SmartPropertyDefinitionCollection _lookupDisplayProperties;
        #endregion Fields

        #region Constructors
        /// <summary>
        /// Container is set here, before anything reads it, because the Method setter and both lazy
        /// collections cast it to SmartObjectDefinition.
        /// </summary>
        internal LookupDefinition(SmartObjectDefinition smartObject)
        {
            this.IsPublicCreatable = false;
            this.Container = smartObject;
            this._method = null;
        }

        #endregion Constructors

        #region Properties

        /// <summary>
        /// Gets or sets the <see cref="SmartMethodDefinition"/> 
        /// assigned for the Method to be used for populating LookupKeyProperties
        /// and getting LookupDisplayProperties after a match in Keys
        /// <seealso cref="SourceCode.SmartObjects.Authoring.SmartMethodDefinition"/>
        /// </summary>
        /// <value>The method.</value>
        public SmartMethodDefinition Method
        {
            get { return this._method; }
            set
            {
                // A null value skips every check and clears the method; the property collections
                // are left as they are.
                if(value != null)
                {
                    // Compares by reference with the container; if the container is not a
                    // SmartObjectDefinition the cast gives null, so only a method whose
                    // SmartObjectDefinition is also null gets through.
                    if(value.SmartObjectDefinition != (this.Container as SmartObjectDefinition))
                        throw new Exception(string.Format(Resources.ErrorSmartMethodDefinitionNotInContext, value.Metadata.DisplayName));
                    // Only list methods are accepted; any other type throws before the field
                    // changes.
                    if(value.Type != MethodDefinitionType.list)
                        throw new Exception(string.Format(Resources.ErrorLookupTypeList, value.Metadata.DisplayName));
                    // The Contains check keeps LookUp from being added twice when Method is
                    // assigned again.
                    SmartObjectDefinition obj = (this.Container as SmartObjectDefinition);
                    if(obj != null && !obj.Types.Contains(SmartObjectDefinitionType.LookUp))
                        obj.Types.Add(SmartObjectDefinitionType.LookUp);
                }
                this.OnNotifyPropertyChanged<SmartMethodDefinition>("Method", ref this._method, value, true);
            }
        }

        /// <summary>
        /// Gets the <see cref="SourceCode.SmartObjects.Authoring.SmartPropertyDefinitionCollection"/>
        /// which are to be matched in the list for a certain key
        /// <seealso cref="SourceCode.SmartObjects.Authoring.SmartPropertyDefinitionCollection"/>
        /// </summary>
        /// <value>The lookup key properties.</value>
        public SmartPropertyDefinitionCollection LookupKeyProperties
        {
            get
            {
                // Built on first access, so reading the property is enough to create an empty
                // collection.
                if(this._lookupKeyProperties == null)
                    this._lookupKeyProperties = new SmartPropertyDefinitionCollection(this.Container as SmartObjectDefinition);
                return this._lookupKeyProperties;
            }
        }

        /// <summary>
        /// Gets the <see cref="SourceCode.SmartObjects.Authoring.SmartPropertyDefinitionCollection"/>
        /// which are to be return after match on key properties
        /// <seealso cref="SourceCode.SmartObjects.Authoring.SmartPropertyDefinitionCollection"/>
        /// </summary>
        /// <value>The lookup display properties.</value>
        public SmartPropertyDefinitionCollection LookupDisplayProperties
        {
            get
            {
                if(this._lookupDisplayProperties == null)
                    this._lookupDisplayProperties = new SmartPropertyDefinitionCollection(this.Container as SmartObjectDefinition);
                return this._lookupDisplayProperties;
            }
        }
        #endregion Properties

        #region Protected Members
        /// <summary>
        /// Writes the method by name and each property set as a fragment such as
        /// &lt;keyprops&gt;&lt;property name="Id" /&gt;&lt;/keyprops&gt;. Nothing for the lookup is
        /// written when Method is null, even if the collections hold items.
        /// </summary>
        protected override void OnSave(ISerializationInfo content)
        {
            base.OnSave(content);
            // Save only, when Method is not NULL
            if(this._method != null)
            {
                //MethodName which will be used for restoration.
                if(!string.IsNullOrEmpty(this._method.Name))
                    content.SetProperty("MethodName", this._method.Name);
                //SmartPropertyDefinitionCollection Keyprops
                if(this._lookupKeyProperties != null && this._lookupKeyProperties.Count > 0)
                    content.SetProperty("keyprops", this.GetReferenceProperties("keyprops"));
                //SmartPropertyDefinitionCollection _dispprops
                if(this._lookupDisplayProperties != null && this._lookupDisplayProperties.Count > 0)
                    content.SetProperty("dispprops", this.GetReferenceProperties("dispprops"));
            }
            // Clears the modified flag so the object reads as unchanged once persisted.
            this.SetModified(false);
        }

        /// <summary>
        /// Everything is restored by name against the container, so a saved method or property name
        /// that no longer exists gives index -1 and is dropped without error.
        /// </summary>
        protected override void OnLoad(ISerializationInfo content)
        {
            base.OnLoad(content);
            if(content.HasProperty("MethodName"))
            {
                // Without a SmartObjectDefinition container only the base data is restored.
                SmartObjectDefinition smartObject = this.Container as SmartObjectDefinition;
                if(smartObject != null)
                {
                    if(content.HasProperty("MethodName"))
                    {
                        // Locate after smart object has been loaded
                        int index = smartObject.Methods.GetIndexByName(content.GetPropertyAsString("MethodName"));
                        // Goes through the Method setter, so the context and list checks run again
                        // and a non-list method throws here.
                        if(index != -1)
                            this.Method = smartObject.Methods[index];
                    }

                    // Set LookupProperties only when Method assigned.
                    if(this._method != null)
                    {
                        // Saved keyprops and dispprops are used only if the method name resolved;
                        // otherwise they are ignored.
                        if(content.HasProperty("keyprops"))
                        {
                            foreach(XPathNavigator node in this.GetNodes("keyprops", content.GetPropertyAsString("keyprops")))
                            {
                                // Each property element's name attribute is matched with
                                // GetIndexByName on the container's Properties.
                                int itemIndex = smartObject.Properties.GetIndexByName(node.GetAttribute("name", string.Empty));
                                if(itemIndex != -1)
                                    this.LookupKeyProperties.Add(smartObject.Properties[itemIndex].Clone<SmartPropertyDefinition>());
                            }
                        }
                        if(content.HasProperty("dispprops"))
                        {
                            foreach(XPathNavigator node in this.GetNodes("dispprops", content.GetPropertyAsString("dispprops")))
                            {
                                int itemIndex = smartObject.Properties.GetIndexByName(node.GetAttribute("name", string.Empty));
                                if(itemIndex != -1)
                                    this.LookupDisplayProperties.Add(smartObject.Properties[itemIndex].Clone<SmartPropertyDefinition>());
                            }
                        }
                    }
                }
            }
            this.SetModified(false);
        }
        #endregion Protected Members

        #region LookupDefinition Xml-Db functions

        /// <summary>
        /// Builds the fragment that GetNodes later parses. For "dispprops" with properties Name and
        /// Title the result is &lt;dispprops&gt;&lt;property name="Name" /&gt;&lt;property
        /// name="Title" /&gt;&lt;/dispprops&gt;. An empty collection gives an empty string, and any
        /// name other than keyprops selects the display collection.
        /// </summary>
        private string GetReferenceProperties(string propsName)
        {
            SmartPropertyDefinitionCollection p = null;
            if(propsName == "keyprops" && this.LookupKeyProperties.Count == 0)
                return string.Empty;
            else
                if(propsName == "keyprops")
                    p = this.LookupKeyProperties;
                else if(propsName == "dispprops" && this.LookupDisplayProperties.Count == 0)
                    return string.Empty;
                else
                    p = this.LookupDisplayProperties;

            StringBuilder sb = new StringBuilder();
            sb.Append("<" + propsName + ">");
            foreach(SmartPropertyDefinition item in p)
            {
                sb.Append("<property name=\"");
                sb.Append(item.Name);
                sb.Append("\" />");
            }
            sb.Append("</" + propsName + ">");
            return sb.ToString();
        }

        /// <summary>
        /// Selects property elements under a root named nodeName, matching the shape
        /// GetReferenceProperties writes; a fragment with another root selects nothing.
        /// </summary>
        private XPathNodeIterator GetNodes(string nodeName, string xml)
        {
            XPathDocument doc = new XPathDocument(XmlReader.Create(new StringReader(xml)));
            return doc.CreateNavigator().Select(nodeName + "/property");
        }
        #endregion LookupDefinition Xml-Db functions

        #region Protected Methods (Dispose)
        /// <summary>
        /// Releases unmanaged and - optionally - managed resources.
        /// </summary>
        /// <param name="disposing"><see langword="true"/> to release both managed and unmanaged resources; <see langword="false"/> to release only unmanaged resources.</param>
        protected override void Dispose(bool disposing)
        {
            // Returning on IsDisposed keeps a repeated call from disposing the fields a second
            // time.
            if(this.IsDisposed)
                return;
            //if disposing true release both managed and unmanaged resources
            if(disposing)
            {
                if(this._method != null)
                    this._method.Dispose();
                if(this._lookupKeyProperties != null)
                    this._lookupKeyProperties.Dispose();
                if(this._lookupDisplayProperties != null)
                    this._lookupDisplayProperties.Dispose();
            }
            // Fields are cleared on both paths; touching the lazy collections afterwards would
            // create new empty ones.
            this._method = null;
            this._lookupKeyProperties = null;
            this._lookupDisplayProperties = null;

            base.Dispose(disposing);
        }
        #endregion Protected Methods

        #region PersistableObjectXmlTextSerializable members

        /// <summary>
        /// Compares GetType exactly, so a type derived from SmartObjectDefinition is rejected as
        /// well.
        /// </summary>
        public override void ReadXml(XmlTextReader reader)
        {
            if(this.Container.GetType() != typeof(SmartObjectDefinition))
                throw new Exception(Resources.ErrorLookupContainer);
            SmartObjectDefinition parent = (SmartObjectDefinition)this.Container;

            if(reader.IsStartElement("lookup"))
            {
                reader.ReadStartElement("lookup");
                // Read method element
                if(reader.IsStartElement("method"))
                {
                    // The method is looked up in the parent by name, and its Type is overwritten
                    // from the type attribute before assignment, so the setter's list check sees
                    // the type written in the XML.
                    SmartMethodDefinition m = parent.Methods[reader.GetAttribute("name")];
                    m.Type = (MethodDefinitionType)Enum.Parse(typeof(MethodDefinitionType), reader.GetAttribute("type"), true);
                    this.Method = m;
                    reader.Skip();
                }
                if(reader.IsStartElement("key"))
                {
                    reader.ReadStartElement("key");
                    if(!reader.IsEmptyElement)
                    {
                        if(reader.IsStartElement("properties"))
                        {
                            reader.ReadStartElement("properties");
                            // Key properties here are new SmartPropertyDefinition objects carrying
                            // only the name, not entries from the parent's Properties.
                            while(reader.IsStartElement("property"))
                            {
                                SmartPropertyDefinition pd = new SmartPropertyDefinition();
                                pd.Name = reader.GetAttribute("name");
                                this.LookupKeyProperties.Add(pd);
                                reader.Skip();
                            }
                            reader.ReadEndElement();
                        }
                    }
                    else
                        reader.Skip();
                    reader.ReadEndElement();

                    // The display element is only looked for after a key element has been read.
                    if(reader.IsStartElement("display"))
                    {
                        reader.ReadStartElement("display");
                        if(reader.IsStartElement("properties"))
                        {
                            // An empty <properties/> has no end tag, so IsEmptyElement is taken
                            // before ReadStartElement moves past it and decides whether
                            // ReadEndElement is called.
                            bool emptyDisplayProperties = reader.IsEmptyElement;
                            reader.ReadStartElement("properties");
                            while(reader.IsStartElement("property"))
                            {
                                SmartPropertyDefinition pd = new SmartPropertyDefinition();
                                pd.Name = reader.GetAttribute("name");
                                this.LookupDisplayProperties.Add(pd);
                                reader.Skip();
                            }
                            if(!emptyDisplayProperties)
                                reader.ReadEndElement();
                        }
                        reader.ReadEndElement();
                    }
                }
                // Closes the lookup element; ReadXml expects a lookup start element that is not
                // empty.
                reader.ReadEndElement();
            }
        }

        /// <summary>
        /// When Method is null only an empty lookup element is written; otherwise method, key and
        /// display are all written, with an empty properties element when a collection has no
        /// items.
        /// </summary>
        public override void WriteXml(XmlTextWriter writer)
        {
            writer.WriteStartElement("lookup");

            if(this.Method != null)
            {
                writer.WriteStartElement("method");
                writer.WriteAttributeString("name", this.Method.Name);
                // Written lower-case; ReadXml parses it with ignoreCase set.
                writer.WriteAttributeString("type", this.Method.Type.ToString().ToLowerInvariant());
                writer.WriteEndElement();

                writer.WriteStartElement("key");
                writer.WriteStartElement("properties");
                foreach(SmartPropertyDefinition item in this.LookupKeyProperties)
                {
                    writer.WriteStartElement("property");
                    writer.WriteAttributeString("name", item.Name);
                    writer.WriteEndElement();
                }
                writer.WriteEndElement();
                writer.WriteEndElement();

                writer.WriteStartElement("display");

                writer.WriteStartElement("properties");
                foreach(SmartPropertyDefinition item in this.LookupDisplayProperties)
                {
                    writer.WriteStartElement("property");
                    writer.WriteAttributeString("name", item.Name);
                    writer.WriteEndElement();
                }
                writer.WriteEndElement();
                writer.WriteEndElement();
            }

            writer.WriteEndElement();
        }
        #endregion PersistableObjectXmlTextSerializable members
    }
}
