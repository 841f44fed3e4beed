/*
 * Represents a reference to a workflow data field inside a field expression. The part is either
 * bound to a live DataField held in the base Value, or described by stored scope, name and type
 * strings that are resolved later. The name, scope and type getters first call CheckBinding, which
 * drops a binding whose field has no container, and then prefer the bound field over the stored
 * strings. GetField and GetActivity find the field on the nearest process or activity above the
 * part, and Validate and OnSave bind the part when that lookup succeeds. Saving writes either a
 * reference or the strings, and loading reads them back.
 */
namespace SourceCode.Workflow.Design
{
	using System;
	using System.Reflection;
	using System.Resources;
	using System.Globalization;
	using SourceCode.Workflow.Authoring;
	using SourceCode.Framework;
	using SourceCode.Framework.Collections;
	
	using Resources = SourceCode.Workflow.Authoring.Resources;

	public class DataFieldPart : K2FieldPart
	{
		/// <summary>
		/// Fallback values for an unbound part. The public getters return them only after the
		/// binding check finds no DataField in Value.
		/// </summary>
		private string _scope;
		private FieldListOption _listOption;
		private string _dataFieldName;
		private DataTypes _type;
		
		/// <summary>
		/// Braces-enclosed GUID strings (format "B") of the owning process and activity, filled by
		/// the DataField constructor. OnSave writes them only for an unbound part with
		/// SaveParentProcessInfo set.
		/// </summary>
		private string _processGuid;
		private string _activityGuid;
		private bool _saveParentProcessInfo;

		public DataFieldPart()
		{
			// The parameterless form defaults ListOption to None; scope, name and type stay unset
			// until loaded or assigned.
			this._listOption = FieldListOption.None;
		}

		public DataFieldPart(DataField dataField)
		{
			this._listOption = FieldListOption.None;
			this.DataField = dataField;

			// A field owned by a process records only that process GUID. One owned by an activity
			// records the activity GUID, and the process GUID too when the activity has a process.
			// Any other parent leaves both null.
			if (dataField.Parent != null)
			{
				if (dataField.Parent is Process)
				{
					this._processGuid = (dataField.Parent as Process).Guid.ToString("B");
				}
				else if (dataField.Parent is Activity)
				{
					if ((dataField.Parent as Activity).Process != null)
					{
						this._processGuid = (dataField.Parent as Activity).Process.Guid.ToString("B");
					}
					this._activityGuid = (dataField.Parent as Activity).Guid.ToString("B");
				}
			}
		}

		/// <summary>
		/// The shorter constructors chain down to the four-argument one, defaulting the type to
		/// String and the list option to None.
		/// </summary>
		public DataFieldPart(string scope, string dataFieldName)
			: this(scope, dataFieldName, DataTypes.String)
		{ }

		public DataFieldPart(string scope, string dataFieldName, FieldListOption listOption)
			: this(scope, dataFieldName, DataTypes.String, listOption) 
		{ }

		public DataFieldPart(string scope, string dataFieldName, DataTypes type)
			: this(scope, dataFieldName, type, FieldListOption.None) { }

		public DataFieldPart(string scope, string dataFieldName, DataTypes type, FieldListOption listOption)
		{
			this._scope = scope;
			this._dataFieldName = dataFieldName;
			this._type = type;
			this._listOption = listOption;
		}

		public string Scope
		{
			get 
			{
				CheckBinding();
				if (DataField != null)
				{
					return DataField.Scope.ToString();
				}

				return this._scope;
			}
			set 
			{
				// The setter only changes the fallback value; while a field is bound, the getter
				// keeps returning the field's own scope.
				OnNotifyPropertyChanged<string>("Scope", ref _scope, value);
			}
		}

		public string ProcessGuid
		{
			get { return _processGuid; }
			set { OnNotifyPropertyChanged<string>("ProcessGuid", ref _processGuid, value); }
		}

		public string ActivityGuid
		{
			get { return _activityGuid; }
			set { OnNotifyPropertyChanged<string>("ActivityGuid", ref _activityGuid, value); }
		}

		public FieldListOption ListOption
		{
			get { return _listOption; }
			set { OnNotifyPropertyChanged<FieldListOption>("ListOption", ref _listOption, value); }
		}

		public string DataFieldName
		{
			get
			{
				this.CheckBinding();
				if (this.DataField != null)
				{
					return this.DataField.Name;
				}

				return this._dataFieldName;
			}
			set
			{
				OnNotifyPropertyChanged<string>("DataFieldName", ref _dataFieldName, value);
			}
		}

		public DataTypes Type
		{
			get
			{
                this.CheckBinding();
				if (this.DataField != null)
				{
					return this.DataField.Type;
				}

				return this._type;
			}
			set
			{
				// Keeps base.ValueType in step with the CLR type mapped from the new data type
				// before the change is raised; for example, Long sets ValueType to Int64.
				Type valueType = this.GetValueTypeFromDataType(value);
				if (valueType == null || valueType != base.ValueType)
				{
					base.ValueType = GetValueTypeFromDataType(value);
				}
				OnNotifyPropertyChanged<DataTypes>("Type", ref _type, value);
			}
		}

		public bool SaveParentProcessInfo
		{
			get { return _saveParentProcessInfo; }
			set { _saveParentProcessInfo = value; }
		}

		private DataField DataField
		{
			// The binding lives in the base Value, so this yields null whenever Value holds
			// anything other than a DataField.
			get { return this.Value as DataField; }
			set 
			{ 
				// Assigning null is ignored.
				if (value != null)
				{
					// Name, scope and type are copied into the fallback fields first and Value is
					// assigned last. The part therefore still describes the field if the binding
					// is later dropped by CheckBinding.
					this.DataFieldName = value.Name;
					FieldScope scope = value.Scope;
					this.Scope = scope.ToString();

					// Only Destination scope marks the part as a list.
					switch (value.Scope)
					{
						case FieldScope.Destination:
							this.IsList = true;
							break;
						default:
							this.IsList = false;
							break;
					}

					this.Type = value.Type;
					this.ValueType = this.GetValueTypeFromDataType(value.Type);

					this.Value = value; 
				}
			}
		}

		public override string DesignTimeValue
		{
			get
			{
				string returnValue = string.Empty;

				// Looks the field up by scope and name on each read instead of using the binding.
				// The result is empty when no field is found or its Value is null.
				DataField dataField = this.GetDataField();
				if (dataField != null && dataField.Value != null)
				{
					returnValue = dataField.Value.ToString();
				}

				return returnValue;
			}
		}

		public override string Text
		{
			get
			{
				return DataFieldName;
			}
		}

		public override string Description
		{
			get
			{
				// The resource format string stores line breaks as literal backslash-n pairs.
				// These are turned into real newlines before formatting with the type as {0}, the
				// scope as {1} and the value as {2}.
				string tmpValue = string.IsNullOrEmpty(this.DesignTimeValue) ? Resources.EmptyDesignTimeValue : this.DesignTimeValue;
				string returnText = Resources.DataFieldPartDescription.Replace(@"\n", "\n");

				DataField dataField = this.GetDataField();

				string fieldType = string.Empty;
				// When the resolved field has a value, its TypeName is used. Otherwise the name
				// comes from the DescriptionAttribute on the matching DataTypes member, and it
				// stays empty if that member has none.
				if (dataField != null && dataField.Value != null)
				{
					fieldType = dataField.TypeName;
				}
				else
				{
					MemberInfo[] mInfo = typeof(DataTypes).GetMember(this.Type.ToString());
					
					if (mInfo.Length > 0)
					{
						DescriptionAttribute[] daT = (DescriptionAttribute[])mInfo[0].GetCustomAttributes(typeof(DescriptionAttribute), false);
						
						if (daT.Length > 0)
						{
							fieldType = ((DescriptionAttribute)(daT.GetValue(0))).Description;
						}
					}
				}

				return string.Format(CultureInfo.CurrentUICulture, returnText, fieldType, this.Scope, tmpValue);
			}
		}

		public override string OnGetGetRuntimeData()
		{
			// Joins scope, name and list option with commas: scope Process, name Amount and option
			// None give "Process,Amount,None". The set form below is identical.
			return string.Format("{0},{1},{2}", this.Scope, this.DataFieldName, this.ListOption);
		}

		public override string OnGetSetRuntimeData()
		{
			return string.Format("{0},{1},{2}", this.Scope, this.DataFieldName, this.ListOption);
		}

		internal protected override string ResolverId
		{
			get { return "A6A4C4F4-180F-4c11-8D9E-D9CE81EFEFC2"; }
		}

		protected override void OnSave(ISerializationInfo content)
		{
			base.OnSave(content);

			// An unbound part first tries to bind to the field found by scope and name, so that
			// the saved form can hold a reference.
			this.CheckBinding();
			if (DataField == null)
			{
				DataField = this.GetDataField();
			}

			if (DataField != null)
			{
				// For a bound field, name, scope and type are taken from the field at save time
				// rather than from the fallback fields.
				content.SetPropertyAsReference("Value", DataField);
				content.SetProperty("DataFieldName", DataField.Name);
				content.SetProperty("Scope", DataField.Scope.ToString());
				content.SetProperty("Type", DataField.Type);
			}
			else
			{
				// When unbound, only a non-empty name and scope are written. The GUIDs are written
				// only with SaveParentProcessInfo set, and Type is always written.
				if (!string.IsNullOrEmpty(this._dataFieldName))
					content.SetProperty("DataFieldName", _dataFieldName);

				if (!string.IsNullOrEmpty(this._scope))
					content.SetProperty("Scope", _scope);

				if (this._saveParentProcessInfo)
				{
					if (!string.IsNullOrEmpty(this._processGuid))
						content.SetProperty("ProcessGuid", _processGuid);

					if (!string.IsNullOrEmpty(this._activityGuid))
						content.SetProperty("ActivityGuid", _activityGuid);
				}

				content.SetProperty("Type", _type);
			}

			// ListOption is written in both branches.
			content.SetProperty("ListOption", this._listOption);
		}

		protected override void OnLoad(ISerializationInfo content)
		{
			base.OnLoad(content);
			// Each property is optional; an absent one leaves the field at its constructor
			// default.
			if (content.HasProperty("DataFieldName"))
				_dataFieldName = content.GetPropertyAsString("DataFieldName");

			if (content.HasProperty("Scope"))
				_scope = content.GetPropertyAsString("Scope");

			if (content.HasProperty("ProcessGuid"))
				_processGuid = content.GetPropertyAsString("ProcessGuid");

			if (content.HasProperty("ActivityGuid"))
				_activityGuid = content.GetPropertyAsString("ActivityGuid");

			if (content.HasProperty("Type"))
				_type = (DataTypes) content.GetPropertyAsEnum("Type", typeof(DataTypes));

			if (content.HasProperty("ListOption"))
				this._listOption = (FieldListOption) content.GetPropertyAsEnum("ListOption", typeof(FieldListOption));

			// The Value reference is registered, not read, so this method never sets the binding
			// itself.
			if (content.HasProperty("Value"))
				content.RegisterReferenceProperty("Value");
		}

		public override T Clone<T>()
		{
			// Values are copied through the public properties. A bound source therefore passes its
			// field's name, scope and type, and the Type setter also sets the clone's ValueType.
			DataFieldPart clonedItem = base.Clone<DataFieldPart>();
            clonedItem.DataFieldName = this.DataFieldName;
			clonedItem.Scope = this.Scope;
			clonedItem.Type = this.Type;
            clonedItem.ListOption = this.ListOption;
            clonedItem.SaveParentProcessInfo = this.SaveParentProcessInfo;
            clonedItem.ProcessGuid = this.ProcessGuid;
            clonedItem.ActivityGuid = this.ActivityGuid;

			return clonedItem as T;
		}

		protected override ValidationErrorCollection Validate()
		{
			ValidationErrorCollection retval = base.Validate();

			CheckBinding();
			// Scope must parse as a FieldScope name. The field is looked up only when the part is
			// unbound and a containing process or activity exists. A match binds the part; a miss
			// adds an error naming the field, and also the activity for Activity and Destination
			// scopes.
			FieldScope scope = (FieldScope)Enum.Parse(typeof(FieldScope), this.Scope);
			switch (scope)
			{
				case FieldScope.Process:
					Process process = GetProcess(this);
					if (process != null && DataField == null)
					{
						if (!process.DataFields.Contains(this.DataFieldName))
						{
							retval.Add(new ValidationError(string.Format(Resources.ValidationErrorDataFieldDoesNoExistOnProcess, this.DataFieldName), this));
						}
						else
						{
							DataField = process.DataFields[this.DataFieldName];
						}
					}
					break;
				case FieldScope.Activity:
				case FieldScope.Destination:
					Activity activity = GetActivity(this);
					if (activity != null && DataField == null)
					{
						if (!activity.DataFields.Contains(this.DataFieldName))
						{
							retval.Add(new ValidationError(string.Format(Resources.ValidationErrorDataFieldDoesNoExistOnActivity, this.DataFieldName, activity.DisplayName), this));
						}
						else
						{
							DataField = activity.DataFields[this.DataFieldName];
						}
					}
					break;
			}

			return retval;
		}

		protected override void Dispose(bool disposing)
		{
			// Skips the clean-up when IsDisposed is already true.
			if (IsDisposed) return;
			_dataFieldName = null;
			_scope = null;
			_processGuid = null;
			_activityGuid = null;

			base.Dispose(disposing);
		}

		static internal Process GetProcess(K2FieldPart obj)
		{
			return obj.FindContainerOfType<Process>();
		}

		static internal Activity GetActivity(K2FieldPart obj)
		{
			Activity retval;
			// A part under an executable item resolves against the activity above that item's
			// parent. If there is none, a Line above it yields the line's StartActivity.
			ExecutableItem executableParent = obj.FindContainerOfType<ExecutableItem>();
			if (executableParent != null && executableParent.Parent != null)
			{
				Activity destinationActivity = executableParent.Parent.FindContainerOfType<Activity>();
				if (destinationActivity == null)
				{
					// Might be on a start line therefore find the start activity.
					Line line = executableParent.Parent.FindContainerOfType<Line>();
					if (line != null)
					{
						return line.StartActivity;
					}
				}
				else
				{
					return destinationActivity;
				}
			}

			// Otherwise the nearest containing Activity is used. If there is none, the activity
			// above the parent of the containing EventItem is used.
			retval = obj.FindContainerOfType<Activity>();

			if (retval == null)
			{
				EventItem eventItem = obj.FindContainerOfType<EventItem>();
				if (eventItem != null && eventItem.Parent != null)
				{
					retval = eventItem.Parent.FindContainerOfType<Activity>();
				}
			}

			return retval;
		}

		static internal T GetField<T>(K2FieldPart containerPart, string scope, string fieldName) where T : K2Object
		{
			// Returns null when the part has no container, or when the scope or name is empty.
			if(containerPart.Container == null || string.IsNullOrEmpty(scope) || string.IsNullOrEmpty(fieldName))
				return null;

            T retval = null;
			// Scope is matched to the FieldScope names ignoring case, so "process" matches
			// Process. Destination is handled like Activity, and any other scope returns null.
			if (string.Compare(scope, FieldScope.Process.ToString(), StringComparison.InvariantCultureIgnoreCase) == 0)
			{
				Process process = GetProcess(containerPart);

				if (process != null)
				{
					// Asking for DataField searches DataFields, and any other T searches
					// XmlFields. The as-cast yields null if the found item is not a T.
					if (typeof(T) == typeof(DataField))
					{
						if (process.DataFields.Contains(fieldName))
						{
							retval = process.DataFields[fieldName] as T;
						}
					}
					else
					{
						if (process.XmlFields.Contains(fieldName))
						{
							retval = process.XmlFields[fieldName] as T;
						}
					}
				}
			}
			else if (string.Compare(scope, FieldScope.Activity.ToString(), StringComparison.InvariantCultureIgnoreCase) == 0
				||
				string.Compare(scope, FieldScope.Destination.ToString(), StringComparison.InvariantCultureIgnoreCase) == 0)
			{
				Activity activity = GetActivity(containerPart);

				if (activity != null)
				{
					if (typeof(T) == typeof(DataField))
					{
						if (activity.DataFields.Contains(fieldName))
						{
							retval = activity.DataFields[fieldName] as T;
						}
					}
					else if (activity.XmlFields.Contains(fieldName))
					{
						retval = activity.XmlFields[fieldName] as T;
					}
				}
			}

			return retval;
		}

		private DataField GetDataField()
		{
			return (DataField)GetField<DataField>(this, this.Scope, this.DataFieldName);
		}

		private Type GetValueTypeFromDataType(DataTypes dataType)
		{
			// Data types not listed fall back to string; for example, Integer maps to Int32, Date
			// to DateTime and Binary to byte[].
			Type returnValue = typeof(string);

			switch (dataType)
			{
				case DataTypes.Boolean:
					returnValue = typeof(Boolean);
					break;
				case DataTypes.Date:
					returnValue = typeof(DateTime);
					break;
				case DataTypes.Decimal:
					returnValue = typeof(Decimal);
					break;
				case DataTypes.Double:
					returnValue = typeof(Double);
					break;
				case DataTypes.Integer:
					returnValue = typeof(Int32);
					break;
				case DataTypes.Long:
					returnValue = typeof(Int64);
					break;
				case DataTypes.String:
					returnValue = typeof(String);
					break;
			case DataTypes.Binary:
				    returnValue = typeof(byte[]);
				    break;
			}

			return returnValue;
		}

		private void CheckBinding()
		{
			// A bound field with no Container is unbound here, so the getters fall back to the
			// stored strings.
			if (DataField != null)
			{
				if (DataField.Container == null)
				{
					Value = null;
				}
			}
		}
	}
}
