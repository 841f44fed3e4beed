/*
 * Delegate taking a sender and a K2FieldPart, and returning a bool to whoever invokes it.
 */
#region Namespaces

using System.Windows;

using SourceCode.Workflow.Authoring;

#endregion

namespace SourceCode.Workflow.WizardFramework.Controls
{
	public delegate bool AddingPartHandler(object sender, SourceCode.Workflow.Authoring.K2FieldPart part);

}
