/*
 * Defines the accelerator list control, whose settings are stored as named options with defaults.
 * Before rendering, OnPreRender may replace the association method name with an encrypted form
 * keyed by the SmartObject name and records in MethodEncrypted whether it did. CreateChildControls
 * builds the control's markup: a header with view tabs, sort buttons and a search lookup, an empty
 * list container, and a pager that starts at "0 - 0". ViewPartnerApps decides whether the partner
 * tab appears, and Grouping switches the second sort button between Name and Type.
 */
using System;
using System.Web.UI;
using System.Web.UI.WebControls;
using SourceCode.Forms.Controls.Web.SDK;
using SourceCode.Forms.Controls.Web.SDK.Attributes;
using SourceCode.Forms.Controls.Web.SDK.Utilities;
using SourceCode.Forms.Controls.Web.Shared;
using SourceCode.Forms.Web.Controls;

namespace SourceCode.Forms.Controls.Web.Accelerator
{
    [ControlTypeDefinition(@"SourceCode.Forms.Controls.Web.Accelerator.Resources.ListDefinitionInstall.xml")]
	[ClientCss(@"SourceCode.Forms.Controls.Web.Accelerator.Resources.CSS.AppListBase.css")]
    [ClientScript(@"SourceCode.Forms.Controls.Web.Accelerator.Resources.JS.ListBehavior.js")]
    public sealed class List : ControlBase
    {
        /// <summary>
        /// Passes "List" to the base, which adds it as the data-widget attribute outside the
        /// designer.
        /// </summary>
        public List() : base("List")
        {

        }
        //** Server side properties

        public bool MethodEncrypted
        {
            // Defaults to true; OnPreRender sets it on every pre-render pass, so a value set
            // earlier is replaced.
            get { return GetOption<bool>("methodEncrypted", true); }
            set { SetOption<bool>("methodEncrypted", value, true); }
        }

        public string DataSourceType
        {
            get { return GetOption<string>("dataSourceType", string.Empty); }
            set { SetOption<string>("dataSourceType", value, string.Empty); }
        }

        /// <summary>
        /// Also serves as the key when OnPreRender encrypts AssociationMethod.
        /// </summary>
        public string AssociationSO
        {
            get { return GetOption<string>("AssociationSO", string.Empty); }
            set { SetOption<string>("AssociationSO", value, string.Empty); }
        }

        public string AssociationMethod
        {
            get { return GetOption<string>("AssociationMethod", string.Empty); }
            set { SetOption<string>("AssociationMethod", value, string.Empty); }
        }

        public string CurrentListTemplateId
        {
            get { return GetOption<string>("CurrentListTemplateId", string.Empty); }
            set { SetOption<string>("CurrentListTemplateId", value, string.Empty); }
        }

        public string Id
        {
            get { return GetOption<string>("id", string.Empty); }
            set { SetOption<string>("id", value, string.Empty); }
        }

        public string Vendor
        {
            get { return GetOption<string>("vendorType", string.Empty); }
            set { SetOption<string>("vendorType", value, string.Empty); }
        }

        public string AppName
        {
            get { return GetOption<string>("appName", string.Empty); }
            set { SetOption<string>("appName", value, string.Empty); }
        }

        public string Version
        {
            get { return GetOption<string>("version", string.Empty); }
            set { SetOption<string>("version", value, string.Empty); }
        }

        /// <summary>
        /// Defaults to 10 when the option is unset.
        /// </summary>
        public int PageSize
        {
            get { return GetOption<int>("pageSize", 10); }
            set { SetOption<int>("pageSize", value, 10); }
        }

        public bool Grouping
        {
            get { return GetOption<bool>("grouping", false); }
            set { SetOption<bool>("grouping", value, false); }
        }

        /// <summary>
        /// When false, CreateChildControls leaves out the partner view tab.
        /// </summary>
        public bool ViewPartnerApps
        {
            get { return GetOption<bool>("viewPartnerApps", true); }
            set { SetOption<bool>("viewPartnerApps", value, true); }
        }

        protected override void OnPreRender(EventArgs e)
        {
            // When the ControlHelper flag is set, AssociationMethod is replaced in place by the
            // encrypted name. The stored option then holds the encrypted form, and MethodEncrypted
            // records which form was stored.
            if (ControlHelper.ObfuscateMethodNames)
            {
                AssociationMethod = ControlHelper.EncryptSmartObjectMethodName(AssociationMethod, AssociationSO);

                MethodEncrypted = true;
            }
            else
            {
                MethodEncrypted = false;
            }

            // Same as in the base; kept true so the markup always renders, with the isvisible
            // option applied only while attributes are written.
            this.Visible = true;

            base.OnPreRender(e);
        }

        protected override void CreateChildControls()
        {
            //** Design mode display controls
            PanelInternal mainWrapper = new PanelInternal() { CssClass = "stylewrapper" };
            // Holds only the empty list container.
            PanelInternal mainContainer = new PanelInternal() { CssClass = "receipt-container" };
            PanelInternal creditFormContainer = new PanelInternal() { CssClass = "expensecontrol-header" };
            PanelInternal preparing = new PanelInternal() { CssClass = "preparing-overlay" };
            PanelInternal AppListContainer = new PanelInternal() { CssClass = "AppList-container" };

            // The pager is built from the count text plus the previous and next buttons, then
            // wrapped in pagerContainerWrap.
            PanelInternal paging = new PanelInternal() { CssClass = "paging-container" };
            PanelInternal next = new PanelInternal() { CssClass = "nextPageBtn" };
            next.Attributes.Add("title", "Next Page");
            PanelInternal prev = new PanelInternal() { CssClass = "prevPageBtn" };
            prev.Attributes.Add("title", "Previous Page");
            PanelInternal pagerCount = new PanelInternal() { CssClass = "pagerCount" };
            PanelInternal pagerContainerWrap = new PanelInternal() { CssClass = "pagerContainerWrapper" };
            // The lookup is editable and enabled, with a search-icon button and the watermark
            // "Find an Accelerator".
            LookupBox lookupTextBox = new LookupBox() { ID = "soPropertyConfig_AssociationSOTextBox", ButtonID = "soPropertyConfig_AssociationSOButton", Icon = "none", Watermark = "Find an Accelerator", ReadOnly = false, Enabled = true, ButtonIcon = "picker-search" };

            // Starting count text for the pager.
            LiteralControl pageCount = new LiteralControl("0 - 0");
            LiteralControl prevImg = new LiteralControl("<a class=\"toolbar-button paging-left\"><span class=\"button-icon\"></span></a>");
            LiteralControl nextImg = new LiteralControl("<a class=\"toolbar-button paging-right\"><span class=\"button-icon\"></span></a>");
            // Default header has two view tabs split by a divider.
            string title = "<div class='leftAlignTop'>" +
                "   <div class=\"viewType appTemps\">SharePoint Accelerators</div> " +
                "<span class=\"titleDivider\">|</span> " +
                "<div class=\"viewType partnerApps\">Partner SharePoint Accelerators</div>" +
                 "</div>";
            // When partner apps are hidden, only the SharePoint Accelerators tab is rendered.
            if (this.ViewPartnerApps == false)
            {
                title = "<div class='leftAlignTop'>" +
                     "   <div class=\"viewType appTemps\">SharePoint Accelerators</div>" +
                     "</div>";
            }

            PanelInternal rightSideTools = new PanelInternal();
            rightSideTools.CssClass = "rightAlignTop";

            PanelInternal sortCatNewest = new PanelInternal();
            sortCatNewest.CssClass = "sortCats newestSort";
            sortCatNewest.Controls.Add(new LiteralControl("Newest"));
            sortCatNewest.Attributes.Add("title", "Sort by Newest");

            PanelInternal sortCatName = new PanelInternal();
            sortCatName.CssClass = "sortCats nameSort";
            // Grouping on relabels the second sort button "Type"; off keeps "Name".
            if (this.Grouping == false)
            {
                sortCatName.Controls.Add(new LiteralControl("Name"));
                sortCatName.Attributes.Add("title", "Sort by Name");
            }
            else
            {
                sortCatName.Controls.Add(new LiteralControl("Type"));
                sortCatName.Attributes.Add("title", "Sort by Type");
            }

            PanelInternal sortCatLookup = new PanelInternal();
            sortCatLookup.CssClass = "findTemplate";
            sortCatLookup.Controls.Add(lookupTextBox);

            // Add order sets button order: Newest, Name or Type, then the lookup.
            rightSideTools.Controls.Add(sortCatNewest);
            rightSideTools.Controls.Add(sortCatName);
            rightSideTools.Controls.Add(sortCatLookup);

            LiteralControl appTitleList = new LiteralControl(title);

            // Fills the pager count text and the prev/next links before they go into the pager.
            pagerCount.Controls.Add(pageCount);
            prev.Controls.Add(prevImg);
            next.Controls.Add(nextImg);

            paging.Controls.Add(pagerCount);
            paging.Controls.Add(prev);
            paging.Controls.Add(next);

            pagerContainerWrap.Controls.Add(paging);

            mainContainer.Controls.Add(AppListContainer);

            creditFormContainer.Controls.Add(appTitleList);
            creditFormContainer.Controls.Add(rightSideTools);

            // Order in the wrapper is header, list container, then pager.
            mainWrapper.Controls.Add(creditFormContainer);
            mainWrapper.Controls.Add(mainContainer);
            mainWrapper.Controls.Add(pagerContainerWrap);
            // The wrapper is the control's only child.
            this.Controls.Add(mainWrapper);
        }

    }
}
