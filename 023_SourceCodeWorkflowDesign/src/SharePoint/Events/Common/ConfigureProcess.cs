/*
 * Adds the process-level XML fields that the SharePoint events wizard needs to a workflow process.
 * AddProcessXmlFields reads the EventDetails sample XML and its schema from embedded resources and
 * creates an EventDetails process field from them. It then asks DefaultField to create the
 * SPEventsField XML field once, and once more for every entry in the wizard's SharePointEvents.
 */
using SourceCode.Workflow.Design.VisualObjects;
using SourceCode.Workflow.Authoring;
using SourceCode.Workflow.Design.SharePoint.ProcessFields;
using SourceCode.Workflow.Design.SharePoint.SmartObjects.Common;
using SourceCode.Workflow.Design.SharePoint.SmartObjects;

namespace SourceCode.Workflow.Design.SharePoint.Events.Common
{
    public class ConfigureProcess
    {
        public ConfigureProcess()
        {
        }

        public void AddProcessXmlFields(Process currentProcess, EventsPropertyWizardDefinition wizardDefinition)
        {

			string eventDetailsXml = Shared.GetResourceString("SourceCode.Workflow.Design.SharePoint.Events.Resources.Schemas.EventDetails.xml");
			string eventDetailsSchemaXml = Shared.GetResourceString("SourceCode.Workflow.Design.SharePoint.Events.Resources.Schemas.EventDetailsSchema.xml");
			StaticClass.CreateProcessField(currentProcess, "EventDetails", "", "", eventDetailsXml, eventDetailsSchemaXml);

			DefaultField.CreateXMLField(currentProcess, "SPEventsField");

			foreach (SPEventItem item in wizardDefinition.SharePointEvents)
			{
				DefaultField.CreateXMLField(currentProcess, "SPEventsField");
			}
        }
    }
}
