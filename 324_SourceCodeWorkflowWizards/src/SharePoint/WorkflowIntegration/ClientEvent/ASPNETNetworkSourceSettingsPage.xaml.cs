/*
 * Wizard page where the user picks a network file for an ASP.NET task form, either a .aspx page or
 * a .ascx user control, plus the assembly file that goes with it. When the page initializes, both
 * K2 text boxes get empty fields. LoadData then points the boxes at the task form's FilePath and
 * AssemblyPath, and the two browse buttons replace a box's field with a path chosen in a file
 * dialog. OnValidate checks both paths against the file system and only then calls SaveData.
 * SaveData writes the fields, a page type and a display name back onto the task form of the edited
 * SharePoint event.
 */
using System;
using SourceCode.Workflow.VisualDesigners;
using System.Resources;
using System.Windows;
using System.Windows.Controls;
using SourceCode.Framework;
using System.Globalization;
using Design = SourceCode.Workflow.Design;
using SourceCode.Workflow.Authoring;
using SourceCode.Workflow.Design;
using SourceCode.Workflow.Design.SharePoint.WorkflowIntegration.Client;
using SourceCode.Workflow.Design.SharePoint.WorkflowIntegration.Shared;
using SourceCode.Workflow.Wizards.SharePoint.Common;
using System.Net;
using System.ServiceModel;
using System.Windows.Forms;
using SourceCode.Workflow.WizardFramework.Controls;
using SourceCode.Workflow.WizardFramework;
using SourceCode.Workflow.WizardFramework.Localization;
using System.ComponentModel.Design;
using System.IO;

namespace SourceCode.Workflow.Wizards.SharePoint.WorkflowIntegration.ClientEvent
{
    /// <summary>
    /// Interaction logic for ASPNETNetworkSourceSettingsPage.xaml
    /// </summary>
    public partial class ASPNETNetworkSourceSettingsPage : WizardPage
    {
        #region Fields

        /// <summary>
        /// Created on first use by ResMngr and reused afterwards.
        /// </summary>
        private ResManager _resMngr = null;
        #endregion       

        #region Constructor
        public ASPNETNetworkSourceSettingsPage(PersistableContainerObject obj)
            : base(obj)
        {
            InitializeComponent();
            PageHelpIndex = "06006";
        }
        #endregion

        #region Properties

        /// <summary>
        /// Represents the Object that the wizard edits
        /// </summary>
        private SharePointEventItem ClientItem
        {
            // Casts DataObject to SharePointEvent, so the page expects the wizard to edit one; any
            // other data object makes the cast throw InvalidCastException.
            get { return ((SharePointEvent)DataObject).EventItem; }
        }

        /// <summary>
        /// Builds the resource manager for the client event resource set on first access; every
        /// later access returns the same instance.
        /// </summary>
        public ResManager ResMngr
        {
            get
            {
                if (_resMngr == null)
                    _resMngr = new ResManager("SourceCode.Workflow.Wizards.SharePoint.WorkflowIntegration.ClientEvent.Resource");

                return _resMngr;
            }
        }

        /// <summary>
        /// Read fresh on each access, so resource lookups follow the thread's current UI culture.
        /// </summary>
        public CultureInfo CI
        {
            get
            {
                return CultureInfo.CurrentUICulture;
            }
        }

        /// <summary>
        /// Reads and writes the credential cache held by whichever of the two SharePoint
        /// integration wizards hosts this page; under any other wizard the getter returns null and
        /// the setter does nothing.
        /// </summary>
        private CredentialCache CredCache
        {
            get
            {
                if (Wizard is SPIntegrationClientWizard)
                {
                    return (Wizard as SPIntegrationClientWizard).MyCredentialCache;
                }
                else if (Wizard is SPIntegrationClientPropertyWizard)
                {
                    return (Wizard as SPIntegrationClientPropertyWizard).MyCredentialCache;
                }

                return null;
            }
            set
            {
                if (Wizard is SPIntegrationClientWizard)
                {
                    (Wizard as SPIntegrationClientWizard).MyCredentialCache = value;
                }
                else if (Wizard is SPIntegrationClientPropertyWizard)
                {
                    (Wizard as SPIntegrationClientPropertyWizard).MyCredentialCache = value;
                }
            }
        }

        /// <summary>
        /// Returns the hosting wizard's data cast to the shared WizardData type, or null when the
        /// host is neither SharePoint integration wizard.
        /// </summary>
        public WizardData WizardData
        {
            get
            {
                if (Wizard is SPIntegrationClientWizard)
                {
                    return (WizardData)(Wizard as SPIntegrationClientWizard).WizardData;
                }
                else if (Wizard is SPIntegrationClientPropertyWizard)
                {
                    return (WizardData)(Wizard as SPIntegrationClientPropertyWizard).WizardData;
                }

                return null;
            }
        }
        #endregion       

        #region Event Methods

        /// <summary>
        /// Loads the stored paths before the base class finishes setting the plugin context.
        /// </summary>
        protected override void OnSetPluginContext()
        {
            LoadData();
            
            base.OnSetPluginContext();
        }

        /// <summary>
        /// Dragging onto the browse buttons is turned off on each activation, so paths arrive only
        /// through the file dialogs.
        /// </summary>
        protected override bool OnActivate()
        {
            this.btnField1.AllowDrop = false;
            this.btnField2.AllowDrop = false;

            return true;
        }

        protected override bool OnDeactivate()
        {
            return true;
        }

        /// <summary>
        /// Runs every check without stopping at the first failure, so each bad field shows its
        /// error at once, and data is saved only when no check failed. For example, an empty first
        /// field fails the empty test, the extension test and the File.Exists test, and each one
        /// sets an error on the same box. File.Exists returns false for an empty or malformed path
        /// instead of throwing.
        /// </summary>
        protected override bool OnValidate()
        {
            bool Errors = false;

            if (_k2Field1.DesignTimeValue == string.Empty)
            {
                this.ShowK2Error((FrameworkElement)this._k2Field1, Resource.errorSupplyValue);
                Errors = true;
            }

            // Case-insensitive extension test: ".aspx" and ".ascx" pass, matching the page types
            // SaveData maps, while an empty value is flagged a second time.
            if (!_k2Field1.DesignTimeValue.ToLower().EndsWith(".aspx") && !_k2Field1.DesignTimeValue.ToLower().EndsWith(".ascx"))
            {
                this.ShowK2Error((FrameworkElement)this._k2Field1, Resource.errorSupplyValue);
                Errors = true;
            }

            // The assembly path is required only for the ASP.NET forms technology; for any other
            // technology the second box is not checked.
            if (ClientItem.TaskForm.FormsTechnology == SourceCode.Workflow.Common.WorkflowIntegration.FormsTechnologies.ASP_Net &&
                _k2Field2.DesignTimeValue == string.Empty)
            {
                this.ShowK2Error((FrameworkElement)this._k2Field2, Resource.errorSupplyValue);
                Errors = true;
            }

            string FilePath = _k2Field1.DesignTimeValue;
            string Assembly = "";

            if (ClientItem.TaskForm.FormsTechnology == SourceCode.Workflow.Common.WorkflowIntegration.FormsTechnologies.ASP_Net)
            {
                Assembly = _k2Field2.DesignTimeValue;
            }

            // Paths are checked against the file system of the machine running the designer at the
            // moment of validation.
            if (!System.IO.File.Exists(FilePath))
            {
                this.ShowK2Error((FrameworkElement)this._k2Field1, Resource.errorFileDoesNotExist);
                Errors = true;
            }

            if ((ClientItem.TaskForm.FormsTechnology == SourceCode.Workflow.Common.WorkflowIntegration.FormsTechnologies.ASP_Net) && !System.IO.File.Exists(Assembly))
            {
                this.ShowK2Error((FrameworkElement)this._k2Field2, Resource.errorFileDoesNotExist);
                Errors = true;
            }

            if (Errors)
            {
                return false;
            }

            //everything is fine save to classes
            this.SaveData();

            return true;
        }

        /// <summary>
        /// Resources are applied first; then the text boxes receive empty fields and the browse
        /// buttons get their click handlers.
        /// </summary>
        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);

            this.InitializeResources();
            this.InitializeK2TextBoxControls();
        }        
        #endregion

        #region Private Methods

        /// <summary>
        /// Loads the stored data
        /// </summary>
        private void LoadData()
        {
            this.ToggleVisableControls();

            // The boxes are bound to the task form's own field objects, not copies, so typing in a
            // box edits the stored field directly. Any other technology keeps the empty fields set
            // up in InitializeK2TextBoxControls.
            if (ClientItem.TaskForm.FormsTechnology == SourceCode.Workflow.Common.WorkflowIntegration.FormsTechnologies.ASP_Net)
            {
                this._k2Field1.K2Field = ClientItem.TaskForm.FilePath;
                this._k2Field2.K2Field = ClientItem.TaskForm.AssemblyPath;
            }
        }

        /// <summary>
        /// Saves the controls data to the class             
        /// </summary>
        private void SaveData()
        {
            // Only an ASP.NET task form read from a network file is written; any other combination
            // leaves the task form unchanged.
            if (ClientItem.TaskForm.FormsTechnology == SourceCode.Workflow.Common.WorkflowIntegration.FormsTechnologies.ASP_Net)
            {
                K2Field currentK2Field = new K2Field();

                if (ClientItem.TaskForm.FormsSource == SourceCode.Workflow.Common.WorkflowIntegration.FormsSources.File_On_Network)
                {
                    // FilePath and AssemblyPath get new empty fields and the Name parts list is
                    // cleared before they are filled again. Assigning
                    // FilePath and AssemblyPath below replaces those fields with the text box
                    // fields, so from then on they refer to the same objects the text boxes hold.
                    ClientItem.TaskForm.FilePath = new K2Field();
                    ClientItem.TaskForm.Name.Parts.Clear();
                    ClientItem.TaskForm.AssemblyPath = new K2Field();

                    // Example: for \\server\forms\Leave.ASCX the extension is .ASCX, so PageType
                    // becomes UserControl, FilePath takes the first box's field, and Name gets the
                    // single part Leave.ASCX. Validation already required one of the two
                    // extensions, so exactly one of these branches runs.
                    if (GetFileType(_k2Field1.DesignTimeValue).Equals(".ASCX", StringComparison.InvariantCultureIgnoreCase))
                    {
                        ClientItem.TaskForm.PageType = SourceCode.Workflow.Common.WorkflowIntegration.ASPXPageTypes.UserControl;

                        ClientItem.TaskForm.FilePath = _k2Field1.K2Field;

                        ClientItem.TaskForm.Name.Parts.Add(new ValueTypePart(new FileInfo(_k2Field1.DesignTimeValue).Name));
                    }
                    if (GetFileType(_k2Field1.DesignTimeValue).Equals(".ASPX", StringComparison.InvariantCultureIgnoreCase))
                    {
                        ClientItem.TaskForm.PageType = SourceCode.Workflow.Common.WorkflowIntegration.ASPXPageTypes.ASPX;

                        ClientItem.TaskForm.FilePath = _k2Field1.K2Field;

                        ClientItem.TaskForm.Name.Parts.Add(new ValueTypePart(new FileInfo(_k2Field1.DesignTimeValue).Name));
                    }

                    // After this assignment AssemblyPath is the same field object the second text
                    // box holds.
                    ClientItem.TaskForm.AssemblyPath = _k2Field2.K2Field;
                }
            }
        }

        /// <summary>
        /// Initialize resources
        /// </summary>
        private void InitializeResources()
        {
            this.ResMngr.InitializeResources(this);
        }

        /// <summary>
        /// Fresh empty fields keep both boxes non-null before LoadData runs. The click handlers are
        /// attached here in code.
        /// </summary>
        private void InitializeK2TextBoxControls()
        {
            this._k2Field1.K2Field = new K2Field();
            this.btnField1.AllowDrop = false;

            this.btnField1.Click += new RoutedEventHandler(this.btnField1_Click);

            this._k2Field2.K2Field = new K2Field();
            this.btnField1.AllowDrop = false;

            this.btnField2.Click += new RoutedEventHandler(this.btnField2_Click);
        }

        private void GetFormTemplates()
        {
            
        }

        /// <summary>
        /// FileInfo.Extension keeps the leading dot and only the last extension: archive.v2.aspx
        /// gives .aspx, and a name without a dot gives an empty string. FileInfo throws
        /// ArgumentException for an empty name, so callers must pass a non-empty path.
        /// </summary>
        internal static string GetFileType(string FileName)
        {
            FileInfo info = new FileInfo(FileName);

            return info.Extension.ToString();
        }

        private void ToggleVisableControls()
        {   
        }        
        #endregion

        #region Button Click Events
        /// <summary>
        /// Reloads the stored paths, repeating the load already done in OnSetPluginContext.
        /// </summary>
        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            this.LoadData();
        }

        /// <summary>
        /// Only ASP.NET forms react to this button. The chosen path becomes the single part of a
        /// new K2Field that replaces the box's field, so the field shared with the task form by
        /// LoadData is no longer touched. The path is also shown as the tooltip and any earlier
        /// error on the box is cleared. Exceptions are discarded, leaving the field as it was.
        /// </summary>
        private void btnField1_Click(object sender, RoutedEventArgs e)
        {
            if (ClientItem.TaskForm.FormsTechnology == SourceCode.Workflow.Common.WorkflowIntegration.FormsTechnologies.ASP_Net)
            {
                try
                {
                    OpenFileDialog ofd = new OpenFileDialog();

                    ofd.Filter = this.ResMngr.GetString("ASPXFilter", this.CI);

                    ofd.ShowDialog();

                    // A new dialog starts with an empty FileName, so cancelling keeps the current
                    // value.
                    if (ofd.FileName != string.Empty)
                    {
                        K2Field kf2 = new K2Field();

                        kf2.Parts.Add(ofd.FileName);

                        _k2Field1.K2Field = kf2;

                        // Tooltip                        
                        _k2Field1.ToolTip = ofd.FileName;

                        this.HideK2Error(this._k2Field1);
                    }
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// Follows the same flow as btnField1_Click for the assembly file, using the assembly
        /// filter. Here an exception's message is shown to the user in a modal window titled with
        /// the error title resource.
        /// </summary>
        private void btnField2_Click(object sender, EventArgs e)
        {
            if (ClientItem.TaskForm.FormsTechnology == SourceCode.Workflow.Common.WorkflowIntegration.FormsTechnologies.ASP_Net)
            {
                try
                {
                    OpenFileDialog ofd = new OpenFileDialog();

                    ofd.Filter = Resource.labelAssemblyFilter;

                    ofd.ShowDialog();

                    if (ofd.FileName != string.Empty)
                    {
                        K2Field kf2 = new K2Field();

                        kf2.Parts.Add(ofd.FileName);

                        _k2Field2.K2Field = kf2;

                        // Tooltip                        
                        _k2Field2.ToolTip = ofd.FileName;

                        this.HideK2Error(this._k2Field2);
                    }
                }
                catch (Exception ex)
                {
                    WizardHost.ModalWindow.ShowMessage(this.Wizard.Host.WindowHandle, Resource.errorWindowTitle, ex.Message, ModalWindowButtonTypes.OK);
                }
            }
        }
        #endregion
    }
}
