using System;

using SourceCode.Workflow.Authoring.Design.Serialization;

namespace SourceCode.Workflow.Authoring
{
	/// <summary>
	/// Represents a placeholder for a value specific to an executable item.
	/// </summary>
	/// <remarks>
	/// A PlaceHolder instance is associated with a particular task and describes a static value that
	/// will be associated with a particular task.  At runtime this value is applied to the task instance
	/// based on the K2 system's ability to load the values (e.g. Entity1.parentid, etc.)  After the
	/// system loads all of the values that will be applied to a task, the activity is executed and passed
	/// the loaded, static values.
	/// 
	/// There are three important requirements for placeholders:
	/// -they must be able to target one (and only one) valid property on all instances of a given runtime system object (only-ness is not part of the design;
	/// 	that is, each task could have a different resolution of a given property, but generally a development team won't do this.)
	/// -they must identify what task is associated with the value and placeholder
	/// -they must be serializable and deserializable
	/// </remarks>
	public sealed class PlaceHolder : IDisposable
	{
		private string _name;
		private string _displayName;
		private string _description;
		private string _parentName;
		private bool _required;
		private object _value;
		private ExecutableItem _owner;

		/// <summary>
		/// Initializes a new instance of the <see cref="PlaceHolder"/> class. The property is required.
		/// </summary>
		/// <param name="name">The name of the placeholder.</param>
		/// <param name="value">Value of the placeholder.</param>
		public PlaceHolder(string name, object value)
			: this(name, value, true)
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="PlaceHolder"/> class. The property can be required (no default value) or optional (has a default value).
		/// </summary>
		/// <param name="name">Name of the placeholder.</param>
		/// <param name="value">Value of the placeholder.</param>
		/// <param name="required"><c>true</c>, if value is required, else (false) the optional property has a default value.</param>
		public PlaceHolder(string name, object value, bool required)
		{
			// An empty name is rejected as well as null, and a null value is never allowed even
			// for optional placeholders.
			if (string.IsNullOrEmpty(name))
				throw new ArgumentNullException("name");

			if (value == null)
				throw new ArgumentNullException("value");

			_name = name;
			_value = value;
			_required = required;
		}

		/// <summary>
		/// Gets or sets the owning <see cref="ExecutableItem"/> for the placeholder.
		/// </summary>
		/// <remarks>Writes of this value are protected. For public writes use the Add and Remove methods
		/// on the <see cref="PlaceHolderCollection"/> class.</remarks>
		public ExecutableItem Owner
		{
			get => _owner;
			// Only PlaceHolderCollection sets this, on Add and Remove, so Owner always reflects
			// the collection holding the placeholder.
			internal set => _owner = value;
		}

		/// <summary>
		/// Returns the requirement flag for this <see cref="PlaceHolder"/>.
		/// </summary>
		public bool Required => _required;

		/// <summary>
		/// Gets the name of the placeholder.
		/// </summary>
		public string Name => _name;

		/// <summary>
		/// Gets or sets the display name of the <see cref="PlaceHolder"/>.
		/// </summary>
		public string DisplayName
		{
			get => _displayName;
			set => _displayName = value;
		}

		/// <summary>
		/// Gets or sets the description of the <see cref="PlaceHolder"/>.
		/// </summary>
		public string Description
		{
			get => _description;
			set => _description = value;
		}

		/// <summary>
		/// Gets or sets the parent name of the <see cref="PlaceHolder"/>.
		/// </summary>
		public string ParentName
		{
			get => _parentName;
			set => _parentName = value;
		}

		/// <summary>
		/// Gets or sets the value of the <see cref="PlaceHolder"/>.
		/// </summary>
		public object Value 
		{
			get => _value;
			set => _value = value;
		}

		/// <summary>
		/// Disposes the placeholder.
		/// </summary>
		public void Dispose()
		{
			// A disposable value is treated as owned by the placeholder and disposed with it.
			if (_value is IDisposable)
				((IDisposable)_value).Dispose();

			// Clearing the name breaks name lookups in any collection still holding this
			// placeholder.
			_name = null;
			_value = null;
			_owner = null;
		}
	}
}
