/*
 * Void delegate signature that passes the sender and a single K2FieldPart to each subscriber.
 */
#region Namespaces

using System.Windows;
using SourceCode.Workflow.Authoring;

#endregion

namespace SourceCode.Workflow.WizardFramework.Controls
{
	public delegate void FieldPartAddedHandler(object sender, SourceCode.Workflow.Authoring.K2FieldPart part);
}
