/*
 * Builds and stores a request for a service to extend one of its objects. The request holds the
 * service name, its guid, its instance type, the extend request and a collection of extend objects
 * that is created on first use. LoadObject copies an existing service object into the first extend
 * object, and BuildExecutePackage turns that same first item into an XML string; both index
 * ExtendObjects[0], so the collection must already hold an item. OnLoad and OnSave persist the
 * full state through ISerializationInfo, while ReadXml and WriteXml carry only the name, the guid
 * and the extend objects inside a "serviceextend" element.
 */
using System;
using System.Xml;
using System.Xml.XPath;
using SourceCode.Framework;


namespace SourceCode.SmartObjects.Authoring
{
	/// <summary>
	/// Defines the ServiceExtender object for the SmartObject Authoring framework.
	/// </summary>
	public class ServiceExtender: PersistableContainerObjectXmlTextSerializable
	{
		/// <summary>
		/// These two strings start as String.Empty in Construct, so their getters return an empty
		/// string rather than null until Dispose runs.
		/// </summary>
		string _serviceInstanceType;
		string _serviceName;
		bool _canExtend;
		ServiceExtendRequest _extendRequest;
		Guid _serviceGuid;
		MetaDataDefinition _serviceMetaData;
		ExtendObjectCollection _extendObjects;


		internal ServiceExtender()
		{
			Construct();
		}

		/// <summary>
		/// The container is set before Construct runs, so it is already in place when the lazy
		/// getters pass this object to new children.
		/// </summary>
		internal ServiceExtender(PersistableContainerObjectXmlTextSerializable container)
		{
			base.Container = container;

			Construct();
		}

		private void Construct()
		{
			base.IsPublicCreatable = false;

			this._serviceName = String.Empty;
			this._serviceInstanceType = String.Empty;

		}

		/// <summary>
		/// Children are disposed only when disposing is true. The references are cleared either
		/// way, and the IsDisposed check makes a second call return at once.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (this.IsDisposed)
				return;

			if (disposing)
			{
				if (_serviceMetaData != null)
					_serviceMetaData.Dispose();

				if (_extendObjects != null)
					_extendObjects.Dispose();
			}
			_serviceMetaData = null;
			_extendObjects = null;
			_serviceName = null;
			_serviceInstanceType = null;

			base.Dispose(disposing);
		}

		/// <summary>
		/// Sets or returns the name of the SmartObject Service
		/// </summary>
		public string ServiceName
		{
			get { return this._serviceName; }
			internal set { base.OnNotifyPropertyChanged("ServiceName", ref this._serviceName, value); }
		}

		/// <summary>
		/// Set or returns the Servce Guid
		/// </summary>
		public Guid ServiceGuid
		{
			get { return this._serviceGuid; }
			internal set { base.OnNotifyPropertyChanged("ServiceGuid", ref this._serviceGuid, value); }
		}

		/// <summary>
		/// Sets or returns the Service Instance Type
		/// </summary>
		public string ServiceInstanceType
		{
			get { return this._serviceInstanceType; }
			internal set { base.OnNotifyPropertyChanged("ServiceInstanceType", ref this._serviceInstanceType, value); }
		}

		/// <summary>
		/// Returns a collection of definition for Service Objects that require extension
		/// </summary>
		public ExtendObjectCollection ExtendObjects
		{
			// The collection is created here on first read, so callers never get null. OnSave
			// reads the field instead, so saving does not create an empty collection.
			get
			{
				if (_extendObjects == null)
					_extendObjects = new ExtendObjectCollection(this);

				return _extendObjects;
			}
			internal set { base.OnNotifyPropertyChanged("ServiceInstanceType", ref this._extendObjects, value); }
		}

		/// <summary>
		/// Returns ServiceExtendRequests value
		/// </summary>
		public ServiceExtendRequest ExtendRequest
		{
			get { return this._extendRequest; }
			// This setter assigns the field directly and, unlike the other setters, does not go
			// through OnNotifyPropertyChanged.
			internal set { this._extendRequest = value; }
		}

		/// <summary>
		/// Sets or returns Child of Service MetaData Object
		/// </summary>
		internal MetaDataDefinition ServiceMetaData
		{
			get
			{
				if (_serviceMetaData == null)
					_serviceMetaData = new MetaDataDefinition(this);

				return _serviceMetaData;
			}
			set { base.OnNotifyPropertyChanged("ServiceMetaData", ref this._serviceMetaData, value); }
		}

		/// <summary>
		/// Sets or returns an indicator if for the Service Type supports extensions.
		/// </summary>
		internal bool CanExtend
		{
			get { return this._canExtend; }
			set { base.OnNotifyPropertyChanged("CanExtend", ref this._canExtend, value); }
		}

		/// <summary>
		/// Builds an Execute Package for the ServiceExtender
		/// </summary>
		/// <returns>Returns XML ExecutePackage</returns>
		internal string BuildExecutePackage()
		{
			//Get Teh Extend Object
			ExtendObject extendObject = this.ExtendObjects[0];

			//Create the Document Element
			XmlDocument doc = new XmlDocument();
			// Builds the root serviceinstance element. Guid.ToString gives the 36-character
			// hyphenated form, which is the form OnLoad and ReadXml read back with new Guid.
			XmlElement serviceInstance = doc.CreateElement("serviceinstance");
			serviceInstance.SetAttribute("name", this.ServiceName);
			serviceInstance.SetAttribute("guid", this.ServiceGuid.ToString());
			doc.AppendChild(serviceInstance);

			//Create Extension xml element
			XmlElement serviceExtend = doc.CreateElement("serviceextend");
			// The enum's name is written in lower case. Any enum value with a matching name is
			// written the same way.
			serviceExtend.SetAttribute("extendrequest", this.ExtendRequest.ToString().ToLowerInvariant());

			XmlElement serviceExtendObject = doc.CreateElement("objects");
			XmlElement serviceExtendObjectData = doc.CreateElement("objectdata");
			serviceExtendObjectData.SetAttribute("name", extendObject.Name);
			serviceExtendObjectData.SetAttribute("type", extendObject.Type);
			
			//Add Object MetaData
			XmlElement objectMetaData = extendObject.Metadata.GetAsXmlElement(doc);
			// Each metadata element is created by the same doc that owns the tree, because
			// XmlDocument only accepts nodes made from itself.
			serviceExtendObjectData.AppendChild(objectMetaData);
			
			//Add Properties 
			XmlElement serviceObjectProperties = doc.CreateElement("properties");
			XmlElement serviceObjectProperty;
			for (int i =0; i < extendObject.Properties.Count; i++)
			{
				serviceObjectProperty = doc.CreateElement("propertydata");
				serviceObjectProperty.SetAttribute("name", extendObject.Properties[i].Name);
				serviceObjectProperty.SetAttribute("sotype", extendObject.Properties[i].Type.ToString().ToLowerInvariant());
				serviceObjectProperty.SetAttribute("extendtype", extendObject.Properties[i].ExtendType.ToString().ToLowerInvariant());
				XmlElement propertyMetadata = extendObject.Properties[i].Metadata.GetAsXmlElement(doc);
				serviceObjectProperty.AppendChild(propertyMetadata);
				serviceObjectProperties.AppendChild(serviceObjectProperty);
			}
			serviceExtendObjectData.AppendChild(serviceObjectProperties);

			//Add Methods
			XmlElement serviceObjectMethods = doc.CreateElement("methods");
			XmlElement serviceObjectMethod;
			for (int i =0; i < extendObject.Methods.Count; i++)
			{
				// Only methods whose IsDefined is false are written. Methods already defined are
				// left out of the package.
				if (!extendObject.Methods[i].IsDefined)
				{
					serviceObjectMethod = doc.CreateElement("methoddata");
					serviceObjectMethod.SetAttribute("name", extendObject.Methods[i].Name);
					serviceObjectMethod.SetAttribute("type", extendObject.Methods[i].Type.ToString().ToLowerInvariant());
					serviceObjectMethod.SetAttribute("isisdefined", extendObject.Methods[i].IsDefined.ToString().ToLowerInvariant());
					XmlElement methodMetadata = extendObject.Methods[i].Metadata.GetAsXmlElement(doc);
					serviceObjectMethod.AppendChild(methodMetadata);
					serviceObjectMethods.AppendChild(serviceObjectMethod);
				}
			}
			serviceExtendObjectData.AppendChild(serviceObjectMethods);



			serviceExtendObject.AppendChild(serviceExtendObjectData);
			serviceExtend.AppendChild(serviceExtendObject);
			serviceInstance.AppendChild(serviceExtend);
			// The child elements are added bottom-up, and OuterXml then returns the whole tree as
			// one string with no XML declaration.
			return doc.OuterXml;
		}

		/// <summary>
		/// Fills a method indicator from a node that may hold "properties" and "extendtypes"
		/// children. Each part is optional, and a missing or childless node adds nothing.
		/// </summary>
		private void BuildMethodIndicator(MethodIndicator methodIndicator, ExtendObject extendObject, XPathNavigator indicatorNode)
		{
			XPathNavigator propsNode = indicatorNode.SelectSingleNode("properties");
			if (propsNode != null && propsNode.HasChildren)
			{
				foreach (XPathNavigator propNode in propsNode.Select("property"))
				{
					// Property names that are not in the extend object return -1 and are skipped
					// without error.
					int index = extendObject.Properties.GetIndexByName(propNode.GetAttribute("name", String.Empty));
					if (index != -1)
					{
						methodIndicator.Properties.Add(extendObject.Properties[index]);
					}
				}
			}

			XPathNavigator extendTypesNode = indicatorNode.SelectSingleNode("extendtypes");
			if (extendTypesNode != null && extendTypesNode.HasChildren)
			{
				foreach (XPathNavigator extendTypeNode in extendTypesNode.Select("extendtype"))
				{
				    // Enum.Parse ignores case here. A name that matches no member, or a missing
				    // attribute (an empty string), throws ArgumentException and stops the loop.
				    ExtendPropertyType v_et = (ExtendPropertyType) Enum.Parse(typeof(ExtendPropertyType), extendTypeNode.GetAttribute("name", String.Empty), true);
						methodIndicator.ExtendTypes.Add(v_et);
				}
			}
		}

		/// <summary>
		/// Loads teh Extend Object from an existing object definition
		/// </summary>
		/// <param name="updateObject"></param>
		internal void LoadObject(ServiceObject updateObject)
		{
			// The object's metadata is assigned as is. Each property's metadata below is passed
			// through Clone before it is assigned.
			this.ExtendObjects[0].Name = updateObject.Name;
			this.ExtendObjects[0].Metadata = updateObject.Metadata;
			// The properties are cleared first, so loading twice replaces the list instead of
			// adding to it.
			this.ExtendObjects[0].Properties.Clear();
			foreach (ServiceObjectProperty serviceObjectProperty in updateObject.Properties)
			{
				ExtendObjectProperty serviceExtendProperty = new ExtendObjectProperty();
				serviceExtendProperty.Name = serviceObjectProperty.Name;
				serviceExtendProperty.Type = serviceObjectProperty.Type;
				serviceExtendProperty.Metadata = serviceObjectProperty.Metadata.Clone<MetaDataDefinition>();
				serviceExtendProperty.ExtendType = serviceObjectProperty.ExtendType;
				serviceExtendProperty.ServicePropertyType = serviceObjectProperty.ServicePropertyType;
				this.ExtendObjects[0].Properties.Add(serviceExtendProperty);
			}
		}


		/// <summary>
		/// Loads in Object from Serialization Info
		/// </summary>
		/// <param name="content"></param>
		protected override void OnLoad(ISerializationInfo content)
		{
			base.OnLoad(content);

			if (content.HasProperty("ServiceName"))
				this.ServiceName = content.GetPropertyAsString("ServiceName");
			if (content.HasProperty("ServiceGuid"))
				this.ServiceGuid = new Guid(content.GetPropertyAsString("ServiceGuid"));
			if (content.HasProperty("ServiceInstanceType"))
				this.ServiceInstanceType = content.GetPropertyAsString("ServiceInstanceType");
			if (content.HasProperty("ServiceMetaData"))
				content.GetPropertyAsPersistableObject("ServiceMetaData", this.ServiceMetaData);
			if (content.HasProperty("CanExtend"))
				this.CanExtend = content.GetPropertyAsBoolean("CanExtend");
			if (content.HasProperty("ExtendObjects"))
				content.GetListProperty("ExtendObjects", this.ExtendObjects);

			// The modified flag is cleared last, after all the setters above have run, so a
			// freshly loaded object starts out unmodified.
			SetModified(false);
		}
		/// <summary>
		/// Save Extender to Serialization Info
		/// </summary>
		/// <param name="content"></param>
		protected override void OnSave(ISerializationInfo content)
		{
			base.OnSave (content);

			if (!String.IsNullOrEmpty(this._serviceName))
				content.SetProperty("ServiceName", this._serviceName);
			// An empty guid is not stored. On load, a missing ServiceGuid leaves the field at its
			// default, which is Guid.Empty, so the value comes back the same.
			if (this._serviceGuid != Guid.Empty)
				content.SetProperty("ServiceGuid", this._serviceGuid.ToString());
			if (!String.IsNullOrEmpty(this._serviceInstanceType))
				content.SetProperty("ServiceInstanceType", this._serviceInstanceType);
			if (this._serviceMetaData != null)
				content.SetProperty("ServiceMetaData", this._serviceMetaData);
			if (!String.IsNullOrEmpty(this._serviceName))
				content.SetProperty("CanExtend", this._canExtend);
			// The list is written only when it holds items. An absent list leaves the collection
			// as it was when loading.
			if (this._extendObjects != null && this._extendObjects.Count > 0)
				content.SetListProperty("ExtendObjects", this.ExtendObjects);

			SetModified(false);
		}

		/// <summary>
		/// Defines non public instance object for serialization purposes
		/// </summary>
		/// <param name="name"></param>
		/// <returns></returns>
		protected override PersistableObject CreateNonPublicInstance(string name)
		{
			// The framework asks by type name for items it cannot create through a public
			// constructor. This class answers for "ExtendObject" and passes every other name to
			// the base.
			if (name == "ExtendObject")
				return new ExtendObject();

			return base.CreateNonPublicInstance (name);
		}

 

		/// <summary>
		/// Serializes the object from XMl
		/// </summary>
		/// <param name="reader"></param>		
		public override void ReadXml(XmlTextReader reader)
		{
			// IsStartElement first moves past whitespace and comments. If the reader is not on a
			// serviceextend element, nothing is read and nothing is consumed.
			if (reader.IsStartElement("serviceextend"))
			{
				string strServiceName = reader.GetAttribute("servicename");
				string strServiceGuid = reader.GetAttribute("serviceguid");
				if (strServiceName != null)
					this.ServiceName = strServiceName;

				if (strServiceGuid != null)
					this.ServiceGuid = new Guid(strServiceGuid);

				// An empty <serviceextend/> has no end tag to pair with ReadStartElement, so it is
				// skipped as a whole instead.
				if (!reader.IsEmptyElement)
				{
					// Read Extend object
					reader.ReadStartElement("serviceextend");
					// The extend-object collection reads its own element and leaves the reader on
					// this element's end tag, which the next line consumes.
					this.ExtendObjects.ReadXml(reader);
					reader.ReadEndElement();
				}
				else
				{
					reader.Skip();
				}	
			}
		}

		/// <summary>
		/// Serializes the object to XMl
		/// </summary>
		/// <param name="writer"></param>
		public override void WriteXml(XmlTextWriter writer)
		{
			// Both attributes are always written, even when empty. This matches ReadXml, which
			// reads only these two, so the instance type, metadata, CanExtend and extend request
			// are not kept in this form.
			writer.WriteStartElement("serviceextend");
			writer.WriteAttributeString("servicename", this.ServiceName);
			writer.WriteAttributeString("serviceguid", this.ServiceGuid.ToString());
			// Add ExtendObject
			this.ExtendObjects.WriteXml(writer);
			writer.WriteEndElement();
		}
	}
}
