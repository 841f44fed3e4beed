/*
 * Shows form templates from other processes in a combo box. LoadExternalTemplates walks each
 * collection of external templates on the wizard definition and hands it to
 * Common.PopulateFormTemplates. Each entry is labelled with its owning process name and template
 * name.
 */
#region Using Directives

using SourceCode.Workflow.Authoring;
using SourceCode.Workflow.Design.InfoPath;
using SourceCode.Workflow.Wizards.InfoPath.Resources;
using System.Windows.Controls;

#endregion

namespace SourceCode.Workflow.Wizards.InfoPath.Controls
{
    /// <summary>
    /// Interaction logic for ProjectFormTemplatesControl.xaml
    /// </summary>
    public partial class ProjectFormTemplatesControl : UserControl
    {
        #region Private Variables

        /// <summary>
        /// Wizard definition object.
        /// </summary>
        private readonly InfoPathProcessPropertyWizardDefinition _wizardDef;
        #endregion Private Variables

        #region Constructors

        /// <summary>
        /// <see cref="ProjectFormTemplatesControl"/>.
        /// </summary>
        public ProjectFormTemplatesControl()
        {
            this.InitializeComponent();
        }
        #endregion Constructors

        /// <summary>
        /// Load the external template within combobox control
        /// </summary>
        public void LoadExternalTemplates()
        {
            // Each collection is populated separately into the same combo box, so entries from all
            // collections accumulate.
            foreach (FormTemplateCollection col in _wizardDef.ExternalTemplates)
            {
                // The label joins the collection's owning process name and the template name; a
                // process "Leave" with a template "Request" appears as "Leave - Request".
                Common.PopulateFormTemplates(col, this.cboExternalLocation, 0, 0, false, w => string.Format("{0} - {1}", col.Parent.Process.Name, w.Name));
            }
        }
    }
}
