/*
 * Abstract base for a named setting held either by an environment template or by an environment
 * instance, as found through Container. It keeps identity (id, type id, name, description), a raw
 * string value and a default flag, writes them under fixed keys in GetObjectData and reads them
 * back in the serialization constructor. Assigning Value calls the InitializeCustomProperties hook
 * so subclasses can parse the raw string. SaveUpdate goes the other way: it rebuilds the value
 * through CreateValueFromCustomProperties, stamps author and time, and sends the field to the
 * server when the manager is online. CompareTo orders fields by name, ignoring case.
 */
using System;
using System.Collections;
using System.Runtime.Serialization;
using SourceCode.EnvironmentSettings.Client.Properties;
namespace SourceCode.EnvironmentSettings.Client
{
	/// <summary>
	/// 
	/// </summary>
	[Serializable]
	public abstract class EnvironmentField : EnvironmentObject, IComparable
	{
        //display name
        private String _displayName;
        
        //id
        private String _fieldId = null;

        //field type id
        private String _fieldTypeId = null;

		//Field Name
		private String _fieldName = null;

        //Field description
        private String _fieldDescription = null;
        
        //Field Value
        private String _value = null;

        //is default field
        private bool _isDefaultField = false;

		#region Constructors

        /// <summary>
        /// 
        /// </summary>
        public EnvironmentField()
        {
            // Every new field starts with its own GUID string as id; the four-argument constructor
            // replaces it afterwards with a supplied id.
            _fieldId = Guid.NewGuid().ToString();
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="fieldName"></param>
        /// <param name="fieldDescription"></param>
        public EnvironmentField(String fieldName, String fieldDescription)
            :this()
		{
			_fieldName = fieldName;
		    _fieldDescription = fieldDescription;
		}

        /// <summary>
        /// 
        /// </summary>
        /// <param name="fieldName"></param>
        /// <param name="fieldDescription"></param>
        /// <param name="value"></param>
        public EnvironmentField(String fieldName, String fieldDescription, String value)
			: this(fieldName, fieldDescription)
		{
		    _fieldName = fieldName;
            _fieldDescription = fieldDescription;
			// Assigning through the property rather than _value runs InitializeCustomProperties
			// for the initial value; this virtual call happens inside the base constructor, so a
			// subclass override runs before the subclass constructor body and cannot rely on
			// fields that body sets.
			Value = value;
		}

        /// <summary>
        /// 
        /// </summary>
        /// <param name="fieldId"></param>
        /// <param name="fieldName"></param>
        /// <param name="fieldDescription"></param>
        /// <param name="value"></param>
        public EnvironmentField(String fieldId, String fieldName, String fieldDescription, String value)
            : this(fieldName, fieldDescription, value)
        {
            // Runs last in the constructor chain, so the supplied id replaces the GUID made by the
            // parameterless constructor.
            _fieldId = fieldId;
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="si"></param>
        /// <param name="context"></param>
        protected EnvironmentField(SerializationInfo si, 
			StreamingContext context) : base(si, context)
		{
            // Each key must match one written by GetObjectData; SerializationInfo throws
            // SerializationException when a requested key is absent, so renaming a key breaks
            // reading existing data.
            _displayName   = si.GetString("DisplayName");
            _fieldId       = si.GetString("FieldId");
            _fieldTypeId   = si.GetString("FieldTypeId");
            _fieldName     = si.GetString("FieldName");
			_fieldDescription = si.GetString("FieldDescription");
			_value	      = si.GetString("Value");
			_isDefaultField = si.GetBoolean("IsDefaultField");
		}
		#endregion

		#region Public Properties

        /// <summary>
        /// 
        /// </summary>
	    public String FieldId
		{
            get { return _fieldId; }
            set { _fieldId = value; }
		}

        /// <summary>
        /// 
        /// </summary>
        public String FieldTypeId
        {
            get { return _fieldTypeId; }
            set { _fieldTypeId = value; }
        }

        /// <summary>
        /// 
        /// </summary>
		public String FieldName
		{
            get { return _fieldName; }
            set { _fieldName = value; }
		}


        /// <summary>
        /// 
        /// </summary>
        public String FieldDescription
        {
            get { return _fieldDescription; }
            set { _fieldDescription = value; }
        }

        /// <summary>
        /// 
        /// </summary>
        protected virtual String DesignTimeValue
        {
            // Defaults to Value, so inside a template it is empty too; subclasses may override it
            // to supply something else.
            get { return Value; }
        }

		/// <summary>
		/// 
		/// </summary>
		public string Value
		{
            // An empty string is returned both for a null or empty stored value and whenever the
            // container is a template, so a template field never reports a value even if _value
            // holds one; the raw string is still serialized, copied and cloned.
            get 
            {
                // gets value for instance only
                if (String.IsNullOrEmpty(_value) || (Container is EnvironmentTemplate))
                    return String.Empty; 

                return _value; 
            }
			set
			{
                // The raw value, null included, is stored unchanged, and
                // InitializeCustomProperties then lets a subclass rebuild its own properties from
                // it.
                _value = value;
                InitializeCustomProperties();
            }
		}

        /// <summary>
        /// 
        /// </summary>
        public bool IsDefaultField
        {
            get { return _isDefaultField; }
            set { _isDefaultField = value; }
        }
        
        /// <summary>
        /// 
        /// </summary>
        public virtual string DisplayName
        {
            get 
            {
                // Recomputed on every read, so a value given through the setter is overwritten
                // here. Example: a default field named Server in an instance where
                // GetCountFieldType reports 2 for its runtime type yields Server followed by a
                // space and Resources.lblDefault; with a count of 1, or in a template where
                // FieldInstance is null, it yields just Server.
                _displayName = _fieldName;
                if (_isDefaultField && 
                    FieldInstance != null && 
                    FieldInstance.GetCountFieldType(this.GetType()) > 1 /* plus itself */ )
                    _displayName = _fieldName + " " + Resources.lblDefault;
                return _displayName;
            }
            // Stored only until the next read replaces it; GetObjectData writes whatever the last
            // read or write left in the field.
            set { _displayName = value; }
        }

        /// <summary>
        /// 
        /// </summary>
        public virtual Object FieldIcon
        {
            // No icon in the base class; subclasses may return one.
            get { return null; }
        }
        
        ///<summary>
        /// 
        /// </summary>
        public EnvironmentTemplate FieldTemplate
        {
            get
            {
                // A template container is returned directly; an instance container yields its
                // EnvironmentTemplate; any other container, or none, gives null.
                if (Container is EnvironmentTemplate)
                    return Container as EnvironmentTemplate;
                else if (Container is EnvironmentInstance)
                    return (Container as EnvironmentInstance).EnvironmentTemplate;
                else
                    return null;
            }
        }
        
        ///<summary>
        /// 
        /// </summary>
        public EnvironmentInstance FieldInstance
        {
            get
            {
                // Only a field whose direct container is an instance has one; template fields get
                // null.
                if (Container is EnvironmentInstance)
                    return Container as EnvironmentInstance;
                else
                    return null;
            }
        }
		#endregion

        #region overrides

        /// <summary>
        /// 
        /// </summary>
        protected override IEnumerable ContainedList
        {
            // Fields hold no child objects.
            get { return null; }
        }

        #endregion

        #region custom methods

        /// <summary>
        /// 
        /// </summary>
        /// <param name="parentTemplate"></param>
        /// <returns></returns>
        private bool IsDuplicateField(EnvironmentTemplate parentTemplate) 
        {
            // Searches the template's own field list when it has any, otherwise the first matching
            // name among its environments' fields. A hit counts as a duplicate only when its id
            // differs from this field's id, compared without regard to case, so finding this same
            // field is not a duplicate; a null template gives false.
            EnvironmentField field = null;
            if (parentTemplate != null)
            {
                if (parentTemplate.TemplateFields.Count > 0)
                {
                    field = parentTemplate.TemplateFields.GetItemByName(_fieldName); 
                }
                else
                {
                    foreach (EnvironmentInstance environment in parentTemplate.Environments)
                    {
                        field = environment.EnvironmentFields.GetItemByName(_fieldName);
                        if(field!=null)
                        {
                            // Stops at the first environment that has a field of this name; later
                            // environments are not checked.
                            break;
                        }
                    }
                }

                if (field != null &&
                    !field._fieldId.Equals(_fieldId, StringComparison.InvariantCultureIgnoreCase))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// 
        /// </summary>
        /// <returns></returns>
        public bool SaveUpdate()
        {
            try
            {
                // Folds any subclass properties back into the raw value; going through the setter
                // also runs InitializeCustomProperties on the rebuilt string.
                Value = CreateValueFromCustomProperties();
                EnvironmentTemplate fieldTemplate = FieldTemplate;
                // Without a template, reached directly or through an instance, the method throws
                // with Resources.assertField after Value has already been rebuilt.
                if(fieldTemplate!= null)
                { 
                    //update author
                    ModifiedBy = fieldTemplate.EnvironmentSettingsManager.CurrentUserName;
                    // Author and time are stamped locally before the connection check, so they
                    // change even when nothing is sent.
                    ModifyTime = DateTime.Now;
                    // A field held directly by a template sends an empty environment id; only an
                    // instance's fields send that instance's EnvironmentId.
                    String environmentId = String.Empty;
                    if (this.FieldInstance != null)
                        environmentId = this.FieldInstance.EnvironmentId;
                    // Offline, the local changes stay but the server is not called, and the method
                    // still returns true.
                    if (fieldTemplate.EnvironmentSettingsManager.ConnectionState == EnvironmentSettingsHelper.ConnectionState.Online)
                        fieldTemplate.EnvironmentSettingsManager.EnvironmentSettingsServer.UpdateField(fieldTemplate, this, environmentId);

                }
                else
                    throw new Exception(Resources.assertField);

                return true;
            }
            catch (Exception e)
            {
                throw e;
            }
            
        }
        /// <summary>
        /// 
        /// </summary>
        /// <param name="FieldName"></param>
        /// <param name="FieldID"></param>
        /// <param name="instance"></param>
        /// <returns></returns>
        public bool IsDuplicateEnvironmentField(string FieldName, string FieldID, EnvironmentInstance instance)
        {
            // Tests the given name and id against the fields of the given instance, not against
            // this field's own data; a same-name field with a different id, ignoring case, is a
            // duplicate. A null instance or field list throws.
            if (instance == null || instance.EnvironmentFields == null)
                throw new Exception(String.Format(Resources.errorNull, "instance"));
            
            EnvironmentField field  = instance.EnvironmentFields.GetItemByName(FieldName);
            if (field != null &&
                !field.FieldId.Equals(FieldID, StringComparison.InvariantCultureIgnoreCase))
                return true;
            
            return false;
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="FieldName"></param>
        /// <param name="FieldID"></param>
        /// <returns></returns>
        public bool IsDuplicateTemplateEnvironmentField(string FieldName, string FieldID)
        {
            // Same test as IsDuplicateEnvironmentField, but against the template resolved from
            // this field's container; with no template, or no field list, it throws.
            if (FieldTemplate == null || FieldTemplate.TemplateFields == null)
                throw new Exception(String.Format(Resources.errorNull, "field template"));
            
            EnvironmentField field  = FieldTemplate.TemplateFields.GetItemByName(FieldName);
            if (field != null &&
                !field.FieldId.Equals(FieldID, StringComparison.InvariantCultureIgnoreCase))
                return true;
            
            return false;
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="sourceField"></param>
        /// <param name="copyValue"></param>
        public void CopyFieldData(EnvironmentField sourceField, bool copyValue)
        {
            // Copies identity, including the id and default flag, from the source; FieldTypeId and
            // the container are left as they are. A null source throws NullReferenceException.
            _fieldName = sourceField._fieldName;
            _fieldDescription = sourceField._fieldDescription;

            _fieldId = sourceField._fieldId;
            _isDefaultField = sourceField._isDefaultField;

            if (copyValue)
            {
                // Reads the source's raw _value rather than its Value property, so a value is
                // copied even from a field held in a template.
                _value = sourceField._value;
                InitializeCustomProperties();
            }

            // Audit data is copied whether or not the value is.
            ModifiedBy = sourceField.ModifiedBy;
            OwnerFullName = sourceField.OwnerFullName;
            ModifyTime = sourceField.ModifyTime;
        }

        /// <summary>
        /// 
        /// </summary>
        /// <returns></returns>
        public virtual String CreateValueFromCustomProperties()
        {
            // Base fields have no custom properties, so the raw value is returned unchanged;
            // subclasses override this to rebuild the string from their properties.
            return _value;
        }

        /// <summary>
        /// 
        /// </summary>
        public bool SetAsDefaultField()
        {
            try
            {
                // The flag is set before the template check, so it stays true locally even when
                // the method then throws Resources.assertField.
                _isDefaultField = true;
                EnvironmentTemplate fieldTemplate = FieldTemplate;
                if(fieldTemplate != null)
                { 
                    EnvironmentSettingsManager environmentSettingsManager = fieldTemplate.EnvironmentSettingsManager;
                    // Only the server call depends on the connection; offline, the field is marked
                    // default locally alone.
                    if(environmentSettingsManager.ConnectionState == EnvironmentSettingsHelper.ConnectionState.Online)
                        environmentSettingsManager.EnvironmentSettingsServer.MarkFieldAsDefault(this);
                }
                else
                    throw new Exception(Resources.assertField);

                return true;
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        /// <summary>
        /// 
        /// </summary>
        protected virtual void InitializeCustomProperties()
        {

        }
        /// <summary>
        /// 
        /// </summary>
        /// <returns></returns>
        public virtual FieldValidationResult OnValidate()
        {
            // The base class reports no validation result, so callers receive null unless a
            // subclass overrides this.
            return null;
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="disposing"></param>
        protected override void Dispose(Boolean disposing)
        {
            // A second call returns at once; otherwise the strings are blanked to empty rather
            // than null before the base class finishes disposal.
            if (IsDisposed) return;

            _fieldName = String.Empty;
			_fieldDescription = String.Empty;
			_displayName = String.Empty;
            _value = String.Empty;

            base.Dispose(disposing);
        }
        /// <summary>
        /// 
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <returns></returns>
        public override T Clone<T>()
        {
            // The base clone supplies the new object, and identity and raw value are copied onto
            // it; the display name is not, since DisplayName recomputes it.
            // InitializeCustomProperties runs on the copy only when there is a non-empty value to
            // parse.
            EnvironmentField environmentField = base.Clone<EnvironmentField>();
            environmentField._fieldName = _fieldName;
            environmentField._fieldDescription = _fieldDescription;
            environmentField._value = _value;
            environmentField._fieldId = _fieldId;
            environmentField._fieldTypeId = _fieldTypeId;
            environmentField._isDefaultField = _isDefaultField;

            if(!String.IsNullOrEmpty(_value))
                environmentField.InitializeCustomProperties();

            return environmentField as T;
        }
        #endregion

		#region Implementation of ISerializable
		/// <summary>
		/// 
		/// </summary>
		/// <param name="info"></param>
		/// <param name="context"></param>
		public override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
            // Writes the base data first, then the same keys the serialization constructor reads.
            base.GetObjectData(info, context);
            info.AddValue("DisplayName", _displayName);
            info.AddValue("FieldId", _fieldId);
            info.AddValue("FieldTypeId", _fieldTypeId);
            info.AddValue("FieldName", _fieldName);
            info.AddValue("FieldDescription", _fieldDescription);
			info.AddValue("Value", _value);
			info.AddValue("IsDefaultField", _isDefaultField);
		}
		#endregion

		#region Implementation of IComparable
		/// <summary>
		/// 
		/// </summary>
		/// <param name="obj"></param>
		/// <returns></returns>
		public int CompareTo(Object obj) 
		{
            // Anything that is not an EnvironmentField, null included, throws
            // InvalidCastException. Names compare with the invariant culture ignoring case, so
            // Alpha and alpha compare equal, and a null name sorts before any other.
            if (obj is EnvironmentField == false)
                throw (new InvalidCastException());
			return CaseInsensitiveComparer.DefaultInvariant.Compare(_fieldName, ((EnvironmentField)obj)._fieldName);
		}
		#endregion
	}
}
