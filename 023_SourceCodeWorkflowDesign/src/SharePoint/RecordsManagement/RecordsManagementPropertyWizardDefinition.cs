/*
 * Property-wizard definition marked with the records-management icon; both constructors just call
 * the matching base constructor, and one passes on the registered PropertyWizardElement.
 */
using SourceCode.Framework.Design;
using SourceCode.Configuration;
using SourceCode.Framework;

namespace SourceCode.Workflow.Design.SharePoint.RecordsManagement
{
    [K2Image(typeof(RecordsManagementIcon))]
    public class RecordsManagementPropertyWizardDefinition : PropertyWizardDefinition
    {
        public RecordsManagementPropertyWizardDefinition()
        {
        }

        public RecordsManagementPropertyWizardDefinition(PropertyWizardElement registeredPropertyWizard)
            : base(registeredPropertyWizard)
        {
        }
    }
}
