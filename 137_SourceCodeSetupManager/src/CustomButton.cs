/*
 * Holds the caption, dialog result and optional click action for one dialog button.
 */
using System;
using System.Windows.Forms;

namespace SourceCode.SetupManager
{
	public class CustomButton
	{
		public string Text;

		public Action ButtonAction;

		public DialogResult Result;

		public CustomButton(string text, DialogResult result, Action buttonAction = null)
		{
			Text = text;
			Result = result;
			ButtonAction = buttonAction;
		}
	}
}
