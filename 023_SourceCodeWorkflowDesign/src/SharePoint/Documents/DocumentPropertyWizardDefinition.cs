/*
 * Property wizard definition for document events, with constructors that only forward to the base
 * and a K2Image attribute naming DocumentEventIcon as its image.
 */
using SourceCode.Framework;
using SourceCode.Framework.Design;
using SourceCode.Configuration;
using SourceCode.Workflow.Authoring;
using SourceCode.Framework.Data;
using SourceCode.Framework.Authentication;
using SourceCode.Framework.Management;
using System.Resources;

namespace SourceCode.Workflow.Design.SharePoint.Documents
{
    #region DocumentPropertyWizardDefinition
    [K2Image(typeof(DocumentEventIcon))]
    public class DocumentPropertyWizardDefinition : PropertyWizardDefinition
    {
        #region Constructors
        public DocumentPropertyWizardDefinition() : base() { }
        public DocumentPropertyWizardDefinition(PropertyWizardElement registeredPropertyWizard) : base(registeredPropertyWizard) { }
        #endregion
    }
    #endregion
}
