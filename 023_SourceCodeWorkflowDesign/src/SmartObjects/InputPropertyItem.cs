/*
 * Load-only holder for one input property of a SmartObject method: name, display name, type,
 * required flag and a K2Field value. SmartObjectEventItem reads a list of these from older saved
 * data and converts them into its Properties. OnSave throws, so an instance can be loaded, cloned
 * and disposed but not saved.
 */
using System.Collections;
using SourceCode.Framework;
using SourceCode.Workflow.Authoring;

namespace SourceCode.Workflow.Design.SmartObjects
{
	internal sealed class InputPropertyItem : PersistableContainerObject
	{
		#region Fields
		private string _name;
		private string _displayname;
		private K2Field _value;
		private string _type;
		private bool _required;
		#endregion

		#region Construction
		public InputPropertyItem()
		{
		}

		public InputPropertyItem(string name, string displayname, K2Field value, string type, bool required)
			: this()
		{
			Name = name;
			DisplayName = displayname;
			Value = value;
			Type = type;
			Required = required;
		}
		#endregion

		#region Designtime Properties
		public string Name
		{
			get { return _name; }
			set { OnNotifyPropertyChanged("Name", ref _name, value); }
		}

		public string DisplayName
		{
			get { return _displayname; }
			set { OnNotifyPropertyChanged("DisplayName", ref _displayname, value); }
		}

		public K2Field Value
		{
			get
			{
				// Reading Value never yields null: on the first read an empty K2Field, built with
				// this item, is created and stored through the setter.
				if (null == _value)
					Value = new K2Field(this);
				return _value;
			}
			set { OnNotifyPropertyChanged("Value", ref _value, value); }
		}

		public string Type
		{
			get { return _type; }
			set { OnNotifyPropertyChanged("Type", ref _type, value); }
		}

		public bool Required
		{
			get { return _required; }
			set { OnNotifyPropertyChanged("Required", ref _required, value); }
		}
		#endregion

		#region Serialization
		protected override void OnLoad(ISerializationInfo content)
		{
			base.OnLoad(content);
			if (content.HasProperty("Name"))
				Name = content.GetPropertyAsString("Name");
			if (content.HasProperty("DisplayName"))
				DisplayName = content.GetPropertyAsString("DisplayName");
			if (content.HasProperty("Value"))
				Value = (K2Field)content.GetPropertyAsPersistableObject("Value");
			if (content.HasProperty("Type"))
				Type = content.GetPropertyAsString("Type");
			if (content.HasProperty("Required"))
				Required = content.GetPropertyAsBoolean("Required");
		}
		protected override void OnSave(ISerializationInfo content)
		{
			// Saving is refused with an exception; these items are only read back from stored
			// content.
			throw new System.Exception("PreSP1 Code. Unable to Save.");
		}
		protected override IEnumerable ContainedList
		{
			get { return null; }
		}
		#endregion
		
		#region IPersistableObject Members
		public override T Clone<T>()
		{
			InputPropertyItem item = base.Clone<InputPropertyItem>();
			// Only non-empty values are copied onto the clone; the K2Field is deep-copied with
			// Clone<K2Field> rather than shared, and Required is set only when it is true.
			if (!string.IsNullOrEmpty(_name))
				item.Name = _name;
			if (!string.IsNullOrEmpty(_displayname))
				item.DisplayName = _displayname;
			if (!K2Field.IsNullOrEmpty(_value))
				item.Value = _value.Clone<K2Field>();
			if (!string.IsNullOrEmpty(_type))
				item.Type = _type;
			if (_required)
				item.Required = _required;

			return item as T;
		}
		protected override void Dispose(bool disposing)
		{
			// The value is disposed only on explicit disposal; all reference fields are nulled in
			// either case before the base runs.
			if (disposing && null != _value)
				_value.Dispose();
			_name = null;
			_displayname = null;
			_value = null;
			_type = null;

			base.Dispose(disposing);
		}
		#endregion
	}
}
