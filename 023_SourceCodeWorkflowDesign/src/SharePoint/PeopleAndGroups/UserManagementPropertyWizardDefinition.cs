/*
 * Declares a property wizard definition that adds nothing of its own. Both constructors pass
 * straight to the base class, and Dispose only forwards. The attribute attaches the permissions
 * wizard image to the type.
 */
using SourceCode.Configuration;
using SourceCode.Workflow.Authoring;
using SourceCode.Framework;
using SourceCode.Workflow.Common;

namespace SourceCode.Workflow.Design.SharePoint.PeopleAndGroups
{
  [SourceCode.Framework.Design.K2Image(typeof(PermissionsWizardImage))]
  public class UserManagementPropertyWizardDefinition : Framework.PropertyWizardDefinition
  {
    #region Constructors

    public UserManagementPropertyWizardDefinition()
      : base()
    {
    }

    public UserManagementPropertyWizardDefinition(SourceCode.Configuration.PropertyWizardElement registeredPropertyWizard)
      : base(registeredPropertyWizard)
    {
    }

    protected override void Dispose(bool disposing)
    {
      base.Dispose(disposing);
    }

    #endregion
  }
}
