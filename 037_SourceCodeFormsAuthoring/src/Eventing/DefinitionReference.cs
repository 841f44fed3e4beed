using System;
using System.Collections;
using System.Collections.Generic;

namespace SourceCode.Forms.Authoring.Eventing
{
	/// <summary>
	/// Represents a reference to a definition.
	/// </summary>
	internal class DefinitionReference : BaseObject
	{
		/// <summary>
		/// Creates an instance of the <see cref="DefinitionReference"/> type.
		/// </summary>
		internal DefinitionReference()
		{
		}

		/// <summary>
		/// Creates an instance of the <see cref="DefinitionReference"/> class with the specified data.
		/// </summary>
		/// <param name="guid">The definition identifier.</param>
		internal DefinitionReference(Guid guid)
		{
			Guid = guid;
		}

		protected override IEnumerable ContainedList
		{
			// A reference is never held in a sibling collection, so it has no list of its own.
			get { return null; }
		}

		public override T Clone<T>()
		{
			// The base clone is always typed as DefinitionReference; asking for any other T
			// returns null.
			return base.Clone<DefinitionReference>() as T;
		}
	}
}
