/*
 * Delegate signature for handlers given a mouse button event and the FieldPartVisual it concerns.
 */
#region Namespaces

using System.Windows;
using System.Data.SqlClient;
using System.Windows.Controls;

#endregion

namespace SourceCode.Workflow.WizardFramework.Controls
{
	public delegate void AddingContextMenuItemsHandler(object sender, System.Windows.Input.MouseButtonEventArgs e, FieldPartVisual fpv);

}
