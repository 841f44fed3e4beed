/*
 * An ordered list of page rules given to WizardPageManager.
 */
namespace SourceCode.Workflow.Wizards.Common
{
    using System.Collections.Generic;

    public class WizardPageStates : List<WizardPageState>
    {   
    }
}
