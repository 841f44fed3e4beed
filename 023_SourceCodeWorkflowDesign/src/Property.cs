/*
 * Represents a named property of a SmartFormatProperties container, with a display name, a type
 * string, a uniqueness flag and a K2Field value. The single full constructor assigns each member
 * through its notifying setter; the default constructor passes empty strings, a null value and
 * false. OnSave writes only members that are non-empty or true, and OnLoad restores only the keys
 * it finds. Clone deep-copies the value, and Dispose disposes the value before dropping the
 * references.
 */
#region Using Directives

using SourceCode.Framework;
using SourceCode.Workflow.Authoring;
using System.Collections;
using System.Xml;
using XmlElement = System.Xml.XmlElement;

#endregion
namespace SourceCode.Workflow.Design
{
	public sealed class Property : PersistableContainerObject
	{
		#region Statics & Constants

		#endregion

		#region Private Variables

		private string _name;
		private string _displayName;
		private K2Field _value;
		private string _type;
		private bool _isUnique;

		#endregion

		#region CTors

		/// <summary>
		/// Leaves _value null; the Value getter replaces it with an empty K2Field on first read.
		/// </summary>
		public Property()
			: this(string.Empty, string.Empty, null, string.Empty, false)
		{ }

		public Property(string name, string displayname, K2Field value, string type, bool isUnique)
			: base()
		{
			this.Name = name;
			this.DisplayName = displayname;
			this.Value = value;
			this.Type = type;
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
				// Lazy creation uses the setter, so the new empty field passes through
				// OnNotifyPropertyChanged like any other assignment.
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

		public bool IsUnique
		{
			get { return this._isUnique; }
			set { this.OnNotifyPropertyChanged("IsUnique", ref this._isUnique, value); }
		}

		#endregion

		#region Public Methods

		#endregion

		#region Overrides

		protected override void OnSave(ISerializationInfo content)
		{
			base.OnSave(content);

			if(!string.IsNullOrEmpty(this._name))
				content.SetProperty("Name", this._name);

			if(!string.IsNullOrEmpty(this._displayName))
				content.SetProperty("DisplayName", this._displayName);

			// K2Field.IsNullOrEmpty is checked on the field, so neither a missing value nor an
			// empty one adds a Value key, and saving does not create a field.
			if(!K2Field.IsNullOrEmpty(this._value))
				content.SetProperty("Value", this._value);

			if (!string.IsNullOrEmpty(this._type))
				content.SetProperty("Type", this._type);

			if (this._isUnique)
				content.SetProperty("IsUnique", this._isUnique);
		}

		protected override void OnLoad(ISerializationInfo content)
		{
			base.OnLoad(content);

			if(content.HasProperty("Name"))
				this.Name = content.GetPropertyAsString("Name");

			if(content.HasProperty("DisplayName"))
				this.DisplayName = content.GetPropertyAsString("DisplayName");

			// Replaces the current value with the object read from content rather than filling the
			// existing one.
			if(content.HasProperty("Value"))
				this.Value = (K2Field)content.GetPropertyAsPersistableObject("Value");

			if(content.HasProperty("Type"))
				this.Type = content.GetPropertyAsString("Type");

			if (content.HasProperty("IsUnique"))
				this.IsUnique = content.GetPropertyAsBoolean("IsUnique");
		}

		protected override System.Collections.IEnumerable ContainedList
		{
			get
			{
				// Only a SmartFormatProperties container yields a list here, its Properties; any
				// other container, or none, gives null.
				if (Container != null && Container is SmartFormatProperties)
				{
					return (Container as SmartFormatProperties).Properties;
				}

				return null;
			}
		}

		public override T Clone<T>()
		{
			Property clone = (Property)base.Clone<Property>();

			if(!string.IsNullOrEmpty(this._name))
				clone.Name = this._name;

			if(!string.IsNullOrEmpty(this._displayName))
				clone.DisplayName = this._displayName;

			// The value is cloned, not shared, so changing the copy's field leaves the original
			// untouched.
			if(!K2Field.IsNullOrEmpty(this._value))
				clone.Value = this._value.Clone<K2Field>();

			if (!string.IsNullOrEmpty(this._type))
				clone.Type = this._type;

			if (this._isUnique)
				clone.IsUnique = this._isUnique;

			return clone as T;
		}

		protected override void Dispose(bool disposing)
		{
			// The value is disposed only when disposing is true. The strings and the value are
			// nulled either way, while IsUnique keeps its value.
			if (disposing)
			{
				if (this._value != null)
					this._value.Dispose();
			}

			this._name = null;
			this._displayName = null;
			this._value = null;
			this._type = null;

			base.Dispose (disposing);
		}

		#endregion
	}
}
