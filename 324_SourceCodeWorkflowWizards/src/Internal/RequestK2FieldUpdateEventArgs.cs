/*
 * Carries a K2Field to RequestK2FieldUpdate handlers; the settable property lets a handler swap in
 * another field, which K2TextBoxItem reads back after raising the event.
 */
using System;
using SourceCode.Workflow.Authoring;

namespace SourceCode.Workflow.Wizards.Internal
{
	internal class RequestK2FieldUpdateEventArgs : EventArgs
	{
		#region Fields

		private K2Field _k2Field;

		#endregion Fields

		#region Constructors

		public RequestK2FieldUpdateEventArgs()
		{
		}

		public RequestK2FieldUpdateEventArgs(K2Field k2field)
		{
			_k2Field = k2field;
		}

		#endregion Constructors

		#region Properties

		public K2Field K2Field
		{
			get { return _k2Field; }
			set { _k2Field = value; }
		}

		#endregion Properties
	}
}
