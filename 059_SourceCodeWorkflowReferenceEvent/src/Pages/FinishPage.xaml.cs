/*
 * Closing wizard page for a reference event; its constructor just loads the layout and hands the
 * event to the base page.
 */
using System.Windows;
using System.Windows.Controls;
using SourceCode.Workflow.Authoring;
using SourceCode.Workflow.WizardFramework;

namespace SourceCode.Workflow.ReferenceEvent.Pages
{
	public partial class FinishPage : WizardPage
	{
		public FinishPage(ReferenceEvent theEvent) : base(theEvent)
		{
			InitializeComponent();
		}
	}
}
