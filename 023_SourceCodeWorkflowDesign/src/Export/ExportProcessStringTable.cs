/*
 * Holds one key/value string pair belonging to an ExportProcess and persists it through the
 * framework's load and save hooks. The parent collection creates instances through its Add method,
 * and ContainedList links each instance back to that collection through its container.
 */
using System.Collections;
using System.Collections.Generic;

using SourceCode.Framework;
using SourceCode.Framework.Collections;

namespace SourceCode.Workflow.Design.Export
{
	public class ExportProcessStringTable : PersistableContainerObject
	{
		#region Private Fields

		private string _key;
		private string _value;

		#endregion Private Fields

		#region Constructors

		public ExportProcessStringTable()
		{
		}

		public ExportProcessStringTable(string Key, string Value)
			: this()
		{
			this.Key = Key;
			this.Value = Value;
		}

		#endregion Constructors

		#region Public Properties

		public string Key
		{
			get
			{
				return _key;
			}
			set
			{
				OnNotifyPropertyChanged("Key", ref _key, value);
			}
		}

		public string Value
		{
			get
			{
				return _value;
			}
			set
			{
				OnNotifyPropertyChanged("Value", ref _value, value);
			}
		}

		#endregion Public Properties

		/// <summary>
		/// When Container is set it must be an ExportProcess, or the cast throws
		/// InvalidCastException. With no container this returns null.
		/// </summary>
		protected override IEnumerable ContainedList
		{
			get
			{
				if (Container != null)
					return ((ExportProcess)Container).ExportProcessStringTableCollection;
				return null;
			}
		}

		protected override void OnLoad(ISerializationInfo content)
		{
			base.OnLoad(content);

			// Assigns the fields directly rather than through the setters. A property missing from
			// content leaves its field as it was.
			if (content.HasProperty("Key"))
				_key = content.GetPropertyAsString("Key");
			if (content.HasProperty("Value"))
				_value = content.GetPropertyAsString("Value");
		}

		protected override void OnSave(ISerializationInfo content)
		{
			base.OnSave(content);

			// Null and empty strings are both skipped, so a Key of "" that is saved and then
			// loaded into a new instance comes back null.
			if (!string.IsNullOrEmpty(_key))
				content.SetProperty("Key", Key);
			if (!string.IsNullOrEmpty(_value))
				content.SetProperty("Value", Value);
		}

		protected override void Dispose(bool disposing)
		{
			_key = null;
			_value = null;

			base.Dispose(disposing);
		}

		#region Private Methods

		private void InitializeFields()
		{
		}

		#endregion Private Methods
	}
}
