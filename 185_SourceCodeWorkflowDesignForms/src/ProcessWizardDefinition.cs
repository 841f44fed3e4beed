using System;
using SourceCode.Configuration;
using SourceCode.Framework;
using SourceCode.Workflow.Design.Forms.Resources;
using SourceCode.Framework.Design;

namespace SourceCode.Workflow.Design.Forms
{
    /// <summary>
    /// This object represents the data collected when running the SmartForms Run Form Wizard
    /// </summary>
    [K2Image(typeof(ProcessWizardImage))]
    public sealed class ProcessWizardDefinition : WizardDefinition
    {
        #region Constructors

        public ProcessWizardDefinition()
        {
        }

        /// <summary>
        /// On Deserialization of the Wizard for this Action, the Action initializes itself with the RegisteredWizard.
        /// This constructor 
        /// </summary>
        /// <param name="registeredWizard"></param>
        public ProcessWizardDefinition(WizardElement registeredWizard)
            : base(registeredWizard)
        {
        }

        #endregion
    }
}
