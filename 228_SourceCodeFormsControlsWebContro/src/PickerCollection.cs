/*
 * Builds the server-rendered configuration panels for a worklist picker: a checklist of action
 * menu items and a two-tab filter and sorting editor. FilterConfig lays out a filter grid and a
 * sort grid and gives each column a FieldTemplate. The key string of that template decides which
 * editor, a drop-down or a text box, the grid instantiates for the column. ActionMenuItemConfig
 * turns each entry of PickerCollection.ActionMenuItemList into a checkbox after a leading "All"
 * box. Both config classes carry a ClientScript attribute naming an embedded script resource, so
 * renaming an ID or CSS class here changes the markup any such script sees.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web;
using SourceCode.Forms.Controls.Web.ControlPack.Properties;
using SourceCode.Forms.Web.Controls;
using SourceCode.Forms.Web.Controls.Input;
using SourceCode.Forms.Controls.Web.SDK.Attributes;
using SourceCode.Forms.Controls.Web.SDK;

namespace SourceCode.Forms.Controls.Web.ControlPack
{
    /// <summary>
    /// Grid edit template whose editor is chosen by the exact, case-sensitive key passed to the
    /// constructor; an unknown key instantiates nothing.
    /// </summary>
    internal class FieldTemplate : ITemplate
    {
        string fieldName;
        public FieldTemplate(string name)
        {
            fieldName = name;
        }

        /// <summary>
        /// Called for an edit cell. Each recognised key adds a single control to the container, and
        /// the branches that end in return behave the same as those that end in break.
        /// </summary>
        public void InstantiateIn(Control container)
        {
            switch (fieldName)
            {
                case "Field":
                    {
                        // Keys are localized display names and values are workflow fields. Add
                        // throws ArgumentException if two resource strings resolve to the same
                        // text, so the twenty names must stay distinct in every culture.
                        Dictionary<string, SourceCode.Workflow.Client.WCField> properties = new Dictionary<string, SourceCode.Workflow.Client.WCField>();
                        properties.Add(Properties.PickerCollection.ActivityDescription, SourceCode.Workflow.Client.WCField.ActivityDescription);
                        properties.Add(Properties.PickerCollection.ActivityMetadata, SourceCode.Workflow.Client.WCField.ActivityMetadata);
                        properties.Add(Properties.PickerCollection.ActivityName, SourceCode.Workflow.Client.WCField.ActivityName);
                        properties.Add(Properties.PickerCollection.ActivityStartDate, SourceCode.Workflow.Client.WCField.ActivityStartDate);
                        properties.Add(Properties.PickerCollection.Data, SourceCode.Workflow.Client.WCField.Data);
                        properties.Add(Properties.PickerCollection.Folio, SourceCode.Workflow.Client.WCField.Folio);
                        properties.Add(Properties.PickerCollection.EventDescription, SourceCode.Workflow.Client.WCField.EventDescription);
                        properties.Add(Properties.PickerCollection.EventMetaData, SourceCode.Workflow.Client.WCField.EventMetadata);
                        properties.Add(Properties.PickerCollection.EventName, SourceCode.Workflow.Client.WCField.EventName);
                        properties.Add(Properties.PickerCollection.EventStartDate, SourceCode.Workflow.Client.WCField.EventStartDate);
                        properties.Add(Properties.PickerCollection.Priority, SourceCode.Workflow.Client.WCField.Priority);
                        properties.Add(Properties.PickerCollection.SerialNumber, SourceCode.Workflow.Client.WCField.SerialNumber);
                        properties.Add(Properties.PickerCollection.Status, SourceCode.Workflow.Client.WCField.Status);
                        properties.Add(Properties.PickerCollection.ProcessDescription, SourceCode.Workflow.Client.WCField.ProcessDescription);
                        properties.Add(Properties.PickerCollection.ProcessFolder, SourceCode.Workflow.Client.WCField.ProcessFolder);
                        properties.Add(Properties.PickerCollection.ProcessFullName, SourceCode.Workflow.Client.WCField.ProcessFullName);
                        properties.Add(Properties.PickerCollection.ProcessMetadata, SourceCode.Workflow.Client.WCField.ProcessMetadata);
                        properties.Add(Properties.PickerCollection.ProcessName, SourceCode.Workflow.Client.WCField.ProcessName);
                        properties.Add(Properties.PickerCollection.ProcessStartDate, SourceCode.Workflow.Client.WCField.ProcessStartDate);
                        properties.Add(Properties.PickerCollection.ProcessStatus, SourceCode.Workflow.Client.WCField.ProcessStatus);
                        SelectBox fieldDropDownList = new SelectBox("filter-picker-field");
                        // Options are sorted by their localized label with the default string
                        // comparison, so the order follows the current culture rather than the
                        // insertion order above.
                        foreach (KeyValuePair<string, SourceCode.Workflow.Client.WCField> item in properties.OrderBy(x => x.Key))
                        {
                            // The localized name is the second argument and the WCField name from
                            // ToString, for example "Folio", is the third. These are the same
                            // slots the operator drop-downs fill with resource text and fixed
                            // names such as "Equal".
                            Option option = new Option("field1", item.Key, item.Value.ToString());
                            fieldDropDownList.Controls.Add(option);
                        }
                        container.Controls.Add(fieldDropDownList);
                        return;
                    }

                // Sort fields come from the worklist column list at render time, in the order
                // GetWorklistColumns returns them, unlike the alphabetised Field list.
                case "SortFields":
                    {
                        SelectBox sortingDropDown = new SelectBox("filter-picker-sort-field");
                        foreach (Worklist.WorklistColumn item in Worklist.GetWorklistColumns())
                        {
                            // Each column's key fills both the first and the third argument, with
                            // its value as the second.
                            Option option = new Option(item.key, item.value, item.key);
                            sortingDropDown.Controls.Add(option);
                        }
                        container.Controls.Add(sortingDropDown);
                        return;

                    }

                // The four comparison options pair translatable resource labels with the fixed
                // names Like, Equal, NotLike and NotEqual.
                case "CompOperator":
                    {
                        SelectBox CompareDropDownList = new SelectBox("filter-picker-compare-operator");
                        Option LikeOption = new Option("field1", Properties.PickerCollection.Contains, "Like");
                        CompareDropDownList.Controls.Add(LikeOption);
                        Option EQOption = new Option("field1", Properties.PickerCollection.Equal, "Equal");
                        CompareDropDownList.Controls.Add(EQOption);
                        Option notlkOption = new Option("field1", Properties.PickerCollection.NotContains, "NotLike");
                        CompareDropDownList.Controls.Add(notlkOption);
                        Option noteqOption = new Option("field1", Properties.PickerCollection.NotEquals, "NotEqual");
                        CompareDropDownList.Controls.Add(noteqOption);
                        container.Controls.Add(CompareDropDownList);
                        break;
                    }

                // Free-text value editor. Its data-type attribute is always the literal String,
                // whatever field is chosen in the same row.
                case "value":
                    {
                        Textbox tb = new Textbox();
                        tb.ID = "filter-picker-value";
                        tb.Attributes.Add("class", "valuebox");
                        tb.Attributes.Add("data-type", "String");
                        container.Controls.Add(tb);
                        break;
                    }

                // Logical operator choices for joining filter rows, with And added before Or.
                case "logop":
                    {
                        SelectBox logDropDownList = new SelectBox("filter-picker-logical-operator");
                        Option andOption = new Option("field1", Properties.PickerCollection.And, "And");
                        Option orOption = new Option("field1", Properties.PickerCollection.Or, "Or");
                        logDropDownList.Controls.Add(andOption);
                        logDropDownList.Controls.Add(orOption);
                        container.Controls.Add(logDropDownList);
                        break;
                    }

                // Sort direction choices, Ascending before Descending, each with a fixed name
                // beside its localized label.
                case "Order":
                    {
                        SelectBox sortDropDown = new SelectBox("filter-picker-sort-order");
                        Option ascendOption = new Option("field1", Properties.PickerCollection.Ascending, "Ascending");
                        sortDropDown.Controls.Add(ascendOption);
                        Option descendOption = new Option("field1", Properties.PickerCollection.Descending, "Descending");
                        sortDropDown.Controls.Add(descendOption);
                        container.Controls.Add(sortDropDown);
                        break;
                    }
                // Unrecognised keys add no control, so the cell is left without an editor.
                default:
                    {
                        break;
                    }
            }
        }
    }


    /// <summary>
    /// Renders the action menu item checklist, and the ClientScript attribute names the embedded
    /// script resource tied to this config.
    /// </summary>
    [ClientScript("SourceCode.Forms.Controls.Web.ControlPack.PickerCollection.Resources.JS.PickerCollectionActionMenuItemConfig.js")]
    internal class ActionMenuItemConfig : ControlPackBasePropertyConfig
    {

        /// <summary>
        /// Renders the config panel.
        /// </summary>
        public override void RenderControl(HtmlTextWriter writer)
        {
            // The panel is built on every call and written straight to the writer, and no state is
            // kept on the instance.
            SourceCode.Forms.Controls.Web.PanelInternal panelBody = new SourceCode.Forms.Controls.Web.PanelInternal();
            panelBody.ControlID = "worklistActionMenuItemPicker";
            panelBody.CssClass = "worklist-action-menu-item-picker-body";

            System.Web.UI.HtmlControls.HtmlGenericControl ul = new System.Web.UI.HtmlControls.HtmlGenericControl("ul");
            ul.Attributes.Add("class", "worklist-action-menu-item-list");

            // The leading entry has the value "All" and the extra class
            // worklist-action-menu-item-checkbox-all. That class sets it apart from the per-item
            // boxes, which share the base class.
            System.Web.UI.HtmlControls.HtmlGenericControl listItemAll = new System.Web.UI.HtmlControls.HtmlGenericControl("li");
            System.Web.UI.HtmlControls.HtmlGenericControl labelAll = new System.Web.UI.HtmlControls.HtmlGenericControl("label");
            labelAll.Attributes.Add("class", "worklist-action-menu-item-label");
            System.Web.UI.HtmlControls.HtmlGenericControl checkBoxAll = new System.Web.UI.HtmlControls.HtmlGenericControl("input");
            checkBoxAll.Attributes.Add("type", "checkbox");
            checkBoxAll.Attributes.Add("class", "worklist-action-menu-item-checkbox worklist-action-menu-item-checkbox-all");
            checkBoxAll.Attributes.Add("value", "All");
            // The caption is set as the inner text of the input element, not of the label.
            checkBoxAll.InnerText = SourceCode.Forms.Controls.Web.ControlPack.Properties.PickerCollection.ActionMenuItemAll;
            labelAll.Controls.Add(checkBoxAll);
            listItemAll.Controls.Add(labelAll);
            ul.Controls.Add(listItemAll);

            // One checkbox is added per configured menu item, in list order; an empty list leaves
            // only the All entry.
            foreach(PickerCollection.ActionMenuItem menuItem in PickerCollection.ActionMenuItemList.menuItem)
            {
                System.Web.UI.HtmlControls.HtmlGenericControl listItem = new System.Web.UI.HtmlControls.HtmlGenericControl("li");
                System.Web.UI.HtmlControls.HtmlGenericControl label = new System.Web.UI.HtmlControls.HtmlGenericControl("label");
                label.Attributes.Add("class", "worklist-action-menu-item-label");
                System.Web.UI.HtmlControls.HtmlGenericControl checkBox = new System.Web.UI.HtmlControls.HtmlGenericControl("input");
                checkBox.Attributes.Add("type", "checkbox");
                // The class list is the base class, then the item's className, then "default" for
                // default items. For example, className "release" with isDefault true gives
                // "worklist-action-menu-item-checkbox release default".
                checkBox.Attributes.Add("class", "worklist-action-menu-item-checkbox " + menuItem.className + (menuItem.isDefault ? " default" : ""));
                // The referenceId becomes the checkbox value, which is what tells the rendered
                // boxes apart.
                checkBox.Attributes.Add("value", menuItem.referenceId);
                checkBox.InnerText = menuItem.text;
                label.Controls.Add(checkBox);
                listItem.Controls.Add(label);
                ul.Controls.Add(listItem);
            }

            // Only the panel is rendered, so the list reaches the output solely through being a
            // child of panelBody.
            panelBody.Controls.Add(ul);
            panelBody.RenderControl(writer);
        }
    }

    /// <summary>
    /// Renders the filter and sorting editor plus a hidden text box, and the ClientScript attribute
    /// names the embedded script resource for this config.
    /// </summary>
    [ClientScript("SourceCode.Forms.Controls.Web.ControlPack.PickerCollection.Resources.JS.PickerCollectionFilterConfig.js")]
    internal class FilterConfig : ControlPackBasePropertyConfig
    {

        /// <summary>
        ///Construct and Output  "FilterConfig" control 
        /// </summary>
        public override void RenderControl(HtmlTextWriter writer)
        {
            // Outer panel; its MainHeaderFilterConfig attribute carries the localized filter
            // header onto the rendered element.
            SourceCode.Forms.Controls.Web.PanelInternal panelSecondPage = new SourceCode.Forms.Controls.Web.PanelInternal
            {
                ControlID = "FilterConfig_secondPage",
                CssClass = "wrapper"
            };
            
            panelSecondPage.Attributes.Add("MainHeaderFilterConfig",Properties.PickerCollection.FilterHeader);

            // Inner panel that will hold the tab box. Its SelectFilterPropertiesError attribute
            // holds a fixed English message rather than a resource string.
            SourceCode.Forms.Controls.Web.PanelInternal secondPageRePanel = new SourceCode.Forms.Controls.Web.PanelInternal();
            secondPageRePanel.ControlID = "FilterConfig_secondPageInternal";
            secondPageRePanel.CssClass = "wrapper";
            secondPageRePanel.Attributes.Add("SelectFilterPropertiesError","Select Filter Properties.");
            

            // The inner panel is not added to the outer one directly. It is wrapped in a template
            // that becomes the content of a Preload-behaviour panel, and that panel is the outer
            // panel's child.
            SourceCode.Forms.Web.Controls.Panel preloadPanel = new SourceCode.Forms.Web.Controls.Panel();
            preloadPanel.Behavior = SourceCode.Forms.Web.Controls.Panel.Behaviors.Preload;

            panelSecondPage.Controls.Add(preloadPanel);
            
            GenericTemplateImplementation  secondPage = new GenericTemplateImplementation();
            secondPage.InstantiateControls.Add(secondPageRePanel);
            preloadPanel.Content = secondPage;
            

            // Tabs setup
            TabBox tabBox = new TabBox();
            // The tabs are Filters then Sorting, with Filters selected at the start. The body
            // panels added to tabBody further down follow the same order.
            Tabs tabs = new Tabs("tabsfull");

            Tab tabFilter = new Tab("tabFilter", Properties.PickerCollection.Filters)
            {
                TabClass = "sfc-worklist-tab-filter",
                Selected = true,
                Icon = "filter"
            };
            Tab tabColumn = new Tab("tabColumn", Properties.PickerCollection.Sorting)
            {
                Icon = "ordering",
                TabClass = "sfc-worklist-tab-sort"
            };
            

            // Tabbodies setup
            TabBody tabBody = new TabBody("SortBody");

            SourceCode.Forms.Controls.Web.PanelInternal filterTaBpanel = new SourceCode.Forms.Controls.Web.PanelInternal();
           
            filterTaBpanel.ControlID = "FilterConfig_FilterPanel";
            filterTaBpanel.CssClass = "wrapper filter-body-top-border";


            SourceCode.Forms.Controls.Web.PanelInternal ColumnTaBpanel = new SourceCode.Forms.Controls.Web.PanelInternal();
            ColumnTaBpanel.ControlID = "FilterConfig_ColumnPanel";
            ColumnTaBpanel.CssClass = "wrapper";

            //Control Panels for both tabbodies
            //Toolbox for first tab body
            Toolbar toolboxFilter = new Toolbar();
            // Both delete buttons start with the disabled class and TabIndex -1, which takes them
            // out of keyboard order. Only the CSS class marks them as disabled.
            ToolbarButton buttonAdd = new ToolbarButton("btnAddFilter");
            buttonAdd.Text = Properties.PickerCollection.Add;
            buttonAdd.ButtonClass = "toolbar-button toolbar-button-inline add";
            toolboxFilter.Controls.Add(buttonAdd);
            ToolbarButton buttonDel = new ToolbarButton("btnRemoveFilter");
            buttonDel.Text = Properties.PickerCollection.Delete;
            buttonDel.ButtonClass = "toolbar-button toolbar-button-inline delete disabled";
            buttonDel.TabIndex = -1;
            toolboxFilter.Controls.Add(buttonDel);

            filterTaBpanel.Controls.Add(toolboxFilter);

            // Columns 0 to 3 receive their edit templates below by position, so inserting or
            // reordering a column here means moving its template assignment too.
            Grid GridFilter = new Grid();
            GridFilter.ID = "filter-picker-grid-filter";
            GridFilter.Columns.Add(new GridColumn(Properties.PickerCollection.LogicalOperator));
            GridFilter.Columns.Add(new GridColumn(Properties.PickerCollection.Field));
            GridFilter.Columns.Add(new GridColumn(Properties.PickerCollection.Operator));
            GridFilter.Columns.Add(new GridColumn(Properties.PickerCollection.Value));
            // Each FieldTemplate key must be one of the strings handled in InstantiateIn, or that
            // column's cells get no editor.
            GridFilter.Columns[0].EditTemplate = new FieldTemplate("logop");
            GridFilter.Columns[1].EditTemplate = new FieldTemplate("Field");
            GridFilter.Columns[2].EditTemplate = new FieldTemplate("CompOperator");
            GridFilter.Columns[3].EditTemplate = new FieldTemplate("value");

            // The grid sits in a div capped at 165px high, while the tab panel around it keeps a
            // minimum of 240px.
            SourceCode.Forms.Controls.Web.HtmlGenericControlInternal filterContentDiv = new SourceCode.Forms.Controls.Web.HtmlGenericControlInternal();
            filterContentDiv.TagName = "div";
            filterContentDiv.Controls.Add(GridFilter);
            filterContentDiv.Style.Add("max-height", "165px");
            filterContentDiv.Attributes.Add("class", "filter-body-content");

            filterTaBpanel.Controls.Add(filterContentDiv);

            filterTaBpanel.Style.Add("min-height", "240px");


            // second Tabbody
            Toolbar toolboxSorting = new Toolbar();
            // The sort tab mirrors the filter tab: a toolbar with add and disabled delete buttons,
            // then a grid in a height-capped div.
            ToolbarButton buttonAddSort = new ToolbarButton("btnAddSort");
            buttonAddSort.Text = Properties.PickerCollection.Add;
            buttonAddSort.ButtonClass = "toolbar-button toolbar-button-inline add";
            toolboxSorting.Controls.Add(buttonAddSort);
            ToolbarButton buttonDelSort = new ToolbarButton("btnRemoveSort");
            buttonDelSort.Text = Properties.PickerCollection.Delete;
            buttonDelSort.ButtonClass = "toolbar-button toolbar-button-inline delete disabled";
            buttonDelSort.TabIndex = -1;
            toolboxSorting.Controls.Add(buttonDelSort);

            ColumnTaBpanel.Controls.Add(toolboxSorting);

            Grid GridSorting = new Grid();
            GridSorting.ID = "filter-picker-grid-sort";
            GridSorting.Columns.Add(new GridColumn(Properties.PickerCollection.Field));
            GridSorting.Columns.Add(new GridColumn(Properties.PickerCollection.Order));
            // The two sort columns take the SortFields and Order templates, again by index.
            GridSorting.Columns[0].EditTemplate = new FieldTemplate("SortFields");
            GridSorting.Columns[1].EditTemplate = new FieldTemplate("Order");

            // Unlike the filter div, this one gets no filter-body-content class.
            SourceCode.Forms.Controls.Web.HtmlGenericControlInternal columnContentDiv = new SourceCode.Forms.Controls.Web.HtmlGenericControlInternal();
            columnContentDiv.TagName = "div";
            columnContentDiv.Controls.Add(GridSorting);
            columnContentDiv.Style.Add("max-height", "165px");

            ColumnTaBpanel.Controls.Add(columnContentDiv);
            ColumnTaBpanel.Style.Add("min-height", "240px");

            // adding to wrapper
            tabBody.Controls.Add(filterTaBpanel);
            // The filter panel goes first and the column panel second, the same order as the tabs
            // added next.
            tabBody.Controls.Add(ColumnTaBpanel);
            // tabBox structure
            tabs.Controls.Add(tabFilter);
            tabs.Controls.Add(tabColumn);
            tabBox.Controls.Add(tabs);
            tabBox.Controls.Add(tabBody);

            //main wrapper panel
            
            secondPageRePanel.Controls.Add(tabBox);
            // The hidden FilterConfig_propertiesXml text box is not part of the panel tree. It is
            // written directly to the writer before the panel, so it comes ahead of the visible
            // markup.
            TextBoxInternal tb = new TextBoxInternal { ControlID = "FilterConfig_propertiesXml" };
            tb.Style.Add("display", "none");
            tb.RenderControl(writer);
            // Rendering the outer panel writes the whole tree built above in one pass.
            panelSecondPage.RenderControl(writer);
        }
    }
}
