/*
 * A LINQ IQueryable over the workflow connection. It holds an expression tree and hands it to a
 * WorkflowQueryProvider when enumerated, so each enumeration runs a new work list query.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;

namespace SourceCode.Client.Workflow
{
	public class WorkflowQueryContext<TItem> : IQueryable<TItem>
	{
		private readonly Expression _expression;
		private readonly WorkflowQueryProvider _queryProvider;

		protected readonly INativeWorkflowConnection NativeConnection;

		//-- IQueryable Explicit Implementation --//
		Type IQueryable.ElementType => typeof (TItem);

		Expression IQueryable.Expression => _expression;

		IQueryProvider IQueryable.Provider => _queryProvider;

		internal WorkflowQueryContext(INativeWorkflowConnection nativeConnection, Expression expression, WorkflowTaskSet rootSet)
		{
			if (nativeConnection == null)
			{
				throw new System.ArgumentNullException(nameof(nativeConnection));
			}

			NativeConnection = nativeConnection;
			// When no root set is passed, the context itself is used if it is a WorkflowTaskSet;
			// otherwise the provider receives null.
			_queryProvider = new WorkflowQueryProvider(NativeConnection, rootSet ?? this as WorkflowTaskSet);
			// A missing expression becomes a constant that refers to this context, which forms the
			// root of a new query tree.
			_expression = expression ?? Expression.Constant(this);
		}

		#region IEnumerable implementation

		public IEnumerator<TItem> GetEnumerator()
		{
			return ((IEnumerable<TItem>)this._queryProvider.Execute(this._expression)).GetEnumerator();
		}

		#endregion

		#region IEnumerable Explicit implementation

		IEnumerator IEnumerable.GetEnumerator()
		{
			return ((IEnumerable)this._queryProvider.Execute(this._expression)).GetEnumerator();
		}

		#endregion
	}
}
