/*
 * Describes one named return of a SmartFormatProperties container. It holds a display name, a type
 * string, a K2Field value, selection, list and uniqueness flags, and an integer Index. Every
 * constructor chains down to the seven-argument one, which sets each member through its notifying
 * setter; the overloads that take no display name reuse the name for it. OnSave and Clone carry
 * over only members that are set: strings non-empty, flags true and Index above zero. OnLoad
 * restores only keys present in the content, and Dispose disposes the value and clears the
 * references.
 */
#region Using Directives

using System;
using SourceCode.Framework;
using SourceCode.Workflow.Authoring;
using System.Collections;
using XmlElement = System.Xml.XmlElement;

#endregion

namespace SourceCode.Workflow.Design
{
	public sealed class Return : PersistableContainerObject
	{
		#region Statics & Constants

		#endregion

		#region Private Variables

		private string _name;
		private string _displayName;
		private K2Field _value;
		private string _type;
		private bool _isSelected;
		private bool _isList;
		private bool _isUnique;
		/// <summary>
		/// No constructor sets this field. It starts at 0 and is assigned only through the Index
		/// property, OnLoad or Clone.
		/// </summary>
		private int _index;

		#endregion

		#region CTors

		/// <summary>
		/// Goes through the (name, value, type, isSelected) overload. It ends with an empty name
		/// and display name, a null value and all flags false.
		/// </summary>
		public Return()
			: this(string.Empty, null, string.Empty, false)
		{ }

		public Return(string name)
			: this(name, null, string.Empty, false)
		{ }

		public Return(string name, string type)
			: this(name, null, type, false)
		{ }

		public Return(string name, K2Field value)
			: this(name, value, string.Empty, false)
		{ }

		public Return(string name, K2Field value, string type)
			: this(name, value, type, false)
		{ }

		public Return(string name, string displayname, K2Field value, string type)
			: this(name, displayname, value, type, false, false)
		{ }

		/// <summary>
		/// Takes isUnique before the value, unlike the full constructor, and fixes isSelected and
		/// isList at false.
		/// </summary>
		public Return(string name, string displayname, bool isUnique, K2Field value, string type)
			: this(name, displayname, value, type, false, false, isUnique)
		{ }

		public Return(string name, string displayname, bool isUnique, K2Field value, string type, bool isSelected)
			: this(name, displayname, value, type, isSelected, false, isUnique)
		{ }

		public Return(string name, string displayname, K2Field value, string type, bool isSelected)
			: this(name, displayname, value, type, isSelected, false)
		{ }

		public Return(string name, K2Field value, string type, bool isSelected)
			: this(name, value, type, isSelected, false)
		{
		}

		/// <summary>
		/// Uses name as the display name. Every overload without a displayname parameter reaches
		/// the full constructor through this one.
		/// </summary>
		public Return(string name, K2Field value, string type, bool isSelected, bool islist)
			: this(name, name, value, type, isSelected, islist)
		{
		}

		public Return(string name, string displayname, K2Field value, string type, bool isSelected, bool islist)
			: this(name, displayname, value, type, isSelected, islist, false)
		{ }

		public Return(string name, string displayname, K2Field value, string type, bool isSelected, bool islist, bool isUnique)
			: base()
		{
			this.Name = name;
			this.DisplayName = displayname;
			this.Value = value;
			this.Type = type;
			this.IsSelected = isSelected;
			this.IsList = islist;
			this.IsUnique = isUnique;
		}

		#endregion

		#region Public Properties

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

		public K2Field Value
		{
			get
			{
				// Creates an empty K2Field through the setter on first read, so a Return built
				// with a null value never hands out null.
				if (this._value == null) this.Value = new K2Field();

				return _value;
			}
			set { this.OnNotifyPropertyChanged("Value", ref this._value, value); }
		}

		public string Type
		{
			get { return this._type; }
			set { this.OnNotifyPropertyChanged("Type", ref this._type, value); }
		}

		public bool IsSelected
		{
			get { return this._isSelected; }
			set { this.OnNotifyPropertyChanged("IsSelected", ref this._isSelected, value); }
		}

		public bool IsList
		{
			get { return this._isList; }
			set { this.OnNotifyPropertyChanged("IsList", ref this._isList, value); }
		}

		public bool IsUnique
		{
			get { return this._isUnique; }
			set { this.OnNotifyPropertyChanged("IsUnique", ref this._isUnique, value); }
		}
		
		public int Index
		{
			get { return this._index; }
			set { this.OnNotifyPropertyChanged("Index", ref this._index, value); }
		}

		#endregion

		#region Overrides

		protected override void OnSave(ISerializationInfo content)
		{
			base.OnSave(content);

			if (!string.IsNullOrEmpty(this._name))
				content.SetProperty("Name", this._name);

			if (!string.IsNullOrEmpty(this._displayName))
				content.SetProperty("DisplayName", this._displayName);

			if (!K2Field.IsNullOrEmpty(this._value))
				content.SetProperty("Value", this._value);

			if (!string.IsNullOrEmpty(this._type))
				content.SetProperty("Type", this._type);

			if (this._isSelected)
				content.SetProperty("IsSelected", this._isSelected);

			if (this._isList)
				content.SetProperty("IsList", this._isList);

			if (this._isUnique)
				content.SetProperty("IsUnique", this._isUnique);

			// Index is written only when it is above zero, so 0 and any negative index leave no
			// key. For example, -1 saves as nothing and loads back as 0 on a freshly constructed
			// Return.
			if (_index > 0)
				content.SetProperty("Index", this._index);
		}

		protected override void OnLoad(ISerializationInfo content)
		{
			// Each member is restored only when its key exists. Absent keys leave the values set
			// at construction, such as false flags and Index 0.
			base.OnLoad(content);

			if (content.HasProperty("Name"))
				this.Name = content.GetPropertyAsString("Name");

			if (content.HasProperty("DisplayName"))
				this.DisplayName = content.GetPropertyAsString("DisplayName");

			if (content.HasProperty("Value"))
				this.Value = (K2Field)content.GetPropertyAsPersistableObject("Value");

			if (content.HasProperty("Type"))
				this.Type = content.GetPropertyAsString("Type");

			if (content.HasProperty("IsSelected"))
				this.IsSelected = content.GetPropertyAsBoolean("IsSelected");

			if (content.HasProperty("IsUnique"))
				this.IsUnique = content.GetPropertyAsBoolean("IsUnique");

			if (content.HasProperty("IsList"))
				this.IsList = content.GetPropertyAsBoolean("IsList");

			if (content.HasProperty("Index"))
				this.Index = content.GetPropertyAsInteger("Index");
		}

		protected override System.Collections.IEnumerable ContainedList
		{
			get
			{
				// Only a SmartFormatProperties container yields a list here, its Returns; for any
				// other container, or none, the result is null.
				if (Container != null && Container is SmartFormatProperties)
				{
					return (Container as SmartFormatProperties).Returns;
				}

				return null;
			}
		}

		public override T Clone<T>()
		{
			// Starts from the base clone and overlays this object's members. The value is
			// deep-cloned, and the same only-if-set rule as OnSave applies, so a negative Index is
			// not carried over.
			Return clone = (Return)base.Clone<Return>();

			if (!string.IsNullOrEmpty(this._name))
				clone.Name = this._name;

			if (!K2Field.IsNullOrEmpty(this._value))
				clone.Value = this._value.Clone<K2Field>();

			if (!string.IsNullOrEmpty(this._displayName))
				clone.DisplayName = this._displayName;

			if (!string.IsNullOrEmpty(this._type))
				clone.Type = this._type;

			if (this._isSelected)
				clone.IsSelected = this._isSelected;

			if (this._isUnique)
				clone.IsUnique = this._isUnique;

			if (this._isList)
				clone.IsList = this._isList;
			
			if (this._index > 0)
				clone.Index = this._index;

			return clone as T;
		}

		protected override void Dispose(bool disposing)
		{
			// Only the value is disposed, and only when disposing is true. The string and value
			// references are nulled in both cases, while the flags and Index are left as they are.
			if (disposing)
			{
				if (this._value != null)
					this._value.Dispose();
			}
			this._name = null;
			this._displayName = null;
			this._value = null;
			this._type = null;

			base.Dispose(disposing);
		}

		#endregion
	}
}
