using SourceCode.Configuration;
using SourceCode.Framework;

namespace SourceCode.WebDesigner.Deployment.K2Process.Events.SmartWizards
{
    /// <summary>
    /// The wizard definition of a smart wizard event (JalteTecWizardEvent). Its settings live on the
    /// event item, so it adds nothing to the base definition.
    /// </summary>
    public class JalteTecWizardWizardDefinition : WizardDefinition
    {
        public JalteTecWizardWizardDefinition() { }

        public JalteTecWizardWizardDefinition(WizardElement registeredWizard) : base(registeredWizard) { }
    }
}
