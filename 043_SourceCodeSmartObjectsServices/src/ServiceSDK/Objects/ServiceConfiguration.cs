/*
 * Holds one service instance's settings together with its ServiceAuthentication, and reads and
 * writes both as a serviceconfig XML element. Settings live in a HybridDictionary keyed by
 * ServiceConfigurationKey. Because that key is equal to its name, callers can look up, replace and
 * remove entries with a plain string, while the key still carries required and protected flags.
 * The ServiceAuthentication property and the copy constructor keep the authentication's Parent
 * pointing here. ReadXml and WriteXml mirror each other: authentication first through
 * XmlSerializer, then a settings element holding one key element per entry, whose value is text,
 * raw markup or a typed object element.
 */
namespace SourceCode.SmartObjects.Services.ServiceSDK.Objects
{
    #region Using Directives

    using System;
    using System.Xml;
    using System.Xml.Serialization;
    using System.Xml.Schema;
    using System.Collections;
    using System.Collections.Specialized;

    using SourceCode.SmartObjects.Services.ServiceSDK.Types;
    using SourceCode.SmartObjects.Services.ServiceSDK.Resources;
    using SourceCode.SmartObjects.Services.ServiceSDK.Attributes;

    #endregion

    #region ServiceConfiguration

    [XmlRoot("serviceconfig")]
    public sealed class ServiceConfiguration : System.MarshalByRefObject, System.Collections.IEnumerable, IXmlSerializable
    {
        private ServiceInstance _parent;
        private ServiceAuthentication _serviceauthentication;
        
        private HybridDictionary _dictionary;

        public ServiceConfiguration()
            : this(new System.Collections.Specialized.HybridDictionary()) { }

        public ServiceConfiguration(System.Collections.Specialized.HybridDictionary authentication)
        {
            // The settings dictionary is kept by reference, not copied; a null argument gets a
            // fresh one instead.
            _dictionary = (authentication != null) ? authentication : new HybridDictionary();

            // Assigned through the property so that the new authentication's Parent is set to this
            // configuration.
            ServiceAuthentication = new ServiceAuthentication();
        }

        /// <summary>
        /// The authentication is deep-cloned with this object as its parent. Settings are copied
        /// into a new dictionary that reuses the same key objects and value references, so mutable
        /// values are shared with the original.
        /// </summary>
        internal ServiceConfiguration(ServiceConfiguration progenitor, ServiceInstance parent)
        {
            if (progenitor == null)
            {
                throw new ArgumentNullException("progenitor");
            }

            _parent = parent;

            if (progenitor._serviceauthentication != null)
	        {
                _serviceauthentication = progenitor._serviceauthentication.DeepClone(this);    
	        }

            if (progenitor._dictionary != null)
            {
                _dictionary = new HybridDictionary();

                foreach (System.Collections.DictionaryEntry entry in progenitor._dictionary)
                {
                    _dictionary.Add(entry.Key, entry.Value);
                }
            }
        }

        // Counts the number of service config keys.
        public Int32 Count
        {
            get { return _dictionary.Count; }
        }

        public ServiceInstance Parent
        {
            get { return _parent; }
            set { _parent = value; }
        }

        // The service authentication property
        public ServiceAuthentication ServiceAuthentication
        {
            // Re-attaches an authentication whose Parent was cleared, but leaves one that points
            // at another configuration unchanged.
            get 
            {
                // Ensure the reference is set.
                if (_serviceauthentication != null && _serviceauthentication.Parent == null)
                {
                    _serviceauthentication.Parent = this;
                }
                
                return _serviceauthentication; 
            }
            
            set 
            {
                // Assigning null detaches the authentication entirely; WriteXml then omits the
                // serviceauthentication element.
                if (value != null)
                {
                    value.Parent = this;
                }

                _serviceauthentication = value;
            }
        }

        // The index property.
        public Object this[System.String key]
        {
            // A string works as the lookup key because ServiceConfigurationKey compares equal to
            // its name and hashes like it. A missing name yields null.
            get { return _dictionary[key]; }
            set
            {
                // Replacing an existing entry keeps its original key object and flags. A new name
                // is added as neither required nor protected.
                if (_dictionary.Contains(key))
                {
                    _dictionary[key] = value;
                }
                else
                {
                    Add(key, value);
                }
            }
        }

        public void Add(System.String key, Object value)
        {
            Add(key, false, value);
        }

        public void Add(System.String key, System.Boolean required, Object value)
        {
            Add(key, required, value, false);
        }

        /// <summary>
        /// Every overload ends here with a new ServiceConfigurationKey; flags that a shorter
        /// overload omits default to false.
        /// </summary>
        public void Add(System.String key, System.Boolean required, Object value, Boolean protectedField)
        {
            Add(new ServiceConfigurationKey(key, required, protectedField), value);
        }

        /// <summary>
        /// When an entry with the same name exists, only its value is replaced and the old key
        /// object stays, so the required and protected flags passed for an existing name are
        /// discarded. A null value is stored as is.
        /// </summary>
        internal void Add(ServiceConfigurationKey key, Object value)
        {
            if (_dictionary == null)
            {
                _dictionary = new HybridDictionary();
            }

            if (key != null)
            {
                if (_dictionary.Contains(key))
                {
                    _dictionary[key] = value;
                }
                else
                {
                    _dictionary.Add(key, value);
                }
            }
        }

        /// <summary>
        /// Accepts either a plain name or a ServiceConfigurationKey, since keys compare by name.
        /// </summary>
        public System.Boolean Contains(System.Object obj)
        {
            return _dictionary.Contains(obj);
        }

        public void Clear()
        {
            _dictionary.Clear();
        }

        public void Remove(Object obj)
        {
            _dictionary.Remove(obj);
        }

        #region Internal Methods

        internal ServiceConfiguration DeepClone(ServiceInstance parent)
        {
            return new ServiceConfiguration(this, parent);
        }
        
        #endregion

        #region ISerializeable Methods

        public XmlSchema GetSchema()
		{
			throw new Exception("The method or operation is not implemented.");
		}

		public void ReadXml(XmlReader reader)
		{
            // The reader must be on a serviceconfig element; an empty one is skipped and leaves
            // everything unchanged. Existing settings are never cleared, so entries read here are
            // merged into whatever was already present.
            if (reader.IsStartElement(ServiceLookupResource.ServiceConfig))
            {
                if (!reader.IsEmptyElement)
                {
                    // Read the outer element of the service configuration
                    reader.ReadStartElement (ServiceLookupResource.ServiceConfig);

                    // Deserialize the ServiceAuthentication
                    if (reader.IsStartElement(ServiceLookupResource.ServiceAuthentication))
                    {
                        // The cached serializer calls ServiceAuthentication.ReadXml, and assigning
                        // the result through the property sets its Parent.
                        XmlSerializer serializer = SerializerCache.Instance.GetSerializer<ServiceAuthentication>();
                        ServiceAuthentication = (ServiceAuthentication)serializer.Deserialize(reader);
                    }
                    else
                    {
                        // A missing serviceauthentication element clears the authentication rather
                        // than keeping the default one.
                        ServiceAuthentication = null;
                    }

                    // Deserialize the Settings
                    if (reader.IsStartElement(ServiceLookupResource.Settings))
                    {
                        if (!reader.IsEmptyElement)
                        {
                            // Read the outer element of the settings collection
                            reader.ReadStartElement(ServiceLookupResource.Settings);

                            // Each key element yields one entry; a repeated name replaces the
                            // earlier value through Add.
                            while (reader.IsStartElement(ServiceLookupResource.Key))
                            {
                                // Read the attributes of the key
                                String keyName = reader.GetAttribute(ServiceLookupResource.Name);
                                String keyRequired = reader.GetAttribute(ServiceLookupResource.IsRequired);
                                String keyProtectedField = reader.GetAttribute(ServiceLookupResource.IsProtectedField);
                                // A flag is true only when its attribute is present, non-empty and
                                // not exactly "false". So "true" gives true, a missing or empty
                                // attribute gives false, and "False" gives true.
                                ServiceConfigurationKey skey = new ServiceConfigurationKey(keyName, keyRequired != "false" && !String.IsNullOrEmpty(keyRequired), keyProtectedField != "false" && !String.IsNullOrEmpty(keyProtectedField));

                                if (!reader.IsEmptyElement)
                                {
                                    // Start reading the key element
                                    reader.ReadStartElement(ServiceLookupResource.Key);

                                    // Read the value
                                    object value = null;

                                    // Check to see if the value is wrapped in an object
                                    if (reader.IsStartElement(ServiceLookupResource.Object))
                                    {
                                        // An object element names the value's type, and its
                                        // content is the serialized value. An empty object element
                                        // leaves the value null.
                                        if (!reader.IsEmptyElement)
                                        {
                                            // Get the attributes of the value object
                                            String objectTypeName = reader.GetAttribute(ServiceLookupResource.Type);
                                            String objectAssemblyName = reader.GetAttribute(ServiceLookupResource.Assembly);
                                            
                                            // Start the element
                                            reader.ReadStartElement();

                                            // Read the content of the element and deserialize it
                                            Type objectType = (objectAssemblyName != null) ? System.Reflection.Assembly.Load(objectAssemblyName).GetType(objectTypeName) : Type.GetType(objectTypeName);
                                            // Without an assembly attribute, Type.GetType resolves
                                            // the bare full name, which finds types in the core
                                            // library or in this library. Those are exactly the
                                            // cases where WriteXmlValue omits the attribute.
                                            value = SerializerCache.Instance.GetSerializer(objectType.TypeHandle).Deserialize(reader);

                                            // End the element
                                            reader.ReadEndElement();
                                        }
                                        else
                                        {
                                            // Skip moves past the empty object element, and the
                                            // ReadEndElement that follows then closes the key
                                            // element.
                                            reader.Skip();
                                        }

                                        // End the element
                                        reader.ReadEndElement();
                                    }
                                    else if (!reader.IsStartElement())
                                    {
                                        // Plain text content is read as a string, matching how
                                        // WriteXml writes string values.
                                        value = reader.ReadString();
                                        reader.ReadEndElement();
                                    }
                                    else
                                    {
                                        // Any other child element is kept as its raw outer markup
                                        // string and is not parsed.
                                        value = reader.ReadOuterXml();
                                        reader.ReadEndElement();
                                    }                                    

                                    // Add the key/value to the dictionary
                                    Add(skey, value);
                                }
                                else
                                {
                                    // Add the key/value to the dictionary
                                    Add(skey, null);

                                    // Skip this key because it doesn't have a corresponding value
                                    reader.Skip();
                                }
                            }

                            reader.ReadEndElement();
                        }
                        else
                        {
                            reader.Skip();
                        }
                    }

                    // Read the end of the service configuration element
                    reader.ReadEndElement();
                }
                else
                {
                    reader.Skip();
                }
            }
		}

		/// <summary>
		/// The surrounding serviceconfig element comes from XmlSerializer via XmlRoot, so only its
		/// content is written here, in the order ReadXml expects: authentication first, then
		/// settings.
		/// </summary>
		public void WriteXml(XmlWriter writer)
		{
		    if (this.ServiceAuthentication != null)
		    {
		        SerializerCache serializers = SerializerCache.Instance;
		        serializers.GetSerializer<ServiceAuthentication>().Serialize(writer, this.ServiceAuthentication);
		    }

            // Write out the configurations based off the dictionary key/value pairs.
            IDictionaryEnumerator enumerator = (IDictionaryEnumerator)this.GetEnumerator();
		    // The settings element is written even when there are no entries; ReadXml accepts it
		    // either empty or with content.
		    writer.WriteStartElement(ServiceLookupResource.Settings);

            while (enumerator.MoveNext())
            {
                writer.WriteStartElement(ServiceLookupResource.Key);
                // Every dictionary key must be a ServiceConfigurationKey here. Entries created by
                // the Add overloads and the indexer always are.
                ServiceConfigurationKey key = enumerator.Key as ServiceConfigurationKey;
                writer.WriteAttributeString(ServiceLookupResource.Name, key.Key);
                writer.WriteAttributeString(ServiceLookupResource.IsRequired, key.IsRequired ? "true" : "false");
                writer.WriteAttributeString(ServiceLookupResource.IsProtectedField, key.IsProtectedField ? "true" : "false");

                // A null value leaves the key element empty, which ReadXml reads back as null. A
                // string is written as text and reads back as a string.
                if (enumerator.Value != null)
                {
                    if (enumerator.Value is String)
                    {
                        writer.WriteString((String) enumerator.Value);
                    }
                    else
                    {
                        // Any other value is wrapped in an object element so that ReadXml can
                        // restore its type.
                        WriteXmlValue(writer, enumerator.Value);
                    }
                }
                
                writer.WriteEndElement();
            }

		    writer.WriteEndElement();
		}

        /// <summary>
        /// Writes an object element carrying the value's type name, then the value serialized by a
        /// serializer cached for its runtime type. A null value writes nothing.
        /// </summary>
        internal static void WriteXmlValue(XmlWriter writer, object value)
        {
            if (value == null) return;

            writer.WriteStartElement(ServiceLookupResource.Object);

            Type type = value.GetType();
            writer.WriteAttributeString(ServiceLookupResource.Type, type.FullName);

            String assemblyName = type.Assembly.FullName;

            // If the assembly is not mscorlib or this library, write down the full assembly name
            if (assemblyName != typeof(String).Assembly.FullName && assemblyName != typeof(ServiceAssemblyBase).Assembly.FullName)
            {
                // The assembly name is written only for types outside the core library and this
                // library, because ReadXml resolves the rest with Type.GetType on the bare name.
                writer.WriteAttributeString(ServiceLookupResource.Assembly, type.Assembly.FullName);
            }

            SerializerCache serializers = SerializerCache.Instance;
            serializers.GetSerializer(type.TypeHandle).Serialize(writer, value);

            writer.WriteEndElement();
        }
        
        #endregion

        #region IEnumerable Methods

        /// <summary>
        /// Yields DictionaryEntry items whose keys are ServiceConfigurationKey instances, which
        /// WriteXml relies on.
        /// </summary>
        public System.Collections.IEnumerator GetEnumerator()
        {
            return _dictionary.GetEnumerator();
        }
        
        #endregion
    }
    
    #endregion
}
