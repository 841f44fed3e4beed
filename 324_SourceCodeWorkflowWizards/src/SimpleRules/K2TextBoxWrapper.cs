using System;
using SourceCode.Workflow.Authoring;
using SourceCode.Workflow.WizardFramework.Controls;

namespace SourceCode.Workflow.Wizards.SimpleRules
{
    /// <summary>
    /// wrapper class for the K2TextBox class
    /// </summary>
	public class K2TextBoxWrapper : IDisposable
	{
		#region Private members
		private SourceCode.Workflow.WizardFramework.Controls.K2TextBox _k2TextBox;
		private K2Field _k2Field;
		private bool _isDisposed = false;
		#endregion

		#region Public Event Definitions
		public event EventHandler K2TextBoxReferenceUpdated;
		#endregion

		#region Constructors
		public K2TextBoxWrapper(K2Field k2Field)
		{
			_k2Field = k2Field;
		}
		#endregion

		/// <summary>
		/// Replaces any earlier text box and raises K2TextBoxReferenceUpdated with null event
		/// arguments, so handlers must not rely on e.
		/// </summary>
		protected internal virtual void SetK2TextBoxReference(SourceCode.Workflow.WizardFramework.Controls.K2TextBox k2TextBox)
		{
			_k2TextBox = k2TextBox;

			if (null != K2TextBoxReferenceUpdated)
			{
				K2TextBoxReferenceUpdated(this, null);
			}
		}

		/// <summary>
		///	Returns the K2TextBox tht uses this as its wrapper class
		/// </summary>
		public SourceCode.Workflow.WizardFramework.Controls.K2TextBox K2TextBox
		{
			get { return _k2TextBox; }
		}

		/// <summary>
		/// Returns the K2Field object represented in the underlying K2TestBox
		/// </summary>
		public K2Field K2Field
		{
			get
			{
				// Once a text box is attached it is the source of truth: each read copies its
				// field into _k2Field, overwriting any value set through the setter.
				if (_k2TextBox != null)
				{
					_k2Field = _k2TextBox.K2Field;
				}
				return _k2Field;
			}
			set
			{
				_k2Field = value;
			}
		}


		#region Destructor and Dispose method
		/// <summary>
		/// Destructor
		/// </summary>
		~K2TextBoxWrapper()
		{
			// The finalizer runs Dispose(false), which only drops references; it never touches the
			// text box itself.
			Dispose(false);
			_isDisposed = true;
		}
		#endregion

		#region IDisposable Members
		/// <summary>
		///	Finalise and dispose
		/// </summary>
		public void Dispose()
		{
			// Repeated Dispose calls return early, so the references are cleared once and
			// SuppressFinalize runs once.
			if (_isDisposed == true)
				return;
			Dispose(true);
			System.GC.SuppressFinalize(this);
			_isDisposed = true;
		}
		#endregion

		/// <summary>
		/// Disposes of the managed and unmanaged resources of the current K2TextBoxWrapper.
		/// </summary>
		/// <param name="disposing"></param>
		protected virtual void Dispose(bool disposing)
		{
			_k2TextBox = null;
			_k2Field = null;
		}

		/// <summary>
		/// Signifies if the current K2TextBoxWrapper has been disposed
		/// </summary>
		public bool IsDisposed
		{
			get { return _isDisposed; }
		}
	}
}
