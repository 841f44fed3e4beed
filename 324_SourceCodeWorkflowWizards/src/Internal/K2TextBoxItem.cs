/*
 * Pairs a K2Field with the K2TextBox that edits it and keeps the box's mode in step with the
 * field's parts: a field made of one UserFieldPart puts the box in single-field mode with no
 * typing, anything else allows free input. Reading K2Field first raises RequestK2FieldUpdate so a
 * listener can supply a newer field.
 */
using System;
using System.Windows.Input;
using SourceCode.Workflow.Authoring;
using SourceCode.Workflow.Design;
using SourceCode.Workflow.WizardFramework.Controls;

namespace SourceCode.Workflow.Wizards.Internal
{
	internal class K2TextBoxItem
	{
		#region Fields

		private K2Field _k2Field;

		private K2TextBox _k2TextBox;

		#endregion Fields

		#region Events

		public event EventHandler<RequestK2FieldUpdateEventArgs> RequestK2FieldUpdate;

		#endregion Events

		#region Constructors

		public K2TextBoxItem()
		{
		}

		public K2TextBoxItem(K2Field value)
		{
			_k2Field = value;
		}

		#endregion Constructors

		#region Properties

		public K2Field K2Field
		{
			get
			{
				OnRequestK2FieldUpdate();
				return _k2Field;
			}
			set
			{
				_k2Field = value;
			}
		}

		public K2TextBox K2TextBox
		{
			get
			{
				return _k2TextBox;
			}
			set
			{
				// Handlers are attached only when going from no box to a box, and both are
				// removed on clearing; assigning one box over another keeps the
				// first box's handlers.
				if (value == null && _k2TextBox != null)
				{
					_k2TextBox.AddingFieldPart -= value_AddingFieldPart;
					_k2TextBox.PreviewKeyDown -= value_PreviewKeyDown;
				}
				else if (_k2TextBox == null && value != null)
				{
					value.AddingFieldPart += value_AddingFieldPart;
					value.PreviewKeyDown += value_PreviewKeyDown;
				}
				else if (_k2TextBox == null && value == null)
				{
					return;
				}

				_k2TextBox = value;
				if (_k2TextBox == null)
				{
					return;
				}

				// Example: a field whose only part is a UserFieldPart gets SingleField true; a
				// field with two parts, or with one non-user part, gets free input.
				if (_k2TextBox.K2Field.Parts.Count == 1 && _k2TextBox.K2Field.Parts[0] is UserFieldPart)
				{
					_k2TextBox.SingleField = true;
					_k2TextBox.AllowUserInput = false;
				}
				else
				{
					_k2TextBox.AllowUserInput = true;
					_k2TextBox.SingleField = false;
				}
			}
		}

		#endregion Properties

		#region Event Handlers

		private void value_PreviewKeyDown(object sender, KeyEventArgs e)
		{
			// Delete or Backspace in single-field mode switches the box back to free input.
			if (e.Key == Key.Delete || e.Key == Key.Back)
			{
				if (_k2TextBox.SingleField && !_k2TextBox.AllowUserInput)
				{
					_k2TextBox.AllowUserInput = true;
					_k2TextBox.SingleField = false;
				}
			}
		}

		/// <summary>
		/// Returns false for a null part and for a UserFieldPart offered to a field that already
		/// has parts, true otherwise; any part offered to a non-empty field leaves the box in
		/// free-input mode.
		/// </summary>
		private bool value_AddingFieldPart(object sender, K2FieldPart part)
		{
			if (part == null)
			{
				return false;
			}

			if (_k2TextBox.K2Field.Parts.Count == 0)
			{
				if (part is UserFieldPart)
				{
					_k2TextBox.SingleField = true;
					_k2TextBox.AllowUserInput = false;
				}
				else
				{
					_k2TextBox.AllowUserInput = true;
					_k2TextBox.SingleField = false;
				}
			}
			else
			{
				_k2TextBox.AllowUserInput = true;
				_k2TextBox.SingleField = false;
				if (part is UserFieldPart)
				{
					return false;
				}
			}
			return true;
		}

		#endregion Event Handlers

		#region Helper Method Members

		protected internal void OnRequestK2FieldUpdate()
		{
			// With no subscribers the stored field is returned unchanged; otherwise handlers get
			// it in the args and whatever they leave there replaces it.
			if (RequestK2FieldUpdate != null)
			{
				var args = new RequestK2FieldUpdateEventArgs(_k2Field);
				RequestK2FieldUpdate(this, args);
				_k2Field = args.K2Field;
			}
		}

		#endregion Helper Method Members
	}
}
