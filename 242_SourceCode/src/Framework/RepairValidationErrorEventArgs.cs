/*
 * Event data pairing a ValidationError, fixed at construction, with a settable Handled flag that
 * starts out false.
 */
using System;

namespace SourceCode.Framework
{
	public class RepairValidationErrorEventArgs : EventArgs
	{
		private ValidationError _error;
		private bool _handled;

		public RepairValidationErrorEventArgs(ValidationError error)
		{
			_handled = false;
			_error = error;
		}

		public ValidationError Error
		{
			get{return _error;}
		}

		public bool Handled
		{
			get{return _handled;}
			set{_handled = value;}
		}
	}
}
