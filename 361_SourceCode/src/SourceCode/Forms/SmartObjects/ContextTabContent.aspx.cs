/*
 * On each load, sets the tree root link's text to the localized plural SmartObject label from the
 * AppStudio resources.
 */
using System;
using SourceCode.Forms.Controls.Web.SDK.Attributes;
using SourceCode.Forms.Management;
using SourceCode.SmartObjects.Authoring;
using System.Web.UI;
using System.Web.UI.WebControls;
using SourceCode.SmartObjects.Management;

namespace SourceCode.Forms.SmartObjects
{
  [ValidateAntiXSRFToken]
  public partial class ContextTabContent : System.Web.UI.Page
  {
    protected void Page_Load(object sender, EventArgs e)
    {
      SmartObjectTreeRoot.InnerText = Resources.AppStudio.AllObjectsNodeTextSmartObjectPlural;    
    }
  }
}
