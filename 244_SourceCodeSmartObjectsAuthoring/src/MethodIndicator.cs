/*
 * Holds one indicator of an ExtendObjectMethod. An indicator has a kind (required, input, return
 * or parameters), a list of the owning ExtendObject's properties, a list of ExtendPropertyType
 * values and, for parameters, a class name. OnSave/OnLoad store the property names and extend type
 * names as small XML strings: GetReferenceNames builds them and SetReferenceProperties parses
 * them. ReadXml/WriteXml instead map each kind to its own element: validation/requiredproperties,
 * input, return or parameters. MethodIndicatorCollection reads indicators one after another until
 * it reaches methoddata, and writes them back in list order. PropertyExtendType and its collection
 * carry only base data, and their XML methods throw.
 */
#pragma warning disable 1591 // Disables missing XML comment warnings, remove to enable.

#region Namespaces

using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using System.Xml;
using System.Xml.XPath;

using SourceCode.Framework;
using SourceCode.Xml;

#endregion

namespace SourceCode.SmartObjects.Authoring
{
    /// <summary>
    /// IndicatorType decides which element this indicator is written as and which of its fields
    /// that element carries.
    /// </summary>
    public class MethodIndicator: PersistableContainerObjectXmlTextSerializable
    {
        private string _class;
        /// <summary>
        /// Resolved property objects, filled by BuildMethodIndicator from XML or set through
        /// Properties.
        /// </summary>
        private List<ExtendObjectProperty> _properties;
        private List<ExtendPropertyType> _extendTypes;
        private MethodIndicatorType _indicatorType;
        /// <summary>
        /// Names restored by SetReferenceProperties during OnLoad; PropNames holds names only and
        /// is not turned into _properties there.
        /// </summary>
        private  List<string> _extendTypeNames;
        private List<string> _propNames;

        #region Construction

        internal MethodIndicator()
        {
            // Marks the type as not publicly creatable; instances are made inside the library, as
            // in MethodIndicatorCollection.ReadXml.
            IsPublicCreatable = false;
            _class = string.Empty;
            ExtendObject extobj = null;

            if (Container is ExtendObjectMethod)
            {
                extobj = ((ExtendObjectMethod)Container).ExtendObject;
            }
            if (extobj != null && PropNames.Count > 0)
            {
                foreach (string name in PropNames)
                {
                    int index = extobj.Properties.GetIndexByName(name);
                    if (index != -1)
                    {
                        ExtendObjectProperty prop = ExtendObjectMethod.ExtendObject.Properties[index];

                        Properties.Add(prop);
                    }
                }
            }
        }

        /// <summary>
        /// Returns at once if already disposed, so repeated calls do nothing. The lists are emptied
        /// only when disposing is true, but every field is nulled in both cases before the base
        /// runs.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (IsDisposed)
            {
                return;
            }

            if (disposing)
            {
                if (_properties != null)
                {
                    _properties.Clear();
                }
                if (_extendTypes != null)
                {
                    _extendTypes.Clear();
                }
                if (_extendTypeNames != null)
                {
                    _extendTypeNames.Clear();
                }
                if (_propNames != null)
                {
                    _propNames.Clear();
                }
            }
            _properties = null;
            _extendTypes = null;
            _extendTypeNames = null;
            _propNames = null;
            _class = null;

            base.Dispose(disposing);
        }

        #endregion

        #region PersistableContainerObjectMethodIndicator Members

        /// <summary>
        /// Created on first read, so the getter never returns null; OnSave checks the field
        /// instead, so an unused list is not created.
        /// </summary>
        public List<ExtendObjectProperty> Properties
        {
            get { return (_properties == null) ? (_properties = new List<ExtendObjectProperty>()) : (_properties); }
            internal set
            {
                OnNotifyPropertyChanged("Properties", ref _properties, value);
            }
        }

        public List<ExtendPropertyType> ExtendTypes
        {
            get
            {
                if (_extendTypes == null)
                {
                    _extendTypes = new List<ExtendPropertyType>();
                }
                return _extendTypes;
            }
            internal set
            {
                OnNotifyPropertyChanged("ExtendTypes", ref _extendTypes, value);
            }
        }

        public MethodIndicatorType IndicatorType
        {
            get { return this._indicatorType; }
            internal set
            {
                OnNotifyPropertyChanged("IndicatorType", ref this._indicatorType, value);
            }
        }

        public string Class
        {
            get { return _class; }
            set
            {
                OnNotifyPropertyChanged("Class", ref _class, value);
            }

        }

        /// <summary>
        /// Null when the container is not an ExtendObjectMethod.
        /// </summary>
        public ExtendObjectMethod ExtendObjectMethod
        {
            get { return Container as ExtendObjectMethod; }
        }

        internal List<string> ExtendTypeNames
        {
            get
            {
                if (_extendTypeNames == null)
                {
                    _extendTypeNames = new List<string>();
                }
                return _extendTypeNames;
            }
        }

        internal List<string> PropNames
        {
            get
            {
                if (_propNames == null)
                {
                    _propNames = new List<string>();
                }
                return _propNames;
            }
        }

        #endregion

        #region IPersistableObject Members

        /// <summary>
        /// The sibling list this object belongs to: the owning method's Indicators, or null when
        /// there is no such owner.
        /// </summary>
        protected override IEnumerable ContainedList
        {
            get
            {
                if (ExtendObjectMethod != null)
                {
                    return ExtendObjectMethod.Indicators;
                }
                else
                {
                    return null;
                }
            }
        }

        /// <summary>
        /// IndicatorType is always stored; property names, extend type names and Class are stored
        /// only when present. The two lists go in as XML strings from GetReferenceNames, under the
        /// keys PropNames and ExtentTypeNames, which OnLoad reads back under the same keys.
        /// </summary>
        protected override void OnSave(ISerializationInfo content)
        {
            base.OnSave(content);

            content.SetProperty("IndicatorType", this.IndicatorType);
            if (_properties != null && _properties.Count > 0)
            {
                content.SetProperty("PropNames", GetReferenceNames("Property"));
            }
            if (_extendTypes != null && _extendTypes.Count > 0)
            {
                content.SetProperty("ExtentTypeNames", GetReferenceNames("ExtendType"));
            }
            if (!string.IsNullOrEmpty(_class))
            {
                content.SetProperty("Class", _class);
            }

            // Clears the modified flag once everything is written.
            SetModified(false);
        }

        /// <summary>
        /// Restores names into PropNames and ExtendTypeNames, and also parses the type names into
        /// ExtendTypes. Property objects are not looked up here, so Properties stays as it was.
        /// </summary>
        protected override void OnLoad(ISerializationInfo content)
        {
            base.OnLoad(content);

            if (content.HasProperty("PropNames"))
            {
                SetReferenceProperties(content.GetPropertyAsString("PropNames"), "Property");
            }
            if (content.HasProperty("ExtentTypeNames"))
            {
                SetReferenceProperties(content.GetPropertyAsString("ExtentTypeNames"), "ExtendType");
            }
            if (content.HasProperty("IndicatorType"))
            {
                IndicatorType = (MethodIndicatorType)content.GetPropertyAsEnum("IndicatorType", typeof(MethodIndicatorType));
            }
            if (content.HasProperty("Class"))
            {
                Class = content.GetPropertyAsString("Class");
            }

            // Clears the modified flag after the setter calls above.
            SetModified(false);
        }

        /// <summary>
        /// Builds the fragment for one list; typeName is "Property" or "ExtendType", and any other
        /// value yields an empty string. For properties named Id and Title the result is
        /// &lt;propnames&gt;&lt;propname name="Id"/&gt;&lt;propname
        /// name="Title"/&gt;&lt;/propnames&gt;. An empty list returns string.Empty.
        /// </summary>
        private string GetReferenceNames(string typeName)
        {
            StringBuilder sb = new StringBuilder();

            if (typeName == "Property")
            {
                if (this.Properties.Count > 0)
                {
                    sb.Append("<propnames>");
                    foreach (ExtendObjectProperty prop in this.Properties)
                    {
                        sb.Append("<propname name=\"");
                        sb.Append(prop.Name);
                        sb.Append("\"/>");
                    }
                    sb.Append("</propnames>");

                }
                else
                {
                    return string.Empty;
                }
            }
            else if (typeName == "ExtendType")
            {
                if (this.ExtendTypes.Count > 0)
                {
                    sb.Append("<extendtypenames>");
                    foreach (ExtendPropertyType eproptype in ExtendTypes)
                    {
                        sb.Append("<extendtypename name=\"");
                        // Enum names are lower-cased here; SetReferenceProperties parses them with
                        // ignoreCase, so they come back as the same values.
                        sb.Append(eproptype.ToString().ToLowerInvariant());
                        sb.Append("\"/>");
                    }
                    sb.Append("</extendtypenames>");

                }
                else
                {
                    return string.Empty;
                }
            }

            return sb.ToString();
        }

        /// <summary>
        /// Parses a fragment made by GetReferenceNames, and null or empty input does nothing. Names
        /// are appended to the existing lists, so loading the same fragment twice adds each name
        /// twice.
        /// </summary>
        private void SetReferenceProperties(string value, string name)
        {
            if (!string.IsNullOrEmpty(value))
            {
                using (XmlReader rdr = XmlExtensions.CreateXmlReader(value, true))
                {
                    XPathDocument doc = new XPathDocument(rdr);

                    if (name == "Property")
                    {
                        foreach (XPathNavigator nav in doc.CreateNavigator().Select("propnames/propname"))
                        {
                            PropNames.Add(nav.GetAttribute("name", string.Empty));
                        }
                    }
                    else if (name == "ExtendType")
                    {
                        foreach (XPathNavigator nav in doc.CreateNavigator().Select("extendtypenames/extendtypename"))
                        {
                            ExtendTypeNames.Add(nav.GetAttribute("name", string.Empty));
                            // Enum.Parse throws ArgumentException if the stored name matches no
                            // ExtendPropertyType value.
                            ExtendPropertyType eproptype = (ExtendPropertyType)Enum.Parse(typeof(ExtendPropertyType), nav.GetAttribute("name", string.Empty), true);
                            ExtendTypes.Add(eproptype);
                        }
                    }
                }
            }

        }

        /// <summary>
        /// Sets IndicatorType from the element the reader is on. A non-empty branch reads the start
        /// tag and the child lists, and the final ReadEndElement closes that element. For
        /// validation, the inner requiredproperties end tag is read inside its branch and the outer
        /// validation end tag by that final call. Empty elements and parameters are skipped whole
        /// and return early, so the final call is not reached.
        /// </summary>
        public override void ReadXml(XmlTextReader reader)
        {
            if (reader.IsStartElement("validation"))
            {
                if (!reader.IsEmptyElement)
                {
                    reader.ReadStartElement("validation");
                    if (reader.IsStartElement("requiredproperties"))
                    {
                        if (!reader.IsEmptyElement)
                        {
                            reader.ReadStartElement("requiredproperties");
                            this.IndicatorType = MethodIndicatorType.Requireds;
                            BuildMethodIndicator(reader);
                            reader.ReadEndElement();
                        }
                        else
                        {
                            reader.Skip();
                            return;
                        }
                    }
                }
                else
                {
                    reader.Skip();
                    return;
                }
            }
            if (reader.IsStartElement("parameters"))
            {
                this.IndicatorType = MethodIndicatorType.Parameters;
                // Only the class attribute is kept; the element and its content are skipped.
                this.Class = reader.GetAttribute("class");
                reader.Skip();
                return;
            }
            if (reader.IsStartElement("input"))
            {
                if (!reader.IsEmptyElement)
                {
                    reader.ReadStartElement("input");
                    this.IndicatorType = MethodIndicatorType.Inputs;
                    BuildMethodIndicator(reader);

                }
                else
                {
                    reader.Skip();
                    return;
                }
            }
            if (reader.IsStartElement("return"))
            {
                if (!reader.IsEmptyElement)
                {
                    reader.ReadStartElement("return");
                    this.IndicatorType = MethodIndicatorType.Returns;
                    BuildMethodIndicator(reader);
                }
                else
                {
                    reader.Skip();
                    return;
                }
            }
            // Closes validation, input or return, whichever start tag was consumed above.
            reader.ReadEndElement();
        }

        /// <summary>
        /// Mirrors ReadXml: each kind gets its own element, and Parameters carries only a class
        /// attribute. A value outside these four writes nothing.
        /// </summary>
        public override void WriteXml(XmlTextWriter writer)
        {
            switch (IndicatorType)
            {
                case MethodIndicatorType.Requireds:
                    writer.WriteStartElement("validation");
                    writer.WriteStartElement("requiredproperties");
                    WriteMethodIndicator(writer);
                    writer.WriteEndElement();
                    writer.WriteEndElement();
                    break;
                case MethodIndicatorType.Inputs:
                    writer.WriteStartElement("input");
                    WriteMethodIndicator(writer);
                    writer.WriteEndElement();
                    break;
                case MethodIndicatorType.Returns:
                    writer.WriteStartElement("return");
                    WriteMethodIndicator(writer);
                    writer.WriteEndElement();
                    break;
                case MethodIndicatorType.Parameters:
                    writer.WriteStartElement("parameters");
                    writer.WriteAttributeString("class", this.Class);
                    writer.WriteEndElement();
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Reads an optional properties list and then an optional extendtypes list, in that order
        /// only. Each child is consumed with Skip, so the loop moves on even when a name is not
        /// used.
        /// </summary>
        private void BuildMethodIndicator(XmlTextReader reader)
        {
            ExtendObject extendObj = null;
            if (Container is ExtendObjectMethod)
            {
                extendObj = ((ExtendObjectMethod)Container).ExtendObject;
            }
            if (reader.IsStartElement("properties"))
            {
                if (!reader.IsEmptyElement)
                {
                    reader.ReadStartElement("properties");

                    while (reader.IsStartElement("property"))
                    {
                        // Names are looked up in the owning ExtendObject's properties; a name not
                        // found there (index -1) is dropped.
                        int idx = extendObj.Properties.GetIndexByName(reader.GetAttribute("name"));
                        if (idx != -1)
                        {
                            Properties.Add(extendObj.Properties[idx]);
                        }
                        reader.Skip();
                    }

                    reader.ReadEndElement();
                }
                else
                {
                    reader.Skip();
                }
            }
            if (reader.IsStartElement("extendtypes"))
            {
                if (!reader.IsEmptyElement)
                {
                    reader.ReadStartElement("extendtypes");

                    while (reader.IsStartElement("extendtype"))
                    {
                        // Parsed case-insensitively, matching the lower-case names
                        // WriteMethodIndicator writes; an unknown name throws ArgumentException.
                        ExtendPropertyType eproptype = (ExtendPropertyType)Enum.Parse(typeof(ExtendPropertyType), reader.GetAttribute("name"), true);
                        ExtendTypes.Add(eproptype);
                        reader.Skip();
                    }

                    reader.ReadEndElement();
                }
                else
                {
                    reader.Skip();
                }
            }
        }
        /// <summary>
        /// Always writes both list elements, even when a list is empty (as &lt;properties /&gt;);
        /// BuildMethodIndicator skips such empty elements.
        /// </summary>
        private void WriteMethodIndicator(XmlTextWriter writer)
        {
            writer.WriteStartElement("properties");
            foreach (ExtendObjectProperty prop in Properties)
            {
                writer.WriteStartElement("property");
                writer.WriteAttributeString("name", prop.Name);
                writer.WriteEndElement();
            }
            writer.WriteEndElement();

            writer.WriteStartElement("extendtypes");
            foreach (ExtendPropertyType eproptype in ExtendTypes)
            {
                writer.WriteStartElement("extendtype");
                writer.WriteAttributeString("name", eproptype.ToString().ToLowerInvariant());
                writer.WriteEndElement();
            }
            writer.WriteEndElement();
        }

        #endregion
    }

    /// <summary>
    /// Indicators of one ExtendObjectMethod, written in list order.
    /// </summary>
    public class MethodIndicatorCollection : ReadOnlyPersistableObjectCollectionBaseXmlTextSerializable<ExtendObjectMethod, MethodIndicator>
    {
        #region IPersistableObjectCollection Members

        internal MethodIndicatorCollection(ExtendObjectMethod extendObjectMethod)
            : base(extendObjectMethod)
        {
        }

        internal int Add(MethodIndicator methodIndicator)
        {
            return base.Add(methodIndicator);
        }

        internal int GetIndexByName(string name)
        {
            return GetItemIndexByName(name);
        }

        /// <summary>
        /// Reads indicators until the reader sits on a methoddata node, which it leaves for the
        /// caller to consume. Each indicator is added before its ReadXml runs; BuildMethodIndicator
        /// then reads Container to find the ExtendObject.
        /// </summary>
        public override void ReadXml(XmlTextReader reader)
        {
            if (!reader.IsEmptyElement)
            {
                while (reader.Name != "methoddata")
                {
                    MethodIndicator methodIndicator = new MethodIndicator();
                    base.Add(methodIndicator);
                    methodIndicator.ReadXml(reader);
                    // IsStartElement moves the reader past whitespace to the next content node, so
                    // reader.Name on the next check is the next indicator element or methoddata.
                    reader.IsStartElement();
                }
            }
            else
            {
                // An empty element holds no indicators and is passed over.
                reader.Skip();
            }
        }

        public override void WriteXml(XmlTextWriter writer)
        {
            foreach (MethodIndicator methodIndicator in InnerList)
            {
                methodIndicator.WriteXml(writer);
            }
        }

        #endregion
    }


    /// <summary>
    /// Carries only base persisted data; OnSave and OnLoad add no fields of their own.
    /// </summary>
    public class PropertyExtendType : PersistableContainerObjectXmlTextSerializable
    {
        #region Construction

        internal PropertyExtendType()
        {
            IsPublicCreatable = false;
            Name = string.Empty;
        }

        #endregion

        #region PersistableContainerObjectPropertyExtendType Members

        public ExtendObject ExtendObject
        {
            get { return Container as ExtendObject; }
        }


        #endregion

        #region IPersistableObject Members


        protected override void OnSave(ISerializationInfo content)
        {
            base.OnSave(content);

            SetModified(false);
        }

        protected override void OnLoad(ISerializationInfo content)
        {
            base.OnLoad(content);

            SetModified(false);
        }


        /// <summary>
        /// Both XML methods throw, so this type is persisted only through OnSave and OnLoad.
        /// </summary>
        public override void WriteXml(XmlTextWriter writer)
        {
            throw new Exception(Properties.Resources.ErrorMethodNotImplemented);

        }
        public override void ReadXml(XmlTextReader reader)
        {
            throw new Exception(Properties.Resources.ErrorMethodNotImplemented);
        }


        #endregion
    }

    public class PropertyExtendTypeCollection : ReadOnlyPersistableObjectCollectionBaseXmlTextSerializable<ExtendObject, PropertyExtendType>
    {
        #region IPersistableObjectCollection Members

        internal PropertyExtendTypeCollection(ExtendObject extendObject)
            : base(extendObject)
        {
        }

        internal int Add(PropertyExtendType propertyExtendType)
        {
            return base.Add(propertyExtendType);
        }

        /// <summary>
        /// Finds an item by its name through GetItemIndexByName, returning its index.
        /// </summary>
        internal int GetIndexBbyName(string name)
        {
            return GetItemIndexByName(name);
        }

        public override void WriteXml(XmlTextWriter writer)
        {
            throw new Exception(Properties.Resources.ErrorMethodNotImplemented);
        }

        public override void ReadXml(XmlTextReader reader)
        {
            throw new Exception(Properties.Resources.ErrorMethodNotImplemented);
        }

        #endregion
    }

}
