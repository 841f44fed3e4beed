/*
 * Delegate taking an array of K2FieldPart and returning an array of the same type.
 */
#region Namespaces

using System.Windows;

#endregion

namespace SourceCode.Workflow.WizardFramework.Controls
{
	public delegate SourceCode.Workflow.Authoring.K2FieldPart[] FieldPartsPastedHandler(object sender, SourceCode.Workflow.Authoring.K2FieldPart[] parts);
}
