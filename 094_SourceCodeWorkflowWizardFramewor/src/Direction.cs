/*
 * Lists two directions, with Backward taking the value 1 after Forward's 0.
 */
#region Namespaces

using System.Windows;

#endregion

namespace SourceCode.Workflow.WizardFramework
{
	public enum Direction
	{
		Forward = 0, Backward
	}
}
