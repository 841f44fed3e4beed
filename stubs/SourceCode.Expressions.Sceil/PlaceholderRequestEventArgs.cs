// Stand-in for SourceCode.Expressions.Sceil's placeholder request: an expression asks for the value of
// its placeholder by index, and the handler gives it.
using System;

namespace SourceCode.Expressions.Sceil
{
	public class PlaceholderRequestEventArgs : EventArgs
	{
		public PlaceholderRequestEventArgs(int index)
		{
			Index = index;
		}

		public int Index { get; private set; }

		public object Value { get; set; }
	}
}
