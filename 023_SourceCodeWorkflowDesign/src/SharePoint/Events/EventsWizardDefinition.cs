/*
 * Declares the SharePoint events wizard with the SharePoint events image; the second constructor
 * passes the registered wizard element to the base class.
 */
using SourceCode.Framework;
using SourceCode.Framework.Design;

namespace SourceCode.Workflow.Design.SharePoint.Events
{
	[K2Image(typeof(SharePointEventsWizardImage))]
	public class EventsWizardDefinition : WizardDefinition
	{
		public EventsWizardDefinition()
		{
		}

		public EventsWizardDefinition(SourceCode.Configuration.WizardElement registeredWizard)
			: base(registeredWizard)
		{
		}
	}
}
