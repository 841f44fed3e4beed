/*
 * Defines the wizard definitions for a client event: a plain wizard definition and a property
 * wizard definition that stores which form, form state, load and submit rules and workflow strip
 * settings the event uses. Property setters route through the base class's
 * OnNotifyPropertyChanged, and the two rule getters create empty rules when none are set. OnLoad
 * first hooks a rename-warning handler onto the containing Process and Activity objects. If a
 * legacy page XML property is present, OnLoad rewrites that XML into form XML and rebuilds the
 * settings by looking up the state, events and actions by their saved IDs; it then reads the
 * current-format properties, which overwrite anything the conversion set. OnSave writes settings
 * only when a form part is set, and Clone copies all of them onto a base-made clone.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Xml.Linq;

using SourceCode.Framework;
using SourceCode.Framework.Design;
using SourceCode.Workflow.Authoring;

namespace SourceCode.Workflow.Design.Forms
{
    /// <summary>
    /// Adds nothing to WizardDefinition beyond its image attribute and two constructors that
    /// forward their arguments to the base.
    /// </summary>
    [K2Image(typeof(Resources.ClientEventImage))]
    public sealed class ClientEventWizardDefinition : WizardDefinition
    {
        public ClientEventWizardDefinition() : base() { }

        public ClientEventWizardDefinition(Configuration.WizardElement registeredWizard) : base(registeredWizard){}
    }

    /// <summary>
    /// Holds the settings a client event edits and persists them through the OnLoad and OnSave
    /// overrides.
    /// </summary>
    [K2Image(typeof(Resources.ClientEventImage))]
    public sealed class ClientEventPropertyWizardDefinition : PropertyWizardDefinition
    {
        /// <summary>
        /// Guid.Empty means no state has been chosen, and OnSave then leaves StateID out.
        /// </summary>
        private Guid _stateID;
        /// <summary>
        /// Null means no form has been selected; while it is null, OnSave writes none of this
        /// class's settings.
        /// </summary>
        private FieldParts.FormPart _formPart;
        /// <summary>
        /// Null until a rule is assigned or the LoadRule getter runs; OnSave tests this field, not
        /// the property.
        /// </summary>
        private WorkflowRule _loadRule;
        private WorkflowRule _submitRule;
        /// <summary>
        /// Nullable so that "not set" can be told apart from a real position; OnSave skips it while
        /// it has no value.
        /// </summary>
        private Enums.WorkflowStripPosition? _wfStripLocation;
        private string _wfMessage;
        /// <summary>
        /// Guid.Empty means no after-submit event is set.
        /// </summary>
        private Guid _wfAfterSubmitID;
        private string _wfNavigateUrl;

        /// <summary>
        /// The answer from the rename warning dialog, kept as a field, so it holds its value
        /// between calls to _PropertyChanging.
        /// </summary>
        ModalWindowButtonTypes result;

        public ClientEventPropertyWizardDefinition() : base() { }

        public ClientEventPropertyWizardDefinition(Configuration.PropertyWizardElement propertyWizardElement)
            : base(propertyWizardElement)
        {
        }

        public FieldParts.FormPart FormPart
        {
            get { return this._formPart; }
            // Assignment goes through the base class helper, which receives the backing field by
            // reference together with the property name.
            set { this.OnNotifyPropertyChanged<FieldParts.FormPart>("FormPart", ref this._formPart, value); }
        }

        public WorkflowRule LoadRule
        {
            get
            {
                // Lazy creation means that reading LoadRule never returns null, but it makes
                // _loadRule non-null, so OnSave will then persist an empty rule.
                if (this._loadRule == null)
                    this._loadRule = new WorkflowRule();
                return this._loadRule;
            }
            set
            {
                // The setter can store null; the next read of the getter then replaces it with a
                // new empty rule.
                this.OnNotifyPropertyChanged<WorkflowRule>("LoadRule", ref this._loadRule, value);
            }
        }

        public WorkflowRule SubmitRule
        {
            get
            {
                // Same lazy creation as LoadRule: a read alone makes the field non-null and so
                // saved.
                if (this._submitRule == null)
                    this._submitRule = new WorkflowRule();
                return this._submitRule;
            }
            set
            {
                this.OnNotifyPropertyChanged<WorkflowRule>("SubmitRule", ref this._submitRule, value);
            }
        }

        public Guid StateID
        {
            get { return this._stateID; }
            set { this.OnNotifyPropertyChanged<Guid>("StateID", ref this._stateID, value); }
        }

        public Enums.WorkflowStripPosition? WorkflowStripLocation
        {
            get { return this._wfStripLocation; }
            set { this.OnNotifyPropertyChanged<Enums.WorkflowStripPosition?>("WorkflowStripLocation", ref this._wfStripLocation, value); }
        }

        public string WorkflowMessage
        {
            get { return this._wfMessage; }
            set { this.OnNotifyPropertyChanged<string>("WorkflowMessage", ref this._wfMessage, value); }
        }

        public Guid WorkflowAfterSubmitID
        {
            get { return this._wfAfterSubmitID; }
            set { this.OnNotifyPropertyChanged<Guid>("WorkflowAfterSubmitID", ref this._wfAfterSubmitID, value); }
        }

        public string WorkflowNavigateUrl
        {
            get { return this._wfNavigateUrl; }
            set { this.OnNotifyPropertyChanged<string>("WorkflowNavigateUrl", ref this._wfNavigateUrl, value); }
        }

        /// <summary>
        /// Reacts only to changes of "Name" on a Process or an Activity, which are the objects
        /// HookPropertyChangingEvent subscribes to. When the project offers an IWizardService and
        /// the event asks to warn the user, it shows a Yes/No warning naming the object kind. A No
        /// answer throws RenameException back to whoever raised the event.
        /// </summary>
        private void _PropertyChanging(object sender, PropertyChangedEventArgs e)
        {
            string strErrorOutputType = string.Empty;
            Process process = null;
            if (e.PropertyName == "Name")
            {
                try
                {
                    if (sender is Process)
                    {
                        // A Process that is loading internally is skipped, so no dialog appears
                        // while the workflow is being read in.
                        if (((PersistableObject)(sender as Process)).IsIntLoading)
                            return;
                        process = sender as Process;
                        strErrorOutputType = Resources.Strings.processString;
                    }
                    else if (sender is Activity)
                    {
                        // For an Activity, its owning Process supplies the project from which the
                        // wizard service is taken.
                        process = (sender as Activity).Process;
                        strErrorOutputType = Resources.Strings.activityString;
                    }

                    // Without a process, a project or a wizard service, nothing is shown and
                    // nothing is thrown.
                    if (process != null && process.Project != null)
                    {
                        IWizardService service = process.Project.GetService(typeof(IWizardService)) as IWizardService;
                        if (service != null)
                        {
                            if (e.warnUser)
                                result = service.ShowMessage(IntPtr.Zero, Resources.Strings.renameWarningTitle, string.Format(Resources.Strings.renameWarningMessage, strErrorOutputType), null, ModalWindowIconTypes.Warning, new ModalWindowButtonTypes[]{ ModalWindowButtonTypes.Yes, ModalWindowButtonTypes.No});
                            
                            // This compares the field, so when no dialog is shown in this call,
                            // the answer left from an earlier call decides.
                            if (result == ModalWindowButtonTypes.No)
                                throw new Framework.Exceptions.RenameException(Resources.Strings.renameWarningException + strErrorOutputType);
                        }
                    }
                }
                finally
                {
                    // Runs even when RenameException is thrown; the exception still goes on to the
                    // caller.
                    process = null;
                }
            }
        }

        /// <summary>
        /// Walks every object in the serialization container stack and subscribes _PropertyChanging
        /// to each Process and Activity. It skips an object when PropertyChangingEventHooked
        /// reports a handler already registered under this type's full name and method name. OnLoad
        /// and OnSave both call it, so this check keeps repeated calls from adding the handler more
        /// than once.
        /// </summary>
        internal void HookPropertyChangingEvent(ISerializationInfo content)
        {
            foreach (object m in content.ContainerStack)
            {
                if (m is Process)
                {
                    if (!((PersistableObject)(m as Process)).PropertyChangingEventHooked(this.GetType().FullName, "_PropertyChanging"))
                        ((PersistableObject)(m as Process)).PropertyChanging += new EventHandler<PropertyChangedEventArgs>(_PropertyChanging);
                }
                else if (m is Activity && !((PersistableObject)(m as Activity)).PropertyChangingEventHooked(this.GetType().FullName, "_PropertyChanging"))
                    ((PersistableObject)(m as Activity)).PropertyChanging += new EventHandler<PropertyChangedEventArgs>(_PropertyChanging);
            }
        }

        /// <summary>
        /// The order matters: events are hooked first, then any legacy page XML is converted, then
        /// current-format properties are read so that they overwrite converted values, and the base
        /// class loads last.
        /// </summary>
        protected override void OnLoad(ISerializationInfo content)
        {
            HookPropertyChangingEvent(content);

            if (content.HasProperty("_pageXml"))
            {
                // "_pageXml" marks the legacy page-based format; an empty or null value skips the
                // whole conversion.
                string pageXml = content.GetPropertyAsString("_pageXml");
                if (!string.IsNullOrEmpty(pageXml))
                {
                    System.Xml.XmlDocument xmldoc = new System.Xml.XmlDocument();
                    // Malformed XML makes LoadXml throw an XmlException, which leaves OnLoad
                    // before any property is read.
                    xmldoc.LoadXml(pageXml);

                    //A few more conversions
                    foreach (XmlNode node in xmldoc.SelectNodes("//*[@Type='Page']"))
                        node.Attributes["Type"].Value = "Form";
                    foreach (XmlNode node in xmldoc.SelectNodes("//*[@SourceType='PageParameter']"))
                        node.Attributes["SourceType"].Value = "FormParameter";
                    foreach (XmlNode node in xmldoc.SelectNodes("//*[@TargetType='PageParameter']"))
                        node.Attributes["TargetType"].Value = "FormParameter";
                    foreach (XmlNode node in xmldoc.SelectNodes("//*[@SourceType='Page']"))
                        node.Attributes["SourceType"].Value = "Form";
                    foreach (XmlNode node in xmldoc.SelectNodes("//*[@TargetType='Page']"))
                        node.Attributes["TargetType"].Value = "Form";
                    // Only Handler elements are affected; a handler of type Always becomes type
                    // If.
                    foreach (XmlNode node in xmldoc.SelectNodes("//Handler[@Type='Always']"))
                        node.Attributes["Type"].Value = "If";
                    // Each PageID attribute is renamed by appending a FormID attribute with the
                    // same value and then removing the old one, so <X PageID="a"/> becomes <X
                    // FormID="a"/> with FormID placed last.
                    foreach (XmlNode node in xmldoc.SelectNodes("//*[@PageID]"))
                    {
                        XmlAttribute attribute = node.Attributes["PageID"];
                        node.Attributes.Append(xmldoc.CreateAttribute("FormID"));
                        node.Attributes["FormID"].Value = attribute.Value;
                        node.Attributes.Remove(attribute);
                    }
                    // Property entries whose Name text is PageID are renamed too, matching the
                    // attribute rename above.
                    foreach (XmlNode node in xmldoc.SelectNodes("//Property/Name[text()='PageID']"))
                    {
                        node.InnerText = "FormID";
                    }

                    //Create new xmldoc that has a collection of forms, so we can create a new Form object
                    System.Xml.XmlDocument new_xmldoc = new System.Xml.XmlDocument();
                    XmlElement forms = new_xmldoc.CreateElement("Forms");
                    XmlElement formNode = new_xmldoc.CreateElement("Form");
                    // The first Page element anywhere in the document is used; if there is none,
                    // oldXmlNode is null and reading its Attributes throws a
                    // NullReferenceException.
                    XmlNode oldXmlNode = xmldoc.SelectSingleNode("//Page");
                    foreach (XmlAttribute attribute in oldXmlNode.Attributes)
                    {
                        // Attributes are recreated in the new document by local name only, so any
                        // namespace prefix on them is not carried over.
                        XmlAttribute new_attribute = new_xmldoc.CreateAttribute(attribute.LocalName);
                        new_attribute.Value = attribute.Value;
                        formNode.Attributes.Append(new_attribute);
                    }
                    // The children are copied as markup text and parsed again inside the new
                    // document.
                    formNode.InnerXml = oldXmlNode.InnerXml;


                    forms.AppendChild(formNode);
                    new_xmldoc.AppendChild(forms);
                    // The Form is disposed when this block ends, so only values copied out of it
                    // (GUIDs, names, strings) are kept.
                    using (SourceCode.Forms.Authoring.Form form = new SourceCode.Forms.Authoring.Form(new_xmldoc.OuterXml))
                    {
                        if (content.HasProperty("_selectedState"))
                        {
                            // StateID is set even when the form has no such state; in that case
                            // FormPart and the rules stay as they were.
                            this.StateID = content.GetPropertyAsGuid("_selectedState");
                            if (form.States.Contains(this.StateID))
                            {
                                SourceCode.Forms.Authoring.Eventing.State state = form.States[this.StateID];
                                // The form part records the form's GUID and name plus the selected
                                // state's name.
                                this.FormPart = new SourceCode.Workflow.Design.Forms.FieldParts.FormPart();
                                this.FormPart.ID = form.Guid;
                                this.FormPart.Name = form.Name;
                                this.FormPart.StateName = state.Name;
                                if (content.HasProperty("_loadRuleID"))
                                {
                                    // A new empty rule replaces the old one even if the saved
                                    // event ID is not found in the state, and OnSave will then
                                    // persist that empty rule.
                                    this.LoadRule = new WorkflowRule();
                                    Guid loadRuleID = content.GetPropertyAsGuid("_loadRuleID");
                                    if (state.Events.Contains(loadRuleID))
                                    {
                                        SourceCode.Forms.Authoring.Eventing.Event e = state.Events[loadRuleID];
                                        this.LoadRule.RuleID = e.DefinitionGuid;
                                        this.LoadRule.InstanceID = e.InstanceGuid;
                                        this.LoadRule.SubformID = e.SubFormGuid;
                                        if (content.HasProperty("_loadActionID"))
                                        {
                                            Guid loadActionID = content.GetPropertyAsGuid("_loadActionID");
                                            bool faction = false;
                                            // Search for the saved action across all handlers: the
                                            // inner break stops at the first match and faction
                                            // stops the outer loop, so only the first matching
                                            // action is used.
                                            foreach (SourceCode.Forms.Authoring.Eventing.Handler h in e.Handlers)
                                            {
                                                foreach (SourceCode.Forms.Authoring.Eventing.Action a in h.Actions)
                                                {
                                                    if (a.Guid == loadActionID)
                                                    {
                                                        this.LoadRule.Action.ActionID = a.DefinitionGuid;
                                                        faction = true;
                                                        // The strip, message, after-submit and navigate
                                                        // settings are read only when the action has a
                                                        // WorkflowStripLocation property.
                                                        if (a.Properties.Contains("WorkflowStripLocation"))
                                                        {
                                                            // ToUpper makes the match case-insensitive, so "top"
                                                            // and "Top" both give top; any other value leaves
                                                            // the location unset.
                                                            switch (a.Properties["WorkflowStripLocation"].ToUpper())
                                                            {
                                                                case "TOP":
                                                                    this.WorkflowStripLocation = SourceCode.Workflow.Design.Forms.Enums.WorkflowStripPosition.top;
                                                                    break;
                                                                case "BOTTOM":
                                                                    this.WorkflowStripLocation = SourceCode.Workflow.Design.Forms.Enums.WorkflowStripPosition.bottom;
                                                                    break;
                                                            }
                                                            // At most one of these three is taken, in this
                                                            // order: a message wins over an after-submit ID,
                                                            // which wins over a URL.
                                                            if (a.Properties.Contains("WFMessage"))
                                                            {
                                                                this.WorkflowMessage = a.Properties["WFMessage"];
                                                            }
                                                            else if (a.Properties.Contains("WFAfterSubmitEventID"))
                                                            {
                                                                // A value that is not in GUID format makes the Guid
                                                                // constructor throw a FormatException.
                                                                this.WorkflowAfterSubmitID = new Guid(a.Properties["WFAfterSubmitEventID"]);
                                                            }
                                                            else if (a.Properties.Contains("WFNavigateURL"))
                                                            {
                                                                this.WorkflowNavigateUrl = a.Properties["WFNavigateURL"];
                                                            }
                                                        }
                                                        break;
                                                    }
                                                }
                                                if (faction)
                                                    break;
                                            }
                                        }
                                    }
                                }
                                if (content.HasProperty("_submitRuleID"))
                                {
                                    // Mirrors the load-rule lookup above, but no strip or message
                                    // settings are read for the submit action.
                                    this.SubmitRule = new WorkflowRule();
                                    Guid submitRuleID = content.GetPropertyAsGuid("_submitRuleID");
                                    if (state.Events.Contains(submitRuleID))
                                    {
                                        SourceCode.Forms.Authoring.Eventing.Event e = state.Events[submitRuleID];
                                        this.SubmitRule.RuleID = e.DefinitionGuid;
                                        this.SubmitRule.InstanceID = e.InstanceGuid;
                                        this.SubmitRule.SubformID = e.SubFormGuid;
                                        if (content.HasProperty("_submitActionID"))
                                        {
                                            Guid submitActionID = content.GetPropertyAsGuid("_submitActionID");
                                            bool faction = false;
                                            foreach (SourceCode.Forms.Authoring.Eventing.Handler h in e.Handlers)
                                            {
                                                foreach (SourceCode.Forms.Authoring.Eventing.Action a in h.Actions)
                                                {
                                                    //because of history the activity full path is not included in the propery list, add in property list if its not there
                                                    if (a.Guid == submitActionID)
                                                    {
                                                        this.SubmitRule.Action.ActionID = a.DefinitionGuid;
                                                        faction = true;
                                                        if (!a.Properties.Contains("ActivityFullName"))
                                                            a.Properties.Add("ActivityFullName", String.Empty);
                                                        break;
                                                    }
                                                }
                                                if (faction)
                                                    break;
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                    pageXml = null;
                    xmldoc = null;
                    new_xmldoc = null;
                }
            }
            // Read after the conversion, so a value saved in the current format always overwrites
            // one rebuilt from the legacy XML.
            if (content.HasProperty("StateID"))
            {
                this.StateID = content.GetPropertyAsGuid("StateID");
            }
            if (content.HasProperty("FormPart"))
            {
                // The stored object is cast directly; an object of another type makes the cast
                // throw InvalidCastException.
                this.FormPart = (FieldParts.FormPart)content.GetPropertyAsPersistableObject("FormPart");
            }
            if (content.HasProperty("LoadRule"))
            {
                this.LoadRule = (WorkflowRule)content.GetPropertyAsPersistableObject("LoadRule");
            }
            if (content.HasProperty("SubmitRule"))
            {
                this.SubmitRule = (WorkflowRule)content.GetPropertyAsPersistableObject("SubmitRule");
            }
            if (content.HasProperty("WorkflowStripLocation"))
            {
                // GetPropertyAsEnum returns an object, which is unboxed to the enum and then
                // widened to the nullable property type.
                this.WorkflowStripLocation = (SourceCode.Workflow.Design.Forms.Enums.WorkflowStripPosition)content.GetPropertyAsEnum("WorkflowStripLocation", typeof(SourceCode.Workflow.Design.Forms.Enums.WorkflowStripPosition));
            }
            if (content.HasProperty("WorkflowMessage"))
            {
                this.WorkflowMessage = content.GetPropertyAsString("WorkflowMessage");
            }
            if (content.HasProperty("WorkflowNavigateUrl"))
            {
                this.WorkflowNavigateUrl = content.GetPropertyAsString("WorkflowNavigateUrl");
            }
            if (content.HasProperty("WorkflowAfterSubmitID"))
            {
                this.WorkflowAfterSubmitID = content.GetPropertyAsGuid("WorkflowAfterSubmitID");
            }
            // Called last, after every setting of this class has been restored.
            base.OnLoad(content);
        }

        /// <summary>
        /// Hooks the rename handler, then writes this class's settings only when a form part
        /// exists; each value is skipped while it is at its empty state (Guid.Empty, null, or a
        /// nullable with no value), so unset values add no entries.
        /// </summary>
        protected override void OnSave(ISerializationInfo content)
        {
            HookPropertyChangingEvent(content);

            if (this._formPart != null)
            {
                content.SetProperty("FormPart", this.FormPart);
                if (this._stateID != Guid.Empty)
                {
                    content.SetProperty("StateID", this.StateID);
                }
                if (this._loadRule != null)
                {
                    // Because the check is on the field, a rule created only by reading LoadRule
                    // elsewhere is still written here.
                    content.SetProperty("LoadRule", this.LoadRule);
                }
                if (this._submitRule != null)
                {
                    content.SetProperty("SubmitRule", this.SubmitRule);
                }
                if (this._wfStripLocation.HasValue)
                {
                    content.SetProperty("WorkflowStripLocation", this.WorkflowStripLocation);
                }
                if (this._wfMessage != null)
                {
                    content.SetProperty("WorkflowMessage", this.WorkflowMessage);
                }
                if (this._wfNavigateUrl != null)
                {
                    content.SetProperty("WorkflowNavigateUrl", this.WorkflowNavigateUrl);
                }
                if (this._wfAfterSubmitID != Guid.Empty)
                {
                    content.SetProperty("WorkflowAfterSubmitID", this.WorkflowAfterSubmitID);
                }
            }
            // The base class saves its own state after this class's settings are written.
            base.OnSave(content);
        }

        /// <summary>
        /// The value-type and string settings are copied onto the base clone through the setters,
        /// so the copy raises its own change notifications. The form part and both rules get copies
        /// made by their own Clone methods, not shared references. When those fields are null, the
        /// clone keeps whatever the base clone gave it.
        /// </summary>
        public override T Clone<T>()
        {
            ClientEventPropertyWizardDefinition definition = base.Clone<ClientEventPropertyWizardDefinition>();
            definition.StateID = this._stateID;
            definition.WorkflowStripLocation = this._wfStripLocation;
            definition.WorkflowAfterSubmitID = this._wfAfterSubmitID;
            definition.WorkflowMessage = this._wfMessage;
            definition.WorkflowNavigateUrl = this._wfNavigateUrl;

            if (this._formPart != null)
            {
                definition.FormPart = this._formPart.Clone<FieldParts.FormPart>();
            }

            if (this._loadRule != null)
            {
                definition.LoadRule = this._loadRule.Clone<WorkflowRule>();
            }

            if (this._submitRule != null)
            {
                definition.SubmitRule = this._submitRule.Clone<WorkflowRule>();
            }

            // The as cast returns null when T is not compatible with
            // ClientEventPropertyWizardDefinition.
            return definition as T;
        }
    }
}
