using SourceCode.Workflow.Design.Forms;
using SourceCode.Workflow.Wizards.Forms.Interfaces;
using System;
using System.Windows;
using System.Windows.Controls;
using SourceCode.Workflow.Wizards.Forms.Resources;
using SourceCode.Workflow.WizardFramework.Controls;
using SourceCode.Forms.Authoring;
using SourceCode.Workflow.Design.Forms.FieldParts;
using SourceCode.Framework;
using SourceCode.Forms.Management;
using SourceCode.Workflow.VisualDesigners;
using SourceCode.Workflow.Wizards.Forms.Controls;
using SourceCode.Workflow.Wizards.Extension;
using SourceCode.Framework.Serialization;

namespace SourceCode.Workflow.Wizards.Forms.Pages.ClientEvent
{
    /// <summary>
    /// Interaction logic for ConfigureActionsDisplayPage.xaml
    /// </summary>
    public partial class ConfigureActionsDisplayPage : ClientEventWizardPageBase
    {
        public ConfigureActionsDisplayPage()
        {
            InitializeComponent();
            // Stays false until the page is first activated and LoadData has run.
            Activated = false;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ConfigureActionsDisplayPage" /> class.
        /// </summary>
        /// <param name="clientEventItem">The client event item.</param>
        /// <param name="formsWizard">The wizard.</param>
        internal ConfigureActionsDisplayPage(ClientEventItem clientEventItem, IFormsWizard formsWizard)
            : base(clientEventItem, formsWizard)
        {
            InitializeComponent();
            Activated = false;
        }

        /// <summary>
        /// Gets or sets a value indicating whether this <see cref="ConfigureActionsDisplayPage"/> is activated.
        /// </summary>
        /// <value><c>true</c> if activated; otherwise, <c>false</c>.</value>
        internal bool Activated { get; set; }

        #region Internal
        /// <summary>
        /// Activates this instance.
        /// </summary>
        internal void Activate()
        {
            // LoadData must precede the flag so Activated only reports true once the control holds
            // data.
            this.ActionsConfigControl.LoadData();
            this.Activated = true;
        }

        /// <summary>
        /// Deactivates this instance.
        /// </summary>
        internal void Deactivate()
        {
            // Unlike Activate, this leaves Activated set, so the flag means "has ever been
            // loaded".
            this.ActionsConfigControl.SaveData();
        }

        /// <summary>
        /// Called when [deactivate].
        /// </summary>
        /// <returns></returns>
        protected override bool OnDeactivate()
        {
            this.Deactivate();
            return base.OnDeactivate();
        }

        /// <summary>
        /// Called when [activate].
        /// </summary>
        /// <returns></returns>
        protected override bool OnActivate()
        {
            this.Activate();
            return base.OnActivate();
        }

        #endregion

        protected override bool OnValidate()
        {
            // Control validation runs first and short-circuits, so base validation is skipped when
            // the control rejects its input.
            return this.ActionsConfigControl.Validate() && base.OnValidate();
        }

        /// <summary>
        /// Called when [set plugin context].
        /// </summary>
        protected override void OnSetPluginContext()
        {
            base.OnSetPluginContext();

            // Textbox filter types
            this.ActionsConfigControl.txtNavigateTo.FieldPartFilter = new System.Type[]
            {
                typeof(FormPart),
            };
        }
    }
}
