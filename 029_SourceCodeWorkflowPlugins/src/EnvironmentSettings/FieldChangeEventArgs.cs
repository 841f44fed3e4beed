/*
 * Carries a FieldChanged event's data: the field before editing, the edited or new field, and the
 * modal window's button-click arguments. The handler treats a null original as an add and can mark
 * the click cancelled to keep the dialog open.
 */
using System;
using SourceCode.EnvironmentSettings.Client;
using SourceCode.Framework;

namespace SourceCode.Workflow.Plugins.EnvironmentSettings
{
	public class FieldChangeEventArgs : EventArgs
	{
		EnvironmentField _originalField;
		EnvironmentField _modifiedField;
		ModalWindowButtonClickEventArgs _windowEventArgs;

		public FieldChangeEventArgs(EnvironmentField originalField, EnvironmentField modifiedField, ModalWindowButtonClickEventArgs windowEventArgs)
		{
			this._originalField = originalField;
			this._modifiedField = modifiedField;
			this._windowEventArgs = windowEventArgs;
		}

		public EnvironmentField OriginalField
		{
			get { return this._originalField; }
		}

		public EnvironmentField ModifiedField
		{
			get { return this._modifiedField; }
		}

		public ModalWindowButtonClickEventArgs WindowEventArgs
		{
			get { return this._windowEventArgs; }
		}
	}
}
