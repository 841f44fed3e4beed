/*
 * Internal sort state; None is 0, which makes it the enum's default value.
 */
#region NameSpaces...

using System.Windows;
using System.Windows.Controls;

#endregion

namespace SourceCode.Workflow.WizardFramework.Controls
{
	internal enum K2GridOrders
	{
		None = 0, Ascending = 1, Descending = 2
	}
}
