/*
 * Declares two internal dialog outcomes, OK and Cancel, for reference-event pages.
 */
namespace SourceCode.Workflow.ReferenceEvent
{
	internal enum DialogResult { OK, Cancel = 1 }
}
