using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using SourceCode.Framework;
using SourceCode.Framework.Data;
using SourceCode.Workflow.Design;
namespace SourceCode.Workflow.Authoring
{
	/// <summary>
	/// The K2FieldPart is the main component of any given CALRELIO Field. It determines the value of that field and how it is constructed.
	/// The part can be static in nature, pulled from the Environment in some manner, or determined at runtime.
	/// </summary>
	public abstract class K2FieldPart : PersistableContainerObject, IK2FieldPart, IRuntimeDataProvider
	{
		#region Variables

		ListType _listType = ListType.None;
		bool _isList;
		string _valueString;
		string _formattingOptions;
		object _value;
		Type _valueType;

		#endregion Variables

		#region Constructors

		/// <summary>
		/// Initializes a new instance of the K2FieldPart class.
		/// </summary>
		public K2FieldPart()
		{
		}
		#endregion Constructors

		#region Overrides

		/// <summary>
		/// Gets an enumerable list of other items contained by the K2FieldPart
		/// </summary>
		/// <value>The contained list.</value>
		protected override IEnumerable ContainedList
		{
			get
			{
				// A part that is not inside a K2Field has no sibling list.
				if (K2Field != null)
					return K2Field.Parts;

				return null;
			}
		}

		protected override void OnSave(ISerializationInfo content)
		{
			base.OnSave(content);

			// Defaults are skipped to keep the saved content small. The value itself is not
			// written here.
			if (_isList)
				content.SetProperty("IsList", IsList);

			if (_valueType != null)
				content.SetProperty("ValueType", ValueType.AssemblyQualifiedName);

			if (_listType != ListType.None)
				content.SetProperty("ListType", ListType);

			if (string.IsNullOrEmpty(_formattingOptions) == false)
				content.SetProperty("FormattingOptions", _formattingOptions);
		}

		protected override void OnLoad(ISerializationInfo content)
		{
			base.OnLoad(content);

			// OnSave writes only non-default settings. An absent key leaves the current field as
			// it is rather than resetting it.
			if (content.HasProperty("IsList"))
				_isList = content.GetPropertyAsBoolean("IsList");

			// A missing ValueType loads as string. Type.GetType returns null if the saved name no
			// longer resolves, and the runtime data then treats that null as string too.
			if (content.HasProperty("ValueType"))
				_valueType = Type.GetType(content.GetPropertyAsString("ValueType"));
			else
				_valueType = typeof (string);

			if (content.HasProperty("ListType"))
				_listType = (ListType) content.GetPropertyAsEnum("ListType", typeof (ListType));

			if (content.HasProperty("FormattingOptions"))
				_formattingOptions = content.GetPropertyAsString("FormattingOptions");
		}

		#endregion Overrides

		#region Public Methods

		public K2Field K2Field
		{
			get
			{
				// Container may be some other object; only a K2Field is returned.
				if (Container is K2Field)
					return (K2Field) Container;

				return null;
			}
			internal set { Container = value; }
		}

		#endregion Public Methods

		#region Public Properties

		public object Value
		{
			get { return _value; }
			set
			{
				// Changing to a different object clears the cached string first, so a null value
				// leaves Text, DesignTimeValue and the runtime data null. Any non-null value
				// re-caches its ToString() below, even when the same reference is set again.
				if (!ReferenceEquals(value, _value))
					_valueString = null;

				if (value is PersistableObject)
					OnNotifyPropertyChanged("Value", ref _value, value, true);
				else
					OnNotifyPropertyChanged("Value", ref _value, value);

				if (_value != null)
					_valueString = _value.ToString();
			}
		}

		public string FormattingOptions
		{
			get { return _formattingOptions; }
			set { OnNotifyPropertyChanged("FormattingOptions", ref _formattingOptions, value); }
		}

		public abstract string Description { get; }
		/// <summary>
		/// Gets a string representation of the value of this instance for the specified Workflow.
		/// </summary>
		/// <value>Null if this object cannot be displayed at design time.</value>
		public virtual string DesignTimeValue
		{
			get { return _valueString; }
		}

		public virtual string Text
		{
			get { return _valueString; }
		}

		/// <summary>
		/// Supplies the runtime data string
		/// </summary>
		public virtual string OnGetGetRuntimeData()
		{
			// By default this is the cached ToString() of Value. Subclasses override it to supply
			// their own data string.
			return _valueString;
		}

		/// <summary>
		/// Supplies the runtime data string
		/// </summary>
		public virtual string OnGetSetRuntimeData()
		{
			return _valueString;
		}

		public Type ValueType
		{
			get { return _valueType; }
			set { OnNotifyPropertyChanged("ValueType", ref _valueType, value); }
		}

		public bool IsList
		{
			get { return _isList; }
			set { OnNotifyPropertyChanged("IsList", ref _isList, value); }
		}

		public ListType ListType
		{
			get { return _listType; }
			set { OnNotifyPropertyChanged("ListType", ref _listType, value); }
		}

		/// <summary>
		/// Gets a value indicating whether a getter is available for this part
		/// </summary>
		/// <value>true if this part can be read from</value>
		public virtual bool CanRead
		{
			get { return true; }
		}

		/// <summary>
		/// Gets a value indicating whether a setter is available for this part
		/// </summary>
		/// <value>true if this part can be written to</value>
		public virtual bool CanWrite
		{
			get { return true; }
		}

		protected internal abstract string ResolverId { get; }

		#endregion Public Properties

		protected internal void ContainerChanged()
		{
			OnContainerChanged();
		}

		public override T Clone<T>()
		{
			// This copies the settings and the cached string. _value is not assigned here.
			K2FieldPart retVal = base.Clone<K2FieldPart>();
			retVal._valueType = ValueType;
			retVal._isList = IsList;
			retVal._listType = ListType;
			retVal._formattingOptions = FormattingOptions;
			retVal._valueString = _valueString;
			// This returns null if T is not compatible with K2FieldPart.
			return retVal as T;
		}

		#region IDisposable Members

		/// <summary>
		/// Override to dispose of any contained object, so that we then can call K2Base.Dispose
		/// This instance is invalid after this call.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			//We need to ensure we don't repeatedly dispose ourselves
			if (base.IsDisposed)
				return;

			//Major cleanup.
			_formattingOptions = null;
			// Fields are cleared before base.Dispose, and the IsDisposed guard above stops a
			// second dispose from repeating this.
			_valueType = null;
			_value = null;
			_valueString = null;

			//We are now disposed
			base.Dispose(disposing);
		}

		#endregion

		#region IRuntimeDataProvider Members

		/// <summary>
		/// Retrieves the DataValueInfo for the part and calls RuntimeDataBuilder
		/// </summary>
		public string GetGetRuntimeData()
		{
			// A null ValueType falls back to string, the same default OnLoad uses.
			RuntimeDataValueInfo valueInfo = new RuntimeDataValueInfo(ValueType == null ? typeof (string) : ValueType, IsList, CanWrite, CanRead, ListType);

			// Mark value to be xml-encoded (when String) K2FieldPart does not know anything about xml encoding.
			if (this is ValueTypePart && (this as ValueTypePart).XmlEncode)
				valueInfo.Properties.Add("XmlEncode", "True");

			// Build the Runtime Data
            RuntimeDataBuilder builder = new RuntimeDataBuilder(ResolverId, OnGetGetRuntimeData(), valueInfo);
			return builder.ToString();
		}

		/// <summary>
		/// Retrieves the DataValueInfo for the part and calls RuntimeDataBuilder
		/// </summary>
		public string GetSetRuntimeData()
		{
			RuntimeDataValueInfo valueInfo = new RuntimeDataValueInfo(ValueType == null ? typeof (string) : ValueType, IsList, CanWrite, CanRead, ListType);

			// Mark value to be xml-encoded (when String) K2FieldPart does not know anything about xml encoding.
			if (this is ValueTypePart && (this as ValueTypePart).XmlEncode)
				valueInfo.Properties.Add("XmlEncode", "True");

			// Build the Runtime Data
			RuntimeDataBuilder builder = new RuntimeDataBuilder(ResolverId, OnGetSetRuntimeData(), valueInfo);
			return builder.ToString();
		}

		#endregion
	}
}
