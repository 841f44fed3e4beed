using System;
using System.Collections.Generic;

namespace SourceCode.Framework.Collections
{
	/// <summary>
	/// The validation errors found for an object and its children.
	/// </summary>
	public class ValidationErrorCollection : List<ValidationError>, IDisposable
	{
		private PersistableObject _owner;

		public ValidationErrorCollection(PersistableObject owner)
		{
			_owner = owner;
		}

		/// <summary>
		/// Gets the object that was validated.
		/// </summary>
		public PersistableObject Owner
		{
			get { return _owner; }
		}
	
		/// <summary>
		/// Empties the collection and lets go of its owner.
		/// </summary>
		public void Dispose()
		{
			Clear();
			_owner = null;
		}
}
}
