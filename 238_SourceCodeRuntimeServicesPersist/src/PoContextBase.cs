using System;
using System.Collections.Generic;
using System.Linq;

using SourceCode.ComponentModel;
using SourceCode.ComponentModel.Services;
using SourceCode.PersistableObjects.Dom;

namespace SourceCode.Runtime.Services.PersistableObjects
{
	/// <summary>
	/// Base class for contexts.
	/// </summary>
	public abstract partial class PoContextBase : IDisposable
	{
		public PoExtenderControllerBase Controller { get; private set; }

		/// <summary>
		/// Gets the current query context.
		/// </summary>
		/// <value>
		/// The current query context.
		/// </value>
		public IQueryContext QueryContext { get { return _queryContext; } }

		/// <summary>
		/// Returns a query context services object that does NOT go to other 
		/// workflow services to retrieve PO definitions.
		/// </summary>
		/// <value>
		/// The query context to the local PO library.
		/// </value>
		/// <remarks>
		/// This is a context specifically for retrieving POs created within the
		/// same workflow or calling workflow as this one, in the same OOW. It
		/// will never go to another workflow for POs or types.
		/// </remarks>
		public IQueryContext LocalQueryContext { get { return Controller._primaryQueryContext; } }


		private IQueryContext _queryContext;

		/// <summary>
		/// Initializes a new instance of the <see cref="PoContextBase"/> class.
		/// </summary>
		/// <param name="controller">
		/// An instance of <see cref="PoExtenderControllerBase"/> associated with
		/// this contextual bag.
		/// </param>
		internal PoContextBase(PoExtenderControllerBase controller)
		{
			Controller = controller;
			// Snapshot of the controller's query context, taken once at construction.
			_queryContext = Controller._query;
		}

		/// <summary>
		/// Retrieves a particular sub-context bag. Creates it if it does not already exist.
		/// </summary>
		/// <typeparam name="T">The type of the context to retrieve or create.</typeparam>
		/// <param name="factory">A factory of the type.</param>
		public T GetSubContext<T>(Func<T> factory)
		{
			// The lock makes lookup and creation one atomic step, so the factory runs at most once
			// per T for this context.
			lock (_subContexts)
			{
				object context;
				// Keyed by the exact type T, so asking for a base type and a derived type gives
				// two separate sub-contexts.
				if (!_subContexts.TryGetValue(typeof(T).TypeHandle, out context))
					_subContexts.Add(typeof(T).TypeHandle, context = factory());
				return (T)context;
			}
		}

		/// <summary>
		/// Retrieves an item based on an internalized <paramref name="memberRef"/> reference, using the specified uncached,
		/// non-inheriting <paramref name="flags"/>.
		/// </summary>
		/// <param name="memberRef">The <see cref="MemberRefBase"/> instance to retrieve.</param>
		/// <param name="flags">Controls how the item is retrieved.</param>
		public T GetItem<T>(MemberRefBase memberRef, GetOptionFlags flags) where T : MemberItemBase
		{
			return GetItem<T>(GetItemOptions.CreateInclude(memberRef, flags));
		}

		/// <summary>
		/// Retrieves an item by its reference, at the reference's version unless
		/// <paramref name="forceLatest"/> asks for the latest one.
		/// </summary>
		public T GetItem<T>(MemberRefBase memberRef, bool forceLatest = false) where T : MemberItemBase
		{
			return GetItem<T>(GetItemOptions.Create(memberRef, forceLatest ? null : (memberRef as TypeRef)?.Version));
		}

		/// <summary>
		/// Finds the first item the <see cref="QueryContext"/> holds for the reference, which may hold
		/// wildcards; null when there is none.
		/// </summary>
		public T FindItem<T>(T itemRef) where T : TypedItemRefBase
		{
			var result = _queryContext.FindItems(QueryItemOptions.Create(itemRef));
			return result == null || result.Result == null ? null : result.Result.OfType<T>().FirstOrDefault();
		}

		/// <summary>
		/// Retrieves an item based on an internalized <paramref name="typeRef"/> reference, using the specified uncached,
		/// non-inheriting flags.
		/// </summary>
		/// <param name="typeRef">The <see cref="TypeRef"/> instance to retrieve.</param>
		public ComplexType GetComplexType(TypeRef typeRef)
		{
			return GetComplexType(GetItemOptions.Create(typeRef));
		}

		/// <summary>
		/// Retrieves an item using custom <paramref name="getOptions"/>.
		/// </summary>
		/// <param name="getOptions">Options controlling how the item will be received.</param>
		public ComplexType GetComplexType(GetItemOptions getOptions)
		{
			return GetItem<ComplexType>(getOptions);
		}

		/// <summary>
		/// Retrieves an item from the <see cref="QueryContext"/> using custom <paramref name="getOptions"/>; null when
		/// nothing of type <typeparamref name="T"/> is found.
		/// </summary>
		/// <param name="getOptions">Options controlling how the item will be received.</param>
		public T GetItem<T>(GetItemOptions getOptions) where T : MemberItemBase
		{
			var result = _queryContext.GetItem(getOptions);
			return result == null ? null : result.Result as T;
		}

		private readonly Dictionary<RuntimeTypeHandle, Object> _subContexts = new Dictionary<RuntimeTypeHandle, object>();

		public void Dispose()
		{
			// Dispose all contexts presently in use. The contexts that require disposal are managed, so
			// we should be cool with this.
			foreach (var disposable in _subContexts.Values.OfType<IDisposable>())
				disposable.Dispose();
		}
	}
}
