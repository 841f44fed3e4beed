/*
 * Holds one named local value, a single K2Field, that belongs to the Locals of a
 * SmartFormatProperties container. Name and Value are saved only when non-empty, read back only
 * when their keys exist, deep-copied by Clone and released by Dispose.
 */
#region Using Directives

using SourceCode.Framework;
using SourceCode.Workflow.Authoring;
using System.Collections;
using XmlElement = System.Xml.XmlElement;

#endregion

namespace SourceCode.Workflow.Design
{
	public sealed class Local : PersistableContainerObject
	{
		#region Statics & Constants

		#endregion

		#region Private Variables

		private string _name;
		private K2Field _value;

		#endregion

		#region CTors

		public Local()
		{ }

		/// <summary>
		/// Wraps the plain string in a ValueTypePart inside a new K2Field.
		/// </summary>
		public Local(string name, string value)
		{
			this.Name = name;
			this.Value = new K2Field(new ValueTypePart(value));
		}

		public Local(string name, K2Field value)
		{
			this.Name = name;
			this.Value = value;
		}

		#endregion

		#region Public Properties

		public string Name
		{
			get { return this._name; }
			set { this.OnNotifyPropertyChanged("Name", ref this._name, value); }
		}

		public K2Field Value
		{
			get
			{
				// Creates an empty K2Field through the setter on first read, so callers never get
				// null. OnSave and Clone read the field instead and do not trigger this.
				if (this._value == null) this.Value = new K2Field();

				return _value;
			}
			set { this.OnNotifyPropertyChanged("Value", ref this._value, value); }
		}

		#endregion

		#region Overrides

		protected override void OnSave(ISerializationInfo content)
		{
			base.OnSave(content);

			if (!string.IsNullOrEmpty(this._name))
				content.SetProperty("Name", this._name);

			// A null or empty K2Field is not written, so after a reload Value falls back to a new
			// empty field on its first read.
			if (!K2Field.IsNullOrEmpty(this._value))
				content.SetProperty("Value", this._value);
		}

		protected override void OnLoad(ISerializationInfo content)
		{
			base.OnLoad(content);

			if (content.HasProperty("Name"))
				this.Name = content.GetPropertyAsString("Name");

			if (content.HasProperty("Value"))
				this.Value = (K2Field)content.GetPropertyAsPersistableObject("Value");
		}

		protected override System.Collections.IEnumerable ContainedList
		{
			get
			{
				if (Container != null && Container is SmartFormatProperties)
				{
					return (Container as SmartFormatProperties).Locals;
				}

				return null;
			}
		}

		public override T Clone<T>()
		{
			Local clone = (Local)base.Clone<Local>();

			if (!string.IsNullOrEmpty(this._name))
				clone.Name = this._name;

			// Clones the field so that the copy does not share the same K2Field object.
			if (!K2Field.IsNullOrEmpty(this._value))
				clone.Value = this._value.Clone<K2Field>();

			return clone as T;
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				if (this._value != null)
					this._value.Dispose();
			}

			this._name = null;
			this._value = null;

			base.Dispose(disposing);
		}

        #endregion
    }
}
