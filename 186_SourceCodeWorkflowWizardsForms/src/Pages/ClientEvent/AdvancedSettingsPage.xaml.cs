/*
 * Keeps the wizard's runtime URL in step with the txtRuntimeUrl textbox. When the plugin context
 * is set, the textbox is set up to accept artifact library field parts and free text, and it gets
 * the wizard host as a context service. On activation, the textbox shows the URL stored on the
 * wizard, or a default field if none is stored. On deactivation, the first field part is copied
 * back to the wizard when it is an artifact library part.
 */
using SourceCode.Framework;
using SourceCode.HostClientAPI;
using SourceCode.Workflow.Authoring;
using SourceCode.Workflow.Design;
using SourceCode.Workflow.Design.Forms;
using SourceCode.Workflow.Plugins.Forms.Environment;
using SourceCode.Workflow.VisualDesigners;
using SourceCode.Workflow.Wizards.Forms.Extensions;
using SourceCode.Workflow.Wizards.Forms.Interfaces;
using SourceCode.Workflow.WizardFramework;
using System;
using System.Windows;
using System.Windows.Controls;

namespace SourceCode.Workflow.Wizards.Forms.Pages.ClientEvent
{
    /// <summary>
    /// Interaction logic for AdvancedSettingsPage.xaml
    /// </summary>
    public partial class AdvancedSettingsPage : ClientEventWizardPageBase
    {
        public AdvancedSettingsPage()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="AdvancedSettingsPage" /> class.
        /// </summary>
        /// <param name="clientEventItem">The client event item.</param>
        /// <param name="formsWizard">The wizard.</param>
        internal AdvancedSettingsPage(ClientEventItem clientEventItem, IFormsWizard formsWizard)
            : base(clientEventItem, formsWizard)
        {
            InitializeComponent();
        }

        #region Overrides
        /// <summary>
        /// Called when [activate].
        /// </summary>
        /// <returns></returns>
        protected override bool OnActivate()
        {
            // The cast throws InvalidCastException if the page runs under a wizard that does not
            // implement IFormsClientEventWizard.
            IFormsClientEventWizard wizard = (IFormsClientEventWizard)FormsWizard;

            // A null URL means nothing has been saved yet, so the textbox gets its default field
            // instead of an empty one.
            if (wizard.RuntimeUrl == null)
            {
                this.txtRuntimeUrl.GetDefaultField();
            }
            else
            {
                this.txtRuntimeUrl.K2Field = new K2Field(wizard.RuntimeUrl);
            }

            return base.OnActivate();
        }
        /// <summary>
        /// Called when [deactivate].
        /// </summary>
        /// <returns></returns>
        protected override bool OnDeactivate()
        {
            IFormsClientEventWizard wizard = (IFormsClientEventWizard)FormsWizard;

            // The wizard is updated only when the first part is an artifact library part. An empty
            // textbox or any other first part leaves the previously stored URL in place.
            if (this.txtRuntimeUrl.K2Field.Parts.Count > 0 && this.txtRuntimeUrl.K2Field.Parts[0] is ArtifactLibraryFieldPart)
            {
                wizard.RuntimeUrl = (ArtifactLibraryFieldPart)this.txtRuntimeUrl.K2Field.Parts[0];
            }

            return base.OnDeactivate();
        }
        #endregion

        #region Overrides
        /// <summary>
        /// Called when [set plugin context].
        /// </summary>
        protected override void OnSetPluginContext()
        {
            base.OnSetPluginContext();

            // Textbox filter types
            this.txtRuntimeUrl.FieldPartFilter = new System.Type[]
            {
                typeof(ArtifactLibraryFieldPart),
            };

            this.txtRuntimeUrl.AllowUserInput = true;
            this.txtRuntimeUrl.SingleField = false;
            this.txtRuntimeUrl.DefaultTypeToSelect = typeof(FormsRuntimeUrlField);
            // The wizard host is passed to the textbox as a context service.
            this.txtRuntimeUrl.AddContextService(this.Wizard.Host);
            
        }
        #endregion
    }
}
