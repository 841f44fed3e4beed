/*
 * Wizard definition for references that keeps one extra value, the name of a reference to modify,
 * which callers read and write through ModifyReferenceName and which is reset on dispose.
 */
using System;
using SourceCode.Configuration;
using SourceCode.Framework;
using SourceCode.Framework.Design;
using SourceCode.Framework.Data;
using SourceCode.Framework.Management;

namespace SourceCode.Workflow.Design.References
{
    #region ReferencesWizardDefinition
    public class ReferencesWizardDefinition : WizardDefinition
    {
        #region Member Variables
        private string _modifyReferenceName;
        #endregion

        #region Properties
        public string ModifyReferenceName
        {
            get { return _modifyReferenceName; }
            set { _modifyReferenceName = value; }
        }
        #endregion

        #region Construction / Clean-up
        public ReferencesWizardDefinition() : base() { }
        public ReferencesWizardDefinition(WizardElement registeredWizard) : base(registeredWizard) { }
        #endregion

        #region Public Methods
        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
            // The reset runs after base disposal and stores an empty string, not null, so
            // ModifyReferenceName reads as empty afterwards.
            _modifyReferenceName = String.Empty;
        }
        #endregion
    }
    #endregion
}
