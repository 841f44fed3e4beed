/*
 * Builds the user-task (client) events, set-folio events and email events that a generated
 * workflow activity holds, and clears filter settings on SmartWizard configurations.
 * AddClientEvent drives a user task: it creates the event, points the form parameter at a
 * SmartObject method, numbers the event, configures its notification mail, appends it, then adds
 * actions, outcomes and destinations. New children, smart fields, inputs and actions get an
 * internalId equal to their collection's count plus one, so they are appended one at a time. Mail
 * subjects and bodies are expanded into smart fields by ReplaceMailPlaceHolders; the From field
 * points at the "FromAddress" entry in _externalReferences.
 */
using SourceCode.Categories.Client;
using SourceCode.Forms.Management;
using SourceCode.Hosting.Client.BaseAPI;
using SourceCode.HostClientAPI;
using SourceCode.SmartObjects.Management;
using SourceCode.WebDesigner.Framework.ObjectModel.Workflow;
using SourceCode.WebDesigner.Framework.ObjectModel.Workflow.ConfiguredSmartFields;
using SourceCode.WebDesigner.Framework.ObjectModel.Workflow.Process.K2Process;
using SourceCode.WebDesigner.Framework.ObjectModel.Workflow.Process.K2Process.Events.Client;
using SourceCode.WebDesigner.Framework.ObjectModel.Workflow.Process.K2Process.Events.SmartWizard;
using SourceCode.WebDesigner.Framework.ObjectModel.Workflow.Process.K2Process.SectionLayout;
using System;
using System.Linq;

namespace SourceCode.SmartObjects.Services.AppWizard.Workflow
{
    public partial class WorkflowGeneration
    {
        /// <summary>
        /// Adds a SmartObject field to the form's second parameter (index 1). The field calls the
        /// SmartObject method named in the event's form details and returns the property of the
        /// first output mapping. The configuration is assumed to be a ClientEventConfiguration
        /// whose form is a CustomForm.
        /// </summary>
        private void SetClientEventURL(ClientEvent ClientEvent, ProcessDefinitions.Event Event)
        {
            CustomForm Form = ((ClientEvent.configuration as ClientEventConfiguration).formConfiguration as CustomForm);

            SourceCode.SmartObjects.Client.SmartObject NewSO = GetSmartObject(Event.FormDetails.SmODetails.GUID);
            SmartObjectField SOFieldMethod = ModelFactory.CreateObject<SmartObjectField>(ModelFactory.ModelObjects.SmartObjectSmartField);
            SOFieldMethod.externalReference = GetSmartObjectERD(NewSO, "", null);
            SOFieldMethod.methodReference = GetSmartObjectMethodERD(NewSO, Event.FormDetails.SmODetails.MethodName, null);
            // Only the first output mapping is read, so outputMappings must hold at least one
            // entry.
            SOFieldMethod.propertyReference = GetSmartObjectMethodFieldERD(NewSO, Event.FormDetails.SmODetails.MethodName, Event.FormDetails.SmODetails.outputMappings[0].SmOPropertyName, ExternalReferenceFieldType.Return);
            // The nested method object gets the same method and return-property references as the
            // field itself.
            SOFieldMethod.method.externalReference = SOFieldMethod.methodReference;
            SOFieldMethod.method.returnProperty.externalReference = SOFieldMethod.propertyReference;
            foreach (ProcessDefinitions.InputMapping im in Event.FormDetails.SmODetails.inputMappings)
            {
                SmartObjectFieldProperty Input = new SmartObjectFieldProperty()
                {
                    externalReference = GetSmartObjectMethodFieldERD(NewSO, Event.FormDetails.SmODetails.MethodName, im.SmOPropertyName, ExternalReferenceFieldType.Input)
                };
                // Inputs are numbered in order, so an input added after two others gets internalId
                // 3.
                Input.internalId = SOFieldMethod.method.inputProperties.Count + 1;
                // Only inputs typed "Text" receive a value; inputs of any other type are added
                // with no smart fields.
                if (im.InputValue.Type == "Text") {
                    String TextValue;
                    // For the events named "First Review" and "Second Review", the mapping's own
                    // value is replaced by the approval form GUID from the process configuration.
                    switch (Event.Name)
                    {
                        case "First Review":
                            TextValue = _processConfig.ApprovalConfig["ApprovalFormGUID1"];
                            break;
                        case "Second Review":
                            TextValue = _processConfig.ApprovalConfig["ApprovalFormGUID2"];
                            break;
                        default:
                            TextValue = im.InputValue.Value;
                            break;
                    }
                    TextField InputText = ModelFactory.CreateObject<TextField>(ModelFactory.ModelObjects.Text, TextValue);
                    InputText.internalId = Input.value.smartFields.Count + 1;
                    Input.value.smartFields.Add(InputText);
                }
                SOFieldMethod.method.inputProperties.Add(Input);
            }

            Form.parameters[1].value.smartFields.Add(SOFieldMethod);
        }

        /// <summary>
        /// The order matters: the event's internalId must be set before AddActionsOutcomes, because
        /// each outcome's linkedActionReference embeds that id.
        /// </summary>
        private void AddClientEvent(Activity WorkingActivity, ProcessDefinitions.Event Event, ProcessDefinitions.Process MainProcess)
        {
            ClientEvent ClientEvent = ModelFactory.CreateEvent<ClientEvent>(ModelFactory.ModelEventObjects.ClientEvent, Event);

            SetClientEventURL(ClientEvent, Event);

            UpdateExternalReferences(ClientEvent);

            // The id is taken before the event is appended, so an activity with two children gives
            // this event internalId 3, matching its position once added.
            ClientEvent.internalId = WorkingActivity.children.Count() + 1;

            AddClientEventTaskNotification(ClientEvent, Event, MainProcess);

            WorkingActivity.children.Add(ClientEvent);
            AddActionsOutcomes(WorkingActivity, ClientEvent, Event);
            // Marks the activity as a user-task step in the designer.
            WorkingActivity.ui.icon = "userTaskStep";

            AddDestinations(ClientEvent, Event, MainProcess);
        }

        /// <summary>
        /// Enables notification and smart actions, turns off the standard template, and fills From,
        /// subject and body from the event's mail details.
        /// </summary>
        private void AddClientEventTaskNotification(ClientEvent WorkingEvent, ProcessDefinitions.Event Event, ProcessDefinitions.Process MainProcess)
        {
            ClientEventConfiguration Configuration = (ClientEventConfiguration)WorkingEvent.configuration;
            Configuration.sendNotification = true;
            Configuration.isSmartActionsEnabled = true;
            Configuration.emailConfiguration.body.richText = true;

            Configuration.useStandardTemplate = false;
            EnvironmentField From = ModelFactory.CreateObject<EnvironmentField>(ModelFactory.ModelObjects.FromAddressContextField);
            From.internalId = Configuration.emailConfiguration.from.smartFields.Count() + 1;
            // Builds a reference path to an external reference definition; the "FromAddress" key
            // must already be present in _externalReferences.
            From.environmentFieldReference = "root.externalReferenceDefinitions[{\"internalId\":" + _externalReferences["FromAddress"] + "}]";
            Configuration.emailConfiguration.from.smartFields.Add(From);

            ReplaceMailPlaceHolders(Event.MailDetails.Subject, Configuration.emailConfiguration.subject.smartFields, MainProcess);

            string Mail;
            // The body template is read from an embedded resource named namespace +
            // ".MailTemplates." + template name + ".txt"; if no such resource exists, the stream
            // is null and the StreamReader constructor throws.
            using (System.IO.Stream s = GetType().Assembly.GetManifestResourceStream(Constants.AssemblyNamespace + ".MailTemplates." + Event.MailDetails.Body.Template + ".txt"))
                using (System.IO.StreamReader r = new System.IO.StreamReader(s))
                    Mail = r.ReadToEnd();
            ReplaceMailPlaceHolders(Mail, Configuration.emailConfiguration.body.smartFields, MainProcess);
        }

        /// <summary>
        /// For each outcome, adds an action to the client event and an outcome on the activity that
        /// shares the action's internalId.
        /// </summary>
        private void AddActionsOutcomes(Activity WorkingActivity, ClientEvent WorkingClientEvent, ProcessDefinitions.Event Event)
        {
            ClientEventConfiguration Configuration = (ClientEventConfiguration)WorkingClientEvent.configuration;

            foreach (ProcessDefinitions.Outcome ActionOutcome in Event.outcomes)
            {
                ClientEventConfigurationAction Action = ModelFactory.CreateObject<ClientEventConfigurationAction>(ModelFactory.ModelObjects.Action, ActionOutcome);
                Action.internalId = Configuration.actions.Count + 1;
                Configuration.actions.Add(Action);

                Outcome Outcome = ModelFactory.CreateObject<Outcome>(ModelFactory.ModelObjects.Outcome);
                Outcome.internalId = Action.internalId;
                Outcome.title = ActionOutcome.Name;
                Outcome.originalTitle = ActionOutcome.Name;
                // For example, activity 4, event 2 and action 1 give
                // root.nodes[{"internalId":4}].children[{"internalId":2}].configuration.actions[{"internalId":1}].
                Outcome.linkedActionReference = "root.nodes[{\"internalId\":" + WorkingActivity.internalId + "}].children[{\"internalId\":" + WorkingClientEvent.internalId + "}].configuration.actions[{\"internalId\":" + Action.internalId + "}]";
                WorkingActivity.configuration.outcomes.Add(Outcome);
            }
        }

        /// <summary>
        /// Creates a set-folio event from the event definition and appends it as the activity's
        /// next child.
        /// </summary>
        private void AddSetFolioEvent(Activity WorkingActivity, ProcessDefinitions.Event Event)
        {
            SourceCode.WebDesigner.Framework.ObjectModel.Workflow.Process.K2Process.Events.SetFolio.SetFolio SetFolio = ModelFactory.CreateEvent<SourceCode.WebDesigner.Framework.ObjectModel.Workflow.Process.K2Process.Events.SetFolio.SetFolio>(ModelFactory.ModelEventObjects.SetFolioEvent, Event);
            SetFolio.internalId = WorkingActivity.children.Count + 1;
            WorkingActivity.children.Add(SetFolio);
        }

        /// <summary>
        /// Unlike the client and set-folio events, the email event is created without the event
        /// definition, so its name and title are set here afterwards.
        /// </summary>
        private void AddEmailEvent(Activity WorkingActivity, ProcessDefinitions.Event Event, ProcessDefinitions.Process MainProcess) 
        {
            SourceCode.WebDesigner.Framework.ObjectModel.Workflow.Process.K2Process.Events.Email.EmailEvent EmailEvent = ModelFactory.CreateEvent<SourceCode.WebDesigner.Framework.ObjectModel.Workflow.Process.K2Process.Events.Email.EmailEvent>(ModelFactory.ModelEventObjects.MailEvent);
            SourceCode.WebDesigner.Framework.ObjectModel.Workflow.Process.K2Process.Events.Email.EmailConfiguration Configuration = (EmailEvent.configuration) as SourceCode.WebDesigner.Framework.ObjectModel.Workflow.Process.K2Process.Events.Email.EmailConfiguration;
            // If the configuration is not an EmailConfiguration, the sender, recipients, subject
            // and body are skipped, but the event is still named and appended.
            if (Configuration != null)
            {
                EnvironmentField From = ModelFactory.CreateObject<EnvironmentField>(ModelFactory.ModelObjects.FromAddressContextField);
                From.internalId = Configuration.from.smartFields.Count() + 1;
                From.environmentFieldReference = "root.externalReferenceDefinitions[{\"internalId\":" + _externalReferences["FromAddress"] + "}]";
                Configuration.from.smartFields.Add(From);

                // Each recipient in the mail details is added to the configuration by
                // AddEmailRecipient.
                foreach (ProcessDefinitions.Recipient r in Event.MailDetails.recipients)
                {
                    AddEmailRecipient(r, Configuration);
                }

                ReplaceMailPlaceHolders(Event.MailDetails.Subject, Configuration.subject.smartFields, MainProcess);

                string Mail;
                using (System.IO.Stream s = GetType().Assembly.GetManifestResourceStream(SourceCode.SmartObjects.Services.AppWizard.Constants.AssemblyNamespace + ".MailTemplates." + Event.MailDetails.Body.Template + ".txt"))
                    using (System.IO.StreamReader r = new System.IO.StreamReader(s))
                        Mail = r.ReadToEnd();
                // The body is marked as rich text before the template's placeholders are expanded
                // into body smart fields.
                Configuration.body.richText = true;
                ReplaceMailPlaceHolders(Mail, Configuration.body.smartFields, MainProcess);
            }

            // The system name drops spaces, so "Notify Originator" becomes "NotifyOriginator",
            // while the title keeps the original text.
            EmailEvent.systemName = Event.Name.Replace(" ", "");
            EmailEvent.title = Event.Name;

            EmailEvent.internalId = WorkingActivity.children.Count() + 1;
            WorkingActivity.children.Add(EmailEvent);
        }

        /// <summary>
        /// Nulls the filter value and list options of the named control, leaving the control's
        /// other settings unchanged.
        /// </summary>
        private void ClearControlFilterFields(SmartWizardConfiguration SmartWizConfig, String ControlName)
        {
            SmartWizConfig.controlValues[ControlName].filterValue = null;
            SmartWizConfig.controlValues[ControlName].listOptions = null;
        }

        /// <summary>
        /// Clears the filter settings on every control in the configuration by passing each key to
        /// ClearControlFilterFields.
        /// </summary>
        private void ClearFilterFields(SmartWizardConfiguration SmartWizConfig)
        {
            foreach (var control in SmartWizConfig.controlValues)
                ClearControlFilterFields(SmartWizConfig, control.Key);
        }
    }
}
