/*
 * Defines part of the SmartObject authoring model: a helper that unwraps nested exceptions, an
 * import exception with its detail record, and three persistable definition types. An
 * AssociationDefinition sits inside a SmartObjectDefinition and owns a collection of
 * AssociatedProperty items, display and metadata objects, and a ServiceExtender that describes the
 * composite service object on the other side; each of these is created on first read.
 * AssociationDefinition and AssociatedProperty persist through OnSave/OnLoad and also through
 * nested XML elements read and written in a fixed order. DefaultMethod persists through
 * ISerializationInfo and refers to its method by name. Each type finds its siblings through
 * ContainedList by reaching into its container.
 */
using System;
using System.IO.IsolatedStorage;

using System.Xml;
using System.Xml.Serialization;

using System.Collections;


using System.Collections.Generic;

using SourceCode.Framework;


namespace SourceCode.SmartObjects.Authoring
{
	public static class WriteOutput
	{
		#region Write
		public static void Write(string outputString)
		{

		}
		#endregion
	}

	public static class ErrorHandling
	{
		/// <summary>
		/// Follows InnerException links recursively and returns the deepest exception. For A
		/// wrapping B wrapping C it returns C; an exception with no inner exception is returned as
		/// is.
		/// </summary>
		public static System.Exception GetInnerException(System.Exception ex)
		{
			return returnInner(ex);
		}

		private static System.Exception returnInner(System.Exception mainException)
		{
			if(mainException.InnerException==null)
			{
				return mainException; 
			}
			else
				return returnInner(mainException.InnerException);            
		}
	}

	public class ImportException : Exception
	{
		/// <summary>
		/// Holds the item, description and reason of a failed import. Every constructor sets it;
		/// the constructor that takes only the data keeps the default exception message.
		/// </summary>
		private ImportExceptionData _importExceptionData;
		public ImportException(string message, ImportExceptionData importExceptionData)
			: base(message)
		{
			_importExceptionData = importExceptionData;
		}

		public ImportException(string message, System.Exception innerException,ImportExceptionData importExceptionData)
			: base(message,innerException)
		{
			_importExceptionData = importExceptionData;
		}

		public ImportException(ImportExceptionData importExceptionData)
		{
			_importExceptionData= importExceptionData;
		}
	}

	public class ImportExceptionData
	{
		private string _item;
		private string _description;
		private string _reason;
		
		/// <summary>
		/// Because the constructor is internal, code outside this assembly can read and set the
		/// fields of a record it receives but cannot create one.
		/// </summary>
		internal ImportExceptionData()
		{
		}

		public string Item
		{
			get{return _item;}
			set{_item=value;}
		}
		public string Description
		{
			get{return _description;}
			set{_description=value;}
		}
		public string Reason
		{
			get{return _reason;}
			set{_reason=value;}
		}
	}

	#region AssociatedProperty
	/// <summary>
	/// One property mapping inside an association: Name, the MapTo target, an optional
	/// CompositeProperty and metadata. Apart from Name, the setters are internal, so other
	/// assemblies can read these values but not assign them.
	/// </summary>
	public class AssociatedProperty : PersistableContainerObjectXmlTextSerializable, IMetadata
	{
		MetaDataDefinition _metadata;
		string _mapTo;
		string _compositeProperty;

		internal AssociatedProperty()
		{
			// Not publicly creatable, so during loading the instance is built by
			// AssociationDefinition.CreateNonPublicInstance, which looks it up by name.
			IsPublicCreatable = false;
			_mapTo = string.Empty;
            _compositeProperty = string.Empty;
		}

		#region IPersistableObject
		protected override void Dispose(bool disposing)
		{
			if(IsDisposed)	return;

			// The owned metadata is disposed only on an explicit dispose, but the references are
			// dropped on both paths before base cleanup.
			if(disposing && _metadata!=null) _metadata.Dispose();
			_metadata=null;
			_mapTo = null;
            _compositeProperty = null;

			base.Dispose (disposing);
		}
		#endregion

		#region Interface Members for IMetaDataObject
		public MetaDataDefinition Metadata
		{
			get 
			{
				// Created on first read, so while the object is live this getter never returns
				// null; WriteXml relies on that to always emit a metadata element.
				if(_metadata == null)
					_metadata = new MetaDataDefinition(this);
				return _metadata;
			}
			internal set {this.OnNotifyPropertyChanged("Metadata", ref _metadata, value);}
		}
		#endregion

		#region MapTo
		public string MapTo
		{
			get {return _mapTo;}
			internal set {this.OnNotifyPropertyChanged("MapTo", ref _mapTo, value);}
		}
		#endregion

		//CompositeProperty
		public string CompositeProperty
		{
			get {return _compositeProperty;}
			internal set {this.OnNotifyPropertyChanged("CompositeProperty", ref _compositeProperty, value);}
		}


		public AssociationDefinition AssociationDefinition
		{
			get
			{
				// Null when the property is not inside an AssociationDefinition, and in that case
				// ContainedList also returns null.
				return Container as AssociationDefinition;
			}
		}

		#region ContainedList
		protected override IEnumerable ContainedList
		{
			get
			{
				return this.AssociationDefinition != null ? this.AssociationDefinition.AssociatedProperties : null;
			}
		}
		#endregion

		/// <summary>
		/// Overrides the base ToString. For this type, ToString and the DisplayName getter
		/// therefore return Name even when metadata holds a display name, while the inherited
		/// DisplayName setter writes to the metadata display name.
		/// </summary>
		public override string ToString()
		{
			return this.Name;
		}

		#region SerializationInfoProvider
		protected override void OnSave(ISerializationInfo content)
		{
			base.OnSave (content);
			
            // Empty strings and metadata that was never read are left out, so for a fresh object
            // OnLoad leaves those members at their constructor defaults.
            if (!string.IsNullOrEmpty(_compositeProperty)) content.SetProperty("CompositeProperty", _compositeProperty);
            
			if (_metadata != null) content.SetProperty("Metadata", _metadata);

			if (!string.IsNullOrEmpty(_mapTo)) content.SetProperty("MapTo", _mapTo);
			
			SetModified(false);
		}

		protected override void OnLoad(ISerializationInfo content)
		{
			base.OnLoad (content);
			
            if (content.HasProperty("CompositeProperty")) CompositeProperty = content.GetPropertyAsString("CompositeProperty");

			// Loads into the Metadata instance the getter creates instead of replacing it.
			if (content.HasProperty("Metadata")) content.GetPropertyAsPersistableObject("Metadata",Metadata);

			if (content.HasProperty("MapTo")) MapTo = content.GetPropertyAsString("MapTo");

			SetModified(false);
		}
		#endregion

		public override void ReadXml(XmlTextReader reader)
		{
			// Does nothing unless the reader is on a property start element. Each attribute is
			// optional; a missing attribute leaves the current value unchanged.
			if(reader.IsStartElement("property"))
			{
				if(reader.GetAttribute("name") != null)
					this.Name = reader.GetAttribute("name");

				if(reader.GetAttribute("mapto") != null)
					this.MapTo = reader.GetAttribute("mapto");

                if (reader.GetAttribute("compositeproperty") != null)
                    this.CompositeProperty = reader.GetAttribute("compositeproperty");

				this.ReadXmlAttributes(reader);
				
				// A non-empty element is entered, an optional metadata child is read and the end
				// tag is consumed; an empty element is passed over with Skip. In both cases the
				// reader ends up after this property.
				if(!reader.IsEmptyElement)
				{
					reader.ReadStartElement("property");
					if(reader.IsStartElement("metadata"))
					{
						Metadata.ReadXml(reader);
					}
					reader.ReadEndElement(); //associationproperty
				}
				else
					reader.Skip(); //empty associationproperty
			}
		}

		public override void WriteXml(System.Xml.XmlTextWriter writer)
		{
			// All three attributes are always written, even when empty. The validation attributes
			// follow, and metadata is written as the only child, which matches what ReadXml
			// accepts.
			writer.WriteStartElement("property");
				writer.WriteAttributeString("name",this.Name);
				writer.WriteAttributeString("mapto",this.MapTo);
                writer.WriteAttributeString("compositeproperty", this.CompositeProperty);
				
				this.WriteXmlAttributes(writer);
				
				this.Metadata.WriteXml(writer);

			writer.WriteEndElement();
		}
	}
	#endregion

	#region   AssociationDefinition
	/// <summary>
	/// An association from a SmartObject to a composite object. It carries the association type,
	/// the properties it maps, and the service extender that describes the other side.
	/// </summary>
	public class AssociationDefinition : PersistableContainerObjectXmlTextSerializable, IMetadata
	{
		string _smartObjectName;
		string _compositeObject;
		string _compositeAssociation;
		int _version;
		bool _delete;

		MetaDataDefinition _metadata;
		Display _associationDisplay;

		Guid _compositeObjectGuid;
		AssociationType _associationType;

		AssociatedPropertyCollection _associatedProperties;

		ServiceExtender _associationObjectExtender;

		/// <summary>
		/// Version -1 means no version: OnSave and WriteXml leave it out, and ReadXml restores -1
		/// when the attribute is missing. The type defaults to OneToMany, and CompositeAssociation
		/// starts as null, unlike the other strings.
		/// </summary>
		internal AssociationDefinition()
		{
			IsPublicCreatable = false;
			_smartObjectName = string.Empty;
			_compositeObject = string.Empty;
			_delete = false;
			_version = -1;
			_associationType = SourceCode.SmartObjects.Authoring.AssociationType.OneToMany;
		}

		#region IPersistableObject
		protected override void Dispose(bool disposing)
		{
			if(IsDisposed)	return;
			
			// Child objects are disposed only on an explicit dispose, but the references are
			// cleared on both paths, so a disposed definition holds none of them.
			if(disposing)
			{
				if(_metadata!=null) 		_metadata.Dispose();
				if(_associationDisplay!=null)		_associationDisplay.Dispose();
				if(_associatedProperties!=null)	_associatedProperties.Dispose(); 
				if(_associationObjectExtender!=null) _associationObjectExtender.Dispose(); 
			}
			
			_metadata=null;
			_associationDisplay=null;
			_associatedProperties=null;
			_associationObjectExtender = null;
			_smartObjectName = null;
			_compositeObject = null;

			base.Dispose (disposing);
		}
		#endregion

		#region Name
		/// <summary>
		/// Dont let the user change the Association name.  Eg. a relationship from a soproject to a solibrary will always have the name "MoveToSOLibrary"
		/// </summary>
		public override string Name
		{
			get {return _name;}
			set 
			{
				// Accepts a value only while the name is null or empty. The first name assigned,
				// whether by code, OnLoad or ReadXml, stays, and later assignments are silently
				// ignored.
				if(string.IsNullOrEmpty(_name)) base.Name = value;
			}
		}
		#endregion

		#region Read-only properties.
		public string SmartObjectName
		{
			get {return _smartObjectName;}
			internal set {OnNotifyPropertyChanged("SmartObjectName", ref _smartObjectName, value);}
		}

		public int Version
		{
			get {return _version;}
			internal set {this.OnNotifyPropertyChanged("Version", ref _version, value);}
		}
		#endregion

		#region Interface Members for IMetaDataObject
		public MetaDataDefinition Metadata
		{
			get 
			{
				if(_metadata == null)
					_metadata = new MetaDataDefinition(this);
				return _metadata;
			}
			internal set {this.OnNotifyPropertyChanged("Metadata", ref _metadata, value);}
		}
		#endregion

		#region Display - used to store the virtual display properties for metaDataView mode.
		public Display AssociationDisplay
		{
			get 
			{
				if(_associationDisplay == null)
					_associationDisplay = new Display(this);
				return _associationDisplay;
			}
			set {this.OnNotifyPropertyChanged("Display", ref _associationDisplay, value);}
		}
		#endregion

		#region Composite Object
		public string CompositeObject
		{
			get {return _compositeObject;}
			internal set {this.OnNotifyPropertyChanged("CompositeObject", ref _compositeObject, value);}
		}
		#endregion

		#region Composite Object Guid
		public Guid CompositeObjectGuid
		{
			get {return _compositeObjectGuid;}
			internal set {this.OnNotifyPropertyChanged("CompositeObjectGuid", ref _compositeObjectGuid, value);}
		}
		#endregion

		#region Composite Association
		public string CompositeAssociation
		{
			get {return _compositeAssociation;}
			internal set {this.OnNotifyPropertyChanged("CompositeAssociation", ref _compositeAssociation, value);}
		}
		#endregion

		#region AssociationType
		public AssociationType AssociationType
		{
			get {return _associationType;}
			set {this.OnNotifyPropertyChanged("AssociationType", ref _associationType, value);}
		}
		#endregion

		#region Associated Properties
		public AssociatedPropertyCollection AssociatedProperties
		{
			get
			{
				if(_associatedProperties == null)
					_associatedProperties = new AssociatedPropertyCollection(this);
				return _associatedProperties;
			}
		}
		#endregion

		#region AssociationServiceObject

        /// <summary>
        /// Returns the Service Object for the Many side of the Association.
        /// </summary>
        public ServiceObject AssociationServiceObject
		{
			get
			{
                ServiceObject so = null;
                // Reading AssociationObjectExtender creates the extender if needed. With no extend
                // objects the result is null; otherwise it is the preview service object of the
                // first extend object.
                if(this.AssociationObjectExtender.ExtendObjects.Count> 0)
                {
                    so = this.AssociationObjectExtender.ExtendObjects[0].GetPreviewServiceObject();
                }
                return so;
 			}
		}
		#endregion

		#region Container Object
		public SmartObjectDefinition SmartObjectDefinition
		{
			get
			{
				return Container as SmartObjectDefinition;
			}
		}
		#endregion

		#region ServiceObject
		/// <summary>
		/// Instanciate an ExtendObject for the association
		/// </summary>
		internal ServiceExtender AssociationObjectExtender
		{
			get 
			{
				if(_associationObjectExtender == null)
					_associationObjectExtender = new ServiceExtender(this);
				return _associationObjectExtender;
			}
			set {OnNotifyPropertyChanged("AssociationObjectExtender",ref _associationObjectExtender, value);}
		}
		#endregion

		#region Delete
		/// <summary>
		/// Doesnt need to be exceessable through an interface - but need to serialize across states. Delete associations are deleted from their SmartObject during saving.
		/// </summary>
		internal bool Delete
		{
			get {return _delete;}
			set {OnNotifyPropertyChanged("Delete",ref _delete, value);}
		}
		#endregion

		#region ContainedList
		protected override IEnumerable ContainedList
		{
			get
			{
				return (this.SmartObjectDefinition != null) ? this.SmartObjectDefinition.Associations : null;
			}
		}
		#endregion

		#region SerializationInfoProvider
		protected override void OnSave(ISerializationInfo content)
		{
			base.OnSave (content);
			
			// AssociationType is always written. Every other member is written only when it
			// differs from its empty or default marker: Version when not -1, Delete only when
			// true, the composite GUID as a string when it is not Guid.Empty, and child objects
			// only once they exist.
			content.SetProperty("AssociationType", _associationType);
			
			if (!string.IsNullOrEmpty(_smartObjectName)) content.SetProperty("SmartObjectName", _smartObjectName);

			if (_version != -1) content.SetProperty("Version", _version);
			
			if (_delete) content.SetProperty("Delete", _delete);

			if (_associationDisplay != null) content.SetProperty("AssociationDisplay", _associationDisplay);

			if (!string.IsNullOrEmpty(_compositeObject)) content.SetProperty("CompositeObject", _compositeObject);

			if (!string.IsNullOrEmpty(_compositeAssociation)) content.SetProperty("CompositeAssociation", _compositeAssociation);

			if (_compositeObjectGuid != Guid.Empty) content.SetProperty("CompositeObjectGuid", _compositeObjectGuid.ToString());

			if (_associationObjectExtender != null) content.SetProperty("AssociationObjectExtender", _associationObjectExtender);

			if (_metadata != null) content.SetProperty("Metadata", _metadata);

			if (_associatedProperties != null) content.SetListProperty("AssociatedProperties", _associatedProperties);
			
			SetModified(false);
		}

		protected override void OnLoad(ISerializationInfo content)
		{
			// Unlike the other types, this OnLoad calls base.OnLoad last. Base OnLoad sets Name
			// and then calls SetModified(false), so that call comes after all the property
			// assignments above.
			if (content.HasProperty("SmartObjectName")) SmartObjectName = content.GetPropertyAsString("SmartObjectName");

			if (content.HasProperty("Version")) Version = content.GetPropertyAsInteger("Version");

			if (content.HasProperty("Delete")) Delete = content.GetPropertyAsBoolean("Delete");

			// Child objects are filled through their getters, which create them when missing, so
			// existing instances are reused rather than replaced.
			if (content.HasProperty("AssociationDisplay")) content.GetPropertyAsPersistableObject("AssociationDisplay",AssociationDisplay);

			if (content.HasProperty("CompositeObject")) CompositeObject = content.GetPropertyAsString("CompositeObject");

			if (content.HasProperty("CompositeAssociation")) CompositeAssociation = content.GetPropertyAsString("CompositeAssociation");

			if (content.HasProperty("CompositeObjectGuid")) CompositeObjectGuid = content.GetPropertyAsGuid("CompositeObjectGuid");

			if (content.HasProperty("AssociationType")) AssociationType= (AssociationType)content.GetPropertyAsEnum("AssociationType", typeof(AssociationType));
			
			if (content.HasProperty("AssociationObjectExtender")) content.GetPropertyAsPersistableObject("AssociationObjectExtender",AssociationObjectExtender);

			if (content.HasProperty("Metadata")) content.GetPropertyAsPersistableObject("Metadata",Metadata);
			
			if (content.HasProperty("AssociatedProperties")) content.GetListProperty("AssociatedProperties", AssociatedProperties);

			base.OnLoad(content);
		}

		/// <summary>
		/// Called with a type name during loading. AssociatedProperty has an internal constructor
		/// and is not publicly creatable, so it is built here; any other name is passed on to the
		/// base.
		/// </summary>
		protected override PersistableObject CreateNonPublicInstance(string name)
		{
			switch (name)
			{
				case "AssociatedProperty":
					return new AssociatedProperty();
				default:
					return base.CreateNonPublicInstance (name);
			}
		}


		#endregion

		#region CreateNewService
		internal void CreateAssociatedExtender(string compositeObjectName, ExtendObjectProperty[] compositeProperties, ServiceInstance compositeServiceInstance)
		{
			// The service identity is copied from the composite service instance, and its metadata
			// is cloned so the extender does not share that instance's metadata object.
			this.AssociationObjectExtender.ServiceGuid = compositeServiceInstance.Guid;
			this.AssociationObjectExtender.ServiceInstanceType = compositeServiceInstance.ServiceType;
			this.AssociationObjectExtender.ServiceMetaData = compositeServiceInstance.Metadata.Clone<MetaDataDefinition>();
			this.AssociationObjectExtender.ServiceName = compositeServiceInstance.Name;

			ExtendObject extendObject;
			// If an extend object is already found under compositeObjectName, it is reused.
			// Otherwise a new one comes from the service instance, gets a name derived from the
			// display name, has that display name set, and is added.
			int lastExtendObject = this.AssociationObjectExtender.ExtendObjects.GetItemIndex(compositeObjectName);
			if(lastExtendObject != -1)
			{
				extendObject =  this.AssociationObjectExtender.ExtendObjects[lastExtendObject];
			}
			else
			{
				extendObject = compositeServiceInstance.GetCreateExtender();
				extendObject.Name = SmartObjectDefinition.GetNameFromDisplay(compositeObjectName);
				extendObject.Metadata.DisplayName = compositeObjectName;

				this.AssociationObjectExtender.ExtendObjects.Add(extendObject);
			}
            
			// Merges properties by name: a matching property is updated in place, a new name is
			// appended, and existing properties missing from compositeProperties are left
			// untouched. Every field is overwritten, and the metadata is cloned for each property.
			foreach (ExtendObjectProperty property in compositeProperties)
			{
				ExtendObjectProperty extendObjectProperty;
                int lastExtendObjectProp = extendObject.Properties.GetIndexByName(property.Name);
				if(lastExtendObjectProp != -1)
				{
                    extendObjectProperty = extendObject.Properties[lastExtendObjectProp];
                }
				else
				{
                    extendObjectProperty = new ExtendObjectProperty();
                    extendObject.Properties.Add(extendObjectProperty);
				}
                extendObjectProperty.Name = property.Name;
				extendObjectProperty.Metadata = property.Metadata.Clone<MetaDataDefinition>();
				extendObjectProperty.Type = property.Type;
				extendObjectProperty.ServicePropertyType = property.ServicePropertyType;
                extendObjectProperty.ExtendType = property.ExtendType;
            }
        }
		#endregion

		#region XmlTextReader overrides
		public override void ReadXml(XmlTextReader reader)
		{
			if(reader.IsStartElement("association"))
			{
				// The name takes effect only if the definition has no name yet, as the Name setter
				// requires.
				this.Name = reader.GetAttribute("name");
				this.SmartObjectName = reader.GetAttribute("soname");

				
				string guidStr = reader.GetAttribute("guid");
				// Guid is replaced only when the attribute is present; a malformed value makes the
				// Guid constructor throw FormatException.
				if(guidStr != null)
				{
					this.Guid = new Guid(guidStr);
				}

				// A missing version attribute gives -1, the "no version" marker that WriteXml omits.
				this.Version = reader.GetAttribute("version") != null ? Convert.ToInt32(reader.GetAttribute("version")) : -1;
				
				// Parsed without regard to case because WriteXml writes the enum name in lower
				// case. The delete attribute is likewise written in lower case and read back with
				// bool.Parse.
				if(reader.GetAttribute("associationtype") != null)
					AssociationType = (AssociationType)(Enum.Parse(typeof(AssociationType),reader.GetAttribute("associationtype"),true));

				if(reader.GetAttribute("compositeobject") != null)
					this.CompositeObject = reader.GetAttribute("compositeobject");

				if(reader.GetAttribute("compositeguid") != null)
					this.CompositeObjectGuid = new Guid(reader.GetAttribute("compositeguid"));

				if(reader.GetAttribute("compositeassociation") != null)
					this.CompositeAssociation = reader.GetAttribute("compositeassociation");

				if(reader.GetAttribute("delete") != null)
					Delete = bool.Parse(reader.GetAttribute("delete"));

				this.ReadXmlAttributes(reader);

				// Child elements are read in a fixed order (display, metadata, associated
				// properties, then an optional serviceextend), which must match the order WriteXml
				// writes them.
				reader.ReadStartElement("association");  //association
				
				this.AssociationDisplay.ReadXml(reader);

				this.Metadata.ReadXml(reader);

				this.AssociatedProperties.ReadXml(reader);
				
				if(reader.IsStartElement("serviceextend"))
				{
					this.AssociationObjectExtender.ReadXml(reader);
				}

				reader.ReadEndElement(); //association
			}
		}

		public override void WriteXml(XmlTextWriter writer)
		{
			writer.WriteStartElement("association");
				writer.WriteAttributeString("name",this.Name);
				writer.WriteAttributeString("soname",this.SmartObjectName);
				writer.WriteAttributeString("guid",this.Guid.ToString());				
				writer.WriteAttributeString("compositeobject",this.CompositeObject);
				writer.WriteAttributeString("compositeguid",this.CompositeObjectGuid.ToString());
				// ReadXml parses this lower-cased enum text, and the bool text on the next line,
				// back without regard to case.
				writer.WriteAttributeString("associationtype",this.AssociationType.ToString().ToLowerInvariant());
				writer.WriteAttributeString("delete",this.Delete.ToString().ToLowerInvariant());
				writer.WriteAttributeString("compositeassociation",this.CompositeAssociation);
				if(this.Version != -1)
				{
					writer.WriteAttributeString("version",this.Version.ToString());
				}

				this.WriteXmlAttributes(writer);
				this.AssociationDisplay.WriteXml(writer);
				this.Metadata.WriteXml(writer);
				this.AssociatedProperties.WriteXml(writer);

				// The extender element is written only when it has extend objects, and ReadXml
				// treats that element as optional to match. Reading the property here creates an
				// empty extender if none existed.
				if(this.AssociationObjectExtender.ExtendObjects.Count > 0)
				{
					this.AssociationObjectExtender.WriteXml(writer);
				}

			writer.WriteEndElement();
		}
		#endregion
	}
	#endregion

	#region DefaultMethod
	/// <summary>
	/// Links a SmartObjectDefault to one of its methods for a given DefaultMethodType, which
	/// defaults to List.
	/// </summary>
	public class DefaultMethod : PersistableContainerObjectXmlTextSerializable
	{
		string _methodName;
		DefaultMethodType _type;
		SmartMethodDefinition _method;

		internal DefaultMethod()
		{
			Construct();
		}
		/// <summary>
		/// This constructor sets Container first; both constructors share Construct for the
		/// remaining defaults.
		/// </summary>
		internal DefaultMethod(SmartObjectDefault container)
		{
			Container = container;
			Construct();
		}
		void Construct()
		{
			IsPublicCreatable = false;
			_type = DefaultMethodType.List;
		}

		#region IPersistableObject
		protected override void Dispose(bool disposing)
		{
			if(IsDisposed)	return;

			// The referenced method definition is disposed together with this object when
			// disposing is true.
			if(disposing && _method!=null) _method.Dispose();
			_method=null;
			_methodName = null;
			base.Dispose (disposing);
		}
		#endregion
		
		#region Type
		public DefaultMethodType Type
		{
			get {return _type;}
			internal set {OnNotifyPropertyChanged("Type", ref _type, value);}
		}
		#endregion

		#region Method
		public SmartMethodDefinition Method
		{
			get {return _method;}
			internal set {OnNotifyPropertyChanged("Method", ref _method, value, true);}
		}
		#endregion

		public SmartObjectDefault SmartObjectDefault
		{
			get {return Container as SmartObjectDefault;}
		}

		/// <summary>
		/// Retrieve the Method name.  We get it from the Method object if it isn't null, otherwise we use a member var to link it to an existing method object in the loaded .sod file.
		/// </summary>
		internal string MethodName
		{
			// While Method is null, the name loaded by OnLoad is returned instead; once a Method
			// is assigned, its current name is returned.
			get
			{
				if(Method != null)
					return Method.Name;
				else
					return _methodName;
			}
		}

		#region ContainedList
		protected override IEnumerable ContainedList
		{
			get
			{
				return (this.SmartObjectDefault != null ) ? this.SmartObjectDefault.DefaultMethods : null;
			}
		}
		#endregion

		public override void WriteXml(XmlTextWriter writer)
		{
			// Both XML text methods throw with the resource message; this type's state is saved
			// and loaded through OnSave and OnLoad.
			throw new Exception(SourceCode.SmartObjects.Authoring.Properties.Resources.ErrorMethodNotImplemented);
		}

		public override void ReadXml(XmlTextReader reader)
		{
			throw new Exception(SourceCode.SmartObjects.Authoring.Properties.Resources.ErrorMethodNotImplemented);
		}

		#region SerializationInfoProvider
		protected override void OnSave(ISerializationInfo content)
		{
			base.OnSave (content);
			
			// Type is always saved as its enum name. The method is saved by name rather than as an
			// object, and is skipped when neither Method nor a loaded name is set.
			content.SetProperty("Type", _type.ToString());

			if (!string.IsNullOrEmpty(MethodName)) content.SetProperty("Method", MethodName);

			SetModified(false);
		}
		
		protected override void OnLoad(ISerializationInfo content)
		{
			base.OnLoad (content);
			if (content.HasProperty("Type")) Type = (DefaultMethodType) content.GetPropertyAsEnum("Type", typeof(DefaultMethodType));

			// Only the name is restored. Method stays as it was, and MethodName returns this
			// loaded name until a Method is assigned.
			if (content.HasProperty("Method")) _methodName = content.GetPropertyAsString("Method");

			SetModified(false);
		}
		#endregion
	}
	#endregion
}
