/*
 * Lists five action kinds, numbered 0 through 4 in the order written.
 */
#region Namespaces

using System.Windows;

#endregion

namespace SourceCode.Workflow.WizardFramework.Controls
{
	public enum K2ActionType
	{
		Add, Copy, Delete, Load, Update
	}
}
