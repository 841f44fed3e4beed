using System;
using System.Collections.Generic;
using System.Linq;
using SourceCode.ComponentModel;

namespace SourceCode.Runtime.Services.Extensibility
{
	/// <summary>
	/// Finds, among the imported handlers, those that declare a model type by its name and
	/// namespace, or, for a declaration that names a namespace alone, the items of that root
	/// namespace. Handlers added under a base type's namespace and name are found for that type too.
	/// </summary>
	/// <typeparam name="T">The contract of the handlers.</typeparam>
	public abstract class TypeHandlerCollection<T>
	{
		private List<Tuple<string, string, HandlesTypeFlags, Lazy<T, IHandlesTypeMetadata>>> _declarations;
		private readonly Dictionary<Tuple<string, string>, T> _added = new Dictionary<Tuple<string, string>, T>(new KeyComparer());

		protected abstract IEnumerable<Lazy<T, IHandlesTypeMetadata>> Imports { get; }

		/// <summary>
		/// The imported handlers, then those added; a handler both imported and added is listed
		/// twice.
		/// </summary>
		public IEnumerable<T> Services
		{
			get { return (Imports ?? Enumerable.Empty<Lazy<T, IHandlesTypeMetadata>>()).Select(x => x.Value).Concat(_added.Values); }
		}

		/// <summary>
		/// Forgets the declarations read so far, so the next lookup reads the imports again.
		/// </summary>
		public void Refresh()
		{
			_declarations = null;
		}

		/// <summary>
		/// Adds a handler for the type of the key's namespace and name; a later one for the same key
		/// replaces it.
		/// </summary>
		protected void AddService(Tuple<string, string> key, T service)
		{
			_added[key] = service;
		}

		/// <summary>
		/// Returns each handler that declares, for at least one of the given jobs, the item's type or
		/// a type it derives from, the most derived first; handlers that take the items of a root
		/// namespace alone come after those that name the type, so the first handler of a type that
		/// several services share by namespace is the one that serves it. Names and namespaces
		/// compare without case.
		/// </summary>
		public IEnumerable<T> SupportingTypedItemRef(ITypedItem item, HandlesTypeFlags flags)
		{
			if (_declarations == null)
				_declarations = ReadDeclarations().ToList();

			var handlers = new List<T>();
			var byNamespace = new List<T>();
			for (var type = item; type != null; type = type is ComplexType ? ((ComplexType)type).BaseType : (type as TypeRef)?.BaseType)
			{
				foreach (var x in _declarations)
				{
					if ((x.Item3 & flags) == 0)
						continue;
					if (string.IsNullOrEmpty(x.Item1))
					{
						if (RootNamespaceIs(type, x.Item2) && !byNamespace.Contains(x.Item4.Value))
							byNamespace.Add(x.Item4.Value);
					}
					else if (StringComparer.OrdinalIgnoreCase.Equals(x.Item1, type.Name)
						&& StringComparer.OrdinalIgnoreCase.Equals(x.Item2, type.Namespace)
						&& !handlers.Contains(x.Item4.Value))
						handlers.Add(x.Item4.Value);
				}

				T added;
				if (type.Namespace != null && type.Name != null && _added.TryGetValue(Tuple.Create(type.Namespace, type.Name), out added) && !handlers.Contains(added))
					handlers.Add(added);
			}
			handlers.AddRange(byNamespace.Where(x => !handlers.Contains(x)));
			return handlers;
		}

		private static bool RootNamespaceIs(ITypedItem type, string @namespace)
		{
			return !string.IsNullOrEmpty(type.Namespace)
				&& StringComparer.OrdinalIgnoreCase.Equals(FormalNamespace.Parse(type.Namespace).RootNamespace, @namespace);
		}

		private IEnumerable<Tuple<string, string, HandlesTypeFlags, Lazy<T, IHandlesTypeMetadata>>> ReadDeclarations()
		{
			if (Imports == null)
				yield break;

			foreach (var import in Imports)
			{
				var metadata = import.Metadata;
				if (metadata == null || metadata.Namespace == null)
					continue;

				// The arrays hold one entry per attribute, in the same order.
				for (int i = 0; i < metadata.Namespace.Length; i++)
					yield return Tuple.Create(metadata.Name[i], metadata.Namespace[i], metadata.Flags[i], import);
			}
		}

		private sealed class KeyComparer : IEqualityComparer<Tuple<string, string>>
		{
			public bool Equals(Tuple<string, string> x, Tuple<string, string> y)
			{
				return StringComparer.OrdinalIgnoreCase.Equals(x.Item1, y.Item1) && StringComparer.OrdinalIgnoreCase.Equals(x.Item2, y.Item2);
			}

			public int GetHashCode(Tuple<string, string> obj)
			{
				return StringComparer.OrdinalIgnoreCase.GetHashCode(obj.Item1 ?? string.Empty) ^ StringComparer.OrdinalIgnoreCase.GetHashCode(obj.Item2 ?? string.Empty);
			}
		}
	}
}
