/*
 * Writes a tree of PersistableObject instances to XML through a POFXmlWriter and reads it back
 * through an XPathNavigator over an in-memory XPathDocument. Save and the object and list setters
 * push the object being written on _instanceStack and its parent on _containerStack before calling
 * OnSave, so nested objects call back into this same instance recursively. Load and the object and
 * list getters do the same around OnLoad while moving the navigator down into a child element and
 * back up. Every getter leaves the navigator where it found it, so OnLoad can read properties in
 * any order. Guid references are resolved late through ReferenceProperties, and missing properties
 * are collected in the provider's exception list, which Load reports as one exception.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.Xml;
using System.Xml.XPath;
using System.Reflection;

namespace SourceCode.Framework
{
	/// <summary>
	/// Summary description for SerializationInfo.
	/// </summary>
	internal sealed class SerializationInfo2 : ISerializationInfo, IDisposable
	{
		/// <summary>
		/// Starts at CURRENT_VERSION; Load replaces it with the root element's Version attribute
		/// when one is present, and GetRootXml writes it out.
		/// </summary>
		private int _version = CURRENT_VERSION;
		/// <summary>
		/// Keeps the parsed document alive for the lifetime of the navigator created from it.
		/// </summary>
		private XPathDocument _readerDoc = null;
		/// <summary>
		/// Read cursor; every getter expects it on the element of the object being loaded and
		/// returns it there. Save sets it to null.
		/// </summary>
		private XPathNavigator _readerData = null;
		/// <summary>
		/// Exists only during Save, so a setter called outside Save dereferences null.
		/// </summary>
		private POFXmlWriter _dataWriter = null;
		internal SerializationInfoProvider _serializationInfoProvider;
		/// <summary>
		/// Parents of the objects in progress; the top is CurrentContainer. The constructor may
		/// seed it with the provider's container, so it can hold one entry more than
		/// _instanceStack.
		/// </summary>
		private Stack _containerStack;
		/// <summary>
		/// Objects currently being saved or loaded, innermost on top; the top is CurrentInstance.
		/// </summary>
		private Stack _instanceStack;
		/// <summary>
		/// When true, saved objects keep their modified flag instead of being reset.
		/// </summary>
		private bool _keepModified;
		/// <summary>
		/// Tracks loaded objects by Guid and the reference properties still waiting for them.
		/// </summary>
		internal ReferenceProperties _referenceProperties;
		private Dictionary<string, string> _namespaces = null;

		/// <summary>
		/// Created anew by each Load, so the private CreateInstance only works after Load has
		/// started.
		/// </summary>
		private Dictionary<string, Type> _typeCache = null;

		public int Version
		{
			get { return _version; }
			internal set { _version = value; }
		}

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="serializationInfoProvider">Provider of XmlWriter and XmlReader instances</param>
		public SerializationInfo2(SerializationInfoProvider serializationInfoProvider)
		{
			if (serializationInfoProvider == null) 
				throw new ArgumentNullException("serializationInfoProvider");

			this._serializationInfoProvider = serializationInfoProvider;
			this._containerStack = new Stack();
			this._instanceStack = new Stack();

			// Seeding the stack lets top-level objects see the provider's container as
			// CurrentContainer from the first call.
			if (serializationInfoProvider.CurrentContainer != null)
				this.ContainerStack.Push(serializationInfoProvider.CurrentContainer);

			_referenceProperties = new ReferenceProperties();
			_namespaces = new Dictionary<string, string>();
		}

		/// <summary>
		/// Set by Save from its argument and read by every nested object and list setter during
		/// that save.
		/// </summary>
		public void SetKeepModified(bool value)
		{
			this._keepModified = value;
		}

		internal XPathNavigator Data
		{
			get { return this._readerData; }
			set { this._readerData = value; }
		}

		private void MoveToParent()
		{
			this._readerData.MoveToParent();
		}

		#region Set Properties
		/// <summary>
		/// All scalar overloads end here as strings; preserveFormat is passed through unchanged to
		/// the writer.
		/// </summary>
		public void SetProperty(string name, string value, bool preserveFormat)
		{
			this._dataWriter.SetValue(name, value, preserveFormat);
		}

		public void SetProperty(string name, string value)
		{
			SetProperty(name, value, false);
		}

		/// <summary>
		/// Written with current-culture formatting and read back with int.Parse under the current
		/// culture.
		/// </summary>
		public void SetProperty(string name, int value)
		{
			SetProperty(name, value.ToString());
		}

		public void SetProperty(string name, short value)
		{
			SetProperty(name, value.ToString());
		}

		/// <summary>
		/// Writes only the object's Guid; the object itself is not saved by this call.
		/// </summary>
		public void SetPropertyAsReference(string name, PersistableObject value)
		{
			SetProperty(name, value, true);
		}

		public void SetProperty(string name, PersistableObject value)
		{
			SetProperty(name, value, false);
		}

		/// <summary>
		/// A null value writes nothing, so reading the property later records a not-found error.
		/// Otherwise a nested element is opened and OnSave writes the object's properties into it
		/// recursively. The finally block flushes the scope and pops both stacks even if OnSave
		/// throws, keeping the stacks in step with the writer's scopes.
		/// </summary>
		private void SetProperty(string name, PersistableObject value, bool isReference)
		{
			if (value == null)
				return;

			if (isReference)
			{
				_dataWriter.SetReference(name, value.Guid);
			}
			else
			{
				try
				{
					this._dataWriter.PushItem(name, value);

					// The object being saved becomes the container of the new one; with nothing in
					// progress no container is pushed.
					if (this._instanceStack.Count > 0)
						this._containerStack.Push(this._instanceStack.Peek());
					this._instanceStack.Push(value);

					value.OnSave(this);

					// After a normal save each written object is marked unmodified;
					// SetKeepModified(true) skips this.
					if (this._keepModified == false)
						value.SetModified(false);
				}
				finally
				{
					this._dataWriter.FlushScope();

					if (this._containerStack.Count > 0)
						this._containerStack.Pop();
					this._instanceStack.Pop();
				}
			}
		}
		public void SetProperty(string name, Guid value)
		{
			SetProperty(name, value.ToString());
		}

		public void SetProperty(string name, bool value)
		{
			// Booleans are stored as "1" and "0"; GetPropertyAsBoolean maps them back.
			string strValue = value ? "1" : "0";
			SetProperty(name, strValue);
		}

		public void SetProperty(string name, long value)
		{
			SetProperty(name, value.ToString());
		}

		public void SetProperty(string name, decimal value)
		{
			// decimal.ToString uses the current culture's separator, and GetPropertyAsDecimal
			// parses with the current culture, so both sides must agree.
			SetProperty(name, value.ToString());
		}

		public void SetProperty(string name, double value)
		{
			// "R" gives a round-trip string, so double.Parse returns exactly the same value; 0.1
			// is written as "0.1".
			SetProperty(name, value.ToString("R"));
		}

		public void SetProperty(string name, Enum value)
		{
			// Writes the enum name; a flags value combining two members writes "A, B" and a value
			// with no name writes its number, both of which Enum.Parse accepts.
			SetProperty(name, value.ToString());
		}

		/// <summary>
		/// Looks only at direct child elements of the current node in the empty namespace, and
		/// moves back so the cursor is unchanged.
		/// </summary>
		public bool HasProperty(string name)
		{
			if (this._readerData.MoveToChild(name, ""))
			{
				this._readerData.MoveToParent();
				return true;
			}

			return false;
		}

		public void SetProperty(string name, DateTime value)
		{
			// MinValue and MaxValue are written as markers, so they come back exactly instead of
			// being shifted by the UTC and local-time conversions applied to every other value.
			if (value == DateTime.MinValue)
			{
				SetProperty(name, "min");
			} 
			else if(value == DateTime.MaxValue)
			{
				SetProperty(name, "max");
			}
			else
			{
				// Stored in UTC with the ISO8601DateFormat resource; GetPropertyAsDateTime parses
				// with the same format and converts back to local time.
				SetProperty(name, value.ToUniversalTime().ToString(Resources.ISO8601DateFormat));
			}
		}

		/// <summary>
		/// Opens a list element and writes each item as a nested element with its own OnSave, using
		/// the same stack steps as the object setter. A null sequence writes an empty list, and
		/// CloseList runs even when an item throws. Every item must be a PersistableObject, or the
		/// foreach cast throws InvalidCastException.
		/// </summary>
		public void SetListProperty(string listPropertyName, IEnumerable persistableObjects)
		{
			try
			{
				_dataWriter.OpenList(listPropertyName);

				if (persistableObjects != null)
				{
					foreach (PersistableObject item in persistableObjects)
					{
						try
						{

							if (_instanceStack.Count > 0)
								this._containerStack.Push(this._instanceStack.Peek());
							this._instanceStack.Push(item);

							// Here the item scope is opened after the stacks are pushed, the
							// reverse of the object setter, but the finally block undoes both the
							// same way.
							this._dataWriter.PushItem(item);

							item.OnSave(this);
							if (_keepModified == false)
								item.SetModified(false);
						}
						finally
						{
							this._dataWriter.FlushScope();

							if (_containerStack.Count > 0)
								this._containerStack.Pop();
							this._instanceStack.Pop();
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
				this._dataWriter.CloseList();
			}
		}

		/// <summary>
		/// Writes each item only as a reference element carrying its SerializationName and Guid; on
		/// load, GetReferenceListProperty matches these Guids against a list the caller supplies.
		/// </summary>
		public void SetReferenceListProperty(string listPropertyName, IEnumerable referenceList)
		{
			try
			{
				this._dataWriter.OpenList(listPropertyName);

				if (referenceList != null)
				{
					foreach (PersistableObject item in referenceList)
					{
						this._dataWriter.AddReferenceItem(item.SerializationName, item.Guid);
					}
				}
			}
			catch
			{
				throw;
			}
			finally
			{
				this._dataWriter.CloseList();
			}
		}
		#endregion

		#region Get Properties
		/// <summary>
		/// Loads into the caller's existing object. The property must not have been saved as a
		/// reference. When the element is missing, the error is recorded and the passed object is
		/// returned untouched.
		/// </summary>
		public PersistableObject GetPropertyAsPersistableObject(string name, PersistableObject persistableObject)
		{
			if (this.IsReferenceProperty(name))
				throw new Exception(string.Format(Resources.ErrorPropertyIsSavedAsAReference, name, persistableObject.GetType().Name));

			try
			{
				if (this._readerData.MoveToChild(name, ""))
				{
					LoadPersistableObject(persistableObject);
					this._readerData.MoveToParent();
				}
				else
					this._serializationInfoProvider._exceptions.Add(new ObjectLoadException(this.CurrentContainer, string.Format(Resources.ErrorPropertyCannotBeFound, name, this.CurrentInstance.SerializationName), "GetPropertyAsPersistableObject(string, persistableobject)", name));
			}
			catch
			{
				throw;
			}

			return persistableObject;
		}

		/// <summary>
		/// Creates a new object from the child element, then loads it. Returns null when the
		/// element is missing (error recorded) or when CreateInstance yields no object.
		/// </summary>
		public PersistableObject GetPropertyAsPersistableObject(string name)
		{
			if (this.IsReferenceProperty(name))
				throw new Exception(string.Format(Resources.ErrorPropertyIsSavedAsAReference, name, this.CurrentInstance.GetType().Name));

			PersistableObject persistableObject = null;

			try
			{
				if (this._readerData.MoveToChild(name, ""))
				{
					// The navigator is already on the child element, so CreateInstance reads the
					// child's Type and Assembly attributes, while CurrentInstance is still the
					// owner and serves as the factory for non-public types.
					persistableObject = CreateInstance(this.CurrentInstance);
					if (persistableObject != null)
					{
						LoadPersistableObject(persistableObject);
					}
					this._readerData.MoveToParent();
				}
				else
					this._serializationInfoProvider._exceptions.Add(new ObjectLoadException(this.CurrentContainer, string.Format(Resources.ErrorPropertyCannotBeFound, name, this.CurrentInstance.SerializationName), "GetPropertyAsPersistableObject(string, persistableobject)", name));
			}
			catch
			{
				throw;
			}

			return persistableObject;
		}

		/// <summary>
		/// Method to fire the Persitable Object load.
		/// </summary>
		/// <param name="instance"></param>
		private void LoadPersistableObject(PersistableObject instance)
		{
			// Uses the same stack steps as saving. The object is added to ReferenceProperties
			// after OnLoad, so any pending references to its Guid are filled in at that point. The
			// finally block clears IsLoading, marks the object unmodified and enables its events
			// even if OnLoad throws.
			try
			{
				if (this._instanceStack.Count > 0)
					this._containerStack.Push(this._instanceStack.Peek());
				this._instanceStack.Push(instance);

				instance.IsLoading = true;
				instance.OnLoad(this);

				_referenceProperties.AppendObject(instance);
			}
			finally
			{
				if (instance != null)
				{
					instance.IsLoading = false;
					instance.SetModified(false);
					instance.EnableEvents();
				}

				if (this._containerStack.Count > 0)
					this._containerStack.Pop();
				this._instanceStack.Pop();
			}
		}


		/// <summary>
		/// Value is the text of the child element. When the element is missing, the error is
		/// recorded only if a container exists, and null is returned. The numeric getters turn that
		/// null into 0.
		/// </summary>
		public string GetPropertyAsString(string name)
		{
			if (this._readerData.MoveToChild(name, ""))
			{
				string value = this._readerData.Value;
				this._readerData.MoveToParent();
				return value;
			}
			else
			{
				if (this.CurrentContainer != null)
					this._serializationInfoProvider._exceptions.Add(new ObjectLoadException(this.CurrentContainer, string.Format(Resources.ErrorPropertyCannotBeFound, name, this.CurrentInstance.SerializationName), "GetPropertyAsString(string)", name));
				return null;
			}
		}

		public short GetPropertyAsShort(string name)
		{
			string propertyValue = this.GetPropertyAsString(name);
			if (string.IsNullOrEmpty(propertyValue))
				return 0;
		
			// Text that is not a number throws FormatException or OverflowException from Parse;
			// nothing here catches it.
			return short.Parse(propertyValue);
		}

		public int GetPropertyAsInteger(string name)
		{
			string propertyValue = this.GetPropertyAsString(name);
			if (string.IsNullOrEmpty(propertyValue))
				return 0;
		
			return int.Parse(propertyValue);
		}

		/// <summary>
		/// A missing or empty value falls back to the first entry of Enum.GetValues, which is
		/// ordered by unsigned magnitude; for enum { B = 1, A = 0 } that is A.
		/// </summary>
		public Enum GetPropertyAsEnum(string name, Type enumType)
		{
			string propertyValue = this.GetPropertyAsString(name);
			if (string.IsNullOrEmpty(propertyValue))
				propertyValue = Enum.GetValues(enumType).GetValue(0).ToString();
		
			return Enum.Parse(enumType, propertyValue) as Enum;
		}

		public decimal GetPropertyAsDecimal(string name)
		{
			string propertyValue = this.GetPropertyAsString(name);
			if (string.IsNullOrEmpty(propertyValue))
				return 0;
		
			return decimal.Parse(propertyValue);
		}

		public double GetPropertyAsDouble(string name)
		{
			string propertyValue = this.GetPropertyAsString(name);
			if (string.IsNullOrEmpty(propertyValue))
				return 0;
		
			return double.Parse(propertyValue);
		}

		public long GetPropertyAsLong(string name)
		{
			string propertyValue = this.GetPropertyAsString(name);
			if (string.IsNullOrEmpty(propertyValue))
				return 0;
		
			return long.Parse(propertyValue);
		}

		public DateTime GetPropertyAsDateTime(string name)
		{
			string propertyValue = this.GetPropertyAsString(name);
			if (string.IsNullOrEmpty(propertyValue))
				return DateTime.MinValue;

			// The markers are compared case-insensitively, so "MIN" also gives DateTime.MinValue.
			if (propertyValue.Equals("min", StringComparison.OrdinalIgnoreCase))
			{
				return DateTime.MinValue;
			}
			if (propertyValue.Equals("max", StringComparison.OrdinalIgnoreCase))
			{
				return DateTime.MaxValue;
			}

			// AssumeUniversal treats the text as UTC, and ToLocalTime undoes the ToUniversalTime
			// applied when saving.
			return DateTime.ParseExact(propertyValue, Resources.ISO8601DateFormat, null, DateTimeStyles.AssumeUniversal).ToLocalTime();
		}

		public bool GetPropertyAsBoolean(string name)
		{
			string propertyValue = this.GetPropertyAsString(name);
			if (string.IsNullOrEmpty(propertyValue))
				return false;
			// "0" and "1" as written by SetProperty are mapped to the bool strings. "True" and
			// "False" in any case are also accepted, and any other text throws FormatException.
			if (propertyValue == "0")
				propertyValue = bool.FalseString;
			else if (propertyValue == "1")
				propertyValue = bool.TrueString;

		
			return bool.Parse(propertyValue);
		}

		/// <summary>
		/// Asks for propertyName on CurrentInstance to be set to the object whose Guid is stored
		/// under name. The property is set at once if that object is already loaded, otherwise when
		/// it loads, or to null when the references are cleared. Does nothing when there is no
		/// current instance.
		/// </summary>
		public void RegisterReferenceProperty(string propertyName, string name)
		{
			if (this.CurrentInstance != null)
			{
				this._referenceProperties.AddSubscriber(this.CurrentInstance, propertyName, this.GetPropertyAsGuid(name));
			}
		}

		public void RegisterReferenceProperty(string propertyName)
		{
			if (this.CurrentInstance != null)
			{
				this._referenceProperties.AddSubscriber(this.CurrentInstance, propertyName, this.GetPropertyAsGuid(propertyName));
			}
		}

		/// <summary>
		/// Takes the Guid from the ref attribute when the property was saved as a reference, and
		/// from the element text otherwise. A missing property gives Guid.Empty, and malformed text
		/// throws FormatException from the Guid constructor.
		/// </summary>
		public Guid GetPropertyAsGuid(string name)
		{
			if (this.HasProperty(name) == false)
			{
				if (this.CurrentContainer != null)
					this._serializationInfoProvider._exceptions.Add(new ObjectLoadException(this.CurrentContainer, string.Format(Resources.ErrorPropertyCannotBeFound, name, this.CurrentInstance.SerializationName), "GetPropertyAsGuid(string)", name));
				return Guid.Empty;
			}

			string guidValue = string.Empty;
			if (this.IsReferenceProperty(name))
			{
				if (this._readerData.MoveToChild(name, ""))
				{
					guidValue = this._readerData.GetAttribute("ref", "");
					this._readerData.MoveToParent();
				}
			}
			else
			{
				guidValue = this.GetPropertyAsString(name);
			}

			if (string.IsNullOrEmpty(guidValue))
				return Guid.Empty;

			return new Guid(guidValue);
		}

		/// <summary>
		/// Resolves each child's ref Guid against lookupList by linear search; Guids with no match
		/// are skipped. A missing list element records an error and returns an empty list.
		/// </summary>
		public ArrayList GetReferenceListProperty(string listPropertyName, IEnumerable lookupList)
		{
			if (lookupList == null)
				throw new ArgumentNullException("lookupList");

			ArrayList persistableObjects = new ArrayList();

			if (this._readerData.MoveToChild(listPropertyName, ""))
			{
				try
				{
					if (this._readerData.MoveToFirstChild())
					{
						try
						{
							do
							{
								// A child without a ref attribute yields an empty string, which
								// makes the Guid constructor throw.
								PersistableObject item = GetReferenceListObject(new Guid(this._readerData.GetAttribute("ref", "")), lookupList);
								
								if (item != null)
									persistableObjects.Add(item);

							} while (this._readerData.MoveToNext());
						}
						finally
						{
							// The inner finally moves from the item back to the list element and
							// the outer one from the list element to the owner, so the cursor ends
							// where it began even if an item throws.
							this._readerData.MoveToParent();
						}
					}
					return persistableObjects;
				}
				catch
				{
					throw;
				}
				finally
				{
					this._readerData.MoveToParent();
				}
			}
			else
				this._serializationInfoProvider._exceptions.Add(new ObjectLoadException(this.CurrentContainer, string.Format(Resources.ErrorPropertyCannotBeFound, listPropertyName, this.CurrentInstance.SerializationName), "GetReferenceListProperty(string, ienumerable)", listPropertyName));

			return persistableObjects;
		}

		/// <summary>
		/// Returns the first item with a matching Guid, or null when none matches.
		/// </summary>
		private PersistableObject GetReferenceListObject(Guid guid, IEnumerable searchList)
		{
			foreach (PersistableObject item in searchList)
			{
				if (guid.Equals(item.Guid))
				{
					return item;
				}
			}
			return null;
		}

		/// <summary>
		/// Each child element's local name is passed to getInstanceHandler, and children for which
		/// it returns null are skipped. The target list is cleared only when the list element
		/// exists, so a missing element leaves its contents as they were.
		/// </summary>
		public void GetListOfNonPublicPersitableObject(string listPropertyName, IPersistableList listToBePopulated, CreateNonPublicInstance getInstanceHandler)
		{
			PersistableObject persistableObject = null;

			if (listToBePopulated == null)
				throw new ArgumentNullException("list");

			if (this._readerData.MoveToChild(listPropertyName, ""))
			{
				try
				{
					listToBePopulated.Clear();

					if (this._readerData.MoveToFirstChild())
					{
						try
						{
							do
							{
								persistableObject = getInstanceHandler(this._readerData.LocalName);
								if (persistableObject != null)
								{
									LoadPersistableObject(persistableObject);
									listToBePopulated.Add(persistableObject);
								}
							}
							while (this._readerData.MoveToNext());
						}
						finally
						{
							this._readerData.MoveToParent();
						}
					}
				}
				finally
				{
					this._readerData.MoveToParent();
				}
			}
			else
				this._serializationInfoProvider._exceptions.Add(new ObjectLoadException(this.CurrentContainer, string.Format(Resources.ErrorPropertyCannotBeFound, listPropertyName, this.CurrentInstance.SerializationName), "GetListOfNonPublicPersitableObject(string,ipersistablelist, createnonpublicinstance)", listPropertyName));
		}

		/// <summary>
		/// The child items of the container to be fetched.
		/// </summary>
		/// <param name="listPropertyName"></param>
		/// <param name="listToBePopulated"></param>
		public void GetListProperty(string listPropertyName, IPersistableList listToBePopulated)
		{
			// Unlike the other list readers, a failure creating one child is recorded and the loop
			// moves on to the next sibling, while a failure inside LoadPersistableObject is caught
			// by the outer catch, recorded, and ends the rest of the list.
			if (string.IsNullOrEmpty(listPropertyName))
				throw new ArgumentNullException("listPropertyName");

			if (listToBePopulated == null)
				throw new ArgumentNullException("listToBePopulated");

			if (this._readerData.MoveToChild(listPropertyName, ""))
			{
				listToBePopulated.Clear();
				try
				{
					if (this._readerData.MoveToFirstChild())
					{
						try
						{
							do
							{
								PersistableObject childPersistableObject = null;
								try { childPersistableObject = this.CreateInstance(this.CurrentInstance); }
								catch (Exception ex) { this._serializationInfoProvider._exceptions.Add(new ObjectLoadException(this.CurrentContainer, ex.Message, "GetListProperty(string,ipersistablelist)", listPropertyName, ex)); }

								if (childPersistableObject != null)
								{
									LoadPersistableObject(childPersistableObject);
									// Only children that have no Container after loading are added
									// to the list.
									if (childPersistableObject.Container == null)
										listToBePopulated.Add(childPersistableObject);
								}
							}
							while (this._readerData.MoveToNext());
						}
						finally
						{
							this._readerData.MoveToParent();
						}
					}
				}
				catch (Exception ex)
				{
					this._serializationInfoProvider._exceptions.Add(new ObjectLoadException(this.CurrentContainer, ex.Message, "GetListProperty(string,ipersistablelist)", listPropertyName, ex));
				}
				finally
				{
					this._readerData.MoveToParent();
				}
			}
			else
				this._serializationInfoProvider._exceptions.Add(new ObjectLoadException(this.CurrentContainer, string.Format(Resources.ErrorPropertyCannotBeFound, listPropertyName, this.CurrentInstance.SerializationName), "GetListProperty(string,ipersistablelist)", listPropertyName));
		}
		#endregion

		#region IDisposable Members

		public void Dispose()
		{
			this.Dispose(true);
			GC.SuppressFinalize(this);
		}

		/// <summary>
		/// Clearing _referenceProperties first resolves any pending subscribers, so matched ones
		/// get their object and the rest are set to null. After this every member that uses the
		/// navigator, the writer or the stacks fails with NullReferenceException.
		/// </summary>
		private void Dispose(bool disposing)
		{
			if (disposing)
			{
				if (_containerStack != null)
					_containerStack.Clear();

				if (_instanceStack != null)
					_instanceStack.Clear();

				if (_dataWriter != null)
					_dataWriter.Dispose();

				if (_referenceProperties != null)
					_referenceProperties.Clear();

				if (_typeCache != null)
					_typeCache.Clear();

				if (_namespaces != null)
					_namespaces.Clear();
			}

			_namespaces = null;
			_typeCache = null;
			_dataWriter = null;
			_readerData = null;
			_readerDoc = null;
			_referenceProperties = null;
			_containerStack = null;
			_instanceStack = null;
			_serializationInfoProvider = null;
		}
		#endregion

		#region explicit methods
		#region ISerializationInfo Members

		/// <summary>
		/// The explicit interface members forward to the public overloads of the same name.
		/// </summary>
		void ISerializationInfo.SetProperty(string name, PersistableObject value)
		{
			this.SetProperty(name, value);
		}

		PersistableObject ISerializationInfo.GetPropertyAsPersistableObject(string name)
		{
			return this.GetPropertyAsPersistableObject(name);
		}
		#endregion
		#endregion

		#region internal methods
		/// <summary>
		/// True only when the child element exists and carries a non-empty ref attribute; a missing
		/// element gives false.
		/// </summary>
		public bool IsReferenceProperty(string name)
		{
			bool result = false;
			if (this._readerData.MoveToChild(name, ""))
			{
				string value = this._readerData.GetAttribute("ref", "");
				if (string.IsNullOrEmpty(value) == false)
					result = true;

				this._readerData.MoveToParent();
			}
			return result;
		}

		#region internal properties
		public string CurrentDirectory
		{
			get { return this._serializationInfoProvider.CurrentDirectory; }
		}

		/// <summary>
		/// The live stack is returned, so callers that push or pop on it change CurrentContainer.
		/// </summary>
		public Stack ContainerStack
		{
			get { return this._containerStack; }
		}

		/// <summary>
		/// Null when nothing is in progress or when the top object is not a
		/// PersistableContainerObject.
		/// </summary>
		public PersistableContainerObject CurrentInstance
		{
			get
			{
				if (this._instanceStack != null &&  this._instanceStack.Count > 0)
					return this._instanceStack.Peek() as PersistableContainerObject;
				return null;
			}
		}

		public PersistableContainerObject CurrentContainer
		{
			get 
			{
				// The getter has a side effect: with an empty stack and a provider container, it
				// pushes that container, so later reads take it from the stack.
				if (this._containerStack != null && this._containerStack.Count > 0)
					return this.ContainerStack.Peek() as PersistableContainerObject;

				if (this._serializationInfoProvider.CurrentContainer != null)
				{
					this._containerStack.Push(this._serializationInfoProvider.CurrentContainer);
					return this._serializationInfoProvider.CurrentContainer;
				}

				return null;
			}
			internal set
			{
				// A null value is ignored rather than pushed.
				if (value != null)
					this.ContainerStack.Push(value);
			}
		}

		/// <summary>
		/// Resolves Guid references whatever the load order. Objects are kept by Guid as they
		/// finish loading. A reference to an object not yet loaded waits as a Subscriber until
		/// AppendObject brings that Guid in.
		/// </summary>
		internal class ReferenceProperties
		{
			private class Subscriber
			{
				internal PersistableContainerObject _container;
				internal string _propName; 
				internal Guid _referenceItemGuid;
				public Subscriber(PersistableContainerObject container, string propName, Guid referenceItemGuid)
				{
					this._container = container;
					this._propName = propName;
					this._referenceItemGuid = referenceItemGuid;
				}
			}

			private Dictionary<Guid, PersistableObject> _loadedItems;
			private List<Subscriber> _subscribers;

			public ReferenceProperties()
			{
				this._subscribers = new List<Subscriber>();
				this._loadedItems = new Dictionary<Guid, PersistableObject>();
			}

			/// <summary>
			/// Sets the property at once when the target Guid is already loaded, otherwise queues
			/// it.
			/// </summary>
			public void AddSubscriber(PersistableContainerObject container, string propName, Guid referenceItemGuid)
			{
				if (this._loadedItems.ContainsKey(referenceItemGuid))
				{
					SetPropertyValue(propName, container, this._loadedItems[referenceItemGuid]);
				}
				else
				{
					this._subscribers.Add(new Subscriber(container, propName, referenceItemGuid));
				}
			}

			public void Clear()
			{
				// The closing pass sets every still-unresolved reference to null before the
				// collections are emptied.
				this.CheckSubscribers(true);
				this._loadedItems.Clear();
				this._subscribers.Clear();
			}

			public void SetPropertyValue(string name, PersistableObject target, PersistableObject value)
			{
				// Searches public properties declared on the runtime type first, then public ones
				// including inherited ones, then non-public instance properties. A property not
				// found is silently ignored, while SetValue throws if the value's type does not
				// fit or the property has no setter.
				PropertyInfo propertyInfo = target.GetType().GetProperty(name, BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.GetProperty | BindingFlags.SetProperty);
				if (propertyInfo == null)
					propertyInfo = target.GetType().GetProperty(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.GetProperty | BindingFlags.SetProperty);
				if (propertyInfo == null)
					propertyInfo = target.GetType().GetProperty(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.GetProperty | BindingFlags.SetProperty);

				if (propertyInfo != null)
					propertyInfo.SetValue(target, value, null);
			}

			public void AppendObject(PersistableObject item)
			{
				if (item == null)
					return;

				// Only the first object seen for a Guid is kept; later duplicates are ignored and
				// trigger no rescan.
				if (!this._loadedItems.ContainsKey(item.Guid))
				{
					this._loadedItems[item.Guid] = item;

					this.CheckSubscribers(false);
				}
			}

			private void CheckSubscribers(bool isClosing)
			{
				// Iterates backwards so RemoveAt does not shift entries not yet visited; each new
				// object rescans every pending subscriber.
				for (int index = this._subscribers.Count - 1; index >= 0; --index)
				{
					Subscriber sub = _subscribers[index];
					if (this._loadedItems.ContainsKey(sub._referenceItemGuid))
					{
						this.SetPropertyValue(sub._propName, sub._container, this._loadedItems[sub._referenceItemGuid]);
						_subscribers.RemoveAt(index);
					}
					else if (isClosing)
					{
						this.SetPropertyValue(sub._propName, sub._container, null);
						_subscribers.RemoveAt(index);
					}
				}
			}
		}
		#endregion
		#endregion

		/// <summary>
		/// Builds a self-closing root element string. The Type attribute holds the
		/// assembly-qualified name only for publicly creatable objects, and Version is included
		/// only when the provider asks for it.
		/// </summary>
		private string GetRootXml(PersistableObject persistableObject)
		{
			string propvalue = string.Empty;
			if (persistableObject.IsPublicCreatable)
			{
				if (_serializationInfoProvider.IncludeVersion)
				{
					propvalue = string.Format("<{0} Type=\"{1}\" Version=\"{2}\" />",
					persistableObject.SerializationName,
					persistableObject.GetType().AssemblyQualifiedName,
					Version
					);
				}
				else
				{
					propvalue = string.Format("<{0} Type=\"{1}\"/>",
						persistableObject.SerializationName,
						persistableObject.GetType().AssemblyQualifiedName
					);
				}
			}
			else
			{
				if (_serializationInfoProvider.IncludeVersion)
				{
					propvalue = string.Format("<{0} Version=\"{1}\" />",
					persistableObject.SerializationName,
					Version
					);
				}
				else
				{
					propvalue = string.Format("<{0} />",
					persistableObject.SerializationName
					);

				}
			}

			return propvalue;
		}

		/// <summary>
		/// Creates a writer for this call and pushes the root object without a container before
		/// OnSave writes it. The finally block marks the root unmodified unless keepModified is
		/// set, pops it, and drops both the writer and the navigator, so reading properties after a
		/// Save finds no navigator.
		/// </summary>
		public void Save(PersistableObject persistableObject, XmlWriter writer, bool keepModified)
		{
			try
			{
				SetKeepModified(keepModified);
				_dataWriter = new POFXmlWriter(this, writer);
				
				this._instanceStack.Push(persistableObject);
				_dataWriter.PushItem(persistableObject);

				persistableObject.OnSave(this);
				
				// The root scope is flushed only when OnSave succeeds; on failure the writer is
				// simply dropped.
				this._dataWriter.FlushScope();
			}
			catch (Exception)
			{
				throw;
			}
			finally
			{
				if (persistableObject != null)
				{
					if (keepModified == false)
						persistableObject.SetModified(false);
					if (this._instanceStack.Count > 0)
						this._instanceStack.Pop();
				}
                _readerData = null;
				_dataWriter = null;
			}
		}

		/// <summary>
		/// Generic Persistable Object loader
		/// </summary>
		/// <param name="instance">The instance to load into, or null to create one from the data</param>
		/// <param name="reader">Xml Reader</param>
		/// <returns></returns>
		public PersistableObject Load(PersistableObject instance, XmlReader reader)
		{
			// Reads the whole input into memory and closes the reader, so the caller's reader is
			// closed after this call. If any load errors were recorded during OnLoad, or were
			// already in the provider's list, a single exception is thrown with numbered messages
			// such as "1. …" and "2. …" on separate lines.
			try
			{
				reader.MoveToContent();

				this._readerDoc = new XPathDocument(reader);
				this._readerData = this._readerDoc.CreateNavigator();

				// Moves from the document root node to the root element, where the Version, Type
				// and Assembly attributes are read.
				this._readerData.MoveToFirstChild();
				reader.Close();

				if (!string.IsNullOrEmpty(this._readerData.GetAttribute("Version", "")))
				{
					Version = int.Parse(this._readerData.GetAttribute("Version", ""));
				}

				_typeCache = new Dictionary<string,Type>();

				// With nothing on the instance stack there is no parent, so the root must carry a
				// Type attribute or CreateInstance throws NotSupportedException.
				if (instance == null)
					instance = CreateInstance(this.CurrentInstance);

				instance.IsLoading = true;

				if (this._instanceStack.Count > 0)
					this._containerStack.Push(this._instanceStack.Peek());
				this._instanceStack.Push(instance);
				
				instance.OnLoad(this);

				_referenceProperties.AppendObject(instance);
				instance.SetModified(false);

				if (this._serializationInfoProvider._exceptions.Count > 0)
				{
					StringBuilder messages = new StringBuilder();
					try
					{
						int index = 1;
						foreach (Exception exception in _serializationInfoProvider._exceptions)
						{
							messages.Append(index);
							messages.Append(". ");
							messages.AppendLine(exception.Message);
							index++;
						}
						throw new Exception(messages.ToString());
					}
					finally
					{
						messages = null;
					}
				}
				return instance;

			}
			catch
			{
				throw;
			}
			finally
			{
				// Clears IsLoading and undoes the stack pushes made above.
				if (instance != null)
				{
					instance.IsLoading = false;
					this._instanceStack.Pop();
					if (this._containerStack.Count > 0)
						this._containerStack.Pop();
				}

				// Returns the navigator from the root element to the document root node.
				this._readerData.MoveToParent();
			}
		}

		/// <summary>
		/// Reads the current element's local name and its Type and Assembly attributes. Without a
		/// Type, the parent's CreateNonPublicInstance builds the object, or NotSupportedException
		/// is thrown. Otherwise "Type, Assembly" is resolved once per load and cached; Type="A.B"
		/// with Assembly="Lib" gives the key "A.B, Lib". Resolution failures throw, a type not
		/// derived from PersistableObject yields null, and Activator requires a parameterless
		/// constructor.
		/// </summary>
		private PersistableObject CreateInstance(PersistableContainerObject parent)
		{
			PersistableObject instance = null;
			string assemblyName = string.Empty;
			string typeName = string.Empty;
			string localName = null;
			
			try
			{
				localName = this._readerData.LocalName;
				typeName = this._readerData.GetAttribute("Type", "");
				assemblyName = this._readerData.GetAttribute("Assembly", "");

				if (localName == null)
					return null;

				if (string.IsNullOrEmpty(typeName))
				{
					if (parent != null)
						instance = parent.CreateNonPublicInstance(localName);

					if (instance != null)
						return instance;

					throw new NotSupportedException(Resources.ErrorObjectCreationNotPublicVisible);
				}

				string sanTN = string.Format("{0}, {1}", typeName, assemblyName);

				// Cache the types
				if (!_typeCache.ContainsKey(sanTN))
					_typeCache[sanTN] = Type.GetType(sanTN, true);

				if (!typeof(PersistableObject).IsAssignableFrom(_typeCache[sanTN]))
					return null;

				instance = Activator.CreateInstance(_typeCache[sanTN]) as PersistableObject;
				
				return instance;
			}
			catch
			{
				throw;
			}
			finally
			{
				if (instance != null)
				{
					instance.SetModified(false);
				}
			}
		}

		/// <summary>
		/// Applies the same creation rules to an XmlReader without using the type cache; a null
		/// reader or one at EOF gives null. MoveToContent skips the declaration and whitespace to
		/// reach the first element.
		/// </summary>
		public PersistableObject CreateInstance(PersistableContainerObject parent, XmlReader reader)
		{
			PersistableObject instance = null;
			if (reader == null || reader.EOF)
				return null;

			string assemblyName = string.Empty;
			string typeName = string.Empty;
			string localName = null;

			try
			{
				reader.MoveToContent();

				localName = reader.LocalName;
				typeName = reader.GetAttribute("Type");
				assemblyName = reader.GetAttribute("Assembly");

				if (localName == null)
					return null;

				if (string.IsNullOrEmpty(typeName))
				{
					if (parent != null)
						instance = parent.CreateNonPublicInstance(localName);

					if (instance != null)
						return instance;

					throw new NotSupportedException(Resources.ErrorObjectCreationNotPublicVisible);
				}
				Type instanceType = Type.GetType(typeName +
								", " +
								assemblyName, true);

				if (!typeof(PersistableObject).IsAssignableFrom(instanceType))
					return null;

				instance =
					Activator.CreateInstance(instanceType
					) as PersistableObject;

				return instance;
			}
			catch
			{
				throw;
			}
			finally
			{
				if (instance != null)
				{
					instance.SetModified(false);
				}
			}
		}


		/// <summary>
		/// Default for Version on every new instance.
		/// </summary>
		internal const int CURRENT_VERSION = 4;


		/// <summary>
		/// Exposes the errors kept by the provider that collects the load exceptions.
		/// </summary>
		public ObjectLoadException[] Errors
		{
			get
			{
				return _serializationInfoProvider.Errors;
			}
		}
	}
}
