/*
 * Lets the user pick an environment and a SmartObject server field within it. It then passes that
 * field's value to SynchronizeSmartObjectServicesDesignerMapping on the association definition and
 * shows the returned text in a modal message. The constructor fills the environment combo from the
 * environment library's current template, connecting to the server for the enumeration and
 * disconnecting afterwards. Choosing an environment refills the server combo with that
 * environment's fields that match SmartObjectField. Each combo item keeps its environment instance
 * or field in Tag, which later steps read back. The library comes from a service obtained from the
 * process, which is cached until Dispose.
 */
using System;
using System.Collections.Generic;
using System.Windows.Controls;
using SourceCode.Workflow.WizardFramework;
using SourceCode.Workflow.Authoring;
using SourceCode.Workflow.Design;


namespace SourceCode.Workflow.Wizards.SmartObjectServices
{
    /// <summary>
    /// Interaction logic for SmartObjectServicesSynchronizePage.xaml
    /// </summary>
    public partial class SmartObjectServicesSynchronizePage : WizardPage
    {
        #region Constructor
        /// <summary>
        /// Initializes a new instance of the SmartObjectServicesSynchronizePage class.
        /// </summary>
        public SmartObjectServicesSynchronizePage(Workflow.Design.Associations.AssociationsPropertyDefinition processAssociationDefinition)
            : base(processAssociationDefinition)
        {
            
            // Must run first, because the following calls use the named combo boxes.
            InitializeComponent();
            InitializeResources();
            // Items whose environment is the default are created already selected.
            InitializeEnvironmentComboBox();
            // Help topic index for this page.
            this.PageHelpIndex = "23010";

        }

        public void Synchronize()
        {
            try
            {
                 // Tag holds the EnvironmentField stored by InitializeSmartObjectServerComboBox;
                 // if no server is selected, this line throws and the catch below shows the
                 // message.
                 SourceCode.EnvironmentSettings.Client.EnvironmentField field = (SourceCode.EnvironmentSettings.Client.EnvironmentField)((ComboBoxItem)this.cboSmartObjectServer.SelectedItem).Tag;
                 // The returned text becomes the detail of the success dialog.
                 string msg =  AssociationsPropertyDefinition.SynchronizeSmartObjectServicesDesignerMapping(field.Value);      
                 Workflow.VisualDesigners.WizardHost.ModalWindow.ShowMessage(base.Wizard.Host.WindowHandle, SourceCode.Framework.ModalWindowIconTypes.Success, Wizards.Resources.MessageBoxTitle_General, "Synchronize Completed.", msg, SourceCode.Framework.ModalWindowButtonTypes.Ok);
            }
            catch (Exception ex)
            {
                // Any failure, including a missing selection, is shown as an error dialog instead
                // of propagating.
                Workflow.VisualDesigners.WizardHost.ModalWindow.ShowMessage(base.Wizard.Host.WindowHandle, SourceCode.Framework.ModalWindowIconTypes.Error, Wizards.Resources.MessageBoxTitle_General, ex.Message.ToString(), SourceCode.Framework.ModalWindowButtonTypes.Ok);
            }
        }

        /// <summary>
        /// Initializes a new instance of the SmartObjectServicesSynchronizePage class.
        /// </summary>
        public SmartObjectServicesSynchronizePage(Workflow.Design.Associations.AssociationsPropertyDefinition processAssociationDefinition, PropertyWizard basewizard)
            : this(processAssociationDefinition)
        {
            // Runs after the single-argument constructor has fully built the page.
            baseWizard = basewizard;
        }
        #endregion 

        #region Properties
        //
        // Gets the current Association Property Definition object
        //
        private Workflow.Design.Associations.AssociationsPropertyDefinition AssociationsPropertyDefinition
        {
            // DataObject is the definition passed to the base constructor.
            get { return (Workflow.Design.Associations.AssociationsPropertyDefinition)base.DataObject; }
        }

        /// <summary>
        /// Write-only; assigning forwards the wizard to the page's Wizard property.
        /// </summary>
        public PropertyWizard baseWizard
        {
            set
            {
                this.Wizard = value;
            }
        }

        private Workflow.Design.IEnvironmentLibraryService _environmentLibraryService;
        private Workflow.Design.IEnvironmentLibraryService EnvironmentLibraryService
        {
            get
            {
                // Looked up from the process's services; if the process offers none, this stays
                // null and the lookup is tried again on the next read.
                if (_environmentLibraryService == null)
                {
                    _environmentLibraryService = AssociationsPropertyDefinition.Process.GetService(typeof(Workflow.Design.IEnvironmentLibraryService)) as Workflow.Design.IEnvironmentLibraryService;
                }

                return _environmentLibraryService;
            }
        }

        private SourceCode.EnvironmentSettings.Client.EnvironmentSettingsManager EnvironmentLibrary
        {
            get
            {
                // Stays null when the service is unavailable; every caller checks for null before
                // use.
                SourceCode.EnvironmentSettings.Client.EnvironmentSettingsManager result = null;

                if (EnvironmentLibraryService != null)
                {
                    result = EnvironmentLibraryService.EnvironmentSettingsManager;
                }

                return result;
            }
        }


        #endregion

        #region Wizard Functions
        /// <summary>
        /// The page keeps no state of its own to load or save, so navigation is never blocked.
        /// </summary>
        protected override bool OnActivate()
        {
            return true;
        }

        protected override bool OnDeactivate()
        {
            return true;
        }

        protected override bool OnValidate()
        {
            return true;
        }
        #endregion

        private void cboEnvironment_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Each environment change rebuilds the server list for the newly selected environment.
            InitializeSmartObjectServerComboBox();
        }
        private void InitializeSmartObjectServerComboBox()
        {
            try
            {
                // Tag holds the EnvironmentInstance that InitializeEnvironmentComboBox stored.
                SourceCode.EnvironmentSettings.Client.EnvironmentInstance _envInstance = (SourceCode.EnvironmentSettings.Client.EnvironmentInstance)((ComboBoxItem)this.cboEnvironment.SelectedItem).Tag;
                if (_envInstance != null && EnvironmentLibrary != null)
                {
                    // Loads the instance's fields so that FindMatchingFields has data to search.
                    EnvironmentLibrary.GetEnvironmentFields(_envInstance);
                    // Keeps only fields of the SmartObjectField type.
                    List<SourceCode.EnvironmentSettings.Client.EnvironmentField> SOFields = _envInstance.FindMatchingFields(typeof(Workflow.Design.EnvironmentSettings.SmartObjectField));
                    // Clearing makes a new environment replace the previous server list instead of
                    // appending to it.
                    this.cboSmartObjectServer.Items.Clear();
                    for (int i = 0; i <= SOFields.Count - 1; i++)
                    {
                        ComboBoxItem cboItem = new ComboBoxItem();
                        cboItem.Content = SOFields[i].FieldName;
                        cboItem.Tag = SOFields[i];
                        // The environment's default SmartObject field starts out selected.
                        cboItem.IsSelected = SOFields[i].IsDefaultField;
                        this.cboSmartObjectServer.Items.Add(cboItem);
                    }
                }

            }
            catch (Exception ex)
            {
                // Errors go back to the caller, so the constructor or the selection handler sees
                // them.
                throw ex;
            }
        }
        private void InitializeEnvironmentComboBox()
        {
            try
            {
                // Without a library or a current template, the combo stays empty.
                if ((EnvironmentLibrary != null) && (EnvironmentLibrary.CurrentTemplate != null))
                {
                    // The connection is opened only around reading the template's environments.
                    EnvironmentLibrary.ConnectToServer();
                    foreach (SourceCode.EnvironmentSettings.Client.EnvironmentInstance instance in EnvironmentLibrary.CurrentTemplate.Environments)
                    {
                        ComboBoxItem cboItem = new ComboBoxItem();
                        cboItem.Content = instance.EnvironmentName;
                        // Stored so that the server list can be built from the chosen instance.
                        cboItem.Tag = instance;
                        cboItem.IsSelected = instance.IsDefaultEnvironment;
                        this.cboEnvironment.Items.Add(cboItem);
                    }
                    EnvironmentLibrary.Disconnect();
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
        /// <summary>
        /// This method handles the initialization of all the resources for this page
        /// </summary>
        private void InitializeResources()
        {
            try
            {
                // Create a resource manager and initialize the given resources related to this page
                using (Workflow.WizardFramework.Localization.ResManager manager = new Workflow.WizardFramework.Localization.ResManager("SourceCode.Workflow.Wizards.SmartObjectServices.Resources.Resource"))
                {
                    // The using block disposes the manager as soon as the resources are applied.
                    manager.InitializeResources(this);
                }
            }
            catch (Exception ex)
            {
                // Resource failures are reported in a dialog and do not stop page construction.
                Workflow.VisualDesigners.WizardHost.ModalWindow.ShowMessage(base.Wizard.Host.WindowHandle, SourceCode.Framework.ModalWindowIconTypes.Error, Wizards.Resources.MessageBoxTitle_General, ex.Message.ToString(), SourceCode.Framework.ModalWindowButtonTypes.Ok);
            }
        }

        #region Dispose

        /// <summary>
        /// Clean-up.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // Drops the cached service so that a later read would look it up again.
            _environmentLibraryService = null;

            base.Dispose(disposing);
        }

        #endregion

    }
}
