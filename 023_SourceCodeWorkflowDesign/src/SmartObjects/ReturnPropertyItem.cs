/*
 * Load-only holder for one return property of a SmartObject method: name, display name, type and a
 * K2Field value. SmartObjectEventItem reads a list of these from older saved data and turns each
 * into a Return entry. OnSave throws, so the item supports loading, cloning and disposal but not
 * saving.
 */
using System;
using System.Collections;
using SourceCode.Framework;
using SourceCode.Workflow.Authoring;

namespace SourceCode.Workflow.Design.SmartObjects
{
	internal sealed class ReturnPropertyItem : PersistableContainerObject
	{
		#region Fields
		private string _name;
		private string _displayName;
		private K2Field _value;
		private string _type;
		#endregion
		
		#region Construction
		public ReturnPropertyItem()
		{ }

		public ReturnPropertyItem(string name, string displayname, K2Field value, string type)
			: this()
		{
			Name = name;
			DisplayName = displayname;
			Value = value;
			Type = type;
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
			get { return _displayName; }
			set { OnNotifyPropertyChanged("DisplayName", ref _displayName, value); }
		}

		public K2Field Value
		{
			get
			{
				// The first read of a null value stores a new empty K2Field built with this item,
				// so the conversion in SmartObjectEventItem can clone it without a null check.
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
		}
		protected override void OnSave(ISerializationInfo content)
		{
			// Any attempt to save raises an exception.
			throw new Exception("PreSP1 Code. Unable to Save.");
		}
		protected override IEnumerable ContainedList
		{
			get { return null; }
		}
		#endregion
		
		#region IPersistableObject Members
		public override T Clone<T>()
		{
			ReturnPropertyItem item = base.Clone<ReturnPropertyItem>();
			// Empty strings and empty values are not copied; a non-empty value is deep-copied so
			// the clone owns its own K2Field.
			if (!string.IsNullOrEmpty(_name))
				item.Name = _name;
			if (!string.IsNullOrEmpty(_displayName))
				item.DisplayName = _displayName;
			if (!K2Field.IsNullOrEmpty(_value))
				item.Value = _value.Clone<K2Field>();
			if (!string.IsNullOrEmpty(_type))
				item.Type = _type;

			return item as T;
		}
		protected override void Dispose(bool disposing)
		{
			// Disposes the value only when disposing is true, then clears every field.
			if (disposing && null != _value)
				_value.Dispose();
			_name = null;
			_displayName = null;
			_value = null;
			_type = null;

			base.Dispose(disposing);
		}
		#endregion
	}
}
