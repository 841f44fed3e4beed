/*
 * Models one method of a service object for authoring: its type, metadata, validation rules,
 * parameters, and the properties of the owning service object that it takes as input and returns.
 * It persists in two forms. In the binder form, through OnLoad and OnSave, the input and return
 * property lists are flattened into small XML strings that load back only as name lists. In the
 * XML element form, through ReadXml and WriteXml, property references are resolved against the
 * owning ServiceObject's Properties. Child objects are created lazily by their getters and
 * released in Dispose, and CompareLeastFit checks whether another method covers this one's
 * definitions.
 */
namespace SourceCode.SmartObjects.Authoring
{
    #region Namespaces

    using System;
    using System.Collections.Generic;
    using System.ComponentModel.Design;
    using System.Text;
    using System.Xml;
    using System.Xml.XPath;
    using SourceCode.Xml;
    using SourceCode.SmartObjects.Authoring.Properties;
    using SourceCode.Framework;

    #endregion

    /// <summary>
    /// Service object method class derived from the <cref see="PersistableContainerObjectXmlTextSerializable"/>.
    /// This class defines the service object method structure.
    /// </summary> 
    public class ServiceObjectMethod : PersistableContainerObjectXmlTextSerializable, IMetadata
    {
        #region Private Varibles

        /// <summary>
        /// Backing value for the Inconsistent setter and for OnSave; the Inconsistent getter does
        /// not read it but computes its answer instead.
        /// </summary>
        private bool _inConsistent;
        private MethodDefinitionType _type;
        private MetaDataDefinition _metadata;
        private ServiceMethodValidation _validation;
        private ServiceObjectMethodParameterCollection _parameters;
        private ServiceObjectPropertyReferenceCollection _inputProperties;
        private ServiceObjectPropertyReferenceCollection _returnProperties;
        /// <summary>
        /// Names of input properties as plain strings, filled from binder content by
        /// SetPropertiesPersisted and from XML by ReadXml; kept apart from InputProperties, which
        /// holds resolved property objects.
        /// </summary>
        private List<string> _inPropNames;
        private List<string> _retPropNames;
        #endregion

        #region Internal Constructor

        /// <summary>
        /// Initializes a new instance of the <cref see="ServiceObjectMethod"/> class.
        /// </summary>
        internal ServiceObjectMethod()
        {
            // Marks the object as not publicly creatable;
            // ServiceObjectMethodCollection.ReadCollection builds instances through this internal
            // constructor.
            IsPublicCreatable = false;
        }

        #endregion

        #region Protected Methods

        /// <summary>
        /// Releases the unmanaged resources used by the <cref see="SourceCode.Framework.PersistableObject"/> and optionally releases the managed resources
        /// </summary>        
        /// <param name="disposing">The disposing.</param>
        protected override void Dispose(bool disposing)
        {
            // A second Dispose call returns here, so children are not disposed twice.
            if (IsDisposed)
                return;

            // Child objects are disposed only on the explicit path; the two name lists hold
            // strings and are just cleared.
            if (disposing)
            {
                if (_metadata != null)
                    _metadata.Dispose();

                if (_validation != null)
                    _validation.Dispose();

                if (_parameters != null)
                    _parameters.Dispose();

                if (_inputProperties != null)
                    _inputProperties.Dispose();

                if (_returnProperties != null)
                    _returnProperties.Dispose();

                if (_inPropNames != null)
                    _inPropNames.Clear();

                if (_retPropNames != null)
                    _retPropNames.Clear();
            }

            // Fields are dropped on both paths, so a getter called afterwards builds a fresh empty
            // child rather than returning a disposed one.
            _metadata = null;
            _validation = null;
            _parameters = null;
            _inputProperties = null;
            _returnProperties = null;
            _inPropNames = null;
            _retPropNames = null;

            base.Dispose(disposing);
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// Gets or sets the Service object method type.
        /// </summary>
        /// <value>Read Only. Value is of Type <see cref="MethodDefinitionType"/>.</value>
        public MethodDefinitionType Type
        {
            get { return _type; }
            internal set { OnNotifyPropertyChanged("Type", ref _type, value); }
        }

        /// <summary>
        /// Gets a value whether service object method is in consistent.
        /// </summary>
        /// <value>Read Only. Value is of Type <see cref="Boolean"/>.</value>
        public bool Inconsistent
        {
            get
            {
                // Computed on each read: a method with an empty display name, or with any
                // parameter whose own display name is empty, is inconsistent. A method with a
                // display name and no parameters is consistent.
                if (string.IsNullOrEmpty(DisplayName))
                    return true;

                foreach (ServiceObjectMethodParameter param in Parameters)
                {
                    if (param.Inconsistent)
                        return true;
                }
                return false;
            }

            // Stores into _inConsistent with change notification; the getter above does not
            // consult that value, so setting true does not change what Inconsistent returns.
            set { OnNotifyPropertyChanged("Inconsistent", ref _inConsistent, value); }
        }

        /// <summary>
        /// <see cref="Metadata"/>
        /// </summary>
        /// <value>Type <cref see="SourceCode.SmartObjects.Authoring.MetaDataDefinition"/></value>
        public MetaDataDefinition Metadata
        {
            // The first read builds a definition owned by this method, so this getter does not
            // return null before Dispose. Reading it, as ToString and WriteXml do, also makes
            // OnSave persist it, because OnSave tests the field.
            get { return _metadata ?? (_metadata = new MetaDataDefinition(this)); }
            internal set { OnNotifyPropertyChanged("Metadata", ref _metadata, value); }
        }

        /// <summary>
        /// Gets a list of validation context associated with the property.
        /// </summary>
        /// <value>Type <cref see="ServiceMethodValidation"/>.</value>
        public ServiceMethodValidation Validation
        {
            get { return _validation ?? (_validation = new ServiceMethodValidation(this)); }
            internal set { OnNotifyPropertyChanged("Validation", ref _validation, value, true); }
        }

        /// <summary>
        /// Gets a list of service object method parameter.
        /// </summary>
        /// <value>Type<see cref="ServiceObjectMethodParameterCollection"/>.</value>
        public ServiceObjectMethodParameterCollection Parameters
        {
            get { return _parameters ?? (_parameters = new ServiceObjectMethodParameterCollection(this)); }
            internal set { OnNotifyPropertyChanged("Parameters", ref _parameters, value, true); }
        }

        /// <summary>
        /// Gets a list of Properties the ServiceObject Method requires as Input Property reference.
        /// </summary>
        /// <value>Type<see cref="ServiceObjectPropertyReferenceCollection"/>.</value>
        public ServiceObjectPropertyReferenceCollection InputProperties
        {
            get { return _inputProperties ?? (_inputProperties = new ServiceObjectPropertyReferenceCollection(this)); }
            internal set { OnNotifyPropertyChanged("InputProperties", ref _inputProperties, value, true); }
        }

        /// <summary>
        /// Gets a list of Property names the ServiceObject Method requires through XML as Input Property reference.
        /// </summary>
        /// <value>Type<see cref="List{String}"/>.</value>
        public List<string> InPropNames
        {
            get
            {
                if (_inPropNames == null)
                    _inPropNames = new List<string>();

                return _inPropNames;
            }
            // Unlike the other list setters this one is public, so callers may replace the whole
            // list; a null value is replaced by a new empty list on the next read.
            set { OnNotifyPropertyChanged("InPropNames", ref _inPropNames, value); }
        }

        /// <summary>
        /// Gets a list of Properties the ServiceObject Method requires as Return Property reference.
        /// </summary>
        /// <value>Type<see cref="ServiceObjectPropertyReferenceCollection"/>.</value>
        public ServiceObjectPropertyReferenceCollection ReturnProperties
        {
            get { return _returnProperties ?? (_returnProperties = new ServiceObjectPropertyReferenceCollection(this)); }
            internal set { OnNotifyPropertyChanged("ReturnProperties", ref _returnProperties, value); }
        }

        /// <summary>
        /// Gets a list of Property names the ServiceObject Method requires through XML as Return Property reference.
        /// </summary>
        /// <value>Type<see cref="List{String}"/>.</value>
        public List<string> RetPropNames
        {
            get
            {
                if (_retPropNames == null)
                    _retPropNames = new List<string>();

                return _retPropNames;
            }
            set { OnNotifyPropertyChanged("RetPropNames", ref _retPropNames, value); }
        }

        /// <summary>
        /// Gets the service object which defines the method.
        /// </summary>
        /// <value>Type <see cref="ServiceObject"/>.</value>
        public ServiceObject ServiceObject
        {
            // Returns null when the container is absent or not a ServiceObject; ContainedList and
            // GetReferenceObjectsXML read the owner through this property.
            get { return Container as ServiceObject; }
        }

        /// <summary>
        /// Gets the service object which defines the method.
        /// </summary>
        /// <value>Type <see cref="ServiceObject"/>.</value>
        internal ServiceObject ParentServiceObject
        {
            // Hard cast: null when there is no container, but throws InvalidCastException when the
            // container is some other type, unlike ServiceObject above.
            get { return (ServiceObject) Container; }
        }

        #endregion

        #region Protected Properties

        /// <summary>
        /// Gets a list of contained sibling classes.
        /// </summary>
        /// <value> 
        /// Type <cref see="ServiceObjectMethodCollection"/>.
        /// </value>
        protected override System.Collections.IEnumerable ContainedList
        {
            get
            {
                // Siblings are the owning service object's method collection; a method with no
                // owner has none.
                if (ServiceObject != null)
                    return ServiceObject.Methods;

                return null;
            }
        }

        #endregion

        #region Public Methods

        public override string ToString()
        {
            // Goes through the Metadata getter, so calling ToString on a method with no metadata
            // creates an empty definition.
            return this.Metadata.DisplayName;
        }
        #endregion

        #region Protected Methods

        /// <summary>
        /// Used to load the object from the binder.
        /// </summary>
        /// <param name="content">The container with the properties that should be loaded.</param>
        protected override void OnLoad(ISerializationInfo content)
        {
            // Each section is applied only when its key is present, so absent keys keep what the
            // object already holds. Metadata, Validation and Parameters load into the existing
            // lazily created instances instead of replacing them.
            base.OnLoad(content);
            if (content.HasProperty("Type"))
                Type = (MethodDefinitionType)content.GetPropertyAsEnum("Type", typeof(MethodDefinitionType));

            if (content.HasProperty("Metadata"))
                content.GetPropertyAsPersistableObject("Metadata", Metadata);

            if (content.HasProperty("Validation"))
                content.GetPropertyAsPersistableObject("Validation", Validation);

            if (content.HasProperty("Inconsistent"))
                Inconsistent = content.GetPropertyAsBoolean("Inconsistent");

            if (content.HasProperty("Parameters"))
                content.GetListProperty("Parameters", Parameters);

            // Only names come back from the binder: the stored XML string fills InPropNames, and
            // InputProperties is not filled here.
            if (content.HasProperty("InputProperties"))
                SetPropertiesPersisted(content.GetPropertyAsString("InputProperties"), "InputProperties");

            if (content.HasProperty("ReturnProperties"))
                SetPropertiesPersisted(content.GetPropertyAsString("ReturnProperties"), "ReturnProperties");

            // Clears the modified flag last, so the setter calls made while loading leave the
            // object marked unmodified.
            base.SetModified(false);
        }

        /// <summary>
        /// Saves the content  to the binder specified.
        /// </summary>
        /// <param name="content">The container with the properties to be saved.</param>
        protected override void OnSave(ISerializationInfo content)
        {
            base.OnSave(content);
            // Type is always written; Inconsistent only when its stored flag is true, so a false
            // flag is recorded by its absence.
            content.SetProperty("Type", _type);
            if (_inConsistent)
                content.SetProperty("Inconsistent", _inConsistent);

            // Tests the fields rather than the getters, so sections never read stay out of the
            // saved content instead of being saved as empty objects.
            if (_metadata != null)
                content.SetProperty("Metadata", _metadata);

            if (_validation != null)
                content.SetProperty("Validation", _validation);

            if ((_parameters != null) && _parameters.Count > 0)
                content.SetListProperty("Parameters", _parameters);

            // Empty collections are skipped; non-empty ones are flattened to an XML string of
            // names by GetPropertiesPersisted.
            if ((_inputProperties != null) && _inputProperties.Count > 0)
                content.SetProperty("InputProperties", GetPropertiesPersisted("InputProperties"), true);

            if ((_returnProperties != null) && _returnProperties.Count > 0)
                content.SetProperty("ReturnProperties", GetPropertiesPersisted("ReturnProperties"), true);

            base.SetModified(false);
        }

        protected override PersistableObject CreateNonPublicInstance(string name)
        {
            // Lets the binder rebuild entries of the Parameters list as either parameter kind by
            // type name, both having internal constructors; other names fall through to the base.
            if (name == "ServiceObjectMethodParameter")
                return new ServiceObjectMethodParameter();

            if (name == "XmlServiceObjectMethodParameter")
                return new XmlServiceObjectMethodParameter();

            return base.CreateNonPublicInstance(name);
        }

        private string GetPropertiesPersisted(string name)
        {
            // Builds the binder string for one list, selected by name. With input properties named
            // A and B the result is <inputproperties><property name="A"/><property
            // name="B"/></inputproperties>. An empty list or any other name yields an empty
            // string.
            StringBuilder builder = new StringBuilder();
            if (name == "InputProperties")
            {
                if (_inputProperties.Count > 0)
                {
                    builder.Append("<inputproperties>");
                    foreach (ServiceObjectProperty sop in _inputProperties)
                    {
                        builder.Append("<property name=\"");
                        builder.Append(sop.Name);
                        builder.Append("\"/>");
                    }
                    builder.Append("</inputproperties>");
                }
                else
                {
                    return string.Empty;
                }
            }
            else if (name == "ReturnProperties")
            {
                if (_returnProperties.Count > 0)
                {
                    builder.Append("<returnproperties>");
                    foreach (ServiceObjectProperty sop in _returnProperties)
                    {
                        builder.Append("<property name=\"");
                        builder.Append(sop.Name);
                        builder.Append("\"/>");
                    }
                    builder.Append("</returnproperties>");
                }
                else
                {
                    return string.Empty;
                }
            }
            else
            {
                return string.Empty;
            }

            return builder.ToString();
        }

        /// <summary>
        /// Inverse of GetPropertiesPersisted: parses the string and appends each property element's
        /// name attribute to InPropNames or RetPropNames, chosen by name. Null or empty input, or
        /// an unknown name, adds nothing. Names are appended without a duplicate check, so loading
        /// twice into the same object repeats them.
        /// </summary>
        private void SetPropertiesPersisted(string value, string name)
        {
            if (name == "InputProperties")
            {
                if (!string.IsNullOrEmpty(value))
                {
                    using (XmlReader reader = XmlExtensions.CreateXmlReader(value, true))
                    {
                        XPathDocument input = new XPathDocument(reader);
                        // The XPath is relative to the document root, so it matches only property
                        // children of a root element named inputproperties, the shape
                        // GetPropertiesPersisted writes.
                        foreach (XPathNavigator inputProperties in input.CreateNavigator().Select("inputproperties/property"))
                        {
                            // GetAttribute returns an empty string, not null, when the name
                            // attribute is absent, so such an element adds an empty name.
                            InPropNames.Add(inputProperties.GetAttribute("name", string.Empty));
                        }
                    }
                }
            }
            else if (name == "ReturnProperties")
            {
                if (!string.IsNullOrEmpty(value))
                {
                    using (XmlReader reader = XmlExtensions.CreateXmlReader(value, true))
                    {
                        XPathDocument input = new XPathDocument(reader);
                        foreach (XPathNavigator returnProperties in input.CreateNavigator().Select("returnproperties/property"))
                        {
                            RetPropNames.Add(returnProperties.GetAttribute("name", string.Empty));
                        }
                    }
                }
            }
        }
        #endregion

        /// <summary>
        /// Returns true when paramMethod covers this method. Every required, input and return
        /// property of this method must exist by name in the matching list of paramMethod, and
        /// every parameter that paramMethod also has by name must share its type. Extra items on
        /// paramMethod are allowed. On the first mismatch it fills exceptionData with item,
        /// description and a reason naming the member and this method, then returns false;
        /// exceptionData is untouched on success.
        /// </summary>
        internal bool CompareLeastFit(ServiceObjectMethod paramMethod, ImportExceptionData exceptionData)
        {
            bool ret = true;

            // Names are compared with string equality, which is ordinal and case-sensitive.
            if (Validation.RequiredProperties.Count > 0)
            {
                foreach (ServiceObjectProperty reqProp in Validation.RequiredProperties)
                {
                    bool found = false;
                    foreach (ServiceObjectProperty paramProp in paramMethod.Validation.RequiredProperties)
                    {
                        if (reqProp.Name == paramProp.Name)
                        {
                            found = true;
                            break;
                        }
                    }

                    if (!found)
                    {
                        exceptionData.Item = Resources.InfoServiceObjectMethod;
                        exceptionData.Description = Resources.descMatchNotFound;
                        exceptionData.Reason = string.Format(Resources.errorSvcObjMethoRequiredMissMatch, reqProp.Name, Name);
                        return false;
                    }
                }
            }

            // Each input property of this method must appear by name somewhere in paramMethod's
            // input properties.
            if (InputProperties.Count > 0)
            {
                foreach (ServiceObjectProperty inputProp in InputProperties)
                {
                    bool found = false;
                    foreach (ServiceObjectProperty paramProp in paramMethod.InputProperties)
                    {
                        if (inputProp.Name == paramProp.Name)
                        {
                            found = true;
                            break;
                        }
                    }

                    if (!found)
                    {
                        exceptionData.Item = Resources.InfoServiceObjectMethod;
                        exceptionData.Description = Resources.descMatchNotFound;
                        exceptionData.Reason = string.Format(Resources.errorSvcObjMethodInputMissMatch, inputProp.Name, Name);
                        return false;
                    }
                }
            }

            // A parameter of this method with no same-named parameter in paramMethod passes; only
            // a name match with a different Type fails. For example, this method's Id as Number
            // fails against a paramMethod with Id as Text but passes against one with no Id at
            // all.
            if (Parameters.Count > 0)
            {
                foreach (ServiceObjectMethodParameter param in Parameters)
                {
                    foreach (ServiceObjectMethodParameter paramParam in paramMethod.Parameters)
                    {
                        if (param.Name == paramParam.Name)
                        {
                            if (param.Type == paramParam.Type)
                                break;
                            else
                            {
                                exceptionData.Item = Resources.InfoServiceObjectMethod;
                                exceptionData.Description = Resources.descMatchNotFound;
                                exceptionData.Reason = string.Format(Resources.errorSvcObjMethodParamMissMatch, param.Name, Name);
                                return false;
                            }
                        }
                        else
                        {
                            continue;
                        }
                    }
                }
            }

            // Same comparison as the input properties: each return property must appear by name
            // somewhere in paramMethod's return properties.
            if (ReturnProperties.Count > 0)
            {
                foreach (ServiceObjectProperty returnProp in ReturnProperties)
                {
                    bool found = false;
                    foreach (ServiceObjectProperty paramProp in paramMethod.ReturnProperties)
                    {
                        if (returnProp.Name == paramProp.Name)
                        {
                            found = true;
                            break;
                        }
                    }

                    if (!found)
                    {
                        exceptionData.Item = Resources.InfoServiceObjectMethod;
                        exceptionData.Description = Resources.descMatchNotFound;
                        exceptionData.Reason = string.Format(Resources.errorSvcObjMethodReturnMissMatch, returnProp.Name, Name);
                        return false;
                    }
                }

            }

            // ret stays true throughout; every failing check has already returned false.
            return ret;
        }

        #region Public Methods

        /// <summary>
        /// Used to load the object from an XmlReader.
        /// </summary>
        /// <param name="reader">The XmlTextReader with correct element position to load the data from.</param>
        public override void ReadXml(XmlTextReader reader)
        {
            // Does nothing unless positioned on a method start element. Attributes are read first
            // because they are only available while the reader sits on the start tag.
            if (reader.IsStartElement("method"))
            {
                if (!reader.IsEmptyElement)
                {
                    Name = reader.GetAttribute("name");
                    // Parsing ignores case, matching the lowercase type WriteXml writes; an
                    // unrecognised value makes Enum.Parse throw.
                    if (reader.GetAttribute("type") != null)
                        Type = (MethodDefinitionType)Enum.Parse(typeof(MethodDefinitionType), reader.GetAttribute("type"), true);

                    if (reader.GetAttribute("inconsistent") != null)
                        Inconsistent = Convert.ToBoolean(reader.GetAttribute("inconsistent"));

                    // The base class reads its own attributes before the reader moves past the
                    // start tag.
                    base.ReadXmlAttributes(reader);
                    reader.ReadStartElement("method");
                    // Metadata must be the first child element; the remaining children may then
                    // come in any order.
                    Metadata.ReadXml(reader);
                    // Loops until the reader reaches the closing method tag. If no branch consumes
                    // the current node, the position check below throws instead of looping
                    // forever.
                    while (reader.Name != "method")
                    {
                        int startingPositionPosition = reader.LinePosition, startingPositionNumber = reader.LineNumber;
                        if (reader.IsStartElement("validation"))
                            Validation.ReadXml(reader);

                        if (reader.IsStartElement("parameters"))
                            Parameters.ReadXml(reader);

                        if (reader.IsStartElement("input"))
                            GetReferenceObjectsXML(reader, InputProperties);

                        // Runs on every pass, keeping the name lists in step with the resolved
                        // properties; the Contains checks stop repeated passes from adding a name
                        // twice.
                        foreach (ServiceObjectProperty prop in InputProperties)
                        {
                            if (!InPropNames.Contains(prop.Name))
                                InPropNames.Add(prop.Name);
                        }

                        if (reader.IsStartElement("return"))
                            GetReferenceObjectsXML(reader, ReturnProperties);

                        foreach (ServiceObjectProperty prop in ReturnProperties)
                        {
                            if (!RetPropNames.Contains(prop.Name))
                                RetPropNames.Add(prop.Name);
                        }


                        // Line and column are unchanged when nothing was consumed on this pass,
                        // such as with an unrecognised child element; that case throws rather than
                        // spinning.
                        if (startingPositionPosition == reader.LinePosition && startingPositionNumber == reader.LineNumber)
                        {
                            throw new Exception(string.Format("Error intenal loop: {0}", "ServiceObjectMethod"));
                        }
                    }

                    // Consumes the closing method tag.
                    reader.ReadEndElement();
                }
                else
                {
                    // An empty method element is skipped whole, so its attributes, including name,
                    // are not read.
                    reader.Skip();
                }
            }
        }


        /// <summary>
        /// Reads the children of an input or return element and adds the matching property objects
        /// of the owning ServiceObject to propertyCollection. The method must already belong to a
        /// ServiceObject, since names are looked up in ServiceObject.Properties.
        /// </summary>
        private void GetReferenceObjectsXML(XmlTextReader reader, ServiceObjectPropertyReferenceCollection propertyCollection)
        {
            if (!reader.IsEmptyElement)
            {
                reader.ReadStartElement();
                while (reader.IsStartElement("property"))
                {
                    string inName = reader.GetAttribute("name");
                    int index = this.ServiceObject.Properties.GetIndexByName(inName);
                    // Names not found among the service object's properties are dropped without
                    // error.
                    if (index != -1)
                    {
                        ServiceObjectProperty prop = this.ServiceObject.Properties[index];
                        propertyCollection.Add(prop);
                    }
                    // Skip moves past the whole property element, including any content, to the
                    // next sibling.
                    reader.Skip();
                }
                reader.ReadEndElement();
            }
            else
            {
                // An empty input or return element, as WriteXml writes for an empty list, is
                // consumed in one step.
                reader.Skip();
            }
        }

        /// <summary>
        /// Used to save the object as an xml.
        /// </summary>
        public override void WriteXml(XmlTextWriter writer)
        {
            writer.WriteStartElement("method");
            writer.WriteAttributeString("name", Name);
            // Type is lowercased; ReadXml parses it without regard to case.
            writer.WriteAttributeString("type", Type.ToString().ToLowerInvariant());

            // Uses the computed getter, so the attribute reflects the current display names rather
            // than the stored flag.
            if (Inconsistent)
                writer.WriteAttributeString("inconsistent", Inconsistent.ToString().ToLowerInvariant());

            // These getters create empty children when needed, so metadata, validation and
            // parameters elements are always written.
            Metadata.WriteXml(writer);
            Validation.WriteXml(writer);
            Parameters.WriteXml(writer);

            // input and return are always written, empty when their lists are empty, so ReadXml
            // sees the same layout for every method.
            writer.WriteStartElement("input");
            if (InputProperties.Count > 0)
            {
                InputProperties.WriteXml(writer);
            }
            writer.WriteEndElement();

            writer.WriteStartElement("return");
            if (ReturnProperties.Count > 0)
            {
                ReturnProperties.WriteXml(writer);
            }
            writer.WriteEndElement();

            writer.WriteEndElement();
        }

        #endregion
    }
}
