/*
 * Builds a report header control: a title bar, then a row of clickable fields for workflows, date
 * range, status, users, activity and displayed value. Each setting is a string-keyed option read
 * through GetOption with a default and written through SetOption. CreateChildControls reads these
 * options and picks one of three layouts from ControlState: Runtime, Design, or any other state,
 * which is handled as a preview. It calls addPropertyField, which builds every field through
 * CreateHeaderModule, and, outside Runtime, constructSubHeaderText, which lists the titles of the
 * displayed fields in the same fixed order.
 */
using System;
using System.Linq;
using System.Web.UI;
using SourceCode.Forms.Controls.Web;
using SourceCode.Forms.Controls.Web.SDK.Attributes;
using SourceCode.Forms.Controls.Web.Shared;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using System.Web;
using SourceCode.Forms.Controls.Web.ControlPack.Common;
using SourceCode.Forms.Controls.Web.ControlPack.Reporting.Date_Range;
using SourceCode.Forms.Web.Controls;
using SourceCode.Forms.Controls.Web.ControlPack.Common.Properties;

namespace SourceCode.Forms.Controls.Web.ControlPack.Reporting.ReportHeader
{
    // Each attribute names an embedded resource that ships with the control: its type definition,
    // the client scripts for the header and its config pickers, the date range script and styles,
    // a shared resource set and the header style sheets.
    [ControlTypeDefinition("SourceCode.Forms.Controls.Web.ControlPack.Reporting.ReportHeader.Register.xml")]
    [ClientScript("SourceCode.Forms.Controls.Web.ControlPack.Reporting.ReportHeader.Resources.JS.ReportHeader.js")]
    [ClientScript("SourceCode.Forms.Controls.Web.ControlPack.Reporting.UtilityTemplates.JS.ProcessesComplexConfig.js")]
    [ClientScript("SourceCode.Forms.Controls.Web.ControlPack.Reporting.UtilityTemplates.JS.StatusPropertyConfig.js")]
    [ClientScript("SourceCode.Forms.Controls.Web.ControlPack.Reporting.UtilityTemplates.JS.UsersComplexConfig.js")]
    [ClientScript("SourceCode.Forms.Controls.Web.ControlPack.Reporting.UtilityTemplates.JS.WorkflowActivityComplexConfig.js")]
    [ClientScript("SourceCode.Forms.Controls.Web.ControlPack.Reporting.UtilityTemplates.JS.DateRangeConfig.js")]
    [ClientScript("SourceCode.Forms.Controls.Web.ControlPack.Common.Resources.JS.DateRange.js")]
    [ClientCss("SourceCode.Forms.Controls.Web.ControlPack.Reporting.CommonResources.DateRange.css")]
    [ClientCss("SourceCode.Forms.Controls.Web.ControlPack.Reporting.CommonResources.ReportingCombined_Images.css")]
    [ClientResources("SourceCode.Forms.Controls.Web.ControlPack.Reporting.Properties.ReportingCommon")]
    [ClientCss("SourceCode.Forms.Controls.Web.ControlPack.Reporting.ReportHeader.Resources.Style.ReportHeader.ControlPack.css")]
    [ClientCss("SourceCode.Forms.Controls.Web.ControlPack.Reporting.CommonResources.ReportingComplex.ControlPack.css")]

    internal class ReportHeader : ControlPackBase
    {
        /// <summary>Specifies the Header Text</summary>
        /// <value>Text to Display, HTML Format</value>
        public string Text
        {
            // The text is placed unencoded as the inner markup of the textlabel div in
            // CreateChildControls, so any HTML in it is rendered.
            get { return GetOption<string>("text", ""); }
            set { SetOption<string>("text", value, ""); }
        }

        /// <summary>Specifies the Height</summary>
        /// <value>Number and Type</value>
        public override string Height
        {
            // The pattern passed to UnitHelper matches whole numbers from 0 to 32767. The
            // alternatives split that range into pieces: 32760-32767, 32700-32759, 32000-32699,
            // 30000-31999, 10000-29999, 1-9999, and 0-9. The value returned is put into the inline
            // style height in Runtime and Design.
            get { return UnitHelper(GetOption<string>("height", "200px"), "200px", false, "3276[0-7]|327[0-5][0-9]|32[0-6][0-9]{2}|3[0-1][0-9]{3}|[1-2][0-9]{4}|[1-9][0-9]{0,3}|[0-9]"); }
            set { SetOption<string>("height", value, "200px"); }
        }
 
        /// <summary>Specifies the Chart Type</summary>
        /// <value>String Value Representing Chart Type</value>
        public string ChartType
        {
            get { return GetOption<string>("ChartType", "None"); }
            set { SetOption<string>("ChartType", value, "None"); }
        }

         /// <summary>Specifies is chart type should be displayed </summary>
        /// <value>True/False</value>
        public bool DisplayChartType
        {
            get { return GetOption<bool>("DisplayChartType", true); }
            set { SetOption<bool>("DisplayChartType", value, true); }
        }

         /// <summary>Specifies is chart type should be editable </summary>
        /// <value>True/False</value>
        public bool EditChartType
        {
            get { return GetOption<bool>("EditChartType", true); }
            set { SetOption<bool>("EditChartType", value, true); }
        }

        /// <summary>Specifies the Range token</summary>
        /// <value>String Value Representing Range label</value>
        public string RangeToken
        {
            // CreateChildControls passes this token to the DateRange helper and shows the helper's
            // pretty text in the Range field, not the raw token. With no stored option the token
            // is last_90_days.
            get { return GetOption<string>("RangeToken", "last_90_days"); }
            set { SetOption<string>("RangeToken", value, "last_90_days"); }
        }

        /// <summary>Specifies Preset Range Type</summary>
        /// <value>String</value>
        public string RangeType
        {
            get { return GetOption<string>("RangeType", String.Empty); }
            set { SetOption<string>("RangeType", value, String.Empty); }
        }
        
         /// <summary>Display the RangeToken value</summary>
        /// <value>True/False</value>
        public bool DisplayRange
        {
            get { return GetOption<bool>("DisplayRange", true); }
            set { SetOption<bool>("DisplayRange", value, true); }
        }

        /// <summary>Allow Editing the RangeToken value</summary>
        /// <value>True/False</value>
        public bool EditRange
        {
            get { return GetOption<bool>("EditRange", true); }
            set { SetOption<bool>("EditRange", value, true); }
        }       

        /// <summary>Specifies the Process Full Name, which is passed to view sections that make use of it</summary>
        /// <value>String</value>
        public string FullProcName
        {
            get { return GetOption<string>("FullProcName", ""); }
            set { SetOption<string>("FullProcName", value,  ""); }
        }

        /// <summary>Specifies the Activity Name</summary>
        /// <value>String</value>
        public string ActivityName
        {
            // The Activity field shows this value unchanged, because its CreateHeaderModule call
            // leaves checkInitial false. The default "(None)" is therefore what an unset header
            // displays.
            get { return GetOption<string>("ActivityName", "(None)"); }
            set { SetOption<string>("ActivityName", value, "(None)" ); }
        }

        /// <summary>Specifies the Activity System Name</summary>
        /// <value>String</value>
        public string ActivitySystemName
        {
            get { return GetOption<string>("ActivitySystemName", "(None)"); }
            set { SetOption<string>("ActivitySystemName", value, "(None)"); }
        }

        /// <summary>Display the ActivityName value</summary>
        /// <value>True/False</value>
        public bool DisplayActivityName
        {
            get { return GetOption<bool>("DisplayActivityName", true); }
            set { SetOption<bool>("DisplayActivityName", value, true); }
        }

        /// <summary>Allow Editing the ActivityName value</summary>
        /// <value>True/False</value>
        public bool EditActivityName
        {
            get { return GetOption<bool>("EditActivityName", true); }
            set { SetOption<bool>("EditActivityName", value, true); }
        }

        /// <summary>Specifies the Process Full Name of the activity</summary>
        /// <value>String</value>
        public string FullProcNameActivity
        {
            get { return GetOption<string>("FullProcNameActivity", ""); }
            set { SetOption<string>("FullProcNameActivity", value, ""); }
        }

        /// <summary>Display the FullProcName value</summary>
        /// <value>True/False</value>
        public bool DisplayFullProcName
        {
            get { return GetOption<bool>("DisplayFullProcName", true); }
            set { SetOption<bool>("DisplayFullProcName", value, true); }
        }

        /// <summary>Specifies the HTML Formatted Process Full Name</summary>
        /// <value>HTML String</value>
        public string FullProcNameHTML
        {
            get { return GetOption<string>("FullProcNameHTML", string.Empty); }
            set { SetOption<string>("FullProcNameHTML", value, "test"); }
        }

        /// <summary>Specifies the Process Full Name visible, which is displayed in the Header</summary>
        /// <value>String</value>
        public string FullProcNameDisp
        {
            // This is the value shown in the Workflows field. That call sets checkInitial, so only
            // the exact text "(All)" is shown as is, and any other value is shown as "(Custom)".
            // The getter's default "(All)" makes an unset header read "(All)".
            get { return GetOption<string>("FullProcNameDisp", "(All)"); }
            set { SetOption<string>("FullProcNameDisp", value, ""); }
        }

        /// <summary>Display the FullProcNameDisp value</summary>
        /// <value>True/False</value>
        public bool DisplayFullProcNameDisp
        {
            get { return GetOption<bool>("DisplayFullProcNameDisp", true); }
            set { SetOption<bool>("DisplayFullProcNameDisp", value, true); }
        }

        /// <summary>Allow Editing the FullProcNameDisp value</summary>
        /// <value>True/False</value>
        public bool EditFullProcNameDisp
        {
            get { return GetOption<bool>("EditFullProcNameDisp", true); }
            set { SetOption<bool>("EditFullProcNameDisp", value, true); }
        }

        /// <summary>Allow Editing the FullProcName value</summary>
        /// <value>True/False</value>
        public bool EditFullProcName
        {
            get { return GetOption<bool>("EditFullProcName", true); }
            set { SetOption<bool>("EditFullProcName", value, true); }
        }

        /// <summary>Specifies if we should display the grid lines</summary>
        /// <value>True/False</value>
        public bool GridLines
        {
            get { return GetOption<bool>("GridLines", false); }
            set { SetOption<bool>("GridLines", value, false); }
        }

        /// <summary>Display the GridLines</summary>
        /// <value>True/False</value>
        public bool DisplayGridLines
        {
            get { return GetOption<bool>("DisplayGridLines", true); }
            set { SetOption<bool>("DisplayGridLines", value, true); }
        }

        /// <summary>Allow Editing of GridLines</summary>
        /// <value>True/False</value>
        public bool EditGridLines
        {
            get { return GetOption<bool>("EditGridLines", true); }
            set { SetOption<bool>("EditGridLines", value, true); }
        }

        /// <summary>Specifies the LabelsOrientation of the chart.</summary>
        /// <value>Int value</value>
        public int LabelsOrientation
        {
            get { return GetOption<int>("LabelsOrientation", -1); }
            set { SetOption<int>("LabelsOrientation", value, -1); }
        }

        /// <summary>Display the LabelsOrientation</summary>
        /// <value>True/False</value>
        public bool DisplayLabelsOrientation
        {
            get { return GetOption<bool>("DisplayLabelsOrientation", true); }
            set { SetOption<bool>("DisplayLabelsOrientation", value, true); }
        }

        /// <summary>Allow Editing of the LabelsOrientation</summary>
        /// <value>True/False</value>
        public bool EditLabelsOrientation
        {
            get { return GetOption<bool>("EditLabelsOrientation", true); }
            set { SetOption<bool>("EditLabelsOrientation", value, true); }
        }

        /// <summary>Specifies the page size used for the query</summary>
        /// <value>Number, of the size of the paging arg</value>
        public int PagingNumber
        {
            get { return GetOption<int>("PagingNumber", 10); }
            set { SetOption<int>("PagingNumber", value, 10); }
        }

        /// <summary>Display the PagingNumber</summary>
        /// <value>True/False</value>
        public bool DisplayPagingNumber
        {
            get { return GetOption<bool>("DisplayPagingNumber", true); }
            set { SetOption<bool>("DisplayPagingNumber", value, true); }
        }

        /// <summary>Allow Editing of PagingNumber</summary>
        /// <value>True/False</value>
        public bool EditPagingNumber
        {
            get { return GetOption<bool>("EditPagingNumber", true); }
            set { SetOption<bool>("EditPagingNumber", value, true); }
        }

        /// <summary>Specifies the ProcCount</summary>
        /// <value>Number</value>
        public int ProcCount
        {
            get { return GetOption<int>("ProcCount", 0); }
            set { SetOption<int>("ProcCount", value, 0); }
        }

        /// <summary>Display the ProcCount</summary>
        /// <value>True/False</value>
        public bool DisplayProcCount
        {
            get { return GetOption<bool>("DisplayProcCount", true); }
            set { SetOption<bool>("DisplayProcCount", value, true); }
        }

        /// <summary>Allow Editing of ProcCount</summary>
        /// <value>True/False</value>
        public bool EditProcCount
        {
            get { return GetOption<bool>("EditProcCount", true); }
            set { SetOption<bool>("EditProcCount", value, true); }
        }

        /// <summary>Specifies the current value of the status property</summary>
        /// <value>String</value>
        public string Status
        {
            // The Status field compares this value with "(All)" in CreateHeaderModule. Any other
            // status text, for example "Running", is displayed as "(Custom)", while the full value
            // is still held in this option.
            get { return GetOption<string>("Status", "(All)"); }
            set { SetOption<string>("Status", value, "(All)"); }
        }

        /// <summary>Display the Status</summary>
        /// <value>True/False</value>
        public bool DisplayStatus
        {
            get { return GetOption<bool>("DisplayStatus", true); }
            set { SetOption<bool>("DisplayStatus", value, true); }
        }

        /// <summary>Allow Editing of Status</summary>
        /// <value>True/False</value>
        public bool EditStatus
        {
            get { return GetOption<bool>("EditStatus", true); }
            set { SetOption<bool>("EditStatus", value, true); }
        }

        /// <summary>Specifies if we should display a user select effect</summary>
        /// <value>String</value>
        public string SelectEffect
        {
            get { return GetOption<string>("SelectEffect", ""); }
            set { SetOption<string>("SelectEffect", value, ""); }
        }

        /// <summary>Display the SelectEffect</summary>
        /// <value>True/False</value>
        public bool DisplaySelectEffect
        {
            get { return GetOption<bool>("DisplaySelectEffect", true); }
            set { SetOption<bool>("DisplaySelectEffect", value, true); }
        }

        /// <summary>Allow Editing of SelectEffect</summary>
        /// <value>True/False</value>
        public bool EditSelectEffect
        {
            get { return GetOption<bool>("EditSelectEffect", true); }
            set { SetOption<bool>("EditSelectEffect", value, true); }
        }

        /// <summary>Specifies if we should use transitions</summary>
        /// <value>True/False</value>
        public bool Transitions
        {
            get { return GetOption<bool>("Transitions", true); }
            set { SetOption<bool>("Transitions", value, true); }
        }

        /// <summary>Display the Transitions</summary>
        /// <value>True/False</value>
        public bool DisplayTransitions
        {
            get { return GetOption<bool>("DisplayTransitions", true); }
            set { SetOption<bool>("DisplayTransitions", value, true); }
        }

        /// <summary>Allow Editing of Transitions</summary>
        /// <value>True/False</value>
        public bool EditTransitions
        {
            get { return GetOption<bool>("EditTransitions", true); }
            set { SetOption<bool>("EditTransitions", value, true); }
        }

        /// <summary>Specifies if paging should be used </summary>
        /// <value>True/False</value>
        public bool UsePaging
        {
            get { return GetOption<bool>("UsePaging", true); }
            set { SetOption<bool>("UsePaging", value, true); }
        }

        /// <summary>Display the UsePaging property</summary>
        /// <value>True/False</value>
        public bool DisplayUsePaging
        {
            get { return GetOption<bool>("DisplayUsePaging", true); }
            set { SetOption<bool>("DisplayUsePaging", value, true); }
        }

        /// <summary>Allow Editing of UsePaging property</summary>
        /// <value>True/False</value>
        public bool EditUsePaging
        {
            get { return GetOption<bool>("EditUsePaging", true); }
            set { SetOption<bool>("EditUsePaging", value, true); }
        }

        /// <summary>Specifies User/Group property</summary>
        /// <value>String</value>
        public string Users
        {
            // The Users field is subject to the same "(All)" check as Status. A user list such as
            // "a;b" is displayed as "(Custom)".
            get { return GetOption<string>("Users", "(All)"); }
            set { SetOption<string>("Users", value, "(All)"); }
        }

        /// <summary>Specifies Users/Groups HTML</summary>
        /// <value>String</value>
        public string UsersHTML
        {
            get { return GetOption<string>("UsersHTML", string.Empty); }
            set { SetOption<string>("UsersHTML", value, "test"); }
        }

        /// <summary>Specifies Fully Qualitied Name of User Guid first user</summary>
        /// <value>String</value>
        public string UsersFQN
        {
            get { return GetOption<string>("UsersFQN", String.Empty); }
            set { SetOption<string>("UsersFQN", value, string.Empty); }
        }

        /// <summary>Display the Users property</summary>
        /// <value>True/False</value>
        public bool DisplayUsers
        {
            get { return GetOption<bool>("DisplayUsers", true); }
            set { SetOption<bool>("DisplayUsers", value, true); }
        }

        /// <summary>Allow Editing of Users property</summary>
        /// <value>True/False</value>
        public bool EditUsers
        {
            get { return GetOption<bool>("EditUsers", true); }
            set { SetOption<bool>("EditUsers", value, true); }
        }

        /// <summary>Specifies Value on the Y-axis</summary>
        /// <value>String</value>
        public string YValue
        {
            // CreateChildControls maps only the exact string "instancecount" to the InstanceCount
            // label. Any other value, including an empty string, shows the Duration label in the
            // DisplayValue field.
            get { return GetOption<string>("YValue", "instancecount"); }
            set { SetOption<string>("YValue", value, "instancecount"); }
        }

        /// <summary>Display the YValue property</summary>
        /// <value>True/False</value>
        public bool DisplayYValue
        {
            get { return GetOption<bool>("DisplayYValue", true); }
            set { SetOption<bool>("DisplayYValue", value, true); }
        }

        /// <summary>Allow Editing of YValue property</summary>
        /// <value>True/False</value>
        public bool EditYValue
        {
            get { return GetOption<bool>("EditYValue", true); }
            set { SetOption<bool>("EditYValue", value, true); }
        }       

        /// <summary>Specifies if we should show the system users/groups</summary>
        /// <value>True/False</value>
        public bool ShowSystemValues
        {
            get { return GetOption<bool>("ShowSystemValues", false); }
            set { SetOption<bool>("ShowSystemValues", value, false); }
        }

        /// <summary>Display the ShowSystemValues property</summary>
        /// <value>True/False</value>
        public bool DisplayShowSystemValues
        {
            get { return GetOption<bool>("DisplayShowSystemValues", true); }
            set { SetOption<bool>("DisplayShowSystemValues", value, true); }
        }

        /// <summary>Allow Editing of ShowSystemValues property</summary>
        /// <value>True/False</value>
        public bool EditShowSystemValues
        {
            get { return GetOption<bool>("EditShowSystemValues", true); }
            set { SetOption<bool>("EditShowSystemValues", value, true); }
        }

        /// <summary>Specifies if we should show the entire header </summary>
        /// <value>True/False</value>
        public bool Expanded
        {
            // In Design this option only chooses the tooltip of the drop button. In the preview
            // layout the six fields are built only while it is true. Runtime builds the fields
            // whatever its value.
            get { return GetOption<bool>("Expanded", true); }
            set { SetOption<bool>("Expanded", value, true); }
        }

        public ReportHeader()
            : base("reportheader", false)
        {

        }

        // Builds the header at the moment its children are created, so every option it reads must
        // be set by then. The control tree ends up as: the control, then a stylewrapper div, then
        // a panel holding topDiv and after it the field wrapper, and finally an overlay panel as
        // the last child.
        protected override void CreateChildControls()
        {
            // Despite its name this is a panel. It receives topDiv in every branch and the field
            // wrapper after the branch, so the header always comes first.
            PanelInternal htmlTable = new PanelInternal();
            htmlTable.ControlID = "panel1";

            HtmlGenericControlInternal topDiv = new HtmlGenericControlInternal();
            // Suffixing the control ID keeps the top div id distinct when several headers sit on
            // one form.
            topDiv.ControlID = "topdiv_" + ID;
            topDiv.TagName = "div";
            topDiv.Attributes.Add("class", "reportheader_main topDivElipseEffect");

            HtmlGenericControl headerWrapper = new HtmlGenericControlInternal();
            headerWrapper.TagName = "div";
            headerWrapper.Attributes.Add("class", "sfc-report-header-header-wrapper");

            HtmlGenericControl labelWrapper = new HtmlGenericControlInternal();
            labelWrapper.TagName = "div";
            labelWrapper.Attributes.Add("class", "textlabel");
            // The title text goes into the label div. The label div sits inside headerWrapper, and
            // in Design and preview the sub-header list is added to headerWrapper after it.
            labelWrapper.InnerHtml = Text;

            HtmlGenericControl wrapper = new HtmlGenericControlInternal();
            wrapper.TagName = "div";
            wrapper.Attributes.Add("class", "reportheader_wrapper");

            // headerWrapper is added to topDiv before the branch. The Design drop button is
            // therefore appended after the title area.
            headerWrapper.Controls.Add(labelWrapper);
            topDiv.Controls.Add(headerWrapper);

            // The date text and the Y label are computed before the branch because all three
            // layouts may pass them to addPropertyField.
            var DateHelper = new SourceCode.Forms.Controls.Web.ControlPack.Reporting.Date_Range.DateRange(this.RangeToken);
            string initialDateValue = DateHelper.pretty;
            // For example, YValue "instancecount" gives ReportingCommon.InstanceCount, and YValue
            // "duration" gives ReportingCommon.Duration.
            string initial_Y_Value = YValue == "instancecount" ? ReportingCommon.InstanceCount : ReportingCommon.Duration;
            // Runtime always builds the six fields, regardless of Expanded, and shows no
            // sub-header list.
            if (this.State == ControlState.Runtime)
            {
                htmlTable.Controls.Add(topDiv);

                // The runtime CSS class is added to the control itself, not to an inner element.
                this.CssClass.Add("runtime");
                //add property table to beinning of wrapper
                addPropertyField(wrapper, initialDateValue, initial_Y_Value);

                // Only the height is set inline here. The outer styles are applied later, to
                // wrapperDiv, in the Runtime-only step after the branch.
                this.Attributes.Add("style", "height:" + Height + ";");

            }
            else if (this.State == ControlState.Design) //form editor
            {
                // In the form editor an anchor with the dropbutton class is appended to topDiv.
                // Only its title text depends on Expanded.
                HtmlGenericControlInternal a = new HtmlGenericControlInternal();
                a.ControlID = "";
                a.TagName = "a";
                if (Expanded)
                {
                    a.Attributes.Add("class", "dropbutton");
                    a.Attributes.Add("title", "Collapse Header");
                }
                else
                {
                    a.Attributes.Add("class", "dropbutton");
                    a.Attributes.Add("title", "Expand Header");
                }

                topDiv.Controls.Add(a);
                htmlTable.Controls.Add(topDiv);

                // Design appends the comma-separated list of displayed field titles beside the
                // header text.
                HtmlGenericControl subHeaderWrap = (HtmlGenericControl)constructSubHeaderText(topDiv);
                headerWrapper.Controls.Add(subHeaderWrap);

                // Fields are still built in Design, even though the inline style below hides the
                // whole control with display:none.
                addPropertyField(wrapper, initialDateValue, initial_Y_Value);

                this.Attributes.Add("style", "display:none; height:" + Height + ";");

            }
            else//Preview
            {
                // Any state other than Runtime and Design lands here. It is treated as a preview:
                // the control gets a disabled class and an iframe is appended.
                htmlTable.Controls.Add(topDiv);

                this.CssClass.Add("disabled");
                //add text values
                if (Expanded)
                {
                    // Fields are built here only when Expanded is true. A collapsed preview header
                    // shows just the title, the sub-header list and the iframe.
                    addPropertyField(wrapper, initialDateValue, initial_Y_Value);
                }

                HtmlGenericControl subHeaderWrap = (HtmlGenericControl)constructSubHeaderText(topDiv);
                headerWrapper.Controls.Add(subHeaderWrap);

                // The iframe is appended after any fields. When it loads, it calls the client-side
                // PreviewLoad function and passes itself as the argument.
                Literal frameLiteral = new LiteralInternal();
                frameLiteral.Text = "<iframe class='loadPreview' onload='SourceCode.Forms.Controls.Web.ControlPack.ReportHeader.PreviewLoad(this)'></iframe>";

                wrapper.Controls.Add(frameLiteral);

            }
            // The field wrapper is added after the branch, so it always follows topDiv inside the
            // panel. It holds the six fields, the preview iframe, or both.
            htmlTable.Controls.Add(wrapper);

            HtmlGenericControl wrapperDiv = new HtmlGenericControlInternal();
            wrapperDiv.TagName = "div";
            wrapperDiv.Attributes.Add("class", "stylewrapper");

            wrapperDiv.Controls.Add(htmlTable);

            //build stylable outer wrapper the way we do it in runtime.
            if (State == ControlState.Runtime)
            {
                // Outside Runtime, the base styles are not copied onto the stylewrapper div.
                _outerStyleBuilder.SetStyles(base.Styles, wrapperDiv.Attributes);
            }

            this.Controls.Add(wrapperDiv);

            //Adds an overlay div to the control for controlling viewstate dataypes and setting states from Visible and Enabled
            var disablePanel = new PanelInternal();
            // The overlay panel is added last, after the styled content, so it is the control's
            // final child.
            disablePanel.CssClass = "disable-overlay";
            this.Controls.Add(disablePanel);
        }

        // Appends six fields to the wrapper in a fixed order: Workflows, Range, Status, Users,
        // Activity and DisplayValue. This is the same order constructSubHeaderText uses. Each
        // field's Edit and Display options decide whether it is disabled or hidden. The
        // identifiers passed become prefixes of each anchor id.
        private void addPropertyField(HtmlGenericControl wrapper, string initialDateValue, string initial_Y_Value)
        {
            // Workflows, Status and Users pass checkInitial true, so a value other than "(All)" is
            // collapsed to "(Custom)".
            FormField field1 = CreateHeaderModule(ReportingCommon.Workflows, EditFullProcName, DisplayFullProcName, FullProcNameDisp, "FullProcNameDisp", true);
            wrapper.Controls.Add(field1);

            // Range shows the pretty date text computed from RangeToken, and its anchor id is
            // prefixed "RangeToken".
            FormField field2 = CreateHeaderModule(ReportingCommon.Range, EditRange, DisplayRange, initialDateValue, "RangeToken");
            wrapper.Controls.Add(field2);

            FormField field3 = CreateHeaderModule(ReportingCommon.Status, EditStatus, DisplayStatus, Status, "Status", true);
            wrapper.Controls.Add(field3);

            FormField field4 = CreateHeaderModule(ReportingCommon.Users, EditUsers, DisplayUsers, Users, "Users", true);
            wrapper.Controls.Add(field4);

            FormField field5 = CreateHeaderModule(ReportingCommon.Activity, EditActivityName, DisplayActivityName, ActivityName, "ActivityName");
            wrapper.Controls.Add(field5);

            // The DisplayValue field is gated by the YValue options but uses the identifier
            // "DisplayValue", so its anchor id is "DisplayValue_" followed by the control ID.
            FormField field6 = CreateHeaderModule(ReportingCommon.DisplayValue, EditYValue, DisplayYValue, initial_Y_Value, "DisplayValue");
            wrapper.Controls.Add(field6);
        }

        // Returns a div whose inner markup lists the titles of the displayed fields, separated by
        // ", " and wrapped in " (...)". For example, if only DisplayRange and DisplayUsers are
        // true, the result is " (" + DateRange + ", " + Users + ")". If no Display option is true,
        // count stays 0 and the div stays empty.
        private HtmlGenericControl constructSubHeaderText(HtmlGenericControl TopDiv)
        {
            var htmlString = new HtmlGenericControlInternal();
            htmlString.TagName = "div";
            htmlString.Attributes.Add("class", "topInfoString");

            // count records whether a title has already been written. The first title is appended
            // bare, and each later title is preceded by ", ".
            int count = 0;

            if (DisplayFullProcName)
            {
                if (count == 0)
                {
                    htmlString.InnerHtml += ReportingCommon.Workflows;
                }
                else
                {
                    htmlString.InnerHtml = htmlString.InnerHtml + ", " + ReportingCommon.Workflows;
                }
                count++;
            }

            if (DisplayRange)
            {
                if (count == 0)
                {
                    htmlString.InnerHtml += ReportingCommon.DateRange;
                }
                else
                {
                    htmlString.InnerHtml = htmlString.InnerHtml + ", " + ReportingCommon.DateRange;
                }
                count++;
            }

            if (DisplayStatus)
            {
                if (count == 0)
                {
                    htmlString.InnerHtml += ReportingCommon.Status;
                }
                else
                {
                    htmlString.InnerHtml = htmlString.InnerHtml + ", " + ReportingCommon.Status;
                }
                count++;
            }

            if (DisplayUsers)
            {
                if (count == 0)
                {
                    htmlString.InnerHtml += ReportingCommon.Users;
                }
                else
                {
                    htmlString.InnerHtml = htmlString.InnerHtml + ", " + ReportingCommon.Users;
                }
                count++;
            }

            if (DisplayActivityName)
            {
                if (count == 0)
                {
                    htmlString.InnerHtml += ReportingCommon.Activity;
                }
                else
                {
                    htmlString.InnerHtml = htmlString.InnerHtml + ", " + ReportingCommon.Activity;
                }
                count++;
            }

            if (DisplayYValue)
            {
                if (count == 0)
                {
                    htmlString.InnerHtml += ReportingCommon.DisplayValue;
                }
                else
                {
                    htmlString.InnerHtml = htmlString.InnerHtml + ", " + ReportingCommon.DisplayValue;
                }
                count++;
            }
            
            // The leading space and the parentheses are added only when at least one title was
            // written, so an empty list renders nothing.
            if (count > 0)
                htmlString.InnerHtml = " (" + htmlString.InnerHtml + ")";

            return htmlString;
        }

        // Builds one FormField whose caption is the title followed by a colon. Its content is an
        // anchor showing the initial value, with that value repeated in the title attribute. The
        // anchor id is the identifier joined to the control ID by an underscore, and pid holds the
        // control ID. A non-editable field gets a disabled attribute on the anchor and a disabled
        // class on the content. A non-displayed field gets a hidden class and is also set
        // invisible.
        private FormField CreateHeaderModule(string Title, bool EditProperty, bool DisplayProperty, string InitialValue, string UniqueIdentifier, bool checkInitial = false)
        {   
            // With checkInitial true, "(All)" stays "(All)", while "Approved" or an empty string
            // both become "(Custom)". With checkInitial false the value is left alone.
            if(InitialValue != "(All)" && checkInitial == true)
                InitialValue = "(Custom)";

            FormField field = new FormField();
            field.Title = Title;
            field.Text = Title + ":";
            var content = new HtmlGenericControlInternal();

            // The value, id and pid go through HtmlAttributeEncode in attributes and HtmlEncode in
            // the link text. TabIndex is inserted as is. For identifier Status and control ID h1,
            // the id is Status_h1.
            content.InnerHtml = "<a title = \"" + HttpUtility.HtmlAttributeEncode(InitialValue) + "\" tabindex=\"" + TabIndex + "\" class='reportheader_main linkText' " + (!EditProperty ? "disabled=\"true\"" : string.Empty) + " id=\"" + HttpUtility.HtmlAttributeEncode(UniqueIdentifier + "_" + this.ID) + "\" pid=\"" + HttpUtility.HtmlAttributeEncode(this.ID) + "\" href='javascript:;'>" + HttpUtility.HtmlEncode(InitialValue) + "</a>";

            // The classes combine: an uneditable, hidden field gets "formfield disabled hidden",
            // and an editable, visible one gets just "formfield".
            content.Attributes.Add("class", (!EditProperty ? "formfield disabled" : "formfield") + (!DisplayProperty ? " hidden" : string.Empty));

            // Besides the hidden class, the FormField itself is marked not visible when its
            // Display option is false.
            if (!DisplayProperty)
                field.Visible = false;
            
            field.Controls.Add(content);
            
            return field;
        }
    }
}
