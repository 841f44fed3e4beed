/*
 * Defines a SmartForms custom control with three kinds of output: a placeholder label in the
 * builder, and at runtime either a full test-designer layout or a bare iframe player. Its public
 * properties are thin wrappers over named control options with fixed defaults, so test state such
 * as the current step, test name and result is held as options rather than fields. Before
 * rendering, OnPreRender maps a fixed site folder, creates it if missing and registers each .js
 * file in it on the page. CreateChildControls runs the TestManagement option through Encrypt,
 * which rewrites the method names in that XML when a ControlHelper flag is on, and stores the
 * result back into the same option.
 */
using System;
using System.Web.UI;
using System.IO;
using SourceCode.Forms.Controls.Web.SDK;
using SourceCode.Forms.Controls.Web.SDK.Attributes;
using SourceCode.Forms.Controls.Web.SDK.Utilities;
using SourceCode.Forms.Controls.Web.Shared;
using SourceCode.Forms.Controls.Web;
using SourceCode.Forms.Web.Controls;
using System.Xml;
using System.Web.UI.WebControls;

using SourceCode.Forms.Utilities;
using BaseControl = SourceCode.Forms.Controls.Web.SDK.BaseControl;
using XmlHelper = SourceCode.Xml.XmlExtensions;

namespace SourceCode.QA.SmartFormsTester
{
    // The type-definition, ClientScript and ClientCss attributes each name a resource by its
    // dotted path; only the second ClientCss passes a scope, the Design scope. The markup written
    // by RenderContents is identified almost entirely by class names such as
    // smartforms-tester-control-action-toolbar-run, plus a few fixed ids. No code in this class
    // reads those names back, so whatever depends on them lives outside this class, and a rename
    // here must be matched there.
    [ControlTypeDefinition("SourceCode.QA.SmartFormsTester.SmartFormsTester.SmartFormsTester.xml")]
    [ClientScript("SourceCode.QA.SmartFormsTester.Popups.Delay.DelayPopup.js")]
    [ClientScript("SourceCode.QA.SmartFormsTester.Popups.File.SaveAsPopup.js")]
    [ClientScript("SourceCode.QA.SmartFormsTester.Popups.Report.ReportPopup.js")]
    [ClientScript("SourceCode.QA.SmartFormsTester.Popups.Report.kendo.custom.min.js")]
    [ClientScript("SourceCode.QA.SmartFormsTester.Popups.BreakPoints.BreakPointPopup.js")]
    [ClientScript("SourceCode.QA.SmartFormsTester.SmartFormsTester.SmartFormsTester.js")]
    [ClientScript("SourceCode.QA.SmartFormsTester.Popups.Assertions.AssertionsPopup.js")]
    [ClientScript("SourceCode.QA.SmartFormsTester.Popups.Variables.VariablesPopup.js")]
    [ClientScript("SourceCode.QA.SmartFormsTester.Controls.RowGrid.js")]
    [ClientScript("SourceCode.QA.SmartFormsTester.Handlers.Actions.js")]
    [ClientScript("SourceCode.QA.SmartFormsTester.Helpers.Helper.js")]
    [ClientScript("SourceCode.QA.SmartFormsTester.Popups.TestCase.TestCasePopup.js")]
    [ClientScript("SourceCode.QA.SmartFormsTester.Popups.Parameters.ParameterPopup.js")]
    [ClientScript("SourceCode.QA.SmartFormsTester.RuntimeExtension.Base.js")]
    [ClientScript("SourceCode.QA.SmartFormsTester.RuntimeExtension.Controls.Picture.js")]
    [ClientScript("SourceCode.QA.SmartFormsTester.RuntimeExtension.Controls.Calendar.js")]
    [ClientScript("SourceCode.QA.SmartFormsTester.RuntimeExtension.Controls.AutoComplete.js")]
    [ClientScript("SourceCode.QA.SmartFormsTester.RuntimeExtension.Controls.CheckBox.js")]
    [ClientScript("SourceCode.QA.SmartFormsTester.RuntimeExtension.Controls.MultiSelectCheckBox.js")]
    [ClientScript("SourceCode.QA.SmartFormsTester.RuntimeExtension.Controls.Choice.js")]
    [ClientScript("SourceCode.QA.SmartFormsTester.RuntimeExtension.Controls.DataLabel.js")]
    [ClientScript("SourceCode.QA.SmartFormsTester.RuntimeExtension.Controls.DropDown.js")]
    [ClientScript("SourceCode.QA.SmartFormsTester.RuntimeExtension.Controls.Hyperlink.js")]
    [ClientScript("SourceCode.QA.SmartFormsTester.RuntimeExtension.Controls.ListBox.js")]
    [ClientScript("SourceCode.QA.SmartFormsTester.RuntimeExtension.Controls.ListDisplay.js")]
    [ClientScript("SourceCode.QA.SmartFormsTester.RuntimeExtension.Controls.Lookup.js")]
    [ClientScript("SourceCode.QA.SmartFormsTester.RuntimeExtension.Controls.MultiSelect.js")]
    [ClientScript("SourceCode.QA.SmartFormsTester.RuntimeExtension.Controls.Picker.js")]
    [ClientScript("SourceCode.QA.SmartFormsTester.RuntimeExtension.Controls.RadioButton.js")]
    [ClientScript("SourceCode.QA.SmartFormsTester.RuntimeExtension.Controls.RadioButtonList.js")]
    [ClientScript("SourceCode.QA.SmartFormsTester.RuntimeExtension.Controls.Rating.js")]
    [ClientScript("SourceCode.QA.SmartFormsTester.RuntimeExtension.Controls.HTMLEditor.js")]
    [ClientScript("SourceCode.QA.SmartFormsTester.RuntimeExtension.Controls.SharePointHyperLink.js")]
    [ClientScript("SourceCode.QA.SmartFormsTester.RuntimeExtension.Controls.Slider.js")]
    [ClientScript("SourceCode.QA.SmartFormsTester.RuntimeExtension.Controls.TextArea.js")]
    [ClientScript("SourceCode.QA.SmartFormsTester.RuntimeExtension.Controls.TextBox.js")]
    [ClientScript("SourceCode.QA.SmartFormsTester.RuntimeExtension.Controls.Tree.js")]
    [ClientScript("SourceCode.QA.SmartFormsTester.RuntimeExtension.Controls.Button.js")]
    [ClientScript("SourceCode.QA.SmartFormsTester.RuntimeExtension.Controls.ToolBarButton.js")]
    [ClientScript("SourceCode.QA.SmartFormsTester.RuntimeExtension.Controls.FilePostBack.js")]
    [ClientScript("SourceCode.QA.SmartFormsTester.RuntimeExtension.Controls.ImagePostBack.js")]
    [ClientScript("SourceCode.QA.SmartFormsTester.RuntimeExtension.Controls.Worklist.js")]
    [ClientScript("SourceCode.QA.SmartFormsTester.RuntimeExtension.Controls.Charts.js")]
    [ClientScript("SourceCode.QA.SmartFormsTester.RuntimeExtension.Controls.Grids.js")]
    [ClientScript("SourceCode.QA.SmartFormsTester.RuntimeExtension.Controls.Other.js")]
    [ClientScript("SourceCode.QA.SmartFormsTester.RuntimeExtension.Controls.View.js")]
    [ClientScript("SourceCode.QA.SmartFormsTester.RuntimeExtension.Controls.Subview.js")]
    [ClientScript("SourceCode.QA.SmartFormsTester.RuntimeExtension.Controls.Form.js")]
    [ClientScript("SourceCode.QA.SmartFormsTester.RuntimeExtension.Controls.Subform.js")]
    [ClientScript("SourceCode.QA.SmartFormsTester.RuntimeExtension.Controls.Panel.js")]
    [ClientCss("SourceCode.QA.SmartFormsTester.SmartFormsTester.SmartFormsTester.css")]
    [ClientCss("SourceCode.QA.SmartFormsTester.Popups.Configs.TestManagement.Styles.TestManagement.css", ClientCssAttribute.Scopes.Design)]
    public class SmartFormsTester : BaseControl
    {
        #region Constructor

        // Passes "div" as the tag name to the base constructor, then adds three key and
        // script-path pairs to DesignCodePaths through the IControl interface. The first two keys
        // are the script path without its .js ending, while the third key is the bare Controls
        // namespace paired with TabBox.js.
        public SmartFormsTester()
            : base("div")
        {
            ((IControl)this).DesignCodePaths.Add("SourceCode.QA.SmartFormsTester.Popups.Configs.TestManagement.InputParameters", "SourceCode.QA.SmartFormsTester.Popups.Configs.TestManagement.InputParameters.js");
            ((IControl)this).DesignCodePaths.Add("SourceCode.QA.SmartFormsTester.Popups.Configs.TestManagement.TestManagement", "SourceCode.QA.SmartFormsTester.Popups.Configs.TestManagement.TestManagement.js");
            ((IControl)this).DesignCodePaths.Add("SourceCode.QA.SmartFormsTester.Controls", "SourceCode.QA.SmartFormsTester.Controls.TabBox.js");
        }

        #endregion


        #region Properties

        // Each property below passes a literal key and a default to GetOption and SetOption. Each
        // getter and its setter use the same key and the same default, so a changed default must
        // be changed in both places. TestManagement is the only key here that starts with an
        // upper-case letter; keys are used exactly as written.
        public string TestManagement
        {
            get { return GetOption("TestManagement", ""); }

            set { SetOption("TestManagement", value, ""); }
        }

        // Defaults to false. RenderContents reads it at runtime to choose between the designer
        // layout and the iframe-only player.
        public bool RuntimePlayer
        {
            get { return GetOption("runtimePlayer", false); }

            set { SetOption("runtimePlayer", value, false); }
        }

        // None of the Current*, PerformanceInfo, TestRunInfo or StepCount properties is read or
        // written by other code in this class; they only expose their options. The int ones pass 0
        // as their default and the string ones pass an empty string, except CurrentTestResult.
        public int CurrentStepNumber
        {
            get { return GetOption("currentStepNumber", 0); }

            set { SetOption("currentStepNumber", value, 0); }
        }

        public string CurrentStepDescription
        {
            get { return GetOption("currentStepDescription", ""); }

            set { SetOption("currentStepDescription", value, ""); }
        }

        public string CurrentStepTestCase
        {
            get { return GetOption("currentStepTestCase", ""); }

            set { SetOption("currentStepTestCase", value, ""); }
        }

        public string CurrentTestName
        {
            get { return GetOption("currentTestName", ""); }

            set { SetOption("currentTestName", value, ""); }
        }

        public string CurrentTestDescription
        {
            get { return GetOption("currentTestDescription", ""); }

            set { SetOption("currentTestDescription", value, ""); }
        }

        public int CurrentTestID
        {
            get { return GetOption("currentTestID", 0); }

            set { SetOption("currentTestID", value, 0); }
        }

        public string CurrentTestTestCase
        {
            get { return GetOption("currentTestTestCase", ""); }

            set { SetOption("currentTestTestCase", value, ""); }
        }

        public string PerformanceInfo
        {
            get { return GetOption("performanceInfo", ""); }

            set { SetOption("performanceInfo", value, ""); }
        }

        public string CurrentTestInfo
        {
            get { return GetOption("currentTestInfo", ""); }

            set { SetOption("currentTestInfo", value, ""); }
        }

        public string CurrentTestStepResult
        {
            get { return GetOption("currentTestStepResult", ""); }

            set { SetOption("currentTestStepResult", value, ""); }
        }

        public string TestRunInfo
        {
            get { return GetOption("testRunInfo", ""); }

            set { SetOption("testRunInfo", value, ""); }
        }

        public int StepCount
        {
            get { return GetOption("stepCount", 0); }

            set { SetOption("stepCount", value, 0); }
        }

        // The only text property with a non-empty default: with no stored value it passes "pass",
        // so a test reads as passing until another value is set.
        public string CurrentTestResult
        {
            get { return GetOption("currentTestResult", "pass"); }

            set { SetOption("currentTestResult", value, "pass"); }
        }

        #endregion


        #region OnPreRender

        // Runs before rendering. It maps the fixed relative folder, makes sure it exists,
        // registers each .js file in it with the page, and then calls the base pre-render. Any
        // exception in those steps is rethrown as a plain Exception, so the base pre-render is
        // then skipped.
        protected override void OnPreRender(EventArgs e)
        {
            //find location of the script directory
            string scriptDirectory = "SmartForms Tester\\Runtime Extension";

            string dir = this.Page.Server.MapPath(".");

            //load script files
            try
            {
                // Whether the folder exists is checked against the path from Server.MapPath. The
                // folder is created with the same mapped path, so both use one path base.
                string fullscriptDirectory = this.Page.Server.MapPath(scriptDirectory);
                //directory does not exist
                if (!Directory.Exists(fullscriptDirectory))
                {
                    System.IO.Directory.CreateDirectory(fullscriptDirectory);
                    // When the folder is missing, it is created empty, so no extension scripts
                    // are registered and the base pre-render below still runs.
                }

                // GetFiles lists only the top level of the folder, so scripts in subfolders are
                // not picked up. The order of the returned paths sets the registration order, and
                // the file system does not promise any particular order.
                string[] files = Directory.GetFiles(fullscriptDirectory);

                foreach (string file in files)
                {
                    // String.EndsWith here makes a case-sensitive culture comparison. For example,
                    // Grid.js is registered, but Grid.JS and Grid.js.bak are both skipped.
                    if (file.EndsWith(".js"))
                    {
                        // FileInfo is built only to take the bare file name out of the full mapped
                        // path.
                        FileInfo f = new FileInfo(file);

                        // The path is rebuilt from the unmapped folder name and the file name,
                        // with a backslash between them. For example, a mapped file ending in
                        // Runtime Extension\Grid.js gives SmartForms Tester\Runtime
                        // Extension\Grid.js.
                        string jsFilePath = string.Format("{0}\\{1}", scriptDirectory, f.Name);

                        // Each matching file is passed to the shared ControlUtils instance with
                        // three true flags and a null last argument, once per file in listing
                        // order.
                        SourceCode.Forms.Controls.Web.Shared.ControlUtils.Instance.RegisterJavaScript(this.Page, jsFilePath, true, true, true, null);
                    }
                }
            }
            catch (Exception ex)
            {
                // Covers failures from MapPath, CreateDirectory, GetFiles and registration alike.
                // The new exception keeps the original message text behind the fixed prefix, but
                // it is built from that message alone.
                throw new Exception(string.Format("Unable to load runtime extension files: {0}", ex.Message));
            }


            // The base pre-render runs after any extension scripts are registered.
            base.OnPreRender(e);
        }

        #endregion


        #region RenderContents

        // Writes one of three outputs: outside runtime a bare label; at runtime with RuntimePlayer
        // false the designer layout; at runtime with RuntimePlayer true only an iframe.
        // HtmlTextWriter queues each AddAttribute and AddStyleAttribute for the next
        // RenderBeginTag, and each RenderEndTag closes the most recently opened tag. Attribute
        // calls must therefore sit right before their tag, and begin and end calls must pair up in
        // order.
        protected override void RenderContents(HtmlTextWriter writer)
        {
            //render dummy UI when rendering in control library in builder
            if (State != ControlState.Runtime)
            {
                writer.AddStyleAttribute(HtmlTextWriterStyle.Height, "16px");
                // In the builder the control shows only this text and returns before any designer
                // or player markup is written.
                writer.Write("SmartForms Tester");
                return;
            }
            
            // The panel is created on every runtime render but is filled and rendered only in the
            // designer branch, where it hosts the form lookup field.
            PanelInternal panel = new PanelInternal();

            //outer-most div - always rendered
            writer.AddAttribute(HtmlTextWriterAttribute.Class, "smartforms-tester-control-outer-div");
            writer.AddStyleAttribute(HtmlTextWriterStyle.Width, "100%");
            // The outer height of 805px matches the height CreateChildControls sets on the control
            // itself at runtime, and it is 5px taller than the player iframe.
            writer.AddStyleAttribute(HtmlTextWriterStyle.Height, "805px");
            // Opened in both runtime layouts and closed by the last RenderEndTag of this method.
            writer.RenderBeginTag(HtmlTextWriterTag.Div);

            //this is a designed control
            if (!RuntimePlayer)
            {
                //outer designer div
                writer.AddAttribute(HtmlTextWriterAttribute.Class, "smartforms-tester-control");
                // Everything from here to the matching end tag after the status bar is
                // designer-only markup.
                writer.RenderBeginTag(HtmlTextWriterTag.Div);


                //actions menu toolbar
                writer.AddAttribute(HtmlTextWriterAttribute.Class, "smartforms-tester-control-menu-toolbar");
                writer.AddStyleAttribute(HtmlTextWriterStyle.Width, "100%");
                writer.AddStyleAttribute(HtmlTextWriterStyle.Height, "30px");
                // The menu toolbar stays open until after the save-as popup and the test-name
                // text, so both are written as children of the toolbar.
                writer.RenderBeginTag(HtmlTextWriterTag.Div);

                //new button
                writer.AddAttribute(HtmlTextWriterAttribute.Class, "smartforms-tester-control-menu-toolbar-new");
                writer.AddAttribute(HtmlTextWriterAttribute.Title, "Create a new test");
                writer.AddStyleAttribute(HtmlTextWriterStyle.Width, "16px");
                writer.AddStyleAttribute(HtmlTextWriterStyle.Height, "16px");
                // The new button is the only button in the designer layout written without the
                // disabled class. Like the save button, it has no type attribute and no inner
                // text.
                writer.RenderBeginTag(HtmlTextWriterTag.Button);
                writer.RenderEndTag();

                //save button
                writer.AddAttribute(HtmlTextWriterAttribute.Class, "smartforms-tester-control-menu-toolbar-save disabled");
                writer.AddAttribute(HtmlTextWriterAttribute.Title, "Save the current test");
                writer.AddStyleAttribute(HtmlTextWriterStyle.Width, "16px");
                writer.AddStyleAttribute(HtmlTextWriterStyle.Height, "16px");
                writer.RenderBeginTag(HtmlTextWriterTag.Button);
                writer.RenderEndTag();


                //'save as' popup - closed by default
                writer.AddAttribute(HtmlTextWriterAttribute.Class, "smartforms-tester-control-file-popup-content hidden");
                writer.AddStyleAttribute(HtmlTextWriterStyle.Width, "100%");
                writer.AddStyleAttribute(HtmlTextWriterStyle.Height, "100%");
                // The save-as popup holds the name, description and test-suite fields and starts
                // with the hidden class. The START and END marks pair this begin tag with its end
                // tag below.
                writer.RenderBeginTag(HtmlTextWriterTag.Div); //START

                //name popup label box
                writer.AddAttribute(HtmlTextWriterAttribute.Class, "smartforms-tester-control-file-popup-name-label");
                writer.RenderBeginTag(HtmlTextWriterTag.Label);
                writer.Write("Name:");
                writer.RenderEndTag();

                //name popup input box
                writer.AddAttribute(HtmlTextWriterAttribute.Class, "smartforms-tester-control-file-popup-name-input");
                writer.AddAttribute(HtmlTextWriterAttribute.Type, "text");
                // The name and description fields are written as empty divs and the test-suite
                // field as an empty select, so the server supplies no values or options for them.
                writer.RenderBeginTag(HtmlTextWriterTag.Div);
                writer.RenderEndTag();

                //description popup label box
                writer.AddAttribute(HtmlTextWriterAttribute.Class, "smartforms-tester-control-file-popup-description-label");
                writer.RenderBeginTag(HtmlTextWriterTag.Label);
                writer.Write("Description:");
                writer.RenderEndTag();

                //description popup text box
                writer.AddAttribute(HtmlTextWriterAttribute.Class, "smartforms-tester-control-file-popup-description-input");
                writer.RenderBeginTag(HtmlTextWriterTag.Div);
                writer.RenderEndTag();

                //test suite popup label box
                writer.AddAttribute(HtmlTextWriterAttribute.Class, "smartforms-tester-control-file-popup-test-suite-label");
                writer.RenderBeginTag(HtmlTextWriterTag.Label);
                writer.Write("Test Suite:");
                writer.RenderEndTag();

                //test suite popup input box - render select tag
                writer.AddAttribute(HtmlTextWriterAttribute.Class, "smartforms-tester-control-file-popup-test-suite-input");
                writer.RenderBeginTag(HtmlTextWriterTag.Select);
                writer.RenderEndTag();

                writer.RenderEndTag(); //END


                //test name on menu bar
                writer.AddAttribute(HtmlTextWriterAttribute.Class, "smartforms-tester-control-menu-toolbar-text flex");
                // The test-name area holds three spans: an empty name, a divider that starts
                // hidden, and the fixed title text.
                writer.RenderBeginTag(HtmlTextWriterTag.Div);
                writer.AddAttribute(HtmlTextWriterAttribute.Class, "smartforms-tester-control-menu-toolbar-text-label-test-name");
                writer.RenderBeginTag(HtmlTextWriterTag.Span);
                // Writes an empty string, so the name span starts with no text.
                writer.Write("");
                writer.RenderEndTag();

                writer.AddAttribute(HtmlTextWriterAttribute.Class, "smartforms-tester-control-menu-toolbar-text-label-divider hidden");
                writer.RenderBeginTag(HtmlTextWriterTag.Span);
                writer.Write(" | ");
                writer.RenderEndTag();

                writer.AddAttribute(HtmlTextWriterAttribute.Class, "smartforms-tester-control-menu-toolbar-text-label");
                writer.RenderBeginTag(HtmlTextWriterTag.Span);
                writer.Write("SmartForms Tester");
                writer.RenderEndTag();

                writer.RenderEndTag();


                // Closes the menu toolbar, so the iframe section that follows is a sibling of the
                // toolbar, not a child.
                writer.RenderEndTag();


                //iframe with dialogs for selecting form and actions
                writer.AddAttribute(HtmlTextWriterAttribute.Class, "smartforms-tester-control-iframe-div");
                writer.RenderBeginTag(HtmlTextWriterTag.Div);

                writer.AddAttribute(HtmlTextWriterAttribute.Class, "smartforms-tester-control-iframe");
                writer.AddStyleAttribute(HtmlTextWriterStyle.Width, "100%");
                writer.AddStyleAttribute(HtmlTextWriterStyle.Height, "450px");
                // The designer iframe is 450px tall, against 800px for the player iframe in the
                // other branch. Both carry the same classes, so one selector matches either.
                writer.RenderBeginTag(HtmlTextWriterTag.Iframe);
                writer.RenderEndTag();

                writer.RenderEndTag();


                //smartform selection ui
                FormField FormLookupField = new FormField() { ID = "SFTester_FormLookupField", Disabled = false, Text = "SmartForm" };
                // The field, lookup and button ids are literal strings, not built from this
                // control's own id, so every instance of the control writes the same ids.
                LookupBox FormLookupBox = new LookupBox() { ID = "SFTester_FormLookup", ButtonID = "SFTester_FormLookupButton", Display = true, Watermark = "Select a SmartForm" };
                FormLookupBox.CssClass = "smartforms-tester-control-form-lookup";
                FormLookupField.Controls.Add(FormLookupBox);
                panel.Controls.Add(FormLookupField);

                // The panel writes its field and lookup at this point in the stream, which places
                // them between the iframe section and the action toolbar.
                panel.RenderControl(writer);


                //action creation/management toolbar
                writer.AddAttribute(HtmlTextWriterAttribute.Class, "smartforms-tester-control-action-toolbar");
                writer.AddStyleAttribute(HtmlTextWriterStyle.Width, "100%");
                writer.AddStyleAttribute(HtmlTextWriterStyle.Height, "30px");
                // The action toolbar holds twelve buttons. Each has type=button, a fixed pixel
                // size, a title, a text span, and the disabled class from the start.
                writer.RenderBeginTag(HtmlTextWriterTag.Div);

                //add button
                writer.AddAttribute(HtmlTextWriterAttribute.Class, "smartforms-tester-control-action-toolbar-add disabled");
                writer.AddStyleAttribute(HtmlTextWriterStyle.Width, "50px");
                writer.AddStyleAttribute(HtmlTextWriterStyle.Height, "21px");
                writer.AddAttribute(HtmlTextWriterAttribute.Title, "Add a new action row");
                writer.AddAttribute(HtmlTextWriterAttribute.Type, "button");
                // The attributes queued above apply to this button tag, while the class added next
                // applies to the inner span, not to the button.
                writer.RenderBeginTag(HtmlTextWriterTag.Button);
                writer.AddAttribute(HtmlTextWriterAttribute.Class, "smartforms-tester-control-action-toolbar-add-text smartforms-tester-button-text");
                writer.RenderBeginTag(HtmlTextWriterTag.Span);
                writer.Write("Add");
                writer.RenderEndTag();
                writer.RenderEndTag();

                //delete button
                writer.AddAttribute(HtmlTextWriterAttribute.Class, "smartforms-tester-control-action-toolbar-remove disabled");
                writer.AddStyleAttribute(HtmlTextWriterStyle.Width, "60px");
                writer.AddStyleAttribute(HtmlTextWriterStyle.Height, "21px");
                writer.AddAttribute(HtmlTextWriterAttribute.Title, "Delete selected action row(s)");
                writer.AddAttribute(HtmlTextWriterAttribute.Type, "button");
                writer.RenderBeginTag(HtmlTextWriterTag.Button);
                writer.AddAttribute(HtmlTextWriterAttribute.Class, "smartforms-tester-control-action-toolbar-remove-text smartforms-tester-button-text");
                writer.RenderBeginTag(HtmlTextWriterTag.Span);
                writer.Write("Delete");
                writer.RenderEndTag();
                writer.RenderEndTag();

                //move up button
                writer.AddAttribute(HtmlTextWriterAttribute.Class, "smartforms-tester-control-action-toolbar-move-up disabled");
                writer.AddStyleAttribute(HtmlTextWriterStyle.Width, "85px");
                writer.AddStyleAttribute(HtmlTextWriterStyle.Height, "21px");
                writer.AddAttribute(HtmlTextWriterAttribute.Title, "Move all selected rows up");
                writer.AddAttribute(HtmlTextWriterAttribute.Type, "button");
                writer.RenderBeginTag(HtmlTextWriterTag.Button);
                writer.AddAttribute(HtmlTextWriterAttribute.Class, "smartforms-tester-control-action-toolbar-move-up-text smartforms-tester-button-text");
                writer.RenderBeginTag(HtmlTextWriterTag.Span);
                writer.Write("Move Up");
                writer.RenderEndTag();
                writer.RenderEndTag();

                //move down button
                writer.AddAttribute(HtmlTextWriterAttribute.Class, "smartforms-tester-control-action-toolbar-move-down disabled");
                writer.AddStyleAttribute(HtmlTextWriterStyle.Width, "100px");
                writer.AddStyleAttribute(HtmlTextWriterStyle.Height, "21px");
                writer.AddAttribute(HtmlTextWriterAttribute.Title, "Move all selected rows down");
                writer.AddAttribute(HtmlTextWriterAttribute.Type, "button");
                writer.RenderBeginTag(HtmlTextWriterTag.Button);
                writer.AddAttribute(HtmlTextWriterAttribute.Class, "smartforms-tester-control-action-toolbar-move-down-text smartforms-tester-button-text");
                writer.RenderBeginTag(HtmlTextWriterTag.Span);
                writer.Write("Move Down");
                writer.RenderEndTag();
                writer.RenderEndTag();

                //run button
                writer.AddAttribute(HtmlTextWriterAttribute.Class, "smartforms-tester-control-action-toolbar-run disabled");
                writer.AddStyleAttribute(HtmlTextWriterStyle.Width, "75px");
                writer.AddStyleAttribute(HtmlTextWriterStyle.Height, "21px");
                writer.AddAttribute(HtmlTextWriterAttribute.Title, "Run all actions");
                writer.AddAttribute(HtmlTextWriterAttribute.Type, "button");
                writer.RenderBeginTag(HtmlTextWriterTag.Button);
                writer.AddAttribute(HtmlTextWriterAttribute.Class, "smartforms-tester-control-action-toolbar-run-text smartforms-tester-button-text");
                writer.RenderBeginTag(HtmlTextWriterTag.Span);
                writer.Write("Run All");
                writer.RenderEndTag();
                writer.RenderEndTag();

                //pause button - hidden by default
                writer.AddAttribute(HtmlTextWriterAttribute.Class, "smartforms-tester-control-action-toolbar-pause disabled hidden");
                // Pause is the only action button that also starts hidden. It shares its 69px
                // width with the stop button written next.
                writer.AddStyleAttribute(HtmlTextWriterStyle.Width, "69px");
                writer.AddStyleAttribute(HtmlTextWriterStyle.Height, "21px");
                writer.AddAttribute(HtmlTextWriterAttribute.Title, "Pause execution");
                writer.AddAttribute(HtmlTextWriterAttribute.Type, "button");
                writer.RenderBeginTag(HtmlTextWriterTag.Button);
                writer.AddAttribute(HtmlTextWriterAttribute.Class, "smartforms-tester-control-action-toolbar-pause-text smartforms-tester-button-text");
                writer.RenderBeginTag(HtmlTextWriterTag.Span);
                writer.Write("Pause");
                writer.RenderEndTag();
                writer.RenderEndTag();

                //stop button
                writer.AddAttribute(HtmlTextWriterAttribute.Class, "smartforms-tester-control-action-toolbar-stop disabled");
                writer.AddStyleAttribute(HtmlTextWriterStyle.Width, "69px");
                writer.AddStyleAttribute(HtmlTextWriterStyle.Height, "21px");
                writer.AddAttribute(HtmlTextWriterAttribute.Title, "Stop execution");
                writer.AddAttribute(HtmlTextWriterAttribute.Type, "button");
                writer.RenderBeginTag(HtmlTextWriterTag.Button);
                writer.AddAttribute(HtmlTextWriterAttribute.Class, "smartforms-tester-control-action-toolbar-stop-text smartforms-tester-button-text");
                writer.RenderBeginTag(HtmlTextWriterTag.Span);
                writer.Write("Stop");
                writer.RenderEndTag();
                writer.RenderEndTag();

                //next button
                writer.AddAttribute(HtmlTextWriterAttribute.Class, "smartforms-tester-control-action-toolbar-next disabled");
                writer.AddStyleAttribute(HtmlTextWriterStyle.Width, "95px");
                writer.AddStyleAttribute(HtmlTextWriterStyle.Height, "21px");
                writer.AddAttribute(HtmlTextWriterAttribute.Title, "Execute next step");
                writer.AddAttribute(HtmlTextWriterAttribute.Type, "button");
                writer.RenderBeginTag(HtmlTextWriterTag.Button);
                writer.AddAttribute(HtmlTextWriterAttribute.Class, "smartforms-tester-control-action-toolbar-next-text smartforms-tester-button-text");
                writer.RenderBeginTag(HtmlTextWriterTag.Span);
                writer.Write("Next Step");
                writer.RenderEndTag();
                writer.RenderEndTag();

                //watch button
                writer.AddAttribute(HtmlTextWriterAttribute.Class, "smartforms-tester-control-action-toolbar-watch disabled");
                writer.AddStyleAttribute(HtmlTextWriterStyle.Width, "80px");
                writer.AddStyleAttribute(HtmlTextWriterStyle.Height, "21px");
                writer.AddAttribute(HtmlTextWriterAttribute.Title, "View Inspect window");
                writer.AddAttribute(HtmlTextWriterAttribute.Type, "button");
                writer.RenderBeginTag(HtmlTextWriterTag.Button);
                writer.AddAttribute(HtmlTextWriterAttribute.Class, "smartforms-tester-control-action-toolbar-watch-text smartforms-tester-button-text");
                writer.RenderBeginTag(HtmlTextWriterTag.Span);
                writer.Write("Inspect");
                writer.RenderEndTag();
                writer.RenderEndTag();

                //reset button
                writer.AddAttribute(HtmlTextWriterAttribute.Class, "smartforms-tester-control-action-toolbar-reset disabled");
                writer.AddStyleAttribute(HtmlTextWriterStyle.Width, "60px");
                writer.AddStyleAttribute(HtmlTextWriterStyle.Height, "21px");
                writer.AddAttribute(HtmlTextWriterAttribute.Title, "Reset the test");
                writer.AddAttribute(HtmlTextWriterAttribute.Type, "button");
                writer.RenderBeginTag(HtmlTextWriterTag.Button);
                writer.AddAttribute(HtmlTextWriterAttribute.Class, "smartforms-tester-control-action-toolbar-reset-text smartforms-tester-button-text");
                writer.RenderBeginTag(HtmlTextWriterTag.Span);
                writer.Write("Reset");
                writer.RenderEndTag();
                writer.RenderEndTag();

                //report button
                writer.AddAttribute(HtmlTextWriterAttribute.Class, "smartforms-tester-control-action-report disabled");
                writer.AddStyleAttribute(HtmlTextWriterStyle.Width, "68px");
                writer.AddStyleAttribute(HtmlTextWriterStyle.Height, "21px");
                writer.AddAttribute(HtmlTextWriterAttribute.Title, "View the report for the last successful run");
                writer.AddAttribute(HtmlTextWriterAttribute.Type, "button");
                writer.RenderBeginTag(HtmlTextWriterTag.Button);
                writer.AddAttribute(HtmlTextWriterAttribute.Class, "smartforms-tester-control-action-toolbar-report-text smartforms-tester-button-text");
                writer.RenderBeginTag(HtmlTextWriterTag.Span);
                writer.Write("Report");
                writer.RenderEndTag();
                writer.RenderEndTag();

                //settings button
                writer.AddAttribute(HtmlTextWriterAttribute.Class, "smartforms-tester-control-action-toolbar-settings disabled");
                writer.AddStyleAttribute(HtmlTextWriterStyle.Width, "68px");
                writer.AddStyleAttribute(HtmlTextWriterStyle.Height, "21px");
                writer.AddAttribute(HtmlTextWriterAttribute.Title, "Configure settings for this test");
                writer.AddAttribute(HtmlTextWriterAttribute.Type, "button");
                writer.RenderBeginTag(HtmlTextWriterTag.Button);
                writer.AddAttribute(HtmlTextWriterAttribute.Class, "smartforms-tester-control-action-toolbar-settings-text smartforms-tester-button-text");
                writer.RenderBeginTag(HtmlTextWriterTag.Span);
                writer.Write("Settings");
                writer.RenderEndTag();
                writer.RenderEndTag();

                // Closes the action toolbar after its last button.
                writer.RenderEndTag();


                //'testcase' popup - closed by default
                writer.AddAttribute(HtmlTextWriterAttribute.Class, "smartforms-tester-control-testcase-popup-content hidden");
                // The test-case and parameter popups are empty hidden divs. They are the only
                // elements in this method that get an id written directly by the writer.
                writer.AddAttribute(HtmlTextWriterAttribute.Id, "Test_Settings_TestCase");
                writer.RenderBeginTag(HtmlTextWriterTag.Div);
                writer.RenderEndTag();
                //'parameter' popup - closed by default
                writer.AddAttribute(HtmlTextWriterAttribute.Class, "smartforms-tester-control-parameter-popup-content hidden");
                writer.AddAttribute(HtmlTextWriterAttribute.Id, "Test_Settings_Parameters");
                writer.RenderBeginTag(HtmlTextWriterTag.Div);
                writer.RenderEndTag();

                //row grid - always displayed
                writer.AddAttribute(HtmlTextWriterAttribute.Class, "smartforms-tester-control-row-grid");
                // The row grid is written as an empty div; the server puts no rows in it.
                writer.RenderBeginTag(HtmlTextWriterTag.Div);
                writer.RenderEndTag();


                //status bar - always displayed
                writer.AddAttribute(HtmlTextWriterAttribute.Class, "smartforms-tester-control-status-bar");
                writer.AddStyleAttribute(HtmlTextWriterStyle.Width, "100%");
                writer.AddStyleAttribute(HtmlTextWriterStyle.Height, "30px");
                // The status bar holds one text div with two empty spans, an icon and a label.
                writer.RenderBeginTag(HtmlTextWriterTag.Div);

                //status label
                writer.AddAttribute(HtmlTextWriterAttribute.Class, "smartforms-tester-control-status-bar-text");
                writer.RenderBeginTag(HtmlTextWriterTag.Div);

                writer.AddAttribute(HtmlTextWriterAttribute.Class, "smartforms-tester-control-status-bar-text-icon");
                writer.RenderBeginTag(HtmlTextWriterTag.Span);
                writer.RenderEndTag();

                writer.AddAttribute(HtmlTextWriterAttribute.Class, "smartforms-tester-control-status-bar-text-label");
                writer.RenderBeginTag(HtmlTextWriterTag.Span);
                writer.RenderEndTag();

                writer.RenderEndTag();


                // Closes the status bar; the end tag after it closes the designer div opened at
                // the top of this branch.
                writer.RenderEndTag();

                //end of designer div
                writer.RenderEndTag();
            }
            //this is the runtime player
            else
            {
                //iframe only
                writer.AddAttribute(HtmlTextWriterAttribute.Class, "smartforms-tester-control-iframe-div");
                // The player branch writes only the iframe wrapper, with no toolbars, lookup,
                // popups or status bar.
                writer.RenderBeginTag(HtmlTextWriterTag.Div);

                writer.AddAttribute(HtmlTextWriterAttribute.Class, "smartforms-tester-control-iframe");
                writer.AddStyleAttribute(HtmlTextWriterStyle.Width, "100%");
                // At 800px the player iframe fits inside the 805px outer div.
                writer.AddStyleAttribute(HtmlTextWriterStyle.Height, "800px");
                writer.RenderBeginTag(HtmlTextWriterTag.Iframe);
                writer.RenderEndTag();

                writer.RenderEndTag();
            }

            //end of outer-most div
            writer.RenderEndTag();
        }

        #endregion


        #region Create Child Controls

        /// <summary>
        /// Encrypts the SmartObject method names before the control is rendered.
        /// </summary>
        protected override void CreateChildControls()
        {
            // At runtime the control's own width and height are set to match the outer div written
            // by RenderContents; in the builder they are left alone.
            if (State == ControlState.Runtime)
            {
                Attributes.CssStyle.Add(HtmlTextWriterStyle.Width, "100%");
                Attributes.CssStyle.Add(HtmlTextWriterStyle.Height, "805px");
            }

            //this is needed so data will post back into the control option on save
            TestManagement = Encrypt(TestManagement);

            // The base call comes after the option has been read, passed through Encrypt and
            // written back, so base processing sees the rewritten value. When Encrypt changes
            // nothing, the same string is stored again.
            base.CreateChildControls();
        }

        /// <summary>
        /// Encrypts the SmartObject method names.
        /// </summary>
        /// <param name="xml">the test management configuration xml</param>
        private string Encrypt(string xml)
        {
            // Starts from the input, so when the ControlHelper flag is off, or the XML is null or
            // empty, the input is returned unchanged; a null input returns null.
            string encryptedMethodNameXml = xml;

            if (ControlHelper.ObfuscateMethodNames && !string.IsNullOrEmpty(xml))
            {
                // Parsing happens only on this path, so the content of the XML matters only when
                // the flag is on and the text is non-empty.
                XmlDocument controlLocationXml = XmlHelper.CreateXmlDocument(xml);
                // The path is relative to the document node, so it matches Method elements only
                // when the root element is named Methods. With any other root no nodes match and
                // the loop does nothing.
                XmlNodeList methodNodes = controlLocationXml.SelectNodes(@"Methods/Method");

                foreach (XmlNode method in methodNodes)
                {
                    // Each Method needs a Name child and a SmartObject/Name path. If either is
                    // missing, SelectSingleNode returns null and the next member access throws a
                    // NullReferenceException.
                    XmlNode nameNode = method.SelectSingleNode(@"Name");
                    string smartObjectNameText = method.SelectSingleNode(@"SmartObject/Name").InnerText;
                    // The method name is replaced in place and paired with its SmartObject name.
                    // For example, for a Method whose Name is Load under a SmartObject named
                    // Customer, the helper receives Load and Customer, and its result becomes the
                    // new Name text.
                    nameNode.InnerText = ControlHelper.EncryptSmartObjectMethodName(nameNode.InnerText, smartObjectNameText);
                }
                // The whole document is serialised again, so the returned string can differ from
                // the input in formatting even when no Method node matched.
                encryptedMethodNameXml = controlLocationXml.OuterXml;
            }
            return encryptedMethodNameXml;
        }

        #endregion
    }
}
