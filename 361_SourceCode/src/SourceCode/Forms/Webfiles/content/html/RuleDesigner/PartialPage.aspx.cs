/*
 * Loads the rule designer partial page. On load it reads the context, the URL-encoded definition
 * XML posted in the form, the state ID and an optional GUID ID from the request. It then fills the
 * toolbox through RulesWizardPartial and stores two XML strings in hidden fields: the rule
 * definition for the context, and the posted authoring definition transformed into a rule
 * definition. Any failure is logged. Custom exceptions are rethrown; any other error is written
 * into the response as error text, and the response is ended.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Xml;
using SourceCode.Forms.Controls.Web.SDK.Attributes;
using SourceCode.Forms.Utilities;
using SourceCode.Forms.Management;
using SourceCode.Forms.AppFramework;
using SourceCode.Forms.Rules;

namespace SourceCode.Forms.Webfiles.content.html.RuleDesigner
{
    [ValidateAntiXSRFToken]
    public class PartialPage : Page
    {

        /// <summary>
        /// Control fields for the page markup, matched by ID. EventsRulePanelbox,
        /// ConditionsRulePanelbox and ActionsRulePanelbox carry the IDs that RulesWizardPartial
        /// looks up and fills.
        /// </summary>
        protected SourceCode.Forms.Web.Controls.PaneContainer RulesWizardPaneContainer;
        protected SourceCode.Forms.Web.Controls.Pane RulesWizardTopPane;

        protected SourceCode.Forms.Web.Controls.Panel rwTabbedRuleItemSelectorPanel;
        protected System.Web.UI.HtmlControls.HtmlGenericControl rwToolboxPC;
        protected System.Web.UI.HtmlControls.HtmlGenericControl rwToolboxSearchPane;
        protected System.Web.UI.HtmlControls.HtmlGenericControl rwSearchPanelPanel;
        protected System.Web.UI.HtmlControls.HtmlGenericControl rwToolboxPane;
        protected SourceCode.Forms.Web.Controls.TabBox RuleItemTabBox;
        protected SourceCode.Forms.Web.Controls.Tabs Tabs1;
        protected SourceCode.Forms.Web.Controls.Tab rwTabbedRuleItemEventsTab;
        protected SourceCode.Forms.Web.Controls.Tab rwTabbedRuleItemConditionsTab;
        protected SourceCode.Forms.Web.Controls.Tab rwTabbedRuleItemActionsTab;
        protected SourceCode.Forms.Web.Controls.TabBody rwTabBody1;
        protected SourceCode.Forms.Web.Controls.TabContent rwTabbedRuleItemSelectorContent;
        protected SourceCode.Forms.Web.Controls.SearchBox rwSearchTxt;
        protected System.Web.UI.HtmlControls.HtmlGenericControl EventsRulePanelbox;
        protected System.Web.UI.HtmlControls.HtmlGenericControl ConditionsRulePanelbox;
        protected System.Web.UI.HtmlControls.HtmlGenericControl ActionsRulePanelbox;
        protected SourceCode.Forms.Web.Controls.Pane RulesWizardBottomPane;
        protected SourceCode.Forms.Web.Controls.Panel RulePanelbox;
        protected SourceCode.Forms.Web.Controls.ToolbarGroup rwBottomPaneToolbarGroup;
        protected SourceCode.Forms.Web.Controls.Toolbar rwBottomPaneToolbar;
        protected SourceCode.Forms.Web.Controls.ToolbarDivider rwEnableDisableTbDivider;
        protected SourceCode.Forms.Web.Controls.ToolbarButton rwMoveDownRuleTb;
        protected SourceCode.Forms.Web.Controls.ToolbarButton rwMoveUpRuleTb;
        protected SourceCode.Forms.Web.Controls.ToolbarButton rwDeleteRuleTb;
        protected SourceCode.Forms.Web.Controls.ToolbarButton rwCommentRuleTb;
        protected SourceCode.Forms.Web.Controls.Panel RuleSettingsDialog;
        protected SourceCode.Forms.Web.Controls.FormField RuleNameFF;
        protected SourceCode.Forms.Web.Controls.Input.Textbox RuleName;
        protected SourceCode.Forms.Web.Controls.FormField RuleDescFF;
        protected SourceCode.Forms.Web.Controls.Input.TextArea RuleDesc;
        protected SourceCode.Forms.Web.Controls.Panel rwCommentsPanel;
        protected SourceCode.Forms.Web.Controls.Input.TextArea rwTxtComments;
        protected SourceCode.Forms.Web.Controls.Panel readOnlyCommentsPanel;
        protected SourceCode.Forms.Web.Controls.Input.TextArea readOnlyTxtComments;
        protected SourceCode.Forms.Web.Controls.Input.HiddenField hiddenRulesXml;
        protected SourceCode.Forms.Web.Controls.Input.HiddenField configuredRulesDefinitionXml;
        /// <summary>
        /// This is the entry pointe for the Rules widget
        /// This loads up the Rules designer
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected void Page_Load(object sender, EventArgs e)
        {
            try
            {
                SourceCode.Forms.Utilities.RuleHelper.ContextType context = RuleHelper.ParseContextType(Request["Context"]);
                // The posted definition arrives URL-encoded and is decoded here before it is
                // passed to the transform.
                string xml = Server.UrlDecode(Request.Form["definitionXML"]);//The view,form or control XML
                string stateID = Request["stateID"];
                string ID = Request["ID"];
                // An empty or whitespace ID gives Guid.Empty. Malformed text makes the Guid
                // constructor throw FormatException, which the catch below handles.
                Guid eventId = !string.IsNullOrWhiteSpace(ID) ? new Guid(ID) : Guid.Empty;

                Setting rulesDesignerWidth = ConnectionClass.GetFormsManager().User.Settings["RuleDesignerToolboxPaneWidth"];
                // The user's stored toolbox width replaces the pane's width only when a value
                // exists.
                if (rulesDesignerWidth.Value != null)
                {
                    RulesWizardTopPane.Width = rulesDesignerWidth.Value;
                }
                RuleHelper ruleHelper = ConnectionClass.GetRuleHelper(Global.EnabledFeatures);
                XmlDocument ruleDefinition = ruleHelper.GetRuleDefinition(context);//The rule defintion XML containing what categories we should show in the rule designer
                // The document is serialized before RulesWizardPartial runs. Attributes the wizard
                // adds later, such as SendMail's Hidden flag, are therefore not part of this
                // value.
                hiddenRulesXml.Value = ruleDefinition.OuterXml;
                Logging.Instance.WriteToLog(LoggingCategoryType.Error, "PartialPage", "Page_Load", $"eventId='{eventId}', qsContext='{context}', stateID='{stateID}'", LogType.Trace);
                // The chained FindControl calls walk down to rwToolboxPane, the control under
                // which the constructor finds the three rule panel boxes. The instance is not
                // kept; only the controls it adds matter.
                RulesWizardPartial partial = new RulesWizardPartial(ruleDefinition, RulesWizardTopPane.FindControl("rwTabbedRuleItemSelectorPanel").FindControl("rwToolboxPC").FindControl("rwToolboxPane"));

                // The transform receives the raw Context string from the request rather than the
                // parsed context, together with the decoded XML, the state ID and the event GUID.
                configuredRulesDefinitionXml.Value = ruleHelper.TransformAuthoringDefinitionToRuleDefinition(Request["Context"], xml, stateID, eventId);
            }
            catch (Exception ex)
            {
                Logging.Instance.WriteToLog(LoggingCategoryType.PageView, "Could not load Rules Wizard: " + ex.Message, LogType.Error);

                var instance = ex as CustomException;
                // Only CustomException is passed on to the caller. All other errors are answered
                // on this page.
                if (instance != null)
                    throw instance;

                // The built error text is written in place of the page, and Response.End stops any
                // further output.
                Response.Write(ExceptionHandler.BuildError(ex, null, LoggingCategoryType.PageView, false, LogType.Error));
                Response.End();
            }
        }
    }
}
