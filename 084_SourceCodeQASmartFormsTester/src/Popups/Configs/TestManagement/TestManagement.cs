/*
 * Builds the markup for a test management configuration popup by assembling a tree of panels, form
 * fields, lookups, checkboxes, radio buttons and dropdowns, then writing the whole tree to the
 * supplied writer in one call at the end. The root panel holds three children in a fixed order: an
 * empty tab panel, a source panel and a method panel. The source panel offers a choice between one
 * SmartObject lookup shared by all methods and separate lookups for test plans, suites and cases.
 * The method panel holds five form panels, each pairing a method dropdown and a "..." anchor with
 * dropdowns for related properties. No state is kept between calls, so every render builds a fresh
 * set of controls.
 */
using SourceCode.Forms.Controls.Web;
using SourceCode.Forms.Controls.Web.Shared;
using SourceCode.Forms.Controls.Web.SDK;
using SourceCode.Forms.Web.Controls;
using DropDownListInternal = SourceCode.Forms.Web.Controls.DropDownListInternal;
using SourceCode.Forms.Web.Controls.Input;
using System.Web.UI;
using System.Web.UI.WebControls;
using CheckBox = SourceCode.Forms.Controls.Web.CheckBox;
using RadioButton = SourceCode.Forms.Web.Controls.Input.RadioButton;

namespace SourceCode.QA.SmartFormsTester.Popups.Configs.TestManagement
{
    /// <summary>
    /// Popup class with no access modifier, so it is internal. Its only behaviour of its own is the
    /// RenderControl override, which never calls base.RenderControl and so replaces the base
    /// rendering entirely.
    /// </summary>
    class TestManagement : PropertyConfigurationBase
    {
        /// <summary>
        /// Adds no setup of its own. All controls are created inside RenderControl on each call, so
        /// nothing built there is held on the instance between renders.
        /// </summary>
        public TestManagement()
            : base()
        {
        }
        /// <summary>
        /// Builds the complete control tree, then renders only the root panel to writer. Nothing is
        /// written until the final call, so the order of the Controls.Add calls decides the order
        /// of the markup. For example, the Fail panel's button is added to its field before the
        /// dropdown, so it also comes first in that field's output.
        /// </summary>
        public override void RenderControl(HtmlTextWriter writer)
        {
            // Root container. Every other control below hangs beneath it, and its ControlID and
            // CSS class mark the outermost element of the rendered popup.
            PanelInternal panel = new PanelInternal()
            {
                ControlID = "SmartFormsTesterTestManagementPopup",
                CssClass = "smartforms-tester-test-management-config"
            };

            // Added as a raw style attribute, so the root clips any content that overflows its box
            // instead of letting it spill out or show scrollbars.
            panel.Attributes.Add("style", "overflow:hidden");

            // Created and added first but given no children anywhere in this method, so it renders
            // as an empty container ahead of the source and method panels.
            PanelInternal tabPanel = new PanelInternal()
            {
                ControlID = "TestManagement_TabPanel",
                CssClass = "smartforms-tester-test-management-tab-box"
            };
            panel.Controls.Add(tabPanel);

            // Holds both source options. It is added before the method panel, so the source choice
            // comes above the method configuration in the markup.
            PanelInternal sourcePanel = new PanelInternal()
            {
                ControlID = "TestManagement_SourcePanel",
                CssClass = "smartforms-tester-test-management-source-panel"
            };
            panel.Controls.Add(sourcePanel);

            // Holds the five method panels, added in the order plan, suite, get cases, pass, fail,
            // which is also their order in the output.
            PanelInternal methodPanel = new PanelInternal()
            {
                ControlID = "TestManagement_MethodPanel",
                CssClass = "smartforms-tester-test-management-method-panel"
            };
            panel.Controls.Add(methodPanel);

            #region Source Section

            #region Generic Source Panel 
            // Container for the shared-source option: one radio button and one labelled field that
            // holds the SmartObject lookup and three include checkboxes.
            PanelInternal generic = new PanelInternal()
            {
                ControlID = "TestManagement_GenericSource",
                CssClass = "smartforms-tester-test-management-config-generic-panel"
            };
            sourcePanel.Controls.Add(generic);

            // Checked by default, so the shared-source option is the initial selection. Its Name
            // equals the Name of the per-method radio below, which puts the two buttons in one
            // group where choosing one clears the other. Renaming either one would split them into
            // separate groups.
            RadioButton genericSource = new RadioButton()
            {
                ID = "TestManagement_GenericSource_Radio",
                Label = "Use one source for all methods",
                Name = "TestManagement_GenericSource_Radio",
                Checked = true
            };
            generic.Controls.Add(genericSource);

            // Narrow-labelled field that wraps the shared lookup. The three checkboxes are also
            // added to this field rather than to the generic panel, so they render inside it after
            // the lookup.
            FormField generic_SmO_Field = new FormField()
            {
                ID = "SFTester_SmOLookupField",
                Disabled = false,
                Text = "SmartObject:",
                LabelWidth = FormField.LabelWidths.Narrow
            };
            generic.Controls.Add(generic_SmO_Field);

            // Lookup with its own ButtonID, so the input and its button each carry a separate
            // identifier. This ID and ButtonID differ from the three per-method lookups.
            LookupBox generic_SmO_Lookup = new LookupBox()
            {
                ID = "SFTester_SmOLookup",
                CssClass = "smartforms-tester-test-management-config-smo-lookup",
                ButtonID = "SFTester_SmOLookupButton",
                Display = true
            };
            generic_SmO_Field.Controls.Add(generic_SmO_Lookup);

            // These generic checkboxes get no ID, unlike the per-method Test Case checkbox. They
            // start checked and, unlike the Test Case box, are left enabled.
            CheckBox genericIncludeTestPlan = new CheckBox()
            {
                Text = "Include Test Plan",
                IsChecked = true
            };
            generic_SmO_Field.Controls.Add(genericIncludeTestPlan);

            // Same settings as the Test Plan box: checked and not disabled, so the user can clear
            // it.
            CheckBox genericIncludeTestSuite = new CheckBox()
            {
                Text = "Include Test Suite",
                IsChecked = true
            };
            generic_SmO_Field.Controls.Add(genericIncludeTestSuite);

            // Unlike the plan and suite boxes, this one is checked and disabled. As rendered, test
            // cases always show as included in the shared-source layout, and the user cannot clear
            // the box.
            CheckBox genericIncludeTestCase = new CheckBox()
            {
                Text = "Include Test Case",
                IsChecked = true,
                IsEnabled = false
            };
            generic_SmO_Field.Controls.Add(genericIncludeTestCase);

            #endregion Generic Source Panel

            #region Individual Source Panel

            // Container for the per-method option: one radio button followed by three fields, one
            // each for test plans, suites and cases. Each field holds a locked checkbox and its
            // own lookup.
            PanelInternal individual = new PanelInternal()
            {
                ControlID = "TestManagement_IndividualSource",
                CssClass = "smartforms-tester-test-management-config-individual-panel"
            };
            sourcePanel.Controls.Add(individual);

            // Unchecked at first and sharing the generic radio's Name, so selecting it deselects
            // the shared-source option, and the reverse.
            RadioButton individualSource = new RadioButton()
            {
                ID = "TestManagement_IndividualSource_Radio",
                Label = "Use different sources for each method",
                Name = "TestManagement_GenericSource_Radio",
                Checked = false
            };
            individual.Controls.Add(individualSource);

            #region Test Plan

            // Field set without label text or label width, unlike the generic field. Here the
            // checkbox is added before the lookup, so it precedes the lookup in the markup, the
            // reverse of the generic field's order.
            FormField individual_SmO_Field_Test_Plan = new FormField
            {
                ID = "SFTester_SmOIndividualLookupFieldTestPlan"
            };
            individual.Controls.Add(individual_SmO_Field_Test_Plan);

            // Checked and disabled, as are the suite and case boxes below. In the per-method
            // layout all three item types show as included, and none can be toggled.
            CheckBox individualIncludeTestPlan = new CheckBox()
            {
                Text = "Include Test Plan",
                IsChecked = true,
                IsEnabled = false,
            };
            individual_SmO_Field_Test_Plan.Controls.Add(individualIncludeTestPlan);

            // Lookup for the test plan source. Its ID, CSS class and ButtonID all differ from the
            // suite and case lookups, so each of the three can be told apart in the markup.
            LookupBox individual_SmO_Lookup_Test_Plan = new LookupBox()
            {
                ID = "SFTester_SmOLookupTestPlan",
                CssClass = "smartforms-tester-test-management-config-smo-lookup-test-plan",
                ButtonID = "SFTester_TestPlanSmOLookupButton",
                Display = true
            };
            individual_SmO_Field_Test_Plan.Controls.Add(individual_SmO_Lookup_Test_Plan);
            #endregion

            #region Test Suite
            // Second per-method field, built in the same checkbox-then-lookup order as the test
            // plan field.
            FormField individual_SmO_Field_Test_Suite = new FormField
            {
                ID = "SFTester_SmOIndividualLookupFieldTestSuite"
            };
            individual.Controls.Add(individual_SmO_Field_Test_Suite);

            // Locked checkbox like the plan one, with no ID set.
            CheckBox individualIncludeTestSuite = new CheckBox()
            {
                Text = "Include Test Suite",
                IsChecked = true,
                IsEnabled = false,
            };
            individual_SmO_Field_Test_Suite.Controls.Add(individualIncludeTestSuite);

            // Suite source lookup, told apart from the other two by its own ID, CSS class and
            // ButtonID.
            LookupBox individual_SmO_Lookup_Test_Suite = new LookupBox()
            {
                ID = "SFTester_SmOLookupTestSuite",
                CssClass = "smartforms-tester-test-management-config-smo-lookup-test-suite",
                ButtonID = "SFTester_TestSuiteSmOLookupButton",
                Display = true
            };
            individual_SmO_Field_Test_Suite.Controls.Add(individual_SmO_Lookup_Test_Suite);
            #endregion

            #region Test Case
            // Third per-method field, same layout as the plan and suite fields.
            FormField individual_SmO_Field_Test_Case = new FormField
            {
                ID = "SFTester_SmOIndividualLookupFieldTestCase"
            };
            individual.Controls.Add(individual_SmO_Field_Test_Case);

            // The only checkbox in this method given an ID. Apart from that, it matches the other
            // locked per-method boxes.
            CheckBox individualIncludeTestCase = new CheckBox()
            {
                Text = "Include Test Case",
                IsChecked = true,
                IsEnabled = false,
                ID = "TestManagement_UseTestCaseSmO"
            };
            individual_SmO_Field_Test_Case.Controls.Add(individualIncludeTestCase);

            // Case source lookup. This is the last control added to the source section.
            LookupBox individual_SmO_Lookup_Test_Case = new LookupBox()
            {
                ID = "SFTester_SmOLookupTestCase",
                CssClass = "smartforms-tester-test-management-config-smo-lookup-test-case",
                ButtonID = "SFTester_TestCaseSmOLookupButton",
                Display = true
            };
            individual_SmO_Field_Test_Case.Controls.Add(individual_SmO_Lookup_Test_Case);
            #endregion

            #endregion

            #endregion

            #region Method Section

            #region Test Plan Panel
            // Each method panel carries the shared form-panel class next to its own specific
            // class, so all five can be addressed together or one by one.
            PanelInternal testPlanPanel = new PanelInternal()
            {
                ControlID = "TestManagement_TestPlan",
                CssClass = "smartforms-tester-test-management-config-test-plan-panel form-panel"
            };
            methodPanel.Controls.Add(testPlanPanel);

            // Top field of the panel. A narrow label and the test-management-field class mark it
            // as the method selector, while the fields below use a standard label width and
            // child-field classes.
            FormField getTestPlansMethodLookup = new FormField()
            {
                ID = "SFTester_GetTestPlansMethodLookupField",
                Disabled = false,
                Text = "Get Test Plans Method:",
                LabelWidth = FormField.LabelWidths.Narrow,
                AlternateCssClass = "test-management-field"
            };
            testPlanPanel.Controls.Add(getTestPlansMethodLookup);

            // The list-drop class is used on the three Get method dropdowns. The Pass and Fail
            // method dropdowns use execute-drop instead, and every property dropdown uses
            // property-drop.
            DropDownListInternal testPlanMethodLookupDropdown =
               new DropDownListInternal()
               {
                   ID = "SFTester_GetTestPlansMethodDropdown",
                   CssClass = "smartforms-tester-test-management-config-method-dropdown-test-plan smartforms-tester-test-management-config-dropdown list-drop"
               };
            getTestPlansMethodLookup.Controls.Add(testPlanMethodLookupDropdown);

            // Identifier child field. It is added to the panel before the config button is built,
            // but the button goes into the method field, not the panel, so the button still
            // renders inside the method field after its dropdown.
            FormField getTestPlansMethod_ID = new FormField()
            {
                ID = "SFTester_GetTestPlansMethodIDLookupField",
                Disabled = false,
                Text = "Identifier:",
                LabelWidth = FormField.LabelWidths.Standard,
                AlternateCssClass = "test-plan-child-field child-field"
            };
            testPlanPanel.Controls.Add(getTestPlansMethod_ID);

            DropDownListInternal testPlanMethodLookupIDDropdown =
               new DropDownListInternal()
               {
                   ID = "SFTester_GetTestPlansIDDropdown",
                   CssClass = "smartforms-tester-test-management-config-method-id-dropdown-test-plan smartforms-tester-test-management-config-dropdown property-drop"
               };
            getTestPlansMethod_ID.Controls.Add(testPlanMethodLookupIDDropdown);

            // Hand-built anchor acting as the "..." configuration button. It goes into the same
            // field as the method dropdown, so the two render side by side.
            HtmlGenericControlInternal testPlanMethodConfigButton = new HtmlGenericControlInternal();
            testPlanMethodConfigButton.TagName = "a";
            testPlanMethodConfigButton.Attributes.Add("class", "input-control-buttons twisty-button rule-configuration-button");
            // javascript:void(0) makes a click evaluate to nothing instead of following a link, so
            // the anchor acts only as a clickable target.
            testPlanMethodConfigButton.Attributes.Add("href", "javascript:void(0);");
            // The id is set as a raw attribute rather than through a control ID property. Each of
            // the five config buttons uses a distinct value.
            testPlanMethodConfigButton.Attributes.Add("id", "SFTester_GetTestPlanMethodConfigButton");
            // Inline size of 18 by 18 pixels, pinned to the right. The same style string is
            // repeated on all five buttons, so a layout change means editing each copy.
            testPlanMethodConfigButton.Attributes.Add("style", "right:0px;width:18px;height:18px;text-align:center");
            testPlanMethodConfigButton.InnerText = "...";
            getTestPlansMethodLookup.Controls.Add(testPlanMethodConfigButton);

            // Description child field. The test plan panel ends with two child fields, Identifier
            // and Description.
            FormField getTestPlansMethod_Desc = new FormField()
            {
                ID = "SFTester_GetTestPlansMethodDescLookupField",
                Disabled = false,
                Text = "Description:",
                LabelWidth = FormField.LabelWidths.Standard,
                AlternateCssClass = "test-plan-child-field child-field"
            };
            testPlanPanel.Controls.Add(getTestPlansMethod_Desc);

            DropDownListInternal testPlanMethodLookupDescDropdown =
               new DropDownListInternal()
               {
                   ID = "SFTester_GetTestPlansDescDropdown",
                   CssClass = "smartforms-tester-test-management-config-method-description-dropdown-test-plan smartforms-tester-test-management-config-dropdown property-drop"
               };
            getTestPlansMethod_Desc.Controls.Add(testPlanMethodLookupDescDropdown);
            #endregion

            #region Test Suite Panel
            // Suite panel. It follows the plan pattern and adds a third child field labelled Test
            // Plan.
            PanelInternal testSuitePanel = new PanelInternal()
            {
                ControlID = "TestManagement_TestSuite",
                CssClass = "smartforms-tester-test-management-config-test-suite-panel form-panel"
            };
            methodPanel.Controls.Add(testSuitePanel);

            // Method selector field for suites, with the same narrow label and
            // test-management-field class as the plan one.
            FormField getTestSuitesMethodLookup = new FormField()
            {
                ID = "SFTester_GetTestSuitesMethodLookupField",
                Disabled = false,
                Text = "Get Test Suites Method:",
                LabelWidth = FormField.LabelWidths.Narrow,
                AlternateCssClass = "test-management-field"
            };
            testSuitePanel.Controls.Add(getTestSuitesMethodLookup);

            DropDownListInternal testSuiteMethodLookupDropdown =
               new DropDownListInternal()
               {
                   ID = "SFTester_GetTestSuitesMethodDropdown",
                   CssClass = "smartforms-tester-test-management-config-method-dropdown-test-suite smartforms-tester-test-management-config-dropdown list-drop"
               };
            getTestSuitesMethodLookup.Controls.Add(testSuiteMethodLookupDropdown);

            // Config button for the suite method. It is added to the same field after the
            // dropdown, like the plan and get-cases buttons.
            HtmlGenericControlInternal testSuiteMethodConfigButton = new HtmlGenericControlInternal();
            testSuiteMethodConfigButton.TagName = "a";
            testSuiteMethodConfigButton.Attributes.Add("class", "input-control-buttons twisty-button rule-configuration-button");
            testSuiteMethodConfigButton.Attributes.Add("href", "javascript:void(0);");
            testSuiteMethodConfigButton.Attributes.Add("id", "SFTester_GetTestSuiteMethodConfigButton");
            testSuiteMethodConfigButton.Attributes.Add("style", "right:0px;width:18px;height:18px;text-align:center");
            testSuiteMethodConfigButton.InnerText = "...";
            getTestSuitesMethodLookup.Controls.Add(testSuiteMethodConfigButton);

            // Child fields here use test-suite-child-field, so they are grouped apart from the
            // plan panel's test-plan-child-field fields with the same labels.
            FormField getTestSuitesMethod_ID = new FormField()
            {
                ID = "SFTester_GetTestSuitesMethodIDLookupField",
                Disabled = false,
                Text = "Identifier:",
                LabelWidth = FormField.LabelWidths.Standard,
                AlternateCssClass = "test-suite-child-field child-field"
            };
            testSuitePanel.Controls.Add(getTestSuitesMethod_ID);

            DropDownListInternal testSuiteMethodLookupIDDropdown =
               new DropDownListInternal()
               {
                   ID = "SFTester_GetTestSuitesIDDropdown",
                   CssClass = "smartforms-tester-test-management-config-method-id-dropdown-test-suite smartforms-tester-test-management-config-dropdown property-drop"
               };
            getTestSuitesMethod_ID.Controls.Add(testSuiteMethodLookupIDDropdown);

            FormField getTestSuitesMethod_Desc = new FormField()
            {
                ID = "SFTester_GetTestSuitesMethodDescLookupField",
                Disabled = false,
                Text = "Description:",
                LabelWidth = FormField.LabelWidths.Standard,
                AlternateCssClass = "test-suite-child-field child-field"
            };
            testSuitePanel.Controls.Add(getTestSuitesMethod_Desc);

            DropDownListInternal testSuiteMethodLookupDescDropdown =
               new DropDownListInternal()
               {
                   ID = "SFTester_GetTestSuitesDescDropdown",
                   CssClass = "smartforms-tester-test-management-config-method-description-dropdown-test-suite smartforms-tester-test-management-config-dropdown property-drop"
               };
            getTestSuitesMethod_Desc.Controls.Add(testSuiteMethodLookupDescDropdown);

            // Third child field, absent from the plan panel. Its class groups it with the suite's
            // other children.
            FormField getTestSuitesMethod_TestPlan = new FormField()
            {
                ID = "SFTester_GetTestSuitesMethodTestPlanLookupField",
                Disabled = false,
                Text = "Test Plan:",
                LabelWidth = FormField.LabelWidths.Standard,
                AlternateCssClass = "test-suite-child-field child-field"
            };
            testSuitePanel.Controls.Add(getTestSuitesMethod_TestPlan);

            DropDownListInternal testSuiteMethodLookupTestPlanDropdown =
               new DropDownListInternal()
               {
                   ID = "SFTester_GetTestSuitesTestPlanDropdown",
                   CssClass = "smartforms-tester-test-management-config-method-test-plan-dropdown-test-suite smartforms-tester-test-management-config-dropdown property-drop"
               };
            getTestSuitesMethod_TestPlan.Controls.Add(testSuiteMethodLookupTestPlanDropdown);
            #endregion

            #region Test Case Get Panel
            // Get-cases panel. It has the method field plus four child fields, Identifier,
            // Description, Test Plan and Test Suite, the most of any panel.
            PanelInternal testCase_Get_Panel = new PanelInternal()
            {
                ControlID = "TestManagement_TestCase_1",
                CssClass = "smartforms-tester-test-management-config-test-case-panel-1 form-panel"
            };
            methodPanel.Controls.Add(testCase_Get_Panel);

            FormField getTestCasesMethodLookup = new FormField()
            {
                ID = "SFTester_GetTestCasesMethodLookupField",
                Disabled = false,
                Text = "Get Test Cases Method:",
                LabelWidth = FormField.LabelWidths.Narrow,
                AlternateCssClass = "test-management-field"
            };
            testCase_Get_Panel.Controls.Add(getTestCasesMethodLookup);

            // Get-cases method dropdown, classed list-drop like the plan and suite ones.
            DropDownListInternal testCaseMethodLookupDropdown =
               new DropDownListInternal()
               {
                   ID = "SFTester_GetTestCasesMethodDropdown",
                   CssClass = "smartforms-tester-test-management-config-method-dropdown-test-case smartforms-tester-test-management-config-dropdown list-drop"
               };
            getTestCasesMethodLookup.Controls.Add(testCaseMethodLookupDropdown);

            HtmlGenericControlInternal testCaseMethodConfigButton = new HtmlGenericControlInternal();
            testCaseMethodConfigButton.TagName = "a";
            testCaseMethodConfigButton.Attributes.Add("class", "input-control-buttons twisty-button rule-configuration-button");
            testCaseMethodConfigButton.Attributes.Add("href", "javascript:void(0);");
            testCaseMethodConfigButton.Attributes.Add("id", "SFTester_GetTestCaseMethodConfigButton");
            testCaseMethodConfigButton.Attributes.Add("style", "right:0px;width:18px;height:18px;text-align:center");
            testCaseMethodConfigButton.InnerText = "...";
            getTestCasesMethodLookup.Controls.Add(testCaseMethodConfigButton);

            // Child fields in this panel use test-case-child-field alongside the common
            // child-field class.
            FormField getTestCasesMethod_ID = new FormField()
            {
                ID = "SFTester_GetTestCasesMethodIDLookupField",
                Disabled = false,
                Text = "Identifier:",
                LabelWidth = FormField.LabelWidths.Standard,
                AlternateCssClass = "test-case-child-field child-field"
            };
            testCase_Get_Panel.Controls.Add(getTestCasesMethod_ID);

            DropDownListInternal testCaseMethodLookupIDDropdown =
               new DropDownListInternal()
               {
                   ID = "SFTester_GetTestCasesIDDropdown",
                   CssClass = "smartforms-tester-test-management-config-method-id-dropdown-test-case smartforms-tester-test-management-config-dropdown property-drop"
               };
            getTestCasesMethod_ID.Controls.Add(testCaseMethodLookupIDDropdown);

            FormField getTestCasesMethod_Desc = new FormField()
            {
                ID = "SFTester_GetTestCasesMethodDescLookupField",
                Disabled = false,
                Text = "Description:",
                LabelWidth = FormField.LabelWidths.Standard,
                AlternateCssClass = "test-case-child-field child-field"
            };
            testCase_Get_Panel.Controls.Add(getTestCasesMethod_Desc);

            DropDownListInternal testCaseMethodLookupDescDropdown =
               new DropDownListInternal()
               {
                   ID = "SFTester_GetTestCasesDescDropdown",
                   CssClass = "smartforms-tester-test-management-config-method-description-dropdown-test-case smartforms-tester-test-management-config-dropdown property-drop"
               };
            getTestCasesMethod_Desc.Controls.Add(testCaseMethodLookupDescDropdown);

            // Test Plan child field, matching the one in the suite panel but in the case group.
            FormField getTestCasesMethod_TestPlan = new FormField()
            {
                ID = "SFTester_GetTestCasesMethodTestPlanLookupField",
                Disabled = false,
                Text = "Test Plan:",
                LabelWidth = FormField.LabelWidths.Standard,
                AlternateCssClass = "test-case-child-field child-field"
            };
            testCase_Get_Panel.Controls.Add(getTestCasesMethod_TestPlan);

            DropDownListInternal testCaseMethodLookupTestPlanDropdown =
               new DropDownListInternal()
               {
                   ID = "SFTester_GetTestCasesTestPlanDropdown",
                   CssClass = "smartforms-tester-test-management-config-method-test-plan-dropdown-test-case smartforms-tester-test-management-config-dropdown property-drop"
               };
            getTestCasesMethod_TestPlan.Controls.Add(testCaseMethodLookupTestPlanDropdown);

            // Test Suite child field, present here and in the pass and fail panels but not in the
            // plan or suite panels.
            FormField getTestCasesMethod_TestSuite = new FormField()
            {
                ID = "SFTester_GetTestCasesMethodTestSuiteLookupField",
                Disabled = false,
                Text = "Test Suite:",
                LabelWidth = FormField.LabelWidths.Standard,
                AlternateCssClass = "test-case-child-field child-field"
            };
            testCase_Get_Panel.Controls.Add(getTestCasesMethod_TestSuite);

            DropDownListInternal testCaseMethodLookupTestSuiteDropdown =
               new DropDownListInternal()
               {
                   ID = "SFTester_GetTestCasesTestSuiteDropdown",
                   CssClass = "smartforms-tester-test-management-config-method-test-suite-dropdown-test-case smartforms-tester-test-management-config-dropdown property-drop"
               };
            getTestCasesMethod_TestSuite.Controls.Add(testCaseMethodLookupTestSuiteDropdown);
            #endregion

            #region Test Case Pass Panel
            // Pass panel. It has the method field plus Identifier, Test Plan and Test Suite child
            // fields, with no Description field, unlike the plan, suite and get-cases panels.
            PanelInternal testCase_Pass_Panel = new PanelInternal()
            {
                ControlID = "TestManagement_TestCase_2",
                CssClass = "smartforms-tester-test-management-config-test-case-panel-2 form-panel"
            };
            methodPanel.Controls.Add(testCase_Pass_Panel);

            FormField passTestCasesMethodLookup = new FormField()
            {
                ID = "SFTester_PassTestCasesMethodLookupField",
                Disabled = false,
                Text = "Pass Test Case Method:",
                LabelWidth = FormField.LabelWidths.Narrow,
                AlternateCssClass = "test-management-field"
            };
            testCase_Pass_Panel.Controls.Add(passTestCasesMethodLookup);

            // The execute-drop class here, instead of list-drop, sets the Pass and Fail method
            // dropdowns apart from the three Get ones.
            DropDownListInternal passTestCaseMethodLookupDropdown =
               new DropDownListInternal()
               {
                   ID = "SFTester_PassTestCaseMethodDropdown",
                   CssClass = "smartforms-tester-test-management-config-method-dropdown-pass-test-case smartforms-tester-test-management-config-dropdown execute-drop"
               };
            passTestCasesMethodLookup.Controls.Add(passTestCaseMethodLookupDropdown);

            HtmlGenericControlInternal passTestCaseMethodConfigButton = new HtmlGenericControlInternal();
            passTestCaseMethodConfigButton.TagName = "a";
            passTestCaseMethodConfigButton.Attributes.Add("class", "input-control-buttons twisty-button rule-configuration-button");
            passTestCaseMethodConfigButton.Attributes.Add("href", "javascript:void(0);");
            passTestCaseMethodConfigButton.Attributes.Add("id", "SFTester_PassTestCaseMethodConfigButton");
            passTestCaseMethodConfigButton.Attributes.Add("style", "right:0px;width:18px;height:18px;text-align:center");
            passTestCaseMethodConfigButton.InnerText = "...";
            passTestCasesMethodLookup.Controls.Add(passTestCaseMethodConfigButton);

            // Child fields in this panel use pass-child-field, so they can be told apart from the
            // Fail panel's fields, which have the same labels but use fail-child-field.
            FormField passTestCasesMethod_ID = new FormField()
            {
                ID = "SFTester_PassTestCaseMethodIDLookupField",
                Disabled = false,
                Text = "Identifier:",
                LabelWidth = FormField.LabelWidths.Standard,
                AlternateCssClass = "pass-child-field child-field"
            };
            testCase_Pass_Panel.Controls.Add(passTestCasesMethod_ID);

            DropDownListInternal passTestCaseMethodLookupIDDropdown =
               new DropDownListInternal()
               {
                   ID = "SFTester_PassTestCaseIDDropdown",
                   CssClass = "smartforms-tester-test-management-config-method-id-dropdown-pass-test-case smartforms-tester-test-management-config-dropdown property-drop"
               };
            passTestCasesMethod_ID.Controls.Add(passTestCaseMethodLookupIDDropdown);

            // Test Plan child field for the pass method, with a property-drop dropdown like every
            // other child field.
            FormField passTestCasesMethod_TestPlan = new FormField()
            {
                ID = "SFTester_PassTestCaseTestPlanMethodLookupField",
                Disabled = false,
                Text = "Test Plan:",
                LabelWidth = FormField.LabelWidths.Standard,
                AlternateCssClass = "pass-child-field child-field"
            };
            testCase_Pass_Panel.Controls.Add(passTestCasesMethod_TestPlan);

            DropDownListInternal passTestCaseMethodLookupTestPlanDropdown =
               new DropDownListInternal()
               {
                   ID = "SFTester_PassTestCaseTestPlanDropdown",
                   CssClass = "smartforms-tester-test-management-config-method-test-plan-dropdown-pass-test-case smartforms-tester-test-management-config-dropdown property-drop"
               };
            passTestCasesMethod_TestPlan.Controls.Add(passTestCaseMethodLookupTestPlanDropdown);

            // Test Suite child field, the last control of the pass panel.
            FormField passTestCasesMethod_TestSuite = new FormField()
            {
                ID = "SFTester_PassTestCaseTestSuiteMethodDescLookupField",
                Disabled = false,
                Text = "Test Suite:",
                LabelWidth = FormField.LabelWidths.Standard,
                AlternateCssClass = "pass-child-field child-field"
            };
            testCase_Pass_Panel.Controls.Add(passTestCasesMethod_TestSuite);

            DropDownListInternal passTestCaseMethodLookupTestSuiteDropdown =
               new DropDownListInternal()
               {
                   ID = "SFTester_PassTestCaseTestSuiteDropdown",
                   CssClass = "smartforms-tester-test-management-config-method-test-suite-dropdown-pass-test-case smartforms-tester-test-management-config-dropdown property-drop"
               };
            passTestCasesMethod_TestSuite.Controls.Add(passTestCaseMethodLookupTestSuiteDropdown);

            #endregion

            #region Test Case Fail Panel
            // Fail panel. It mirrors the pass panel with the same three child fields, under
            // fail-specific IDs and classes.
            PanelInternal testCase_Fail_Panel = new PanelInternal()
            {
                ControlID = "TestManagement_TestCase_3",
                CssClass = "smartforms-tester-test-management-config-test-case-panel-3 form-panel"
            };
            methodPanel.Controls.Add(testCase_Fail_Panel);

            FormField failTestCasesMethodLookup = new FormField()
            {
                ID = "SFTester_FailTestCasesMethodLookupField",
                Disabled = false,
                Text = "Fail Test Case Method:",
                LabelWidth = FormField.LabelWidths.Narrow,
                AlternateCssClass = "test-management-field"
            };
            testCase_Fail_Panel.Controls.Add(failTestCasesMethodLookup);

            // Here the button is added to the field before the dropdown, so in this field's markup
            // it comes first, while in the other four method fields it follows the dropdown.
            HtmlGenericControlInternal failTestCaseMethodConfigButton = new HtmlGenericControlInternal();
            failTestCaseMethodConfigButton.TagName = "a";
            failTestCaseMethodConfigButton.Attributes.Add("class", "input-control-buttons twisty-button rule-configuration-button");
            failTestCaseMethodConfigButton.Attributes.Add("href", "javascript:void(0);");
            failTestCaseMethodConfigButton.Attributes.Add("id", "SFTester_FailTestCaseMethodConfigButton");
            failTestCaseMethodConfigButton.Attributes.Add("style", "right:0px;width:18px;height:18px;text-align:center");
            failTestCaseMethodConfigButton.InnerText = "...";
            failTestCasesMethodLookup.Controls.Add(failTestCaseMethodConfigButton);

            // Fail method dropdown, classed execute-drop like the pass one.
            DropDownListInternal failTestCaseMethodLookupDropdown =
               new DropDownListInternal()
               {
                   ID = "SFTester_FailTestCaseMethodDropdown",
                   CssClass = "smartforms-tester-test-management-config-method-dropdown-fail-test-case smartforms-tester-test-management-config-dropdown execute-drop"
               };
            failTestCasesMethodLookup.Controls.Add(failTestCaseMethodLookupDropdown);

            // Identifier child field. Fields in this panel use the fail-child-field class.
            FormField failTestCasesMethod_ID = new FormField()
            {
                ID = "SFTester_FailTestCaseMethodIDLookupField",
                Disabled = false,
                Text = "Identifier:",
                LabelWidth = FormField.LabelWidths.Standard,
                AlternateCssClass = "fail-child-field child-field"
            };
            testCase_Fail_Panel.Controls.Add(failTestCasesMethod_ID);

            DropDownListInternal failTestCaseMethodLookupIDDropdown =
               new DropDownListInternal()
               {
                   ID = "SFTester_FailTestCaseIDDropdown",
                   CssClass = "smartforms-tester-test-management-config-method-id-dropdown-fail-test-case smartforms-tester-test-management-config-dropdown property-drop"
               };
            failTestCasesMethod_ID.Controls.Add(failTestCaseMethodLookupIDDropdown);

            FormField failTestCasesMethod_TestPlan = new FormField()
            {
                ID = "SFTester_FailTestCaseTestPlanMethodLookupField",
                Disabled = false,
                Text = "Test Plan:",
                LabelWidth = FormField.LabelWidths.Standard,
                AlternateCssClass = "fail-child-field child-field"
            };
            testCase_Fail_Panel.Controls.Add(failTestCasesMethod_TestPlan);

            DropDownListInternal failTestCaseMethodLookupTestPlanDropdown =
               new DropDownListInternal()
               {
                   ID = "SFTester_FailTestCaseTestPlanDropdown",
                   CssClass = "smartforms-tester-test-management-config-method-test-plan-dropdown-fail-test-case smartforms-tester-test-management-config-dropdown property-drop"
               };
            failTestCasesMethod_TestPlan.Controls.Add(failTestCaseMethodLookupTestPlanDropdown);

            // Test Suite child field. This is the last control added anywhere in the tree.
            FormField failTestCasesMethod_TestSuite = new FormField()
            {
                ID = "SFTester_FailTestCaseTestSuiteMethodDescLookupField",
                Disabled = false,
                Text = "Test Suite:",
                LabelWidth = FormField.LabelWidths.Standard,
                AlternateCssClass = "fail-child-field child-field"
            };
            testCase_Fail_Panel.Controls.Add(failTestCasesMethod_TestSuite);

            DropDownListInternal failTestCaseMethodLookupTestSuiteDropdown =
               new DropDownListInternal()
               {
                   ID = "SFTester_FailTestCaseTestSuiteDropdown",
                   CssClass = "smartforms-tester-test-management-config-method-test-suite-dropdown-fail-test-case smartforms-tester-test-management-config-dropdown property-drop"
               };
            failTestCasesMethod_TestSuite.Controls.Add(failTestCaseMethodLookupTestSuiteDropdown);

            #endregion

            #endregion

            // Renders only the root. Because every control above was added beneath it, this single
            // call writes the whole popup; a control built but never attached to the tree would
            // not appear.
            panel.RenderControl(writer);
        }
    }
}
