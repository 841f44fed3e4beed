/*
 * Runs LINQ queries against the work list. CreateQuery wraps each new expression in a
 * WorkflowQueryContext that shares this provider's connection and root set. Execute turns the
 * expression into server criteria, fetches the matching tasks, and evaluates the rest of the
 * expression in memory over them.
 */
using System;
using System.Linq;
using System.Linq.Expressions;
using SourceCode.Workflow.Client;

namespace SourceCode.Client.Workflow
{
	internal sealed class WorkflowQueryProvider : IQueryProvider
	{
		private readonly INativeWorkflowConnection _nativeConnection;
		private readonly WorkflowTaskSet _rootSet;

		public WorkflowQueryProvider(INativeWorkflowConnection nativeConnection, WorkflowTaskSet rootSet)
		{
			_nativeConnection = nativeConnection;
			_rootSet = rootSet;
		}

		public IQueryable<TElement> CreateQuery<TElement>(Expression expression)
		{
			if (expression == null)
			{
				throw new ArgumentNullException(nameof(expression));
			}

			return new WorkflowQueryContext<TElement>(_nativeConnection, expression, _rootSet);
		}

		// Creates an IQueryable for an element type that is not known at compile time, using reflection.
		public IQueryable CreateQuery(Expression expression)
		{
			if (expression == null)
			{
				throw new ArgumentNullException(nameof(expression));
			}

			// Find the element type 
			Type elementType = TypeSystem.GetElementType(expression.Type);
			// Builds WorkflowQueryContext for the element type through MakeGenericType, passing
			// the same three constructor arguments as the generic overload.
			return (IQueryable)Activator.CreateInstance(typeof(WorkflowQueryContext<>).MakeGenericType(elementType), _nativeConnection, expression, _rootSet);
		}

		public TResult Execute<TResult>(Expression expression)
		{
			if (expression == null)
			{
				throw new ArgumentNullException(nameof(expression));
			}

			// Passed by ref, so the expression compiled below is whatever the builder leaves in
			// the variable.
			WorklistCriteria getWorklistCriteria = CriteriaBuilder.GetWorklistCriteria(ref expression);
			IQueryable<IWorkflowTask> workflowTasks = _nativeConnection.OpenWorklist(getWorklistCriteria).AsQueryable();
			// The compiled delegate takes the fetched tasks as its single argument; the result is
			// then cast to TResult, so a result of another type throws.
			object result = WorkflowTaskSetParameterExpressionVisitor.Compile(expression, _rootSet).DynamicInvoke(workflowTasks);
			return (TResult)result;
		}

		public object Execute(Expression expression)
		{
			return Execute<object>(expression);
		}
	}
}
