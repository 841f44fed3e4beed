/*
 * Converts a client event configuration from the web designer model into a UserTaskEventItem for
 * workflow authoring, and converts such an item back into a configuration. Deploy builds the item
 * in steps: instruction, actions, optional notification, due date, and form URL with its
 * parameters. It also records extra data in the shapes view under model internal ids, such as the
 * form integration type and each parameter's custom title. Load reads those records back through
 * the view, so the form kind, titles and ids come from what Deploy stored. Serial-number
 * parameters are written as a placeholder text value and turned back into a serial-number field
 * part on load.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SourceCode.Workflow.Authoring;
using SourceCode.Workflow.Design;
using SourceCode.Workflow.Design.Shapes;
using SourceCode.WebDesigner.Framework.ObjectModel.Core;
using SourceCode.WebDesigner.Framework.ObjectModel.Core.Collections;
using SourceCode.WebDesigner.Framework.ObjectModel.Workflow.Process.K2Process;
using SourceCode.WebDesigner.Framework.ObjectModel.Workflow.Process.K2Process.Events.Client;
using ClientEventParameter = SourceCode.WebDesigner.Framework.ObjectModel.Workflow.Process.K2Process.Events.Client.FormParameter;
using ClientEventAction = SourceCode.WebDesigner.Framework.ObjectModel.Workflow.Process.K2Process.Events.Client.ClientEventConfigurationAction;
using K2Field = SourceCode.Workflow.Authoring.K2Field;
using K2FieldPart = SourceCode.Workflow.Authoring.K2FieldPart;
using Component = SourceCode.WebDesigner.Framework.ObjectModel.Core.Model.Component;
using ModelExpression = SourceCode.WebDesigner.Framework.ObjectModel.Core.ConfiguredSmartFields.Expression;
using ConfiguredSmartField = SourceCode.WebDesigner.Framework.ObjectModel.Core.ConfiguredSmartFields.ConfiguredSmartField;
using TextField = SourceCode.WebDesigner.Framework.ObjectModel.Workflow.ConfiguredSmartFields.TextField;
using Email = SourceCode.WebDesigner.Deployment.K2Process.Events.Email;
using SourceCode.WebDesigner.Deployment.K2Process.Events.Email;

namespace SourceCode.WebDesigner.Deployment.K2Process.Events.Client
{
    /// <summary>
    /// Handler for the client event item shape; the deploy half and the load half mirror each other
    /// field by field, so a change to how one value is written usually needs the matching change in
    /// the Load methods below.
    /// </summary>
    public class ClientEventItemHandler : HandlerBase
    {
        #region Constructors

        public ClientEventItemHandler()
        { }

        public ClientEventItemHandler(Framework.ObjectModel.Core.ComponentController controller)
            : base(controller)
        { }

        public ClientEventItemHandler(Framework.ObjectModel.Core.ComponentController controller, ShapesView view, ProcessView processView)
            : base(controller, view, processView)
        { }

        #endregion

        public override T Deploy<T>(Object modelObject)
        {
            // The `as` cast yields null for any other model type, which the overload below rejects
            // with ArgumentNullException; the (T) cast throws InvalidCastException if T cannot
            // hold a UserTaskEventItem.
            return (T) Deploy(Controller, modelObject as ClientEventConfiguration);
        }

        /// <summary>
        /// Builds a new UserTaskEventItem from the configuration and returns it as object; besides
        /// the returned item it adds actions to the parent user event held in the session and
        /// registers shape view items.
        /// </summary>
        public Object Deploy(Framework.ObjectModel.Core.ComponentController controller, ClientEventConfiguration modelClientEventConfiguration)
        {
            if (controller == null)
                throw new ArgumentNullException("controller");

            if (modelClientEventConfiguration == null)
                throw new ArgumentNullException("modelClientEventConfiguration");

            var userTaskEventItem = new UserTaskEventItem();

            SetInstructionField(userTaskEventItem, modelClientEventConfiguration);

            // Actions are not put on the new item; they go to the user event looked up in the
            // session by the configuration's internal id, which is why LoadActions reads them from
            // the item's Parent.
            SetActions(modelClientEventConfiguration);

            // Notification settings are copied only when the flag is set; otherwise the item keeps
            // its default notification state.
            if (modelClientEventConfiguration.sendNotification)
                SetNotificationsOnClientEventItem(userTaskEventItem, modelClientEventConfiguration);

            // Runs before the form switch; it and the switch touch separate properties, so their
            // order does not matter for the result.
            SetDueDate(userTaskEventItem, modelClientEventConfiguration);

            // Chosen here and stored on the shape view item further down, so that
            // LoadTaskFormConfiguration can rebuild the same form kind; the authoring item itself
            // does not carry it.
            FormIntegrationTypes formIntegrationType;
            // Picks the form kind from the form configuration's component id. Three cases read a
            // URL and parameters through SetInternetUrl, which throws ArgumentNullException if the
            // configuration is not a CustomForm; the SharePoint case sets no URL, and any other id
            // falls back to Task.
            switch (modelClientEventConfiguration.formConfiguration.componentId)
            {
                case (int)Framework.ObjectModel.Core.Deployment.LookupTypes.ClientEventCustomForm:
                    SetInternetUrl(userTaskEventItem, modelClientEventConfiguration.formConfiguration as CustomForm);
                    formIntegrationType = FormIntegrationTypes.Custom;
                    break;

                // Component id 30030 is matched as a literal and maps to the Basic form
                // integration type.
                case 30030:
                    SetInternetUrl(userTaskEventItem, modelClientEventConfiguration.formConfiguration as CustomForm);
                    formIntegrationType = FormIntegrationTypes.Basic;
                    break;

                case (int)Framework.ObjectModel.Core.Deployment.LookupTypes.ClientEventSmartForm:
                    formIntegrationType = FormIntegrationTypes.SmartForm;
                    SetInternetUrl(userTaskEventItem, modelClientEventConfiguration.formConfiguration as CustomForm);
                    break;

                case (int)Framework.ObjectModel.Core.Deployment.LookupTypes.ClientEventSharePointForm:
                    formIntegrationType = FormIntegrationTypes.SharePoint;
                    break;

                default:
                    formIntegrationType = FormIntegrationTypes.Task;
                    break;
            }

            // Without a shapes view the item is still built, but the form integration type is not
            // recorded and Load will treat the form as Task.
            if (ShapesView != null)
            {
                // Registers the item under the configuration's internal id; the returned view item
                // may be null, in which case no extra data is attached.
                var viewItem = ShapesView.AddShapeViewItem("ClientEventItem", userTaskEventItem, modelClientEventConfiguration.internalId);

                if (viewItem != null)
                {
                    viewItem.ShapeEventItemData = new ShapeClientEventItem
                    {
                        FormIntegrationType = formIntegrationType
                    };
                }
            }

            return userTaskEventItem;
        }

        /// <summary>
        /// Converts the instruction expression into a K2Field; a null instruction leaves
        /// InstructionField untouched rather than clearing it.
        /// </summary>
        internal void SetInstructionField(UserTaskEventItem userTaskEventItem, ClientEventConfiguration modelClientEventConfiguration)
        {
            if (userTaskEventItem == null)
                throw new ArgumentNullException("userTaskEventItem");

            if (modelClientEventConfiguration == null)
                throw new ArgumentNullException("modelClientEventConfiguration");

            if (modelClientEventConfiguration.instruction != null)
                userTaskEventItem.InstructionField = CreateAuthoringModel<K2Field>(modelClientEventConfiguration.instruction);
        }

        /// <summary>
        /// Sets one of three due-date shapes: none, a fixed date, or a relative span of days,
        /// hours, minutes and seconds. DueDateDateSpecified tells which of the last two applies.
        /// </summary>
        internal void SetDueDate(UserTaskEventItem item, ClientEventConfiguration config)
        {
            if (item == null)
                throw new ArgumentNullException("item");

            if (config == null)
                throw new ArgumentNullException("config");

            // A missing timeline and an explicit "no deadline" are treated the same way.
            if (config.timeLine == null || config.timeLine.noDeadline)
            {
                item.DueDateSpecified = false;
                return;
            }

            item.DueDateSpecified = true;
            var deadline = config.timeLine;

            // A fixed date wins over a relative span, even when timeChecked is also set.
            if (deadline.dateChecked)
            {
                item.DueDate = CreateAuthoringModel<K2Field>(deadline.specificDate);
                item.DueDateDateSpecified = true;
                return;
            }

            // Each span part is converted only when its expression holds smart fields. For
            // example, days with one smart field and hours, minutes and seconds empty sets only
            // DueDateDays and leaves the other three unset.
            if (deadline.timeChecked)
            {
                if (deadline.expressDays.smartFields.Count > 0)
                    item.DueDateDays = CreateAuthoringModel<K2Field>(deadline.expressDays);

                if (deadline.expressHours.smartFields.Count > 0)
                    item.DueDateHours = CreateAuthoringModel<K2Field>(deadline.expressHours);

                if (deadline.expressMinutes.smartFields.Count > 0)
                    item.DueDateMinutes = CreateAuthoringModel<K2Field>(deadline.expressMinutes);

                if (deadline.expressSeconds.smartFields.Count > 0)
                    item.DueDateSeconds = CreateAuthoringModel<K2Field>(deadline.expressSeconds);

                item.DueDateDateSpecified = false;
                return;
            }

            // Neither a date nor a time option is checked, so the DueDateSpecified set to true
            // above is turned back off.
            item.DueDateSpecified = false;
        }

        /// <summary>
        /// Parameter keys recognised as serial number; BuildParameterMappingsToModel matches these
        /// three names ignoring case.
        /// </summary>
        private const string sn = "SN";
        private const string serialNo = "SerialNo";
        private const string serialNumber = "Serial Number";
        /// <summary>
        /// Placeholder text written as a parameter value in place of a serial-number field; on
        /// load, a value with exactly this text under one of the serial-number keys becomes a
        /// SerialNoFieldPart again.
        /// </summary>
        private const string serialNoValueTypePart = "{SERIALNO}";
        /// <summary>
        /// A parameter whose name is "_state" and whose value is "(Base State)", both compared
        /// without case, is skipped entirely by AddParameterPart.
        /// </summary>
        private const string baseStateValue = "(Base State)";
        private const string baseStateName = "_state";

        /// <summary>
        /// Converts each model action and appends it to the parent user event rather than to the
        /// item.
        /// </summary>
        private void SetActions(ClientEventConfiguration modelClientEventConfiguration)
        {
            if (modelClientEventConfiguration == null)
                throw new ArgumentNullException("modelClientEventConfiguration");

            foreach (var action in modelClientEventConfiguration.actions)
            {
                EventAction authoringModelAction = CreateAuthoringModel<EventAction>(action);
                // Actions that convert to null are dropped without error.
                if (authoringModelAction == null) continue;
                // The session dictionary is indexed directly, so a missing internal id throws
                // KeyNotFoundException; a stored null entry only skips the add.
                var userEvent = Controller.SessionVariable<Dictionary<int, UserTaskEvent>>(ClientEventHandler.userEventLookup)[modelClientEventConfiguration.internalId];
                if (userEvent != null)
                    userEvent.Actions.Add(authoringModelAction);
            }
        }

        /// <summary>
        /// Sets the task URL from the form's url expression, then adds the form's parameters only
        /// when that URL has parts and non-blank text, so an empty URL deploys with no parameters.
        /// </summary>
        private void SetInternetUrl(UserTaskEventItem userTaskEventItem, CustomForm modelCustomForm)
        {
            if (userTaskEventItem == null)
                throw new ArgumentNullException("userTaskEventItem");

            if (modelCustomForm == null)
                throw new ArgumentNullException("modelCustomForm");

            userTaskEventItem.TaskUrlBase = CreateAuthoringModel<K2Field>(modelCustomForm.url);

            // Parameters
            if ((userTaskEventItem.TaskUrlBase.Parts.Count == 0) || string.IsNullOrWhiteSpace(userTaskEventItem.TaskUrlBase.Text))
                return;

            SetParameters(modelCustomForm, userTaskEventItem, modelCustomForm.componentId);
        }

        /// <summary>
        /// Walks the parameters in order; each becomes one mapping appended to the item, so the
        /// deployed order follows the model list.
        /// </summary>
        private void SetParameters(CustomForm modelCustomForm, UserTaskEventItem userTaskEventItem, int formConfigurationComponentId)
        {
            if (modelCustomForm.parameters.Count > 0)
            {
                foreach (var item in modelCustomForm.parameters)
                {
                    AddParameterPart(item, userTaskEventItem, formConfigurationComponentId);
                }
            }
        }

        /// <summary>
        /// Turns one model form parameter into a UserTaskEventParameterMapping and registers three
        /// shape view items for it, keyed by the parameter's and its value's internal ids, which
        /// the load path uses to restore those ids and the custom title.
        /// </summary>
        private void AddParameterPart(Framework.ObjectModel.Workflow.Process.K2Process.Events.Client.FormParameter modelFormParameter, UserTaskEventItem userTaskEventItem, int formConfigurationComponentId)
        {
            // A name with no smart fields is rejected; this also guarantees that smartFields[0],
            // read for the custom title below, exists.
            if (modelFormParameter.name.smartFields.Count == 0)
                throw new Exception(Resources.UserTask_FormsParameter_NoNameError);

            K2Field parameterNameSmartField = CreateAuthoringModel<K2Field>(modelFormParameter.name);
            K2Field parameterValueSmartField = CreateAuthoringModel<K2Field>(modelFormParameter.value);

            var userTaskEventParamerterMapping = new UserTaskEventParameterMapping(userTaskEventItem);

            // The base-state parameter is dropped before anything is registered or added to the
            // item.
            if (parameterNameSmartField.Text.Equals(baseStateName, StringComparison.CurrentCultureIgnoreCase) && parameterValueSmartField.Text.Equals(baseStateValue, StringComparison.CurrentCultureIgnoreCase))
                return;

            // Copies the field's display text into Value before the key and value are chosen.
            parameterValueSmartField.Value = parameterValueSmartField.Text;


            // A value holding a SerialNoFieldPart is replaced by the placeholder text. The key is
            // "SerialNo" for SmartForm forms, "SerialNo" for custom forms only when the name is
            // already "SerialNo", and "SN" otherwise. For example, on a custom form with name
            // "Id", the key becomes "SN".
            if (parameterValueSmartField.Parts.Count > 0)
            {
                if (parameterValueSmartField.Parts.Cast<K2FieldPart>().Any(x => x is SerialNoFieldPart))
                {
                    if (formConfigurationComponentId == (int)Framework.ObjectModel.Core.Deployment.LookupTypes.ClientEventSmartForm)
                    {
                        userTaskEventParamerterMapping.Key = serialNo;
                    }
                    else if (formConfigurationComponentId == (int)Framework.ObjectModel.Core.Deployment.LookupTypes.ClientEventCustomForm)
                    {
                        if (parameterNameSmartField.Text.Equals(serialNo, StringComparison.InvariantCultureIgnoreCase))
                        {
                            userTaskEventParamerterMapping.Key = serialNo;
                        }
                        else
                        {
                            userTaskEventParamerterMapping.Key = sn;
                        }
                    }
                    else
                    {
                        userTaskEventParamerterMapping.Key = sn;
                    }
                    userTaskEventParamerterMapping.Value = new K2Field(new ValueTypePart(serialNoValueTypePart));
                }
                else
                {
                    // Values without a serial-number part keep the typed name as key and the
                    // converted field as value.
                    userTaskEventParamerterMapping.Key = parameterNameSmartField.Text;
                    userTaskEventParamerterMapping.Value = parameterValueSmartField;
                }
            }
            else
            {
                userTaskEventParamerterMapping.Key = parameterNameSmartField.Text;
                userTaskEventParamerterMapping.Value = parameterValueSmartField;
            }

            parameterValueSmartField.Value = parameterValueSmartField.Text;

            // Same serial-number rule as above, with one more case: plain value-type parts whose
            // mapped shape view item is a SerialNumber smart field have their value rewritten to
            // the placeholder, while the key stays the typed name.
            if (parameterValueSmartField.Parts.Count > 0)
            {
                if (parameterValueSmartField.Parts.Cast<K2FieldPart>().Any(x => x is SerialNoFieldPart))
                {
                    if (formConfigurationComponentId == (int)Framework.ObjectModel.Core.Deployment.LookupTypes.ClientEventSmartForm)
                    {
                        userTaskEventParamerterMapping.Key = serialNo;
                    }
                    else if (formConfigurationComponentId == (int)Framework.ObjectModel.Core.Deployment.LookupTypes.ClientEventCustomForm)
                    {
                        if (parameterNameSmartField.Text.Equals(serialNo, StringComparison.InvariantCultureIgnoreCase))
                        {
                            userTaskEventParamerterMapping.Key = serialNo;
                        }
                        else
                        {
                            userTaskEventParamerterMapping.Key = sn;
                        }
                    }
                    else
                    {
                        userTaskEventParamerterMapping.Key = sn;
                    }

                    userTaskEventParamerterMapping.Value = new K2Field(new ValueTypePart(serialNoValueTypePart));
                }
                else
                {
                    if (parameterValueSmartField.Parts.Cast<K2FieldPart>().Any(x => x is ValueTypePart))
                    {

                        // Each value-type part is looked up in the shape view on its own; parts
                        // with no mapped item, or mapped to another smart field type, keep their
                        // value.
                        foreach (var valueTypePart in parameterValueSmartField.Parts.OfType<ValueTypePart>())
                        {
                            var mappedViewItem = GetMappedShapedViewItem(valueTypePart) as ShapeViewItem;
                            if (mappedViewItem != null && mappedViewItem.ShapeSmartFieldData?.SmartFieldType == SmartFieldTypes.SerialNumber)
                            {
                                valueTypePart.Value = serialNoValueTypePart;
                            }
                        }

                    }

                    userTaskEventParamerterMapping.Key = parameterNameSmartField.Text;
                    userTaskEventParamerterMapping.Value = parameterValueSmartField;
                }
            }
            else
            {
                userTaskEventParamerterMapping.Key = parameterNameSmartField.Text;
                userTaskEventParamerterMapping.Value = parameterValueSmartField;
            }

            // An empty display text is stored as a single empty value-type part, which
            // BuildParameterMappingsToModel recognises and loads as an empty expression.
            if (string.IsNullOrEmpty(parameterValueSmartField.Text))
            {
                userTaskEventParamerterMapping.Value = new K2Field(new ValueTypePart(""));
            }

            // The mapping is registered under the parameter's internal id and its value under the
            // value's internal id; BuildParameterMappingsToModel reads both ids back when
            // rebuilding the model parameter.
            ShapesView.AddShapeViewItem("ClientEventItem_FormParameterMapping", userTaskEventParamerterMapping, modelFormParameter.internalId);
            ShapesView.AddShapeViewItem("ClientEventItem_FormParameterMappingValue", userTaskEventParamerterMapping.Value, modelFormParameter.value.internalId);
            if (ShapesView != null)
            {
                // A further view item for the same mapping carries the custom title of the name's
                // first smart field, which the load path reads to restore the title.
                var viewItem = ShapesView.AddShapeViewItem("ShapeClientEventParameterMapping", userTaskEventParamerterMapping, modelFormParameter.internalId);

                if (viewItem != null)
                {
                    viewItem.ShapeEventItemData = new ShapeClientEventItem
                    {
                        ShapeClientEventParameterMapping = new ShapeClientEventParameterMapping(modelFormParameter.name.smartFields[0].customTitle)
                    };
                }
            }
            // The mapping is added to the item only after the checks above pass, so a skipped
            // base-state parameter leaves no mapping behind.
            userTaskEventItem.Parameters.Add(userTaskEventParamerterMapping);
        }

        /// <summary>
        /// Fills the item's notification message from the configuration's email settings; cc, bcc
        /// and attachments are converted by an EmailEventItemHandler sharing this handler's
        /// controller and views.
        /// </summary>
        internal void SetNotificationsOnClientEventItem(UserTaskEventItem userTaskEventItem, ClientEventConfiguration modelClientEventConfiguration)
        {
            if (userTaskEventItem == null)
                throw new ArgumentNullException("userTaskEventItem");

            if (modelClientEventConfiguration == null)
                throw new ArgumentNullException("modelClientEventConfiguration");

            userTaskEventItem.Notification = true;
            // A custom notification is used exactly when the standard template is not.
            userTaskEventItem.UseCustomNotification = !modelClientEventConfiguration.useStandardTemplate;
            userTaskEventItem.NotificationMessage.IsHTMLTemplate = true;

            var deploymentEmailEvent = new EmailEventItemHandler(Controller, ShapesView, ProcessView);

            userTaskEventItem.NotificationMessage.From = CreateAuthoringModel<K2Field>(modelClientEventConfiguration.emailConfiguration.from);

            // Empty cc, bcc and attachment lists are skipped, leaving those parts of the message
            // as they were.
            if (modelClientEventConfiguration.emailConfiguration.cc.Count > 0)
                deploymentEmailEvent.ConfigureDestinationPart(modelClientEventConfiguration.emailConfiguration.cc, userTaskEventItem.NotificationMessage.Cc, true,
                    true);

            if (modelClientEventConfiguration.emailConfiguration.bcc.Count > 0)
                deploymentEmailEvent.ConfigureDestinationPart(modelClientEventConfiguration.emailConfiguration.bcc, userTaskEventItem.NotificationMessage.Bcc,
                    true, true);

            if (modelClientEventConfiguration.emailConfiguration.attachments.Count > 0)
                userTaskEventItem.NotificationMessage.Attachments =
                    deploymentEmailEvent.CreateMailAttachmentK2Field(modelClientEventConfiguration.emailConfiguration.attachments);

            userTaskEventItem.NotificationMessage.Subject = CreateAuthoringModel<K2Field>(modelClientEventConfiguration.emailConfiguration.subject);

            // Sets the flag on the model body itself before conversion, so the model object passed
            // in is changed by this call.
            modelClientEventConfiguration.emailConfiguration.body.requiresVirtualization = true;
            userTaskEventItem.NotificationMessage.Body = CreateAuthoringModel<K2Field>(modelClientEventConfiguration.emailConfiguration.body);
        }

        /// <summary>
        /// Rebuilds a ClientEventConfiguration from a UserTaskEventItem; any other object yields
        /// null.
        /// </summary>
        protected override object Load(SourceCode.Framework.PersistableObject persistableObject)
        {
            var userItem = persistableObject as UserTaskEventItem;

            if (userItem != null)
            {
                var clientEventConfiguration = new ClientEventConfiguration();

                // Component id 30010 is assigned as a literal to every loaded configuration.
                clientEventConfiguration.componentId = 30010;

                // Defaults to all recipients; LoadRecipientsRuleState sets the final values.
                clientEventConfiguration.allRecipients = true;
                clientEventConfiguration.certainRecipients = false;

                LoadActions(userItem, clientEventConfiguration);

                LoadInstructions(userItem, clientEventConfiguration);

                LoadDueDate(userItem, clientEventConfiguration);

                LoadRecipientsRuleState(userItem, clientEventConfiguration);

                // Must run with the shapes view that Deploy filled, since the form type, parameter
                // ids and titles are read from it.
                LoadTaskFormConfiguration(userItem, clientEventConfiguration);

                LoadTaskNotifcations(userItem, clientEventConfiguration);

                return clientEventConfiguration;
            }

            return null;
        }

        /// <summary>
        /// Reverses SetNotificationsOnClientEventItem by turning the notification message into a
        /// mail proxy and copying its fields into the email configuration.
        /// </summary>
        internal void LoadTaskNotifcations(UserTaskEventItem userTaskEventItem, ClientEventConfiguration modelClientEventConfiguration)
        {
            if (userTaskEventItem == null)
                throw new ArgumentNullException("userTaskEventItem");

            if (modelClientEventConfiguration == null)
                throw new ArgumentNullException("modelClientEventConfiguration");

            modelClientEventConfiguration.sendNotification = userTaskEventItem.Notification;
            modelClientEventConfiguration.useStandardTemplate = !userTaskEventItem.UseCustomNotification;

            // No process view is passed to the email handler here, unlike the deploy path.
            var deploymentEmailEvent = new EmailEventItemHandler(Controller, ShapesView, null);
            var taskNotificationProxy = deploymentEmailEvent.PopulateMailProxy<TaskNotificationProxy>(EmailEventItemHandler.TransferToMailObject(userTaskEventItem.NotificationMessage));

            modelClientEventConfiguration.emailConfiguration.from = taskNotificationProxy.From;
            modelClientEventConfiguration.emailConfiguration.cc = taskNotificationProxy.Cc;
            modelClientEventConfiguration.emailConfiguration.bcc = taskNotificationProxy.Bcc;
            modelClientEventConfiguration.emailConfiguration.subject = taskNotificationProxy.Subject;
            modelClientEventConfiguration.emailConfiguration.body = taskNotificationProxy.Body;
            modelClientEventConfiguration.emailConfiguration.body.richText = taskNotificationProxy.Body.richText;
            // html is set as the inverse of richText, so exactly one of the two flags is true.
            modelClientEventConfiguration.emailConfiguration.body.html = !taskNotificationProxy.Body.richText;
            modelClientEventConfiguration.emailConfiguration.attachments = taskNotificationProxy.Attachments;
        }

        /// <summary>
        /// Reads actions from the parent UserTaskEvent, where SetActions put them; an item whose
        /// parent is not a UserTaskEvent, or has no actions, adds nothing.
        /// </summary>
        internal void LoadActions(UserTaskEventItem userTaskEventItem, ClientEventConfiguration modelClientEventConfiguration)
        {
            if (userTaskEventItem == null)
                throw new ArgumentNullException("userTaskEventItem");

            if (modelClientEventConfiguration == null)
                throw new ArgumentNullException("modelClientEventConfiguration");

            EventActionCollection eventActions = null;
            var userTask = userTaskEventItem.Parent as UserTaskEvent;
            if (userTask != null)
                eventActions = userTask.Actions;

            if (eventActions != null && eventActions.Count > 0)
            {
                foreach (EventAction eventAction in eventActions)
                {
                    var modelEventAction = CreateModelObject<ClientEventAction>(eventAction, ShapesView, ProcessView);
                    modelClientEventConfiguration.actions.Add(modelEventAction);
                }
            }
        }

        /// <summary>
        /// Restores the instruction, or creates a dynamic-off multi-line expression when the item
        /// has none, so the model always gets a non-null instruction.
        /// </summary>
        internal void LoadInstructions(UserTaskEventItem userTaskEventItem, ClientEventConfiguration modelClientEventConfiguration)
        {
            if (modelClientEventConfiguration == null)
                throw new ArgumentNullException("modelClientEventConfiguration");

            if (userTaskEventItem == null)
                throw new ArgumentNullException("userTaskEventItem");

            if (userTaskEventItem.InstructionField != null)
            {
                modelClientEventConfiguration.instruction = CreateModelObject<ModelExpression>(userTaskEventItem.InstructionField, ShapesView, ProcessView);
            }
            else
            {
                modelClientEventConfiguration.instruction = new ModelExpression {multiLine = true, isDynamic = false};
            }
        }

        /// <summary>
        /// Reverses SetDueDate. Without DueDateSpecified the deadline is marked noDeadline. With
        /// it, DueDateDateSpecified picks a fixed date; otherwise the relative span is loaded, and
        /// any missing part becomes an empty expression.
        /// </summary>
        internal void LoadDueDate(UserTaskEventItem item, ClientEventConfiguration config)
        {
            if (config == null)
                throw new ArgumentNullException("config");

            if (item == null)
                throw new ArgumentNullException("item");

            var deadline = new Deadline();
            bool timeLineChangedChecked = item.DueDateSpecified;
            deadline.noDeadline = !timeLineChangedChecked;

            if (timeLineChangedChecked)
            {
                if (item.DueDateDateSpecified)
                {
                    deadline.dateChecked = true;
                    deadline.specificDate = CreateModelObject<ModelExpression>(item.DueDate, ShapesView, ProcessView);
                }
                else
                {
                    deadline.timeChecked = true;
                    deadline.expressDays = item.DueDateDays == null ?
                        new ModelExpression() :
                        CreateModelObject<ModelExpression>(item.DueDateDays, ShapesView, ProcessView);

                    deadline.expressHours = item.DueDateHours == null ?
                        new ModelExpression() :
                        CreateModelObject<ModelExpression>(item.DueDateHours, ShapesView, ProcessView);

                    deadline.expressMinutes = item.DueDateMinutes == null ?
                        new ModelExpression() :
                        CreateModelObject<ModelExpression>(item.DueDateMinutes, ShapesView, ProcessView);

                    deadline.expressSeconds = item.DueDateSeconds == null ?
                        new ModelExpression() :
                        CreateModelObject<ModelExpression>(item.DueDateSeconds, ShapesView, ProcessView);
                }
            }

            config.timeLine = deadline;
        }

        /// <summary>
        /// Reports certain recipients only when the containing activity uses a
        /// ConditionalDestinationRule; any other rule, or no activity, leaves all recipients.
        /// </summary>
        internal void LoadRecipientsRuleState(UserTaskEventItem userTaskEventItem, ClientEventConfiguration modelClientEventConfiguration)
        {
            if (userTaskEventItem == null)
                throw new ArgumentNullException("userTaskEventItem");

            if (modelClientEventConfiguration == null)
                throw new ArgumentNullException("modelClientEventConfiguration");

            modelClientEventConfiguration.allRecipients = true;
            modelClientEventConfiguration.certainRecipients = false;

            var userTaskEvent = userTaskEventItem.Parent as UserTaskEvent;
            if (userTaskEvent != null)
            {
                var activity = userTaskEvent.Container as SourceCode.Workflow.Authoring.Activity;
                if (activity != null && activity.DestinationRule is ConditionalDestinationRule)
                {
                    modelClientEventConfiguration.allRecipients = false;
                    modelClientEventConfiguration.certainRecipients = true;
                }
            }
        }

        /// <summary>
        /// Rebuilds the form configuration using the form integration type recorded by Deploy,
        /// defaulting to Task when the shapes view has no such record.
        /// </summary>
        internal void LoadTaskFormConfiguration(UserTaskEventItem userTaskEventItem, ClientEventConfiguration modelClientEventConfiguration)
        {
            if (userTaskEventItem == null)
                throw new ArgumentNullException("userTaskEventItem");

            if (modelClientEventConfiguration == null)
                throw new ArgumentNullException("modelClientEventConfiguration");

            var formIntegrationType = FormIntegrationTypes.Task;

            var mappedViewItem = GetMappedViewItem<ShapeViewItem>();
            if (mappedViewItem != null && mappedViewItem.ShapeEventItemData != null)
            { 
                formIntegrationType = (mappedViewItem.ShapeEventItemData as ShapeClientEventItem).FormIntegrationType;
            }
            // URL and parameters are built for every form type, even Task and SharePoint, which
            // SetClientFormURLData then ignores.
            SetClientFormURLData(formIntegrationType, modelClientEventConfiguration, BuildTaskUrlToModel(userTaskEventItem), BuildParameterMappingsToModel(userTaskEventItem, formIntegrationType));
        }

        /// <summary>
        /// Converts the task URL back to a model expression, or returns null when the item has no
        /// URL.
        /// </summary>
        internal ModelExpression BuildTaskUrlToModel(UserTaskEventItem userTaskEventItem)
        {
            if (userTaskEventItem == null)
                throw new ArgumentNullException("userTaskEventItem");

            if (userTaskEventItem.TaskUrlBase != null)
                return CreateModelObject<ModelExpression>(userTaskEventItem.TaskUrlBase, ShapesView, null);

            return null;
        }

        /// <summary>
        /// Rebuilds the model form parameters from the item's mappings, taking titles and internal
        /// ids from the shape view items registered by AddParameterPart.
        /// </summary>
        internal VariantListCollection<ClientEventParameter> BuildParameterMappingsToModel(UserTaskEventItem userTaskEventItem, FormIntegrationTypes formIntegrationType)
        {
            if (userTaskEventItem == null)
                throw new ArgumentNullException("userTaskEventItem");

            var taskFormParameters = new VariantListCollection<ClientEventParameter>();

            foreach (UserTaskEventParameterMapping parameterMapping in userTaskEventItem.Parameters)
            {
                var parameterNameModel = new ModelExpression();
                var customTitle = string.Empty;
                var mappedViewItem = ShapesView.ItemData.GetViewItem<ShapeViewItem>(parameterMapping);

                if (mappedViewItem != null && mappedViewItem.ShapeEventItemData != null && mappedViewItem.ShapeEventItemData is ShapeClientEventItem)
                {
                    customTitle = (mappedViewItem.ShapeEventItemData as ShapeClientEventItem).ShapeClientEventParameterMapping.CustomTitle;

                    // A non-empty custom title switches the name expression to the "tworows" type.
                    if (!string.IsNullOrEmpty(customTitle))
                        parameterNameModel.type = "tworows";
                }

                parameterNameModel.smartFields.Add(new TextField
                {
                    text = parameterMapping.Key,
                    customTitle = customTitle
                });

                ModelExpression parameterValueModel;
                var mappedViewItemFpm = GetMappedShapedViewItem(parameterMapping);
                var mappedViewItemValue = GetMappedShapedViewItem(parameterMapping.Value);
                var mappedViewItemValueId = mappedViewItemValue.InternalId;

                // Task and SharePoint forms keep the value as stored; other form types turn the
                // serial-number placeholder back into a field.
                switch (formIntegrationType)
                {
                    case FormIntegrationTypes.Task:
                    case FormIntegrationTypes.SharePoint:
                        break;

                    default:
                        // The key must be "Serial Number", "SerialNo" or "SN", ignoring case, and
                        // the value text must equal the placeholder. For example, key "sn" with
                        // value "{SERIALNO}" becomes a SerialNoFieldPart field.
                        if ((new List<string> { serialNumber, serialNo, sn }).Contains(parameterMapping.Key, StringComparer.OrdinalIgnoreCase) && (parameterMapping.Value.Text.Equals(serialNoValueTypePart, StringComparison.CurrentCultureIgnoreCase)))
                        {
                            // This replaces the mapping's Value on the authoring item itself, not
                            // only in the model being built.
                            parameterMapping.Value = new K2Field(new SerialNoFieldPart());
                        }
                        break;
                }

                // A single part with empty text and empty string value, as written by
                // AddParameterPart for empty values, loads as a fresh empty expression.
                if (parameterMapping.Value.Parts.Count == 1 && string.IsNullOrEmpty(parameterMapping.Value.Parts[0].Text) && string.IsNullOrEmpty(parameterMapping.Value.Parts[0].Value as string))
                {
                    parameterValueModel = new ModelExpression();
                }
                else
                {
                    parameterValueModel = CreateModelObject<ModelExpression>(parameterMapping.Value, ShapesView, null);
                }

                // The value expression takes the id registered for the mapping's value.
                parameterValueModel.internalId = mappedViewItemValueId;

                taskFormParameters.Add(new ClientEventParameter
                {
                    name = parameterNameModel,
                    value = parameterValueModel,
                    internalId = mappedViewItemFpm.InternalId
                });
            }

            return taskFormParameters;
        }

        /// <summary>
        /// Sets the configuration's form object for Basic, Custom, SmartForm and SharePoint; Task
        /// and any other type leave formConfiguration unchanged.
        /// </summary>
        internal void SetClientFormURLData(FormIntegrationTypes formIntegrationType, ClientEventConfiguration modelClientEventConfiguration, ModelExpression modelExpressionUrl, VariantListCollection<ClientEventParameter> parameters)
        {
            if (modelClientEventConfiguration == null)
            {
                throw new ArgumentNullException("modelClientEventConfiguration");
            }
            switch (formIntegrationType)
            {
                default:
                    return;

                case (FormIntegrationTypes.Basic):
                    BasicTaskForm basicTaskForm = new BasicTaskForm();
                    basicTaskForm.url = modelExpressionUrl;
                    basicTaskForm.parameters = parameters;
                    modelClientEventConfiguration.formConfiguration = basicTaskForm;
                    return;

                case (FormIntegrationTypes.Custom):
                    CustomForm customForm = new CustomForm();
                    customForm.url = modelExpressionUrl;
                    customForm.parameters = parameters;
                    modelClientEventConfiguration.formConfiguration = customForm;
                    return;

                case (FormIntegrationTypes.SmartForm):
                    // A SmartForm is filled through its CustomForm base, the same way as a custom
                    // form.
                    CustomForm form = new SmartForm();
                    form.url = modelExpressionUrl;
                    form.parameters = parameters;
                    modelClientEventConfiguration.formConfiguration = form;
                    return;

                case (FormIntegrationTypes.SharePoint):
                    // SharePoint forms get no URL or parameters, matching Deploy, which sets none
                    // for them.
                    SharePointForm sharepointForm = new SharePointForm();
                    modelClientEventConfiguration.formConfiguration = sharepointForm;
                    return;
            }
        }
    }
}
