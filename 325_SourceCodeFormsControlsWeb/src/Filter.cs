/*
 * Builds the server-side markup for a filter bar with two halves under one Panel. The first is a
 * saved-filter chooser with a prefix label, a dropdown and a configure button; the second is a
 * quick search with a label, a dropdown, a text box and a refresh button. CreateFilter builds the
 * whole tree from scratch each time it is called. CreateChildControls adds an interactive copy to
 * the children, and RenderControl, in Preview and Runtime, renders a further display-only copy
 * after the base output. Every inner control takes the same TabIndex, and one shared enabled test
 * greys out all interactive parts.
 */
using System;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using SourceCode.Forms.Controls.Web.Properties;
using SourceCode.Forms.Controls.Web.Shared;
using SourceCode.Forms.Controls.Web.Utilities;
using SourceCode.Forms.Web.Controls;
using SourceCode.Forms.Web.Controls.Input;
using Panel = System.Web.UI.WebControls.Panel;

namespace SourceCode.Forms.Controls.Web
{
    public class Filter : BaseControl
    {
        private bool _show;

        /// <summary>
        /// Sets the names the base control uses and starts Show as true. HandleExtraPaths is passed
        /// null for all four of its extra arguments.
        /// </summary>
        public Filter()
        {
            ControlHelper.HandleExtraPaths(this, null, null, null, null);
            Name = "Filter";
            FriendlyName = @"Filter";
            StyleSheetName = "Filter";
            _show = true;
        }

        public bool Show
        {
            get { return _show; }
            set { _show = value; }
        }

        /// <summary>
        /// Copied onto both dropdowns, the text box and both toolbar links, so every focusable part
        /// of the filter shares one tab index.
        /// </summary>
        public Int16 TabIndex { get; set; }

        protected override void CreateChildControls()
        {
            // Builds the interactive version (displayOnly false) and adds it before the base call,
            // so it is already in Controls when base.CreateChildControls runs.
            var parent = CreateFilter(false);

            Controls.Add(parent);

            base.CreateChildControls();
        }

        public override void RenderControl(HtmlTextWriter writer)
        {
            // The base render comes first, so in Preview and Runtime the display-only copy is
            // written after whatever the base output contains.
            base.RenderControl(writer);
            if (State == ControlState.Preview || State == ControlState.Runtime)
            {
                // forcing display only to the label's controls, since these only need to show the data so it doesnt matter if we create them twice
                var parent = CreateFilter(true);
                // This second panel is rendered straight to the writer and never added to
                // Controls, so it does not join the page's control tree.
                parent.RenderControl(writer);
            }
        }

        /// <summary>
        /// Returns a new, unattached Panel on each call. displayOnly is passed only to the two
        /// DropDownListInternal instances, and the rest of the tree is built the same way either
        /// way.
        /// </summary>
        private Panel CreateFilter(bool displayOnly)  
        {
            // get the control's parent container
            var parentContainer = new Panel();

            // Inlines the text of the SVG sprite-sheet resource as a Literal. Its ID is fixed, so
            // every copy this method builds carries the same ID.
            var svgSpriteSheet = new Literal
            {
                ID = "SvgSpriteSheet",
                Text = ControlHelper.ReadResource("SourceCode.Forms.Controls.Web.Common.Resources.IconSvgSpriteSheet.svg")
            };

            parentContainer.Controls.Add(svgSpriteSheet);

            // create the left hand of the filter control
            var filterSelected = new System.Web.UI.WebControls.Label();
            parentContainer.Controls.Add(filterSelected);
            filterSelected.CssClass = "filterChosen filter";

            // container
            parentContainer.CssClass = "filterContainer";

            // filter prefix label
            var filterLabel = new System.Web.UI.WebControls.Label
            {
                Text = FilterResources.SelectedFilter,
                CssClass = "filterLabel"
            };

            // This disabled test is repeated for each interactive part: Preview state, IsEnabled
            // false or IsParentEnabled false. For example, Runtime with IsEnabled true and
            // IsParentEnabled false still disables every part.
            if (State == ControlState.Preview || IsEnabled == false || IsParentEnabled == false)
            {
                filterLabel.CssClass = filterLabel.CssClass + " disabled";
            }

            filterSelected.Controls.Add(filterLabel);

            // create the dropdown list
            var filterDropdown = new System.Web.UI.WebControls.Label();
            filterSelected.Controls.Add(filterDropdown);
            filterDropdown.CssClass = "searchDdl";

            var filterDropdownrendered = new DropDownListInternal(displayOnly, "") {TabIndex = TabIndex};
            // The ID is ControlID plus a fixed suffix, so ControlID "f1" gives
            // "f1_selectedFilterDdl"; the other parts follow the same pattern with their own
            // suffixes.
            filterDropdownrendered.ControlID = ControlID + "_selectedFilterDdl";
            filterDropdownrendered.CssClass = "input-control";
		    
            if (State == ControlState.Preview || IsEnabled == false || IsParentEnabled == false)
            {
                filterDropdownrendered.Enabled = false;
            }
            filterDropdown.Controls.Add(filterDropdownrendered);

            // space bar
            var spaceControl = new LiteralControl {Text = @"&nbsp;"};
            filterSelected.Controls.Add(spaceControl);

            // filter config
            var filterConfig = new HyperLinkInternal {TabIndex = TabIndex};
            filterConfig.ControlID = ControlID + "_configFilter";
            // The javascript:; target keeps a click from navigating anywhere, so in the markup the
            // link works only as a button.
            filterConfig.NavigateUrl = @"javascript:;";
            filterConfig.CssClass = "toolbar-button toolbar-button-inline style-aware configure-filter";
            
            // When disabled, the link gets the extra disabled class and no tooltip, because the
            // tooltip text is set only on the enabled branch.
            if (State == ControlState.Preview || IsEnabled == false || IsParentEnabled == false)
            {
                filterConfig.CssClass = filterConfig.CssClass + " disabled";
            }
            else
            {
                filterConfig.ToolTip = FilterResources.ConfigFilter;
            }
            // The button's inner markup is fixed HTML. Its svg use element points at
            // #svg-icon-configure by id, which has to resolve against an element elsewhere in the
            // page.
            filterConfig.Controls.Add(new LiteralControl("<span class=\"button-l\"></span><span class=\"button-c\">" +
                                                         "<span class=\"button-icon\"></span><svg width=\"16\" height=\"16\"><use xlink:href=\"#svg-icon-configure\" /></svg>" +
                                                         "</span><span class=\"button-r\"></span>"));
            filterSelected.Controls.Add(filterConfig);

            // create the right hand of the filter control
            var quickSearch = new HtmlGenericControl("div");
            parentContainer.Controls.Add(quickSearch);
            quickSearch.Attributes.Add("class", "quickSearch filter");

            // filter prefix label
            var quickSearchLabel = new System.Web.UI.WebControls.Label
            {
                Text = FilterResources.QuickSearch,
                CssClass = "filterLabel"
            };

            if (State == ControlState.Preview || IsEnabled == false || IsParentEnabled == false)
            {
                quickSearchLabel.CssClass = quickSearchLabel.CssClass + " disabled";
            }

            quickSearch.Controls.Add(quickSearchLabel);

            // space bar
            spaceControl = new LiteralControl {Text = @" "};
            quickSearch.Controls.Add(spaceControl);

            // create the quick search dropdown
            var quickSearchDdl = new System.Web.UI.WebControls.Label();
            quickSearch.Controls.Add(quickSearchDdl);
            quickSearchDdl.CssClass = "searchDdl";

            // create the dropdown list            
            var quickSearchDdlRendered = new DropDownListInternal(displayOnly, "") {TabIndex = TabIndex};
            quickSearchDdlRendered.ControlID = ControlID + "_quickSearchDdl";
            quickSearchDdlRendered.CssClass = "input-control";

            if (State == ControlState.Preview || IsEnabled == false || IsParentEnabled == false)
            {
                quickSearchDdlRendered.Enabled = false;
            }
            quickSearchDdl.Controls.Add(quickSearchDdlRendered);

            // space bar
            spaceControl = new LiteralControl {Text = @"&nbsp;"};
            quickSearch.Controls.Add(spaceControl);

            // create the quick search text box
            var quickSearchText = new HtmlGenericControl("div");
            quickSearch.Controls.Add(quickSearchText);
            quickSearchText.Attributes.Add("class", "filterTxt");

            // Unlike the dropdowns and links, the text box takes its name through ID rather than
            // ControlID, and it is disabled through Disabled rather than Enabled.
            var quickSearchTxtRendered = new Textbox {TabIndex = TabIndex, ID = ControlID + "_quickSearchTxt"};
            if (State == ControlState.Preview || IsEnabled == false || IsParentEnabled == false)
            {
                quickSearchTxtRendered.Disabled = true;
            }
            quickSearchText.Controls.Add(quickSearchTxtRendered);

            // space bar
            spaceControl = new LiteralControl {Text = @"&nbsp;"};
            quickSearch.Controls.Add(spaceControl);

            // quick search refresh button
            var filterRefresh = new HyperLinkInternal {TabIndex = TabIndex};
            filterRefresh.ControlID = ControlID + "_quickSearchBtn";
            filterRefresh.NavigateUrl = @"javascript:;";
            filterRefresh.CssClass = "toolbar-button toolbar-button-inline style-aware refresh";
            if (State == ControlState.Preview || IsEnabled == false || IsParentEnabled == false)
            {
                filterRefresh.CssClass = filterRefresh.CssClass + " disabled";
            }
            else
            {
                filterRefresh.ToolTip = FilterResources.RefreshApplyQuickSearch;
            }
            // Same fixed button markup as the configure link, pointing instead at
            // #svg-icon-refresh.
            filterRefresh.Controls.Add(new LiteralControl("<span class=\"button-l\"></span><span class=\"button-c\">" +
                                                           "<span class=\"button-icon\"></span><svg width=\"16\" height=\"16\"><use xlink:href=\"#svg-icon-refresh\" /></svg>" +
                                                           "</span><span class=\"button-r\"></span>"));
            quickSearch.Controls.Add(filterRefresh);

            return parentContainer;
        }
    }
}
