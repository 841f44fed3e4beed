/*
 * Stores the InfoPath settings of a workflow process: its form templates, the chosen start form
 * and view, design-time values, and K2Field values for the folio, K2 server, InfoPath web service
 * site and SmartObject server. The definition sits in the process's
 * WizardDefinition.PropertyWizardDefinitions list, and the static helpers find, add, list or
 * remove it there. Constructors create empty members, so OnLoad can refill them in place and
 * OnSave writes back only members that hold data. Validate checks the templates' SmartObject
 * connections against the environment settings. OnPrepareForDeployment and PrepareForPackaging add
 * the template files and a publish task to the deployment package.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Xml;
using SourceCode.Data.SmartObjectsClient;
using SourceCode.EnvironmentSettings.Client;
using SourceCode.Framework;
using SourceCode.Framework.Collections;
using SourceCode.Framework.Deployment;
using SourceCode.Framework.Design;
using SourceCode.SharePoint.WebServices.Client;
using SourceCode.SmartObjects.Authoring;
using SourceCode.SmartObjects.Management;
using SourceCode.Workflow.Authoring;
using SourceCode.Workflow.Design.SharePoint;
using SourceCode.Workflow.Management;
using SourceCode.Workflow.Management.InfoPath;
using Resource = SourceCode.Workflow.Design.InfoPath.Resources.Resource;
using SourceCode.Configuration;

namespace SourceCode.Workflow.Design.InfoPath
{
	/// <summary>
	/// Carries the InfoPath settings of one process; GetOjbect, Add, GetAll and RemoveFromProcess
	/// locate it by its registered property wizard name.
	/// </summary>
	[K2ImageAttribute(typeof(InfopathActivityImage))]
	public class InfoPathProcessPropertyWizardDefinition : PropertyWizardDefinition, IExtenderConfigProvider
	{
		DesignTimeValues _designTimeValues;
		/// <summary>
		/// Saved under "StartFormTemplateGuid"; OnLoad uses it to match a template when the saved
		/// key finds none.
		/// </summary>
		Guid _startFormTemplateGuid = Guid.Empty;
		/// <summary>
		/// Key written by OnSave from FormTemplateItem.GetKey; OnLoad uses it to index
		/// FormTemplates.
		/// </summary>
		string _startFormTemplateKey;
		FormTemplateItem _startFormTemplate;
		FormTemplateCollection _formTemplates;
		string _startView;
        K2Field _folioField;
        K2Field _k2Server;
        K2Field _infoPathWebServiceSiteUrl;
        K2Field _smartObjectServerName;
        K2Field _smartObjectServerPort;

		public InfoPathProcessPropertyWizardDefinition()
		{
			// Creates non-null members at once, because OnLoad clears and fills _formTemplates
			// without creating it.
			initializeProperties();
		}

		public InfoPathProcessPropertyWizardDefinition(PropertyWizardElement registeredPropertyWizard)
			: base(registeredPropertyWizard)
		{
			initializeProperties();
		}

		public SourceCode.Workflow.Authoring.Process Process
		{
			get
			{
				// Resolves only when this object sits inside a WizardDefinition whose Parent is a
				// Process; otherwise it is null, and the deployment and external-template code
				// that dereferences Process would fail.
				if (Container != null && Container is WizardDefinition)
					return ((WizardDefinition)Container).Parent as Workflow.Authoring.Process;
				return null;
			}
		}

		public FormTemplateCollection FormTemplates
		{
			get { return _formTemplates; }
			set { OnNotifyPropertyChanged("FormTemplates", ref _formTemplates, value); }
		}

		public DesignTimeValues DesignTimeValues
		{
			get { return _designTimeValues; }
			set { OnNotifyPropertyChanged("DesignTimeValues", ref _designTimeValues, value); }
		}

		public bool HasFormTemplates
		{
			get { return _formTemplates != null && _formTemplates.Count > 0; }
		}

		public bool HasValidFormTemplates
		{
			// Beyond HasFormTemplates, also needs the collection to report that every item is
			// valid.
			get { return _formTemplates != null && _formTemplates.Count > 0 && _formTemplates.HasOnlyValidItems; }
		}

		string StartFormTemplateKey
		{
			get { return _startFormTemplateKey; }
			set { OnNotifyPropertyChanged("StartFormTemplateKey", ref _startFormTemplateKey, value); }
		}

		public FormTemplateItem StartFormTemplate
		{
			get { return _startFormTemplate; }
			set
			{
				// Before change notification, the incoming item's StartFormGuid is set to
				// Guid.Empty and that value is copied into _startFormTemplateGuid; a null value
				// leaves the stored guid as it is.
				if (value != null)
				{
					value.StartFormGuid = Guid.Empty;
					_startFormTemplateGuid = value.StartFormGuid;
				}
				OnNotifyPropertyChanged("StartFormTemplate", ref _startFormTemplate, value, true);
			}
		}

		public string StartView
		{
			get { return _startView; }
			set { OnNotifyPropertyChanged("StartView", ref _startView, value); }
		}

        public K2Field FolioField
        {
            get { return _folioField; }
            set { OnNotifyPropertyChanged("FolioField", ref _folioField, value); }
        }

        public K2Field K2Server
        {
            get { return _k2Server; }
            set { OnNotifyPropertyChanged("K2Server", ref _k2Server, value); }
        }

        public K2Field InfoPathWebServiceSiteUrl
        {
            get { return _infoPathWebServiceSiteUrl; }
            set { OnNotifyPropertyChanged("InfoPathWebServiceSiteUrl", ref _infoPathWebServiceSiteUrl, value); }
        }

        public K2Field SmartObjectServerName
        {
            get { return _smartObjectServerName; }
            set { OnNotifyPropertyChanged("SmartObjectServerName", ref _smartObjectServerName, value); }
        }

        public K2Field SmartObjectServerPort
        {
            get { return _smartObjectServerPort; }
            set { OnNotifyPropertyChanged("SmartObjectServerPort", ref _smartObjectServerPort, value); }
        }

        public List<FormTemplateCollection> ExternalTemplates
        {
            // Builds a new list on every read by scanning all projects, so repeated reads repeat
            // the scan.
            get { return getExternalTemplates(); }
        }

		protected override void Dispose(bool disposing)
		{
			// Managed members are disposed only when disposing is true; the references below are
			// cleared in both cases.
			if (disposing)
			{
				if (FormTemplates != null)
					foreach (FormTemplateItem formTemplate in FormTemplates)
					{
						// Each template's XSN is closed before the item itself is disposed.
						formTemplate.CloseXsn();
						formTemplate.Dispose();
					}

                if(_folioField != null)
                {
                    _folioField.Dispose();
                }

                if(_k2Server != null)
                {
                    _k2Server.Dispose();
                }

                if(_infoPathWebServiceSiteUrl != null)
                {
                    _infoPathWebServiceSiteUrl.Dispose();
                }

                if(_smartObjectServerName != null)
                {
                    _smartObjectServerName.Dispose();
                }

                if (_smartObjectServerPort != null)
                {
                    _smartObjectServerPort.Dispose();
                }
			}

			// Clearing the references also drops them on the finalizer path, where disposing is
			// false and nothing was disposed.
			_designTimeValues = null;
            _folioField = null;
			_formTemplates = null;
            _infoPathWebServiceSiteUrl = null;
            _k2Server = null;
            _smartObjectServerName = null;
            _smartObjectServerPort = null;
			_startFormTemplate = null;

			base.Dispose(disposing);
		}

        protected override void OnLoad(ISerializationInfo content)
		{
			base.OnLoad(content);
			// Clears the collection made by initializeProperties, so loading into an object that
			// already holds templates does not duplicate them.
			_formTemplates.Clear();

			if (content.HasProperty("FormTemplates"))
				content.GetListProperty("FormTemplates", _formTemplates);

			if (content.HasProperty("StartFormTemplateKey"))
			{
				StartFormTemplateKey = content.GetPropertyAsString("StartFormTemplateKey");
				if (content.HasProperty("StartFormTemplateGuid"))
					_startFormTemplateGuid = content.GetPropertyAsGuid("StartFormTemplateGuid");
				// Looks up by saved key first; when that gives null, the loop below takes the
				// template whose StartFormGuid equals the saved guid. With no break, the last
				// match wins: if templates A and B both match, B becomes the start form.
				StartFormTemplate = FormTemplates[StartFormTemplateKey];
				if(StartFormTemplate == null)
				{
					foreach (FormTemplateItem template in FormTemplates)
					{
						if (template.StartFormGuid == _startFormTemplateGuid)
							StartFormTemplate = template;
					}
				}
			}
			// Each property is read only when present, so content saved without it keeps the empty
			// value made by initializeProperties.
			if (content.HasProperty("DesignTimeValues"))
				DesignTimeValues = (DesignTimeValues)content.GetPropertyAsPersistableObject("DesignTimeValues");
			if (content.HasProperty("StartView"))
				StartView = content.GetPropertyAsString("StartView");

			if (content.HasProperty("FolioField"))
				FolioField = (K2Field)content.GetPropertyAsPersistableObject("FolioField");
            if(content.HasProperty("K2Server"))
                K2Server = (K2Field)content.GetPropertyAsPersistableObject("K2Server");
            if (content.HasProperty("InfoPathWebServiceSiteUrl"))
                InfoPathWebServiceSiteUrl = (K2Field)content.GetPropertyAsPersistableObject("InfoPathWebServiceSiteUrl");
            if (content.HasProperty("SmartObjectServerName"))
                SmartObjectServerName = (K2Field)content.GetPropertyAsPersistableObject("SmartObjectServerName");
            if (content.HasProperty("SmartObjectServerPort"))
                SmartObjectServerPort = (K2Field)content.GetPropertyAsPersistableObject("SmartObjectServerPort");
		}

        protected override void OnSave(ISerializationInfo content)
		{
			base.OnSave(content);

			// Empty or missing members are not written, which is why OnLoad checks HasProperty
			// before each read.
			if (_formTemplates != null && _formTemplates.Count > 0)
				content.SetListProperty("FormTemplates", _formTemplates);
			if (StartFormTemplate != null && StartFormTemplate.IsValid())
			{
				// The key is recomputed from the current start template on every save, so a
				// renamed template is stored under its current key.
				StartFormTemplateKey = FormTemplateItem.GetKey(StartFormTemplate);
				content.SetProperty("StartFormTemplateKey", StartFormTemplateKey);
			}
			if (_designTimeValues != null)
				content.SetProperty("DesignTimeValues", _designTimeValues);
			if (!string.IsNullOrEmpty(_startView))
				content.SetProperty("StartView", _startView);
			
			// A K2Field is written only when it has at least one part; an empty field is left out.
			if (_folioField != null && _folioField.Parts.Count > 0)
				content.SetProperty("FolioField", _folioField);
            if (_k2Server != null && _k2Server.Parts.Count > 0)
                content.SetProperty("K2Server", _k2Server);
            if (_infoPathWebServiceSiteUrl != null && _infoPathWebServiceSiteUrl.Parts.Count > 0)
                content.SetProperty("InfoPathWebServiceSiteUrl", _infoPathWebServiceSiteUrl);
            if (_smartObjectServerName != null && _smartObjectServerName.Parts.Count > 0)
                content.SetProperty("SmartObjectServerName", SmartObjectServerName);
			
			if (_startFormTemplateGuid != Guid.Empty)
				content.SetProperty("StartFormTemplateGuid", _startFormTemplateGuid.ToString());

            // The port field is written without the null or Parts check applied to the other
            // fields.
            content.SetProperty("SmartObjectServerPort", SmartObjectServerPort);
		}

		public override T Clone<T>()
		{
			// The base clone supplies a new instance whose constructor already made empty members;
			// templates are cloned one by one into its collection.
			var clonedObject = base.Clone<InfoPathProcessPropertyWizardDefinition>();
			if (_formTemplates != null)
				foreach (FormTemplateItem template in _formTemplates)
					clonedObject.FormTemplates.Add(template.Clone<FormTemplateItem>());
			clonedObject.DesignTimeValues = _designTimeValues.Clone<DesignTimeValues>();
			clonedObject.StartFormTemplateKey = _startFormTemplateKey;
			// The start template is looked up by key in this object's collection, not in the
			// clone's.
			clonedObject.StartFormTemplate = _formTemplates[clonedObject.StartFormTemplateKey];
			clonedObject.StartView = _startView;
            clonedObject.FolioField = _folioField.Clone<K2Field>();
            clonedObject.K2Server = _k2Server.Clone<K2Field>();
            clonedObject.InfoPathWebServiceSiteUrl = _infoPathWebServiceSiteUrl.Clone<K2Field>();
            clonedObject.SmartObjectServerName = _smartObjectServerName.Clone<K2Field>();
            clonedObject.SmartObjectServerPort = _smartObjectServerPort.Clone<K2Field>();

            // Copied after the StartFormTemplate setter has run on the clone, so the clone keeps
            // this object's guid rather than the value that setter wrote.
            clonedObject._startFormTemplateGuid = _startFormTemplateGuid;
			return clonedObject as T;
		}

		protected override ValidationErrorCollection Validate()
		{
			ValidationErrorCollection vec = new ValidationErrorCollection(this);
			var hostServer = ConfigurationManager.HostServer;
			// Settings are first initialized from local data; the server is contacted only when a
			// host server is configured and no environment templates are loaded yet.
			EnvironmentSettingsManager esm = new EnvironmentSettingsManager(false) { ConnectionString = hostServer };
			esm.InitializeSettingsManager(false);
			if (!string.IsNullOrEmpty(hostServer) && esm.EnvironmentTemplates.Count <= 0)
			{
				// Connect, re-initialize with true, then disconnect, in that order.
				esm.ConnectToServer();
				esm.InitializeSettingsManager(true);
				esm.Disconnect();
			}

			// Templates whose XSN is not open are opened here so that CurrentSOMethods can be read
			// from them.
			foreach (FormTemplateItem template in _formTemplates)
			{
				if (!template.HasOpenXsn)
				{
					template.InitializeXsn(true, true);
				}
				foreach (InfoPathSOMethod method in template.CurrentSOMethods.Dictionary.Values)
				{
					var serverConnectionString = method.GetSmartObjectServerConnectionString();
					// Counts SmartObjectField entries in the current environment whose value
					// equals the method's connection string exactly; a count of zero means no
					// environment field supplies that string.
					var smField = esm.CurrentEnvironment.EnvironmentFields.OfType<SourceCode.Workflow.Design.EnvironmentSettings.SmartObjectField>().Where(field => field.Value == serverConnectionString).Count();
					if (smField == 0)
					{
						// One error is added per unmatched method, built with the flag true and
						// this object as the source.
						vec.Add(new ValidationError(
							"InfoPath template '" + template.FileName + "' contains a connection to the method '" + method.MethodName + "' " +
							"on SmartObject '" + method.Name + "' with the following connection string: [" + Environment.NewLine +
							serverConnectionString + "]" + Environment.NewLine +
							"This connection string cannot be found in the current environment settings, and as such, the project may not deploy correctly."
							, true, this));
					}
				}
			}

			return vec;
		}

		protected override void OnPrepareForDeployment(DeploymentPackage package)
		{
			base.OnPrepareForDeployment(package);

			bool containsInfoPathTargets = false;
			// Starts as a fresh target, but the loop below swaps in an existing target with the
			// InfoPath text, so several processes deployed in one package share a single target.
			DeploymentTarget infoPathTarget = new DeploymentTarget(this);
			foreach (DeploymentTarget target in package.Targets)
			{
				if (target.Text == Resource._deploymentTargetText)
				{
					containsInfoPathTargets = true;
					infoPathTarget = target;
					break;
				}
			}

			if (!containsInfoPathTargets)
			{
				infoPathTarget.Text = Resource._deploymentTargetText;
				infoPathTarget.Description = Resource._deploymentTargetDescription;
				// Only a newly created target gets its text, description and execution order of 2;
				// a reused target keeps its own.
				infoPathTarget.ExecutionOrder = 2;
			}

			// Each call adds one publish task, whether the target is new or reused.
			infoPathTarget.Tasks.Add(createPublishInfoPathFormTemplateTask());

			// The DeploymentTasks assembly dependency and the target are added only once, together
			// with the new target.
			if (!containsInfoPathTargets)
			{
				package.Dependencies.Add(new DeploymentPackageDependency(Path.Combine(ConfigurationManager.ConfigurationFolder, "SourceCode.DeploymentTasks.dll")));
				package.Targets.Add(infoPathTarget);
			}
			// Each template file's design-time path is added as a package dependency.
			foreach (FormTemplateItem template in FormTemplates)
			{
				package.Dependencies.Add(new DeploymentPackageDependency(template.Path.DesignTimeValue));
			}
		}

		void initializeProperties()
		{
			// Each setter raises a property change notification as the empty members are created.
			DesignTimeValues = new DesignTimeValues(this);
			FormTemplates = new FormTemplateCollection(this);
            FolioField = new K2Field();
            K2Server = new K2Field();
            InfoPathWebServiceSiteUrl = new K2Field();
            SmartObjectServerName = new K2Field();
            SmartObjectServerPort = new K2Field();
		}

		public static InfoPathProcessPropertyWizardDefinition GetOjbect(Workflow.Authoring.Process process)
		{
			// Returns null when the process, its wizard definition or the definition list is
			// missing, rather than throwing.
			if (process == null || process.WizardDefinition == null || process.WizardDefinition.PropertyWizardDefinitions == null)
				return null;

			// Matches on the registered wizard name with an ordinal CompareTo; the "as" cast gives
			// null if a matching entry is of another type.
			foreach (PropertyWizardDefinition wizardDefinition in process.WizardDefinition.PropertyWizardDefinitions)
				if (wizardDefinition != null && wizardDefinition.RegisteredItem.Name.CompareTo(Common.InfoPathProcessPropertyWizardName) == 0)
					return wizardDefinition as InfoPathProcessPropertyWizardDefinition;
			return null;
		}

		public static bool Exists(Workflow.Authoring.Process process)
		{
			return GetOjbect(process) != null;
		}

		public static InfoPathProcessPropertyWizardDefinition Add(Workflow.Authoring.Process process)
		{
			if (process == null)
				throw new ArgumentNullException("process");

			// Add is idempotent: an existing definition is returned instead of adding a second
			// one.
			InfoPathProcessPropertyWizardDefinition infoPathProcess = GetOjbect(process);
			if (infoPathProcess != null)
				return infoPathProcess;

			if (process.WizardDefinition == null)
			{
				// A process without a wizard definition first gets a DefaultWizardDefinition from
				// the registered default process wizard; an exception is thrown if none is
				// registered.
				var activityWizardDefinition = SourceCode.Configuration.ConfigurationManager.Wizards[Common.DefaultProcessWizardName];
				if (activityWizardDefinition == null)
					throw new Exception("The Default Process Wizard has not been registered in the " + Common.ConfigurationManagerFileName + " file.");
				process.WizardDefinition = new DefaultWizardDefinition(activityWizardDefinition);
			}

			// Searches again after the default wizard definition is created, and returns a match
			// if one is found there.
			infoPathProcess = GetOjbect(process);
			if (infoPathProcess != null)
				return infoPathProcess;

			var property = SourceCode.Configuration.ConfigurationManager.PropertyWizards[Common.InfoPathProcessPropertyWizardName];

			if (property == null)
				throw new Exception("The InfoPath Process Property Wizard has not been registered in the " + Common.ConfigurationManagerFileName + " file.");

			// Built from the registered property wizard element and appended to the process's
			// property wizard definitions.
			infoPathProcess = new InfoPathProcessPropertyWizardDefinition(property);
			process.WizardDefinition.PropertyWizardDefinitions.Add(infoPathProcess);
			return infoPathProcess;
		}

		public static List<InfoPathProcessPropertyWizardDefinition> GetAll(IProject project)
		{
			if (project == null)
				throw new ArgumentNullException("project");

			var values = new List<InfoPathProcessPropertyWizardDefinition>();
			// Calls FindFilesOfType with true and keeps only the processes that carry this
			// definition.
			var processes = project.FindFilesOfType<Workflow.Authoring.Process>(true);
			foreach (Workflow.Authoring.Process process in processes)
			{
				InfoPathProcessPropertyWizardDefinition infoPathProcess = GetOjbect(process);
				if (infoPathProcess != null)
					values.Add(infoPathProcess);
			}
			return values;
		}

		public static void RemoveFromProcess(Workflow.Authoring.Process process)
		{
			if (process == null)
				throw new ArgumentNullException("process");

			// Does nothing when the process has no wizard definition, no definition list, or an
			// empty one.
			if (!(process.WizardDefinition != null && process.WizardDefinition.PropertyWizardDefinitions != null && process.WizardDefinition.PropertyWizardDefinitions.Count > 0))
				return;

			InfoPathProcessPropertyWizardDefinition removeProcess = null;

			foreach (PropertyWizardDefinition wizardDefinition in process.WizardDefinition.PropertyWizardDefinitions)
			{
				// Only the first InfoPath definition in the list is considered; if it still has
				// form templates, the loop stops and nothing is removed.
				if (wizardDefinition is InfoPathProcessPropertyWizardDefinition)
				{
					if ((wizardDefinition as InfoPathProcessPropertyWizardDefinition).HasFormTemplates)
						break;

					removeProcess = wizardDefinition as InfoPathProcessPropertyWizardDefinition;
					break;
				}
			}
			if (removeProcess != null)
				process.WizardDefinition.PropertyWizardDefinitions.Remove(removeProcess);
		}

		DeploymentTask createPublishInfoPathFormTemplateTask()
		{
			var publishInfoPathFormTemplateTask = new DeploymentTask
			{
				Text = Resource._publishInfoPathFormTemplateTaskText + '_' + Process.ServerFolderPath + Process.Name,
				Description = Resource._publishInfoPathFormTemplateTaskDescription,
				AssemblyFile = Path.Combine(ConfigurationManager.ConfigurationFolder, "SourceCode.DeploymentTasks.dll"),
				Type = "SourceCode.DeploymentTasks.InfoPath.PublishFormTemplateTask",
			};
			// The XML covers the form templates of the whole project returned by Process.Project,
			// not just this process's collection.
			var infoPathFormTemplatesXml = FormTemplateCollection.GetFormTemplatesAsXml(Process.Project).OuterXml;
			publishInfoPathFormTemplateTask.Resources.Add(new DeploymentTaskResource("InfoPathFormTemplates", ResourceValueTypes.Content, infoPathFormTemplatesXml));
			// The task receives the input property ProcessOrphanSmartObjectDataConnections set to
			// "false".
			publishInfoPathFormTemplateTask.Properties.Add(new DeploymentTaskProperty("ProcessOrphanSmartObjectDataConnections", PropertyType.Input, "false"));

			return publishInfoPathFormTemplateTask;
		}

		private List<FormTemplateCollection> getExternalTemplates()
		{
			var projects = Process.Project.Environment.Projects;
			var allProcesses = new List<Workflow.Authoring.Process>();
			foreach (SourceCode.ProjectSystem.Project proj in projects)
			{
				Workflow.Authoring.Process[] processes = proj.FindFilesOfType<Workflow.Authoring.Process>(true);
				allProcesses.AddRange(processes);
			}
			var templateCollections = new List<FormTemplateCollection>();
			foreach (var process in allProcesses)
			{
				// The current process is skipped by reference, so only other processes'
				// collections are returned, including those in other projects of the environment.
				if (process != this.Process && process.WizardDefinition != null && process.WizardDefinition.PropertyWizardDefinitions != null)
				{
					foreach (PropertyWizardDefinition wizardDefinition in process.WizardDefinition.PropertyWizardDefinitions)
					{
						if (wizardDefinition is InfoPathProcessPropertyWizardDefinition && ((InfoPathProcessPropertyWizardDefinition)wizardDefinition).FormTemplates != null)
						{
							templateCollections.Add(((InfoPathProcessPropertyWizardDefinition)wizardDefinition).FormTemplates);
						}
					}
				}
			}
			return templateCollections;
		}
		public void PrepareCodeFiles()
		{
		}

		public void PrepareConfigurationForBuild()
		{
		}

		public string[] PrepareForPackaging()
		{
			// Returns the design-time path of each form template, the same paths
			// OnPrepareForDeployment adds as dependencies.
			var values = new List<string>();
			foreach (FormTemplateItem formTemplate in FormTemplates)
			{
				values.Add(formTemplate.Path.DesignTimeValue);
			}
			return values.ToArray();
		}
	}
}
