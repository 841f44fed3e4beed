/*
 * Holds the settings of the SharePoint events wizard and turns them into a deployment task. OnLoad
 * and OnSave persist the properties under matching keys, Clone copies them and Dispose releases
 * them; most properties lazily create a default through their own setter so that change
 * notification fires. Execute adds the process XML fields and records the workflow's full name.
 * CreateEventsTask later puts that name into the task text and, through GetSettingsAsXmlNode, into
 * an XML settings resource. OnPrepareForDeployment attaches the task to one shared deployment
 * target per package and creates that target on first use.
 */
using System;
using System.Xml;
using System.Net;
using System.Linq;
using System.IO;
using System.ComponentModel;

using SourceCode.EnvironmentSettings.Client;
using SourceCode.SmartObjects.Authoring;
using SourceCode.SmartObjects.Client;
using SourceCode.SmartObjects.Management;

using SourceCode.Workflow.Design.Common;
using SourceCode.Workflow.Authoring;
using SourceCode.Workflow.ItemReferences;
using SourceCode.Workflow.Common.SharePoint;
using SourceCode.Workflow.Common.SharePoint.Events;
using SourceCode.Workflow.Design.Helpers;

using SourceCode.Configuration;

using SourceCode.Framework;
using SourceCode.Framework.Design;
using SourceCode.Framework.Deployment;

using SourceCode.Workflow.Design.SharePoint.Events.Common;
using SourceCode.Workflow.Design.SharePoint.SmartObjects.Common;

namespace SourceCode.Workflow.Design.SharePoint.Events
{
    /// <summary>
    /// This wizard handles all the properties of the SharePoint Events event object.
    /// </summary>
    [SourceCode.Framework.Design.K2Image(typeof(SourceCode.Workflow.Design.SharePoint.Events.SharePointEventsWizardImage))]
    public class EventsPropertyWizardDefinition : DefaultPropertyWizardDefinition
    {
        #region Fields
		/// <summary>
		/// Created on first read of DesignTimeValues; OnSave writes it even when it is still null.
		/// </summary>
		private DesignTimeValues _designTimeValues;
		private bool _runAdvancedMode;
		private bool _wizardHasExecuted;
		private ActionTypes _actionType;
		/// <summary>
		/// Index of the chosen action; -1, set by InitializeFields, means none and keeps the value
		/// out of OnSave.
		/// </summary>
		private int _selectedAction;
        private K2Field _k2ServerName;
        private K2Field _k2ManagementServerName;
        private K2Field _sharePointServiceSiteURL;
		/// <summary>
		/// Built by Execute from the process folder path and process name, then used in the
		/// deployment task text and the settings XML.
		/// </summary>
		private string _workflowFullName;
        /// <summary>
        /// Working item for the wizard; OnSave does not write it and its setter raises no change
        /// notification.
        /// </summary>
        private SPEventItem _currentItem;
        private SPEventItems _sharePointEvents;
        
        public DesignTimeValues DesignTimeValues
		{
            get
			{
                // Assigning through the property rather than the field raises change notification
                // for the new default.
                if (_designTimeValues == null)
				{
					this.DesignTimeValues = new DesignTimeValues();
				}
                return _designTimeValues;
            }
			set
			{
                base.OnNotifyPropertyChanged("DesignTimeValues", ref _designTimeValues, value);
            }
        }

        public bool RunAdvancedMode
		{
            get
			{
                return _runAdvancedMode;
            }
			set
			{
                base.OnNotifyPropertyChanged("RunAdvancedMode", ref _runAdvancedMode, value);
            }
        }

		/// <summary>
		/// Indicates whether the wizard has been run
		/// </summary>
		public bool WizardHasExecuted
		{
            get
            {
                return _wizardHasExecuted;
            }
            set
            {
                base.OnNotifyPropertyChanged("WizardHasExecuted", ref _wizardHasExecuted, value);
            }
        }

		/// <summary>
		/// The action type selected.
		/// </summary>
		public ActionTypes ActionType
		{
			get
			{
				return _actionType;
			}
			set
			{
				OnNotifyPropertyChanged("ActionType", ref _actionType, value);
			}
		}

		public int SelectedAction
		{
			get
			{
				return _selectedAction;
			}
			set
			{
				OnNotifyPropertyChanged("SelectedAction", ref _selectedAction, value);
			}
		}

        /// <summary>
        /// Critical field K2Server/Host Server
        /// </summary>
        public K2Field K2ServerName
        {
            get
            {
                // Set the first time it is called
				if (_k2ServerName == null)
				{
				    // The first read creates an empty field owned by this wizard and assigns it
				    // through the setter, so the change is reported.
				    this.K2ServerName = new K2Field(this);
				}
                return _k2ServerName;
            }
            set
            {
                base.OnNotifyPropertyChanged("K2ServerName", ref _k2ServerName, value);
            }
        }

        /// <summary>
        /// Critical field K2ManagementServerName
        /// </summary>
        public K2Field K2ManagementServerName
        {
            get
            {
                // Set the first time it is called
				if (_k2ManagementServerName == null)
				{
					this.K2ManagementServerName = new K2Field(this);
				}
                return _k2ManagementServerName;
            }
            set
            {
                base.OnNotifyPropertyChanged("K2ManagementServerName", ref _k2ManagementServerName, value);
            }
        }

		public K2Field SharePointServiceSiteURL
		{
			get
			{
				// Set the first time it is called
				if (_sharePointServiceSiteURL == null)
				{
					this.SharePointServiceSiteURL = new K2Field(this);
				}
				return _sharePointServiceSiteURL;
			}
			set
			{
				base.OnNotifyPropertyChanged("SharePointServiceSiteURL", ref _sharePointServiceSiteURL, value);
			}
		}

		public string WorkflowFullName
		{
			get
			{
				// A null name reads as an empty string, which is stored on the first read.
				if (_workflowFullName == null) this.WorkflowFullName = "";

				return _workflowFullName;
			}
			set
			{
				OnNotifyPropertyChanged("WorkflowFullName", ref _workflowFullName, value);
			}
		}

		public SPEventItem CurrentItem
		{
			get
			{
				// Created directly on the field, so no change notification is raised.
				if (_currentItem == null)
					_currentItem = new SPEventItem();

				return _currentItem;
			}
			set
			{
				_currentItem = value;
			}
		}

		public SPEventItems SharePointEvents
		{
			get
			{
				// The list is created with this wizard as its owner.
				if (_sharePointEvents == null)
					SharePointEvents = new SPEventItems(this);

				return _sharePointEvents;
			}
			set
			{
				OnNotifyPropertyChanged("SharePointEvents", ref _sharePointEvents, value);
			}
		}

        #endregion

        #region Constructors

        /// <summary>
        /// Constructs a new instance of the EventsPropertyWizardDefinition class.
        /// </summary>
        public EventsPropertyWizardDefinition()
        {
			// Sets ActionType to Manage and SelectedAction to -1 directly on the fields, before
			// any load.
			this.InitializeFields();
        }

        /// <summary>
        /// Constructs a new instance of the EventsPropertyWizardDefinition class based on given parameters.
        /// </summary>
        /// <param name="registeredPropertyWizard">PropertyWizardElement to attach to.</param>
        public EventsPropertyWizardDefinition(SourceCode.Configuration.PropertyWizardElement registeredPropertyWizard)
            : base(registeredPropertyWizard)
        {
            InitializeFields();
        }
        #endregion

        #region Methods

        #region Initialization Methods

        /// <summary>
        /// Loads component specific properties.
        /// </summary>
        protected override void OnLoad(ISerializationInfo content)
        {
			base.OnLoad(content);

			// Each property is restored only when the saved content has it, so partial content
			// keeps the lazy defaults.
			if (content.HasProperty("DesignTimeValues"))
			{
				this.DesignTimeValues = (DesignTimeValues)content.GetPropertyAsPersistableObject("DesignTimeValues");
			}
			if (content.HasProperty("RunAdvancedMode"))
			{
				this.RunAdvancedMode = content.GetPropertyAsBoolean("RunAdvancedMode");
			}
			if (content.HasProperty("WizardHasExecuted"))
			{
				this.WizardHasExecuted = content.GetPropertyAsBoolean("WizardHasExecuted");
			}
			if (content.HasProperty("ActionType"))
			{
				this.ActionType = (ActionTypes)content.GetPropertyAsEnum("ActionType", typeof(ActionTypes));
			}
			if (content.HasProperty("SelectedAction"))
			{
				this.SelectedAction = content.GetPropertyAsInteger("SelectedAction");
			}
			if(content.HasProperty("K2ServerName"))
			{
                this.K2ServerName = (K2Field)content.GetPropertyAsPersistableObject("K2ServerName");
            }
			if(content.HasProperty("K2ManagementServerName"))
			{
                this.K2ManagementServerName = (K2Field)content.GetPropertyAsPersistableObject("K2ManagementServerName");
            }
			if (content.HasProperty("WorkflowFullName"))
			{
				this.WorkflowFullName = content.GetPropertyAsString("WorkflowFullName");
			}
			// The stored key is SharePointWorkflowServiceSiteURL rather than the property name;
			// OnSave writes the same key.
			if (content.HasProperty("SharePointWorkflowServiceSiteURL"))
            {
				this.SharePointServiceSiteURL = (K2Field)content.GetPropertyAsPersistableObject("SharePointWorkflowServiceSiteURL");
			}
			if (content.HasProperty("SharePointEvents"))
			{
				// The list is filled in place instead of being replaced through the setter, so no
				// change notification is raised for it.
				if (_sharePointEvents == null)
				{
				    this._sharePointEvents = new SPEventItems(this);
				}
				content.GetListProperty("SharePointEvents", this._sharePointEvents);
			}

            #region K2ManagementServerName Initialization
            // Reading the property creates an empty field when none was loaded, so a missing or
            // part-less management server name is replaced by the default SmartObject field from
            // the environment settings.
            if (this.K2ManagementServerName != null && this.K2ManagementServerName.Parts.Count == 0)
            {
                this.K2ManagementServerName = DesignHelper.GetDefaultFieldFromEnvironment(typeof(EnvironmentSettings.SmartObjectField));
            }
            #endregion
			#region Remove any references to the web service url field
			// Runs after the loads above, so any site URL parts restored from
			// SharePointWorkflowServiceSiteURL are emptied again on every load.
			this.RemoveOldWebServiceUrlRefs();
			#endregion
		}

        /// <summary>
        /// Saves component specific properties.
        /// </summary>
        protected override void OnSave(ISerializationInfo content)
        {
            base.OnSave(content);

			// Fields are read directly so that saving never creates the lazy defaults; these four
			// values are written unconditionally.
			content.SetProperty("DesignTimeValues", this._designTimeValues);
			content.SetProperty("RunAdvancedMode", this._runAdvancedMode);
			content.SetProperty("WizardHasExecuted", this._wizardHasExecuted);
			content.SetProperty("ActionType", this._actionType);
			// -1 means no action was chosen, so the key is omitted and OnLoad keeps the default.
			if (this._selectedAction > -1) content.SetProperty("SelectedAction", this._selectedAction);

			// Null or empty K2 fields, an empty workflow name and an empty event list are all left
			// out of the content.
			if (!K2Field.IsNullOrEmpty(this._k2ServerName))
			{
                content.SetProperty("K2ServerName", this._k2ServerName);
            }
			if (!K2Field.IsNullOrEmpty(this._k2ManagementServerName))
			{
                content.SetProperty("K2ManagementServerName", this._k2ManagementServerName);
            }
			if (!string.IsNullOrEmpty(this._workflowFullName))
			{
				content.SetProperty("WorkflowFullName", this._workflowFullName);
			}
			if (!K2Field.IsNullOrEmpty(this._sharePointServiceSiteURL))
			{
				content.SetProperty("SharePointWorkflowServiceSiteURL", this._sharePointServiceSiteURL);
			}
			if (this._sharePointEvents != null && this._sharePointEvents.Count > 0)
			{
				content.SetListProperty("SharePointEvents", this._sharePointEvents);
			}
        }

        /// <summary>
        /// Creates the package content to install any webserver dependencies.
        /// </summary>
        protected override void OnPrepareForDeployment(DeploymentPackage package)
        {
			// Every wizard in the package shares the target under this name: the first one creates
			// it with its task, and later ones append their task to it.
			string GROUP_TARGET_NAME = "SharePoint Events Process Deployment";

			DeploymentTarget deploymentTarget = null;

			if (!package.Targets.Contains(GROUP_TARGET_NAME))
			{
				deploymentTarget = new DeploymentTarget(this);
				deploymentTarget.Text = "SharePoint Events Process Deployment";
				deploymentTarget.Description = "This target executes all the deployment tasks required to configure and set up SharePoint Eventing Integration.";
				deploymentTarget.Tasks.Add(this.CreateEventsTask());
				// The target and its task both use execution order 2.
				deploymentTarget.ExecutionOrder = 2;
				package.Targets.Add(deploymentTarget);
			}
			else
			{
				deploymentTarget = package.Targets[GROUP_TARGET_NAME];
				deploymentTarget.Tasks.Add(this.CreateEventsTask());
			}

			deploymentTarget = null;
        }

        /// <summary>
        /// Performs a deep clone operation of the current component instance.
        /// </summary>
        public override T Clone<T>()
        {
            // Only the members set below are handled here; K2 fields are deep-cloned and only when
            // they hold a value, so an empty source leaves the clone's field to its lazy default.
            var obj = base.Clone<EventsPropertyWizardDefinition>();

			obj.ActionType = this._actionType;

			if (!K2Field.IsNullOrEmpty(this._k2ServerName))
			{
                obj.K2ServerName = this._k2ServerName.Clone<K2Field>();
            }
			if (!K2Field.IsNullOrEmpty(this._k2ManagementServerName))
			{
				obj.K2ManagementServerName = this._k2ManagementServerName.Clone<K2Field>();
			}
			if (!K2Field.IsNullOrEmpty(this._sharePointServiceSiteURL))
			{
				obj.SharePointServiceSiteURL = this._sharePointServiceSiteURL.Clone<K2Field>();
			}
			
			obj.RunAdvancedMode = this._runAdvancedMode;

			if (this._sharePointEvents != null && this._sharePointEvents.Count > 0)
			{
				foreach (SPEventItem item in this._sharePointEvents)
				{
					// Each event is cloned and added through the clone's SharePointEvents getter,
					// which creates a list owned by the clone.
					obj.SharePointEvents.Add(item.Clone<SPEventItem>());
				}
			}

            return obj as T;
        }

        /// <summary>
        /// Disposes of temporary objects and fields.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // Owned objects are disposed only on an explicit dispose; the references are cleared
            // either way.
            if (disposing)
            {
                if (this._k2ServerName != null) this._k2ServerName.Dispose();
                if (this._k2ManagementServerName != null) this._k2ManagementServerName.Dispose();
                if (this._sharePointServiceSiteURL != null) this._sharePointServiceSiteURL.Dispose();
                if (this._sharePointEvents != null) this._sharePointEvents.Dispose();
				if (this._designTimeValues != null)
				{
					this._designTimeValues.Dispose();
				}
			}

            this._sharePointServiceSiteURL = null;
            this._sharePointEvents = null;
            this._currentItem = null;
			this._designTimeValues = null;
			this._workflowFullName = null;
            this._k2ServerName = null;
            this._k2ManagementServerName = null;

            base.Dispose(disposing);
        }

        /// <summary>
        /// Executes the wizard to create the process
        /// </summary>
        /// <param name="CurrentProcess">The object that represents the current process panel.</param>
        /// <param name="CredCache">Credentials cache for the web service proxy.</param>
        public void Execute(Process CurrentProcess, CredentialCache CredCache)
        {
			var cp = new ConfigureProcess();
			cp.AddProcessXmlFields(CurrentProcess, this);
			// Set after the fields are added; a process named Approve in folder Sales gives
			// Sales\Approve, which CreateEventsTask later uses.
			this.WorkflowFullName = CurrentProcess.ServerFolderPath + "\\" + CurrentProcess.Name;
        }

        #region Idle Methods
        /// <summary>
        /// Initializes the fields.
        /// </summary>
        private void InitializeFields()
        {
			this._actionType = ActionTypes.Manage;
			this._selectedAction = -1;
        }
        #endregion

        #endregion

		#region Deployment Tasks
		private DeploymentTask CreateEventsTask()
		{
			// The task type and texts come from resources, and the task assembly is loaded from
			// the configuration folder.
			var eventsTask = new DeploymentTask
			{
				Text = EventsResources.taskText + this.WorkflowFullName,
				Description = EventsResources.taskDescription,
				AssemblyFile = Path.Combine(ConfigurationManager.ConfigurationFolder, "SourceCode.DeploymentTasks.dll"),
				Type = EventsResources.taskType
			};

			// Add the settings as a resource
			string nodeSettings = this.GetSettingsAsXmlNode();
			// The whole settings XML travels as a Content resource named EventsSettings.
			DeploymentTaskResource deploymentResource = new DeploymentTaskResource("EventsSettings", ResourceValueTypes.Content, nodeSettings);
			eventsTask.Resources.Add(deploymentResource);

			eventsTask.ExecutionOrder = 2;

			return eventsTask;
		}

		public string GetSettingsAsXmlNode()
		{
			// The root node is never appended to its document but still belongs to it, so
			// CreateElement and CreateAttribute can use its OwnerDocument.
			XmlNode tableList = new XmlDocument().CreateNode(XmlNodeType.Element, "K2Events", string.Empty);
			// Builds K2Events > BuildTask Name=K2Events with one Variable per server setting and
			// the workflow name. Inside it goes a nested BuildTask Name=K2SharePointEvents holding
			// one SPEvent Variable per event, whose Value is that event's XML.
			XmlNode table = this.AddEventsTable(tableList, "K2Events");
			this.AddEventsTableEntry(table, "K2ServerName", this.GetK2ServerDefinition());
			this.AddEventsTableEntry(table, "K2ManagementServerName", this.GetK2ManagementServerDefinition());
			this.AddEventsTableEntry(table, "SharePointServiceSiteURL", this.GetSharePointServiceSiteURLDefinition());
			this.AddEventsTableEntry(table, "WorkflowFullName", this.WorkflowFullName);

            XmlNode eventsTable = this.AddEventsTable(table, "K2SharePointEvents");

            foreach (SPEventItem item in this.SharePointEvents)
            {
                this.AddEventsTableEntry(eventsTable, "SPEvent", item.GetXML());
            }

			// Returns the XML text of the root node, not the node itself.
			return tableList.OuterXml.ToString();
		}

		private string GetSharePointServiceSiteURLDefinition()
		{
			try
			{
				string newValue = "";
				// Artifact library parts become placeholders carrying their field name, and other
				// parts contribute their design-time value; a literal part srv- followed by a
				// library field Name gives
				// srv-{ArtifactLibraryFieldPart:SharePointServiceSiteURL:Name}.
				foreach (K2FieldPart part in this.SharePointServiceSiteURL.Parts)
				{
					if (part is ArtifactLibraryFieldPart)
					{
						string fieldName = (part as ArtifactLibraryFieldPart).FieldName;
						newValue += "{ArtifactLibraryFieldPart:SharePointServiceSiteURL:" + fieldName + "}";
					}
                    else
                    {
                        newValue += part.DesignTimeValue;
                    }
				}
				return newValue;
			}
			catch
			{
				// If walking the parts throws, the field's whole design-time value is returned
				// instead.
				return this.SharePointServiceSiteURL.DesignTimeValue;
			}
		}
        private string GetK2ServerDefinition()
        {
                 try
			    {
				    string newValue = "";
				    // Same part walk as the site URL definition, with K2Server as the middle
				    // segment of each placeholder.
				    foreach (K2FieldPart part in this.K2ServerName.Parts)
				    {
					    if (part is ArtifactLibraryFieldPart)
					    {
						    string fieldName = (part as ArtifactLibraryFieldPart).FieldName;
						    newValue += "{ArtifactLibraryFieldPart:K2Server:" + fieldName + "}";
					    }
                        else
                        {
                            newValue += part.DesignTimeValue;
                        }
				    }
				    return newValue;
			    }
			catch
			{
				return this.K2ServerName.DesignTimeValue;
			}
        }
        private string GetK2ManagementServerDefinition()
        {

			    try
			    {
				    string newValue = "";
				    // Same part walk, with K2ManagementServer as the middle segment of each
				    // placeholder.
				    foreach (K2FieldPart part in this.K2ManagementServerName.Parts)
				    {
					    if (part is ArtifactLibraryFieldPart)
					    {
						    string fieldName = (part as ArtifactLibraryFieldPart).FieldName;
						    newValue += "{ArtifactLibraryFieldPart:K2ManagementServer:" + fieldName + "}";
					    }
                        else
                        {
                            newValue += part.DesignTimeValue;
                        }
				    }
				    return newValue;
			    }
			    catch
			    {
				    return this.K2ManagementServerName.DesignTimeValue;
			    }
        }
		
		private XmlNode AddEventsTable(XmlNode exportWorkflowTables, string profileName)
		{
			// Each table is a BuildTask element named by profileName and appended to the given
			// parent.
			var tableElem = this.CreateElement(exportWorkflowTables, "BuildTask");
			this.CreateAttribute(tableElem, "Name", profileName);
			return tableElem;
		}

		private void AddEventsTableEntry(XmlNode exportWorkflowTable, string name, string value)
		{
			// An event's XML is stored as a plain attribute value, so the document escapes it when
			// OuterXml is produced.
			var entryElem = this.CreateElement(exportWorkflowTable, "Variable");
			this.CreateAttribute(entryElem, "Name", name);
			this.CreateAttribute(entryElem, "Value", value);
		}

		private void CreateAttribute(XmlNode node, string name, string val)
		{
			// Uses the node's OwnerDocument, so the node must belong to a document; the attribute
			// is appended first and given its value afterwards.
			var attr = node.OwnerDocument.CreateAttribute(name);
			node.Attributes.Append(attr);
			attr.Value = val;
		}

		private XmlElement CreateElement(XmlNode parent, string name)
		{
			var elem = parent.OwnerDocument.CreateElement(name);
			parent.AppendChild(elem);
			return elem;
		}

		private void RemoveOldWebServiceUrlRefs()
		{
			// Empties the site URL field's parts; OnLoad calls this as its last step.
			this.SharePointServiceSiteURL.Parts.Clear();
		}
		#endregion

        #endregion
    }
}
