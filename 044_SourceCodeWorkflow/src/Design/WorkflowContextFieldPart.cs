/*
 * A field part that stands for one WorkflowContextProperty, kept both as the enum value and as its
 * name string (_wfProps); the string is what the design-time and runtime data return. OnLoad,
 * OnSave and Clone carry the enum, the name and an optional display text. Validate checks the
 * activity-instance-destination properties: it finds the enclosing executable item or process
 * wizard and classifies it as an ExecutableItemType. Some places are reported at once through
 * CreateErrorMessage; others go to ValidateItem, which reports only destination-user properties
 * under slot-instance-parallel activities. Only ProcessFolio and ProcessPriority can be written at
 * runtime.
 */
using System;
using SourceCode.Framework;
using SourceCode.Workflow.Authoring;
using System.Windows;
using SourceCode.Framework.Design;
using System.ComponentModel;

namespace SourceCode.Workflow.Design {

    public class WorkflowContextFieldPart : K2FieldPart {

        #region Fields (3) 

        /// <summary>
        /// Enum member name of the property; the WfProps setter keeps it in step with
        /// _workflowContextProperty, but OnLoad and the WorkflowContextProperty setter can change
        /// one without the other.
        /// </summary>
        private string _wfProps;
        /// <summary>
        /// Optional caption; when null, Text falls back to the enum's description.
        /// </summary>
        private string _displayText;
        private WorkflowContextProperty _workflowContextProperty;

        #endregion Fields 
        #region Constructors (2) 

        public WorkflowContextFieldPart()
        {
        }

        /// <summary>
        /// Goes through the WfProps setter so both the enum and the name string are set; ToString
        /// gives the member name, which Enum.Parse turns back into the same value.
        /// </summary>
        public WorkflowContextFieldPart(WorkflowContextProperty workflowContextProperty) {
            WfProps = workflowContextProperty.ToString();
        }

        #endregion Constructors 
        #region Methods (8)
        /// <summary>
        /// Each key is optional, and a missing key keeps the current value. The name string is
        /// assigned directly, without parsing, and the enum is read from its own key afterwards, so
        /// the two come from separate entries in the content.
        /// </summary>
        protected override void OnLoad(ISerializationInfo content)
        {
            base.OnLoad(content);

            if (content.HasProperty("WFPropertyEnum"))
                _wfProps = content.GetPropertyAsString("WFPropertyEnum");

            if (content.HasProperty("WorkflowContextProperty"))
                this.WorkflowContextProperty = (WorkflowContextProperty)content.GetPropertyAsEnum("WorkflowContextProperty", typeof(WorkflowContextProperty));

            if (content.HasProperty("DisplayText"))
                this.DisplayText = content.GetPropertyAsString("DisplayText");
        }

        /// <summary>
        /// The enum is always written. The name and display text are written only when non-empty,
        /// so loading such content leaves them as they were before the load.
        /// </summary>
        protected override void OnSave(ISerializationInfo content)
        {
            base.OnSave(content);

            content.SetProperty("WorkflowContextProperty", WorkflowContextProperty);
            if (!string.IsNullOrEmpty(this.WfProps))
                content.SetProperty("WFPropertyEnum", this.WfProps);

            if (!string.IsNullOrEmpty(this._displayText))
                content.SetProperty("DisplayText", this._displayText);
        }
        /// <summary>
        /// Classifies where the part sits; it selects the message in CreateErrorMessage and the
        /// lookups in ValidateItem and is never persisted.
        /// </summary>
        private enum ExecutableItemType
        {
            ProcessStartRule,
            ProcessFinishRule,
            ProcessEscalationRule,
            ProcessEscalationAction,
            LineRule,
            ActivityEscalationRule,
            ActivityEscalationAction,
            EventItem,
            EventEscalationRule,
            EventEscalationAction,
            EventActionItem,
            EventSucceedingRule,
            PrecedingRule,
            StartRule,
            DestinationRule,
            SucceedingRule,
            EventExceptionRule,
            ActivityExceptionRule,
            ProcessExceptionRule,
            LineExceptionRule,
            ProcessWizard
        }
        /// <summary>
        /// Starts from the base errors and adds checks only for the ActivityInstanceDest
        /// properties; every other property returns the base errors unchanged.
        /// </summary>
        protected override SourceCode.Framework.Collections.ValidationErrorCollection Validate() {
            SourceCode.Framework.Collections.ValidationErrorCollection errors = base.Validate();

            bool userProperty = false;

            switch (WorkflowContextProperty)
            {
                case WorkflowContextProperty.ActivityInstanceDestUserEmail:
                case WorkflowContextProperty.ActivityInstanceDestUserName:
                case WorkflowContextProperty.ActivityInstanceDestUserDescription:
                case WorkflowContextProperty.ActivityInstanceDestUserFQN:
                case WorkflowContextProperty.ActivityInstanceDestUserManagedUsers:
                case WorkflowContextProperty.ActivityInstanceDestUserManager:
                case WorkflowContextProperty.ActivityInstanceDestUserLabel:
                    userProperty = true;
                    // Destination-user properties set the flag and then share the checks of the
                    // other destination properties; the flag matters only inside ValidateItem.
                    goto case WorkflowContextProperty.ActivityInstanceDestId;
                case WorkflowContextProperty.ActivityInstanceDestId:
                case WorkflowContextProperty.ActivityInstanceDestStartDate:
                case WorkflowContextProperty.ActivityInstanceDestFinishDate:
                case WorkflowContextProperty.ActivityInstanceDestInstanceData:
                case WorkflowContextProperty.ActivityInstanceDestStatus:
                    ExecutableItem item = null;
                    PropertyWizardDefinition wizard = null;
                    // Places with no activity-instance destination get an error at once, while
                    // event, action, line and succeeding-rule places are passed to ValidateItem.
                    item = FindContainerOfType<SourceCode.Workflow.Authoring.ExecutableItem>();
                    if (item != null)
                    {
                        // The branches are tested in order and the first match wins, so an item
                        // whose parent is an Event is always classified as EventItem, whatever its
                        // own type.
                        if (item.Parent is Event)
                        {
                            ValidateItem(errors, ExecutableItemType.EventItem, item, userProperty);
                        }
                        else if (item is ActionItem)
                        {
                            ValidateItem(errors, ExecutableItemType.EventActionItem, item, userProperty);
                        }
                        else if (item.Parent is Escalation)
                        {
                            // Event escalations are checked further in ValidateItem, while
                            // activity and process escalations report an error for every
                            // destination property.
                            Escalation esc = item.Parent as Escalation;

                            if (esc.Parent is Event)
                            {
                                if (item is EscalationAction)
                                    ValidateItem(errors, ExecutableItemType.EventEscalationAction, item, userProperty);
                                else if (item is EscalationRule)
                                    ValidateItem(errors, ExecutableItemType.EventEscalationRule, item, userProperty);
                            }
                            else if (esc.Parent is Activity)
                            {
                                if (item is EscalationAction)
                                    CreateErrorMessage(errors, ExecutableItemType.ActivityEscalationAction, item.PropertyName, esc.Name, (esc.Parent as Activity).Name, string.Empty, string.Empty);
                                else if (item is EscalationRule)
                                    CreateErrorMessage(errors, ExecutableItemType.ActivityEscalationRule, item.PropertyName, esc.Name, (esc.Parent as Activity).Name, string.Empty, string.Empty);
                            }
                            else if (esc.Parent is Process)
                            {
                                if (item is EscalationAction)
                                    CreateErrorMessage(errors, ExecutableItemType.ProcessEscalationAction, item.PropertyName, esc.Name, string.Empty, string.Empty, string.Empty);
                                else if (item is EscalationRule)
                                    CreateErrorMessage(errors, ExecutableItemType.ProcessEscalationRule, item.PropertyName, esc.Name, string.Empty, string.Empty, string.Empty);
                            }
                        }
                        else if (item is PrecedingRule)
                        {
                            // Preceding, start and destination rules always report; the parent is
                            // cast to Activity to name it in the message.
                            CreateErrorMessage(errors, ExecutableItemType.PrecedingRule, item.PropertyName, string.Empty, (item.Parent as Activity).Name, string.Empty, string.Empty);
                        }
                        else if (item is StartRule)
                        {
                            CreateErrorMessage(errors, ExecutableItemType.StartRule, item.PropertyName, string.Empty, (item.Parent as Activity).Name, string.Empty, string.Empty);
                        }
                        else if (item is DestinationRule)
                        {
                            CreateErrorMessage(errors, ExecutableItemType.DestinationRule, item.PropertyName, string.Empty, (item.Parent as Activity).Name, string.Empty, string.Empty);
                        }
                        else if (item is SucceedingRule)
                        {
                            if (item.Parent is Event)
                            {
                                ValidateItem(errors, ExecutableItemType.EventSucceedingRule, item, userProperty);
                            }
                            else if (item.Parent is Activity)
                            {
                                ValidateItem(errors, ExecutableItemType.SucceedingRule, item, userProperty);
                            }
                        }
                        else if (item.Parent is Line)
                        {
                            // Line rules are checked through ValidateItem, which uses the line's
                            // start activity.
                            ValidateItem(errors, ExecutableItemType.LineRule, item, userProperty);
                        }
                        else if (item.Parent is SourceCode.Workflow.Authoring.Process)
                        {
                            // Process start and finish rules always report an error for these
                            // properties.
                            if (item is ProcessStartRule)
                            {
                                CreateErrorMessage(errors, ExecutableItemType.ProcessStartRule, item.PropertyName, (item.Parent as SourceCode.Workflow.Authoring.Process).Name, string.Empty, string.Empty, string.Empty);
                            }
                            else if (item is ProcessFinishRule)
                            {
                                CreateErrorMessage(errors, ExecutableItemType.ProcessFinishRule, item.PropertyName, (item.Parent as SourceCode.Workflow.Authoring.Process).Name, string.Empty, string.Empty, string.Empty);
                            }
                        }
                    }
                    else if (item == null)
                    {
                        // With no executable item, a property wizard is looked for; an error is
                        // reported only when its container is a WizardDefinition whose parent is a
                        // Process, using the wizard's registered item text.
                        wizard = FindContainerOfType<PropertyWizardDefinition>();

                        if ((wizard != null) && wizard.Container is WizardDefinition)
                        {
                            WizardDefinition def = wizard.Container as WizardDefinition;

                            if ((def != null) && def.Parent is SourceCode.Workflow.Authoring.Process)
                            {
                                CreateErrorMessage(errors, ExecutableItemType.ProcessWizard, string.Empty, wizard.RegisteredItem.Text, string.Empty, string.Empty, string.Empty);
                            }
                        }
                    }

                    // The not-found error appears only when the part sits under none of an
                    // executable item, a property wizard or a ProcessDependency. A wizard found
                    // outside a process therefore suppresses this error as well.
                    if ((item == null && wizard == null && FindContainerOfType<ProcessDependency>() == null))
                    {
                        string name = string.Empty;
                        // The container's type name goes into the message; with no container it
                        // stays empty.
                        if (this.Container != null)
                            name = this.Container.GetType().ToString();
                        var error = new ValidationError(string.Format(SourceCode.Workflow.Authoring.Resources.ErrorUserContextPartExecutableItemNotFound, DisplayText, name), false, this);
                        errors.Add(error);
                    }
                    break;
            }

            return errors;
        }

        /// <summary>
        /// Applies only to destination-user properties, so other destination properties never get
        /// an error from here. It first works out the event, escalation, action, succeeding rule or
        /// line, plus the activity that owns it. It then reports only when that activity's Type is
        /// SlotInstanceParralel. For example, ActivityInstanceDestUserEmail inside an event under
        /// such an activity gives an EventItem error naming the event and the activity.
        /// </summary>
        private void ValidateItem(SourceCode.Framework.Collections.ValidationErrorCollection errors, ExecutableItemType itemType, ExecutableItem item, bool isUserProperty)
        {
            Event s_event = null;
            SourceCode.Workflow.Authoring.ActionItem actionItem = null;
            SourceCode.Workflow.Authoring.Escalation esc = null;
            SourceCode.Workflow.Authoring.SucceedingRule succeedingRule = null;
            SourceCode.Workflow.Authoring.Activity activity = null;
            SourceCode.Workflow.Authoring.Line line = null;

            if (isUserProperty)
            {
                switch (itemType)
                {
                    case ExecutableItemType.EventItem:
                        s_event = item.Parent as Event;
                        break;
                    case ExecutableItemType.EventEscalationRule:
                        esc = item.Parent as Escalation;
                        s_event = esc.Parent as Event;
                        break;
                    case ExecutableItemType.EventEscalationAction:
                        esc = item.Parent as Escalation;
                        s_event = esc.Parent as Event;
                        break;
                    case ExecutableItemType.EventActionItem:
                        actionItem = item as SourceCode.Workflow.Authoring.ActionItem;
                        s_event = (item as SourceCode.Workflow.Authoring.ActionItem).Parent as Event;
                        break;
                    case ExecutableItemType.EventSucceedingRule:
                        succeedingRule = item as SucceedingRule;
                        s_event = (item as SourceCode.Workflow.Authoring.SucceedingRule).Parent as Event;
                        break;
                    case ExecutableItemType.SucceedingRule:
                        succeedingRule = item as SucceedingRule;
                        activity = item.Parent as Activity;
                        break;
                    case ExecutableItemType.LineRule:
                        line = (item as LineRule).Parent as Line;
                        // For a line rule, the activity checked is the line's start activity, not
                        // the one it leads to.
                        activity = (item.Parent as Line).StartActivity;
                        break;
                }

                if (s_event != null || activity != null)
                {
                    if (s_event != null)
                    {
                        // Event-based places take their activity from the event, since those cases
                        // leave activity null.
                        activity = s_event.Activity;
                    }

                    if (activity.Type == ActivityTypes.SlotInstanceParralel)
                    {
                        switch (itemType)
                        {
                            case ExecutableItemType.EventItem:
                                CreateErrorMessage(errors, itemType, item.PropertyName, s_event.Name, activity.Name, string.Empty, activity.Type == ActivityTypes.SingleInstance ? "Plan Just Once" : "Plan Per Slot");
                                break;
                            case ExecutableItemType.EventEscalationRule:
                                CreateErrorMessage(errors, itemType, item.PropertyName, esc.Name, s_event.Name, activity.Name, activity.Type == ActivityTypes.SingleInstance ? "Plan Just Once" : "Plan Per Slot");
                                break;
                            case ExecutableItemType.EventEscalationAction:
                                CreateErrorMessage(errors, itemType, item.PropertyName, esc.Name, s_event.Name, activity.Name, activity.Type == ActivityTypes.SingleInstance ? "Plan Just Once" : "Plan Per Slot");
                                break;
                            case ExecutableItemType.EventActionItem:
                                CreateErrorMessage(errors, itemType, item.PropertyName, actionItem.PropertyName, s_event.Name, activity.Name, activity.Type == ActivityTypes.SingleInstance ? "Plan Just Once" : "Plan Per Slot");
                                break;
                            case ExecutableItemType.EventSucceedingRule:
                                CreateErrorMessage(errors, itemType, item.PropertyName, succeedingRule.PropertyName, s_event.Name, activity.Name, activity.Type == ActivityTypes.SingleInstance ? "Plan Just Once" : "Plan Per Slot");
                                break;
                            case ExecutableItemType.LineRule:
                                CreateErrorMessage(errors, itemType, item.PropertyName, line.Name, string.Empty, activity.Name, activity.Type == ActivityTypes.SingleInstance ? "Plan Just Once" : "Plan Per Slot");
                                break;
                            case ExecutableItemType.SucceedingRule:
                                if (activity.Type == ActivityTypes.SingleInstance)
                                {
                                    CreateErrorMessage(errors, itemType, item.PropertyName, succeedingRule.PropertyName, string.Empty, activity.Name, string.Empty);
                                }
                                break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Maps each item type to a resource format string. The argument slots differ per type; for
        /// LineRule, {0} is itemName, {1} is activityName and {2} is planningOption. A type with no
        /// case leaves the message empty, so nothing is added.
        /// </summary>
        private void CreateErrorMessage(SourceCode.Framework.Collections.ValidationErrorCollection errors, ExecutableItemType itemType, string propertyName, string itemName, string parentName, string activityName, string planningOption)
        {
            string errorMessage = string.Empty;

            switch (itemType)
            {
                case ExecutableItemType.ProcessStartRule:
                    errorMessage = string.Format(SourceCode.Workflow.Authoring.Resources.ErrorActivityInstanceDestinationNotAvailableForProcessStartRule);
                    break;
                case ExecutableItemType.ProcessFinishRule:
                    errorMessage = string.Format(SourceCode.Workflow.Authoring.Resources.ErrorActivityInstanceDestinationNotAvailableForProcessFinishRule);
                    break;
                case ExecutableItemType.ProcessEscalationRule:
                    errorMessage = string.Format(SourceCode.Workflow.Authoring.Resources.ErrorActivityInstanceDestinationNotAvailableForProcessEscalationRule, itemName);
                    break;
                case ExecutableItemType.ProcessEscalationAction:
                    errorMessage = string.Format(SourceCode.Workflow.Authoring.Resources.ErrorActivityInstanceDestinationNotAvailableForProcessEscalationAction, itemName);
                    break;
                case ExecutableItemType.ProcessWizard:
                    errorMessage = string.Format(SourceCode.Workflow.Authoring.Resources.ErrorActivityInstanceDestinationNotAvailableForProcessWizard, itemName);
                    break;
                case ExecutableItemType.LineRule:
                    errorMessage = string.Format(SourceCode.Workflow.Authoring.Resources.ErrorActivityInstanceDestinationNotAvailableForLine, itemName, activityName, planningOption);
                    break;
                case ExecutableItemType.ActivityEscalationRule:
                    errorMessage = string.Format(SourceCode.Workflow.Authoring.Resources.ErrorPlanSlotInstanceNotSupportedForActivityEscalationRule, itemName, parentName);
                    break;
                case ExecutableItemType.ActivityEscalationAction:
                    errorMessage = string.Format(SourceCode.Workflow.Authoring.Resources.ErrorPlanSlotInstanceNotSupportedForActivityEscalationAction, itemName, parentName);
                    break;
                case ExecutableItemType.EventItem:
                    errorMessage = string.Format(SourceCode.Workflow.Authoring.Resources.ErrorPlanSlotInstanceNotSupportedForEvent, itemName, parentName, planningOption);
                    break;
                case ExecutableItemType.EventEscalationRule:
                    errorMessage = string.Format(SourceCode.Workflow.Authoring.Resources.ErrorPlanSlotInstanceNotSupportedForEventEscalationRule, itemName, parentName, activityName, planningOption);
                    break;
                case ExecutableItemType.EventEscalationAction:
                    errorMessage = string.Format(SourceCode.Workflow.Authoring.Resources.ErrorPlanSlotInstanceNotSupportedForEventEscalationAction, itemName, parentName, activityName, planningOption);
                    break;
                case ExecutableItemType.EventActionItem:
                    errorMessage = string.Format(SourceCode.Workflow.Authoring.Resources.ErrorPlanSlotInstanceNotSupportedForEventAction, itemName, parentName, activityName, planningOption);
                    break;
                case ExecutableItemType.EventSucceedingRule:
                    errorMessage = string.Format(SourceCode.Workflow.Authoring.Resources.ErrorPlanSlotInstanceNotSupportedForEventSucceedingRule, itemName, parentName, activityName, planningOption);
                    break;
                case ExecutableItemType.PrecedingRule:
                    errorMessage = string.Format(SourceCode.Workflow.Authoring.Resources.ErrorActivityInstanceDestinationNotAvailableForPrecedingRule, parentName);
                    break;
                case ExecutableItemType.StartRule:
                    errorMessage = string.Format(SourceCode.Workflow.Authoring.Resources.ErrorActivityInstanceDestinationNotAvailableForStartRule, parentName);
                    break;
                case ExecutableItemType.DestinationRule:
                    errorMessage = string.Format(SourceCode.Workflow.Authoring.Resources.ErrorActivityInstanceDestinationNotAvailableForDestinationRule, parentName);
                    break;
                case ExecutableItemType.SucceedingRule:
                    errorMessage = string.Format(SourceCode.Workflow.Authoring.Resources.ErrorActivityInstanceDestinationNotAvailableForSucceedingRule, itemName, activityName);
                    break;
            }

            // An empty formatted message adds no error.
            if (!string.IsNullOrEmpty(errorMessage))
            {
                var error = new ValidationError(errorMessage, false, this);
                errors.Add(error);
            }
        }

        /// <summary>
        /// Copying WfProps through its setter also sets the enum, which is then copied explicitly,
        /// so the clone's enum matches the source even when the two source fields disagree.
        /// </summary>
        public override T Clone<T>() {
            WorkflowContextFieldPart clone = base.Clone<WorkflowContextFieldPart>() as WorkflowContextFieldPart;

            clone.WfProps = WfProps;
            clone.WorkflowContextProperty = this.WorkflowContextProperty;
            clone.DisplayText = this.DisplayText;

            return clone as T;
        }

        protected override void Dispose(bool disposing)
        {
            // Makes repeated disposal a no-op, so the base Dispose runs only once.
            if (this.IsDisposed)
                return;

            this._displayText = null;
            this._wfProps = null;
            base.Dispose(disposing);
        }

        #endregion Methods 
        #region Properties (4) 
        /// <summary>
        /// Gets the design time value.
        /// </summary>
        public override string DesignTimeValue
        {
            // The design-time value is the property's enum name string.
            get { return this._wfProps; }
        }

        /// <summary>
        /// This method is called when the runtime value of this object is
        /// needed to retrieve data.
        /// </summary>
        public override string OnGetGetRuntimeData()
        {
            return this._wfProps;
        }

        /// <summary>
        /// This method is called when the runtime value of this object is
        /// needed to save data.
        /// </summary>
        public override string OnGetSetRuntimeData()
        {
            // Non-writable properties give an empty string, so only ProcessFolio and
            // ProcessPriority hand their name to runtime set operations.
            if ( IsAbleToWrite() )
                return this._wfProps;
            else
                return string.Empty;
        }

        public override bool CanWrite
        {
            get
            {
                return IsAbleToWrite();
            }
          
        }

        /// <summary>
        /// Returns the CALRELIO Designer Resolver ID.
        /// </summary>
        protected internal override string ResolverId
        {
            get
            {
                return "2EF2EECE-C347-480a-BAC4-81ADF8872B26";
            }
        }

        public override string Text
        {
            get
            {
                // DisplayText returns _displayText, so this is one null check. An empty display
                // text is returned as is, while null falls back to the enum's description.
                if (_displayText == null && DisplayText == null)
                {
                    return GetDescription(_workflowContextProperty);
                }
                else
                {
                    return _displayText;
                }
            }
        }

        /// <summary>
        /// Looks up the enum field named by the value and returns the Description of the first
        /// SourceCode.Framework.DescriptionAttribute on it, or the member name when there is none.
        /// </summary>
        private static string GetDescription(Enum value)
        {
            System.Reflection.FieldInfo fieldInfo = value.GetType().GetField(value.ToString());
            SourceCode.Framework.DescriptionAttribute[] attributes = (SourceCode.Framework.DescriptionAttribute[])fieldInfo.GetCustomAttributes(typeof(SourceCode.Framework.DescriptionAttribute), false);
            if (attributes.Length == 0)
                return value.ToString();
            else
                return attributes[0].Description;

        }
        public override string Description
        {
            get
            {
                // Formats the resource text with the enum member name under the current UI
                // culture.
                return string.Format(System.Globalization.CultureInfo.CurrentUICulture, SourceCode.Workflow.Authoring.Resources.WorkflowContextFieldPartDescription,
                    System.Enum.GetName(typeof(WorkflowContextProperty), WorkflowContextProperty)
                    );
            }
        }

        private bool IsAbleToWrite()
        {
            // Decides writability from the enum field, not from the name string.
            switch (_workflowContextProperty)
            {
                case WorkflowContextProperty.ProcessFolio:
                case WorkflowContextProperty.ProcessPriority:                
                    return true;
                default:
                    return false;
            }
        }

        public string DisplayText
        {
            get { return _displayText; }
            set { _displayText = value; }
        }

        public string WfProps
        {
            get
            {
                return _wfProps;
            }
            set
            {
                // Update the workflow context property, so it matches the right value
                // from this incoming collection
                WorkflowContextProperty = (WorkflowContextProperty)Enum.Parse(typeof(WorkflowContextProperty), value);
                _wfProps = value;
            }
        }

        public WorkflowContextProperty WorkflowContextProperty
        {
            get
            {
                return _workflowContextProperty;
            }
            set
            {
                // Setting the enum directly does not update _wfProps, so DesignTimeValue and the
                // runtime data can then show a different property name.
                _workflowContextProperty = value;
            }
        }
        public string ContextXPath
        {
            get
            {
                // Always empty for this part.
                return string.Empty;
            }
        }
        #endregion Properties 
    }
}
