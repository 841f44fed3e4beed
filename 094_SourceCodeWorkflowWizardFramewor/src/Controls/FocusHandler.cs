/*
 * Void delegate signature whose only argument is the sender object.
 */
#region Namespaces

using System.Windows;
using System.Data.SqlClient;

#endregion

namespace SourceCode.Workflow.WizardFramework.Controls
{
	public delegate void FocusHandler(object sender);
}
