/*
 * Gives the debugger a flat view of a collection: each constructor rejects null and keeps the
 * sequence, and Items copies its elements into a new array every time it is read.
 */
#region Using directives

using System;
using System.Diagnostics;
using System.Collections;
using System.Collections.Generic;

using SourceCode.Authorization.Interfaces;

#endregion

namespace SourceCode.Authorization
{
	internal class EnumerableDebuggerProxy
	{
		private IEnumerable _enumerable;

		public EnumerableDebuggerProxy(IEnumerable enumerable)
		{
			#region Parameter Validation

			if(enumerable == null)
				throw new ArgumentNullException("enumerable");

			#endregion

			_enumerable = enumerable;
		}

		/// <summary>
		/// The typed overloads behave like the IEnumerable one; each argument type must be
		/// enumerable for the assignment to compile.
		/// </summary>
		public EnumerableDebuggerProxy(AuthorizationActionCollection enumerable)
		{
			#region Parameter Validation

			if(enumerable == null)
				throw new ArgumentNullException("enumerable");

			#endregion

			_enumerable = enumerable;
		}

		public EnumerableDebuggerProxy(AuthorizationClassCollection enumerable)
		{
			#region Parameter Validation

			if(enumerable == null)
				throw new ArgumentNullException("enumerable");

			#endregion

			_enumerable = enumerable;
		}

		public EnumerableDebuggerProxy(AuthorizationAceCollection enumerable)
		{
			#region Parameter Validation

			if(enumerable == null)
				throw new ArgumentNullException("enumerable");

			#endregion

			_enumerable = enumerable;
		}

		public EnumerableDebuggerProxy(IReadOnlyList<IIdentityReference> enumerable)
		{
			#region Parameter Validation

			if(enumerable == null)
				throw new ArgumentNullException("enumerable");

			#endregion

			_enumerable = enumerable;
		}

		public EnumerableDebuggerProxy(AuthorizationObjectCollection enumerable)
		{
			#region Parameter Validation

			if(enumerable == null)
				throw new ArgumentNullException("enumerable");

			#endregion

			_enumerable = enumerable;
		}

		/// <summary>
		/// RootHidden makes the debugger list the array's elements directly under the collection
		/// instead of under an Items node.
		/// </summary>
		[DebuggerBrowsable(DebuggerBrowsableState.RootHidden)]
		public Object[] Items
		{
			get
			{
				// Enumerating again on each read keeps the view in step with the collection's
				// current contents, at the cost of a full copy per inspection.
				List<Object> items = new List<Object>();
				foreach(Object item in _enumerable)
					items.Add(item);
				return items.ToArray();
			}
		}
	}
}
