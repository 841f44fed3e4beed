/*
 * MVCBaseObject keeps an object's named values in an evented dictionary and routes every change
 * through SetProperty. SetProperty records an undo unit in the shared static UndoManager, raises
 * PropertyChanged, forwards the change up the _parent chain, checks any registered validation rule
 * and asks the chain to recheck configuration status. Validation failures travel to the topmost
 * parent, which raises ValidationError, and the failed value is replaced by the previous one.
 * Serialize and LoadFromXML convert the bag to nested object/property/value XML and back, storing
 * scalars as Base64 text and writing nested containers recursively. Undo and Redo reapply values
 * while recording is switched off.
 */
namespace SourceCode.WebDesigner.Designer.ObjectModel
{
    using System;
    using System.Xml;
    using System.Text;
    using System.Xml.Linq;
    using System.Collections.Generic;

    public class MVCBaseObject : IParentedObject, IUndoableObject, IDisposable
    {
        #region Constructor

        /// <summary>
        /// Each instance gets a new Guid, which LoadFromXML later overwrites with the persisted
        /// one. The data dictionary is parented to this object.
        /// </summary>
        public MVCBaseObject()
        {
            _validatedProperties = new Dictionary<string, ValidationTypes>();
            _isCreated = false;
            _data = new EventedDictionary<string, object>();
            _data.Parent = this;
            _guid = Guid.NewGuid();
        }

        #endregion

        #region Properties

        /// <summary>
        /// The setter only takes effect while no parent is set, so the first assignment wins and
        /// later ones are ignored. The public _parent field can still be written directly.
        /// </summary>
        public MVCBaseObject Parent
        {
            get { return _parent; }
            set
            {
                if (_parent == null)
                {
                    _parent = value;
                }
            }
        }

        public Guid Guid
        {
            get { return _guid; }
            set { _guid = value; }
        }

        /// <summary>
        /// Stays false during construction and loading, which keeps CheckConfigurationStatus from
        /// walking up the chain until the object is marked created.
        /// </summary>
        protected bool _isCreated;
        internal bool IsCreated
        {
            get { return _isCreated; }
            set { _isCreated = value; }
        }

        #endregion

        #region Public Static Properties

        
        /// <summary>
        /// The three sets are shared by all instances. Extensive is the Moderate set plus the
        /// underscore, and Simple holds only &amp;, /, &lt;, &gt; and backslash.
        /// </summary>
        public static string ExtensiveInvalidCharacters = "&!@#$%^&*()+=[]\\';,./{}|\":<>?_";
        public static string ModerateInvalidCharacters = "&!@#$%^&*()+=[]\\';,./{}|\":<>?";
        public static string SimpleInvalidCharacters = "&/<>\\";
        /// <summary>
        /// A single static shared by every object. The Undo and Redo methods read it without a null
        /// check, while SetProperty records only when it is set and enabled.
        /// </summary>
        public static UndoManager UndoManager;

        #endregion

        #region Private Methods

        /// <summary>
        /// Returns at once until the object is created. Otherwise the base version only forwards
        /// the call to the parent, so overrides along the chain decide what a status check does.
        /// </summary>
        virtual internal void CheckConfigurationStatus()
        {
            if (!_isCreated)
            {
                return;
            }

            if (this._parent != null)
            {
                this._parent.CheckConfigurationStatus();
            }
        }
        #endregion

        #region Public / Protected Methods

        /// <summary>
        /// Raises ConfigurationStatusChanged with empty arguments when there is a subscriber.
        /// </summary>
        internal void OnConfigurationChanged()
        {
            if (ConfigurationStatusChanged != null)
            {
                ConfigurationStatusChanged(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// While disabled, stored values still change and are still validated, but neither
        /// PropertyChanged nor the upward OnAnyPropertyChanged notification is sent.
        /// </summary>
        internal void DisablePropertyChangeNotification()
        {
            _raisePropertyChangeEvents = false;
        }

        internal void EnablePropertyChangeNotification()
        {
            _raisePropertyChangeEvents = true;
        }

        #endregion

        #region Private / Protected Methods
        
        private void OnPropertyChanged(string propertyName, object oldValue, object newValue)
        {
            if (_raisePropertyChangeEvents)
            {
                // OnAnyPropertyChanged bubbles to the parents whether or not this object has a
                // PropertyChanged subscriber.
                if (PropertyChanged != null)
                {
                    PropertyChanged(this, new PropertyChangedEventArgs(this, propertyName, newValue, oldValue));
                }

                this.OnAnyPropertyChanged(this, propertyName, oldValue, newValue);
            }
        }

        #endregion

        #region Inheritance/Virtual Methods

        /// <summary>
        /// Passes the originating object unchanged up the chain, so the topmost parent sees which
        /// object changed. The base version at the root does nothing more.
        /// </summary>
        virtual internal void OnAnyPropertyChanged(MVCBaseObject @object, string propertyName, object oldValue, object newValue)
        {
            if (this._parent != null)
            {
                this._parent.OnAnyPropertyChanged(@object, propertyName, oldValue, newValue);
            }
        }

        /// <summary>
        /// The typed overloads box the value and share the object overload's logic.
        /// </summary>
        virtual public void SetProperty(string propertyName, double value)
        {
            SetProperty(propertyName, (object)value);
        }

        virtual public void SetProperty(string propertyName, string value)
        {
            SetProperty(propertyName, (object)value);
        }

        virtual public void SetProperty(string propertyName, string value, ValidationTypes validationType)
        {
            // Registers validation before the store, so every value is checked against the rule.
            // Registering the same name again replaces the rule.
            _validatedProperties[propertyName] = validationType;
            SetProperty(propertyName, (object)value);
        }

        virtual public void SetProperty(string propertyName, long value)
        {
            SetProperty(propertyName, (object)value);
        }

        virtual public void SetProperty(string propertyName, DateTime value)
        {
            SetProperty(propertyName, (object)value);
        }

        virtual public void SetProperty(string propertyName, bool value)
        {
            SetProperty(propertyName, (object)value);
        }

        #endregion


        #region Public Validation

        /// <summary>
        /// Reads the property as a string, so it must hold a string or be missing. A missing
        /// property yields an empty string and therefore false.
        /// </summary>
        public bool HasValidValue(string propertyName, ValidationTypes type)
        {
            return HasValidValue(type, GetPropertyAsString(propertyName));
        }

        /// <summary>
        /// A value that is empty or only whitespace is invalid. Otherwise the type picks one of the
        /// three character sets, and any character from it fails the value. For example, "my_name"
        /// passes Moderate but fails Extensive because of the underscore, and "a/b" fails Simple.
        /// Unlisted types, None included, use the Extensive set.
        /// </summary>
        public static bool HasValidValue(ValidationTypes type, string proposedValue)
        {
            if (string.IsNullOrEmpty(proposedValue.Trim()))
            {
                return false;
            }

            string invalidCharacters;
            switch (type)
            {
                case ValidationTypes.Extensive:
                    invalidCharacters = ExtensiveInvalidCharacters;
                    break;
                case ValidationTypes.Moderate:
                case ValidationTypes.SpecialCharacters:
                case ValidationTypes.FileFolderNames:
                case ValidationTypes.ReservedAndContentFieldProperties: case ValidationTypes.InvalidFilenameCharacters: case ValidationTypes.FieldName:
                    invalidCharacters = ModerateInvalidCharacters;
                    break;
                case ValidationTypes.Simple:
                case ValidationTypes.SimpleInput:
                case ValidationTypes.SimpleValidation:
                case ValidationTypes.SimpleAllowedValuesOnly:
                case ValidationTypes.SimpleInvalidCharacters:
                case ValidationTypes.ProcessDescription:
                    invalidCharacters = SimpleInvalidCharacters;
                    break;
                default:
                    invalidCharacters = ExtensiveInvalidCharacters;
                    break;
            }

            // Scans the characters in order; the first one found in the set returns false.
            string characters = proposedValue;
            for (int index = 0; index < characters.Length; index++)
            {
                if (invalidCharacters.Contains(characters[index].ToString()))
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Returns each offending character once, in order of first appearance, or an empty string
        /// for a blank value. For example, "a&lt;b&lt;c/" with Simple gives "&lt;/". Unlike
        /// HasValidValue and Validate, this switch maps Path to the Moderate set.
        /// </summary>
        public static string GetInvalidChars(ValidationTypes type, string proposedValue)
        {
            if (string.IsNullOrEmpty(proposedValue.Trim()))
            {
                return string.Empty;
            }

            string invalidCharacters;
            switch (type)
            {
                case ValidationTypes.Extensive:
                    invalidCharacters = ExtensiveInvalidCharacters;
                    break;
                case ValidationTypes.Moderate:
                case ValidationTypes.SpecialCharacters:
                case ValidationTypes.FileFolderNames:
                case ValidationTypes.ReservedAndContentFieldProperties: case ValidationTypes.InvalidFilenameCharacters: case ValidationTypes.FieldName:
                case ValidationTypes.Path:
                    invalidCharacters = ModerateInvalidCharacters;
                    break;
                case ValidationTypes.Simple:
                case ValidationTypes.SimpleInput:
                case ValidationTypes.SimpleValidation:
                case ValidationTypes.SimpleAllowedValuesOnly:
                case ValidationTypes.SimpleInvalidCharacters:
                case ValidationTypes.ProcessDescription:
                    invalidCharacters = SimpleInvalidCharacters;
                    break;
                default:
                    invalidCharacters = ExtensiveInvalidCharacters;
                    break;
            }

            string characters = proposedValue;
            string illegal = string.Empty;
            for (int index = 0; index < characters.Length; index++)
            {
                if (invalidCharacters.Contains(characters[index].ToString()))
                {
                    if (!illegal.Contains(characters[index].ToString()))
                    {
                        illegal += characters[index].ToString();
                    }
                }
            }

            return illegal;
        }

        /// <summary>
        /// Only properties registered through the three-argument string overload are checked, only
        /// string values are examined, and the None type skips the check. Every offending character
        /// raises a validation error carrying the whole character set, and afterwards the previous
        /// value is stored back.
        /// </summary>
        private void Validate(string propertyName, object oldValue, object newValue)
        {
            if (_validatedProperties.ContainsKey(propertyName))
            {
                if (newValue is string)
                {
                    ValidationTypes type = _validatedProperties[propertyName];

                    if (type == ValidationTypes.None)
                    {
                        return;
                    }

                    string invalidCharacters;
                    switch (type)
                    {
                        case ValidationTypes.Extensive:
                            invalidCharacters = ExtensiveInvalidCharacters;
                            break;
                        case ValidationTypes.Moderate:
                        case ValidationTypes.SpecialCharacters:
                        case ValidationTypes.FileFolderNames:
                        case ValidationTypes.ReservedAndContentFieldProperties: case ValidationTypes.InvalidFilenameCharacters: case ValidationTypes.FieldName:
                            invalidCharacters = ModerateInvalidCharacters;
                            break;
                        case ValidationTypes.Simple:
                        case ValidationTypes.SimpleInput:
                        case ValidationTypes.SimpleValidation:
                        case ValidationTypes.SimpleAllowedValuesOnly:
                        case ValidationTypes.SimpleInvalidCharacters:
                        case ValidationTypes.ProcessDescription:
                            invalidCharacters = SimpleInvalidCharacters;
                            break;
                        default:
                            invalidCharacters = ExtensiveInvalidCharacters;
                            break;
                    }

                    bool validated = true;

                    string characters = (string)newValue;
                    for (int index = 0; index < characters.Length; index++)
                    {
                        if (invalidCharacters.Contains(characters[index].ToString()))
                        {
                            validated = false;
                            this.ThrowValidationError(this, string.Format("Invalid characters found: {0}", invalidCharacters));
                        }
                    }

                    // The rollback goes through SetProperty, so it records its own undo unit and
                    // change event. For a property added for the first time, the previous value is
                    // an empty string.
                    if (!validated)
                    {
                        SetProperty(propertyName, oldValue);
                    }
                }
            }
        }

        /// <summary>
        /// Climbs the parent chain so only the topmost object raises ValidationError, with itself
        /// as sender; handlers on intermediate objects are not called.
        /// </summary>
        private void ThrowValidationError(MVCBaseObject mVCBaseObject, string message)
        {
            if (this._parent != null)
            {
                this._parent.ThrowValidationError(this, message);
            }
            else
            {
                if (ValidationError != null)
                {
                    ValidationError(this, new ValidationErrorEventArgs(message));
                }
            } 
        }

        #endregion

        #region Public Set Properties

        /// <summary>
        /// New keys are added without an undo unit or change event, then get this object as parent
        /// and their property name before validation. An existing key changes only when the old
        /// value was null and the new one is not, or when the old value is not Equal to the new
        /// one, so storing null over a value counts as a change. Parent assignment and the status
        /// check run on every call, even when nothing changed.
        /// </summary>
        virtual public void SetProperty(string propertyName, object value)
        {
            if (!_data.ContainsKey(propertyName))
            {
                _data.Add(propertyName, value);
                
                if (value is IParentedObject)
                {
                    (value as IParentedObject).Parent = this;
                }

                if (value is IContainerObject)
                {
                    (value as IContainerObject).PropertyName = propertyName;
                }

                Validate(propertyName, string.Empty, value);        
            }
            else
            {
                // Storing 5L over an existing 6L records "Undo StartX value change." for StartX
                // with old value 6 and new value 5, while storing 5L over 5L does nothing here.
                if ((_data[propertyName] == null && value != null) || ((_data[propertyName] != null) && !_data[propertyName].Equals(value)))
                {
                    object oldValue = _data[propertyName];

                    if (UndoManager != null && UndoManager.IsEnabled)
                    {
                        UndoManager.AddUndoUnit("Undo " + propertyName + " value change.",
                                                this,
                                                propertyName,
                                                oldValue,
                                                value);
                    }

                    // The value is stored before PropertyChanged fires, so handlers read the new
                    // value. Validation runs after the event, so handlers may see a value that is
                    // then rolled back.
                    _data[propertyName] = value;
                    OnPropertyChanged(propertyName, oldValue, value);
                    
                    Validate(propertyName, oldValue, value);
                }
            }

            // Repeated on every call. For MVCBaseObject values, whose Parent setter ignores a
            // second assignment, an object already parented elsewhere keeps its first parent.
            if (value is IParentedObject)
            {
                (value as IParentedObject).Parent = this;          
            }

            CheckConfigurationStatus();
        }
        #endregion

        #region Public Get Properties

         /// <summary>
         /// The typed getters unbox directly, so the stored value must be exactly that type. A
         /// missing key yields 0.0, null, an empty string, 0, false or DateTime.MinValue
         /// respectively.
         /// </summary>
         public double GetPropertyAsDouble(string propertyName)
        {
            if (_data.ContainsKey(propertyName))
            {
                return (double)_data[propertyName];
            }

            return 0.0;
        }
        
        public object GetPropertyAsObject(string propertyName)
        {
            if (_data.ContainsKey(propertyName))
            {
                return _data[propertyName];
            }

            return null;
        }

        public IEnumerable<XElement> GetPropertyAsXElementEnumarable(string propertyName)
        {
            if (_data.ContainsKey(propertyName))
            {
                return(IEnumerable<XElement>) _data[propertyName];
            }

            return null;
        }
        
        public string GetPropertyAsString(string propertyName)
        {
            if (_data.ContainsKey(propertyName))
            {
                return (string)_data[propertyName];
            }

            return string.Empty;
        }

        public long GetPropertyAsLong(string propertyName)
        {
            if (_data.ContainsKey(propertyName))
            {
                return (long)_data[propertyName];
            }

            return 0L;
        }

        public bool GetPropertyAsBoolean(string propertyName)
        {
            return _data.ContainsKey(propertyName) && (bool)_data[propertyName];
        }

        public DateTime GetPropertyAsDateTime(string propertyName)
        {
            if (_data.ContainsKey(propertyName))
            {
                return (DateTime)_data[propertyName];
            }

            return DateTime.MinValue;
        }
        #endregion

        #region Serialization

        #region Private Serialization Methods

        /// <summary>
        /// Scalars are written as Base64 of their UTF-16 little-endian bytes; for example, "A"
        /// becomes the bytes 41 00 and then "QQA=". Decode reverses this.
        /// </summary>
        private string Encode(string value)
        {
            return Convert.ToBase64String(System.Text.Encoding.Unicode.GetBytes(value));
        }

        private string Decode(string value)
        {
            byte[] encodedDataAsBytes = Convert.FromBase64String(value);

            return System.Text.Encoding.Unicode.GetString(encodedDataAsBytes, 0, encodedDataAsBytes.Length);
        }

        /// <summary>
        /// Resolves a persisted type name and refuses any type not assignable to baseType, so only
        /// MVCBaseObject descendants or enums named in the XML are instantiated.
        /// </summary>
        private static Type GetSerializedType(string typeName, Type baseType)
        {
            Type type = Type.GetType(typeName);
            if (type == null || !baseType.IsAssignableFrom(type))
            {
                throw new Exception("Invalid property type being deserialized.");
            }

            return type;
        }

        #endregion

        #region Public Serialization Methods

        /// <summary>
        /// Expects the reader just before an object element whose first attribute is the Guid.
        /// Values are added straight to the dictionary, so loading raises no change events, records
        /// no undo units and runs no validation. Each property is read as name, then value type
        /// attribute, then content, after which two Reads step past the closing value and property
        /// tags.
        /// </summary>
        public void LoadFromXML(XmlReader reader)
        {
            _isCreated = false;
            _data.Clear();

            reader.Read();
            if (reader.Name == "object")
            {
                reader.MoveToFirstAttribute();
                _guid = new Guid(reader.Value);

                // The loop stops at the first node that is not a property element with attributes,
                // normally the closing object tag.
                while (reader.Read())
                {
                    if (reader.Name == "property" && reader.AttributeCount > 0)
                    {
                        reader.MoveToFirstAttribute();
                        string key = reader.Value;
                        reader.Read();
                        reader.MoveToFirstAttribute();
                        string type = reader.Value;

                        switch (type)
                        {
                            case "dictionary":
                                string keyType = "";
                                reader.MoveToNextAttribute();
                                keyType = reader.Value;
                                reader.MoveToNextAttribute();
                                string valueType = reader.Value;

                                Type keyTypeAsType = Type.GetType(keyType);
                                Type valueTypeAsType = Type.GetType(valueType);

                                Type genericType = typeof (EventedDictionary<,>);
                                Type[] typeArgs = {keyTypeAsType, valueTypeAsType};
                                Type resultingType = genericType.MakeGenericType(typeArgs);

                                object eventedDictionaryAsObject = Activator.CreateInstance(resultingType);
                                if (eventedDictionaryAsObject is IContainerObject)
                                {
                                    (eventedDictionaryAsObject as IContainerObject).PropertyName = key;
                                }

                                _data.Add(key, eventedDictionaryAsObject);

                                // The parent is set before loading, so the loaded entries take it too.
                                if (eventedDictionaryAsObject is IParentedObject)
                                {
                                    (eventedDictionaryAsObject as IParentedObject).Parent = this;
                                }

                                ( eventedDictionaryAsObject as ISerializableEventedDictionary).LoadFromXML(reader);
                                break;
                            case "list":
                                reader.MoveToNextAttribute();
                                string valueTypeAsString3 = reader.Value;
                                Type valueTypeAsType3 = Type.GetType(valueTypeAsString3);

                                Type genericType3 = typeof (EventedList<>);
                                Type[] typeArgs3 = {valueTypeAsType3};
                                Type resultingType3 = genericType3.MakeGenericType(typeArgs3);

                                object eventedListAsObject = Activator.CreateInstance(resultingType3);
                                if (eventedListAsObject is IContainerObject)
                                {
                                    (eventedListAsObject as IContainerObject).PropertyName = key;
                                }

                                _data.Add(key, eventedListAsObject);

                                if (eventedListAsObject is IParentedObject)
                                {
                                    (eventedListAsObject as IParentedObject).Parent = this;
                                }

                                (eventedListAsObject as ISerializableEventedList).LoadFromXML(reader);
                                break;
                            // The nested object's type must derive from MVCBaseObject. Unlike
                            // lists and dictionaries, it gets its parent only after it has loaded.
                            case "persistableContainerObject":
                                reader.MoveToNextAttribute();
                                object containerObjectType = reader.Value;

                                object containerObjectAsObject = Activator.CreateInstance(GetSerializedType((string)containerObjectType, typeof(MVCBaseObject)));
                                
                                _data.Add(key, containerObjectAsObject);

                                ( containerObjectAsObject as MVCBaseObject).LoadFromXML(reader);
                                (containerObjectAsObject as MVCBaseObject).Parent = this;

                                break;
                            case "datetime":
                                reader.Read();
                                _data.Add(key, (Convert.ToDateTime(Decode(reader.Value))));
                                break;
                            case "string":
                                reader.Read();
                                // Serialize writes the literal "empty" for an empty string and
                                // Base64 for any other text, so this branch restores an empty
                                // string without decoding.
                                if (reader.Value != "empty")
                                {
                                    _data.Add(key, Decode(reader.Value));
                                }
                                else
                                {
                                    _data.Add(key, string.Empty);
                                }
                                break;
                            case "long":
                                reader.Read();
                                _data.Add(key, (Convert.ToInt64(Decode(reader.Value))));
                                break;
                            case "double":
                                reader.Read();
                                _data.Add(key, (Convert.ToDouble(Decode(reader.Value))));
                                break;
                            case "bool":
                                reader.Read();
                                _data.Add(key, (Convert.ToBoolean(Decode(reader.Value))));
                                break;
                            case "enum":
                                reader.MoveToNextAttribute();
                                string enumTypeAsString = reader.Value;
                                reader.Read();
                                // Parsing is case-sensitive, and the enum type must resolve and
                                // derive from Enum.
                                object result = Enum.Parse(GetSerializedType(enumTypeAsString, typeof(Enum)), Decode(reader.Value), false);
                                _data.Add(key, result);
                                break;
                        }

                        reader.Read();
                        reader.Read();
                    }
                    else break;
                }
            }

            _isCreated = true;
        }

        /// <summary>
        /// Writes one property element per dictionary entry, in enumeration order. The type
        /// attribute selects the branch LoadFromXML takes when reading back, and a value of any
        /// type not listed below throws.
        /// </summary>
        public string Serialize()
        {
            StringBuilder xml = new StringBuilder();
            xml.Append("<object guid=\"" + this._guid.ToString("B") + "\">");
            foreach(KeyValuePair<string, object> _data in this._data)
            {
                xml.Append("<property name=\"" + _data.Key + "\"><value type=\"");
                if (_data.Value is string)
                {
                    xml.Append("string" + "\">" + (string.IsNullOrEmpty(_data.Value as string) ? "empty" : Encode(_data.Value as string)));
                }
                else if (_data.Value is int)
                {
                    // An int is written with the long tag, so it loads back as a long and must
                    // then be read with GetPropertyAsLong.
                    xml.Append("long" + "\">" + Encode(Convert.ToString((int) _data.Value)));
                }
                else if (_data.Value is long)
                {
                    xml.Append("long" + "\">" + Encode(Convert.ToString((long)_data.Value)));
                }
                else if (_data.Value is double)
                {
                    xml.Append("double" + "\">" + Encode(Convert.ToString((double)_data.Value)));
                }
                else if (_data.Value is bool)
                {
                    xml.Append("bool" + "\">" + Encode(Convert.ToString((bool)_data.Value)));
                }
                else if (_data.Value is Enum)
                {
                    xml.Append("enum" + "\" enumType=\"" + (_data.Value as Enum).GetType().FullName + "\">" + Encode((_data.Value as Enum).ToString()));
                }
                else if (_data.Value is DateTime)
                {
                    xml.Append("datetime" + "\">" + Encode(((DateTime) _data.Value).ToString()));
                }
                else if (_data.Value is ISerializableEventedDictionary)
                {
                    // Dictionaries and lists record their key and value type names, so LoadFromXML
                    // can rebuild the same generic EventedDictionary or EventedList type before
                    // filling it.
                    xml.Append("dictionary" + "\" keyType=\"" + (_data.Value as ISerializableEventedDictionary).KeyType.FullName + "\" valueType=\"" + (_data.Value as ISerializableEventedDictionary).ValueType.FullName + "\">" + (_data.Value as ISerializableEventedDictionary).Serialize());
                }
                else if (_data.Value is ISerializableEventedList)
                {
                    xml.Append("list" + "\" valueType=\"" + (_data.Value as ISerializableEventedList).ValueType.FullName + "\">" + (_data.Value as ISerializableEventedList).Serialize());
                }
                else if (_data.Value is MVCBaseObject)
                {
                    // Nested objects are written with their full type name and their own object
                    // element, recursively.
                    xml.Append("persistableContainerObject" + "\" objectType=\"" + _data.Value.GetType().FullName + "\">" + (_data.Value as MVCBaseObject).Serialize());
                }
                else 
                {
                    throw new Exception("Invalid property being serialized.");
                }

                xml.Append("</value></property>");
            }

            xml.Append("</object>");

            return xml.ToString();
        }

        #endregion
        #endregion

        #region IUndoableObject Members

        /// <summary>
        /// Recording is switched off while the change is reapplied, so undoing adds no new units,
        /// and it is switched back on afterwards whatever its earlier state. This overload forwards
        /// list or dictionary changes to the property's own IUndoableObject value and does nothing
        /// for other values.
        /// </summary>
        public void Undo(string propertyName, object listObjectKey, object listObjectValue, int listObjectValueIndex, UndoUnitActions originalAction)
        {
            UndoManager.IsEnabled = false;

            object objectToUndo = GetPropertyAsObject(propertyName);

            if (objectToUndo is IUndoableObject)
            {
                ((IUndoableObject) objectToUndo).Undo(propertyName, listObjectKey, listObjectValue, listObjectValueIndex, originalAction);
            }

            UndoManager.IsEnabled = true;
        }

        /// <summary>
        /// Restores a scalar through SetProperty, so PropertyChanged and validation still run.
        /// </summary>
        public void Undo(string propertyName, object oldValue)
        {
            UndoManager.IsEnabled = false;

            SetProperty(propertyName, oldValue);

            UndoManager.IsEnabled = true;
        }

        /// <summary>
        /// Mirrors the Undo overloads, with the same switching off of recording.
        /// </summary>
        public void Redo(string propertyName, object listObjectKey, object listObjectValue, UndoUnitActions originalAction)
        {
            UndoManager.IsEnabled = false;

            object objectToRedo = GetPropertyAsObject(propertyName);

            if (objectToRedo is IUndoableObject)
            {
                ((IUndoableObject)objectToRedo).Redo(propertyName, listObjectKey, listObjectValue, originalAction);
            }
            
            UndoManager.IsEnabled = true;
        }

        public void Redo(string propertyName, object newValue)
        {
            UndoManager.IsEnabled = false;
            
            SetProperty(propertyName, newValue);

            UndoManager.IsEnabled = true;
        }

        #endregion

        #region Events

        public event EventHandler<ValidationErrorEventArgs> ValidationError;
        public event EventHandler<PropertyChangedEventArgs> PropertyChanged;
        public event EventHandler ConfigurationStatusChanged;
        #endregion

        #region Fields

        /// <summary>
        /// Maps a property name to its ValidationTypes rule. It is filled only by the
        /// three-argument string overload of SetProperty.
        /// </summary>
        protected Dictionary<string, ValidationTypes> _validatedProperties;
        #endregion

        #region IDisposable Members
        
        bool _isDisposing;
        /// <summary>
        /// The flag makes Dispose run once, and a later call does nothing. Nested dictionaries,
        /// lists and MVCBaseObject values are disposed first; then the bag is cleared, the parent
        /// link dropped and the Guid set to Guid.Empty.
        /// </summary>
        public virtual void Dispose()
        {
            if (!_isDisposing)
            {
                _isDisposing = true;
                _isCreated = false;

                foreach (KeyValuePair<string, object> pair in _data)
                {
                    if (pair.Value is ISerializableEventedDictionary)
                    {
                        (pair.Value as ISerializableEventedDictionary).Dispose();
                    }
                    else if (pair.Value is ISerializableEventedList)
                    {
                        (pair.Value as ISerializableEventedList).Dispose();
                    }
                    else if (pair.Value is MVCBaseObject)
                    {
                        (pair.Value as MVCBaseObject).Dispose();
                    }
                }

                this._data.Clear();
                this._parent = null;
                this._guid = Guid.Empty;
            }
        }
        #endregion
        
        #region Attributes
        
        /// <summary>
        /// Holds every property value by name and is parented to this object in the constructor.
        /// </summary>
        private EventedDictionary<string, object> _data;
        
        protected Guid _guid;
        /// <summary>
        /// Public, so derived types such as Line can replace the parent directly without the
        /// once-only setter.
        /// </summary>
        public MVCBaseObject _parent;

        /// <summary>
        /// Toggled by EnablePropertyChangeNotification and DisablePropertyChangeNotification; true
        /// by default.
        /// </summary>
        private bool _raisePropertyChangeEvents = true;
        #endregion
    }
}
