/*
 * Property wizard definition for SharePoint list-item events, with ListItemEventIcon as its image.
 * The second constructor passes the registered wizard element to the base class.
 */
using SourceCode.Configuration;
using SourceCode.Framework;
using SourceCode.Framework.Design;

namespace SourceCode.Workflow.Design.SharePoint.ListItems {
    [K2ImageAttribute(typeof(ListItemEventIcon))]
    public class ListItemPropertyWizardDefinition : PropertyWizardDefinition {
        #region Contructors
        public ListItemPropertyWizardDefinition() { }
        public ListItemPropertyWizardDefinition(PropertyWizardElement registeredPropertyWizard)
            : base(registeredPropertyWizard) { }
        #endregion
    }
}
