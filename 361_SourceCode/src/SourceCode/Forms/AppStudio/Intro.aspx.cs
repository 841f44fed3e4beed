/*
 * Fills the intro page for one designer object type chosen by the "type" query value. A switch
 * picks the localized intro HTML, the singular and plural object names, and CSS classes. Those
 * values then rewrite the four option links, whose markup labels and descriptions act as format
 * templates filled with the object name. Each option value is prefixed with a query fragment built
 * from the type. An unrecognized or missing type returns before any control is changed.
 */
using System;

using SourceCode.Forms.Security;
using SourceCode.Forms.Web.Controls;
using SourceCode.Forms.Web.Controls.Input;

namespace SourceCode.Forms.AppStudio
{
  public class Intro : System.Web.UI.Page
    {
        protected PaneContainer IntroPC;
        protected Pane IntroMainPane;
        protected Panel IntroMainPanel;
        protected System.Web.UI.WebControls.Literal IntroHTML;
        protected Pane IntroOptionsPane;
        protected Panel IntroOptionsPanel;
        protected OptionSelectBox IntroOptionSelectBox;
        protected OptionSelect NewObjectOption;
        protected OptionSelect ListAllObjectsOption;
        protected OptionSelect ListUserObjectsOption;
        protected OptionSelect ListRecentObjectsOption;
        protected Pane IntroConfigPane;
        protected Checkbox ShowIntroCheckbox;

        protected void Page_Load(object sender, EventArgs e)
        {
            // Recognized values are "smartobject", "view", "form" and "workflow", matched
            // case-sensitively.
            string typeName = Request.QueryString["type"];

            string modeLocalResource, objSingle, objPlural, cssNew, cssAll, cssRecent;

            switch (typeName)
            {

                case "smartobject":
                  modeLocalResource = "SmartObjectIntroHTML";
                  objSingle = Resources.ObjectNames.SmartObjectSingular;
                  objPlural = Resources.ObjectNames.SmartObjectPlural;
                  cssNew = "new-so";
                  cssAll = "list-all-smartobjects";
                  cssRecent = "list-recent-smartobjects";

                  break;
                case "view":
                  modeLocalResource = "ViewIntroHTML";
                  objSingle = Resources.ObjectNames.SmartViewSingular;
                  objPlural = Resources.ObjectNames.SmartViewPlural;
                  cssNew = "new-view";
                  cssAll = "list-all-views";
                  cssRecent = "list-recent-views";
                  break;
                case "form":
                  modeLocalResource = "FormIntroHTML";
                  objSingle = Resources.ObjectNames.SmartFormSingular;
                  objPlural = Resources.ObjectNames.SmartFormPlural;
                  cssNew = "new-form";
                  cssAll = "list-all-forms";
                  cssRecent = "list-recent-forms";
                  break;
                case "workflow":
                  modeLocalResource = "WorkflowIntroHTML";
                  objSingle = Resources.ObjectNames.WorkflowProcessSingular;
                  objPlural = Resources.ObjectNames.WorkflowProcessPlural;
                  cssNew = "new-workflow";
                  cssAll = "list-all-workflows";
                  cssRecent = "list-recent-workflows";
                  break;
                // Any other value, including a missing one, leaves the page exactly as the markup
                // defines it.
                default:
                  return;
            }
            ((System.Web.UI.WebControls.Literal)(IntroMainPane.FindControl("IntroMainPanel")).FindControl("IntroHTML")).Text = (string)GetLocalResourceObject(modeLocalResource);
            
            // Build Url
            string strURL = "app=AppStudio&datatype=" + typeName + "&action=";

            IntroOptionsPanel = (IntroOptionsPane.FindControl("IntroOptionsPanel")) as Panel;

            NewObjectOption = IntroOptionsPanel.FindControl("NewObjectOption") as OptionSelect;
            // The markup label and description must contain a {0} placeholder, which receives the
            // singular name here and the plural name for the list options.
            NewObjectOption.Label = string.Format(NewObjectOption.Label, objSingle);
            NewObjectOption.Description = string.Format(NewObjectOption.Description, objSingle);
            NewObjectOption.OptionClass = cssNew;
            // Only this option gets "&t=" plus the millisecond part of the current time, a number
            // from 0 to 999.
            NewObjectOption.Value = strURL + NewObjectOption.Value + "&t=" + DateTime.Now.Millisecond;

            ListAllObjectsOption = IntroOptionsPanel.FindControl("ListAllObjectsOption") as OptionSelect;
            ListAllObjectsOption.Label = string.Format(ListAllObjectsOption.Label, objPlural);
            ListAllObjectsOption.Description = string.Format(ListAllObjectsOption.Description, objPlural);
            ListAllObjectsOption.OptionClass = cssAll;
            ListAllObjectsOption.Value = strURL + ListAllObjectsOption.Value + "&filter=all";

            ListUserObjectsOption = IntroOptionsPanel.FindControl("ListUserObjectsOption") as OptionSelect;
            ListUserObjectsOption.Label = string.Format(ListUserObjectsOption.Label, objPlural);
            ListUserObjectsOption.Description = string.Format(ListUserObjectsOption.Description, objPlural);
            // This class is the same for every type, unlike the per-type classes on the other
            // options.
            ListUserObjectsOption.OptionClass = "list-user-objects";
            ListUserObjectsOption.Value = strURL + ListUserObjectsOption.Value + "&filter=user";

            ListRecentObjectsOption = IntroOptionsPanel.FindControl("ListRecentObjectsOption") as OptionSelect;
            ListRecentObjectsOption.Label = string.Format(ListRecentObjectsOption.Label, objPlural);
            ListRecentObjectsOption.Description = string.Format(ListRecentObjectsOption.Description, objPlural);
            ListRecentObjectsOption.OptionClass = cssRecent;
            // After this, the ShowIntroCheckbox value is set to the raw type name.
            ListRecentObjectsOption.Value = strURL + ListRecentObjectsOption.Value + "&filter=recent";
            
            ((IntroConfigPane.FindControl("ShowIntroCheckbox")) as Checkbox).Value = typeName;
        }
  }
}
