/*
 * Models one named input on a SmartFormatProperties container. It holds a name, a display name, a
 * type string, required/list/unique/parameter flags and a list of K2Field values. The constructor
 * overloads funnel into one full constructor, which assigns every member through its property
 * setter, so each assignment goes through OnNotifyPropertyChanged. OnSave writes only members that
 * differ from their defaults, and OnLoad reads back only the keys that are present, so an empty
 * string, an empty list or a false flag is simply absent from saved content. Clone deep-copies the
 * value fields, and Dispose disposes them and drops the references.
 */
#region Using Directives

using System;
using SourceCode.Framework;
using SourceCode.Workflow.Authoring;
using XmlElement = System.Xml.XmlElement;
using System.Collections;
using SourceCode.Workflow.ItemReferences.SmartObjectItem;

#endregion
namespace SourceCode.Workflow.Design
{
	public sealed class Input : PersistableContainerObject
	{
		#region Statics & Constants

		#endregion

		#region Private Variables

		private string _name;
		private string _displayName;
		private string _type;
		private bool _isRequired;
		private bool _isList;
		private bool _isUnique;

		/// <summary>
		/// Owned list of values; it stays null until the constructor receives a non-null array or
		/// the Values getter is first read.
		/// </summary>
		private PersistableObjectList<K2Field> _values;
		/// <summary>
		/// No constructor sets this flag; only the IsParameter property, OnLoad and Clone assign
		/// it.
		/// </summary>
		private bool _isParameter;

		#endregion

		#region CTors

		/// <summary>
		/// Resolves to the (name, type, isRequired, values) overload with an empty, non-null array.
		/// A default Input therefore starts with an empty Values list rather than null, and with an
		/// empty name, display name and type.
		/// </summary>
		public Input()
			: this(string.Empty, string.Empty, false, new K2Field[] { })
		{ }

		public Input(string name)
			: this(name, string.Empty, false, false, null)
		{ }

		public Input(string name, params K2Field[] values)
			: this(name, string.Empty, false, false, values)
		{ }

		public Input(string name, string type, params K2Field[] values)
			: this(name, type, false, false, values)
		{ }

		public Input(string name, string displayname, string type, params K2Field[] values)
			: this(name, displayname, type, false, false, values)
		{ }

		public Input(string name, string type, bool isRequired, params K2Field[] values)
			: this(name, type, isRequired, false, values)
		{ }

		public Input(string name, string displayname, string type, bool isRequired, params K2Field[] values)
			: this(name, displayname, type, isRequired, false, values)
		{ }

		public Input(string name, string displayname, bool isUnique, string type, bool isRequired, params K2Field[] values)
			: this(name, displayname, type, isRequired, false, isUnique, values)
		{ }

		/// <summary>
		/// Passes name as the display name as well, so an Input built through this overload has
		/// DisplayName equal to Name.
		/// </summary>
		public Input(string name, string type, bool isRequired, bool isList, params K2Field[] values)
			: this(name, name, type, isRequired, isList, values)
		{ }

		public Input(string name, string displayname, string type, bool isRequired, bool isList, params K2Field[] values)
			: this(name, displayname, type, isRequired, isList, false, values)
		{ }

		public Input(string name, string displayname, string type, bool isRequired, bool isList, bool isUnique, params K2Field[] values)
			: base()
		{
			this.Name = name;
			this.DisplayName = displayname;
			this.Type = type;
			this.IsRequired = isRequired;
			this.IsList = isList;
			this.IsUnique = isUnique;

			// A null array leaves _values null; the Values getter creates the list later, on its
			// first read.
			if (values != null)
			{
				// The list is created with this Input as its owner before the items are added.
				this.Values = new PersistableObjectList<K2Field>(this);

				foreach (K2Field value in values)
					this.Values.Add(value);
			}
		}

		#endregion

		#region Public Properties

		/// <summary>
		/// Gets and Sets if the Parameter is a List of values instead of a single value.
		/// </summary>
		public bool IsList
		{
			get { return this._isList; }
			set { this.OnNotifyPropertyChanged("IsList", ref this._isList, value); }
		}

		public string Name
		{
			get { return this._name; }
			set { this.OnNotifyPropertyChanged("Name", ref this._name, value); }
		}

		public string DisplayName
		{
			get { return this._displayName; }
			set { this.OnNotifyPropertyChanged("DisplayName", ref this._displayName, value); }
		}

		public PersistableObjectList<K2Field> Values
		{
			get
			{
				// Lazy creation goes through the setter rather than the field, so even a first
				// read passes through OnNotifyPropertyChanged. OnLoad relies on this getter to
				// supply a list to fill.
				if (this._values == null) this.Values = new PersistableObjectList<K2Field>(this);

				return _values;
			}
			set { this.OnNotifyPropertyChanged("Values", ref this._values, value); }
		}

		public string Type
		{
			get { return this._type; }
			set { this.OnNotifyPropertyChanged("Type", ref this._type, value); }
		}

		public bool IsRequired
		{
			get { return this._isRequired; }
			set { this.OnNotifyPropertyChanged("IsRequired", ref this._isRequired, value); }
		}

		public bool IsUnique
		{
			get { return this._isUnique; }
			set { this.OnNotifyPropertyChanged("IsUnique", ref this._isUnique, value); }
		}

		public bool IsParameter
		{
			get { return this._isParameter; }
			set { this.OnNotifyPropertyChanged("IsParameter", ref this._isParameter, value); }
		}

		#endregion

		#region Public Methods

		#endregion

		#region Overrides

		protected override void  OnSave(ISerializationInfo content)
		{
			// Base state is written first. After that, each member is written only when it differs
			// from its default; for example, IsRequired false or a Values list with 0 items adds
			// no key.
			base.OnSave(content);

			if (!string.IsNullOrEmpty(this._name))
				content.SetProperty("Name", this._name);

			if (!string.IsNullOrEmpty(this._displayName))
				content.SetProperty("DisplayName", this._displayName);

			// Reads the field, not the Values getter, so saving never creates an empty list.
			if (this._values != null && this._values.Count > 0)
				content.SetListProperty("Values", this._values);

			if (!string.IsNullOrEmpty(this._type))
				content.SetProperty("Type", this._type);

			if (this._isRequired)
				content.SetProperty("IsRequired", this._isRequired);

			if (this._isList)
				content.SetProperty("IsList", this._isList);

			if (this._isUnique)
				content.SetProperty("IsUnique", this._isUnique);

			if (this._isParameter)
				content.SetProperty("IsParameter", this._isParameter);
		}

		protected override void OnLoad(ISerializationInfo content)
		{
			// Each key is read only if it is present. A missing key leaves the member at its
			// current value, which after the default constructor is empty or false.
			base.OnLoad(content);

			if (content.HasProperty("Name"))
				this.Name = content.GetPropertyAsString("Name");

			if (content.HasProperty("DisplayName"))
				this.DisplayName = content.GetPropertyAsString("DisplayName");

			// Fills the list returned by the Values getter in place, creating that list first when
			// it is still null.
			if (content.HasProperty("Values"))
				content.GetListProperty("Values", this.Values);

			if (content.HasProperty("Type"))
				this.Type = content.GetPropertyAsString("Type");

			if (content.HasProperty("IsRequired"))
				this.IsRequired = content.GetPropertyAsBoolean("IsRequired");

			if (content.HasProperty("IsUnique"))
				this.IsUnique = content.GetPropertyAsBoolean("IsUnique");

			if (content.HasProperty("IsList"))
				this.IsList = content.GetPropertyAsBoolean("IsList");

			if (content.HasProperty("IsParameter"))
				this.IsParameter = content.GetPropertyAsBoolean("IsParameter");
		}

		protected override System.Collections.IEnumerable ContainedList
		{
			get
			{
				// Only a SmartFormatProperties container yields a list here, its Inputs; any other
				// container, or none, gives null.
				if (Container != null && Container is SmartFormatProperties)
				{
					return (Container as SmartFormatProperties).Inputs;
				}

				return null;
			}
		}

		public override T Clone<T>()
		{
			// Copies members onto the base clone one at a time. Strings and flags are copied only
			// when set, while each K2Field in Values is cloned, so the copy shares no field
			// objects with the original.
			Input clone = (Input)base.Clone<Input>();

			if (!string.IsNullOrEmpty(this._name))
				clone.Name = this._name;

			if (!string.IsNullOrEmpty(this._displayName))
				clone.DisplayName = this._displayName;

			if (this._values != null)
			{
				foreach (K2Field field in _values)
				{
					clone.Values.Add(field.Clone<K2Field>());
				}
			}

			if (!string.IsNullOrEmpty(this._type))
				clone.Type = this._type;

			if (this._isRequired)
				clone.IsRequired = this.IsRequired;

			if (this._isUnique)
				clone.IsUnique = this.IsUnique;

			if (this._isList)
				clone.IsList = this.IsList;

			// Unlike the other flags, IsParameter is copied even when it is false.
			clone.IsParameter = IsParameter;

			return clone as T;
		}

		protected override void Dispose(bool disposing)
		{
			// Value fields are disposed and the list cleared only when disposing is true. The
			// references below are nulled in both cases, before the base class runs.
			if (disposing)
			{
				if (this._values != null)
				{
					foreach (K2Field value in this._values)
					{
						if (value != null) value.Dispose();
					}
					this._values.Clear();
				}
			}

			this._name = null;
			this._displayName = null;
			this._type = null;
			this._values = null;

			base.Dispose(disposing);
		}

		#endregion
	}
}
