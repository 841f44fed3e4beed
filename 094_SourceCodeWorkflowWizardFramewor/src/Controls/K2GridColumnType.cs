/*
 * Lists two column kinds, with Label as 0 and K2TextBox as 1.
 */
#region Namespaces

using System.Windows.Controls;

#endregion

namespace SourceCode.Workflow.WizardFramework.Controls
{
	public enum K2GridColumnType
	{
		Label, K2TextBox
	}
}
