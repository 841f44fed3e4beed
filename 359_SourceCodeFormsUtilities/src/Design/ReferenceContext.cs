using System;
using System.Collections.Generic;
using System.Linq;

namespace SourceCode.Forms.Utilities.Design
{
	/// <summary>
	/// The references an analysis has made so far, found again by type and guid, or by the parent
	/// they were made under with their type and name, each within the sub form and view instance
	/// guids they were read in.
	/// </summary>
	public sealed class ReferenceContext
	{
		private readonly Dictionary<string, Reference> _byGuid = new Dictionary<string, Reference>(StringComparer.OrdinalIgnoreCase);
		private readonly Dictionary<Tuple<Reference, string>, Reference> _byName = new Dictionary<Tuple<Reference, string>, Reference>();

		public Reference Get(ReferenceTypeBase type, Guid guid, params Guid[] context)
		{
			_byGuid.TryGetValue(GuidKey(type, guid, context), out var reference);
			return reference;
		}

		public Reference Get(Reference parent, ReferenceTypeBase type, string name, params Guid[] context)
		{
			_byName.TryGetValue(Tuple.Create(parent, NameKey(type, name, context)), out var reference);
			return reference;
		}

		/// <summary>
		/// Keeps the reference by its type and guid.
		/// </summary>
		public void Set(Reference reference, params Guid[] context)
		{
			if (reference == null)
				throw new ArgumentNullException(nameof(reference));

			_byGuid[GuidKey(reference.ReferenceType, reference.Guid, context)] = reference;
		}

		/// <summary>
		/// Keeps the reference by its type and guid, and under its parent by its type and name.
		/// </summary>
		public void Set(Reference parent, Reference reference, params Guid[] context)
		{
			Set(reference, context);
			if (!string.IsNullOrEmpty(reference.Name))
				_byName[Tuple.Create(parent, NameKey(reference.ReferenceType, reference.Name, context))] = reference;
		}

		public void Clear()
		{
			_byGuid.Clear();
			_byName.Clear();
		}

		private static string GuidKey(ReferenceTypeBase type, Guid guid, Guid[] context)
		{
			return NameKey(type, guid.ToString(), context);
		}

		private static string NameKey(ReferenceTypeBase type, string name, Guid[] context)
		{
			// Empty context guids add nothing: (type, guid, Guid.Empty) is (type, guid).
			var path = (context ?? new Guid[0]).Where(g => g != Guid.Empty).Select(g => g.ToString());
			return string.Join("|", new[] { type?.ToString(), name?.ToUpperInvariant() }.Concat(path));
		}
	}
}
