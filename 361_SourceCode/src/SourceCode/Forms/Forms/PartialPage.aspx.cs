/*
 * Prepares the form designer wizard page on each load by building a form model and handing it to
 * the client as XML in a hidden field. With no "id" query value it creates a new form with a
 * generated Init event; otherwise it loads the stored definition of that form. Either way it
 * repairs grid layouts, runs analysis, fills in rule names, drops rules that get no friendly name,
 * and serializes the result. It then resolves the form's category, locks the name and category
 * inputs when category security applies without a category, and sizes the layout panes from user
 * settings.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using SourceCode.Categories.Client.CategoryServer;
using SourceCode.Forms.AppFramework;
using SourceCode.Forms.Controls.Web.SDK.Attributes;
using SourceCode.Forms.Management;
using SourceCode.Forms.UserControls;
using SourceCode.Forms.Utilities;
using SourceCode.Forms.Utilities.TableLayout.Authoring;
using SourceCode.Forms.Web.Controls;
using SourceCode.Forms.Web.Controls.Input;
using SourceCode.Forms.Authoring;
using SourceCode.Forms.Authoring.Eventing;
using SourceCode.Forms.Authoring.Layouts;
using SourceCode.Hosting.Client.BaseAPI;

namespace SourceCode.Forms.Forms
{
    [ValidateAntiXSRFToken]
    public abstract class PartialPage : System.Web.UI.Page
    {

        /// <summary>
        /// Fallback width for both layout panes when the user has no saved width for that pane.
        /// </summary>
        private const string DEFAULT_PANE_WIDTH = "300px";

        /// <summary>
        /// Everything that touches the form must stay inside the inner using block, because the
        /// form is disposed when it ends. checkOut, formId and categoryId are assigned in both
        /// branches and read after that block.
        /// </summary>
        protected void Page_Load(Object sender, EventArgs e)
        {
            pgCategoryLookup = (CategoryLookup)pgDetailsStep.FindControl("pgCategoryLookup");
            Response.NoCache();

            // The forms manager is disposed at the end of this block, so every settings read and
            // pane sizing step stays inside it.
            using (var formsManager = ConnectionClass.GetFormsManager())
            {
                var categoryHelper = new SourceCode.Forms.Utilities.CategoryHelper(((BaseAPI)formsManager).Connection);

                bool checkOut;
                Guid formId;
                int categoryId;

                // settings is read again for the new form's theme and the DefaultTheme field, so a
                // null LastUsedTheme is replaced first and those reads always get a value.
                SettingCollection settings = formsManager.User.Settings;
                if (settings["LastUsedTheme"].Value == null) {
                    settings["LastUsedTheme"].Value = "Lithium";
                }

                using (var form = new Form())
                {
                    // Starts as the new form's Guid and is replaced by the requested id when an
                    // existing form is opened; the category security check uses this value.
                    formId = form.Guid;

                    //Defer instantiation to avoids unnecessary loads.
                    int propCount = form.Properties.Count;
                    var formLayoutControl = form.Controls[form.Guid];

                    var qsCollection = Request.QueryString;
                    // A missing "id" query value is what selects the new-form branch below.
                    var qsId = qsCollection["id"];

                    var expressionHelper = ConnectionClass.GetExpressionHelper();
                    if (expressionHelper == null)
                        throw new NullReferenceException("Unable to initialize ExpressionHelper");
                    var environmentFields = ConnectionClass.GetEnvironmentSettingsManagerInstance().CurrentEnvironment.EnvironmentFields;
                    // Environment fields are only assigned when present, so a null result leaves
                    // the helper's own value in place.
                    if (environmentFields != null)
                        expressionHelper.EnvironmentFields = environmentFields;
                    
                    if (qsId == null)
                    {
                        // A new form is not treated as checked out.
                        checkOut = false;

                        //Create form from the qsGuid - if null, then use categoryID.
                        var qsGuid = qsCollection["contextId"];

                        // Category resolution for a new form: with contextId set, the category of
                        // that view is used; otherwise categoryId is parsed, or -1 if absent. For
                        // example, "?categoryId=12" gives 12 and no parameters give -1. A
                        // non-numeric categoryId makes int.Parse throw.
                        categoryId = string.IsNullOrEmpty(qsGuid) ? (qsCollection["categoryId"] == null ? -1 : int.Parse(qsCollection["categoryId"])) : categoryHelper.GetViewCategoryId(new Guid(qsGuid));

                        // A new form starts with the parameters, layout and rules steps disabled.
                        pgParametersStep.Disabled = pgLayoutStep.Disabled = pgRulesStep.Disabled = true;

                        form.Layout = FormLayout.end_to_end;

                        form.Theme = settings["LastUsedTheme"].Value;

                        // The new form gets an Init event on itself whose handler holds two
                        // generated actions, ViewLoad then UpdateStateDisplay. Each action gets a
                        // fresh Guid and DefinitionGuid.
                        var formInitEvent = new Event
                        {
                            EventType = EventType.Form,
                            Name = "Init",
                            SourceType = EventSourceType.Form,
                            SourceGuid = form.Guid
                        };

                        form.Events.Add(formInitEvent);

                        var handler = new Handler();
                        var logActivity = new SourceCode.Forms.Authoring.Eventing.Action(System.Guid.NewGuid());
                        logActivity.DefinitionGuid = System.Guid.NewGuid();
                        logActivity.ActionType = SourceCode.Forms.Authoring.Eventing.ActionType.ViewLoad;
                        logActivity.ExecutionType = SourceCode.Forms.Authoring.Eventing.ActionExecutionType.Generated;
                        handler.Actions.Add(logActivity);

                        var appStat = new SourceCode.Forms.Authoring.Eventing.Action(System.Guid.NewGuid());
                        appStat.DefinitionGuid = System.Guid.NewGuid();
                        appStat.ActionType = SourceCode.Forms.Authoring.Eventing.ActionType.UpdateStateDisplay;
                        appStat.ExecutionType = SourceCode.Forms.Authoring.Eventing.ActionExecutionType.Generated;
                        handler.Actions.Add(appStat);

                        formInitEvent.Handlers.Add(handler);
                    }
                    else
                    {
                        //Open existing form
                        var selectedFormId = new Guid(qsId);

                        formId = selectedFormId;

                        // A null result gives the same message in both cases, but the "Source"
                        // data differs: the check-in source when the form exists, the general
                        // source when it does not.
                        var formInfo = formsManager.GetForm(selectedFormId);
                        if (formInfo == null)
                        {
                            if (formsManager.CheckFormExists(selectedFormId))
                                throw new CustomException(Resources.ExceptionHandler.FormError) { Data = { { "Type", Resources.ExceptionHandler.FormErrorType }, { "Source", Resources.ExceptionHandler.FormCheckinErrorSource } } };
                            throw new CustomException(Resources.ExceptionHandler.FormError) { Data = { { "Type", Resources.ExceptionHandler.FormErrorType }, { "Source", Resources.ExceptionHandler.FormErrorSource } } };
                        }

                        // checkOut is false only when the form is checked out by the current user,
                        // compared case-insensitively. For example, CheckedOutBy "UserA" with
                        // current user "usera" gives false. A form that is not checked out, or is
                        // held by someone else, gives true.
                        checkOut = !formInfo.IsCheckedOut || !string.Equals(formInfo.CheckedOutBy, ConnectionClass.GetCurrentUser(), System.StringComparison.OrdinalIgnoreCase);

                        categoryId = categoryHelper.GetFormCategoryId(selectedFormId);

                        //Open form
                        string formDefinition = formsManager.GetFormDefinition(selectedFormId);
                        // An empty or null stored definition throws FormNotFound with the form id,
                        // before any XML parsing.
                        if (string.IsNullOrEmpty(formDefinition))
                            throw new Exception(String.Format(Resources.ExceptionHandler.FormNotFound, selectedFormId));

                        form.FromXml(formDefinition);
                        // Definitions saved without a theme fall back to the same default used for
                        // new users.
                        if (String.IsNullOrEmpty(form.Theme))
                            form.Theme = "Lithium";
                    }

                    // Runs for both new and loaded forms, before analysis and serialization, so
                    // later steps see the repaired layouts.
                    TableLayout.FixDirtyGridLayouts(form);

                    //Analyze to build analytics
                    try
                    {
                        // Analysis failures are logged and swallowed, so the page still opens with
                        // the unanalyzed form.
                        using (var analyzer = ConnectionClass.GetAnalyzer(formsManager.Connection, Global.EnabledFeatures))
                            analyzer.Analyze(form);
                    }
                    catch (Exception ex)
                    {
                        Logging.Instance.WriteToLog(LoggingCategoryType.FormDesigner, ex.ToString(), LogType.Error);
                    }

                    expressionHelper.GenerateDisplayPreviewForExpressions(form.Expressions);

                    var ruleHelper = new RuleHelper(formsManager.Connection, Global.EnabledFeatures);

                    // Rule events with no friendly name are queued here rather than removed at
                    // once, because removing them inside the foreach would change the collection
                    // being enumerated.
                    var errorEvents = new Queue<Event>();

                    foreach(var state in form.States)
                    {
                        foreach (Event evt in state.Events)
                        {
                            // Only Rule events are resolved; their name and location are stored as
                            // event properties so they travel in the serialized XML.
                            if (evt.EventType == EventType.Rule)
                            {
                                var context = ruleHelper.GetRuleContext(evt);
                                evt.Properties["RuleFriendlyName"] = context.RuleFriendlyName;
                                evt.Properties["Location"] = context.Location;

                                // A null or empty friendly name marks the rule for removal.
                                if (String.IsNullOrEmpty(evt.Properties["RuleFriendlyName"]))
                                    errorEvents.Enqueue(evt);
                            }
                        }
                    }

                    // Event stubs are only generated for existing forms, and this runs before the
                    // unnamed rules are removed.
                    if (qsId != null)
                    {
                        var eventStubHelper = new EventStubHelper(false);
                        eventStubHelper.Stub(form);
                    }

                    if (errorEvents.Count > 0)
                    {
                        // Tells the client the definition changed on load, because rules were
                        // dropped, and so must be committed.
                        mustCommitChanges.Value = "1";
                    }

                    while (errorEvents.Count > 0)
                    {
                        // Each queued event is removed from the Events collection of the State
                        // that contains it.
                        var errorEvent = errorEvents.Dequeue();
                        ((Events)(errorEvent.Container as State).Events).Remove(errorEvent);
                    }

                    // Serialized after all changes above, so the XML reflects the stubs, the rule
                    // removals and the analysis.
                    XmlDocument xd = XmlHelper.CreateXmlDocument(form.ToXml());

                    // Replace ValidationPattern value with display text
                    var formsHelper = ConnectionClass.GetFormsHelper(Global.EnabledFeatures);
                    // Selects the ValidationPattern property of every control under a Controls
                    // node and replaces its value with display text before the XML is stored for
                    // the client.
                    var valPatternList = xd.SelectNodes("//Controls/Control/Properties/Property[Name='ValidationPattern']");
                    formsHelper.SetValidationPropertiesDisplayValues(xd, valPatternList);
                    pgDefinitionXml.Value = xd.OuterXml;
                }

                CategoryHelper.Category category = null;

                // The result may be null, and the branches below treat null as "no usable
                // category".
                category = categoryHelper.GetCategoryOrDefault(categoryId);

                // verify if the user has rights in the selected category to open forms within it
                var enableSecurity = ConnectionClass.GetCategoryClient().DoesCategoryDataExist(
                    categoryType: (int)CategoryType.Allow,
                    categoryItemType: (int)dataType.userCategory,
                    guid: formId.ToString(),
                    rightEntityDefinition: ((dataType)5).ToString());

                // With security data present but no category, the name box and category lookup are
                // disabled, the lookup shows the no-view-rights watermark, and the name gets the
                // unAuthorized CSS class.
                if (category == null && enableSecurity)
                {
                    ((Textbox)pgDetailsStep.FindControl("pgName")).Disabled = true;
                    String watermark  = GetGlobalResourceObject("Wizard", "ObjectNoViewRightsWatermarkTextCategoryIndefiniteSingular").ToString();
                    pgCategoryLookup.Watermark = watermark;
                    pgCategoryLookup.Disabled = true;
                    pgName.Disabled = true;
                    pgName.CssClass = "unAuthorized";
                }
                else
                if (categoryId > 1 /*for backwards compatibility*/ && category != null)
                {
                    pgCategoryId.Value = category.Id.ToString();
                    pgCategoryDisplayPath.Value = category.FullPath;
                    pgCategoryPath.Value = category.Path;

                    var fc = new DesignerFramework();
                    fc.UpdateRecentUserCategories(category.Id);
                }

                // Sent to the client as "True" or "False".
                this.pgCheckOut.Value = checkOut.ToString();
                if (categoryId > -1 && category != null)
                {
                    // Uses the resolved category's Id, which may differ from the requested
                    // categoryId.
                    this.pgCategoryLookup.SelectedCategoryID = category.Id;
                }

                // Explorer width
                FormDesignerLayoutPaneContainer = (PaneContainer)pgLayoutStep.FindControl("FormDesignerLayoutPaneContainer");

                // The hidden DefaultTheme field is taken from the layout step and given the user's
                // last used theme.
                DefaultTheme = (HiddenField)pgLayoutStep.FindControl("DefaultTheme");
                DefaultTheme.Value = settings["LastUsedTheme"].Value;
              
                FormDesignerLayoutPropertiesPane = (Pane)FormDesignerLayoutPaneContainer.FindControl("FormDesignerLayoutPropertiesPane");
                // Each pane uses the user's saved width when set, otherwise DEFAULT_PANE_WIDTH.
                if (formsManager.User.Settings["FormDesignerLayoutPropertiesPaneWidth"].Value != null)
                    FormDesignerLayoutPropertiesPane.Width = formsManager.User.Settings["FormDesignerLayoutPropertiesPaneWidth"].Value;
                else
                    FormDesignerLayoutPropertiesPane.Width = DEFAULT_PANE_WIDTH;

                LayoutNavigationPane = (Pane)FormDesignerLayoutPaneContainer.FindControl("LayoutNavigationPane");
                if (formsManager.User.Settings["FormDesignerLayoutNavigationPaneWidth"].Value != null)
                    LayoutNavigationPane.Width = formsManager.User.Settings["FormDesignerLayoutNavigationPaneWidth"].Value;
                else
                    LayoutNavigationPane.Width = DEFAULT_PANE_WIDTH;
            }
        }

        protected Wizard pgWizard;

        protected WizardStep pgDetailsStep;

        /// <summary>
        /// Disabled together with the category lookup when category security blocks the form.
        /// </summary>
        protected Textbox pgName;

        protected TextArea pgDescription;

        /// <summary>
        /// Reassigned at the start of Page_Load from the details step, so later code uses the
        /// control found there.
        /// </summary>
        protected CategoryLookup pgCategoryLookup;

        protected Button btnCreateForm;

        protected Button Button1;

        protected WizardStep pgLayoutStep;

        /// <summary>
        /// Reassigned in Page_Load from the layout step; both pane lookups search inside it.
        /// </summary>
        protected PaneContainer FormDesignerLayoutPaneContainer;

        protected Pane LayoutNavigationPane;

        protected TabBox TabBox1;

        protected Tabs Tabs1;

        protected Tab pgControlsTab;

        protected Tab pgExplorerTab;

        protected Tab pgContextTab;

        protected TabBody TabBody1;

        protected TabContent pgContextAndControls;

        protected WebUserControl1 CategoryExplorerPanel;

        protected Pane FormDesignerCenterPane;

        protected PaneContainer FormDesignerLayoutCanvasPaneContainer;

        protected Toolbar FormLayoutTopToolbar;

        protected ToolbarButton FormLayoutTopToolbarOverflowButton;

        protected ToolbarButton pgAddView;

        protected ToolbarButton pgEditView;

        protected ToolbarButton pgRemoveControl;

        protected ToolbarButton pgAddTab;

        protected ToolbarButton pgRenameTab;

        protected ToolbarButton pgRemoveTab;

        protected ToolbarButton pgMoveLeft;

        protected ToolbarButton pgMoveRight;

        protected ToolbarButton pgRowLayout;

        protected ToolbarButton pgColLayout;

        protected ToolbarButton pgExpressions;

        protected Toolbar pgTableToolbar;

        protected ToolbarButton FormLayoutBottomToolbarOverflowButton;

        protected ToolbarButton pgClearTable;

        protected ToolbarButton pgClearRow;

        protected ToolbarButton pgClearCell;

        protected ToolbarButton pgInsertColumnLeft;

        protected ToolbarButton pgInsertColumnRight;

        protected ToolbarButton pgInsertRowAbove;

        protected ToolbarButton pgInsertRowBelow;

        protected ToolbarButton pgRemoveColumn;

        protected ToolbarButton pgRemoveRow;

        protected ToolbarButton pgMergeCellNext;

        protected ToolbarButton pgMergeCellBelow;

        protected ToolbarButton pgAlignLeft;

        protected ToolbarButton pgAlignCenter;

        protected ToolbarButton pgAlignRight;

        protected ToolbarButton pgAlignTop;

        protected ToolbarButton pgAlignMiddle;

        protected ToolbarButton pgAlignBottom;

        protected Pane CanvasPane;

        protected TabContent pgTabContent;

        protected Pane FormDesignerLayoutPropertiesPane;

        protected TabBox pgPropertiesAndRulesPane;

        protected Tabs Tabs2;

        protected Tab pgPropertiesTab;

        protected Tab pgRulesTab;

        protected TabBody pgPropertiesAndRules;

        protected TabContent TabContent1;

        protected Grid pgRulesTabContent;

        protected ToolbarGroup ToolbarGroup1;

        protected Toolbar Toolbar1;

        protected ToolbarButton pgLayout_AddRule;

        protected ToolbarDivider ToolbarDivider1;

        protected ToolbarButton pgLayout_EditRule;

        protected ToolbarDivider ToolbarDivider2;

        protected ToolbarButton pgLayout_RemoveRule;

        protected ToolbarDivider pgLayout_ruleEnabledDivider;

        protected ToolbarButton pgLayout_toolEnableRule;

        protected ToolbarButton pgLayout_toolDisableRule;

        /// <summary>
        /// Reassigned in Page_Load from the layout step and set to the last used theme.
        /// </summary>
        protected HiddenField DefaultTheme;

        /// <summary>
        /// Disabled, along with the layout and rules steps, when a new form is created.
        /// </summary>
        protected WizardStep pgParametersStep;

        protected Grid pgParamGrid;

        protected ToolbarButton pgAddParam;

        protected ToolbarButton pgEditParam;

        protected ToolbarButton pgRemoveParam;

        protected WizardStep pgRulesStep;

        protected Grid pgStateGrid;

        protected ToolbarButton pgRemoveState;

        protected ToolbarButton pgEditState;

        protected Grid pgRuleList;

        protected ToolbarButton pgAddRule;

        protected ToolbarButton pgEditRule;

        protected ToolbarButton pgRemoveRule;

        protected ToolbarDivider ruleEnabledDivider;

        protected ToolbarButton toolEnableRule;

        protected ToolbarButton toolDisableRule;

        protected ToolbarButton pgAddState;

        protected SearchBox fdrwRulesSearchTxt;

        protected Button fdrwRulesFilterBtn;

        protected WizardStep SummaryStep;

        /// <summary>
        /// The three category hidden fields are only filled when a category id above 1 was
        /// resolved.
        /// </summary>
        protected HiddenField pgCategoryDisplayPath;

        protected HiddenField pgCategoryId;
        protected HiddenField pgCategoryPath;

        /// <summary>
        /// Carries the checkOut result as "True" or "False".
        /// </summary>
        protected HiddenField pgCheckOut;

        /// <summary>
        /// Receives the serialized form XML with validation pattern display values applied.
        /// </summary>
        protected HiddenField pgDefinitionXml;

        /// <summary>
        /// Set to "1" only when rules without a friendly name were removed during load.
        /// </summary>
        protected HiddenField mustCommitChanges;
    }
}
