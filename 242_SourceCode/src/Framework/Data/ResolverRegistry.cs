using System;
using System.Collections.Generic;

namespace SourceCode.Framework.Data
{
	/// <summary>
	/// Remembers, for the whole process, the resolver type that a lookup gave for each id, so
	/// that later managers create the resolver without asking the lookup again.
	/// </summary>
	public static class ResolverRegistry
	{
		private static readonly Dictionary<string, Type> _resolverTypes = new Dictionary<string, Type>(StringComparer.OrdinalIgnoreCase);

		/// <summary>
		/// Returns a handler for <see cref="ResolverManager.RequestResolver"/> that creates a new
		/// resolver of the type registered for the id, and otherwise calls the lookup and
		/// registers the type of the resolver it gives.
		/// </summary>
		public static EventHandler<RequestResolverEventArgs> DefaultLookup(EventHandler<RequestResolverEventArgs> lookup)
		{
			if (lookup == null)
				throw new ArgumentNullException("lookup");

			return delegate(object sender, RequestResolverEventArgs e)
			{
				Type resolverType;
				lock (_resolverTypes)
					_resolverTypes.TryGetValue(e.ResolverId, out resolverType);

				if (resolverType != null)
				{
					e.Resolver = (IRuntimeDataResolver)Activator.CreateInstance(resolverType);
					return;
				}

				lookup(sender, e);

				if (e.Resolver != null)
				{
					lock (_resolverTypes)
						_resolverTypes[e.ResolverId] = e.Resolver.GetType();
				}
			};
		}
	}
}
