/*
 * Property wizard definition for project references, tagged with ProjectReferenceImage, that can
 * be built with or without a registered property wizard element.
 */
using System.Resources;

using SourceCode.Configuration;
using SourceCode.Framework.Design;
using SourceCode.Framework.Data;
using SourceCode.Workflow.Authoring;
using SourceCode.Workflow.Design.References.Project;
using SourceCode.Framework;



namespace SourceCode.Workflow.Design.References
{
    #region ProjectReferencesPropertyWizardDefinition
    [K2Image(typeof(ProjectReferenceImage))]
    public class ProjectReferencesPropertyWizardDefinition : PropertyWizardDefinition
    {
        #region Constructors
        public ProjectReferencesPropertyWizardDefinition() : base() { }
        public ProjectReferencesPropertyWizardDefinition(PropertyWizardElement registeredPropertyWizard) : base(registeredPropertyWizard) { }

        #endregion
        #region Methods

        /// <summary>
        /// Adds no cleanup of its own and only forwards to the base Dispose, so the disposing flag
        /// reaches the base unchanged.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
        }
        #endregion 
    }
    #endregion
}
