/*
 * A wizard page where the user picks an ASP.NET association page, an instantiation page and an
 * assembly for each, shown in four text boxes and stored on the wizard's property definition.
 * LoadData fills the boxes from the definition's AssociationForm and InstantiationForm when the
 * plugin context is set and on each activation. SaveData writes them back on deactivation and
 * derives each form's name from the page file name and its page type from the extension.
 * OnValidate checks in three passes: empty, file exists, then file type. It returns false after
 * the first pass that flags any box, so later checks run only once every box has passed the
 * earlier ones. The four browse buttons open a file dialog and put the chosen path into the
 * matching box.
 */
using System;
using System.IO;
using System.Windows.Controls;
using System.Windows.Forms;
using System.Windows;
using System.Globalization;
using SourceCode.Workflow.WizardFramework;
using SourceCode.Workflow.Wizards.SharePoint.WorkflowIntegration.Process;
using SourceCode.Workflow.WizardFramework.Localization;
using SourceCode.Workflow.Design;
using SourceCode.Workflow.VisualDesigners.WizardHost;
using SourceCode.Workflow.Design.Plugins.Wizard;
using SourceCode.Workflow.Authoring;
using SourceCode.Workflow.Common;
using SourceCode.Workflow.Common.IO;
using SourceCode.Workflow.Common.WorkflowIntegration;
using SourceCode.Workflow.Design.SharePoint.WorkflowIntegration.Process;
using SourceCode.Framework;

namespace SourceCode.Workflow.Wizards.SharePoint.WorkflowIntegration.Process
{
    public partial class ASPNETNetworkSettingsPage : WizardPage
	{
        /// <summary>
        /// Created on the first read of ResMngr and reused after that.
        /// </summary>
        ResManager _resMngr;
        /// <summary>
        /// If DataObject is not this definition type, the cast yields null; LoadData and SaveData
        /// then throw inside their try blocks and take the catch path.
        /// </summary>
        WFIntegrationPropertyWizardDefinition PropertyWizardDefinition
		{
			get 
			{
				return DataObject as WFIntegrationPropertyWizardDefinition;
			}
		}

        /// <summary>
        /// InitializeResources uses this manager to fill the page's text from the named resource
        /// set.
        /// </summary>
        public ResManager ResMngr
        {
            get
            {
                if (_resMngr == null)
                {
                    _resMngr = new ResManager("SourceCode.Workflow.Wizards.SharePoint.WorkflowIntegration.Process.Resource");
                }
                return _resMngr;
            }
        }

        /// <summary>
        /// Reads the current UI culture on every access rather than caching it.
        /// </summary>
        public CultureInfo CI
        {
            get
            {
                return CultureInfo.CurrentUICulture;
            }
        }

        /// <summary>
        /// Each of these four fields holds the directory of the last file chosen through its browse
        /// button and is written only by that button's click handler.
        /// </summary>
        private string _aspnetAssociationFilePath = "";
        private string _aspnetAssociationAssembyPath = "";
        private string _aspnetIntantiationFilePath = "";
        private string _aspnetIntantiationAssembyPath = "";

		/// <summary>
		/// Handlers are attached after InitializeComponent, which creates the buttons they hang on.
		/// </summary>
		public ASPNETNetworkSettingsPage(PersistableContainerObject obj)
			: base(obj)
		{
            InitializeComponent();
            base.PageHelpIndex = "04008";

            btnAssociationName.Click += new RoutedEventHandler(btnAssociationName_OnClick); 
            btnAssociationAssembly.Click += new RoutedEventHandler(btnAssociationAssembly_OnClick);
            btnInstantiationName.Click += new RoutedEventHandler(btnInstantiationName_OnClick);
            btnInstantiationAssembly.Click += new RoutedEventHandler(btnInstantiationAssembly_OnClick);
		}

        /// <summary>
        /// The boxes are loaded before control passes to the base implementation.
        /// </summary>
        protected override void OnSetPluginContext()
        {
            LoadData();
            base.OnSetPluginContext();
        }

		/// <summary>
		/// Reloads on every activation, so coming back to the page shows the definition's current
		/// values rather than stale text.
		/// </summary>
		protected override bool OnActivate()
		{
            LoadData();
			return true;
		}

		/// <summary>
		/// Returns true even when SaveData fails, because SaveData has already reported the error
		/// and closed the host.
		/// </summary>
		protected override bool OnDeactivate()
		{
			SaveData();
			return true;
		}

        /// <summary>
        /// Example: if the association page box is empty and the instantiation assembly names a
        /// missing file, the first pass flags only the empty box and returns false; the missing
        /// file is reported on a later run, once the page box is filled.
        /// </summary>
        protected override bool OnValidate()
        {
            bool isCompleteWithErrors = false;
            // Markers from an earlier run are cleared first, so only this run's errors stay
            // visible.
            this.HideK2Error(this.txtAssociationName);
            this.HideK2Error(this.txtAssociationAssembly);
            this.HideK2Error(this.txtInstantiationName);
            this.HideK2Error(this.txtInstantiationAssembly);

            // All four boxes are tested before returning, so every empty box is flagged at once.
            if (this.txtAssociationName.DesignTimeValue == string.Empty)
            {
                this.ShowK2Error(this.txtAssociationName, Resource.errorEmptyFieldValue);
                isCompleteWithErrors = true;
            }
            if (this.txtAssociationAssembly.DesignTimeValue == string.Empty)
            {
                this.ShowK2Error(this.txtAssociationAssembly, Resource.errorEmptyFieldValue);
                isCompleteWithErrors = true;
            }
            if (this.txtInstantiationName.DesignTimeValue == string.Empty)
            {
                this.ShowK2Error(this.txtInstantiationName, Resource.errorEmptyFieldValue);
                isCompleteWithErrors = true;
            }
            if (this.txtInstantiationAssembly.DesignTimeValue == string.Empty)
            {
                this.ShowK2Error(this.txtInstantiationAssembly, Resource.errorEmptyFieldValue);
                isCompleteWithErrors = true;
            }         

            if (isCompleteWithErrors)
            {
                return false;
            }

            // Second pass: each box must name a file that exists on disk.
            if (!File.Exists(this.txtAssociationName.DesignTimeValue))
            {
                this.ShowK2Error(this.txtAssociationName, Resource.errorSpecifiedFileDoesNotExist);
                isCompleteWithErrors = true;
            }
            if (!File.Exists(this.txtAssociationAssembly.DesignTimeValue))
            {
                this.ShowK2Error(this.txtAssociationAssembly, Resource.errorSpecifiedFileDoesNotExist);
                isCompleteWithErrors = true;
            }
            if (!File.Exists(this.txtInstantiationName.DesignTimeValue))
            {
                this.ShowK2Error(this.txtInstantiationName, Resource.errorSpecifiedFileDoesNotExist);
                isCompleteWithErrors = true;
            }
            if (!File.Exists(this.txtInstantiationAssembly.DesignTimeValue))
            {
                this.ShowK2Error(this.txtInstantiationAssembly, Resource.errorSpecifiedFileDoesNotExist);
                isCompleteWithErrors = true;
            }         

            if (isCompleteWithErrors)
            {
                return false;
            }

            // Page boxes are checked by extension: ".aspx" and ".ascx" are accepted, matching the
            // page types SaveData maps.
            if (!Files.GetFileExtension(this.txtAssociationName.DesignTimeValue).ToLower().Equals(@".aspx") && !Files.GetFileExtension(this.txtAssociationName.DesignTimeValue).ToLower().Equals(@".ascx"))
            {
                this.ShowK2Error(this.txtAssociationName, Resource.errorInvalidFieldType);
                isCompleteWithErrors = true;
            }
            // A substring test, so any path containing "dll" anywhere is accepted.
            if (!this.txtAssociationAssembly.DesignTimeValue.ToLower().Contains("dll"))
            {
                this.ShowK2Error(this.txtAssociationAssembly, Resource.errorInvalidFieldType);
                isCompleteWithErrors = true;
            }
            // The extension is lowercased before comparison, so "Start.ASPX" gives ".ASPX",
            // becomes ".aspx", and is accepted.
            if (!Files.GetFileExtension(this.txtInstantiationName.DesignTimeValue).ToLower().Equals(@".aspx") && !Files.GetFileExtension(this.txtInstantiationName.DesignTimeValue).ToLower().Equals(@".ascx"))
            {
                this.ShowK2Error(this.txtInstantiationName, Resource.errorInvalidFieldType);
                isCompleteWithErrors = true;
            }
            if (!this.txtInstantiationAssembly.DesignTimeValue.ToLower().Contains("dll"))
            {
                this.ShowK2Error(this.txtInstantiationAssembly, Resource.errorInvalidFieldType);
                isCompleteWithErrors = true;
            }         

            // Reaching true requires all four boxes to pass all three passes.
            if (isCompleteWithErrors)
            {
                return false;
            }

            return true;
        }

		/// <summary>
		/// Resource text and drop settings are applied after base initialization, when the controls
		/// exist.
		/// </summary>
		protected override void OnInitialized(EventArgs e)
		{
            base.OnInitialized(e);
			InitializeResources();
            InitializeK2TextBoxControls();
		}

		/// <summary>
		/// Copies the definition's stored field objects, not plain strings, into the boxes. Any
		/// exception, including a null definition, shows an error dialog and closes the wizard
		/// host.
		/// </summary>
		internal void LoadData()
		{
            try
            {
                this.txtAssociationName.K2Field = PropertyWizardDefinition.AssociationForm.PagePath;
                this.txtAssociationAssembly.K2Field = PropertyWizardDefinition.AssociationForm.AssemblyPath;

                this.txtInstantiationName.K2Field = PropertyWizardDefinition.InstantiationForm.PagePath;
                this.txtInstantiationAssembly.K2Field = PropertyWizardDefinition.InstantiationForm.AssemblyPath;
            }
            catch
            {
                ModalWindow.ShowMessage(Wizard.Host.WindowHandle, Resource.errorWindowTitle, Resource.errorSeriousErrorLoadingData.Replace("{0}", Resource.errorLoadAction), ModalWindowButtonTypes.OK);
                Wizard.Host.Close(false);
                return;
            }
		}

        /// <summary>
        /// Copies each box back into its form, then derives the extra values from it. Example: a
        /// page box holding "C:\forms\Approve.aspx" gives the name "Approve.aspx" and the page type
        /// Page. FormsSource is set to ASPNET on both forms every time.
        /// </summary>
        void SaveData()
        {
            try
            {
                PropertyWizardDefinition.AssociationForm.PagePath = this.txtAssociationName.K2Field;
                // The name is rebuilt from nothing. PagePath must be assigned first because the
                // name is read from its DesignTimeValue.
                PropertyWizardDefinition.AssociationForm.Name.Parts.Clear();
                PropertyWizardDefinition.AssociationForm.Name.Parts.Add(new ValueTypePart(Path.GetFileName(PropertyWizardDefinition.AssociationForm.PagePath.DesignTimeValue)));
                PropertyWizardDefinition.AssociationForm.AssemblyPath = this.txtAssociationAssembly.K2Field;
                PropertyWizardDefinition.AssociationForm.FormsSource = FormsSources.ASPNET;

                // PageType changes only for ".aspx" or ".ascx". An empty box or any other
                // extension leaves the form's earlier PageType in place.
                if (txtAssociationName.DesignTimeValue != string.Empty)
                {
                    if (Files.GetFileExtension(txtAssociationName.DesignTimeValue).ToLower().Equals(@".aspx"))
                    {
                        PropertyWizardDefinition.AssociationForm.PageType = ASPXPageTypes.Page;
                    }

                    if (Files.GetFileExtension(txtAssociationName.DesignTimeValue).ToLower().Equals(@".ascx"))
                    {
                        PropertyWizardDefinition.AssociationForm.PageType = ASPXPageTypes.UserControl;
                    }
                }

                // Same steps for the instantiation form, using the instantiation boxes.
                PropertyWizardDefinition.InstantiationForm.PagePath = this.txtInstantiationName.K2Field;
                PropertyWizardDefinition.InstantiationForm.Name.Parts.Clear();
                PropertyWizardDefinition.InstantiationForm.Name.Parts.Add(new ValueTypePart(Path.GetFileName(PropertyWizardDefinition.InstantiationForm.PagePath.DesignTimeValue)));
                PropertyWizardDefinition.InstantiationForm.AssemblyPath = this.txtInstantiationAssembly.K2Field;
                PropertyWizardDefinition.InstantiationForm.FormsSource = FormsSources.ASPNET;

                if (txtInstantiationName.DesignTimeValue != string.Empty)
                {
                    if (Files.GetFileExtension(txtInstantiationName.DesignTimeValue).ToLower().Equals(@".aspx"))
                    {
                        PropertyWizardDefinition.InstantiationForm.PageType = ASPXPageTypes.Page;
                    }

                    if (Files.GetFileExtension(txtInstantiationName.DesignTimeValue).ToLower().Equals(@".ascx"))
                    {
                        PropertyWizardDefinition.InstantiationForm.PageType = ASPXPageTypes.UserControl;
                    }
                }
            }
            catch
            {
                // Same handling as a load failure; only the action text placed into the message
                // differs.
                ModalWindow.ShowMessage(Wizard.Host.WindowHandle, Resource.errorWindowTitle, Resource.errorSeriousErrorLoadingData.Replace("{0}", Resource.errorSaveAction), ModalWindowButtonTypes.OK);
                Wizard.Host.Close(false);
                return;
            }
        }

        void InitializeResources()
        {
            ResMngr.InitializeResources(this);
        }

        /// <summary>
        /// Drag-and-drop is turned off on all four boxes, so a value cannot be dropped onto them.
        /// </summary>
        void InitializeK2TextBoxControls()
        {
            txtAssociationName.AllowDrop = false;
            txtAssociationAssembly.AllowDrop = false;
            txtInstantiationName.AllowDrop = false;
            txtInstantiationAssembly.AllowDrop = false;
        }

        protected void Page_Loaded(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// Shows the wait cursor and opens a file dialog filtered to page files, then puts the
        /// chosen path into the instantiation page box. The finally block resets the cursor even
        /// when the dialog or FileInfo throws. Exceptions are caught without any message.
        /// </summary>
        void btnInstantiationName_OnClick(object sender, EventArgs e)
        {
            Wizard.Host.ChangeMouseCursorToWaiting();
            try
            {
                OpenFileDialog openFileDialog = new OpenFileDialog();
                openFileDialog.Filter = Resource.labelASPXFilter;
                openFileDialog.ShowDialog();
                // A new dialog starts with an empty FileName, so cancelling leaves the box
                // unchanged.
                if (openFileDialog.FileName != string.Empty)
                {
                    // A new field holding the path as one literal part replaces whatever the box
                    // held, including any value made of several parts.
                    K2Field fields = new K2Field();
                    fields.Parts.Add(new ValueTypePart(openFileDialog.FileName));
                    this.txtInstantiationName.K2Field = fields;
                    this.txtInstantiationName.ToolTip = openFileDialog.FileName;

                    FileInfo fi = new FileInfo(openFileDialog.FileName);
                    DirectoryInfo dirInfo = fi.Directory;
                    // Keeps the chosen file's directory, not the file path.
                    _aspnetIntantiationFilePath = dirInfo.ToString();
                    this.HideK2Error(this.txtInstantiationName);
                }
            }
            catch
            {
            }
            finally
            {
                Wizard.Host.ResetMouseCursor();
            }
        }

        /// <summary>
        /// Same flow as the page handler, but filtered to assemblies; fills the instantiation
        /// assembly box.
        /// </summary>
        void btnInstantiationAssembly_OnClick(object sender, EventArgs e)
        {
            Wizard.Host.ChangeMouseCursorToWaiting();
            try
            {
                OpenFileDialog openFileDialog = new OpenFileDialog();
                openFileDialog.Filter = Resource.labelAssemblyFilter;
                openFileDialog.ShowDialog();
                if (openFileDialog.FileName != string.Empty)
                {
                    K2Field fields = new K2Field();
                    fields.Parts.Add(new ValueTypePart(openFileDialog.FileName));
                    this.txtInstantiationAssembly.K2Field = fields;
                    this.txtInstantiationAssembly.ToolTip = openFileDialog.FileName;

                    FileInfo fi = new FileInfo(openFileDialog.FileName);
                    DirectoryInfo dirInfo = fi.Directory;
                    _aspnetIntantiationAssembyPath = dirInfo.ToString();
                    this.HideK2Error(this.txtInstantiationAssembly);
                }
            }
            catch
            {
            }
            finally
            {
                Wizard.Host.ResetMouseCursor();
            }
        }

        /// <summary>
        /// Same flow, filtered to page files; fills the association page box.
        /// </summary>
        void btnAssociationName_OnClick(object sender, EventArgs e)
        {
            Wizard.Host.ChangeMouseCursorToWaiting();
            try
            {
                OpenFileDialog openFileDialog = new OpenFileDialog();
                openFileDialog.Filter = Resource.labelASPXFilter;
                openFileDialog.ShowDialog();

                if (openFileDialog.FileName != string.Empty)
                {
                    K2Field fields = new K2Field();
                    fields.Parts.Add(new ValueTypePart(openFileDialog.FileName));
                    this.txtAssociationName.K2Field = fields;
                    this.txtAssociationName.ToolTip = openFileDialog.FileName;

                    FileInfo fi = new FileInfo(openFileDialog.FileName);
                    DirectoryInfo dirInfo = fi.Directory;
                    _aspnetAssociationFilePath = dirInfo.ToString();
                    this.HideK2Error(this.txtAssociationName);
                }
            }
            catch
            {
            }
            finally
            {
                Wizard.Host.ResetMouseCursor();
            }
        }

        /// <summary>
        /// Same flow, filtered to assemblies; fills the association assembly box.
        /// </summary>
        void btnAssociationAssembly_OnClick(object sender, EventArgs e)
        {
            Wizard.Host.ChangeMouseCursorToWaiting();
            try
            {
                OpenFileDialog openFileDialog = new OpenFileDialog();
                openFileDialog.Filter = Resource.labelAssemblyFilter;
                openFileDialog.ShowDialog();
                if (openFileDialog.FileName != string.Empty)
                {
                    K2Field fields = new K2Field();
                    fields.Parts.Add(new ValueTypePart(openFileDialog.FileName));
                    this.txtAssociationAssembly.K2Field = fields;
                    this.txtAssociationAssembly.ToolTip = openFileDialog.FileName;

                    FileInfo fi = new FileInfo(openFileDialog.FileName);
                    DirectoryInfo dirInfo = fi.Directory;
                    _aspnetAssociationAssembyPath = dirInfo.ToString();
                    this.HideK2Error(this.txtAssociationAssembly);
                }
            }
            catch
            {
            }
            finally
            {
                Wizard.Host.ResetMouseCursor();
            }
        }
    }
}
