using System;
using System.ComponentModel;
using System.Text;
using SourceCode.Framework;
using SourceCode.Framework.Serialization;
using SourceCode.Workflow.Design.SharePoint.WorkflowIntegration.Shared;
using SourceCode.Workflow.Authoring;
using SourceCode.Framework.Design;

namespace SourceCode.Workflow.Design
{
    /// <summary>
    /// Represents an event item containing all the information attributes of a FormsGenerationtEvent event.
    /// </summary>
    public class FormsGenerationtEventItem : ClientEventItem
    {
        #region Fields

        private ASPNETSinglePageGenerationProperties _aspnetPageGenerationProperties;
        private K2Field _service;
        private bool _runWizardInAdvanced;

        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="FormsGenerationtEventItem"/> class.
        /// </summary>
        public FormsGenerationtEventItem()
        {
            Extender = new WindowsWorkflowExtender();
            ASPNETPageGenerationProperties = new ASPNETSinglePageGenerationProperties(this);
            Service = new K2Field(this);
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets or sets the ASPNET page generation properties. This property is a standard property and is automatically serialized during build-time serialization.
        /// </summary>
        /// <value>The ASPNET page generation properties.</value>
        public ASPNETSinglePageGenerationProperties ASPNETPageGenerationProperties
        {
            get
            {
                if (this._aspnetPageGenerationProperties == null)
                {
                    // Created lazily through the setter, without an owner, so a null left by
                    // Dispose or by loading still yields an object.
                    this.ASPNETPageGenerationProperties = new ASPNETSinglePageGenerationProperties();
                }

                return this._aspnetPageGenerationProperties;
            }
            set
            {
                // Going through OnNotifyPropertyChanged keeps change notification working for the
                // designer.
                this.OnNotifyPropertyChanged("ASPNETPageGenerationProperties", ref this._aspnetPageGenerationProperties, value);
            }
        }

        /// <summary>
        /// Gets or sets the service. This property is a standard property and is automatically serialized during build-time serialization.
        /// </summary>
        /// <value>The service.</value>
        public K2Field Service
        {
            get
            {
                if (this._service == null)
                {
                    // Same lazy creation as above, so Service never returns null to callers such
                    // as GetSettingsAsXmlNode.
                    this.Service = new K2Field();
                }

                return this._service;
            }
            set
            {
                this.OnNotifyPropertyChanged<K2Field>("Service", ref this._service, value);
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether [run wizard in advanced]. This property is a standard property and is automatically serialized during build-time serialization.
        /// </summary>
        /// <value><c>true</c> if [run wizard in advanced]; otherwise, <c>false</c>.</value>
        public bool RunWizardInAdvanced
        {
            get
            {
                return this._runWizardInAdvanced;
            }
            set
            {
                this.OnNotifyPropertyChanged<bool>("RunWizardInAdvanced", ref this._runWizardInAdvanced, value);
            }
        }
        #endregion

        #region Methods

        /// <summary>
        /// Generates the forms for the process of the specified activity and the specified event.
        /// </summary>
        /// <param name="CurrentActivity">The activity.</param>
        /// <param name="CurrentEvent">The event.</param>
        public void Execute(Activity CurrentActivity, Event CurrentEvent)
        {
            // Forms are generated per process, so only the activity's process and the event are
            // used.
            GenerateForms(CurrentActivity.Process, CurrentEvent);
        }

        /// <summary>
        /// Method to execute when the object is loaded.
        /// </summary>
        /// <param name="content">The <see cref="ISerializationInfo"/> instance that contains the information required to load the object into its last saved state.</param>
        protected override void OnLoad(ISerializationInfo content)
        {
            base.OnLoad(content);
            if (content.HasProperty("ASPNETPageGenerationProperties"))
            {
                // Written straight to the field so loading raises no property-change
                // notifications; a missing property keeps the constructor default.
                this._aspnetPageGenerationProperties = (ASPNETSinglePageGenerationProperties)content.GetPropertyAsPersistableObject("ASPNETPageGenerationProperties");
            }
            if (content.HasProperty("Service"))
            {
                this._service = (K2Field)content.GetPropertyAsPersistableObject("Service");
            }
            if (content.HasProperty("RunWizardInAdvanced"))
            {
                this._runWizardInAdvanced = content.GetPropertyAsBoolean("RunWizardInAdvanced");
            }
        }

        /// <summary>
        /// Override to implement custom functionality that occurs after the object has been serialized for build-time.
        /// </summary>
        /// <param name="content">The <see cref="ISerializationInfo"/> instance that contains the information required to save the object in its current state.</param>
        protected override void OnSave(ISerializationInfo content)
        {
            base.OnSave(content);
            // A null settings object is left out, and loading then keeps the default from the
            // constructor.
            if (this._aspnetPageGenerationProperties != null)
            {
                content.SetProperty("ASPNETPageGenerationProperties", this._aspnetPageGenerationProperties);
            }
            // An empty service field is not written; on load it keeps the constructor default.
            if (!K2Field.IsNullOrEmpty(this._service))
            {
                content.SetProperty("Service", this._service);
            }
            // Always written, so a saved false overrides any default on load.
            content.SetProperty("RunWizardInAdvanced", this._runWizardInAdvanced);
        }

        protected override void OnPrepareForDeployment(Framework.Deployment.DeploymentPackage package)
        {
            // Only one target with this text is added per package, however many form steps the
            // process has.
            bool flag = false;
            Framework.Deployment.DeploymentTarget target = new Framework.Deployment.DeploymentTarget(this);
            foreach (Framework.Deployment.DeploymentTarget t in package.Targets)
            {
                // The target is found by its display text, so this string must match the one set
                // below exactly.
                if (t.Text == "CALRELIO Forms Generation Deployment Task")
                {
                    flag = true;
                    target = t;
                    break;
                }
            }

            // When a target already exists, this item's settings are not added as a task, so only
            // the first item's task goes into the package.
            if (!flag)
            {
                target.Text = "CALRELIO Forms Generation Deployment Task";
                target.Description = "This target executes all the deployment tasks related to the CALRELIO Forms Generation.";
                target.ExecutionOrder = 2;
                target.Tasks.Add(this.CreateWorkflowFormsTask());
                package.Targets.Add(target);
            }
            // Called on every deployment preparation, including when the target already existed.
            ASPNETHelper.CreateDeploymentPackageWebsite(this.Process.Project, "CSWebsiteClient");
        }
        #endregion

        #region Private Methods

        private Framework.Deployment.DeploymentTask CreateWorkflowFormsTask()
        {
            Framework.Deployment.DeploymentTask task = new Framework.Deployment.DeploymentTask();
            string taskguid = System.Guid.NewGuid().ToString();
            // Keeps only the first group of the GUID, e.g. 8 hex digits, so task texts stay short
            // yet differ between tasks.
            if (taskguid.Contains("-"))
                taskguid = taskguid.Split('-')[0];
            
            task.Text = "Run webdeployment and publish generated aspx form." + taskguid;
            task.Description = "Run webdeployment and publish generated aspx form.";
            task.AssemblyFile = System.IO.Path.Combine(SourceCode.Configuration.ConfigurationManager.ConfigurationFolder, "SourceCode.DeploymentTasks.dll");
            task.Type = "SourceCode.DeploymentTasks.FormsGeneration.ClientEventDeploymentTask";

            // The settings are carried to the deployment task as one XML string resource.
            string ClientEventToolbarInfo = this.GetSettingsAsXmlNode();

            Framework.Deployment.DeploymentTaskResource sett = new Framework.Deployment.DeploymentTaskResource("FormsGenerationClientEventSettings", Framework.Deployment.ResourceValueTypes.Content, ClientEventToolbarInfo);
            task.Resources.Add(sett);
            task.ExecutionOrder = 2;
            return task;
        }

        /// <summary>
        /// Dumps the settings as XML node.
        /// </summary>
        /// <returns></returns>
        public string GetSettingsAsXmlNode()
        {
            
            System.Xml.XmlDocument xmlDocument = new System.Xml.XmlDocument();
            // The root node is never appended to the document; it only supplies an owner document
            // for child nodes.
            System.Xml.XmlNode node = xmlDocument.CreateNode(System.Xml.XmlNodeType.Element, "K2FormsGenerationClientEvent", string.Empty);

            // Produces K2FormsGenerationClientEvent/BuildTask/Variable elements, each with Name
            // and Value attributes.
            System.Xml.XmlNode xmlNode = this.AddWorkflowTable(node, "K2FormsGenerationClientEvent");
            
            //the name of the workflow project
            this.AddWorkflowTableEntry(xmlNode, "ProjectName", ASPNETPageGenerationProperties.WorkflowName.DesignTimeValue);
            //where to find the Server
            this.AddWorkflowTableEntry(xmlNode, "InternetUrl", base.InternetUrl.DesignTimeValue);
            //local path to web project folder
            this.AddWorkflowTableEntry(xmlNode, "WebSitePath", ASPNETPageGenerationProperties.WebSitePath.DesignTimeValue);
            //service location
            this.AddWorkflowTableEntry(xmlNode, "ServiceWebsite", Service.DesignTimeValue);
            
            // The root with all variables, e.g. <K2FormsGenerationClientEvent><BuildTask
            // Name="K2FormsGenerationClientEvent"><Variable Name="ProjectName" Value="..."/>...
            return node.OuterXml.ToString();
            
        }

        /// <summary>
        /// Creates a new object that is a copy of the current instance.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <returns>
        /// A new object that is a copy of this instance.
        /// </returns>
        public override T Clone<T>()
        {
            FormsGenerationtEventItem _copy = base.Clone<FormsGenerationtEventItem>();

            // The backing field is checked so the lazy getter does not create a settings object on
            // the original just for copying.
            if (this._aspnetPageGenerationProperties != null)
            {
                _copy.ASPNETPageGenerationProperties = this.ASPNETPageGenerationProperties.Clone<ASPNETSinglePageGenerationProperties>();
            }
            if (!K2Field.IsNullOrEmpty(this._service))
            {
                _copy.Service = this.Service.Clone<K2Field>();
            }
            return _copy as T;
        }


        /// <summary>
        /// Releases the unmanaged resources used by the <see cref="PersistableObject"/> object and optionally releases the managed resources.
        /// </summary>
        /// <param name="disposing"><c>True</c> to release both managed and unmanaged resources; false to release only unmanaged resources.</param>
        protected override void Dispose(bool disposing)
        {
            // Child objects are disposed only on explicit disposal; the references are cleared in
            // both cases.
            if (disposing)
            {
                if (this._aspnetPageGenerationProperties != null)
                {
                    this._aspnetPageGenerationProperties.Dispose();
                }
                if (this._service != null)
                {
                    this._service.Dispose();
                }
            }
            this._aspnetPageGenerationProperties = null;
            this._service = null;
            base.Dispose(disposing);
        }

        private K2Field GetProjectName(Process CurrentProcess)
        {
            try
            {
                string proname = "";
                // Spaces and backslashes become underscores, e.g. "My Project" gives "My_Project".
                proname = ((SourceCode.Framework.IBuildProject)CurrentProcess.Project).Name.Replace(" ", "_").Replace("\\", "_");
                proname = proname.Replace(" ", "_").Replace("\\", "_");
                proname = ASPNETHelper.ReplaceIt(proname);

                K2Field k2field = new K2Field();
                k2field.Parts.Add(new ValueTypePart(proname));
                return k2field;
            }
            catch (Exception)
            {
                // If the project cannot be read as a build project, the fixed name "ClientForms"
                // is used.
                return new K2Field { Parts = { "ClientForms" } };
            }
        }


        /// <summary>
        /// Generate forms
        /// </summary>
        /// <param name="CurrentProcess">The current process.</param>
        /// <param name="CurrentEvent">The current event.</param>
        public void GenerateForms(Process CurrentProcess, Event CurrentEvent)
        {
            try
            {
                // The skeleton web folder is made first; its path is passed to generation and
                // stored afterwards.
                string sitepathfolder = WICommon.GenerateSkeletonWebProjectFolder(CurrentProcess, "CSWebsiteClient");
                //Make sure that we have clear data
                ASPNETPageGenerationProperties.WorkflowName.Parts.Clear();

                // A clone is stored so the settings do not share the field returned by
                // GetProjectName.
                ASPNETPageGenerationProperties.WorkflowName = GetProjectName(CurrentProcess).Clone<K2Field>();

                ASPNETPageGenerationProperties.PageTitle.Parts.Clear();
                // The page title is always reset to the event name, replacing any earlier value.
                ASPNETPageGenerationProperties.PageTitle.Parts.Add(new ValueTypePart(CurrentEvent.Name));

                // Generation reads WorkflowName and the settings, so both must be set before this
                // call.
                ASPNETHelper.GenerateStandard(
                ASPNETPageGenerationProperties.WorkflowName.DesignTimeValue,
                base.InternetUrl.DesignTimeValue, sitepathfolder, ASPNETPageGenerationProperties);


                // The path is stored only after generation succeeds; an exception leaves the
                // previous path.
                ASPNETPageGenerationProperties.WebSitePath.Parts.Clear();
                ASPNETPageGenerationProperties.WebSitePath.Parts.Add(new ValueTypePart(sitepathfolder));

            }
            catch (Exception)
            {
                throw;
            }
        }

        private void AddWorkflowTableEntry(System.Xml.XmlNode exportWorkflowTable, string name, string value)
        {
            System.Xml.XmlElement variable = this.CreateElement(exportWorkflowTable, "Variable");
            this.CreateAttribute(variable, "Name", name);
            this.CreateAttribute(variable, "Value", value);
        }
        private void CreateAttribute(System.Xml.XmlNode node, string name, string val)
        {
            // Attributes are created through the owner document, so the node must belong to a
            // document.
            System.Xml.XmlAttribute xmlAttribute = node.OwnerDocument.CreateAttribute(name);
            node.Attributes.Append(xmlAttribute);
            xmlAttribute.Value = val;
        }
        private System.Xml.XmlElement CreateElement(System.Xml.XmlNode parent, string name)
        {
            System.Xml.XmlElement xmlElement = parent.OwnerDocument.CreateElement(name);
            parent.AppendChild(xmlElement);
            return xmlElement;
        }
        private string GetProcessXML(Process Process)
        {
            System.Text.StringBuilder strData = new System.Text.StringBuilder();

            strData.Append("<Process>");
            strData.Append("<Name>" + Process.Name + "</Name>");
            strData.Append("<Project>" + ((SourceCode.Framework.IBuildProject)Process.Project).Name + "</Project>");
            strData.Append("<FolderPath>" + Process.FolderPath + "</FolderPath>");
            strData.Append("</Process>");

            return strData.ToString();
        }
        private System.Xml.XmlNode AddWorkflowTable(System.Xml.XmlNode exportWorkflowTables, string profileName)
        {
            // BuildTask is the element under which all Variable entries are placed.
            System.Xml.XmlElement xmlElement = CreateElement(exportWorkflowTables, "BuildTask");
            CreateAttribute(xmlElement, "Name", profileName);
            return xmlElement;
        }
        #endregion
    }
}
