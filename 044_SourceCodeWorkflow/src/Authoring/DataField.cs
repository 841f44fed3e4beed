namespace SourceCode.Workflow.Authoring
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using SourceCode.Framework;

    /// <summary>
    /// Encapsulates a workflow DataField object.
    /// </summary>
    public sealed class DataField : K2Object
    {
        #region Private Variables

        private bool _audit;
        private bool _hidden;
        private FieldScope _scope;
        private bool _log;
        private string _category;
        private bool _onDemand;
        private DataTypes _type;
        private object _value;

        #endregion Private Variables

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the DataField class.
        /// </summary>
        /// <param name="type">The type of the DataField object.</param>
        public DataField(DataTypes type)
            : this()
        {
            this.Type = type;
            this.SetModified(false);
        }

        /// <summary>
        /// 	Initializes a new instance of the DataField class.
        /// </summary>
        /// <param name="name">The name of the DataField object.</param>
        /// <param name="type">
        /// The type of the DataField object.
        /// </param>
        public DataField(string name, DataTypes type)
            : this(name, type, null)
        {
        }

        /// <summary>
        /// 	Initializes a new instance of the DataField class.
        /// </summary>
        /// <param name="name">The name of DataField object.</param>
        /// <param name="type">
        /// The type of the DataField object.
        /// </param>
        /// <param name="value">
        /// The value of the DataField object.
        /// </param>
        public DataField(string name, DataTypes type, object value)
            : this()
        {
            this.Name = name;
            this.Type = type;
            // The Value setter re-derives Type from the value's runtime type, so the type argument
            // holds only when value is null or already matches it. For example, ("x",
            // DataTypes.Long, 5) ends with Type Integer because 5 is an int.
            this.Value = value;
            this.SetModified(false);
        }

        /// <summary>
        /// Initializes a new instance of the DataField class.
        /// </summary>
        public DataField()
        {
            this.Value = null;
            this.Hidden = false;
            // These defaults are the baseline for OnSave and OnLoad. Audit, OnDemand and Log are
            // written only when false, Hidden only when true and Category only when non-empty, and
            // properties missing on load keep these values. Changing a default here changes how
            // saved fields read back.
            this.Audit = true;
            this.OnDemand = true;
            this.Log = true;
            // Unknown is accepted because the Scope setter only restricts Process and Activity
            // parents. OnContainerChanged replaces it once the field lands in one.
            this.Scope = FieldScope.Unknown;
            this.Category = string.Empty;
            // This clears the modified state the property setters just raised, so a new field does
            // not start out as changed.
            this.SetModified(false);
        }

        /// <summary>
        /// Initializes a new instance of the DataField class.
        /// </summary>
        /// <param name="name">The name of the DataField object.</param>
        /// <param name="value">The value of the DataField object.</param>
        public DataField(string name, bool value)
            : this(name, DataTypes.Boolean, value)
        {
        }

        /// <summary>
        /// 	Initializes a new instance of the DataField class.
        /// </summary>
        /// <param name="name">The name of the DataField object.</param>
        /// <param name="value">The value of the DataField object.</param>
        public DataField(string name, DateTime value)
            : this(name, DataTypes.Date, value)
        {
        }

        /// <summary>
        /// 	Initializes a new instance of the DataField class.
        /// </summary>
        /// <param name="name">The name of the DataField object.</param>
        /// <param name="value">The value of the DataField object.</param>
        public DataField(string name, decimal value)
            : this(name, DataTypes.Decimal, value)
        {
        }

        /// <summary>
        /// 	Initializes a new instance of the DataField class.
        /// </summary>
        /// <param name="name">The name of the DataField object.</param>
        /// <param name="value">The value of the DataField object.</param>
        public DataField(string name, double value)
            : this(name, DataTypes.Double, value)
        {
        }

        /// <summary>
        /// 	Initializes a new instance of the DataField class.
        /// </summary>
        /// <param name="name">The name of the DataField object.</param>
        /// <param name="value">The value of the DataField object.</param>
        public DataField(string name, int value)
            : this(name, DataTypes.Integer, value)
        {
        }

        /// <summary>
        /// 	Initializes a new instance of the DataField class.
        /// </summary>
        /// <param name="name">The name of the DataField object.</param>
        /// <param name="value">The value of the DataField object.</param>
        public DataField(string name, long value)
            : this(name, DataTypes.Long, value)
        {
        }

        /// <summary>
        /// 	Initializes a new instance of the DataField class.
        /// </summary>
        /// <param name="name">The name of the DataField object.</param>
        /// <param name="value">The value of the DataField object.</param>
        public DataField(string name, string value)
            : this(name, DataTypes.String, value)
        {
        }

        /// <summary>
        /// Initializes a new instance of the DataField class.
        /// </summary>
        /// <param name="name">The name of the DataField object.</param>
        /// <param name="value">The value of the DataField object.</param>
        public DataField(string name, byte[] value)
            : this(name, DataTypes.Binary, value)
        {
        }

        #endregion Constructors

        #region Public Properties

        /// <summary>
        /// Gets or sets a value indicating whether to audit this dataField.
        /// </summary>
        public bool Audit
        {
            get
            {
                return _audit;
            }

            set
            {
                OnNotifyPropertyChanged<bool>("Audit", ref _audit, value);
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether to hide this dataField.
        /// </summary>
        public bool Hidden
        {
            get
            {
                return _hidden;
            }

            set
            {
                OnNotifyPropertyChanged<bool>("Hidden", ref _hidden, value);
            }
        }

        /// <summary>
        /// Gets or sets the scope of this dataField.
        /// </summary>
        public FieldScope Scope
        {
            get
            {
                return _scope;
            }

            set
            {
                // Check the scoping. We can't just rely on the collection code because
                // we may not be in a collection at this point in time.
                var process = Parent as Process;
                if (process != null)
                {
                    // A field owned by a process may only have Process scope. The throw comes
                    // before the change, so the old scope stays.
                    if (value != FieldScope.Process)
                    {
                        throw new InvalidOperationException(Resources.ErrorDataFieldScopeCannotBeChanged);
                    }
                }
                else
                {
                    var activity = Parent as Activity;
                    if (activity != null)
                    {
                        // Under an activity only Activity or Destination is accepted. With any
                        // other parent, or none, every scope is accepted.
                        if (value != FieldScope.Activity && value != FieldScope.Destination)
                        {
                            throw new InvalidOperationException(Resources.ErrorDataFieldScopeCannotBeChanged);
                        }
                    }
                }

                OnNotifyPropertyChanged<FieldScope>("Scope", ref _scope, value);
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether to log this dataField.
        /// </summary>
        public bool Log
        {
            get
            {
                return _log;
            }

            set
            {
                OnNotifyPropertyChanged<bool>("Log", ref _log, value);
            }
        }

        /// <summary>
        /// Gets or sets The category associated with this dataField.
        /// </summary>
        public string Category
        {
            get
            {
                return _category;
            }

            set
            {
                OnNotifyPropertyChanged<string>("Category", ref _category, value);
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether to create dataField on demand.
        /// </summary>
        public bool OnDemand
        {
            get
            {
                return _onDemand;
            }

            set
            {
                OnNotifyPropertyChanged<bool>("OnDemand", ref _onDemand, value);
            }
        }

        /// <summary>
        /// Gets or sets the type of the DataField object.
        /// </summary>
        public DataTypes Type
        {
            get
            {
                return _type;
            }

            set
            {
                OnNotifyPropertyChanged<DataTypes>("Type", ref _type, value);
            }
        }

        /// <summary>
        /// Gets the friendly string representation of the type of the DataField object.
        /// </summary>
        public string TypeName
        {
            get
            {
                string description = string.Empty;

                // For a number not defined in DataTypes, ToString gives digits, GetMember finds
                // nothing and the result is empty.
                var members = typeof(DataTypes).GetMember(Type.ToString());
                if (members.Length > 0)
                {
                    var attributes = (DescriptionAttribute[])members[0].GetCustomAttributes(typeof(DescriptionAttribute), false);
                    // Enum members without a description also give an empty string.
                    if (attributes.Length > 0)
                    {
                        description = ((System.ComponentModel.DescriptionAttribute)attributes.GetValue(0)).Description;
                    }
                }

                return description;
            }
        }

        /// <summary>
        /// Gets or sets the value of the DataField object.
        /// </summary>
        public object Value
        {
            get
            { 
                object value = _value;
                // Only the returned object gets the default and _value itself stays null, so
                // OnSave and Clone, which test _value, still treat the field as unset.
                if (value == null)
                {
                    // Provide a default for the field.
                    switch (Type)
                    {
                        case DataTypes.Boolean: value = false; break;
                        case DataTypes.Date: value = DateTime.MinValue; break;
                        case DataTypes.Decimal: value = decimal.Zero; break;
                        case DataTypes.Double: value = 0.0D; break;
                        case DataTypes.Integer: value = 0; break;
                        case DataTypes.Long: value = 0L; break;
                        // String and Binary keep null here, and a Type not listed also gives null.
                        // EnsureValue supplies empty values for String and Binary instead.
                        case DataTypes.String: value = null; break;
                        case DataTypes.Binary: value = null; break;
                    }
                }
                return value;
            }

            set
            {
                // Assigning a value also switches Type to match it. For example, setting 5L on an
                // Integer field makes it a Long field.
                SetValue(value, true);
            }
        }

        /// <summary>
        /// Gets the owner of this DataField object.
        /// </summary>
        public K2Object Parent
        {
            get
            {
                return (K2Object)this.Container;
            }

            internal set
            {
                this.Container = value;
            }
        }

        #endregion Public Properties

        #region Protected Properties

        /// <summary>
        /// Adjusts the scope of this item when its container changes.
        /// </summary>
        protected override void OnContainerChanged()
        {
            base.OnContainerChanged();

            // Moving into a process always forces Process scope. Moving into an activity keeps
            // Activity or Destination and turns anything else, such as Process or Unknown, into
            // Destination, so the Scope check for the new parent passes. Any other parent leaves
            // the scope untouched.
            if (this.Parent != null)
            {
                // Check data field scoping.
                if (this.Parent is Process)
                {
                    this.Scope = FieldScope.Process;
                }
                else
                {
                    if ((this.Parent is Activity) &&
                        (Scope != FieldScope.Activity) && (Scope != FieldScope.Destination))
                    {
                        this.Scope = FieldScope.Destination;
                    }
                }
            }
        }

        /// <summary>
        /// Retrieves the contained value container for thie container.
        /// </summary>
        protected sealed override IEnumerable ContainedList
        {
            get
            {
                // Returns null when the parent is neither a process nor an activity.
                if (this.Parent is Process)
                {
                    return ((Process)this.Parent).DataFields;
                }
                else if (this.Parent is Activity)
                {
                    return ((Activity)this.Parent).DataFields;
                }
                else
                {
                    return null;
                }
            }
        }

        /// <summary>
        /// 	Gets a value which specifies the root object name for serialization.
        /// </summary>
        protected override string SerializationName
        {
            get
            {
                return "DataField";
            }
        }

        #endregion Protected Properties

        #region Public Methods

        /// <summary>
        /// Serializes the object.
        /// </summary>
        /// <param name="content">
        /// The serialization info object.
        /// </param>
        protected override void OnSave(ISerializationInfo content)
        {
            base.OnSave(content);

            // Flags are written only when they differ from the constructor defaults. Absent ones
            // load back as those defaults.
            if (!_audit)
            {
                content.SetProperty("Audit", _audit);
            }

            if (_hidden)
            {
                content.SetProperty("Hidden", _hidden);
            }

            if (!_onDemand)
            {
                content.SetProperty("OnDemand", _onDemand);
            }

            // Type and Scope are always written, and OnLoad needs Type to parse Value.
            content.SetProperty("Type", _type);
            content.SetProperty("Scope", _scope);

            if (!_log)
            {
                content.SetProperty("Log", _log);
            }

            if (!string.IsNullOrEmpty(_category))
            {
                content.SetProperty("Category", _category);
            }

            // This tests the stored field, not Value, so a never-assigned field is saved without
            // Value and reloads to the same typed default.
            if (_value != null)
            {
                // The stored object must be of the CLR type that Type names, or the unboxing casts
                // throw InvalidCastException. The Type setter leaves the stored value as it is, so
                // an int 5 followed by Type = Long fails here. Binary is written as Base64 text.
                switch (this.Type)
                {
                    case DataTypes.Boolean: content.SetProperty("Value", (bool)EnsureValue()); break;
                    case DataTypes.Date: content.SetProperty("Value", (DateTime)EnsureValue()); break;
                    case DataTypes.Decimal: content.SetProperty("Value", (decimal)EnsureValue()); break;
                    case DataTypes.Double: content.SetProperty("Value", (double)EnsureValue()); break;
                    case DataTypes.Integer: content.SetProperty("Value", (int)EnsureValue()); break;
                    case DataTypes.Long: content.SetProperty("Value", (long)EnsureValue()); break;
                    case DataTypes.String: content.SetProperty("Value", (string)EnsureValue()); break;
                    case DataTypes.Binary: content.SetProperty("Value", Convert.ToBase64String((byte[])this.EnsureValue())); break;
                }
            }

            this.SetModified(false);
        }

        /// <summary>
        /// Deserializes the object.
        /// </summary>
        /// <param name="content">The serialization info object.</param>
        protected override void OnLoad(ISerializationInfo content)
        {
            base.OnLoad(content);

            if (content.HasProperty("Audit")) Audit = content.GetPropertyAsBoolean("Audit");
            if (content.HasProperty("Hidden")) Hidden = content.GetPropertyAsBoolean("Hidden");
            if (content.HasProperty("OnDemand")) OnDemand = content.GetPropertyAsBoolean("OnDemand");
            if (content.HasProperty("Log")) Log = content.GetPropertyAsBoolean("Log");
            // This goes through the Scope setter, so a saved scope that does not fit the current
            // parent throws InvalidOperationException.
            if (content.HasProperty("Scope")) Scope = (FieldScope)content.GetPropertyAsEnum("Scope", typeof(FieldScope));
            if (content.HasProperty("Category")) Category = content.GetPropertyAsString("Category");
            // Type is read before Value because the Value switch below depends on it.
            if (content.HasProperty("Type")) Type = (DataTypes)content.GetPropertyAsEnum("Type", typeof(DataTypes));

            // Without a Value property the field stays null and reads back as the typed default.
            if (content.HasProperty("Value"))
            {
                switch (this.Type)
                {
                    case DataTypes.Boolean: this.Value = content.GetPropertyAsBoolean("Value"); break;
                    case DataTypes.Date: this.Value = content.GetPropertyAsDateTime("Value"); break;
                    case DataTypes.Decimal: this.Value = content.GetPropertyAsDecimal("Value"); break;
                    case DataTypes.Double: this.Value = content.GetPropertyAsDouble("Value"); break;
                    case DataTypes.Integer: this.Value = content.GetPropertyAsInteger("Value"); break;
                    case DataTypes.Long: this.Value = content.GetPropertyAsLong("Value"); break;
                    case DataTypes.String: this.Value = content.GetPropertyAsString("Value"); break;
                    // Malformed Base64 text makes Convert.FromBase64String throw FormatException.
                    case DataTypes.Binary: this.Value = Convert.FromBase64String(content.GetPropertyAsString("Value")); break;
                }
            }

            this.SetModified(false);
        }

        /// <summary>
        /// Creates an exact replica of this object.
        /// </summary>
        /// <typeparam name="T">The type of the new clone.</typeparam>
        /// <returns>
        /// The new object that is a copy of this instance cast to the given type.
        /// </returns>
        public override T Clone<T>() 
        {
            var newObject = base.Clone<DataField>();

            newObject.Audit = this._audit;
            newObject.Hidden = this._hidden;
            newObject.OnDemand = this._onDemand;
            newObject.Type = this._type;
            newObject.Scope = this._scope;
            newObject.Log = this._log;
            newObject.Category = this._category;
            
            // An unset value stays unset on the clone. ICloneable values are copied: a byte[] gets
            // a new array, so the clone does not share the buffer, while string.Clone returns the
            // same instance. Other values are assigned as they are.
            if (_value != null)
            {
                var clonableValue = _value as ICloneable;
                if (clonableValue != null)
                {
                    newObject.Value = clonableValue.Clone();
                }
                else
                {
                    newObject.Value = _value;
                }
            }

            // Returns null when T cannot hold a DataField.
            return newObject as T;
        }

        /// <summary>
        /// Returns a string that represents the current object.
        /// </summary>
        /// <returns>A string that represents the current object.</returns>
        public override string ToString()
        {
            string value = string.Empty;
            // Value types read through Value, so an unset field prints its typed default. String
            // and Binary use EnsureValue, so null gives an empty string. Numbers and dates follow
            // the current culture. An unlisted Type gives an empty string.
            switch (this.Type)
            {
                case DataTypes.Boolean: value = ((bool)Value).ToString(); break;
                case DataTypes.Date: value = ((DateTime)Value).ToString(); break;
                case DataTypes.Decimal: value = ((decimal)Value).ToString(); break;
                case DataTypes.Double: value = ((double)Value).ToString(); break;
                case DataTypes.Integer: value = ((int)Value).ToString(); break;
                case DataTypes.Long: value = ((long)Value).ToString(); break;
                case DataTypes.String: value = (string)EnsureValue(); break;
                case DataTypes.Binary: value = Convert.ToBase64String((byte[])EnsureValue()); break;
            }
            return value;
        }

        #endregion Public Methods

        #region Private Methods

        /// <summary>
        /// Ensure the value is set to something we can build to.
        /// </summary>
        private object EnsureValue()
        {
            object value = null;
            // The Value getter already fills in the value types, so this branch only matters for
            // String, Binary and unlisted types. String becomes empty and Binary an empty array.
            if (Value == null)
            {
                switch (this.Type)
                {
                    case DataTypes.Boolean: value = false; break;
                    case DataTypes.Date: value = DateTime.MinValue; break;
                    case DataTypes.Decimal: value = decimal.Zero; break;
                    case DataTypes.Double: value = 0D; break;
                    case DataTypes.Integer: value = 0; break;
                    case DataTypes.Long: value = 0L; break;
                    case DataTypes.String: value = string.Empty; break;
                    case DataTypes.Binary: value = new byte[0]; break;
                }
            }
            else
            {
                value = Value;
            }

            return value;
        }

        private void SetValue(object value, bool changeType)
        {
            if (changeType)
            {
                // Only the exact runtime type is mapped to a DataTypes value, so types such as
                // float, short or char throw NotSupportedException before anything is stored. Null
                // leaves Type unchanged.
                if (value != null)
                {
                    if (value.GetType() == typeof(bool))
                    {
                        Type = DataTypes.Boolean;
                    }
                    else if (value.GetType() == typeof(DateTime))
                    {
                        Type = DataTypes.Date;
                    }
                    else if (value.GetType() == typeof(decimal))
                    {
                        Type = DataTypes.Decimal;
                    }
                    else if (value.GetType() == typeof(double))
                    {
                        Type = DataTypes.Double;
                    }
                    else if (value.GetType() == typeof(int))
                    {
                        Type = DataTypes.Integer;
                    }
                    else if (value.GetType() == typeof(long))
                    {
                        Type = DataTypes.Long;
                    }
                    else if (value.GetType() == typeof(string))
                    {
                        Type = DataTypes.String;
                    }
                    else if (value.GetType() == typeof(byte[]))
                    {
                        Type = DataTypes.Binary;
                    }
                    else
                    {
                        throw new NotSupportedException(Resources.ErrorTypeNotSupported);
                    }
                }
            }

            // The value is stored last, so an unsupported value leaves both Type and the previous
            // value untouched.
            OnNotifyPropertyChanged<object>("Value", ref this._value, value);
        }

        /// <summary>
        /// Releases all resources used by the K2Object.
        /// </summary>
        /// <param name="disposing">
        /// true to release both managed and unmanaged resources; false to release only unmanaged
        /// resources.
        /// </param>
        protected override void Dispose(bool disposing)
        {
            // Repeated calls do nothing after the first.
            if (IsDisposed)
            {
                return;
            }

            if (disposing)
            {
                if (_value is IDisposable)
                {
                    ((IDisposable)_value).Dispose();
                }
            }

            _category = null;
            _value = null;

            base.Dispose(disposing);
        }

        #endregion Private Methods
    }
}
