/*
 * Builds and writes the HTML for a picker collection's grid-layout settings panel. The panel has a
 * simple/grid radio choice and three side-by-side panes: available columns grouped under four
 * category headings, move-right/move-left arrows, and a selected-columns list with move up/down
 * buttons. RenderControl constructs the whole tree of generic HTML controls on each call and fills
 * both column lists from Worklist.GetWorklistColumns(). It uses columnToListItem for each entry: a
 * plain item for the available lists, and a table-row item with a width textbox for the selected
 * list. Nothing is kept between calls; the tree is wrapped in a PanelInternal and rendered
 * straight to the writer.
 */
namespace SourceCode.Forms.Controls.Web.ControlPack.PickerCollection
{
    #region using

    using SourceCode.Forms.Controls.Web.SDK.Attributes;
    using System.Web.UI;
    using System.Web.UI.HtmlControls;
    using Resources = SourceCode.Forms.Controls.Web.ControlPack.Properties;

    #endregion using

    /// <summary>
    /// Property-config control for the grid layout settings, tagged with a client-script attribute
    /// that names a grid layout settings script resource; the CSS classes written here are the
    /// hooks that markup and script share.
    /// </summary>
    [ClientScript("SourceCode.Forms.Controls.Web.ControlPack.PickerCollection.Resources.JS.PickerCollectionGridLayoutSettingsConfig.js")]
    internal class ColumnConfig : ControlPackBasePropertyConfig
    {
        /// <summary>
        /// Builds the full markup tree bottom-up, attaching children to parents as it goes, then
        /// renders it once through the outer panel. None of these controls are added to this
        /// control's own Controls collection, so they exist only for the length of this call.
        /// </summary>
        public override void RenderControl(HtmlTextWriter writer)
        {
            // Outer container and the only control rendered directly; everything else reaches the
            // writer as one of its descendants.
            PanelInternal control = new PanelInternal
            {
                ControlID = "picker-collection-layout-configuration-panel-internal"
            };

            // Root div for the settings UI; its two children, the grid-type section and the pane
            // container, are attached near the end in that order.
            HtmlGenericControl divWrapperContainer = new HtmlGenericControl("div");
            divWrapperContainer.Attributes.Add("class", "picker-collection-grid-layout-settings-container");
            // The unselectable attribute keeps text selection off in browsers that honor it; the
            // same attribute is set on the center pane and on each column value div.
            divWrapperContainer.Attributes.Add("unselectable", "on");
            //
            // Grid type Section
            //

            HtmlGenericControl div = new HtmlGenericControl("div");
            div.Attributes.Add("class", "picker-collection-grid-layout-settings-grid-type-section");

            // Two-item list of radio inputs, each wrapped in a label, offering the simple or grid
            // layout type; the value attributes "simple" and "grid" are what distinguish them.
            HtmlGenericControl ul = new HtmlGenericControl("ul");
            HtmlGenericControl li1 = new HtmlGenericControl("li");
            HtmlGenericControl li2 = new HtmlGenericControl("li");

            HtmlGenericControl label1 = new HtmlGenericControl("label");
            HtmlGenericControl radio1 = new HtmlGenericControl("input");
            radio1.Attributes.Add("class", "picker-collection-grid-layout-settings-grid-type-radio-simple");
            radio1.Attributes.Add("type", "radio");
            radio1.Attributes.Add("value", "simple");
            // Display text for each radio comes from the localized PickerCollection resources
            // rather than a literal.
            radio1.InnerText = Resources.PickerCollection.Simple;

            HtmlGenericControl label2 = new HtmlGenericControl("label");
            HtmlGenericControl radio2 = new HtmlGenericControl("input");
            radio2.Attributes.Add("class", "picker-collection-grid-layout-settings-grid-type-radio-grid");
            radio2.Attributes.Add("type", "radio");
            radio2.Attributes.Add("value", "grid");
            radio2.InnerText = Resources.PickerCollection.Grid;

            label1.Controls.Add(radio1);
            label2.Controls.Add(radio2);

            li1.Controls.Add(label1);
            li2.Controls.Add(label2);

            ul.Controls.Add(li1);
            ul.Controls.Add(li2);
            div.Controls.Add(ul);

            //
            // Left Pane
            //

            HtmlGenericControl divLeftMostPane = new HtmlGenericControl("div");
            // Left pane: a header reading "Available Columns" followed by a body holding the four
            // category groups.
            divLeftMostPane.Attributes.Add("class", "picker-collection-grid-layout-settings-available-columns-pane");

            HtmlGenericControl divLeftHeader = new HtmlGenericControl("div");
            // Each header and body div carries a specific class plus a shared one (…-header or
            // …-body), so the three panes can be styled alike or individually.
            divLeftHeader.Attributes.Add("class", "picker-collection-grid-layout-settings-available-columns-header picker-collection-grid-layout-settings-header");


            HtmlGenericControl spanTextHeader = new HtmlGenericControl("span")
            {
                InnerText = "Available Columns"
            };
            divLeftHeader.Controls.Add(spanTextHeader);

            HtmlGenericControl divLeftBody = new HtmlGenericControl("div");
            divLeftBody.Attributes.Add("class", "picker-collection-grid-layout-settings-available-columns-body picker-collection-grid-layout-settings-body");

            divLeftMostPane.Controls.Add(divLeftHeader);
            divLeftMostPane.Controls.Add(divLeftBody);

            // Each category follows the same pattern: a sub-header div with its localized label,
            // then a wrapper div holding an empty ul. That ul is filled later by the column loop.
            HtmlGenericControl divPopularSubHeader = new HtmlGenericControl("div");
            divPopularSubHeader.Attributes.Add("class", "picker-collection-grid-layout-settings-sub-header");
            HtmlGenericControl spanPopularTextHeader = new HtmlGenericControl("span")
            {
                InnerText = Resources.PickerCollection.Popular
            };
            divPopularSubHeader.Controls.Add(spanPopularTextHeader);

            HtmlGenericControl divPopularCategory = new HtmlGenericControl("div");
            divPopularCategory.Attributes.Add("class", "picker-collection-grid-layout-settings-available-columns-category-popular picker-collection-grid-layout-settings-available-columns-category-item-wrapper");

            // Left empty here; the loop below adds one item to it for each column whose category
            // matches the Popular resource string.
            HtmlGenericControl ulPopularList = new HtmlGenericControl("ul");
            divPopularCategory.Controls.Add(ulPopularList);

            HtmlGenericControl divTaskSubHeader = new HtmlGenericControl("div");
            divTaskSubHeader.Attributes.Add("class", "picker-collection-grid-layout-settings-sub-header");
            HtmlGenericControl spanTaskTextHeader = new HtmlGenericControl("span")
            {
                InnerText = Resources.PickerCollection.Task
            };
            divTaskSubHeader.Controls.Add(spanTaskTextHeader);

            HtmlGenericControl divTaskCategory = new HtmlGenericControl("div");
            divTaskCategory.Attributes.Add("class", "picker-collection-grid-layout-settings-available-columns-category-task picker-collection-grid-layout-settings-available-columns-category-item-wrapper");

            HtmlGenericControl ulTaskList = new HtmlGenericControl("ul");
            divTaskCategory.Controls.Add(ulTaskList);

            HtmlGenericControl divEventSubHeader = new HtmlGenericControl("div");
            divEventSubHeader.Attributes.Add("class", "picker-collection-grid-layout-settings-sub-header");
            HtmlGenericControl spanEventTextHeader = new HtmlGenericControl("span")
            {
                InnerText = Resources.PickerCollection.Event
            };
            divEventSubHeader.Controls.Add(spanEventTextHeader);

            HtmlGenericControl divEventCategory = new HtmlGenericControl("div");
            divEventCategory.Attributes.Add("class", "picker-collection-grid-layout-settings-available-columns-category-event picker-collection-grid-layout-settings-available-columns-category-item-wrapper");

            HtmlGenericControl ulEventList = new HtmlGenericControl("ul");
            divEventCategory.Controls.Add(ulEventList);

            HtmlGenericControl divActivitySubHeader = new HtmlGenericControl("div");
            divActivitySubHeader.Attributes.Add("class", "picker-collection-grid-layout-settings-sub-header");
            HtmlGenericControl spanActivityTextHeader = new HtmlGenericControl("span")
            {
                InnerText = Resources.PickerCollection.Activity
            };
            divActivitySubHeader.Controls.Add(spanActivityTextHeader);

            HtmlGenericControl divActivityCategory = new HtmlGenericControl("div");
            divActivityCategory.Attributes.Add("class", "picker-collection-grid-layout-settings-available-columns-category-activity picker-collection-grid-layout-settings-available-columns-category-item-wrapper");

            HtmlGenericControl ulActivityList = new HtmlGenericControl("ul");
            divActivityCategory.Controls.Add(ulActivityList);

            // Appended in pairs so each category heading sits directly above its own list:
            // Popular, Task, Event, Activity.
            divLeftBody.Controls.Add(divPopularSubHeader);
            divLeftBody.Controls.Add(divPopularCategory);
            divLeftBody.Controls.Add(divTaskSubHeader);
            divLeftBody.Controls.Add(divTaskCategory);
            divLeftBody.Controls.Add(divEventSubHeader);
            divLeftBody.Controls.Add(divEventCategory);
            divLeftBody.Controls.Add(divActivitySubHeader);
            divLeftBody.Controls.Add(divActivityCategory);


            //
            // Center Pane
            //
            HtmlGenericControl divCenterPane = new HtmlGenericControl("div");
            // Narrow middle pane holding only the two arrow anchors that move a column between the
            // available and selected panes.
            divCenterPane.Attributes.Add("class", "picker-collection-grid-layout-settings-center-pane");
            divCenterPane.Attributes.Add("unselectable", "on");

            HtmlGenericControl divCenterBody = new HtmlGenericControl("div");
            divCenterBody.Attributes.Add("class", "picker-collection-grid-layout-settings-center-pane-body picker-collection-grid-layout-settings-body");

            // Right and left anchors carry a title tooltip and an icon span but no text; the arrow
            // is drawn by the icon class.
            HtmlGenericControl rightMoveTag = new HtmlGenericControl("a");
            rightMoveTag.Attributes.Add("class", "picker-collection-grid-layout-settings-move-item-right");
            rightMoveTag.Attributes.Add("title", "Move column right");

            HtmlGenericControl rightIconSpan = new HtmlGenericControl("span");
            rightIconSpan.Attributes.Add("class", "picker-collection-grid-layout-settings-move-item-right-icon");
            rightIconSpan.Attributes.Add("href", "javascript:void(0);");

            rightMoveTag.Controls.Add(rightIconSpan);

            HtmlGenericControl leftMoveTag = new HtmlGenericControl("a");
            leftMoveTag.Attributes.Add("class", "picker-collection-grid-layout-settings-move-item-left");
            leftMoveTag.Attributes.Add("title", "Move column left");

            HtmlGenericControl leftIconSpan = new HtmlGenericControl("span");
            leftIconSpan.Attributes.Add("class", "picker-collection-grid-layout-settings-move-item-left-icon");
            leftIconSpan.Attributes.Add("href", "javascript:void(0);");

            leftMoveTag.Controls.Add(leftIconSpan);


            divCenterBody.Controls.Add(rightMoveTag);
            divCenterBody.Controls.Add(leftMoveTag);

            divCenterPane.Controls.Add(divCenterBody);

            //
            // Selected Column Pane
            //

            HtmlGenericControl divSelectedPane = new HtmlGenericControl("div");
            // Right pane holding the selected-columns header, a move up/down toolbar and the list
            // of selected columns.
            divSelectedPane.Attributes.Add("class", "picker-collection-grid-layout-settings-selected-columns-pane");

            HtmlGenericControl divSelectedColumnHeader = new HtmlGenericControl("div");
            divSelectedColumnHeader.Attributes.Add("class", "picker-collection-grid-layout-settings-selected-columns-header picker-collection-grid-layout-settings-right-pane picker-collection-grid-layout-settings-header");

            HtmlGenericControl divSelectedTextHeader = new HtmlGenericControl("span")
            {
                InnerText = "Selected Columns"
            };
            divSelectedColumnHeader.Controls.Add(divSelectedTextHeader);

            HtmlGenericControl divSelectedColumnBody = new HtmlGenericControl("div");
            divSelectedColumnBody.Attributes.Add("class", "picker-collection-grid-layout-settings-selected-columns-body picker-collection-grid-layout-settings-right-pane picker-collection-grid-layout-settings-body");

            // Shared target for every column in the loop, so it ends with as many items as
            // GetWorklistColumns returns.
            HtmlGenericControl ulSeclectedColumnList = new HtmlGenericControl("ul");
            divSelectedColumnBody.Controls.Add(ulSeclectedColumnList);

            HtmlGenericControl divSelectedColumnUpAndDown = new HtmlGenericControl("div");
            divSelectedColumnUpAndDown.Attributes.Add("class", "picker-collection-grid-layout-settings-selected-columns-column-move-section picker-collection-grid-layout-settings-right-pane picker-collection-grid-layout-settings-header");

            HtmlGenericControl aMoveDownTag = new HtmlGenericControl("a");
            // Move buttons pair the shared toolbar-button class with a specific move-down or
            // move-up class, each holding an icon span and a text span.
            aMoveDownTag.Attributes.Add("class", "toolbar-button picker-collection-grid-layout-settings-move-down");
            aMoveDownTag.Attributes.Add("href", "javascript:void(0);");
            aMoveDownTag.Attributes.Add("title", "Move column down");

            HtmlGenericControl spanDownIconTag = new HtmlGenericControl("span");
            spanDownIconTag.Attributes.Add("class", "picker-collection-grid-layout-settings-move-down-icon");
            HtmlGenericControl spanDownTextTag = new HtmlGenericControl("span")
            {
                InnerText = "Move Down"
            };

            aMoveDownTag.Controls.Add(spanDownIconTag);
            aMoveDownTag.Controls.Add(spanDownTextTag);

            // Divider span placed between the Move Down and Move Up buttons by the add order
            // below.
            HtmlGenericControl dividerTag = new HtmlGenericControl("span");
            dividerTag.Attributes.Add("class", "picker-collection-grid-column-header-divider");

            HtmlGenericControl aMoveUpTag = new HtmlGenericControl("a");
            aMoveUpTag.Attributes.Add("class", "toolbar-button picker-collection-grid-layout-settings-move-up");
            aMoveUpTag.Attributes.Add("href", "javascript:void(0);");
            aMoveUpTag.Attributes.Add("title", "Move column up");

            HtmlGenericControl spanUpIconTag = new HtmlGenericControl("span");
            spanUpIconTag.Attributes.Add("class", "picker-collection-grid-layout-settings-move-up-icon");
            HtmlGenericControl spanUpTextTag = new HtmlGenericControl("span")
            {
                InnerText = "Move Up"
            };

            aMoveUpTag.Controls.Add(spanUpIconTag);
            aMoveUpTag.Controls.Add(spanUpTextTag);

            // Toolbar order is Move Down, divider, Move Up.
            divSelectedColumnUpAndDown.Controls.Add(aMoveDownTag);
            divSelectedColumnUpAndDown.Controls.Add(dividerTag);
            divSelectedColumnUpAndDown.Controls.Add(aMoveUpTag);

            // Added as header, then toolbar, then body, so the up/down buttons render above the
            // selected list and not below it.
            divSelectedPane.Controls.Add(divSelectedColumnHeader);
            divSelectedPane.Controls.Add(divSelectedColumnUpAndDown);
            divSelectedPane.Controls.Add(divSelectedColumnBody);

            // Each column becomes two list items: one in its category list in the left pane and
            // one in the selected list. Both are built from the same value and key.
            foreach (var column in Worklist.GetWorklistColumns())
            {
                // Stays null unless the column's category equals one of the four resource strings;
                // the Add below dereferences it, so every returned column must carry one of those
                // categories.
                HtmlGenericControl columnCategory = null;
                // These are separate ifs, not else-ifs, so if two resource strings were equal the
                // later match would win. For example, a column whose category equals the Task
                // string ends up in ulTaskList.
                if (column.category == Resources.PickerCollection.Popular)
                    columnCategory = ulPopularList;
                if (column.category == Resources.PickerCollection.Task)
                    columnCategory = ulTaskList;
                if (column.category == Resources.PickerCollection.Event)
                    columnCategory = ulEventList;
                if (column.category == Resources.PickerCollection.Activity)
                    columnCategory = ulActivityList;

                HtmlGenericControl selectedColumnCategory = ulSeclectedColumnList;

                // The left-pane copy uses the plain list-item shape and the selected-pane copy
                // uses the table-row shape with a width textbox.
                columnCategory.Controls.Add(columnToListItem(column.value, column.key));
                selectedColumnCategory.Controls.Add(columnToListItem(column.value, column.key, true));
            }

            //
            // Table Creation to align all three panes in one row
            //

            HtmlGenericControl disableOverlay = new HtmlGenericControl("div");
            // The overlay div is added to the pane container before the table, so it precedes all
            // three panes in the markup.
            disableOverlay.Attributes.Add("class", "picker-collection-grid-layout-settings-disable-overlay");

            HtmlGenericControl paneContainer = new HtmlGenericControl("div");
            paneContainer.Attributes.Add("class", "picker-collection-grid-layout-settings-pane-container");

            // A single-row table holds the available, center and selected panes as three cells
            // left to right.
            HtmlGenericControl paneContainerTable = new HtmlGenericControl("table");
            paneContainerTable.Attributes.Add("class", "container-table");

            HtmlGenericControl paneContainerRow = new HtmlGenericControl("tr");

            HtmlGenericControl paneContainerAvailableColumnPane = new HtmlGenericControl("td");
            paneContainerAvailableColumnPane.Attributes.Add("class", "available-column-pane");

            HtmlGenericControl paneContainerCenterPane = new HtmlGenericControl("td");
            paneContainerCenterPane.Attributes.Add("class", "center-column-pane");

            HtmlGenericControl paneContainerSelectedColumnPane = new HtmlGenericControl("td");
            paneContainerSelectedColumnPane.Attributes.Add("class", "selected-column-pane");


            paneContainerAvailableColumnPane.Controls.Add(divLeftMostPane);
            paneContainerCenterPane.Controls.Add(divCenterPane);
            paneContainerSelectedColumnPane.Controls.Add(divSelectedPane);

            // Cell order fixes the on-screen order: available columns, arrows, selected columns.
            paneContainerRow.Controls.Add(paneContainerAvailableColumnPane);
            paneContainerRow.Controls.Add(paneContainerCenterPane);
            paneContainerRow.Controls.Add(paneContainerSelectedColumnPane);

            paneContainerTable.Controls.Add(paneContainerRow);

            paneContainer.Controls.Add(disableOverlay);
            paneContainer.Controls.Add(paneContainerTable);

            // Add child controls to Div Wrapper container

            divWrapperContainer.Controls.Add(div);
            // The pane container follows the grid-type radio section inside the wrapper.
            divWrapperContainer.Controls.Add(paneContainer);

            control.Controls.Add(divWrapperContainer);
            // Rendering the panel writes the entire tree to the writer in one pass.
            control.RenderControl(writer);
        }

        /// <summary>
        /// Builds one column entry as an li carrying the columns-item class. With isTableRow false
        /// it holds a value div and a key div; with isTableRow true those two divs sit in the first
        /// cell of a one-row table and a width textbox sits in the second. The li itself is
        /// returned as a Control.
        /// </summary>
        public Control columnToListItem(string value, string key, bool isTableRow = false)
        {
            // Default path, used for the available-column lists. The value div comes first and the
            // key div second; both have InnerText set, so the text is written HTML-encoded.
            if (!isTableRow)
            {
                HtmlGenericControl li = new HtmlGenericControl("li");
                li.Attributes.Add("class", "picker-collection-grid-layout-settings-columns-item");

                HtmlGenericControl divValue = new HtmlGenericControl("div");
                divValue.Attributes.Add("class", "picker-collection-grid-layout-settings-columns-item-value");
                divValue.Attributes.Add("unselectable", "on");
                divValue.InnerText = value;

                HtmlGenericControl divKey = new HtmlGenericControl("div");
                divKey.Attributes.Add("class", "picker-collection-grid-layout-settings-columns-item-key");
                divKey.InnerText = key;

                li.Controls.Add(divValue);
                li.Controls.Add(divKey);
                return li;
            }
            else
            {
                // Table-row path, used for the selected list; it repeats the same value/key divs
                // so both shapes share their classes.
                HtmlGenericControl li = new HtmlGenericControl("li");
                li.Attributes.Add("class", "picker-collection-grid-layout-settings-columns-item");

                HtmlGenericControl tableForRow = new HtmlGenericControl("table");

                HtmlGenericControl trTag = new HtmlGenericControl("tr");

                HtmlGenericControl firstTd = new HtmlGenericControl("td");
                firstTd.Attributes.Add("class", "picker-collection-grid-layout-settings-columns-item-firstcol");

                HtmlGenericControl divValue = new HtmlGenericControl("div");
                divValue.Attributes.Add("class", "picker-collection-grid-layout-settings-columns-item-value");
                divValue.Attributes.Add("unselectable", "on");
                divValue.InnerText = value;

                HtmlGenericControl divKey = new HtmlGenericControl("div");
                divKey.Attributes.Add("class", "picker-collection-grid-layout-settings-columns-item-key");
                divKey.InnerText = key;

                firstTd.Controls.Add(divValue);
                firstTd.Controls.Add(divKey);

                HtmlGenericControl secondTd = new HtmlGenericControl("td");

                // Width input for the column, rendered with a class, a localized Width placeholder
                // and the column key.
                TextBoxInternal tb = new TextBoxInternal
                {
                };
                tb.Attributes.Add("class", "picker-collection-grid-layout-settings-columns-item-widthtb");
                // The data-key attribute ties each width textbox to its column's key, because the
                // textbox itself has no other identifier that marks the column.
                tb.Attributes.Add("data-key", key);
                tb.Attributes.Add("placeholder", Resources.PickerCollection.Width);

                secondTd.Controls.Add(tb);

                trTag.Controls.Add(firstTd);
                trTag.Controls.Add(secondTd);

                tableForRow.Controls.Add(trTag);
                li.Controls.Add(tableForRow);


                return li;

            }

        }
    }
}
