/*
 * Holds the settings collected for starting a process from a form: the chosen form and state, the
 * start rule with its action, the folio, an item reference mapping and two flags. OnSave writes
 * only the values that are set. OnLoad reads them back, but first converts an older page-based XML
 * layout into a form definition so it can recover the form, state and rule from it.
 * OnPrepareForDeployment packs every setting into one dictionary inside a new deployment task.
 * That task joins a shared target which, together with its assembly dependencies, is created only
 * when the package does not already have it. The static Add and Get find the first instance
 * attached to a process, or attach one, creating the process's wizard definition from
 * configuration when it is missing.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using SourceCode.Configuration;
using SourceCode.Framework;
using SourceCode.Workflow.Design.Forms.Interfaces;
using SourceCode.Workflow.Design.Forms.Resources;
using SourceCode.Framework.Design;
using SourceCode.Workflow.Authoring;
using SourceCode.Hosting.Client.BaseAPI;
using SourceCode.Framework.Serialization;
using SourceCode.Hosting.Calculations;
using SourceCode.Workflow.Design.Forms.Enums;
using System.Xml;
using SourceCode.Forms.Authoring;
using SourceCode.Workflow.Design.Forms.FieldParts;
using SourceCode.Workflow.Design.Forms.Utilities;
using System.Xml.XPath;

namespace SourceCode.Workflow.Design.Forms
{
    /// <summary>
    /// This object represents the data collected when running the SmartForms Run Form Wizard
    /// </summary>
    [K2Image(typeof(ProcessWizardImage))]
    public sealed class ProcessPropertyWizardDefinition : PropertyWizardDefinition, IProcessWizardData
    {
        #region Constructors

        /// <summary>
        /// Creates an instance with no registered property wizard; the static Add uses the private
        /// constructor instead.
        /// </summary>
        public ProcessPropertyWizardDefinition()
        {
        }

        /// <summary>
        /// On Deserialization of the Wizard for this Action, the Action initializes itself with the RegisteredWizard.
        /// This constructor
        /// </summary>
        /// <param name="registeredPropertyWizard"></param>
        private ProcessPropertyWizardDefinition(PropertyWizardElement registeredPropertyWizard)
            : base(registeredPropertyWizard)
        {
        }

        #endregion

        #region Constants

        /// <summary>
        /// Key read only in OnLoad's pre-1.02 branch; OnSave never writes it, and the same holds
        /// for the action key below.
        /// </summary>
        private const string FieldName_ruleID = "_ruleID";

        private const string FieldName_actionID = "_actionID";

        private const string FieldName_makeDefaultState = "_makeDefaultState";

        /// <summary>
        /// StateID is saved under "_stateID", while the pre-1.02 layout kept it under
        /// "_selectedState", which OnLoad reads separately.
        /// </summary>
        private const string FieldName_selectedState = "_stateID";

        private const string FieldName_modifiedDate = "_modifiedDate";

        private const string FieldName_skipFormUpdate = "_skipFormUpdate";

        private const string FieldName_moveAction = "_moveAction";

        #endregion

        #region Fields

        /// <summary>
        /// The selected form as a field whose first part is a FormPart; deployment reads ID, Name
        /// and StateName from it only when it has exactly one part.
        /// </summary>
        private K2Field _form;
        /// <summary>
        /// The current state of the Form that is being edited
        /// </summary>
        private Guid _stateID;
        /// <summary>
        /// DateTime.MinValue means unset and is not saved; set values are stored in UTC and
        /// converted back to local time on load.
        /// </summary>
        private DateTime _modifiedDate;

        private WorkflowRule _rule;
        /// <summary>
        /// indicate whether the current form state will be the Form View default state, or the start state
        /// </summary>
        private bool _makeDefaultState;

        /// <summary>
        /// get the Folio field for the CALRELIO Process
        /// </summary>
        private K2Field _folio;

        /// <summary>
        /// Saved only when non-null.
        /// </summary>
        WorkflowMapping _itemRef;

        /// <summary>
        /// When the saved content has no version, OnLoad sets Pre_102.
        /// </summary>
        WizardVersion _version;

        /// <summary>
        /// This flag and the move flag are saved only when true, so a missing key loads as false.
        /// </summary>
        private bool _skipFormUpdate;

        private bool _moveAction;

        #endregion

        #region Properties

        public WizardVersion Version
        {
            get { return _version; }
            set { OnNotifyPropertyChanged("Version", ref _version, value); }
        }

        public K2Field Form
        {
            get { return _form; }
            set { OnNotifyPropertyChanged("Form", ref _form, value); }
        }

        public Guid StateID
        {
            get { return _stateID; }
            // StateID, ModifiedDate, MakeDefaultState, SkipFormUpdate and MoveAction pass the
            // serialization key constants as the notified name, while the other properties pass
            // their own property names.
            set { OnNotifyPropertyChanged(FieldName_selectedState, ref _stateID, value); }
        }

        public DateTime ModifiedDate
        {
            get { return _modifiedDate; }
            set { OnNotifyPropertyChanged(FieldName_modifiedDate, ref _modifiedDate, value); }
        }

        public bool MakeDefaultState
        {
            get { return _makeDefaultState; }
            set { OnNotifyPropertyChanged(FieldName_makeDefaultState, ref _makeDefaultState, value); }
        }

        public K2Field Folio
        {
            get { return _folio; }
            set { OnNotifyPropertyChanged("Folio", ref _folio, value); }
        }

        public WorkflowRule StartRule
        {
            // Creates an empty WorkflowRule on first read, so OnLoad's legacy branch and
            // OnPrepareForDeployment can set and read rule members without a null check. Any read
            // therefore also leaves a rule that OnSave will persist.
            get { if (_rule == null) OnNotifyPropertyChanged("StartRule", ref _rule, new WorkflowRule()); return _rule; }
            set { OnNotifyPropertyChanged("StartRule", ref _rule, value); }
        }

        public string ProcessName
        {
            get
            {
                // Takes the fully qualified name of the Process found by CurrentProcess;
                // deployment sends it as the ProcessName resource.
                return CurrentProcess.GetFqn();
            }
        }

        public Process CurrentProcess
        {
            get
            {
                return FindContainerOfType<Process>();
            }
        }

        public WorkflowMapping ItemReferenceMapping
        {
            get { return _itemRef; }
            set { OnNotifyPropertyChanged("ItemReferenceMapping", ref _itemRef, value); }
        }

        public bool SkipFormUpdate
        {
            get { return _skipFormUpdate; }
            set { OnNotifyPropertyChanged(FieldName_skipFormUpdate, ref _skipFormUpdate, value); }
        }

        public bool MoveAction
        {
            get { return _moveAction; }
            set { OnNotifyPropertyChanged(FieldName_moveAction, ref _moveAction, value); }
        }

        #endregion

        #region PersistableContainerObject Implementation

        /// <summary>
        /// Populate the ContentElement
        /// </summary>
        protected override void OnSave(ISerializationInfo content)
        {
            // Version is always written, even at its default, so a definition saved here never
            // reloads as Pre_102.
            content.SetProperty("Version", (System.Enum)_version);

            if (_form != null)
                content.SetProperty("Form", (PersistableObject)_form);

            // Guid.Empty is skipped, so a definition with no state loads with StateID left empty.
            if (_stateID != Guid.Empty)
                content.SetProperty(FieldName_selectedState, _stateID);
            
            // Converted to UTC for storage. For example, 10:00 local at UTC+2 is stored as 08:00
            // UTC, and OnLoad's ToLocalTime turns it back into 10:00 in the same zone.
            if (_modifiedDate != DateTime.MinValue)
                content.SetProperty(FieldName_modifiedDate, _modifiedDate.ToUniversalTime());

            if (_makeDefaultState)
                content.SetProperty(FieldName_makeDefaultState, _makeDefaultState);

            // A folio with no parts is treated as unset and not written.
            if (_folio != null && _folio.Parts.Count > 0)
                content.SetProperty("Folio", _folio);

            // Because the StartRule getter creates the rule, any earlier read of StartRule causes
            // a rule to be saved here.
            if (_rule != null)
                content.SetProperty("StartRule", _rule);

            if (_itemRef != null)
                content.SetProperty("ItemReferenceMapping", ItemReferenceMapping);

            if (_skipFormUpdate)
                content.SetProperty(FieldName_skipFormUpdate, _skipFormUpdate);

            if (_moveAction)
                content.SetProperty(FieldName_moveAction, _moveAction);

            // Base content is written after this class's own properties.
            base.OnSave(content);
        }

        /// <summary>
        /// Load ContentElement
        /// </summary>
        /// <param name="content"></param>
        protected override void OnLoad(ISerializationInfo content)
        {
            #region Pre1.02

            // Pre-1.02 data kept the form as page XML. The branch renames page terms to form
            // terms, wraps the page as a form definition and rebuilds Form and StartRule from it.
            // The modern keys read afterwards can overwrite these values.
            if (content.HasProperty("_pageXml"))
            {
                string pageXml = content.GetPropertyAsString("_pageXml");
                if (!string.IsNullOrEmpty(pageXml))
                {
                    XmlDocument doc = new XmlDocument();
                    // LoadXml throws on malformed XML, which aborts the whole load.
                    doc.LoadXml(pageXml);
                    // Each query matches attribute values and rewrites them in place, turning Page
                    // into Form and PageParameter into FormParameter on the Type, SourceType and
                    // TargetType attributes.
                    foreach (XmlNode node in doc.SelectNodes("//*[@Type='Page']"))
                        node.Attributes["Type"].Value = "Form";

                    foreach (XmlNode node in doc.SelectNodes("//*[@SourceType='PageParameter']"))
                        node.Attributes["SourceType"].Value = "FormParameter";

                    foreach (XmlNode node in doc.SelectNodes("//*[@TargetType='PageParameter']"))
                        node.Attributes["TargetType"].Value = "FormParameter";

                    foreach (XmlNode node in doc.SelectNodes("//*[@SourceType='Page']"))
                        node.Attributes["SourceType"].Value = "Form";

                    foreach (XmlNode node in doc.SelectNodes("//*[@TargetType='Page']"))
                        node.Attributes["TargetType"].Value = "Form";

                    // Handlers of type Always become type If.
                    foreach (XmlNode node in doc.SelectNodes("//Handler[@Type='Always']"))
                        node.Attributes["Type"].Value = "If";

                    // The old attribute is held before the new FormID attribute is appended, so
                    // its value can be copied and it can then be removed. The result is a rename
                    // that keeps the value.
                    foreach (XmlNode node in doc.SelectNodes("//*[@PageID]"))
                    {
                        XmlAttribute attr = node.Attributes["PageID"];
                        node.Attributes.Append(doc.CreateAttribute("FormID"));
                        node.Attributes["FormID"].Value = attr.Value;
                        node.Attributes.Remove(attr);
                    }

                    // Property names stored as element text are renamed too, not only attributes.
                    foreach (XmlNode node in doc.SelectNodes("//Property/Name[text()='PageID']"))
                        node.InnerText = "FormID";

                    // Builds a Forms root containing one Form element that takes the attributes
                    // and inner XML of the first Page element. The renames above change attribute
                    // values, not element names, so //Page still matches.
                    XmlDocument formDoc = new XmlDocument();
                    XmlElement formsNode = formDoc.CreateElement("Forms");
                    XmlElement formNode = formDoc.CreateElement("Form");
                    XmlNode pageNode = doc.SelectSingleNode("//Page");
                    foreach (XmlAttribute attr in pageNode.Attributes)
                    {
                        XmlAttribute newAttr = formDoc.CreateAttribute(attr.LocalName);
                        newAttr.Value = attr.Value;
                        formNode.Attributes.Append(newAttr);
                    }
                    formNode.InnerXml = pageNode.InnerXml;
                    formsNode.AppendChild(formNode);
                    formDoc.AppendChild(formsNode);

                    // The form object is built from the wrapped XML and disposed when the lookup
                    // is done.
                    using (SourceCode.Forms.Authoring.Form smartForm = new SourceCode.Forms.Authoring.Form(formDoc.OuterXml))
                    {
                        // The state is recovered only if the old state key exists and that state
                        // is present in the form. The rule and then the action are resolved only
                        // within that state.
                        if (content.HasProperty("_selectedState"))
                        {
                            StateID = content.GetPropertyAsGuid("_selectedState");
                            if (smartForm.States.Contains(this.StateID))
                            {
                                var currentState = smartForm.States[this.StateID];
                                // The FormPart records the form's GUID, name and the state's name,
                                // which deployment later reads back.
                                var fPart = new FormPart();
                                fPart.ID = smartForm.Guid;
                                fPart.Name = smartForm.Name;
                                fPart.StateName = currentState.Name;
                                Form = new K2Field(fPart);
                                if (content.HasProperty(FieldName_ruleID))
                                {
                                    Guid ruleId = content.GetPropertyAsGuid(FieldName_ruleID);
                                    // The saved rule ID is an event key within the state; from
                                    // that event the rule keeps its definition, instance and
                                    // subform GUIDs.
                                    if (currentState.Events.Contains(ruleId))
                                    {
                                        var rule = currentState.Events[ruleId];
                                        StartRule.RuleID = rule.DefinitionGuid;
                                        StartRule.InstanceID = rule.InstanceGuid;
                                        StartRule.SubformID = rule.SubFormGuid;
                                        if (content.HasProperty(FieldName_actionID))
                                        {
                                            // Searches every handler's actions for the saved
                                            // action GUID. The flag and two breaks stop at the
                                            // first match, and only its DefinitionGuid is kept.
                                            Guid actionId = content.GetPropertyAsGuid(FieldName_actionID);
                                            bool foundAction = false;
                                            foreach (SourceCode.Forms.Authoring.Eventing.Handler reactionHandler in rule.Handlers)
                                            {
                                                foreach (SourceCode.Forms.Authoring.Eventing.Action action in reactionHandler.Actions)
                                                {
                                                    if (action.Guid == actionId)
                                                    {
                                                        StartRule.Action.ActionID = action.DefinitionGuid;
                                                        foundAction = true;
                                                        break;
                                                    }
                                                }

                                                if (foundAction)
                                                    break;
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                    pageXml = null;
                    doc = null;
                    formDoc = null;
                }
            }
            #endregion

            // Data without a version key is marked Pre_102.
            if (content.HasProperty("Version"))
                Version = (WizardVersion)content.GetPropertyAsEnum("Version", typeof(WizardVersion));
            else
                Version = WizardVersion.Pre_102;

            // Modern keys are read after the legacy branch, so when both exist these values
            // replace the ones derived from page XML.
            if (content.HasProperty("Form"))
                Form = (K2Field)content.GetPropertyAsPersistableObject("Form");

            if (content.HasProperty(FieldName_selectedState))
                StateID = content.GetPropertyAsGuid(FieldName_selectedState);

            if (content.HasProperty(FieldName_modifiedDate))
                ModifiedDate = content.GetPropertyAsDateTime(FieldName_modifiedDate).ToLocalTime();

            if (content.HasProperty(FieldName_makeDefaultState))
                MakeDefaultState = content.GetPropertyAsBoolean(FieldName_makeDefaultState);

            if (content.HasProperty("Folio"))
                Folio = (K2Field)content.GetPropertyAsPersistableObject("Folio");

            // Replaces the whole rule, including any rule filled in by the legacy branch.
            if (content.HasProperty("StartRule"))
                StartRule = (WorkflowRule)content.GetPropertyAsPersistableObject("StartRule");

            if (content.HasProperty("ItemReferenceMapping"))
                ItemReferenceMapping = (WorkflowMapping)content.GetPropertyAsPersistableObject("ItemReferenceMapping");

            if (content.HasProperty(FieldName_skipFormUpdate))
                SkipFormUpdate = content.GetPropertyAsBoolean(FieldName_skipFormUpdate);

            if (content.HasProperty(FieldName_moveAction))
                MoveAction = content.GetPropertyAsBoolean(FieldName_moveAction);

            // Base content is read last, in the same order OnSave writes it.
            base.OnLoad(content);
        }

        protected override void OnPrepareForDeployment(SourceCode.Framework.Deployment.DeploymentPackage package)
        {
            // Each wizard adds its own task; the target it joins may be shared.
            var deployment = new SourceCode.Framework.Deployment.DeploymentTask();

            // The fixed label plus a new GUID gives each task distinct text, unlike the target,
            // which is matched by the label alone.
            deployment.Text = string.Format("{0}-{1}", "Forms Process DeploymentTask", Guid.NewGuid().ToString());
            deployment.Description = string.Empty;
            // The task runs the named type from the deployment assembly in the configuration
            // folder.
            deployment.AssemblyFile = Path.Combine(ConfigurationManager.ConfigurationFolder, @"SourceCode.Forms.Deployment.dll");
            deployment.Type = "SourceCode.Forms.Deployment.DeployTask";

            List<Dictionary<string, object>> item = new List<Dictionary<string, object>>();
            deployment.AddResource("ProcessResourceList", item);

            Dictionary<string, object> resource = new Dictionary<string, object>();
            resource.Add("Version", this._version.ToString());
            resource.Add("ModifiedDate", this._modifiedDate);
            // Form values are sent only when the form has exactly one part. Otherwise they fall
            // back to Guid.Empty or an empty string.
            resource.Add("FormID", _form != null && _form.Parts.Count == 1 ? ((FormPart)_form.Parts[0]).ID : Guid.Empty);
            resource.Add("FormName", _form != null && _form.Parts.Count == 1 ? ((FormPart)_form.Parts[0]).Name : string.Empty);
            resource.Add("StateID", _stateID);
            resource.Add("StateName", _form != null && _form.Parts.Count == 1 ? ((FormPart)_form.Parts[0]).StateName : string.Empty);
            // StartRule and its Action are created on read if absent, so an unset rule yields
            // empty GUIDs here instead of failing.
            resource.Add("RuleID", this.StartRule.RuleID);
            resource.Add("RuleInstanceID", this.StartRule.InstanceID);
            resource.Add("RuleSubformID", this.StartRule.SubformID);
            resource.Add("ActionID", this.StartRule.Action.ActionID);
            resource.Add("MakeDefaultState", _makeDefaultState);
            // The folio and the eventing overrides are written to strings by their writer methods.
            resource.Add("Folio", _folio.WriteFolioMapping());
            resource.Add("ItemOverrides", StartRule.EventingItemOverrides.WriteHandlerItems());
            resource.Add("HandlerID", this.StartRule.Action.HandlerID);
            resource.Add("PrecedingActionID", this.StartRule.Action.PrecedingActionID);
            resource.Add("FollowingActionID", this.StartRule.Action.FollowingActionID);
            resource.Add("ActionParameters", this.StartRule.Action.Mappings.Write()); 
            resource.Add("ProcessName", this.ProcessName);
            resource.Add("SkipFormUpdate", this._skipFormUpdate);
            resource.Add("MoveAction", this._moveAction);

            item.Add(resource);

            // The target starts as a new one bound to this wizard. It is swapped for an existing
            // target whose text equals the shared label, so that all such tasks share one target.
            bool foundTarget = false;
            var target = new SourceCode.Framework.Deployment.DeploymentTarget(this);
            foreach (SourceCode.Framework.Deployment.DeploymentTarget t in package.Targets)
            {
                if (t.Text == "Forms Process DeploymentTask")
                {
                    foundTarget = true;
                    target = t;
                    break;
                }
            }

            // The task is added to whichever target was chosen, before a new target is added to
            // the package.
            target.Tasks.Add(deployment);

            // Dependencies and the target are registered only when no shared target exists yet, so
            // later wizards in the same package add only their task.
            if (!foundTarget)
            {
                package.Dependencies.Add(new SourceCode.Framework.Deployment.DeploymentPackageDependency(Path.Combine(ConfigurationManager.ConfigurationFolder, @"SourceCode.HostClientAPI.dll")));
                package.Dependencies.Add(new SourceCode.Framework.Deployment.DeploymentPackageDependency(Path.Combine(ConfigurationManager.ConfigurationFolder, @"SourceCode.Forms.Management.dll")));
                package.Dependencies.Add(new SourceCode.Framework.Deployment.DeploymentPackageDependency(Path.Combine(ConfigurationManager.ConfigurationFolder, @"SourceCode.Forms.Deployment.dll")));
                package.Dependencies.Add(new SourceCode.Framework.Deployment.DeploymentPackageDependency(Path.Combine(ConfigurationManager.ConfigurationFolder, @"SourceCode.Forms.Deployment.Publish.dll")));
                package.Dependencies.Add(new SourceCode.Framework.Deployment.DeploymentPackageDependency(Path.Combine(ConfigurationManager.ConfigurationFolder, @"SourceCode.Security.Web.dll")));

                // When a host server context is available, the security assembly path comes from
                // the folder of the host context's own assembly; otherwise it comes from the
                // configuration folder.
                var hostServerContext = Hosting.Server.Interfaces.HostServerContext.Current;
                if (hostServerContext != null)
                {
                    var path = Path.GetDirectoryName(hostServerContext.GetType().Assembly.Location);
                    package.Dependencies.Add(new SourceCode.Framework.Deployment.DeploymentPackageDependency(Path.Combine(path, @"SourceCode.Security.Web.dll")));
                }
                else
                    package.Dependencies.Add(new SourceCode.Framework.Deployment.DeploymentPackageDependency(Path.Combine(ConfigurationManager.ConfigurationFolder, @"SourceCode.Security.Web.dll")));

                // This text is the label the search above matches, which lets later wizards in the
                // package find this target.
                target.Text = "Forms Process DeploymentTask";
                target.Description = string.Empty;
                target.ExecutionOrder = 2;

                package.Targets.Add(target);
            }

            // Base preparation runs after this wizard's task is in place.
            base.OnPrepareForDeployment(package);
        }

        public override T Clone<T>()
        {
            // The base clone comes first; nested objects are then cloned and value fields copied.
            ProcessPropertyWizardDefinition clone = base.Clone<ProcessPropertyWizardDefinition>();
            clone.Version = _version;
            if (_form != null)
                clone.Form = _form.Clone<K2Field>();
            clone.StateID = _stateID;
            clone.ModifiedDate = _modifiedDate;
            clone.MakeDefaultState = _makeDefaultState;
            if (_folio != null)
                clone.Folio = _folio.Clone<K2Field>();
            if (_rule != null)
                clone._rule = _rule.Clone<WorkflowRule>();
            if (_itemRef != null)
                clone.ItemReferenceMapping = _itemRef.Clone<WorkflowMapping>();
            clone.SkipFormUpdate = _skipFormUpdate;
            clone.MoveAction = _moveAction;
            // The as cast yields null when T is not compatible with this type.
            return clone as T;
        }

        #endregion

        #region Static Methods

        /// <summary>
        /// Add a process wizard definition to a process and return the newly added wizard.
        /// Will not add a duplicate wizard, should return a cached wizard in the case of duplicate requests
        /// </summary>
        public static ProcessPropertyWizardDefinition Add(Process process)
        {
            // A null process is rejected rather than returning null the way Get does.
            if (process == null)
                throw new ArgumentNullException("process");

            // An existing instance is returned, so repeated calls do not add a duplicate.
            ProcessPropertyWizardDefinition wizard = Get(process);
            if (wizard != null)
                return wizard;

            // A process without a wizard definition gets one built from the registered wizard
            // configuration; a missing registration throws.
            if (process.WizardDefinition == null)
            {
                WizardElement registeredWizard = ConfigurationManager.Wizards["Forms Process Wizard"];
                if (registeredWizard == null)
                    throw new Exception("The SmartForms Process Wizard has not been registered in the " +
                                        "file" + " file.");

                process.WizardDefinition = new DefaultWizardDefinition(registeredWizard);
            }

            // Searches again, this time within the wizard definition that may have just been
            // created, before a new instance is made.
            wizard = Get(process);
            if (wizard != null)
                return wizard;

            PropertyWizardElement registeredPropertyWizard = ConfigurationManager.PropertyWizards["Forms Process Property Wizard"];
            if (registeredPropertyWizard == null)
                throw new Exception("Default SmartForms wizard is not configured in configmanagement");

            wizard = new ProcessPropertyWizardDefinition(registeredPropertyWizard);
            // Once added, later Get calls return this instance.
            process.WizardDefinition.PropertyWizardDefinitions.Add(wizard);

            return wizard;
        }

        /// <summary>
        /// Retrieve the process wizard from the process
        /// </summary>
        public static ProcessPropertyWizardDefinition Get(Process process)
        {
            // A null at any level yields null instead of throwing.
            if (process == null || process.WizardDefinition == null || process.WizardDefinition.PropertyWizardDefinitions == null)
                return null;

            foreach (PropertyWizardDefinition property in process.WizardDefinition.PropertyWizardDefinitions)
            {
                // The first matching instance is returned; any later ones are ignored.
                if (property != null && property is ProcessPropertyWizardDefinition)
                    return property as ProcessPropertyWizardDefinition;
            }

            return null;
        }

        #endregion
    }
}
