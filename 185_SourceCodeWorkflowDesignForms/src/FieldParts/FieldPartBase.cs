/*
 * Common base for the field parts here: keeps a name, display name and ID, mirrors the name into
 * the inherited Value, and provides save, load and clone logic that derived parts extend by
 * calling the base first. Text shows the display name and DesignTimeValue the name; Description
 * and runtime data are always empty.
 */
using System;
using SourceCode.Framework;
using SourceCode.Workflow.Authoring;

namespace SourceCode.Workflow.Design.Forms.FieldParts
{
	public abstract class FieldPartBase : K2FieldPart
	{
		private Guid _id;
		private string _name;
		private string _displayName;

		public FieldPartBase(string name, Guid id)
		{
			ID = id;
			Name = name;
			DisplayName = name;
		}

		public FieldPartBase(string name, string displayName, Guid id)
		{
			_id = id;
			Name = name;
			DisplayName = displayName;
		}

		public FieldPartBase()
		{
		}

		public Guid ID
		{
			get { return _id; }
			set { base.OnNotifyPropertyChanged("ID", ref _id, value); }
		}

		/// <summary>
		/// Setting Name writes base.Value without a change notification; OnSave stores that Value
		/// under the "Value" key, and OnLoad reads it back through this setter.
		/// </summary>
		public string Name
		{
			get { return _name; }
			set
			{
				_name = value;
				base.Value = _name;
			}
		}

		public string DisplayName
		{
			get { return _displayName; }
			set { base.OnNotifyPropertyChanged("DisplayName", ref _displayName, value); }
		}

		public override string Description
		{
			get { return string.Empty; }
		}

		public override string DesignTimeValue
		{
			get { return _name; }
		}

		public override string Text
		{
			get { return _displayName; }
		}

		protected override string ResolverId
		{
			get { return "103F7A63-4B27-4e64-8283-630D4D352EEE"; }
		}

		public override T Clone<T>()
		{
			// Derived overrides call this with their own type; the final as cast yields null if
			// the clone is not a T.
			FieldPartBase baseClone = base.Clone<FieldPartBase>();
			baseClone.Name = _name;
			baseClone.DisplayName = _displayName;
			baseClone.ID = _id;

			return baseClone as T;
		}

		public override string OnGetSetRuntimeData()
		{
			return string.Empty;
		}

		protected override void OnLoad(ISerializationInfo serializationInfo)
		{
			base.OnLoad(serializationInfo);
			if (serializationInfo.HasProperty("ID"))
				ID = serializationInfo.GetPropertyAsGuid("ID");
			if (serializationInfo.HasProperty("Value"))
				Name = serializationInfo.GetPropertyAsString("Value");
			if (serializationInfo.HasProperty("DisplayName"))
				DisplayName = serializationInfo.GetPropertyAsString("DisplayName");
			// A part saved without a display name falls back to its name, so Value "Amount" with
			// no DisplayName loads as "Amount" for both.
			if (string.IsNullOrEmpty(DisplayName))
				DisplayName = Name;
		}

		protected override void OnSave(ISerializationInfo serializationInfo)
		{
			base.OnSave(serializationInfo);
			if (_id != Guid.Empty)
				serializationInfo.SetProperty("ID", _id);
			if (!string.IsNullOrEmpty(_name))
				serializationInfo.SetProperty("Value", Value.ToString());
			if (!string.IsNullOrEmpty(_displayName))
				serializationInfo.SetProperty("DisplayName", _displayName);
		}
	}
}
