/*
 * Executes an expression read from a Stream into an object, raising placeholder and function-call
 * events, and also exposes Header and Clone.
 */
using System;
using System.IO;
using SourceCode.Expressions.Sceil;

namespace SourceCode.Workflow.Data.Resolvers.Resolvers.Expressions
{
	public interface IExpressionExecutor
	{
		event EventHandler<PlaceholderRequestEventArgs> PlaceholderRequested;
		event EventHandler<FunctionCallEventArgs> FunctionCalled;
		byte[] Header { get; }
		object Execute(Stream stream);
		IExpressionExecutor Clone();
	}
}
