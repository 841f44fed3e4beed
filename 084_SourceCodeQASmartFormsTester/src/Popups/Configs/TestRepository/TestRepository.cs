/*
 * Builds a configuration popup's markup by assembling a fixed tree of form controls and rendering
 * it in one pass. RenderControl creates every control anew on each call. It nests sub-fields and
 * dropdowns inside their parent FormField, adds seven top-level fields to a single panel, and then
 * writes that panel to the supplied writer. The class declares no fields, so nothing carries over
 * between renders, and every dropdown is created disabled and empty. Control IDs and CSS classes
 * are literal strings, so any markup selector has to match them exactly as written.
 */
using System.Web.UI;
using System.Web.UI.WebControls;
using SourceCode.Forms.Controls.Web.SDK;
using SourceCode.Forms.Controls.Web.Shared;
using SourceCode.Forms.Web.Controls;
using DropDownListInternal = SourceCode.Forms.Web.Controls.DropDownListInternal;
using SourceCode.Forms;
using SourceCode.Forms.Client;
using SourceCode.EnvironmentSettings.Client;
using SourceCode.Forms.Controls.Web;
using SourceCode.Forms.Utilities;

namespace SourceCode.QA.SmartFormsTester.Popups.Configs.TestRepository
{
    /// <summary>
    /// No access modifier is given, so the class is internal to its assembly. All of its own
    /// behavior sits in the RenderControl override.
    /// </summary>
    class TestRepository : PropertyConfigurationBase
    {
        /// <summary>
        /// Only calls the base constructor. Every child control is created later, inside
        /// RenderControl, so constructing an instance builds no controls.
        /// </summary>
        public TestRepository()
            : base()
        {
        }

        /// <summary>
        /// Overrides the inherited rendering without calling base.RenderControl, so the only output
        /// written is the panel built here. Each call builds a brand-new tree, so values set on
        /// controls from an earlier render do not carry over.
        /// </summary>
        public override void RenderControl(HtmlTextWriter writer)
        {
            // Root container for the popup. A control reaches the output only if it is added here
            // directly or nested inside a FormField that is.
            PanelInternal SmartFormsTestRepositoryConfig = new PanelInternal()
            {
                ControlID = "SmartFormsTesterTestRepositoryPopup",
                CssClass = "smartforms-tester-test-repository-config"
            };

            ((WebControl)SmartFormsTestRepositoryConfig).Attributes.Add("style", "overflow:hidden");

            // First of seven top-level fields. Each one is added to the panel right after it is
            // created. That panel order sets the render order: SmO lookup, get, create, update,
            // delete, suite SmO lookup, suite get.
            FormField TestSmOLookupField = new FormField()
            {
                ID = "SFTester_TestSmOLookupField",
                Disabled = false,
                Text = "Test SmartObject:",
                LabelWidth = FormField.LabelWidths.Large
            };

            // Adding the field before its lookup child exists causes no problem. Nothing is
            // rendered until the last line, and the lookup is attached in the block near the end.
            SmartFormsTestRepositoryConfig.Controls.Add(TestSmOLookupField);

            // ButtonID names the lookup's button separately from the box's own ID. Both are fixed
            // strings.
            LookupBox TestSmOLookup = new LookupBox()
            {
                ID = "SFTester_TestSmOLookup",
                ButtonID = "SFTester_SmOLookupButton",
                Display = true,
                CssClass = "smartforms-tester-test-repository-config-smo-lookup"
            };

            // Parent of the get group. Near the end it receives, in order, the method dropdown,
            // the "..." button and six sub-fields: Identifier, Name, Description, Test, Script and
            // Test Suite.
            FormField GetTestMethodLookupField = new FormField()
            {
                ID = "SFTester_GetTestMethodLookupField",
                Disabled = false,
                Text = "Get Test Method:",
                LabelWidth = FormField.LabelWidths.Large
            };

            SmartFormsTestRepositoryConfig.Controls.Add(GetTestMethodLookupField);

            // Created disabled with no items, and this method never enables or fills it. It
            // carries a group-specific class plus the shared dropdown class, so a style can target
            // this one dropdown or all of them.
            DropDownListInternal TestGetMethodDropDown = new DropDownListInternal()
            {
                ID = "SFTester_GetTestMethodDropdown",
                Enabled = false,
                CssClass = "smartforms-tester-test-repository-config-get-method-dropdown smartforms-tester-test-repository-config-dropdown"
            };
            // An anchor rendered as a small button whose visible text is a literal "...".
            HtmlGenericControlInternal TestGetMethodConfigButton = new HtmlGenericControlInternal
            {
                TagName = "a",
                InnerText = "...",
            };

            TestGetMethodConfigButton.Attributes.Add("class", "input-control-buttons twisty-button rule-configuration-button");
            // A javascript:void(0) href keeps the anchor clickable and focusable, while a click
            // leads to no page navigation.
            TestGetMethodConfigButton.Attributes.Add("href", "javascript:void(0);");
            // The id goes in as a raw attribute instead of through the ID property, so the
            // rendered element's id is this string exactly as written.
            TestGetMethodConfigButton.Attributes.Add("id", "SFTester_TestGetMethodConfigButton");
            TestGetMethodConfigButton.Attributes.Add("style", "display:absolute;right:0px;width:18px;height:18px;text-align:center");

            // A sub-field, not added to the panel directly. It is nested under
            // GetTestMethodLookupField near the end, so it renders inside that parent, after the
            // method dropdown and the button.
            FormField GetTestMethodIDLookupField = new FormField()
            {
                ID = "SFTester_GetTestMethodIDLookupField",
                Disabled = false,
                Text = "Identifier:",
                LabelWidth = FormField.LabelWidths.Large
            };

            DropDownListInternal TestGetIDDropdown = new DropDownListInternal()
            {
                ID = "SFTester_GetTestIDDropdown",
                Enabled = false,
                CssClass = "smartforms-tester-test-repository-config-get-method-id-dropdown smartforms-tester-test-repository-config-dropdown"
            };

            // Each sub-field gets its dropdown straight after both are created. The top-level
            // method dropdowns, by contrast, are attached in the block at the end.
            GetTestMethodIDLookupField.Controls.Add(TestGetIDDropdown);

            // Same pattern as the Identifier sub-field: a FormField with a Large label wrapping
            // one disabled, empty dropdown.
            FormField GetTestMethodNameLookupField = new FormField()
            {
                ID = "SFTester_GetTestMethodNameLookupField",
                Disabled = false,
                Text = "Name:",
                LabelWidth = FormField.LabelWidths.Large
            };

            DropDownListInternal TestGetNameDropdown = new DropDownListInternal()
            {
                ID = "SFTester_GetTestNameDropdown",
                Enabled = false,
                CssClass = "smartforms-tester-test-repository-config-get-method-name-dropdown smartforms-tester-test-repository-config-dropdown"
            };

            GetTestMethodNameLookupField.Controls.Add(TestGetNameDropdown);

            FormField GetTestMethodDescriptionLookupField = new FormField()
            {
                ID = "SFTester_GetTestMethodDescriptionLookupField",
                Disabled = false,
                Text = "Description:",
                LabelWidth = FormField.LabelWidths.Large
            };

            // The class names in the get group include "get-method", which the create and update
            // groups use differently. Any selector must follow each group's own spelling.
            DropDownListInternal TestGetDescriptionDropdown = new DropDownListInternal()
            {
                ID = "SFTester_GetTestDescriptionDropdown",
                Enabled = false,
                CssClass = "smartforms-tester-test-repository-config-get-method-description-dropdown smartforms-tester-test-repository-config-dropdown"
            };

            GetTestMethodDescriptionLookupField.Controls.Add(TestGetDescriptionDropdown);

            FormField GetTestMethodValueLookupField = new FormField()
            {
                ID = "SFTester_GetTestMethodValueLookupField",
                Disabled = false,
                Text = "Test:",
                LabelWidth = FormField.LabelWidths.Large
            };

            DropDownListInternal TestGetValueDropdown = new DropDownListInternal()
            {
                ID = "SFTester_GetTestValueDropdown",
                Enabled = false,
                CssClass = "smartforms-tester-test-repository-config-get-method-value-dropdown smartforms-tester-test-repository-config-dropdown"
            };

            GetTestMethodValueLookupField.Controls.Add(TestGetValueDropdown);

            // Script sub-field of the get group. Unlike the create and update groups, its variable
            // name matches its label.
            FormField GetTestMethodScriptLookupField = new FormField()
            {
                ID = "SFTester_GetTestMethodScriptLookupField",
                Disabled = false,
                Text = "Script:",
                LabelWidth = FormField.LabelWidths.Large
            };

            DropDownListInternal TestGetScriptDropdown = new DropDownListInternal()
            {
                ID = "SFTester_GetTestScriptDropdown",
                Enabled = false,
                CssClass = "smartforms-tester-test-repository-config-get-method-script-dropdown smartforms-tester-test-repository-config-dropdown"
            };

            GetTestMethodScriptLookupField.Controls.Add(TestGetScriptDropdown);

            // Last sub-field of the get group. Its ID keeps the GetTestMethod prefix, whereas the
            // matching create and update fields use SFTester_CreateTestSuiteLookupField and
            // SFTester_UpdateTestSuiteLookupField.
            FormField GetTestMethodTestSuiteLookupField = new FormField()
            {
                ID = "SFTester_GetTestMethodTestSuiteLookupField",
                Disabled = false,
                Text = "Test Suite:",
                LabelWidth = FormField.LabelWidths.Large
            };

            DropDownListInternal TestGetTestSuiteDropdown = new DropDownListInternal()
            {
                ID = "SFTester_GetTestTestSuiteDropdown",
                Enabled = false,
                CssClass = "smartforms-tester-test-repository-config-get-method-test-suite-dropdown smartforms-tester-test-repository-config-dropdown"
            };

            GetTestMethodTestSuiteLookupField.Controls.Add(TestGetTestSuiteDropdown);

            // Parent of the create group, laid out like the get group: a method dropdown, a "..."
            // button and sub-fields with the same six labels in the same order.
            FormField CreateTestMethodLookupField = new FormField()
            {
                ID = "SFTester_CreateTestMethodLookupField",
                Disabled = false,
                Text = "Create Test Method:",
                LabelWidth = FormField.LabelWidths.Large
            };

            SmartFormsTestRepositoryConfig.Controls.Add(CreateTestMethodLookupField);

            DropDownListInternal TestCreateMethodDropdown = new DropDownListInternal()
            {
                ID = "SFTester_CreateTestMethodDropdown",
                Enabled = false,
                CssClass = "smartforms-tester-test-repository-config-create-method-dropdown smartforms-tester-test-repository-config-dropdown"
            };

            // The create group's "..." button. Apart from its id, it is configured identically to
            // the get group's button.
            HtmlGenericControlInternal TestCreateMethodConfigButton = new HtmlGenericControlInternal
            {
                TagName = "a",
                InnerText = "...",
            };

            TestCreateMethodConfigButton.Attributes.Add("class", "input-control-buttons twisty-button rule-configuration-button");
            TestCreateMethodConfigButton.Attributes.Add("href", "javascript:void(0);");
            // The id follows the pattern SFTester_Test...MethodConfigButton, as in the get group.
            // The update and delete buttons drop "Test" from theirs.
            TestCreateMethodConfigButton.Attributes.Add("id", "SFTester_TestCreateMethodConfigButton");
            TestCreateMethodConfigButton.Attributes.Add("style", "display:absolute;right:0px;width:18px;height:18px;text-align:center");

            FormField CreateTestMethodIDLookupField = new FormField()
            {
                ID = "SFTester_CreateTestMethodIDLookupField",
                Disabled = false,
                Text = "Identifier:",
                LabelWidth = FormField.LabelWidths.Large
            };

            // Class names in this group leave out "create", for example
            // ...-config-method-id-dropdown. The get group's equivalents include "get-method".
            DropDownListInternal TestCreateIDDropdown = new DropDownListInternal()
            {
                ID = "SFTester_CreateTestIDDropdown",
                Enabled = false,
                CssClass = "smartforms-tester-test-repository-config-method-id-dropdown smartforms-tester-test-repository-config-dropdown"
            };

            CreateTestMethodIDLookupField.Controls.Add(TestCreateIDDropdown);

            FormField CreateTestMethodNameLookupField = new FormField()
            {
                ID = "SFTester_CreateTestMethodNameLookupField",
                Disabled = false,
                Text = "Name:",
                LabelWidth = FormField.LabelWidths.Large
            };

            DropDownListInternal TestCreateNameDropdown = new DropDownListInternal()
            {
                ID = "SFTester_CreateTestNameDropdown",
                Enabled = false,
                CssClass = "smartforms-tester-test-repository-config-method-name-dropdown smartforms-tester-test-repository-config-dropdown"
            };

            CreateTestMethodNameLookupField.Controls.Add(TestCreateNameDropdown);

            // The ID and variable here use "Desc", while the other groups spell out "Description".
            // The label text is the same.
            FormField CreateTestMethodDescLookupField = new FormField()
            {
                ID = "SFTester_CreateTestMethodDescLookupField",
                Disabled = false,
                Text = "Description:",
                LabelWidth = FormField.LabelWidths.Large
            };

            DropDownListInternal TestCreateDescDropdown = new DropDownListInternal()
            {
                ID = "SFTester_CreateTestDescDropdown",
                Enabled = false,
                CssClass = "smartforms-tester-test-repository-config-method-description-dropdown smartforms-tester-test-repository-config-dropdown"
            };

            CreateTestMethodDescLookupField.Controls.Add(TestCreateDescDropdown);

            FormField CreateTestMethodValueLookupField = new FormField()
            {
                ID = "SFTester_CreateTestMethodValueLookupField",
                Disabled = false,
                Text = "Test:",
                LabelWidth = FormField.LabelWidths.Large
            };

            DropDownListInternal TestCreateValueDropdown = new DropDownListInternal()
            {
                ID = "SFTester_CreateTestValueDropdown",
                Enabled = false,
                CssClass = "smartforms-tester-test-repository-config-method-value-dropdown smartforms-tester-test-repository-config-dropdown"
            };

            CreateTestMethodValueLookupField.Controls.Add(TestCreateValueDropdown);

            // Despite the ...Value...2 variable name, this is the Script sub-field, as its ID and
            // label show. It is attached in the Script position, between Test and Test Suite.
            FormField CreateTestMethodValueLookupField2 = new FormField()
            {
                ID = "SFTester_CreateTestMethodScriptLookupField",
                Disabled = false,
                Text = "Script:",
                LabelWidth = FormField.LabelWidths.Large
            };

            DropDownListInternal TestCreateScriptDropdown = new DropDownListInternal()
            {
                ID = "SFTester_CreateTestScriptDropdown",
                Enabled = false,
                CssClass = "smartforms-tester-test-repository-config-method-script-dropdown smartforms-tester-test-repository-config-dropdown"
            };

            CreateTestMethodValueLookupField2.Controls.Add(TestCreateScriptDropdown);

            // Its ID is SFTester_CreateTestSuiteLookupField, without "Method", so it does not
            // follow the get group's naming.
            FormField CreateTestMethodTestSuiteLookupField = new FormField()
            {
                ID = "SFTester_CreateTestSuiteLookupField",
                Disabled = false,
                Text = "Test Suite:",
                LabelWidth = FormField.LabelWidths.Large
            };

            DropDownListInternal TestCreateTestSuiteDropdown = new DropDownListInternal()
            {
                ID = "SFTester_CreateTestSuiteDropdown",
                Enabled = false,
                CssClass = "smartforms-tester-test-repository-config-method-test-suite-dropdown smartforms-tester-test-repository-config-dropdown"
            };

            CreateTestMethodTestSuiteLookupField.Controls.Add(TestCreateTestSuiteDropdown);

            // Parent of the update group, with the same six sub-field labels as get and create.
            // Its sub-field IDs use SFTester_UpdateTest... without "Method".
            FormField UpdateTestMethodLookupField = new FormField()
            {
                ID = "SFTester_UpdateTestMethodLookupField",
                Disabled = false,
                Text = "Update Test Method:",
                LabelWidth = FormField.LabelWidths.Large,
            };

            SmartFormsTestRepositoryConfig.Controls.Add(UpdateTestMethodLookupField);

            DropDownListInternal TestUpdateMethodDropdown = new DropDownListInternal()
            {
                ID = "SFTester_UpdateTestMethodDropdown",
                Enabled = false,
                CssClass = "smartforms-tester-test-repository-config-update-method-dropdown smartforms-tester-test-repository-config-dropdown"
            };

            HtmlGenericControlInternal TestUpdateMethodConfigButton = new HtmlGenericControlInternal
            {
                TagName = "a",
                InnerText = "...",
            };

            TestUpdateMethodConfigButton.Attributes.Add("class", "input-control-buttons twisty-button rule-configuration-button");
            TestUpdateMethodConfigButton.Attributes.Add("href", "javascript:void(0);");
            // This id is SFTester_UpdateMethodConfigButton, without "Test", unlike the get and
            // create buttons. Selectors must use it as written.
            TestUpdateMethodConfigButton.Attributes.Add("id", "SFTester_UpdateMethodConfigButton");
            TestUpdateMethodConfigButton.Attributes.Add("style", "display:absolute;right:0px;width:18px;height:18px;text-align:center");

            FormField UpdateTestMethodIdentifierLookupField = new FormField()
            {
                ID = "SFTester_UpdateTestIdentifierLookupField",
                Disabled = false,
                Text = "Identifier:",
                LabelWidth = FormField.LabelWidths.Large
            };

            // Identifier sub-field dropdown of the update group. Its classes use "update-id"
            // rather than a "method" segment.
            DropDownListInternal TestUpdateIDDropdown = new DropDownListInternal()
            {
                ID = "SFTester_UpdateTestIDDropdown",
                Enabled = false,
                CssClass = "smartforms-tester-test-repository-config-update-id-dropdown smartforms-tester-test-repository-config-dropdown"
            };

            UpdateTestMethodIdentifierLookupField.Controls.Add(TestUpdateIDDropdown);

            FormField UpdateTestMethodNameLookupField = new FormField()
            {
                ID = "SFTester_UpdateTestNameLookupField",
                Disabled = false,
                Text = "Name:",
                LabelWidth = FormField.LabelWidths.Large
            };

            DropDownListInternal TestUpdateNameDropdown = new DropDownListInternal()
            {
                ID = "SFTester_UpdateTestNameDropdown",
                Enabled = false,
                CssClass = "smartforms-tester-test-repository-config-update-name-dropdown smartforms-tester-test-repository-config-dropdown"
            };

            UpdateTestMethodNameLookupField.Controls.Add(TestUpdateNameDropdown);

            FormField UpdateTestMethodDescriptionLookupField = new FormField()
            {
                ID = "SFTester_UpdateTestDescriptionLookupField",
                Disabled = false,
                Text = "Description:",
                LabelWidth = FormField.LabelWidths.Large
            };

            DropDownListInternal TestUpdateDescriptionDropdown = new DropDownListInternal()
            {
                ID = "SFTester_UpdateTestDescriptionDropdown",
                Enabled = false,
                CssClass = "smartforms-tester-test-repository-config-update-description-dropdown smartforms-tester-test-repository-config-dropdown"
            };

            UpdateTestMethodDescriptionLookupField.Controls.Add(TestUpdateDescriptionDropdown);

            FormField UpdateTestMethodValueLookupField = new FormField()
            {
                ID = "SFTester_UpdateTestValueLookupField",
                Disabled = false,
                Text = "Test:",
                LabelWidth = FormField.LabelWidths.Large
            };

            DropDownListInternal TestUpdateValueDropdown = new DropDownListInternal()
            {
                ID = "SFTester_UpdateTestValueDropdown",
                Enabled = false,
                CssClass = "smartforms-tester-test-repository-config-update-value-dropdown smartforms-tester-test-repository-config-dropdown"
            };

            UpdateTestMethodValueLookupField.Controls.Add(TestUpdateValueDropdown);

            // As in the create group, the ...Value...2 variable holds the Script sub-field, not a
            // second Test field.
            FormField UpdateTestMethodValueLookupField2 = new FormField()
            {
                ID = "SFTester_UpdateTestScriptLookupField",
                Disabled = false,
                Text = "Script:",
                LabelWidth = FormField.LabelWidths.Large
            };

            DropDownListInternal TestUpdateScriptDropdown = new DropDownListInternal()
            {
                ID = "SFTester_UpdateTestScriptDropdown",
                Enabled = false,
                CssClass = "smartforms-tester-test-repository-config-update-script-dropdown smartforms-tester-test-repository-config-dropdown"
            };

            UpdateTestMethodValueLookupField2.Controls.Add(TestUpdateScriptDropdown);

            FormField UpdateTestMethodTestSuiteLookupField = new FormField()
            {
                ID = "SFTester_UpdateTestSuiteLookupField",
                Disabled = false,
                Text = "Test Suite:",
                LabelWidth = FormField.LabelWidths.Large
            };

            // Last update sub-field. Like the others, it starts disabled, and its class ends in
            // update-test-suite-dropdown.
            DropDownListInternal TestUpdateTestSuiteDropdown = new DropDownListInternal()
            {
                ID = "SFTester_UpdateTestSuiteDropdown",
                Enabled = false,
                CssClass = "smartforms-tester-test-repository-config-update-test-suite-dropdown smartforms-tester-test-repository-config-dropdown"
            };

            UpdateTestMethodTestSuiteLookupField.Controls.Add(TestUpdateTestSuiteDropdown);

            // The delete group is smaller. Its children are only a method dropdown, a "..." button
            // and a single Identifier sub-field, with no Name, Description, Test, Script or Test
            // Suite.
            FormField DeleteTestMethodLookupField = new FormField()
            {
                ID = "SFTester_DeleteTestMethodLookupField",
                Disabled = false,
                Text = "Delete Test Method:",
                LabelWidth = FormField.LabelWidths.Large
            };

            SmartFormsTestRepositoryConfig.Controls.Add(DeleteTestMethodLookupField);

            DropDownListInternal TestDeleteMethodDropdown = new DropDownListInternal()
            {
                ID = "SFTester_DeleteTestMethodDropdown",
                Enabled = false,
                CssClass = "smartforms-tester-test-repository-config-delete-method-dropdown smartforms-tester-test-repository-config-dropdown"
            };

            HtmlGenericControlInternal TestDeleteMethodConfigButton = new HtmlGenericControlInternal
            {
                TagName = "a",
                InnerText = "...",
            };

            TestDeleteMethodConfigButton.Attributes.Add("class", "input-control-buttons twisty-button rule-configuration-button");
            TestDeleteMethodConfigButton.Attributes.Add("href", "javascript:void(0);");
            // Like the update button, this id omits "Test": SFTester_DeleteMethodConfigButton.
            TestDeleteMethodConfigButton.Attributes.Add("id", "SFTester_DeleteMethodConfigButton");
            TestDeleteMethodConfigButton.Attributes.Add("style", "display:absolute;right:0px;width:18px;height:18px;text-align:center");

            FormField DeleteTestMethodIdentifierLookupField = new FormField()
            {
                ID = "SFTester_DeleteTestIdentifierLookupField",
                Disabled = false,
                Text = "Identifier:",
                LabelWidth = FormField.LabelWidths.Large
            };

            DropDownListInternal TestDeleteIDDropdown = new DropDownListInternal()
            {
                ID = "SFTester_DeleteTestIDDropdown",
                Enabled = false,
                CssClass = "smartforms-tester-test-repository-config-delete-id-dropdown smartforms-tester-test-repository-config-dropdown"
            };

            DeleteTestMethodIdentifierLookupField.Controls.Add(TestDeleteIDDropdown);

            #region Test Suite Repo FormFields

            // Starts the second set of fields, for the test-suite lookup. It is another SmO lookup
            // field, followed by a get-method field with only Identifier and Display sub-fields.
            FormField TestSuiteSmOLookupField = new FormField()
            {
                ID = "SFTester_TestSuiteSmOLookupField",
                Disabled = false,
                Text = "Test Suite SmartObject:",
                LabelWidth = FormField.LabelWidths.Large
            };

            SmartFormsTestRepositoryConfig.Controls.Add(TestSuiteSmOLookupField);

            // Has its own ID, button ID and class, so it can be told apart from the first lookup
            // even though both are LookupBox controls.
            LookupBox TestSuiteSmOLookup = new LookupBox()
            {
                ID = "SFTester_TestSuiteSmOLookup",
                ButtonID = "SFTester_TestSuiteSmOLookupButton",
                Display = true,
                CssClass = "smartforms-tester-test-repository-config-smo-test-suite-lookup"
            };

            // Parent of the suite get group. It receives a method dropdown, a "..." button and two
            // sub-fields.
            FormField GetTestSuiteMethodLookupField = new FormField()
            {
                ID = "SFTester_GetTestSuiteMethodLookupField",
                Disabled = false,
                Text = "Get Test Suite Method:",
                LabelWidth = FormField.LabelWidths.Large
            };

            SmartFormsTestRepositoryConfig.Controls.Add(GetTestSuiteMethodLookupField);

            DropDownListInternal TestGetTestSuiteMethodDropdown = new DropDownListInternal()
            {
                ID = "SFTester_GetTestSuiteMethodDropdown",
                Enabled = false,
                CssClass = "smartforms-tester-test-repository-config-test-suite-method-dropdown smartforms-tester-test-repository-config-dropdown"
            };

            // Although the variable and id speak of a test case, this button belongs to the suite
            // get group and is nested under GetTestSuiteMethodLookupField.
            HtmlGenericControlInternal TestGetTestCaseMethodConfigButton = new HtmlGenericControlInternal
            {
                TagName = "a",
                InnerText = "...",
            };

            TestGetTestCaseMethodConfigButton.Attributes.Add("class", "input-control-buttons twisty-button rule-configuration-button");
            TestGetTestCaseMethodConfigButton.Attributes.Add("href", "javascript:void(0);");
            TestGetTestCaseMethodConfigButton.Attributes.Add("id", "SFTester_GetTestCaseMethodConfigButton");
            TestGetTestCaseMethodConfigButton.Attributes.Add("style", "display:absolute;right:0px;width:18px;height:18px;text-align:center");

            FormField GetTestSuiteMethodIdentifierLookupField = new FormField()
            {
                ID = "SFTester_GetTestSuiteIdentifierLookupField",
                Disabled = false,
                Text = "Identifier:",
                LabelWidth = FormField.LabelWidths.Large
            };

            DropDownListInternal TestGetTestSuiteIDDropdown = new DropDownListInternal()
            {
                ID = "SFTester_GetTestSuiteIDDropdown",
                Enabled = false,
                CssClass = "smartforms-tester-test-repository-config-test-suite-id-dropdown smartforms-tester-test-repository-config-dropdown"
            };

            GetTestSuiteMethodIdentifierLookupField.Controls.Add(TestGetTestSuiteIDDropdown);

            // Labelled "Display:", while its ID, variable and dropdown use "Value".
            FormField GetTestSuiteMethodValueLookupField = new FormField()
            {
                ID = "SFTester_GetTestSuiteValueLookupField",
                Disabled = false,
                Text = "Display:",
                LabelWidth = FormField.LabelWidths.Large
            };

            DropDownListInternal TestGetTestSuiteValueDropdown = new DropDownListInternal()
            {
                ID = "SFTester_GetTestSuiteValueDropdown",
                Enabled = false,
                CssClass = "smartforms-tester-test-repository-config-test-suite-value-dropdown smartforms-tester-test-repository-config-dropdown"
            };

            GetTestSuiteMethodValueLookupField.Controls.Add(TestGetTestSuiteValueDropdown);

            #endregion

            // Every parent-child link not already made is made here, after all controls exist.
            // Within each parent, the order of these Add calls is the render order, so each group
            // shows its dropdown, then the "..." button, then its sub-fields.
            TestSmOLookupField.Controls.Add(TestSmOLookup);
            // Get group: the method dropdown and button come first, then the six sub-fields in
            // label order.
            GetTestMethodLookupField.Controls.Add(TestGetMethodDropDown);
            GetTestMethodLookupField.Controls.Add(TestGetMethodConfigButton);
            GetTestMethodLookupField.Controls.Add(GetTestMethodIDLookupField);
            GetTestMethodLookupField.Controls.Add(GetTestMethodNameLookupField);
            GetTestMethodLookupField.Controls.Add(GetTestMethodDescriptionLookupField);
            GetTestMethodLookupField.Controls.Add(GetTestMethodValueLookupField);
            GetTestMethodLookupField.Controls.Add(GetTestMethodScriptLookupField);
            GetTestMethodLookupField.Controls.Add(GetTestMethodTestSuiteLookupField);
            // Create group, attached in the same order as the get group.
            CreateTestMethodLookupField.Controls.Add(TestCreateMethodDropdown);
            CreateTestMethodLookupField.Controls.Add(TestCreateMethodConfigButton);
            CreateTestMethodLookupField.Controls.Add(CreateTestMethodIDLookupField);
            CreateTestMethodLookupField.Controls.Add(CreateTestMethodNameLookupField);
            CreateTestMethodLookupField.Controls.Add(CreateTestMethodDescLookupField);
            CreateTestMethodLookupField.Controls.Add(CreateTestMethodValueLookupField);
            // This is the Script sub-field, so Script follows Test here just as it does in the get
            // group.
            CreateTestMethodLookupField.Controls.Add(CreateTestMethodValueLookupField2);
            CreateTestMethodLookupField.Controls.Add(CreateTestMethodTestSuiteLookupField);
            // Update group, again dropdown, button, then six sub-fields.
            UpdateTestMethodLookupField.Controls.Add(TestUpdateMethodDropdown);
            UpdateTestMethodLookupField.Controls.Add(TestUpdateMethodConfigButton);
            UpdateTestMethodLookupField.Controls.Add(UpdateTestMethodIdentifierLookupField);
            UpdateTestMethodLookupField.Controls.Add(UpdateTestMethodNameLookupField);
            UpdateTestMethodLookupField.Controls.Add(UpdateTestMethodDescriptionLookupField);
            UpdateTestMethodLookupField.Controls.Add(UpdateTestMethodValueLookupField);
            UpdateTestMethodLookupField.Controls.Add(UpdateTestMethodValueLookupField2);
            UpdateTestMethodLookupField.Controls.Add(UpdateTestMethodTestSuiteLookupField);
            // The delete group gets only three children.
            DeleteTestMethodLookupField.Controls.Add(TestDeleteMethodDropdown);
            DeleteTestMethodLookupField.Controls.Add(TestDeleteMethodConfigButton);
            DeleteTestMethodLookupField.Controls.Add(DeleteTestMethodIdentifierLookupField);
            // Test-suite set: the second lookup goes into its field, and the suite get field gets
            // its dropdown, button, Identifier and Display.
            TestSuiteSmOLookupField.Controls.Add(TestSuiteSmOLookup);
            GetTestSuiteMethodLookupField.Controls.Add(TestGetTestSuiteMethodDropdown);
            GetTestSuiteMethodLookupField.Controls.Add(TestGetTestCaseMethodConfigButton);
            GetTestSuiteMethodLookupField.Controls.Add(GetTestSuiteMethodIdentifierLookupField);
            GetTestSuiteMethodLookupField.Controls.Add(GetTestSuiteMethodValueLookupField);

            // Renders the panel and, through it, the whole nested tree into the writer. It must
            // stay the last step, because any control added after this call would not appear in
            // the output.
            SmartFormsTestRepositoryConfig.RenderControl(writer);
        }
    }
}
