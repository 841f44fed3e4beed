using System;
using System.Collections.Generic;
using System.Linq;
using SourceCode.ComponentModel;

namespace SourceCode.Runtime.Services.Extensibility
{
	/// <summary>
	/// Finds, among the imported handlers, those that declare a model type by its name and
	/// namespace.
	/// </summary>
	/// <typeparam name="T">The contract of the handlers.</typeparam>
	public abstract class TypeHandlerCollection<T>
	{
		private List<Tuple<string, string, HandlesTypeFlags, Lazy<T, IHandlesTypeMetadata>>> _declarations;

		protected abstract IEnumerable<Lazy<T, IHandlesTypeMetadata>> Imports { get; }

		/// <summary>
		/// Forgets the declarations read so far, so the next lookup reads the imports again.
		/// </summary>
		public void Refresh()
		{
			_declarations = null;
		}

		/// <summary>
		/// Returns each handler that declares, for at least one of the given jobs, the item's type or
		/// a type it derives from, the most derived first. Names and namespaces compare without case.
		/// </summary>
		public IEnumerable<T> SupportingTypedItemRef(ITypedItem item, HandlesTypeFlags flags)
		{
			if (_declarations == null)
				_declarations = ReadDeclarations().ToList();

			var handlers = new List<T>();
			for (var type = item; type != null; type = type is ComplexType ? ((ComplexType)type).BaseType : (type as TypeRef)?.BaseType)
			{
				foreach (var x in _declarations)
				{
					if ((x.Item3 & flags) != 0
						&& StringComparer.OrdinalIgnoreCase.Equals(x.Item1, type.Name)
						&& StringComparer.OrdinalIgnoreCase.Equals(x.Item2, type.Namespace)
						&& !handlers.Contains(x.Item4.Value))
						handlers.Add(x.Item4.Value);
				}
			}
			return handlers;
		}

		private IEnumerable<Tuple<string, string, HandlesTypeFlags, Lazy<T, IHandlesTypeMetadata>>> ReadDeclarations()
		{
			if (Imports == null)
				yield break;

			foreach (var import in Imports)
			{
				var metadata = import.Metadata;
				if (metadata == null || metadata.Name == null)
					continue;

				// The arrays hold one entry per attribute, in the same order.
				for (int i = 0; i < metadata.Name.Length; i++)
					yield return Tuple.Create(metadata.Name[i], metadata.Namespace[i], metadata.Flags[i], import);
			}
		}
	}
}
