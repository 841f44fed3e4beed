/*
 * Converts a tree of PersistableObject instances to and from one XmlDocument. Save builds the root
 * element, and each object's OnSave calls back into the SetProperty family, which writes child
 * elements under CurrentNode; Load parses the XML and each OnLoad reads values back through the
 * GetPropertyAs family. For nested objects and lists, CurrentNode and Instance move to the child
 * element and the parent is pushed onto ContainerStack, and all three are restored in finally
 * blocks. Elements of loaded objects are removed from the document once read. Saved references are
 * resolved by Guid through ReferenceProperties, and missing properties are recorded as errors on
 * the provider instead of being thrown at once.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.Xml;

namespace SourceCode.Framework
{
	/// <summary>
	/// An instance holds the state of one save or one load: the document, the node and object being
	/// processed, and the stack of enclosing containers.
	/// </summary>
	sealed class SerializationInfo : ISerializationInfo, IDisposable
	{
		/// <summary>
		/// Save replaces its contents with the root element, Load fills it from the reader, and
		/// Dispose empties it.
		/// </summary>
		private XmlDocument _data;
		/// <summary>
		/// Every property read or write is relative to this element, so it must be set, as Save and
		/// Load do, before any property call.
		/// </summary>
		private XmlNode _currentNode;
		/// <summary>
		/// Starts at CURRENT_VERSION; Load overwrites it when the root element has a Version
		/// attribute.
		/// </summary>
		private int _version = CURRENT_VERSION;

		/// <summary>
		/// Object whose OnSave or OnLoad is running; it is swapped for the child while a nested
		/// object is processed and restored afterwards.
		/// </summary>
		private PersistableObject _instance;
		private SerializationInfoProvider _serializationInfoProvider;
		/// <summary>
		/// Each nested save or load pushes the current instance and pops it in finally, so pushes
		/// and pops stay paired across nested calls.
		/// </summary>
		private Stack _containerStack;
		/// <summary>
		/// When true, saved objects keep their modified state instead of being marked unmodified.
		/// </summary>
		private bool _keepModified;

		/// <summary>
		/// Shared by every nested load in this instance, so a reference can be resolved by an
		/// object loaded anywhere in the tree.
		/// </summary>
		internal ReferenceProperties _referenceProperties;
        internal const int CURRENT_VERSION = 1;

		//methods to handle xmlnode lookup
		private XmlNodeList _currentNodeChildren;
		/// <summary>
		/// _currentNodeChildren caches the child list of _lastCurrentNode; GetNode refreshes both
		/// whenever CurrentNode points at a different node object.
		/// </summary>
		private XmlNode _lastCurrentNode;

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="serializationInfoProvider"></param>
		public SerializationInfo(SerializationInfoProvider serializationInfoProvider) {
			if (serializationInfoProvider == null) {
				throw new ArgumentNullException("serializationInfoProvider");
			}
			this._data = new XmlDocument();
			// Whitespace between elements is not kept as nodes, which keeps lookups and output
			// smaller.
			_data.PreserveWhitespace = false;
			this._serializationInfoProvider = serializationInfoProvider;
			// Seeding the stack lets CurrentContainer return the provider's container before any
			// nested call has pushed anything.
			if(serializationInfoProvider.CurrentContainer != null) {
				ContainerStack.Push(serializationInfoProvider.CurrentContainer);
			}
			_referenceProperties = new ReferenceProperties();
		}

		/// <summary>
		/// Sets release mode that prevents SKSerializer from
		/// setting the IsModified flag of business objects
		/// to false.
		/// </summary>
		/// <param name="value"></param>
		public void SetKeepModified(bool value) {
			_keepModified = value;
		}

		#region Public properties
		/// <summary>
		/// Gets the current instance associated with the serizlizer object
		/// </summary>
		public PersistableObject Instance
		{
			get {
				return _instance;
			}
			internal set
			{
				_instance = value;
			}
		}

		/// <summary>
		/// Gets the storage version
		/// </summary>
		public int Version
		{
			get {
				return _version;
			}
			internal set
			{
				_version = value;
			}
		}

		/// <summary>
		/// Gets the current xmlnode corresponding to the persistable instances that is being serialized.
		/// </summary>
		public XmlNode CurrentNode
		{
			get {
				return _currentNode;
			}
			internal set
			{
				_currentNode = value;
			}
		}
		#endregion

		#region Internal properties
		/// <summary>
		/// XmlDocument for the current state of the PersistableObject
		/// </summary>
		internal XmlDocument Data
		{
			get {
				return _data;
			}
			set
			{
				_data = value;
			}
		}
		#endregion

		#region Methods

		#region Private method
		/// <summary>
		/// Returns the first direct child of CurrentNode whose local name matches; deeper
		/// descendants are not searched and namespace prefixes are ignored.
		/// </summary>
		private XmlNode GetNode(string name)
		{
			//Cache the children contained by current node.
			//Search on these children is much more efficient than search from current node.
			if (!object.ReferenceEquals(_lastCurrentNode, _currentNode))
			{
				_lastCurrentNode = _currentNode;
				_currentNodeChildren = _currentNode.ChildNodes;
			}

			// Linear scan in document order; if two children share a name, the earlier one is
			// returned.
			foreach (XmlNode node in _currentNodeChildren)
				if (node.LocalName == name)
					return node;
			return null;
		}

		/// <summary>
		/// Always appends a new element under CurrentNode, even when a child with the same name
		/// exists; EnsureNode reuses one instead.
		/// </summary>
		private XmlNode CreateNode(string name) {
			XmlNode newNode = this._data.CreateElement(name);
			try
			{
				return _currentNode.AppendChild(newNode);
			}
			finally
			{
				newNode = null;
			}
		}

		/// <summary>
		/// Empties the named element, including its attributes, and gives it a single CDATA child;
		/// the section starts out holding the name, which the caller overwrites through Data.
		/// </summary>
		private XmlCDataSection EnsureCDataNode(string name)
		{
			XmlNode existingNode = EnsureNode(name);
			XmlCDataSection cDataNode = null;
			try {
				//clear out existing data
				existingNode.RemoveAll();
				//create the section, append it..
				cDataNode = _data.CreateCDataSection(name);
				existingNode.AppendChild(cDataNode);
				//...and return it
				return cDataNode;
			}
			finally {
				existingNode = null;
				cDataNode = null;
			}
		}

		/// <summary>
		/// Reusing an existing child means saving the same property twice overwrites its value
		/// instead of adding a duplicate.
		/// </summary>
		private XmlNode EnsureNode(string name)
		{
			XmlNode node = GetNode(name);
			if (node == null)
				return CreateNode(name);
			return node;
		}
		#endregion

		#region Public Methods
		#region SetProperty
		/// <summary>
		/// Mainly used for serializing sensitive data such as connection string
		/// that should be encrypted in the repository.
		/// </summary>
		/// <param name="name">Name of property to save</param>
		/// <param name="value">Property value</param>
		/// <param name="preserveFormat">
		/// true will preserve the white space and line feeds. Should be set to false (=default)
		/// to reduce size of output xml file.
		/// </param>
		public void SetProperty(string name, string value, bool preserveFormat)
		{
			// CDATA keeps whitespace and line breaks exactly; the InnerText path replaces the
			// element's children with one escaped text node.
			if (preserveFormat) 
				this.EnsureCDataNode(name).Data = value;
			else
				this.EnsureNode(name).InnerText = value;
		}

		/// <summary>
		/// Sets a string property.
		/// </summary>
		/// <param name="name"></param>
		/// <param name="value"></param>
		public void SetProperty(string name, string value)
		{
			SetProperty(name, value, false);
		}

		/// <summary>
		/// Sets an integer property.
		/// </summary>
		/// <param name="name"></param>
		/// <param name="value"></param>
		public void SetProperty(string name, int value)
		{
			// Whole numbers are written with ToString and read back with the matching Parse call
			// in the getters below.
			this.SetProperty(name, value.ToString());		
		}

		/// <summary>
		/// Sets a short property.
		/// </summary>
		/// <param name="name"></param>
		/// <param name="value"></param>
		public void SetProperty(string name, short value)
		{
			this.SetProperty(name, value.ToString());		
		}

		/// <summary>
		/// Sets a persistableobject property that is saved as a reference.
		/// </summary>
		/// <param name="name"></param>
		/// <param name="value"></param>
		public void SetPropertyAsReference(string name, PersistableObject value)
		{
			// A reference stores only the target's Guid in a 'ref' attribute; the target's own
			// data is not written here.
			SetProperty(name, value, true);
		}

		/// <summary>
		/// Sets a persistableobject property. This is a recursive operation thats calls the OnSave on
		/// the referenced persistableobject
		/// </summary>
		/// <param name="name"></param>
		/// <param name="value"></param>
		public void SetProperty(string name, PersistableObject value)
		{
			SetProperty(name, value, false);
		}

		/// <summary>
		/// Saves a nested object under its own element. CurrentNode and Instance are captured
		/// before the push and restored in finally, so when the child's OnSave returns the caller
		/// goes on writing into its own element.
		/// </summary>
		private void SetProperty(string name, PersistableObject value, bool isReference)
		{
			XmlNode existingNode = _currentNode;
			PersistableObject existingInstance = _instance;

			// Returning before the push and before the try keeps the stack balanced; a null value
			// writes no element, so on load the property is reported missing.
			if (value == null) return;
			ContainerStack.Push(_instance);
			try
			{
				if (isReference)
				{
					// CurrentNode is still the parent here, so the reference element sits beside
					// the other properties and is appended anew on each call.
					CreateReferenceNode(name, value);
				}
				else
				{
					// EnsureNode may return an existing element; Attributes.Append replaces an
					// attribute of the same name, so saving again does not duplicate Type or
					// Assembly.
					_currentNode = this.EnsureNode(name);
					// we need to add the type to the current node only if
					// the object is public creatable. 'Publicly visile' are
					// the ones whose constructor is marker either internal or
					// protected internal.
					if (value.IsPublicCreatable)
					{
						XmlAttribute typeAttrib = _data.CreateAttribute("Type");
						typeAttrib.Value = value.GetType().FullName;
						_currentNode.Attributes.Append(typeAttrib);

						typeAttrib = _data.CreateAttribute("Assembly");
						typeAttrib.Value = value.GetType().Assembly.FullName;
						_currentNode.Attributes.Append(typeAttrib);
					}

					// Switching Instance makes the child's OnSave write into its own element
					// through this same object.
					_instance = value;
					value.OnSave(this);

					if (!_keepModified)
						value.SetModified(false);
				}
			}
			catch
			{
				throw;
			}
			finally
			{
				_currentNode = existingNode;
				_instance = existingInstance;
				ContainerStack.Pop();
			}
		}

		/// <summary>
		/// Sets a guid property
		/// </summary>
		/// <param name="name"></param>
		/// <param name="value"></param>
		public void SetProperty(string name, Guid value)
		{
			// The 'N' format writes 32 hex digits without hyphens, a form the Guid constructor in
			// GetPropertyAsGuid accepts.
			this.SetProperty(name, value.ToString("N"));
		}

		/// <summary>
		/// Sets a bool property.
		/// </summary>
		/// <param name="name"></param>
		/// <param name="value"></param>
		public void SetProperty(string name, bool value)
		{
			// Stored as '1' or '0'; GetPropertyAsBoolean maps these back and also accepts 'True'
			// and 'False'.
			string valueAsString = value ? "1" : "0";
			this.SetProperty(name, valueAsString);
		}

		/// <summary>
		/// Sets a long property
		/// </summary>
		/// <param name="name"></param>
		/// <param name="value"></param>
		public void SetProperty(string name, long value)
		{
			this.SetProperty(name, value.ToString());
		}

		/// <summary>
		/// Sets a decimal property
		/// </summary>
		/// <param name="name"></param>
		/// <param name="value"></param>
		public void SetProperty(string name, decimal value)
		{
			// decimal.ToString and Decimal.Parse both use the current culture, so the decimal
			// separator written must match the one the reader expects.
			this.SetProperty(name, value.ToString());
		}

		/// <summary>
		/// Sets a double property
		/// </summary>
		/// <param name="name"></param>
		/// <param name="value"></param>
		public void SetProperty(string name, double value)
		{
			// The 'R' round-trip format lets Double.Parse recover exactly the same value.
			this.SetProperty(name, value.ToString("R"));
		}

		/// <summary>
		/// Sets a enum property
		/// </summary>
		/// <param name="name"></param>
		/// <param name="value"></param>
		public void SetProperty(string name, Enum value)
		{
			// Writes the enum's name, which Enum.Parse reads back; for a [Flags] enum a
			// combination is written as comma-separated names.
			this.SetProperty(name, value.ToString());
		}

		/// <summary>
		/// Checks for existance of specified property.
		/// </summary>
		/// <param name="name"></param>
		/// <returns>True if property exists</returns>
		public bool HasProperty(string name)
		{
			// Only direct children of CurrentNode are checked, through the same lookup the getters
			// use.
			if(this.GetNode(name) == null)
				return false;
			return true;
		}

		/// <summary>
		/// Sets a DateTime property
		/// </summary>
		/// <param name="name"></param>
		/// <param name="value"></param>
		public void SetProperty(string name, DateTime value)
		{
			// Markers let the two extremes round-trip exactly; all other values go through UTC
			// conversion here and ToLocalTime on load.
			if(value.Equals(DateTime.MinValue))
				SetProperty(name, "min");
			else if(value.Equals(DateTime.MaxValue))
				SetProperty(name, "max");
			else
				SetProperty(name, value.ToUniversalTime().ToString(Resources.ISO8601DateFormat));
		}

		/// <summary>
		/// Sets a list of persistable object properties. 
		/// </summary>
		/// <param name="listPropertyName"></param>
		/// <param name="persistableObjects"></param>
		public void SetListProperty(string listPropertyName, IEnumerable persistableObjects)
		{
			// Rebuilds the list element from scratch: old children are removed, then each item
			// gets a new element named by its SerializationName and is written by its own OnSave.
			// A null enumerable leaves an empty list element; each item is cast to
			// PersistableObject by the foreach.
			XmlNode existingNode = _currentNode;
			PersistableObject existingInstance = _instance;
			ContainerStack.Push(_instance);
			try
			{
				// ensure the parent node for the list, not the actual list.
				XmlNode listNode = this.EnsureNode(listPropertyName);
				_currentNode = listNode;
				// RemoveAll drops the list element's attributes as well as its old items.
				_currentNode.RemoveAll();
                if(persistableObjects != null) {
                    foreach(PersistableObject item in persistableObjects)
                    {
                        // always start from the parent of the list.
                        _currentNode = listNode;
                        _currentNode = this.CreateNode(item.SerializationName);
                        // Add the type, only if the object is public creatable. 'Publicly visile' are
                        // the ones whose constructor is marker either internal or
                        // protected internal.
                        if(item.IsPublicCreatable)
                        {
                            XmlAttribute typeAttrib = _data.CreateAttribute("Type");
                            typeAttrib.Value = item.GetType().FullName;
                            _currentNode.Attributes.Append(typeAttrib);

                            typeAttrib = _data.CreateAttribute("Assembly");
                            typeAttrib.Value = item.GetType().Assembly.FullName;
                            _currentNode.Attributes.Append(typeAttrib);
                        }

                        // Instance is switched per item so that each OnSave writes through this
                        // object into its own element.
                        _instance = item;
                        item.OnSave(this);

                        // Each item is marked unmodified right after it is written, unless
                        // keepModified was set.
                        if(!_keepModified)
                            item.SetModified(false);
                    }
                }
			}
			catch
			{
				throw;
			}
			finally
			{
				_currentNode = existingNode;
				_instance = existingInstance;
				ContainerStack.Pop();
			}
		}

		/// <summary>
		/// Saves persistable objects as serialized reference.
		/// </summary>
		/// <param name="listPropertyName"></param>
		/// <param name="referenceList"></param>
		public void SetReferenceListProperty(string listPropertyName, IEnumerable referenceList)
		{
			// Writes one element per item holding only a 'ref' attribute with the item's Guid;
			// referenceList is enumerated directly, so it must not be null.
			XmlNode existingNode = CurrentNode;
			PersistableObject existingInstance = Instance;
			// The CurrentNode and Instance properties read and write the same fields the other
			// methods use directly.
			ContainerStack.Push(Instance);
			try
			{
				// CurrentNode stays on the list element for the whole loop, because
				// CreateReferenceNode appends to it without moving it.
				CurrentNode = this.EnsureNode(listPropertyName);
				CurrentNode.RemoveAll();
				foreach(PersistableObject item in referenceList) {
					CreateReferenceNode(item.SerializationName, item);
				}
			}
			catch
			{
				throw;
			}
			finally
			{
				CurrentNode = existingNode;
				Instance = existingInstance;
				ContainerStack.Pop();
			}
		}
		#endregion

		#region GetMethods
		/// <summary>
		/// Gets the specified serialized property as a persistable object and assigns it to the 
		/// property of the enclosing persistable object.
		/// </summary>
		/// <param name="name"></param>
		/// <param name="persistableObject">
		/// The instance of the new persistable object that will be populated with the serailized attributes.
		/// </param>
		public PersistableObject GetPropertyAsPersistableObject(string name, PersistableObject persistableObject)
		{
			// Fills an object the caller supplies from the named child element, registers it for
			// reference resolution, then deletes the element. If the element is missing, an error
			// is recorded with the provider and the object is returned unfilled.
			XmlNode existingNode = _currentNode;
			PersistableObject existingInstance = _instance;
			ContainerStack.Push(_instance);
			try
			{
				// Looked up relative to the caller's element before CurrentNode moves to the
				// child.
				_currentNode = this.GetNode(name);
				if (_currentNode != null) 
				{
					_instance = persistableObject;
					try
					{
						// IsLoading is true while OnLoad runs and is reset in finally even when
						// OnLoad throws.
						_instance.IsLoading = true;
						_instance.OnLoad(this);
                        // Registering by Guid lets any pending reference subscriptions to this
                        // object be resolved.
                        _referenceProperties.AppendObject(_instance);
					}
					finally
					{
						_instance.IsLoading = false;
						_instance.SetModified(false);
						// Removing the consumed element shrinks the document; reading the same
						// name again finds nothing and records a missing-property error.
						_currentNode.RemoveAll();
						_currentNode.ParentNode.RemoveChild(_currentNode);
						_currentNode = null;
						_instance = null;
					}
				}
				else
				{
                    // existingInstance is dereferenced for its SerializationName, so this path
                    // needs an enclosing instance.
                    _serializationInfoProvider._exceptions.Add(new ObjectLoadException(existingInstance as PersistableContainerObject, string.Format(Resources.ErrorPropertyCannotBeFound, name, existingInstance.SerializationName), "GetPropertyAsPersistableObject(string, persistableobject)", name));
				}
			}
			catch
			{
				throw;
			}
			finally
			{
				_currentNode = existingNode;
				_instance = existingInstance;
				ContainerStack.Pop();
			}
			return persistableObject;
		}

		/// <summary>
		/// Gets the specified serialized property as a persistable object.
		/// </summary>
		/// <param name="name"></param>
		public PersistableObject GetPropertyAsPersistableObject(string name)
		{

			// need some control to stop loading objects that shouldb e referenced
			if (IsReferenceProperty(name))
				throw new Exception(string.Format(Resources.ErrorPropertyIsSavedAsAReference, name, _instance.GetType().Name));

			// Unlike the overload taking an instance, the object is created from the element's
			// Type and Assembly attributes or the container's CreateNonPublicInstance, and a
			// missing element returns null without recording an error.
			PersistableObject persistableObject = null;
			XmlNode existingNode = _currentNode;
			PersistableObject existingInstance = _instance;
			ContainerStack.Push(_instance);
			try
			{
				_currentNode = this.GetNode(name);
				if (_currentNode != null) 
				{
					// The reader starts on the child element itself, so CreateInstance sees its
					// name and attributes.
					using (XmlNodeReader reader = new XmlNodeReader(_currentNode))
                        persistableObject = CreateInstance(existingInstance as PersistableContainerObject, reader);
					if (persistableObject != null)
					{
						_instance = persistableObject;
						try
						{
							_instance.IsLoading = true;
							_instance.OnLoad(this);
                            _referenceProperties.AppendObject(_instance);
						}
						finally
						{
							_instance.IsLoading = false;
							_instance.SetModified(false);
							// Here the loaded object also gets EnableEvents, which the
							// instance-supplied overload does not call.
							_instance.EnableEvents();
							_currentNode.RemoveAll();
							_currentNode.ParentNode.RemoveChild(_currentNode);
							_currentNode = null;
							_instance = null;
						}
					}
				}
			}
			catch
			{
				throw;
			}
			finally
			{
				_currentNode = existingNode;
				_instance = existingInstance;
				ContainerStack.Pop();
			}
			return persistableObject;
		}

		/// <summary>
		/// Gets the specified serializaed property as a string.
		/// </summary>
		/// <param name="name"></param>
		public string GetPropertyAsString(string name)
		{
			// Every typed getter below goes through here, so all of them record a missing property
			// the same way: an error is added only while an instance is being loaded, and null is
			// returned.
			XmlNode xmlNode = this.GetNode(name);
			if (xmlNode == null)
			{
				if(Instance != null)
				{
                    _serializationInfoProvider._exceptions.Add(new ObjectLoadException(Instance as PersistableContainerObject, string.Format(Resources.ErrorPropertyCannotBeFound, name, Instance.SerializationName), "GetPropertyAsString(string)", name));
				}
				return null;
			}
			return xmlNode.InnerText;
		}

		/// <summary>
		/// Gets the specified serialized property as a short value .
		/// </summary>
		/// <param name="name"></param>
		public short GetPropertyAsShort(string name)
		{
			string text = this.GetPropertyAsString(name);
			// Missing or empty text yields 0 instead of a parse error; malformed text still throws
			// from short.Parse.
			if (string.IsNullOrEmpty(text))
				return 0;
			return short.Parse(text);
		}

		/// <summary>
		/// Gets the specified serialized property as a integer value .
		/// </summary>
		/// <param name="name"></param>
		public int GetPropertyAsInteger(string name)
		{
			string text = this.GetPropertyAsString(name);
			if (string.IsNullOrEmpty(text))
				return 0;
			return int.Parse(text);
		}

		/// <summary>
		/// Gets the specified serialized property as an enum value of the given type.
		/// </summary>
		/// <param name="name"></param>
		/// <param name="enumType"></param>
		/// <returns></returns>
		public Enum GetPropertyAsEnum(string name, Type enumType)
		{
			string text = this.GetPropertyAsString(name);
			if (string.IsNullOrEmpty(text))
			{
				// Falls back to the first entry of Enum.GetValues, which is sorted by underlying
				// value, so this is the lowest value rather than the first member declared.
				text = Enum.GetValues(enumType).GetValue(0).ToString();
			}
			// Enum.Parse here is case-sensitive and also accepts numeric text such as '2'.
			return (Enum)Enum.Parse(enumType, text);
		}

		/// <summary>
		/// Gets the specified serialized property as decimal value .
		/// </summary>
		/// <param name="name"></param>
		public decimal GetPropertyAsDecimal(string name)
		{
			string text = this.GetPropertyAsString(name);
			if (string.IsNullOrEmpty(text))
				return 0;	// prevents a parsing exception which occurs for older Sentinel objects.
			// Parsed with the current culture, matching how SetProperty(string, decimal) writes
			// it.
			return Decimal.Parse(text);
		}

		/// <summary>
		/// Gets the specified serialized property as a double value .
		/// </summary>
		/// <param name="name"></param>
		public double GetPropertyAsDouble(string name)
		{
			string text = this.GetPropertyAsString(name);
			if (string.IsNullOrEmpty(text))
				return 0;
			// Empty or missing text gives 0; other text must parse under the current culture.
			return Double.Parse(text);
		}

		/// <summary>
		/// Gets the specified serialized property as a long value .
		/// </summary>
		/// <param name="name"></param>
		public long GetPropertyAsLong(string name)
		{
			string text = this.GetPropertyAsString(name);
			if (string.IsNullOrEmpty(text))
				return 0;
			// Empty or missing text gives 0 rather than a parse error.
			return Int64.Parse(text);
		}

		/// <summary>
		/// Gets the specified serialized property as a DateTime value .
		/// </summary>
		/// <param name="name"></param>
		public DateTime GetPropertyAsDateTime(string name)
		{
			string text = this.GetPropertyAsString(name);
			// default(DateTime) equals DateTime.MinValue, so empty text reads the same as the
			// 'min' marker.
			if (string.IsNullOrEmpty(text))
				return new DateTime();

			// Marker matching ignores case, so 'MIN' and 'Max' are accepted too.
			if(text.Equals("min", StringComparison.OrdinalIgnoreCase))
				return DateTime.MinValue;
			else if(text.Equals("max", StringComparison.OrdinalIgnoreCase))
				return DateTime.MaxValue;
			else
				return DateTime.ParseExact(text, Resources.ISO8601DateFormat, null, DateTimeStyles.AssumeUniversal).ToLocalTime();
		}

		/// <summary>
		/// Gets the specified serialized property as a boolean value .
		/// </summary>
		/// <param name="name"></param>
		public bool GetPropertyAsBoolean(string name)
		{
			string text = this.GetPropertyAsString(name);
			if (string.IsNullOrEmpty(text))
				return false;
			// Maps the stored '0' and '1' to Boolean strings; any other text, for example 'yes',
			// makes Boolean.Parse throw.
			if(text == "0") text = System.Boolean.FalseString;
			if(text == "1") text = System.Boolean.TrueString;
			return Boolean.Parse(text);
		}

		/// <summary>
		/// Registers reference property.
		/// </summary>
		public void RegisterReferenceProperty(string propertyName, string name)
		{
			// Reads the Guid stored under name and asks ReferenceProperties to assign the matching
			// object to propertyName on the current instance, at once if it is already loaded or
			// later when it loads. Nothing happens when the instance is not a container.
			if(_instance is PersistableContainerObject)
				_referenceProperties.AddSubscriber((PersistableContainerObject) _instance, propertyName, GetPropertyAsGuid(name));
		}

		/// <summary>
		/// Registers a reference property.
		/// </summary>
		public void RegisterReferenceProperty(string propertyName)
		{
			// Same as the overload above, with the stored element named like the property itself.
			if(_instance is PersistableContainerObject)
				_referenceProperties.AddSubscriber((PersistableContainerObject) _instance, propertyName, GetPropertyAsGuid(propertyName));
		}

		/// <summary>
		/// Gets the specified serialized property as a Guid value .
		/// </summary>
		/// <param name="name"></param>
		public Guid GetPropertyAsGuid(string name)
		{
			// Accepts both stored forms: a 'ref' attribute written by reference saves, or element
			// text written by SetProperty(string, Guid).
			XmlNode node = GetNode(name);
			if (node == null)
			{
				if(Instance != null)
				{
                    _serializationInfoProvider._exceptions.Add(new ObjectLoadException(Instance as PersistableContainerObject, string.Format(Resources.ErrorPropertyCannotBeFound, name, Instance.SerializationName), "GetPropertyAsGuid(string)", name));
				}
				return Guid.Empty;
			}
			//It could be saved as a reference
			string text = string.Empty;
			// The node is known to exist here, so the GetPropertyAsString call below never records
			// a second error.
			if (node.Attributes.GetNamedItem("ref") != null) 
			{
				text = node.Attributes.GetNamedItem("ref").Value;
			}
			else
			{
				text = GetPropertyAsString(name);
			}

			// Empty text gives Guid.Empty; text in no Guid format throws from the Guid
			// constructor.
			if (string.IsNullOrEmpty(text))
				return Guid.Empty;

			return new Guid(text);
		}

		/// <summary>
		/// Fills the lookuplist by looking up the reference of the guids that have been specified in the
		/// serialization information.
		/// </summary>
		/// <param name="listPropertyName">The name of the serialized xmlnode.</param>
		/// <param name="lookupList">An IEnumerable list that contains unique items. Each item in the listPropertyName is searched against the items of
		/// this list and the corresponding located persistable object is added in the return list.</param>
		/// <returns></returns>
		public ArrayList GetReferenceListProperty(string listPropertyName, IEnumerable lookupList)
		{
			// Each element child's 'ref' Guid is looked up in lookupList by a linear search; Guids
			// with no match are skipped without an error. Unlike the object readers, the list
			// element is left in the document.
			if (lookupList == null) throw new ArgumentNullException("lookupList");
			ArrayList returnList = new ArrayList();
			XmlNode existingNode = CurrentNode;
			PersistableObject existingInstance = Instance;
			ContainerStack.Push(Instance);
			try 
			{
				CurrentNode = this.GetNode(listPropertyName);
				if(CurrentNode == null)
				{
                    _serializationInfoProvider._exceptions.Add(new ObjectLoadException(existingInstance as PersistableContainerObject, string.Format(Resources.ErrorPropertyCannotBeFound, listPropertyName, existingInstance.SerializationName), "GetReferenceListProperty(string, ienumerable)", listPropertyName));
				}
				else
				{
					foreach (XmlNode node in CurrentNode.ChildNodes)
					{
						// Text, CDATA, whitespace and comment nodes derive from XmlCharacterData
						// and are skipped; every other child is expected to carry a 'ref'
						// attribute.
						if (!(node is XmlCharacterData))
						{
							PersistableObject po = GetReferenceListObject(new Guid(node.Attributes.GetNamedItem("ref").Value), lookupList);
							if (po != null) returnList.Add(po);
						}
					}
				}
			} 
			catch
			{
				throw;
			}
			finally
			{
				CurrentNode = existingNode;
				Instance = existingInstance;
				ContainerStack.Pop();
			}
			return returnList;
		}

		/// <summary>
		/// Returns the first item with an equal Guid, or null if none matches.
		/// </summary>
		private PersistableObject GetReferenceListObject(Guid guid, IEnumerable searchList)
		{
			foreach(PersistableObject po in searchList)
				if (guid.Equals(po.Guid)) return po;
			return null;
		}

		/// <summary>
		/// Appends an element named serializationName under CurrentNode, holding relativePath in a
		/// 'file' attribute.
		/// </summary>
		private void CreateIncludeNode(string serializationName, string relativePath)
		{
			XmlElement include = (XmlElement) CreateNode(serializationName);
			XmlAttribute fileA = Data.CreateAttribute("file");
			fileA.Value = relativePath;
			include.Attributes.Append(fileA);
		}

		/// <summary>
		/// Guid.ToString() uses the hyphenated form, which the Guid constructor in the reference
		/// readers parses back.
		/// </summary>
		private void CreateReferenceNode(string name, PersistableObject item)
		{
			XmlElement link = (XmlElement) CreateNode(name);
			XmlAttribute linkA = Data.CreateAttribute("ref");
			linkA.Value = item.Guid.ToString();
			link.Attributes.Append(linkA);
		}

		/// <summary>
		/// Creates a new instance of the persistableobjects returned by the hadling code and then
		/// adds them to the list for population.
		/// </summary>
		/// <param name="listPropertyName"></param>
		/// <param name="listToBePopulated"></param>
		/// <param name="getInstanceHandler"></param>
		public void GetListOfNonPublicPersitableObject(string listPropertyName, IPersistableList listToBePopulated, CreateNonPublicInstance getInstanceHandler)
		{
			// The handler receives each child element's local name and returns the object to fill,
			// or null to skip it. The target list is cleared first, so a missing list element
			// leaves it empty while recording an error; in finally the whole list element is
			// removed from the document.
			if (listToBePopulated == null) throw new ArgumentNullException("list");

			XmlNode existingNode = _currentNode;
			PersistableObject existingInstance = _instance;
			ContainerStack.Push(_instance);
			// Resolved against the caller's CurrentNode before the loop moves it onto the items.
			XmlNode listNode = GetNode(listPropertyName);
			try
			{
				listToBePopulated.Clear();

				if (listNode == null) 
				{
					_serializationInfoProvider._exceptions.Add(new ObjectLoadException(existingInstance as PersistableContainerObject, string.Format(Resources.ErrorPropertyCannotBeFound, listPropertyName, existingInstance.SerializationName), "GetListOfNonPublicPersitableObject(string,ipersistablelist, createnonpublicinstance)", listPropertyName));
					// Returning inside the try still runs finally, which restores the state and
					// pops the stack.
					return;
				}
				foreach (XmlNode node in listNode.ChildNodes)
				{
					if (!(node is XmlCharacterData))
					{
                        // Property reads inside the item's OnLoad now resolve against this child
                        // element.
                        _currentNode = node;
                        _instance = getInstanceHandler(node.LocalName);

						if (_instance != null) 
						{
							try
							{
								_instance.IsLoading = true;
								_instance.OnLoad(this);
                                _referenceProperties.AppendObject(_instance);
								listToBePopulated.Add(_instance);
							}
							finally
							{
								_instance.IsLoading = false;
								_instance.EnableEvents();
								_instance.SetModified(false);
								// Each item's element is emptied right after it loads; the list
								// element itself is removed in finally.
								_currentNode.RemoveAll();
								_currentNode = null;
								_instance = null;
							}
						}
					}
				}
			}
			finally
			{
				if (listNode != null)
				{
					listNode.RemoveAll();
					listNode.ParentNode.RemoveChild(listNode);
					listNode = null;
				}
				_currentNode = existingNode;
				_instance = existingInstance;
				ContainerStack.Pop();
			}
		}

		/// <summary>
		/// Instantiates persistableobject instances based on the the items found in the list xmlnode
		/// whose persistablename is passed in to the method.
		/// </summary>
		/// <param name="listPropertyName"></param>
		/// <param name="listToBePopulated"></param>
		public void GetListProperty(string listPropertyName, IPersistableList listToBePopulated)
		{
			// Like GetListOfNonPublicPersitableObject, but each item is created through
			// CreateInstance. Past the null check, load problems are recorded with the provider
			// instead of thrown: a failure creating one item skips just that item, and any other
			// error ends the loop.
			if (listToBePopulated == null) throw new ArgumentNullException("list");

			XmlNode existingNode = _currentNode;
			PersistableObject existingInstance = _instance;

			ContainerStack.Push(_instance);
			XmlNode listNode = GetNode(listPropertyName);

			try
			{
				listToBePopulated.Clear();

				if (listNode == null) 
				{
					// to avoid collection is null exceptions when this list is used somewhere
					// else in the UI.
                    _serializationInfoProvider._exceptions.Add(new ObjectLoadException(existingInstance as PersistableContainerObject, string.Format(Resources.ErrorPropertyCannotBeFound, listPropertyName, existingInstance.SerializationName), "GetListProperty(string,ipersistablelist)", listPropertyName));
				}
				else 
				{
					foreach (XmlNode node in listNode.ChildNodes)
					{
						if (!(node is XmlCharacterData))
						{
							_currentNode = node;
							try
							{
								// The reader starts on the item element, so its name and Type and
								// Assembly attributes choose what gets created.
								using (XmlNodeReader reader = new XmlNodeReader(_currentNode))
                                    _instance = CreateInstance(existingInstance as PersistableContainerObject, reader);
	
							}
                            catch (Exception e)
                            {
                                _instance = null;
                                // CurrentContainer peeks the stack, so the error names the list's
                                // owner pushed at the start.
                                _serializationInfoProvider._exceptions.Add(new ObjectLoadException(CurrentContainer, e.Message, "GetListProperty(string,ipersistablelist)", listPropertyName, e));
                            }

							if (_instance != null) 
							{
								try
								{
									_instance.IsLoading = true;
									_instance.OnLoad(this);
                                    _referenceProperties.AppendObject(_instance);
									// Items whose Container is already set after OnLoad are left
									// out of the list.
									if (_instance.Container == null) 
										listToBePopulated.Add(_instance);
								}
								finally
								{
									_instance.IsLoading = false;
									_instance.EnableEvents();
									_instance.SetModified(false);
									// Instance goes back to the list's owner after each item; the
									// item elements are not emptied one by one here, but are
									// removed with the list element in finally.
									_instance = existingInstance;
								}
							}
						}
					}
				}
			}
			catch(Exception exception)
			{
                // Recording instead of rethrowing lets Load report this failure together with the
                // others after the root's OnLoad.
                _serializationInfoProvider._exceptions.Add(new ObjectLoadException(CurrentContainer, exception.Message, "GetListProperty(string,ipersistablelist)", listPropertyName, exception));
			}
			finally
			{
				if (listNode != null)
				{
					listNode.RemoveAll();
					listNode.ParentNode.RemoveChild(listNode);
					listNode = null;
				}
				_currentNode = existingNode;
				_instance = existingInstance;
				ContainerStack.Pop();
			}
		}

		#endregion
		#endregion
		#endregion

		#region IDisposable Members
		/// <summary>
		/// Disposes off an instance
		/// </summary>
		public void Dispose()
		{
			// Suppressing finalization follows the dispose pattern; the class declares no
			// finalizer.
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		private void Dispose(bool disposing)
		{
			if(disposing)
			{
				// Clearing ReferenceProperties runs CheckSubscribers(true), which sets every
				// still-unresolved reference property to null.
				if(_data != null)
					_data.RemoveAll();

				if(_containerStack != null)
					_containerStack.Clear();

				if(_referenceProperties != null)
					_referenceProperties.Clear();

			}
			// Fields are nulled on every path, so the instance cannot be used again after Dispose.
			_data = null;
			_referenceProperties = null;
			_currentNode = null;
			_currentNodeChildren = null;
			_lastCurrentNode = null;
			_instance = null;
			_containerStack = null;
			_serializationInfoProvider = null;
		}

		#endregion

		#region ISerializationInfo Members

		/// <summary>
		/// Interface calls go to the public overloads, so they behave the same as calls on the
		/// class.
		/// </summary>
		void ISerializationInfo.SetProperty(string name, PersistableObject value)
		{
			SetProperty(name, value);
		}

		PersistableObject ISerializationInfo.GetPropertyAsPersistableObject(string name)
		{
			return GetPropertyAsPersistableObject(name);
		}
		#endregion

		/// <summary>
		/// Checks if the given property is saved as a reference.
		/// </summary>
		public bool IsReferenceProperty(string name)
		{
			// True only when the named child exists and has a 'ref' attribute, as written by
			// SetPropertyAsReference.
			XmlNode xmlNode = this.GetNode(name);
			if(xmlNode != null && xmlNode.Attributes.GetNamedItem("ref") != null)
				return true;
			return false;
		}

		/// <summary>
		/// Gets the current working directory
		/// </summary>
		public string CurrentDirectory
		{
			// Passed through from the provider on each read.
			get {return _serializationInfoProvider.CurrentDirectory;}
		}

		/// <summary>
		/// Gets the current container stack
		/// </summary>
		/// <returns>A <see cref="System.Collections.Stack"/> containing all the parents in a stack.</returns>
		public Stack ContainerStack
		{
			get
			{
				// Created on first use, so the constructor and the getter can both push without a
				// null check.
				if(_containerStack == null)
					_containerStack = new Stack();
				return _containerStack;
			}
		}

		/// <summary>
		/// Gets the current parent of the instance being serialized.
		/// </summary>
		public PersistableContainerObject CurrentContainer
		{
			// Returns the top of the stack cast to PersistableContainerObject, so a non-container
			// on top yields null rather than the next container down. When the stack is empty, the
			// provider's container is pushed as a side effect and later calls find it there.
			get
			{
				if( _containerStack != null && _containerStack.Count > 0)
					return ContainerStack.Peek() as PersistableContainerObject;

				if(_serializationInfoProvider.CurrentContainer != null)
				{
					ContainerStack.Push(_serializationInfoProvider.CurrentContainer);
					return _serializationInfoProvider.CurrentContainer;
				}
				return null;
			}
			internal set
			{
				// The setter pushes rather than replaces, so every non-null assignment adds a
				// level to the stack.
				if(value != null)
					ContainerStack.Push(value);
			}
		}

		/// <summary>
		/// Builds the root element text: Type and Assembly only for public-creatable objects,
		/// Version only when the provider asks for it. For an object named Item with the version
		/// on, this gives &lt;Item Type="..." Assembly="..." Version="1" /&gt;. Values are inserted
		/// unescaped, so names must be valid XML names and values must not contain quotes.
		/// </summary>
		private string GetRootXml(SerializationInfo info, PersistableObject persistableObject)
		{
			string xmlNode = string.Empty;
			if (persistableObject.IsPublicCreatable)
			{
				if (_serializationInfoProvider.IncludeVersion) 
				{
					xmlNode = string.Format( "<{0} Type=\"{1}\" Assembly=\"{2}\" Version=\"{3}\" />",
						persistableObject.SerializationName,
						persistableObject.GetType().FullName,
						persistableObject.GetType().Assembly.FullName,
						info.Version);
				}
				else 
				{
					xmlNode = string.Format( "<{0} Type=\"{1}\" Assembly=\"{2}\" />",
						persistableObject.SerializationName,
						persistableObject.GetType().FullName,
						persistableObject.GetType().Assembly.FullName);
				}
			}
			else 
			{
				if (_serializationInfoProvider.IncludeVersion) 
				{
					xmlNode = string.Format( "<{0} Version=\"{1}\" />",
						persistableObject.SerializationName, info.Version);
				}
				else 
				{
					xmlNode = string.Format( "<{0} />",
						persistableObject.SerializationName, info.Version);
				}
			}
			return xmlNode;
		}

		/// <summary>
		/// Saves the PersistableObject data to an xmlnode thats either the supplied
		/// xmldocument or a custom labelled XmlElement under an XmlDocument.
		/// </summary>
		/// <param name="persistableObject"></param>
		/// <param name="writer"></param>
		/// <param name="keepModified">Obsolete</param>
		public void Save(PersistableObject persistableObject, System.Xml.XmlWriter writer, bool keepModified)
		{
			// Loading the root text replaces any earlier document contents. CurrentNode and
			// Instance must point at the root before OnSave, since every SetProperty call writes
			// relative to them.
			try
			{
				//Set release mode
				SetKeepModified(keepModified);

				Data.LoadXml(GetRootXml(this, persistableObject));
				CurrentNode = Data.DocumentElement;
				Instance = persistableObject;
				persistableObject.OnSave(this);
				// The writer is not flushed or closed here, so the caller stays responsible for
				// it.
				Data.Save(writer);
			}
			catch(Exception)
			{
				throw;
			}
			finally
			{
				// Runs even when the save fails, so the root is marked unmodified unless
				// keepModified is set.
				if (persistableObject != null)
					if (!keepModified)
						persistableObject.SetModified(false);
			}
		}

		/// <summary>
		/// Loads the serialized information and instantiates the instance specified.
		/// </summary>
		/// <param name="instance"></param>
		/// <param name="reader"></param>
		/// <returns></returns>
		public PersistableObject Load(PersistableObject instance, XmlReader reader)
		{
			// Reads the whole document, takes Version from the root when present, creates the root
			// object when no instance is given, then runs its OnLoad. Errors recorded by the
			// getters during loading are joined into one exception after OnLoad, numbered '1.
			// message', '2. message' and so on.
			try 
			{
				reader.MoveToContent();
				_data.Load(reader);
				// The caller's reader is closed here, once the document has been read.
				reader.Close();
				if(_data.DocumentElement.Attributes.GetNamedItem("Version") != null) 
				{
					// int.Parse throws when the Version attribute is not a number.
					Version = int.Parse(_data.DocumentElement.Attributes.GetNamedItem("Version").Value);
				}

				// must set the currentNode property, otherwise GetProperty can't get anything
				// it used to be set by the code in GetPrperty, now optimized.
				CurrentNode = Data.DocumentElement;

				// this is the top level persistabelobject. There is no way of
				// finding the parent type.
				if (instance == null)
				{
					// The root has no parent, so creating it needs Type and Assembly on the root
					// element; without them CreateInstance throws NotSupportedException.
					using (XmlNodeReader xmlReader = new XmlNodeReader(CurrentNode))
						instance = CreateInstance(null, xmlReader);
				}

				instance.IsLoading = true;
				Instance = instance;
				instance.OnLoad(this);
                _referenceProperties.AppendObject(instance);
                
				instance.SetModified(false);

                //Check for exceptions
                if (_serializationInfoProvider._exceptions.Count > 0)
                {
                    // Messages are gathered in the order the errors were recorded, one line per
                    // error.
                    StringBuilder sb = new StringBuilder();
                    try
                    {
                        int count = 1;
                        foreach (Exception ex in _serializationInfoProvider._exceptions)
                        {
                            sb.Append(count);
                            sb.Append(". ");
                            sb.AppendLine(ex.Message);
                            count++;
                        }
                        // The object is fully loaded by now, but the caller gets this exception
                        // instead of the return value.
                        throw new Exception(sb.ToString());
                    }
                    finally
                    {
                        sb = null;
                    }
                }
            }
			catch
			{
				throw;
			}
			finally
			{
				// Reset on every exit path, including the aggregated exception above.
				if (instance != null)
					instance.IsLoading = false;
			}
			return instance;
		}

		/// <summary>
		/// Creates a instance in the given xml reader context.
		/// </summary>
		/// <param name="parent">
		/// Container object where the creation is happening. This can be null, if the
		/// method if called to create the top level object.
		/// </param>
		/// <param name="reader"></param>
		/// <returns></returns>
		public PersistableObject CreateInstance(PersistableContainerObject parent, XmlReader reader)
		{
			// Reads the element's name and its Assembly and Type attributes. If either is missing,
			// the parent's CreateNonPublicInstance is tried; otherwise the assembly is loaded by
			// name and the type created by reflection. A type not derived from PersistableObject
			// yields null.
			PersistableObject instance = null;

			// A null or finished reader returns null rather than throwing.
			if (reader == null || reader.EOF)
                return null;

			string assemblyName = string.Empty;
			string type = string.Empty;
			string name = null;

			try
			{
				// MoveToContent skips any declaration, whitespace or comments and stops on the
				// element.
				reader.MoveToContent();
				name = reader.LocalName;

				if (reader.MoveToAttribute("Assembly"))
					assemblyName = reader.Value;

				if (reader.MoveToAttribute("Type"))
					type = reader.Value;

				if (name == null) 
					return null;

				if (string.IsNullOrEmpty(assemblyName) || string.IsNullOrEmpty(type))
				{
					// call is safe because the parent here is same as the
					// 'this' instance that is calling the method.
					if(parent != null)
						instance = parent.CreateNonPublicInstance(name);
					if(instance != null)
						return instance;
					//ELSE
					// The type name and assembly name are not specified. Only options left is to
					// use the business object's interface to get this thing created. Or to use
					// reflection to create this. Latter is risky due to 'code access security'. However,
					// we will allow reflection with internal and protected members only.
					// inherited.
					throw new NotSupportedException(Resources.ErrorObjectCreationNotPublicVisible);
				}
				System.Reflection.Assembly newAssembly = null;
				try
				{
					//First try and load from the same path as the context call
					newAssembly = System.Reflection.Assembly.Load(assemblyName);	
				}
				catch (Exception)
				{
					// Any load failure is reported as one general exception whose message names
					// the assembly.
					throw new Exception(string.Format(Resources.ErrorFailedToLoadAssembly, assemblyName));
				}				
				// With throwOnError true, a type missing from the assembly throws instead of
				// returning null.
				Type objectType = newAssembly.GetType(type, true);
				// Activator.CreateInstance(Type) needs a public parameterless constructor on the
				// type.
				if (typeof(PersistableObject).IsAssignableFrom(objectType))
					instance = System.Activator.CreateInstance(objectType) as PersistableObject;

			}
			catch
			{
				throw;
			}
			finally
			{
				if (instance != null)
					instance.SetModified(false);
			}			
			return instance;
		}

        /// <summary>
        /// Return a list with all errors occured in serializater.
        /// </summary>
        public ObjectLoadException[] Errors
        {
            get
            {
                // Read from the provider, so it includes errors recorded by any SerializationInfo
                // sharing that provider.
                return _serializationInfoProvider.Errors;
            }
        }

        /// <summary>
        /// Resolves references once their target has loaded: objects are recorded by Guid as they
        /// finish OnLoad, and each request for a Guid is met at once if the object is known, or
        /// kept until AppendObject sees it. Clear sets anything still waiting to null.
        /// </summary>
        internal class ReferenceProperties
        {
			/// <summary>
			/// One pending request: set property _propName on _container to the object whose Guid
			/// is _referenceItemGuid.
			/// </summary>
			private class Subscriber
			{
				internal PersistableContainerObject _container = null;
				internal string _propName = string.Empty;
				internal Guid _referenceItemGuid = Guid.Empty;

				public Subscriber(PersistableContainerObject container, string propName, Guid referenceItemGuid)
				{
					_container = container;
					_propName = propName;
					_referenceItemGuid = referenceItemGuid;
				}
			}

            private Dictionary<Guid, PersistableObject> _loadedItems = null;
            private List<Subscriber> _subscribers = null;

            public ReferenceProperties()
            {
                _subscribers = new List<Subscriber>();
                _loadedItems = new Dictionary<Guid, PersistableObject>();
            }

            public void AddSubscriber(PersistableContainerObject container, string propName, Guid referenceItemGuid)
            {
                // Example: if object B is already recorded, A's property is set now; otherwise the
                // request waits and AppendObject(B) sets it later.
                if (_loadedItems.ContainsKey(referenceItemGuid))
                {
                    SetPropertyValue(propName, container, _loadedItems[referenceItemGuid]);
                }
                else
                {
                    _subscribers.Add(new Subscriber(container, propName, referenceItemGuid));
                }
            }

            /// <summary>
            /// Resolving with isClosing true before the lists are emptied means no request is
            /// dropped silently; each gets either its object or null.
            /// </summary>
            public void Clear()
            {
                CheckSubscribers(true);
                _loadedItems.Clear();
                _subscribers.Clear();
            }

            public void SetPropertyValue(string name, PersistableObject target, PersistableObject value)
            {
                // Searching declared members first avoids an ambiguous match when a derived type
                // hides a base property of the same name; the second lookup includes inherited
                // ones. An unknown name is ignored.
                System.Reflection.PropertyInfo info = target.GetType().GetProperty(name, System.Reflection.BindingFlags.DeclaredOnly | 
                    System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.GetProperty | System.Reflection.BindingFlags.SetProperty);
                if(info == null)
					info = target.GetType().GetProperty(name, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.GetProperty | System.Reflection.BindingFlags.SetProperty);
                if (info != null)
                    info.SetValue(target, value, null);
            }

            public void AppendObject(PersistableObject item)
            {
                if (item == null)
                    return;
                // The first object seen with a Guid wins; a later object with the same Guid is
                // ignored and does not trigger a subscriber check.
                if (!_loadedItems.ContainsKey(item.Guid))
                {
                    _loadedItems[item.Guid] = item;
                    CheckSubscribers(false);
                }
            }

            private void CheckSubscribers(bool isClosing)
            {
                // Walking backwards lets RemoveAt run without skipping the entry after the removed
                // one.
                for (int i = _subscribers.Count - 1; i >= 0; --i)
                {
                    Subscriber sub = _subscribers[i];
                    if (_loadedItems.ContainsKey(sub._referenceItemGuid))
                    {
                        SetPropertyValue(sub._propName, sub._container, _loadedItems[sub._referenceItemGuid]);
                        _subscribers.RemoveAt(i);
                    }
                    else if (isClosing)
                    {
                        // On closing, any reference whose target never loaded is set to null.
                        SetPropertyValue(sub._propName, sub._container, null);
                        _subscribers.RemoveAt(i);
                    }
                }
            }
        }
	}
}
