// Stand-in for SourceCode.Expressions.Sceil's function call: an expression calls a function by name
// with its arguments, and the handler gives its return value.
using System;

namespace SourceCode.Expressions.Sceil
{
	public class FunctionCallEventArgs : EventArgs
	{
		public FunctionCallEventArgs(string name, object[] arguments)
		{
			Name = name;
			Arguments = arguments;
		}

		public string Name { get; private set; }

		public object Arguments { get; private set; }

		public object ReturnValue { get; set; }
	}
}
