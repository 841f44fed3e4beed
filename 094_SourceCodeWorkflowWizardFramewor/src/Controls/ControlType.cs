/*
 * Enumerates control kinds with fixed numeric values from 0 to 5.
 */
#region Namespaces

using System.Windows;

#endregion

namespace SourceCode.Workflow.WizardFramework.Controls
{
	public enum ControlType
	{
		TextBlock = 0,
		CheckBox = 1,
		ReadOnlyCheckBox = 2,
		FieldPartRenderer = 3,
		Label = 4,
		DataFieldComboBox = 5,
		/// <summary>
		/// Text shares value 0 with TextBlock, so the two compare equal.
		/// </summary>
		Text = TextBlock
	}
}
