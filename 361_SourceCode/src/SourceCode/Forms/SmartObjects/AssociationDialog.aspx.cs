/*
 * Labels the four wizard steps from local resources and activates the step given by the stepindex
 * query value. It also picks the edit or add header format from the mode value.
 */
using System;
using SourceCode.Forms.Controls.Web.SDK.Attributes;
using SourceCode.Forms.Management;
using SourceCode.HostClientAPI;
using SourceCode.SmartObjects.Authoring;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace SourceCode.Forms.SmartObjects
{
  [ValidateAntiXSRFToken]
  public partial class AssociationDialog : System.Web.UI.Page
  {
    protected void Page_Load(object sender, EventArgs e)
    {

      SelectSmartObjectStep.StepName = (string)GetLocalResourceObject("SelectSmartObjectStepName");
      DefineAssociationStep.StepName = (string)GetLocalResourceObject("DefineAssociationStepName");
      AssociationMappingsStep.StepName = (string)GetLocalResourceObject("AssociationMappingStepName");
      AssociationFinishStep.StepName = (string)GetLocalResourceObject("FinishStepName");
      // A missing or empty stepindex selects the first step; any other value is parsed as an
      // integer index into Steps.
      int stepIndex = 0;
      if (Request.QueryString["stepindex"] != null && Request.QueryString["stepindex"] != "")
        stepIndex = int.Parse(Request.QueryString["stepindex"]);
      AssociationWizard.Steps[stepIndex].Active = true;
      // Only mode exactly "edit" uses the edit header; anything else, including no mode, uses the
      // add header.
      if (Request.QueryString["mode"] != null && Request.QueryString["mode"] == "edit")
        AssociationWizard.HeaderFormat = (string)GetLocalResourceObject("EditAssociationWizardFormat");
      else
        AssociationWizard.HeaderFormat = (string)GetLocalResourceObject("AddAssociationWizardFormat");
    }
  }
}
