/*
 * Event data holding only a settable Handled flag, which starts out false.
 */
using System;

namespace SourceCode.Framework
{
	public class ExecuteCommandEventArgs : EventArgs
	{
		private bool _handled;

		public ExecuteCommandEventArgs()
		{
			_handled = false;
		}

		public bool Handled
		{
			get{return _handled;}
			set{_handled = value;}
		}
	}
}
