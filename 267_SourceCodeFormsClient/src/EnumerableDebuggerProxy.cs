namespace SourceCode.Forms.Client
{
	using System;
	using System.Collections;
	using System.Diagnostics;

	/// <summary>
	/// Debugger view of a collection: its items as a flat array.
	/// </summary>
	internal class EnumerableDebuggerProxy
	{
		private IEnumerable _enumerable;

		public EnumerableDebuggerProxy(IEnumerable enumerable)
		{
			if (enumerable == null) throw new ArgumentNullException("enumerable");
			_enumerable = enumerable;
		}

		[DebuggerBrowsable(DebuggerBrowsableState.RootHidden)]
		public object[] Items
		{
			get { return System.Linq.Enumerable.ToArray(System.Linq.Enumerable.Cast<object>(_enumerable)); }
		}
	}
}
