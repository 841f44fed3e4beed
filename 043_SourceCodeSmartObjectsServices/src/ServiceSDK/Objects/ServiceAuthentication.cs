/*
 * Holds the credentials and authentication switches for one service configuration, and reads and
 * writes them as XML. UserName, Password, Extra and OAuthToken are string entries in the key/value
 * dictionary, while the switches, the security provider and the OAuth resource values are fields.
 * Every constructor starts from known defaults. The copy constructor, reached through DeepClone,
 * gives the clone its own dictionary and a new owning ServiceConfiguration. ReadXml fills the
 * object from a serviceauthentication element and then derives AuthenticationMode from what it
 * read, whereas WriteXml emits the switches as attributes and only the four dictionary-backed
 * values as elements.
 */
namespace SourceCode.SmartObjects.Services.ServiceSDK.Objects
{
    #region Using Directives

    using System;
    using System.Xml;
    using System.Xml.Serialization;
    using System.Xml.Schema;
    using System.Collections.Specialized;
    
    using SourceCode.SmartObjects.Services.ServiceSDK.Resources;
    using SourceCode.SmartObjects.Services.ServiceSDK.Attributes;
    using SourceCode.SmartObjects.Services.ServiceSDK.Types;

    #endregion

    #region ServiceAuthentication

    [XmlRoot("serviceauthentication")]
    public sealed class ServiceAuthentication : System.MarshalByRefObject, System.Collections.IEnumerable, System.Xml.Serialization.IXmlSerializable
    {
        /// <summary>
        /// Indicates whether the authentication is required for the service.
        /// </summary>
        bool _isRequired;
        /// <summary>
        /// Indicates whether to impersonate or not using current credentials.
        /// </summary>
        bool _impersonate;
        /// <summary>
        /// Indicates the security provider.
        /// </summary>
        string _securityprovider;
        /// <summary>
        /// Specifical value for the integrated service account authentication, currently used for O365 as the OAuth resource ID.
        /// </summary>
        string _oAuthResourceId;
        /// <summary>
        /// Specifical value for the integrated service account authentication, currently used for O365 as the OAuth resource audience.
        /// </summary>
        string _oAuthResourceAudience;
        /// <summary>
        /// Outer class instance.
        /// </summary>
        ServiceConfiguration _parent;
        /// <summary>
        /// The index is the dictionary key. The value is the setting.
        /// </summary>
        HybridDictionary _dictionary;
        /// <summary>
        /// The authentication mode for this service instance
        /// </summary>
        AuthenticationMode _authenticationMode;
        /// <summary>
        /// Indicates whether impersonation should be enforced.
        /// </summary>
        bool _enforceImpersonation;
        /// <summary>
        /// Indicates that service account should cache OAuth token for incoming requests with impersonation.
        /// </summary>
        bool _cacheOAuthTokenForServiceAccount;
        /// <summary>
        /// Indicates whether to use OAuth or not using current credentials.
        /// </summary>
        bool _useOAuth;

        /// <summary>
        /// Initializes a new instance of the ServiceAuthentication class.
        /// </summary>
        public ServiceAuthentication()
            : this(new System.Collections.Specialized.HybridDictionary())
        { }

        /// <summary>
        /// Initializes a new instance of the ServiceAuthentication class from a
        /// dictionary. Impersonation is set to true.
        /// </summary>
        /// <param name="authentication">The authentication properties.</param>
        public ServiceAuthentication(System.Collections.Specialized.HybridDictionary authentication)
            : this(authentication, true)
        { }

        /// <summary>
        /// Initializes a new instance of the ServiceAuthentication class from a
        /// dictionary and allows for impersonation.
        /// </summary>
        /// <param name="authentication">The authentication properties.</param>
        /// <param name="impersonate">Set's the impersonation</param>
        public ServiceAuthentication(System.Collections.Specialized.HybridDictionary authentication, System.Boolean impersonate)
        {
            // The passed dictionary is kept by reference, not copied, so the caller and this
            // object see each other's later changes; a null argument gets a fresh empty dictionary
            // instead.
            _dictionary = authentication != null ? authentication : new HybridDictionary();
            this.Impersonate = impersonate;
            // These setters write through the indexer, so UserName, Password, Extra and OAuthToken
            // entries already in the passed dictionary are reset to empty strings. Other keys
            // survive unchanged, and afterwards all four credential keys always exist.
            this.Extra = String.Empty;
            this.Password = String.Empty;
            this.UserName = String.Empty;
            this.IsRequired = false;
            this.EnforceImpersonation = false;
            this.CacheOAuthTokenForServiceAccount = false;
            this.OAuthResourceId = String.Empty;
            this.OAuthResourceAudience = String.Empty;
            this.OAuthToken = String.Empty;
            this.UseOAuth = false;
            
        }

        /// <summary>
        /// Initializes a new instance of the ServiceAuthentication class based
        /// on the custom attributes on the Assembly.
        /// </summary>
        /// <param name="assembly">The current service assembly.</param>
        public ServiceAuthentication(System.Reflection.Assembly assembly)
            : this(assembly, false)
        { }

        /// <summary>
        /// Initializes a new instance of the ServiceAuthentication class based
        /// on the custom attributes on the Assembly.
        /// </summary>
        /// <param name="assembly">The current service assembly.</param>
        /// <param name="inhert">Include inherited attributes.</param>
        public ServiceAuthentication(System.Reflection.Assembly assembly, System.Boolean inhert)
        {
            // Uses the same defaults as the dictionary constructor, except that IsRequired is not
            // assigned and so keeps its field default of false, and Impersonate is always true.
            _dictionary = new HybridDictionary();
            this.Impersonate = true;
            this.Extra = String.Empty;
            this.Password = String.Empty;
            this.UserName = String.Empty;
            this.EnforceImpersonation = false;
            this.CacheOAuthTokenForServiceAccount = false;
            this.OAuthResourceId = String.Empty;
            this.OAuthResourceAudience = String.Empty;
            this.OAuthToken = String.Empty;
            this.UseOAuth = false;

            // Attributes are applied after the defaults, so an attribute whose key matches
            // UserName, Password, Extra or OAuthToken replaces the empty value. When two
            // attributes share a key, the one applied last wins. Attributes with any other key are
            // stored as well, but WriteXml never writes them.
            foreach (Object attribute in assembly.GetCustomAttributes(typeof (ServiceAuthenticationAttribute), inhert))
            {
                if (attribute != null)
                {
                    ServiceAuthenticationAttribute auth = (ServiceAuthenticationAttribute) attribute;
                    // Add silently drops an attribute whose Key or Value is null.
                    this.Add(auth.Key, auth.Value);
                }
            }

        }

        /// <summary>
        /// Copies every field, but the copy gets the given parent instead of the progenitor's.
        /// SessionUserName is not copied and starts null in the clone.
        /// </summary>
        internal ServiceAuthentication(ServiceAuthentication progenitor, ServiceConfiguration parent)
        {
            if (progenitor == null)
            {
                throw new ArgumentNullException("progenitor");
            }

            _parent = parent;
            _isRequired = progenitor._isRequired;
            _impersonate = progenitor._impersonate;
            _enforceImpersonation = progenitor._enforceImpersonation;
            _cacheOAuthTokenForServiceAccount = progenitor._cacheOAuthTokenForServiceAccount;
            _securityprovider = progenitor._securityprovider;
            _useOAuth = progenitor._useOAuth;
            _oAuthResourceId = progenitor._oAuthResourceId;
            _oAuthResourceAudience = progenitor._oAuthResourceAudience;
            _authenticationMode = progenitor._authenticationMode;

            if (progenitor._dictionary != null)
            {
                // Entries go into a new dictionary, so a later Add, Remove or Clear on either
                // object leaves the other untouched; the string values themselves are shared.
                _dictionary = new HybridDictionary();

                foreach (System.Collections.DictionaryEntry entry in progenitor._dictionary)
                {
                    _dictionary.Add(entry.Key, entry.Value);
                }
            }
        }

        public System.Boolean Impersonate
        {
            get { return _impersonate; }
            set { _impersonate = value; }
        }

        public System.String SecurityProvider
        {
            get { return _securityprovider; }
            set { _securityprovider = value; }
        }

        /// <summary>
        /// UserName, Password, Extra and OAuthToken are views over dictionary entries, so Clear or
        /// Remove on this object also empties them. Their getters then return null rather than an
        /// empty string.
        /// </summary>
        public System.String UserName
        {
            get { return this[ServiceLookupResource.UserName]; }
            set { this[ServiceLookupResource.UserName] = value; }
        }

        public System.String Password
        {
            get { return this[ServiceLookupResource.Password]; }
            set { this[ServiceLookupResource.Password] = value; }
        }

        public System.String Extra
        {
            get { return this[ServiceLookupResource.Extra]; }
            set { this[ServiceLookupResource.Extra] = value; }
        }

        /// <summary>
        /// In-Memory only - not serialized. Persisted user name from the 
        /// credentials provider to run current service methods.
        /// </summary>
        public System.String SessionUserName { get; set; }


        public System.String OAuthResourceId
        {
            get { return _oAuthResourceId; }
            set { _oAuthResourceId = value; }
        }

        public System.String OAuthResourceAudience
        {
            get { return _oAuthResourceAudience; }
            set { _oAuthResourceAudience = value; }
        }

        public System.String OAuthToken
        {
            get { return this[ServiceLookupResource.OAuthToken]; }
            set { this[ServiceLookupResource.OAuthToken] = value; }
        }

        public System.Boolean UseOAuth
        {
            get { return _useOAuth; }
            set { _useOAuth = value; }
        }


        /// <summary>
        /// Indicates whether the authentication is required for the service.
        /// </summary>
	    public System.Boolean IsRequired
	    {
	    	get { return _isRequired;}
            set { _isRequired = value; }
	    }

        /// <summary>
        /// The authentication mode for this service instance
        /// </summary>
        public AuthenticationMode AuthenticationMode
        {
            // Stored as given. It is recomputed from UseOAuth, Impersonate, SecurityProvider and
            // UserName only at the end of ReadXml, so changing those properties directly leaves
            // this value as it was.
            get { return _authenticationMode; }
            set { _authenticationMode = value; }
        }

        /// <summary>
        /// Indicates whether impersonation should be enforced.
        /// </summary>
        public Boolean EnforceImpersonation
        {
            get { return _enforceImpersonation; }
            set { _enforceImpersonation = value; }
        }


        /// <summary>
        /// Indicates that service account should cache OAuth token for incoming requests with impersonation.
        /// If "CacheOAuthTokenForServiceAccount" is true, SSO should also be enabled for the service.
        /// </summary>
        public Boolean CacheOAuthTokenForServiceAccount
        {
            get { return _cacheOAuthTokenForServiceAccount; }
            set { _cacheOAuthTokenForServiceAccount = value; }
        }


        public ServiceConfiguration Parent
        {
            // Assigned by ServiceConfiguration's ServiceAuthentication setter and getter and by
            // the copy constructor, so normally it points at the configuration that owns this
            // object.
            get { return _parent; }
            set { _parent = value; }
        }

        /// <summary>
        /// Counts the number of service config keys.
        /// </summary>
        public Int32 Count
        {
            get { return _dictionary.Count; }
        }

        /// <summary>
        /// The index property.
        /// </summary>
        public System.String this[System.String key]
        {
            // A missing key yields null, because the HybridDictionary indexer returns null rather
            // than throwing. Stored values must be strings, or this cast throws.
            get { return (System.String) _dictionary[key]; }
            set
            {
                // An existing key is overwritten even with null. A missing key goes through Add,
                // which ignores a null value, so assigning null to an absent key leaves it absent.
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

        /// <summary>
        /// Creates the dictionary on demand and ignores the pair when key or value is null. If the
        /// key already exists its value is replaced, so duplicate keys never throw.
        /// </summary>
        internal void Add(System.String key, System.String value)
        {
            if (_dictionary == null)
            {
                _dictionary = new HybridDictionary();
            }

            if ((key != null) && (value != null))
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
        /// Determines if the ServiceAuthentication contains a specific key.
        /// </summary>
        /// <param name="obj">The object key</param>
        public System.Boolean Contains(System.String obj)
        {
            return _dictionary.Contains(obj);
        }

        /// <summary>
        /// Clears all the ServiceConfigurationKeys
        /// </summary>
        public void Clear()
        {
            _dictionary.Clear();
        }

        /// <summary>
        /// Removes an object key from the ServiceAuthentication.
        /// </summary>
        /// <param name="obj">The key to remove.</param>
        public void Remove (System.String obj)
        {
            _dictionary.Remove(obj);
        }
        
        #region Internal Methods
                
        /// <summary>
        /// Called by ServiceConfiguration's copy constructor, so cloning a configuration yields an
        /// authentication re-parented to the new configuration.
        /// </summary>
        internal ServiceAuthentication DeepClone(ServiceConfiguration parent)
        {
            return new ServiceAuthentication(this, parent);
        }
        
        #endregion

        #region ISerializeable Methods

        public XmlSchema GetSchema()
		{
			throw new Exception("The method or operation is not implemented.");
		}

		public void ReadXml(XmlReader reader)
		{
            // The reader must be positioned on the serviceauthentication element, as XmlSerializer
            // leaves it. If it is elsewhere nothing is read, but the mode below is still
            // recomputed from the current property values.
            if (reader.IsStartElement(ServiceLookupResource.ServiceAuthentication))
            {
                // An empty element is skipped before its attributes are read, so every property
                // keeps its prior value, which is the constructor default when XmlSerializer
                // created this object.
                if (!reader.IsEmptyElement)
                {
                    // A missing attribute sets SecurityProvider, OAuthResourceId or
                    // OAuthResourceAudience to null, because GetAttribute returns null for it.
                    this.SecurityProvider = reader.GetAttribute(ServiceLookupResource.SecurityProvider);
                    this.OAuthResourceId = reader.GetAttribute(ServiceLookupResource.OAuthResourceId);
                    this.OAuthResourceAudience = reader.GetAttribute(ServiceLookupResource.OAuthResourceAudience);
                    // Impersonate and IsRequired default to true. Any value other than the exact
                    // lowercase text "false" yields true, including a missing attribute or
                    // "False".
                    this.Impersonate = System.Boolean.Parse(reader.GetAttribute(ServiceLookupResource.Impersonate) == "false" ? Boolean.FalseString : Boolean.TrueString);
                    this.IsRequired = System.Boolean.Parse((reader.GetAttribute(ServiceLookupResource.IsRequired) == "false" ? Boolean.FalseString : Boolean.TrueString));
                    // These three flags default the opposite way and become true only for the
                    // exact text "true". WriteXml writes lowercase, so its own output reads back
                    // unchanged.
                    this.EnforceImpersonation = System.Boolean.Parse(reader.GetAttribute(ServiceLookupResource.EnforceImpersonation) == "true" ? Boolean.TrueString : Boolean.FalseString);
                    this.CacheOAuthTokenForServiceAccount = System.Boolean.Parse(reader.GetAttribute(ServiceLookupResource.CacheOAuthTokenForServiceAccount) == "true" ? Boolean.TrueString : Boolean.FalseString);
                    this.UseOAuth = System.Boolean.Parse(reader.GetAttribute(ServiceLookupResource.UseOAuth) == "true" ? Boolean.TrueString : Boolean.FalseString);

                    // Moves past the opening tag so that the loop below sees the child elements.
                    reader.ReadStartElement(ServiceLookupResource.ServiceAuthentication);

                    // Every child element becomes a dictionary entry under its own element name,
                    // not only the four that WriteXml emits. If a name repeats, the last value
                    // wins.
                    while (reader.IsStartElement())
                    {
                        if(reader.IsEmptyElement)
                        {
                            // A self-closing child is stored as an empty string and then skipped.
                            this.Add(reader.Name, String.Empty);
                            reader.Skip();
                        }
                        else
                        {
                            String name = reader.Name;
                            // ReadElementString returns the text content and moves past the end
                            // tag; it throws if the child contains nested elements.
                            String value = reader.ReadElementString();
                            this.Add(name, value);
                        }
                    }

                    // Consumes the closing serviceauthentication tag, leaving the reader on
                    // whatever follows for the caller to handle.
                    reader.ReadEndElement();
                }
                else
                {
                    reader.Skip();
                }
            }
            
            // Set the Authentication Mode
            SetServiceAuthenticationMode();
		}

        /// <summary>
        /// Takes the first matching rule in a fixed priority: OAuth, then Impersonate, then SSO
        /// when a security provider is named, then ServiceAccount when the user name is null or
        /// empty, otherwise Static. For example, UseOAuth false, Impersonate false,
        /// SecurityProvider empty and UserName "svc" gives Static. The same values with Impersonate
        /// true give Impersonate, whatever the rest say.
        /// </summary>
        private void SetServiceAuthenticationMode()
        {
            AuthenticationMode authenticationMode;
            if (this.UseOAuth)
            {
                authenticationMode = AuthenticationMode.OAuth;
            }
            else if (this.Impersonate)
            {
                authenticationMode = AuthenticationMode.Impersonate;
            }
            else if (!String.IsNullOrEmpty(this.SecurityProvider))
            {
                authenticationMode = AuthenticationMode.SSO;
            }
            else if (String.IsNullOrEmpty(this.UserName))
            {
                authenticationMode = AuthenticationMode.ServiceAccount;
            }
            else
            {
                authenticationMode = AuthenticationMode.Static;
            }

            _authenticationMode = authenticationMode;
        }

		/// <summary>
		/// Writes only the content, because XmlSerializer writes the surrounding
		/// serviceauthentication element from the XmlRoot attribute. The attributes must come
		/// before any child element, since a writer cannot add attributes once element content has
		/// started.
		/// </summary>
		public void WriteXml(XmlWriter writer)
		{
            writer.WriteAttributeString(ServiceLookupResource.SecurityProvider, this.SecurityProvider);
            writer.WriteAttributeString(ServiceLookupResource.OAuthResourceId, this.OAuthResourceId);
            writer.WriteAttributeString(ServiceLookupResource.OAuthResourceAudience, this.OAuthResourceAudience);
            // Booleans are lowercased because ReadXml compares against the exact strings "false"
            // and "true".
            writer.WriteAttributeString(ServiceLookupResource.Impersonate, this.Impersonate.ToString().ToLowerInvariant());
            writer.WriteAttributeString(ServiceLookupResource.IsRequired, this.IsRequired.ToString().ToLowerInvariant());
            writer.WriteAttributeString(ServiceLookupResource.EnforceImpersonation, this.EnforceImpersonation.ToString().ToLowerInvariant());
            writer.WriteAttributeString(ServiceLookupResource.CacheOAuthTokenForServiceAccount, this.CacheOAuthTokenForServiceAccount.ToString().ToLowerInvariant());
            writer.WriteAttributeString(ServiceLookupResource.UseOAuth, this.UseOAuth.ToString().ToLowerInvariant());

            // Only these four dictionary entries are written. Any other keys, such as those from
            // assembly attributes, are lost on a write and read round trip, and SessionUserName is
            // never written.
            writer.WriteElementString(ServiceLookupResource.UserName, this.UserName);
            writer.WriteElementString(ServiceLookupResource.Password, this.Password);
            writer.WriteElementString(ServiceLookupResource.Extra, this.Extra);
            writer.WriteElementString(ServiceLookupResource.OAuthToken, this.OAuthToken);
		}
        
        #endregion

        #region IEnumerable Methods

        /// <summary>
        /// Yields DictionaryEntry items with string keys and values, the four credential entries
        /// included.
        /// </summary>
        public System.Collections.IEnumerator GetEnumerator()
        {
            return _dictionary.GetEnumerator();
        }
        
        #endregion
    }
    
    #endregion
}
