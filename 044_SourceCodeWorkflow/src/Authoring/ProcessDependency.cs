using System.Collections;

using SourceCode.Framework;

namespace SourceCode.Workflow.Authoring
{
	/// <summary>
	/// Describes the dependency that a data field has with a property of another object.
	/// </summary>
	/// <remarks>
	/// ProcessDependency objects are internal to the system and are created as a result of adding a data field
	/// in a query directly to another object's data field property. For example, when adding a Data Field to
	/// a query that is then bound to another object's property through the K2 Standard Field Part, this dependency
	/// is created to tell the system that data field instance must be loaded prior to making assignments to the
	/// target object's properties.
	/// </remarks>
	public sealed class ProcessDependency : K2Object
	{
		private K2FieldPart _property;

		/// <summary>
		/// Initializes an instance of the <see cref="ProcessDependency"/> class.
		/// </summary>
		public ProcessDependency()
		{
			// Not creatable by users; instances are made by the system or by ProcessDependencies
			// during load.
			IsPublicCreatable = false;
		}

		/// <summary>
		/// Initializes an instance of the <see cref="ProcessDependency"/> class with the
		/// name specified in the <paramref name="name"/> parameter to add to the
		/// <see cref="Process.Dependencies"/> collection property of a <see cref="Process"/>
		/// and property to set the dependency on.
		/// </summary>
		/// <param name="name">The name of the process dependency.</param>
		/// <param name="property">The instance of <see cref="K2FieldPart"/> to set as the property.</param>
		public ProcessDependency(string name, K2FieldPart property)
			: this()
		{
			Name = name;
			_property = property;
			// Setting the name and property in the constructor must not count as a user edit.
			SetModified(false);
		}

		/// <summary>
		/// Gets or sets the dependency property.
		/// </summary>
		public K2FieldPart Property
		{
			get => _property;
			set => OnNotifyPropertyChanged(nameof(Property), ref _property, value);
		}

		/// <summary>
		/// Overridden to save the inherent instance elements of this instance.
		/// </summary>
		/// <param name="content">The serialization info object to serialize values to.</param>
		protected override void OnSave(ISerializationInfo content)
		{
			base.OnSave(content);

			if (_property != null)
				content.SetProperty(nameof(Property), (PersistableObject)_property);
		}

		/// <summary>
		/// Overridden to load the inherent instance elements from within the <paramref name="content"/>
		/// serialization info object passed to the method.
		/// </summary>
		/// <param name="content">The serialization info object to deserialize instance elements from.</param>
		protected override void OnLoad(ISerializationInfo content)
		{
			base.OnLoad(content);

			if (content.HasProperty(nameof(Property)))
				Property = content.GetPropertyAsPersistableObject(nameof(Property)) as K2FieldPart;
		}

		/// <summary>
		/// Provides the implementation for cloning the instance.
		/// </summary>
		/// <typeparam name="T">The type of value to clone.</typeparam>
		/// <returns>A clone of this instance.</returns>
		public override T Clone<T>()
		{
			ProcessDependency dependency = base.Clone<ProcessDependency>();

			if (_property != null)
				dependency.Property = _property.Clone<K2FieldPart>();

			return dependency as T;
		}

		/// <summary>
		/// Returns the dependencies of the parent <see cref="Process"/>, or <see langword="null" /> when
		/// the instance has no container.
		/// </summary>
		protected override IEnumerable ContainedList => Container != null ? (Container as Process).Dependencies : null;

		/// <summary>
		/// Disposes the members of the <see cref="ProcessDependency"/> instance.
		/// </summary>
		/// <param name="disposing">Determines whether public-facing members or protected members should be disposed.
		/// If <paramref name="disposing"/> is <see langword="true"/>, all members are disposed, otherwise the internal
		/// members are disposed as if they are owned by another object.</param>
		protected override void Dispose(bool disposing)
		{
			// Repeat calls return early, so the property is disposed at most once.
			if (IsDisposed)
				return;

			if (disposing)
			{
				// With disposing false the property is only detached, not disposed, as if another
				// object owned it.
				if (_property != null)
					_property.Dispose();
			}

			_property = null;

			base.Dispose(disposing);
		}
	}
}
