/*
 * Defines a list control for forms whose settings live as named options, and which builds a fixed
 * server-side skeleton of panels and buttons for the client script and templates named in its
 * attributes. Each public property reads and writes one option through GetOption and SetOption,
 * using a key and a default, so no value is kept in a field of this class. At runtime
 * CreateChildControls first parses JSONConfig and may rewrite AssociationMethod from it. It then
 * assembles the scroll area, hover toolbar, footer and delete button into one wrapper, and calls
 * the base implementation last.
 */
namespace SourceCode.Forms.Controls.Web.ControlPack
{
	using SourceCode.Forms.Controls.Web;
	using SourceCode.Forms.Controls.Web.SDK.Attributes;
    using System;
    using System.ComponentModel;
    using System.Web;
    using System.Web.UI;
    using System.Web.UI.WebControls;
    using SourceCode.Forms.Controls.Web.SDK.Diagnostics;
    using System.Web.UI.HtmlControls;
    using SourceCode.Forms.Controls.Web.SDK.Utilities;
    using SourceCode.Forms.Controls.Web.Shared;
    using SourceCode.Forms.Web.Controls;
    using Panel = System.Web.UI.WebControls.Panel;
    using System.Web.Script.Serialization;

    /// <summary>
    /// These attributes tie the control to embedded stylesheets, a behaviour script, the
    /// GenericItem and GenericItemAdmin client templates, a resource set and a definition XML, all
    /// by resource name. Renaming any of those resources means changing the matching string here.
    /// </summary>
    [ClientCss("SourceCode.Forms.Controls.Web.ControlPack.Resources.Style.GenericList.css")]
    [ClientCss("SourceCode.Forms.Controls.Web.ControlPack.Resources.Style.ControlPack.GenericList.css")]
    [ClientScript("SourceCode.Forms.Controls.Web.ControlPack.Resources.JS.GenericListBehavior.js")]
    [ClientTemplate("GenericItem")]
    [ClientTemplate("GenericItemAdmin")]
    [ClientResources("SourceCode.Forms.Controls.Web.ControlPack.Properties.GenericList")]
    [ControlTypeDefinition("SourceCode.Forms.Controls.Web.ControlPack.Resources.GenericListDefinition.xml")]
    public class GenericList : ControlPackBase
    {
        /// <summary>
        /// Defaults to "text" when unset, while most other string options here default to an empty
        /// string.
        /// </summary>
        public string DataType
        {
            get
            {
                return GetOption<string>("dataType", "text");
            }
            set
            {
                SetOption("dataType", value, "text");
            }
        }

        public string AssociationSO
        {
            get
            {
                return GetOption<string>("associationSO", "");
            }
            set
            {
                SetOption("associationSO", value, "");
            }
        }

        public string AssociationMethod
        {
            get
            {
                return GetOption<string>("associationMethod", "");
            }
            set
            {
                SetOption("associationMethod", value, "");
            }
        }

        public string AssociatedJoinProperty
        {
            get
            {
                return GetOption<string>("associatedJoinProperty", "");
            }
            set
            {
                SetOption("associatedJoinProperty", value, "");
            }
        }

        /// <summary>
        /// Defaults to false, like Toggled below.
        /// </summary>
        public bool AllowOwnValue
        {
            get
            {
                return GetOption<bool>("allowOwnValue", false);
            }
            set
            {
                SetOption("allowOwnValue", value, false);
            }
        }

        public string DisplaySO
        {
            get
            {
                return GetOption<string>("displaySO", "");
            }
            set
            {
                SetOption("displaySO", value, "");
            }
        }

        public string DisplayMethod
        {
            get
            {
                return GetOption<string>("displayMethod", "");
            }
            set
            {
                SetOption("displayMethod", value, "");
            }
        }

        public string DisplayJoinProperty
        {
            get
            {
                return GetOption<string>("displayJoinProperty", "");
            }
            set
            {
                SetOption("displayJoinProperty", value, "");
            }
        }

        public string DisplayTemplate
        {
            get
            {
                return GetOption<string>("displayTemplate", "");
            }
            set
            {
                SetOption("displayTemplate", value, "");
            }
        }

        public string DataSourceType
        {
            get
            {
                return GetOption<string>("dataSourceType", "");
            }
            set
            {
                SetOption("dataSourceType", value, "");
            }
        }

        /// <summary>
        /// The key is capitalised "Property", as are "Description" and "Detail", while most keys
        /// start lowercase. Keys are passed exactly as written, so changing the spelling changes
        /// which option is read.
        /// </summary>
        public string Property
        {
            get
            {
                return GetOption<string>("Property", "");
            }
            set
            {
                SetOption("Property", value, "");
            }
        }

        public string Field
        {
            get
            {
                return GetOption<string>("field", string.Empty);
            }
            set
            {
                SetOption("field", value, string.Empty);
            }
        }

        /// <summary>
        /// This and the other three button flags and ShowFooter default to true. Of these five
        /// flags, only ShowAddButton is read in this class, inside CreateChildControls.
        /// </summary>
        public bool ShowAddButton
        {
            get
            {
                return GetOption<bool>("showAddButton", true);
            }
            set
            {
                SetOption("showAddButton", value, true);
            }
        }

        public bool EnableAddButton
        {
            get
            {
                return GetOption<bool>("enableAddButton", true);
            }
            set
            {
                SetOption("enableAddButton", value, true);
            }
        }

        public bool ShowDeleteButton
        {
            get
            {
                return GetOption<bool>("showDeleteButton", true);
            }
            set
            {
                SetOption("showDeleteButton", value, true);
            }
        }

        public bool ShowFooter
        {
            get
            {
                return GetOption<bool>("showFooter", true);
            }
            set
            {
                SetOption("showFooter", value, true);
            }
        }

        public bool EnableDeleteButton
        {
            get
            {
                return GetOption<bool>("enableDeleteButton", true);
            }
            set
            {
                SetOption("enableDeleteButton", value, true);
            }
        }

        /// <summary>
        /// Holds JSON text, stored under the key "jSONConfig". At runtime CreateChildControls
        /// parses it to rewrite AssociationMethod.
        /// </summary>
        public string JSONConfig
        {
            get
            {
                return GetOption<string>("jSONConfig", string.Empty);
            }
            set
            {
                SetOption("jSONConfig", value, string.Empty);
            }
        }

        public string Title
        {
            get
            {
                return GetOption<string>("title", string.Empty);
            }
            set
            {
                SetOption("title", value, string.Empty);
            }
        }

        public string Description
        {
            get
            {
                return GetOption<string>("Description", string.Empty);
            }
            set
            {
                SetOption("Description", value, string.Empty);
            }
        }

        public string Detail
        {
            get
            {
                return GetOption<string>("Detail", string.Empty);
            }
            set
            {
                SetOption("Detail", value, string.Empty);
            }
        }

        public string Property1
        {
            get
            {
                return GetOption<string>("property1", string.Empty);
            }
            set
            {
                SetOption("property1", value, string.Empty);
            }
        }

        public string Property2
        {
            get
            {
                return GetOption<string>("property2", string.Empty);
            }
            set
            {
                SetOption("property2", value, string.Empty);
            }
        }

        public string ItemId
        {
            get
            {
                return GetOption<string>("itemId", string.Empty);
            }
            set
            {
                SetOption("itemId", value, string.Empty);
            }
        }

        public string SelectedIndicator
        {
            get
            {
                return GetOption<string>("selectedIndicator", string.Empty);
            }
            set
            {
                SetOption("selectedIndicator", value, string.Empty);
            }
        }

        public string GenericItem
        {
            get
            {
                return GetOption<string>("genericItem", string.Empty);
            }
            set
            {
                SetOption("genericItem", value, string.Empty);
            }
        }


        public string Watermark
        {
            get
            {
                return GetOption<string>("watermark", string.Empty);
            }
            set
            {
                SetOption("watermark", value, string.Empty);
            }
        }

        public bool Toggled
        {
            get
            {
                return GetOption<bool>("toggled", false);
            }
            set
            {
                SetOption("toggled", value, false);
            }
        }

        /// <summary>
        /// The default constructor fixes the widget name "SFCGenericList". The second constructor
        /// lets a caller supply another name. Both pass false to the base constructor.
        /// </summary>
        public GenericList() : base("SFCGenericList", false) { }
        public GenericList(string widgetName) : base(widgetName, false) { }

        /// <summary>
        /// Builds the standard control hierarchy.
        /// </summary>
        protected override void CreateChildControls()
        {
            // The configuration step runs only at runtime, so designer rendering never parses
            // JSONConfig.
            if (this.State == ControlState.Runtime)
            {
                JavaScriptSerializer serializer = new JavaScriptSerializer();
                // JavaScriptSerializer turns a JSON object into a Dictionary<string, object>.
                // Because config is dynamic, config["SmartObject"] binds to that dictionary's
                // indexer at run time.
                dynamic config = serializer.Deserialize<object>(JSONConfig);
                // The rewrite happens only when the ControlHelper switch is on and parsing
                // produced a non-null value. Otherwise AssociationMethod keeps its stored option.
                if (ControlHelper.ObfuscateMethodNames && config != null)
                {
                    try
                    {
                        // Example: a config of {"SmartObjectMethod":"m","SmartObject":"s"} sets
                        // AssociationMethod to EncryptSmartObjectMethodName("m","s"). If either
                        // key is absent, the dictionary indexer throws KeyNotFoundException and
                        // control moves to the catch.
                        AssociationMethod = ControlHelper.EncryptSmartObjectMethodName(config["SmartObjectMethod"], config["SmartObject"]);
                    }
                    catch (Exception)
                    {
                        // The catch takes any exception from the first attempt and retries with
                        // the "AssociationMethod" and "AssociationSO" keys. If those keys are
                        // missing too, this call throws and the exception leaves
                        // CreateChildControls.
                        AssociationMethod = ControlHelper.EncryptSmartObjectMethodName(config["AssociationMethod"], config["AssociationSO"]);
                    }
                }
            }

            Panel ItemsToolbarDiv = new Panel();
            ItemsToolbarDiv.CssClass = "itemstoolbar";

            Panel upperLeftDiv = new Panel();
            upperLeftDiv.CssClass = "upperLeft textNode fullWidth";
            Table tblTop = new Table();
            tblTop.CssClass = "toptoolbarsTable";
            TableRow toptoolbarrow = new TableRow();

            // Add Button
            TableCell toptoolbarcell = new TableCell();
            ToolbarButton addButton = new ToolbarButton("addExpenseItem", "", "generic", "Add Item");
            toptoolbarcell.Controls.Add(addButton);
            // Hiding works by setting a CSS class rather than leaving the button out, so the
            // button stays in the control tree whether it shows or not.
            if (!ShowAddButton)
            {
                addButton.ButtonClass = "hide";
            }

            // Delete Button
            TableCell toptoolbarcellDel = new TableCell();
            toptoolbarcellDel.CssClass = "deleteBtnCell";
            // The delete button starts with the "hidden" class, and nothing in this method removes
            // it.
            ToolbarButton deleMainButton = new ToolbarButton("deleteBtn", "", "generic deleteItem hidden mainDeleteBtn", "Delete Item");
            toptoolbarcellDel.Controls.Add(deleMainButton);
            toptoolbarrow.Controls.Add(toptoolbarcell);
            toptoolbarrow.Controls.Add(toptoolbarcellDel);

            tblTop.Controls.Add(toptoolbarrow);
            upperLeftDiv.Controls.Add(tblTop);
            ItemsToolbarDiv.Controls.Add(upperLeftDiv);

            Panel ItemsBodyDiv = new Panel();
            ItemsBodyDiv.CssClass ="itemsbody mainItemsBody";

            // In any state other than Runtime, the body shows the control's Name as placeholder
            // text.
            if (this.State != ControlState.Runtime)
            {
                Literal placeholderlit = new Literal();
                placeholderlit.Text = this.Name;
                ItemsBodyDiv.Controls.Add(placeholderlit);
            }

            // Footer Panel inside lower left
            Panel ItemsFooterDiv = new Panel();
            // The footer always starts with the "hide" class; ShowFooter is not consulted here.
            // Its only child is summaryDiv, which gets no content in this method.
            ItemsFooterDiv.CssClass = "genericitemsfooter hide";
            Panel summaryDiv = new Panel();
            summaryDiv.CssClass = "textNode lowerLeft summaryDiv";
            // The "More" button is built as a raw input element, not a server button control. It
            // is attached to toolbarHover near the end of the method.
            HtmlGenericControl buttonEl = new HtmlGenericControlInternal();

            buttonEl.TagName = "input";
            buttonEl.Attributes.Add("type", "button");
            buttonEl.Attributes.Add("value", "More");
            buttonEl.Attributes.Add("class", "buttonMore");

            ItemsFooterDiv.Controls.Add(summaryDiv);
            // Footer Panel inside lower left end

            Panel controlWrapperDiv = new Panel();
            // Example: at design time the class becomes "stylewrapper designtime". Any state other
            // than Designtime, Runtime included, yields "stylewrapper runtime".
            controlWrapperDiv.CssClass = "stylewrapper " + ((this.State == ControlState.Designtime) ? "designtime" : "runtime");

            Panel toolbarHover = new Panel();
            toolbarHover.CssClass = "toolbarhover";

            Panel spacerDiv = new Panel();
            spacerDiv.CssClass = "spacerdiv";

            Panel toolbarAddItemsDiv = new Panel();
            toolbarAddItemsDiv.CssClass = "toolbaradditems";

            Panel scollWrapper = new Panel();
            scollWrapper.CssClass = "scrollWrapperDiv";

            // Adding a control to a new ASP.NET ControlCollection removes it from its previous
            // parent. So addButton leaves toptoolbarcell and ends up inside toolbarAddItemsDiv. In
            // the same way, deleMainButton moves from toptoolbarcellDel into controlWrapperDiv
            // below.
            toolbarAddItemsDiv.Controls.Add(addButton);
            toolbarHover.Controls.Add(toolbarAddItemsDiv);
            scollWrapper.Controls.Add(ItemsBodyDiv);
            scollWrapper.Controls.Add(toolbarHover);
            // Child order sets render order. The scroll wrapper holds the body, then the hover
            // toolbar, then the spacer. The outer wrapper holds the scroll wrapper, then the
            // footer, then the delete button. Moving an Add call changes the markup order the
            // client script sees.
            controlWrapperDiv.Controls.Add(scollWrapper);
            scollWrapper.Controls.Add(spacerDiv);
            controlWrapperDiv.Controls.Add(ItemsFooterDiv);
            controlWrapperDiv.Controls.Add(deleMainButton);
            toolbarHover.Controls.Add(buttonEl);

            // Width is concatenated as text. Example: if Width renders as "300px", the style
            // becomes "width:300px; height: 100%;".
            Attributes.Add("style", "width:" + this.Width + "; height: 100%;");
            // CssClass is used here as a collection with Add, so "loading" is appended to the
            // control's classes rather than replacing them.
            CssClass.Add("loading");
            this.Controls.Add(controlWrapperDiv);

            // The base call comes after the wrapper is added, so the whole hierarchy built above
            // already exists when the base implementation runs.
            base.CreateChildControls();
        }
    }
}
