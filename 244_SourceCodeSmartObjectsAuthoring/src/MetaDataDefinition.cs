/*
 * Holds a display name, a description and a list of named service elements (name/value pairs) for
 * a container such as a SmartObjectDefinition or SmartPropertyDefinition. Data arrives from an
 * XmlNode or XPathNavigator through GetMetaData and GetMetadataExtend, from framework
 * serialization through OnLoad, and from an XmlTextReader through ReadXml. GetAsXmlElement,
 * GetAsXmlElementExtend, OnSave and WriteXml write it back out. The Extend readers keep only
 * element names with empty values, and the Extend writer emits "propertyattribute" elements where
 * the plain writer emits "key" elements. When the parent is a SmartObjectDefinition, setting
 * DisplayName can also rename that SmartObject and its file.
 */
#region Statements
using System;
using System.Collections;
using System.IO;
using System.Xml;
using System.Xml.XPath;

using SourceCode.Framework;
#endregion

namespace SourceCode.SmartObjects.Authoring
{
	public class MetaDataDefinition : PersistableContainerObjectXmlTextSerializable
	{
		#region Fields
		private string _displayName;
		private string _description;

		private ServiceElementDefinitionCollection _serviceElements;

		#endregion

		#region Begin ---- Private Methods
		/// <summary>
		/// Returns the container's Associations only when the container is a
		/// SmartPropertyDefinition; for every other container it returns null.
		/// </summary>
		private ArrayList associations
		{
			get
			{
				if (this.Container is SmartPropertyDefinition)
					return ((SmartPropertyDefinition)this.Container).Associations;

				return null;
			}
		}
		#endregion

		#region Constructors
        /// <summary>
        /// Creates a new instance of <see cref="MetaDataDefinition"/> class
        /// </summary>
		public MetaDataDefinition():base()
		{
            Construct();
        }

		/// <summary>
		/// The container is assigned before Construct, so Parent is available as soon as the object
		/// exists.
		/// </summary>
		internal MetaDataDefinition(PersistableContainerObject container):base()
		{
			this.Container = container;
            Construct();
        }

        private void Construct()
        {
            // Both strings start empty rather than null, which the string.Empty checks in the
            // DisplayName setter and the XML writers rely on.
            _displayName = string.Empty;
            _description = string.Empty;
        }
		#endregion

		#region Dispose
		/// <summary>
		/// A second call returns at once. The child collection is disposed only on the disposing
		/// path, but the fields are nulled on both paths.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (this.IsDisposed) return;
			
            if(disposing && _serviceElements != null) 
                _serviceElements.Dispose();

			_serviceElements = null;

			_displayName = null;
			_description = null;

			base.Dispose(disposing);
		}
		#endregion

		#region Fields
        /// <summary>
        /// Gets or sets the display name of the MetaDataDefinition
        /// </summary>
        public string DisplayName
        {
            get { return _displayName; }
            set
            {
                // The SmartObject is renamed only if its Name still equals the name derived from
                // the old display name, i.e. it was never set independently. A new value of
                // string.Empty never triggers a rename.
                if(this.Parent is SmartObjectDefinition && value != string.Empty)
                {
                    //if this is the MetaData of a SmartObject and the name matches the filename
                    //if the filename and name are the same then we need to update them
                    SmartObjectDefinition smartObject = (SmartObjectDefinition)this.Parent;

                    if (smartObject.Name == SmartObjectDefinition.GetNameFromDisplay(_displayName))
                    {
                        //update name first
                        smartObject.Name = SmartObjectDefinition.GetNameFromDisplay(value);
                        //now update filename
                        smartObject.UpdateFileName(value);
                    }
                }

                // The field is passed by reference here. The rename check above must run before
                // this line, because it compares against the old _displayName.
                OnNotifyPropertyChanged<string>("DisplayName", ref _displayName, value);
            }
        }
        /// <summary>
        /// Gets or sets the description of the MetaDataDefinition
        /// </summary>
        public string Description
        {
            get { return _description; }
            set { OnNotifyPropertyChanged<string>("Description", ref _description, value); }
        }
        /// <summary>
        /// Gets the collection of <see cref="ServiceElementDefinition"/> of the MetaDataDefinition
        /// </summary>
        public ServiceElementDefinitionCollection ServiceElements
        {
            // The collection is created with this object as owner on first read, so this getter
            // does not return null.
            get { return _serviceElements ?? (_serviceElements = new ServiceElementDefinitionCollection(this)); }
            internal set { OnNotifyPropertyChanged<ServiceElementDefinitionCollection>("ServiceElements", ref _serviceElements, value); }
        }
        /// <summary>
        /// Gets the parent or container of the MetaDataDefinition
        /// </summary>
        public PersistableContainerObject Parent
        {
            get { return this.Container; }
        }

		#endregion

		#region Public Methods

		/// <summary>
		/// Inherited by <see cref="PersistableObject"/>.
		/// </summary>
		/// <returns>DisplayName</returns>
		public override string ToString()
		{
			return this.DisplayName;
		}
        /// <summary>
        /// Adds a new <see cref="ServiceElementDefinition"/> to the collection
        /// </summary>
        /// <param name="name"></param>
        /// <param name="value"></param>
        public void AddServiceElement(string name, string value)
		{
			// Works as add-or-update by name. Example: AddServiceElement("a","1") followed by
			// AddServiceElement("a","2") leaves one element "a" with value "2".
			int index = this.ServiceElements.GetIndexByName(name);
			if (index == -1)
			{
				ServiceElementDefinition serviceElementDef = new ServiceElementDefinition();
				serviceElementDef.Name = name;
				serviceElementDef.Value = value;
				this.ServiceElements.Add(serviceElementDef);
			}
			else
			{
				this.ServiceElements[index].Value = value;
			}
		}
		
		/// <summary>
		/// Returns null when no element has the name, instead of throwing.
		/// </summary>
		internal ServiceElementDefinition GetServiceElement(string name)
		{
			int index = ServiceElements.GetIndexByName(name);
			if(index != -1)
				return ServiceElements[index];

			return null;
		}

        /// <summary>
        /// Removes a <see cref="ServiceElementDefinition"/> from the collection
        /// </summary>
        /// <param name="serviceElementDefinition"></param>
		public void RemoveServiceElement(ServiceElementDefinition serviceElementDefinition)
		{
			// Removes only if an element with the same name exists and Contains also finds the
			// given object; otherwise it does nothing and throws nothing.
			if (this.ServiceElements.GetIndexByName(serviceElementDefinition.Name) != -1)
				if(this.ServiceElements.Contains(serviceElementDefinition))
					this.ServiceElements.Remove(serviceElementDefinition);
			}

        /// <summary>
        /// Deserializes a XmlNode into a MetaDataDefinition
        /// </summary>
        /// <param name="metaData"></param>
        /// <exception cref="ArgumentException">
        /// Thrown if a key value pair already exists in the MetaDataDefinition.
        /// </exception>
		public void GetMetaData(XmlNode metaData)
		{
			if (metaData != null)
			{
				// Both display/displayname and display/description must be present:
				// SelectSingleNode returns null when a path is missing, and reading InnerText then
				// throws. The assignment goes through the property, so the SmartObject rename rule
				// applies.
				this.DisplayName = metaData.SelectSingleNode("./display/displayname").InnerText;
				this.Description = metaData.SelectSingleNode("./display/description").InnerText;

				if (metaData.ChildNodes.Count > 0)
				{
					XmlNode service = metaData.SelectSingleNode("./service");
					if (service != null)
					{
						if (service.ChildNodes.Count > 0)
						{
							// Each child of service becomes an element named by its name attribute,
							// or by its tag when it has none, with its text as value. An
							// ArgumentException from Add is rethrown naming that element.
							foreach (XmlNode serviceelement in service.ChildNodes)
							{
								try
								{
									ServiceElementDefinition def = new ServiceElementDefinition();
									// Attributes is null for non-element children such as text or
									// comments, so those children also fall back to LocalName.
									XmlAttribute nameAttribute = serviceelement.Attributes == null ? null : serviceelement.Attributes["name"];
									def.Name = nameAttribute != null ? nameAttribute.Value : serviceelement.LocalName;
									def.Value = serviceelement.InnerText;
									ServiceElements.Add(def);
								}
								catch (ArgumentException ae)
								{
                                    // The message is built from the resource format, the child's
                                    // local name and the inner message.
                                    throw new ArgumentException(string.Format(Properties.Resources.ErrorMetaDataContainsElement, serviceelement.LocalName, ae.Message));
								}
								catch (Exception ex)
								{
									// Any other failure is rethrown as a plain Exception that
									// carries only the message; the original exception type and
									// stack trace are not kept.
									throw new Exception(ex.Message);
								}
							}
						}
					}
				}
			}
		}

        /// <summary>
        /// Extends Method GetMetaData for SmartObject Meta Data ServiceElement
        /// <example>Schema name, schema namespace, unique identifier and security label name for the SmartObject</example>
        /// </summary>
        /// <param name="metaData"></param>
        /// <exception cref="ArgumentException">
        /// Thrown if a key value pair already exists in the MetaDataDefinition.
        /// </exception>
        public void GetMetadataExtend(XmlNode metaData)
        {
            if (metaData != null)
            {
                this.DisplayName = metaData.SelectSingleNode("./display/displayname").InnerText;
                this.Description = metaData.SelectSingleNode("./display/description").InnerText;

                if (metaData.ChildNodes.Count > 0)
                {
                    XmlNode service = metaData.SelectSingleNode("./service");
                    if (service != null)
                    {
                        if (service.ChildNodes.Count > 0)
                        {
                            foreach (XmlNode serviceelement in service.ChildNodes)
                            {
                                try
                                {
                                    ServiceElementDefinition def = new ServiceElementDefinition();
                                    // Every child must carry a name attribute. A child without
                                    // one, or a non-element child whose Attributes is null, throws
                                    // NullReferenceException, which the general catch below
                                    // rethrows as Exception.
                                    def.Name = serviceelement.Attributes["name"].Value;
                                    // Only names are read here; every value starts empty.
                                    def.Value = string.Empty;
                                    ServiceElements.Add(def);
                                }
                                catch (ArgumentException ae)
                                {
                                    throw new ArgumentException(string.Format(Properties.Resources.ErrorMetaDataContainsElement, serviceelement.LocalName, ae.Message));
                                }
                                catch (Exception ex)
                                {
                                    throw new Exception(ex.Message);
                                }
                            }
                        }
                    }
                }
            }
        }

		/// <summary>
		/// Deserializes a XPathNavigator into a MetaDataDefinition
		/// </summary>
		/// <param name="metaData"></param>
        /// <exception cref="ArgumentException">
        /// Thrown if a key value pair already exists in the MetaDataDefinition.
        /// </exception>
		public void GetMetaData(XPathNavigator metaData)
		{
			// Paths are relative to the navigator's current node, which must therefore be the
			// metadata element itself.
			if (metaData != null)
			{
				this.DisplayName = metaData.SelectSingleNode("display/displayname").Value;
				this.Description = metaData.SelectSingleNode("display/description").Value;

				XPathNavigator service = metaData.SelectSingleNode("service");
				if (service != null)
				{
					if (service.HasChildren)
					{
						// Only children named "key" are taken and all others are ignored, unlike
						// the XmlNode overload, which takes every child.
						foreach (XPathNavigator serviceelement in service.Select("key"))
						{
							try
							{
								ServiceElementDefinition def = new ServiceElementDefinition();
								// XPathNavigator.GetAttribute returns an empty string for a
								// missing attribute, so a key without a name is added with an
								// empty name.
								def.Name = serviceelement.GetAttribute("name", string.Empty);
								// InnerXml keeps any markup inside the key. This matches
								// GetAsXmlElement, which writes Value back as InnerXml, so markup
								// survives a round trip.
								def.Value = serviceelement.InnerXml;
								ServiceElements.Add(def);
							}
							catch (ArgumentException ae)
							{
                                throw new ArgumentException(string.Format(Properties.Resources.ErrorMetaDataContainsElement, serviceelement.GetAttribute("name", string.Empty), ae.Message));
							}
							catch (Exception ex)
							{
								throw new Exception(ex.Message);
							}
						}
					}
				}
			}
		}

        /// <summary>
        /// Extends Method GetMetaData of <see cref="XPathNavigator"/> for the usage on schema name, schema namespace, named id, guid of smartobject, security label for SmartObject
        /// </summary>
        /// <param name="metaData"></param>
        /// <exception cref="ArgumentException">
        /// Thrown if a key value pair already exists in the MetaDataDefinition.
        /// </exception>
        public void GetMetadataExtend(XPathNavigator metaData)
        {
            if (metaData != null)
            {
                this.DisplayName = metaData.SelectSingleNode("display/displayname").Value;
                this.Description = metaData.SelectSingleNode("display/description").Value;

                XPathNavigator service = metaData.SelectSingleNode("service");
                if (service != null)
                {
                    if (service.HasChildren)
                    {
                        // Unlike the plain overload, every element child is taken whatever its
                        // tag, and only its name attribute is kept.
                        foreach (XPathNavigator serviceelement in service.Select("*"))
                        {
                            try
                            {
                                ServiceElementDefinition def = new ServiceElementDefinition();
                                def.Name = serviceelement.GetAttribute("name", string.Empty);
                                def.Value = string.Empty;
                                ServiceElements.Add(def);
                            }
                            catch (ArgumentException ae)
                            {
                                throw new ArgumentException(string.Format(Properties.Resources.ErrorMetaDataContainsElement, serviceelement.GetAttribute("name", string.Empty), ae.Message));
                            }
                            catch (Exception ex)
                            {
                                throw new Exception(ex.Message);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Serializes the MetaDataDefinition into a <see cref="XmlElement"/>
        /// </summary>
        /// <param name="doc"></param>
        /// <returns></returns>
		public XmlElement GetAsXmlElement(XmlDocument doc)
		{
			// Creates the elements in doc but does not attach them; the caller must insert the
			// returned element.
			XmlElement metaData = doc.CreateElement("metadata");
			XmlElement display = doc.CreateElement("display");
			XmlElement displayname = doc.CreateElement("displayname");

			displayname.InnerText = this.DisplayName;
			display.AppendChild(displayname);

			XmlElement description = doc.CreateElement("description");
			// A blank description still produces an empty "description" element, so readers that
			// require display/description find it.
			if (this.Description != string.Empty)
			{
				description.InnerText = Description;
			}
			display.AppendChild(description);

			metaData.AppendChild(display);


			// The service element is left out entirely when there are no service elements.
			if (ServiceElements.Count > 0)
			{
				XmlElement service = doc.CreateElement("service");
				foreach (ServiceElementDefinition serviceElement in ServiceElements)
				{
					XmlElement key = doc.CreateElement("key");
					key.SetAttribute("name", serviceElement.Name);
                    // Setting InnerXml parses Value as an XML fragment, so a value that is not
                    // well-formed markup or text makes this setter throw.
                    key.InnerXml = serviceElement.Value;
                    service.AppendChild(key);
				}
				metaData.AppendChild(service);
			}

			return metaData;
		}

        /// <summary>
        /// Extends Method GetAsXmlElement for usage on schema name, schema namespace, named id, guid of smartobject, security label for SmartObject
        /// </summary>
        /// <param name="doc"></param>
        /// <returns></returns>
        public XmlElement GetAsXmlElementExtend(XmlDocument doc)
        {
            XmlElement metaData = doc.CreateElement("metadata");
            XmlElement display = doc.CreateElement("display");
            XmlElement displayname = doc.CreateElement("displayname");

            displayname.InnerText = this.DisplayName;
            display.AppendChild(displayname);

            XmlElement description = doc.CreateElement("description");
            if (this.Description != string.Empty)
            {
                description.InnerText = Description;
            }
            display.AppendChild(description);

            metaData.AppendChild(display);


            if (ServiceElements.Count > 0)
            {
                XmlElement service = doc.CreateElement("service");
                foreach (ServiceElementDefinition serviceElement in ServiceElements)
                {
                    // Each element is named "propertyattribute", not "key". The value is set as
                    // InnerText, so it is escaped rather than parsed.
                    XmlElement key = doc.CreateElement("propertyattribute");
                    key.SetAttribute("name", serviceElement.Name);
                    key.InnerText = serviceElement.Value;
                    service.AppendChild(key);
                }
                metaData.AppendChild(service);
            }

            return metaData;
        }

        /// <summary>
        /// Inherited by <see cref="PersistableObject"/>
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <returns></returns>
		public override T Clone<T>()
		{
			// The result is created without a container. The copy is a save into memory followed
			// by a load, which goes through OnSave and OnLoad.
			MetaDataDefinition result = new MetaDataDefinition();
			using (MemoryStream stream = new MemoryStream())
			{
                SerializationInfoProvider infoProvider = new SerializationInfoProvider();
				infoProvider.Save(this, stream);
				// The stream must be rewound after Save, or Load would start reading at its end.
				stream.Seek(0, SeekOrigin.Begin);
				infoProvider.Load(result, stream);
				// The clone gets a fresh Guid so it is not identified with the source object.
				result.Guid = Guid.NewGuid();

				// The "as" cast yields null when T is not compatible with MetaDataDefinition.
				return (object)result as T;
			}
		}

        /// <summary>
        /// Returns the named element's ToString in lower case, and throws when no element has that
        /// name.
        /// </summary>
        internal string GetServiceElementAsString(string name)
        {
            if (ServiceElements != null)
            {
                if (ServiceElements.GetIndexByName(name) != -1)
                    return ServiceElements[name].ToString().ToLowerInvariant();
                else
                    throw new Exception(Properties.Resources.ErrorItemNotFoundInCollection);
            }
            return string.Empty;
        }

		#endregion

		#region Serialization/Deserialization

		#region Begin ---- Persisting
		/// <summary>
		/// Inherited from <see cref="PersistableObject"/>
		/// </summary>
		/// <param name="content"></param>
		protected override void OnLoad(ISerializationInfo content)
		{
			// Each property is set only if the content has it, so missing entries keep their
			// current values. DisplayName is assigned through its setter, so the rename rule can
			// fire during load.
			base.OnLoad(content);

			if (content.HasProperty("DisplayName"))
				this.DisplayName = content.GetPropertyAsString("DisplayName");
			if (content.HasProperty("Description"))
				this.Description = content.GetPropertyAsString("Description");
			if (content.HasProperty("ServiceElements"))
				content.GetListProperty("ServiceElements", this.ServiceElements);

			// Called last so the object ends the load marked unmodified, whatever the setters
			// above recorded.
			base.SetModified(false);
		}

        /// <summary>
        /// Inherited from <see cref="PersistableObject"/>
        /// </summary>
        /// <param name="content"></param>
		protected override void OnSave(ISerializationInfo content)
		{
			base.OnSave(content);
            // The fields are read directly: empty or null strings are not stored, and saving does
            // not create a service collection that was never accessed.
            if (!string.IsNullOrEmpty(_displayName))
			    content.SetProperty("DisplayName", this._displayName);
            if (!string.IsNullOrEmpty(this._description))
			    content.SetProperty("Description", this._description);
			if (_serviceElements != null && _serviceElements.Count > 0)
				content.SetListProperty("ServiceElements", this._serviceElements);

			base.SetModified(false);
		}

        /// <summary>
        /// Inherited from <see cref="PersistableObject"/>
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
		protected override PersistableObject CreateNonPublicInstance(string name)
		{
			// Called during load to create list items by type name; only ServiceElementDefinition
			// is handled here.
			if (name == "ServiceElementDefinition")
				return new ServiceElementDefinition();
			else
				return base.CreateNonPublicInstance(name);
		}
		#endregion

		#region Begin ---- XML
		/// <summary>
		/// Expects metadata, then display with optional displayname and description, then service
		/// content, which is handed to ServiceElements.ReadXml, then an optional associations
		/// element.
		/// </summary>
		public override void ReadXml(XmlTextReader reader)
		{
			if (reader.IsStartElement("metadata"))
			{
				if (!reader.IsEmptyElement)
				{
					reader.ReadStartElement("metadata");
					if (reader.IsStartElement("display"))
					{
						reader.ReadStartElement("display");
						//displayname
						if (reader.IsStartElement("displayname"))
						{
							// An empty displayname or description element is skipped and leaves
							// the current value unchanged.
							if (!reader.IsEmptyElement)
							{
								reader.ReadStartElement("displayname");
								this.DisplayName = reader.ReadContentAsString();
								reader.ReadEndElement();
							}
							else
								reader.Skip();
						}
						//description
						if (reader.IsStartElement("description"))
						{
							if (!reader.IsEmptyElement)
							{
								reader.ReadStartElement("description");
								this.Description = reader.ReadContentAsString();
								reader.ReadEndElement();
							}
							else
								reader.Skip();
						}
						reader.ReadEndElement();
					}

					ServiceElements.ReadXml(reader);

					// Associations are skipped, not loaded, and WriteXml never writes them.
					if (reader.IsStartElement("associations"))
						reader.Skip();

					reader.ReadEndElement();
				}
				else
					reader.Skip();
			}
            // A metadata element directly after the one just read is skipped as well.
            if (reader.IsStartElement("metadata"))
                reader.Skip();
		}

		/// <summary>
		/// Display name and description are always written, even when empty. The service part is
		/// written only when there are service elements.
		/// </summary>
		public override void WriteXml(XmlTextWriter writer)
		{
			writer.WriteStartElement("metadata");

			//display		
			writer.WriteStartElement("display");

			//displayname
			writer.WriteStartElement("displayname");
			writer.WriteValue(DisplayName);
			writer.WriteEndElement();

			//description
			writer.WriteStartElement("description");
			writer.WriteValue(Description);
			writer.WriteEndElement();

			writer.WriteEndElement();
			//service
			if (this.ServiceElements.Count > 0)
				ServiceElements.WriteXml(writer);

			writer.WriteEndElement();
		}
		#endregion
		#endregion
	}
}
