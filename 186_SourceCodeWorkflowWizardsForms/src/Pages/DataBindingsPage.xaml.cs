/*
 * Wizard page that edits the process's data bindings and folio field. Activation first points the
 * host's context browser at views, instance fields, instance data and XML ids under the wizard's
 * initial tree path. It then loads the bindings control and fills the folio box. Deactivation
 * writes the bindings and the folio back into the definition, so each visit reads from the
 * definition and then stores into it. The page validates only when the bindings control passes.
 */
using System;
using System.Windows;
using SourceCode.Forms.Authoring.Eventing;
using SourceCode.Workflow.Authoring;
using SourceCode.Workflow.Design;
using SourceCode.Workflow.Design.Forms;
using SourceCode.Workflow.Design.Forms.FieldParts;
using SourceCode.Workflow.Plugins.Forms.Environment;
using SourceCode.Workflow.VisualDesigners.WizardHost;
using SourceCode.Workflow.Wizards.Forms.Extensions;
using SourceCode.Workflow.Wizards.Forms.Interfaces;
using SourceCode.Workflow.WizardFramework;
using SourceCode.Workflow.WizardFramework.Controls;
namespace SourceCode.Workflow.Wizards.Forms.Pages
{
    /// <summary>
    /// Interaction logic for DataBindingsPage.xaml
    /// </summary>
    public partial class DataBindingsPage : ProcessWizardPageBase
    {
        #region Constructors

        /// <summary>
        /// Initializes a new DataBindingsPage instance
        /// </summary>
        public DataBindingsPage()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Initializes a new DataBindingsPage instance
        /// </summary>
        /// <param name="processPropertyWizardDefinition">The ProcessPropertyWizardDefinition element being edited</param>
        /// <param name="formsWizard">The FormsWizard loaded for configuring this process</param>
        internal DataBindingsPage(ProcessPropertyWizardDefinition processPropertyWizardDefinition, IFormsWizard formsWizard) : base(processPropertyWizardDefinition, formsWizard) { InitializeComponent(); }

        #endregion

        protected override void OnSetPluginContext()
        {
            base.OnSetPluginContext();
            txtFolio.AddContextService(Wizard);
            txtFolio.ContextBrowserButton = btnFolioContext;
            // Only control, view field, form parameter, data field and XML field parts can be
            // placed in the folio box.
            txtFolio.FieldPartFilter = new Type[] { typeof(ControlPart), typeof(ViewFieldPart), typeof(FormParameterPart), typeof(DataFieldPart), typeof(XmlFieldPart) };
        }

        protected override bool OnValidate()
        {
            // The && short-circuits, so base validation runs only after the bindings control
            // validates.
            return BindingsControl.Validate() && base.OnValidate();
        }

        protected override bool OnActivate()
        {
            // The context is set before the controls load, so the browser offers this page's field
            // types.
            Wizard.Host.ServiceProvider.SetContext(FormsContextEnum.AvailableView | FormsContextEnum.AvailableSetView | FormsContextEnum.VisibleViews | FormsContextEnum.InstanceFields | FormsContextEnum.InstanceData | FormsContextEnum.ConvertToXmlId, FormsWizard.InitialTreePath);
            //Load from Page
            BindingsControl.LoadData();

            // Otherwise the folio comes from the process wizard's stored folio source, which is
            // converted against the server form and view source lookup. A null source leaves the
            // folio box as it was.
            if (FormsWizard.IsLatest)
                txtFolio.K2Field = PropertyWizardDefinition.Folio;
            else
            {
                var folio = ((IFormsProcessWizard)FormsWizard).Folio;
                if (folio != null)
                    txtFolio.K2Field = folio.SourceToK2Field(FormsWizard.ServerForm, FormsWizard.ViewSourceLookup);
            }

            return base.OnActivate();
        }

        protected override bool OnDeactivate()
        {
            //Save to Page 
            BindingsControl.SaveData();

            PropertyWizardDefinition.Folio = txtFolio.K2Field;

            return base.OnDeactivate();
        }

        private void btnFolioContext_Click(object sender, RoutedEventArgs e)
        {
            // Sets the same context as OnActivate, so the browser opened from the folio button
            // lists the same candidate fields.
            Wizard.Host.ServiceProvider.SetContext(FormsContextEnum.AvailableView | FormsContextEnum.AvailableSetView | FormsContextEnum.VisibleViews | FormsContextEnum.InstanceFields | FormsContextEnum.InstanceData | FormsContextEnum.ConvertToXmlId, FormsWizard.InitialTreePath);
        }
    }
}
