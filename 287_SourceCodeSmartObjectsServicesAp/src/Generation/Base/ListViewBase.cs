/*
 * Builds the grid-based list views of a generated app and the rules that drive them. It sets the
 * list control's properties, adds, sizes and reorders grid columns, and adds an editable Edit row.
 * It also creates Load, Open Detail, Add, Delete, Save, click, state and parameter rules for each
 * list type. AddListViewRules is the entry point for the rules. Most rule builders store their
 * event's DefinitionGuid in iView.EventDefinitionIds under a rule name, and later builders look
 * those names up. Because of this, the order in which AddListViewRules calls them must keep each
 * name registered before its first lookup.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SourceCode.Forms.Authoring;
using SourceCode.Forms.Authoring.Eventing;
using SourceCode.Forms.Authoring.Filters;
using SourceCode.SmartObjects.Authoring;
using System.Data;
using SourceCode.SmartObjects.Client;
using SourceCode.SmartObjects.Services.AppWizard.Generation.Xaml;

namespace SourceCode.SmartObjects.Services.AppWizard.Generation.Base
{
    /// <summary>
    /// Holds static helpers that edit a generated View's controls, layout and events, plus instance
    /// rule builders. The instance builders are the methods that read hn. Every layout helper
    /// reaches the grid by the same path: canvas SectionLayout, then the Body section, then the
    /// first item of its FlowLayout, then that item's GridLayout.
    /// </summary>
    class ListViewBase : ViewBase
    {
        #region Constructor
        public ListViewBase(AppCreator appCreator) : base(appCreator) { }
        #endregion

        #region Protected Methods
        /// <summary>
        /// Returns the first control whose Type is "View", or null when the view has none. The
        /// property setters below edit the control this returns.
        /// </summary>
        protected static Control GetViewControl(View generatedView)
        {
            return generatedView.Controls.Cast<Control>().FirstOrDefault(c => c.Type == "View");
        }

        protected static void SetStandardListViewProperties(View generatedView)
        {
            // Standard lists are read-only with a page size of 5. Because isEditable is false,
            // SetListViewProperties writes PageSize "5".
            SetListViewProperties(generatedView, false, 5);
        }

        protected static void SetEditableListViewProperties(View generatedView)
        {
            // The -1 page size never takes effect here: with isEditable true, the ListEditable
            // branch is taken, so no PageSize property is written.
            SetListViewProperties(generatedView, true, -1);
        }

        protected static void SetListViewProperties(View generatedView, bool isEditable, int pageSize)
        {
            Control newView = GetViewControl(generatedView);
            // Clears the properties first so that a repeated call rebuilds the set instead of
            // appending duplicate names.
            newView.Properties.Clear();
            newView.Properties.Add("ControlName", generatedView.Name);
            newView.Properties.Add("DefaultMethod", "GetList");
            newView.Properties.Add("AlternateRows", "true");
            // Editable and paged are exclusive: an editable list gets ListEditable "all" and no
            // PageSize. A non-editable list gets PageSize only when pageSize is above zero. For
            // example, SetListViewProperties(v, false, 0) writes neither property.
            if (isEditable)
                newView.Properties.Add("ListEditable", "all");
            else if (pageSize > 0)
                newView.Properties.Add("PageSize", pageSize.ToString());
            newView.Properties.Add("MultiSelectAllowed", "false");
        }

        protected static void UniqueNameToPickerEditableListView(View generatedView, IntermediateView iView)
        {
            // Looks up the control registered under "UniqueName" in the intermediate view's
            // control definition ids. That control is turned into a picker and later serves as the
            // source of the change event.
            var uniqueNameAddEdit = RuleHelper.GetControl(iView.ControlDefinitionIds["UniqueName"], generatedView.Controls);
            Source pickerSource = UniqueNameToPicker(generatedView, iView);
            // Sets the picker's display template to show the source's FQN field. OverwriteProperty
            // replaces DisplayTemplate, which UniqueNameToPicker may already have set.
            var template = new FunctionExpression("Template");
            template.Parameters.Add(new PropertyExpression(PropertyExpressionSourceType.Source, "FQN", ExpressionType.String));
            RuleHelper.OverwriteProperty("DisplayTemplate", template.ToXml(), uniqueNameAddEdit.Properties);
            // Builds a rule that fires when the UniqueName picker changes. It then adds the rule
            // to the view and gives it an If handler whose actions copy the chosen item's name
            // into the add/edit row.
            var whenChanged = RuleHelper.WhenXIsChanged(RuleType.View, "When UniqueName AddEdit Picker is Changed", RuleType.View, generatedView.Name, EventSourceType.Control, uniqueNameAddEdit.Guid);
            generatedView.Events.Add(whenChanged);
            var whenChangedIfHandlerIndex = whenChanged.Handlers.Add(RuleHelper.NewIfHandler(RuleType.View));
            // Prefers the DisplayName text box in the Edit row and falls back to FriendlyName. The
            // field lookup on the next line uses the same order, so the target control and the
            // source field normally come from the same naming scheme.
            var uniqueNameAddEditSubmit = GetAddEditRowControl("DisplayName", generatedView.Canvas) ?? GetAddEditRowControl("FriendlyName", generatedView.Canvas);
            var uniqueName = pickerSource.Fields.Cast<Field>().FirstOrDefault(field => field.Name == "DisplayName") ?? pickerSource.Fields.Cast<Field>().FirstOrDefault(field => field.Name == "FriendlyName");
            ActionCollection actions = whenChanged.Handlers[whenChangedIfHandlerIndex].Actions;
            // The transfer maps the picker source's name field to the Edit row control. If neither
            // name exists on either side, one of the two lookups is null and this line
            // dereferences it.
            actions.Add(RuleHelper.TransferData(RuleType.View, generatedView.Guid, RuleHelper.CreateBasicMapping(MappingTargetType.Control, uniqueNameAddEditSubmit.Guid.ToString(), MappingSourceType.Field, uniqueName.Guid.ToString())));
        }

        /// <summary>
        /// Gives every grid column and every "Column" control a width of 25%. Both are set because
        /// the layout column and its matching control each carry their own size.
        /// </summary>
        protected static void SetColumnWidths(View generatedListView)
        {
            foreach (GridColumn column in ((GridLayout)(((SectionLayout)generatedListView.Canvas.Layout).Sections.Cast<Section>().First(sec => sec.SectionType == SectionType.Body).Layout as FlowLayout).Items[0].Layout).Columns)
                column.Size = "25%";

            foreach (Control control in generatedListView.Controls)
            {
                if (control.Type == "Column")
                {
                    // Overwrites any existing Size property on the control. If the control has
                    // none, the loop leaves the flag false and a new Size "25%" is added below, so
                    // each Column control ends up with a Size.
                    bool hasSIproperty = false;
                    foreach (Property cProp in control.Properties)
                    {
                        if (cProp.Name == "Size")
                        {
                            cProp.Value = "25%";
                            hasSIproperty = true;
                        }
                    }
                    if (!hasSIproperty)
                        control.Properties.Add("Size", "25%");
                }
            }
        }

        /// <summary>
        /// Does the same as SetColumnWidths but with 33.3% per column. It fits three-column lists,
        /// where 3 × 33.3 = 99.9%.
        /// </summary>
        protected static void SetColumnWidthsThirds(View generatedListView)
        {
            foreach (GridColumn column in ((GridLayout)(((SectionLayout)generatedListView.Canvas.Layout).Sections.Cast<Section>().First(sec => sec.SectionType == SectionType.Body).Layout as FlowLayout).Items[0].Layout).Columns)
                column.Size = "33.3%";

            foreach (Control control in generatedListView.Controls)
            {
                if (control.Type == "Column")
                {
                    bool hasSIproperty = false;
                    foreach (Property cProp in control.Properties)
                    {
                        if (cProp.Name == "Size")
                        {
                            cProp.Value = "33.3%";
                            hasSIproperty = true;
                        }
                    }
                    if (!hasSIproperty)
                        control.Properties.Add("Size", "33.3%");
                }
            }
        }

        /// <summary>
        /// Appends one column to the body grid and fills the first three rows. Row 0 gets a header
        /// label, row 1 gets a hyperlink or data label bound to controlExpression, and row 2 gets
        /// an empty cell. The grid must already have at least three rows. Every Rows[n] access
        /// below assumes that.
        /// </summary>
        protected static void AddColumn(string columnName, ControlExpression controlExpression, bool isHyperlink, View generatedListView)
        {
            var parentGridLayout = (GridLayout)(((SectionLayout)generatedListView.Canvas.Layout).Sections.Cast<Section>()
                .First(sec => sec.SectionType == SectionType.Body).Layout as FlowLayout).Items[0].Layout;

            // The grid column and its "Column" control share a Guid through SetGuid. This pairing
            // is what lets SetColumnWidths and the column movers treat the control and the layout
            // column as one.
            var gridColumn = parentGridLayout.Columns.Add();
            Control column = new Control();
            column.Name = columnName + " Column";
            column.Type = "Column";
            column.Properties.Add("Size", "25%");
            column.Properties.Add("ControlName", columnName + " Column");
            column.SetGuid(gridColumn.Guid);
            generatedListView.Controls.Add(column);

            // The header row is row 0. Its cell holds a DataLabel whose Text is the column name,
            // so the header reads exactly as the columnName argument.
            GridCell gridCell = parentGridLayout.Rows[0].Cells.Add();
            Control headerCell = new Control();
            headerCell.Type = "Cell";
            headerCell.Name = columnName + " Cell Column 1";
            headerCell.SetGuid(gridCell.Guid);
            generatedListView.Controls.Add(headerCell);
            FlowLayout flowLayout = new FlowLayout();
            gridCell.Layout = flowLayout;
            Control label = new Control();
            label.Name = isHyperlink ? columnName + "Hyperlink Label" : columnName + " Label";
            label.Type = "DataLabel";
            label.Properties.Add("ControlName", isHyperlink ? columnName + " Hyperlink Label" : columnName + " Label");
            label.Properties.Add("Text", columnName);
            label.Properties.Add("LiteralVal", "false");
            generatedListView.Controls.Add(label);
            flowLayout.Items.AddControl(label);

            // Row 1 holds the bound value. A hyperlink column gets a Hyperlink control with
            // watermark text, and any other column gets a text DataLabel. Both store the
            // expression's Guid in ControlExpression and attach the expression object itself.
            GridCell gridCell2 = parentGridLayout.Rows[1].Cells.Add();
            Control headerCell2 = new Control();
            headerCell2.Type = "Cell";
            headerCell2.Name = columnName + " Cell Column Name 2";
            headerCell2.SetGuid(gridCell2.Guid);
            generatedListView.Controls.Add(headerCell2);
            FlowLayout flowLayout2 = new FlowLayout();
            gridCell2.Layout = flowLayout2;
            Control textBoxList = new Control();
            if (isHyperlink)
            {
                textBoxList.Name = columnName + " Hyperlink";
                textBoxList.Type = "Hyperlink";
                textBoxList.Properties.Add("ControlName", columnName + " Hyperlink");
                textBoxList.Properties.Add("DataType", "Hyperlink");
                textBoxList.Properties.Add("WaterMarkText", "Click here to specify hyperlink");
            }
            else
            {
                textBoxList.Name = columnName + " DataLabel";
                textBoxList.Type = "DataLabel";
                textBoxList.Properties.Add("ControlName", columnName + " DataLabel");
                textBoxList.Properties.Add("DataType", "Text");
                textBoxList.Properties.Add("LiteralVal", "false");
            }
            textBoxList.Properties.Add("ControlExpression", controlExpression.Guid.ToString());
            textBoxList.Expression = controlExpression;
            generatedListView.Controls.Add(textBoxList);
            flowLayout2.Items.AddControl(textBoxList);

            // Row 2 gets an empty cell with an empty FlowLayout. This gives that row one cell for
            // each column, like the rows above it.
            GridCell gridCell3 = parentGridLayout.Rows[2].Cells.Add();
            Control headerCell3 = new Control();
            headerCell3.Type = "Cell";
            headerCell3.Name = columnName + " Cell Column Name 3";
            headerCell3.SetGuid(gridCell3.Guid);
            generatedListView.Controls.Add(headerCell3);
            FlowLayout flowLayout3 = new FlowLayout();
            gridCell3.Layout = flowLayout3;
        }

        /// <summary>
        /// Works like the expression-based AddColumn, but places a control the caller has already
        /// built into row 1 instead of creating a label or hyperlink.
        /// </summary>
        protected static void AddColumn(string columnName, Control control, View generatedListView)
        {
            var parentGridLayout = (GridLayout)(((SectionLayout)generatedListView.Canvas.Layout).Sections.Cast<Section>()
                .First(sec => sec.SectionType == SectionType.Body).Layout as FlowLayout).Items[0].Layout;

            var gridColumn = parentGridLayout.Columns.Add();
            Control column = new Control();
            column.Name = columnName + " Column";
            column.Type = "Column";
            column.Properties.Add("Size", "25%");
            column.Properties.Add("ControlName", columnName + " Column");
            column.SetGuid(gridColumn.Guid);
            generatedListView.Controls.Add(column);

            GridCell gridCell = parentGridLayout.Rows[0].Cells.Add();
            Control headerCell = new Control();
            headerCell.Type = "Cell";
            headerCell.Name = columnName + " Cell Column 1";
            headerCell.SetGuid(gridCell.Guid);
            generatedListView.Controls.Add(headerCell);
            FlowLayout flowLayout = new FlowLayout();
            gridCell.Layout = flowLayout;
            Control label = new Control();
            label.Name = columnName + " Label";
            label.Type = "DataLabel";
            label.Properties.Add("ControlName", columnName + " Label");
            label.Properties.Add("Text", columnName);
            label.Properties.Add("LiteralVal", "false");
            generatedListView.Controls.Add(label);
            flowLayout.Items.AddControl(label);

            GridCell gridCell2 = parentGridLayout.Rows[1].Cells.Add();
            Control headerCell2 = new Control();
            headerCell2.Type = "Cell";
            headerCell2.Name = columnName + " Cell Column Name 2";
            headerCell2.SetGuid(gridCell2.Guid);
            generatedListView.Controls.Add(headerCell2);
            FlowLayout flowLayout2 = new FlowLayout();
            gridCell2.Layout = flowLayout2;

            // The control is added to the view's Controls only if its Guid is not already there.
            // This allows a control the caller has already registered, and still places it in the
            // grid cell either way.
            if (!generatedListView.Controls.Contains(control.Guid))
                generatedListView.Controls.Add(control);
            flowLayout2.Items.AddControl(control);

            GridCell gridCell3 = parentGridLayout.Rows[2].Cells.Add();
            Control headerCell3 = new Control();
            headerCell3.Type = "Cell";
            headerCell3.Name = columnName + " Cell Column Name 3";
            headerCell3.SetGuid(gridCell3.Guid);
            generatedListView.Controls.Add(headerCell3);
            FlowLayout flowLayout3 = new FlowLayout();
            gridCell3.Layout = flowLayout3;
        }

        /// <summary>
        /// Appends an Edit-template row to the body grid and mirrors the Display row one cell for
        /// one cell. Each Display cell gets an input control in the new row, and each of those
        /// controls gets an OnChange event. The grid must already have a row whose Template
        /// property is "Display".
        /// </summary>
        protected static void CreateAddEditRow(View generatedView, IntermediateView iView)
        {
            var rowLayout = ((((SectionLayout)generatedView.Canvas.Layout).Sections.Cast<Section>().
                First(sec => sec.SectionType == SectionType.Body).Layout as FlowLayout).Items[0].Layout as GridLayout);
            GridRow gridAddEditRow = rowLayout.Rows.Add();
            Control addEditRow = new Control();
            addEditRow.Properties.Add("Template", "Edit");
            addEditRow.Type = "Row";
            addEditRow.Name = "AddEdit Row";
            addEditRow.DisplayName = "AddEdit Row";
            addEditRow.SetGuid(gridAddEditRow.Guid);
            generatedView.Controls.Add(addEditRow);

            // Finds the Display row by its Template property, not by its position. The loop below
            // then relies on each of its cells having at least one item, because it reads
            // Items[0].
            var displayRow = rowLayout.Rows.Cast<GridRow>().FirstOrDefault(r => r.Properties.Cast<Property>().Any(prop => prop.Name == "Template" && prop.Value == "Display"));
            //For each cell in the child cells collection use the x index and add the same data as the child.
            for (int i = 0; i < displayRow.Cells.Count; i++)
            {
                var cell = gridAddEditRow.Cells.Add();
                Control addEditCell = new Control();
                addEditCell.Type = "Cell";
                // Cell names are numbered by position. With three Display cells, this produces
                // "AddEdit Cell0", "AddEdit Cell1" and "AddEdit Cell2".
                addEditCell.Name = String.Concat("AddEdit Cell", i);
                addEditCell.DisplayName = String.Concat("AddEdit Cell", i);
                addEditCell.SetGuid(cell.Guid);
                generatedView.Controls.Add(addEditCell);

                FlowLayout flowLayout = new FlowLayout();
                FlowItemCollection items = flowLayout.Items;
                gridAddEditRow.Cells[i].Layout = flowLayout;

                // The new control is named after the Display cell's bound field, or after the
                // Display control's own name if no field is bound. The name + " AddEdit " prefix
                // is what GetAddEditRowControl searches for later.
                Field field = displayRow.Cells[i].Items[0].Control.Field;
                string name = field != null ? field.Name : displayRow.Cells[i].Items[0].Control.Name;
                Control control;
                if (field != null)
                {
                    // Memo fields get a text area and all other field types get a text box.
                    // Unbound cells always get a text box, and no Field is set on it.
                    if (field.DataType == DataType.Memo)
                        control = ControlCreator.CreateTextArea(name + " AddEdit Text Area", 6);
                    else
                        control = ControlCreator.CreateTextBox(name + " AddEdit Text Box");
                    // Binds the new control to the view source's field of the same name and
                    // records that field's id in the "Field" property. If the source has no field
                    // with that name, control.Field stays null, and the OnChange transfer below
                    // then gets no mapping.
                    control.Field = generatedView.Source.Fields.Cast<Field>().FirstOrDefault(f => f.Name == name);
                    control.Properties.Add("Field", RuleHelper.GetFieldID(generatedView.Sources, name).ToString());
                }
                else
                {
                    control = ControlCreator.CreateTextBox(name + " AddEdit Text Box");
                }
                items.AddControl(control);
                generatedView.Controls.Add(control);

                // Each input control gets its own OnChange event with one handler. The handler's
                // actions run in the order they are added: transfer the control's value into its
                // field, modify item state, refresh, then execute another rule identified by the
                // view and control ids.
                Event onChangeEvent = new Event()
                {
                    Name = "OnChange",
                    EventType = EventType.System,
                    SourceGuid = control.Guid,
                    SourceType = EventSourceType.Control
                };

                Handler handler = new Handler();
                SourceCode.Forms.Authoring.Eventing.Action action = new SourceCode.Forms.Authoring.Eventing.Action()
                {
                    ActionType = SourceCode.Forms.Authoring.Eventing.ActionType.TransferData,
                    ExecutionType = SourceCode.Forms.Authoring.Eventing.ActionExecutionType.Client
                };
                action.Properties.Add("ViewID", iView.Guid.ToString());
                if (control.Field != null)
                    action.Parameters.Add(new Mapping()
                    {
                        TargetType = MappingTargetType.Field,
                        TargetID = control.Field.Guid.ToString(),
                        SourceType = MappingSourceType.Control,
                        SourceID = control.Guid.ToString()
                    });

                SourceCode.Forms.Authoring.Eventing.Action modifyAction = new SourceCode.Forms.Authoring.Eventing.Action()
                {
                    ExecutionType = SourceCode.Forms.Authoring.Eventing.ActionExecutionType.Client,
                    ActionType = SourceCode.Forms.Authoring.Eventing.ActionType.ModifyItemState
                };
                SourceCode.Forms.Authoring.Eventing.Action refreshAction = new SourceCode.Forms.Authoring.Eventing.Action
                {
                    ExecutionType = SourceCode.Forms.Authoring.Eventing.ActionExecutionType.Client,
                    ActionType = SourceCode.Forms.Authoring.Eventing.ActionType.Refresh
                };

                SourceCode.Forms.Authoring.Eventing.Action viewRuleAction = new SourceCode.Forms.Authoring.Eventing.Action()
                {
                    ExecutionType = SourceCode.Forms.Authoring.Eventing.ActionExecutionType.Client,
                    ActionType = SourceCode.Forms.Authoring.Eventing.ActionType.ExecuteAnotherRule
                };
                viewRuleAction.Properties.Add("ViewID", iView.Guid.ToString());
                viewRuleAction.Properties.Add("ControlID", control.Guid.ToString());

                handler.Actions.Add(action);
                handler.Actions.Add(modifyAction);
                handler.Actions.Add(refreshAction);
                handler.Actions.Add(viewRuleAction);
                onChangeEvent.Handlers.Add(handler);
                generatedView.Events.Add(onChangeEvent);
            }
        }

        protected static Control GetAddEditRowControl(string name, Canvas canvas)
        {
            // Searches the Edit row for the first cell that holds an item whose control name
            // starts with name + " AddEdit ", and returns that cell's first item's control. For
            // example, "SortBy" matches "SortBy AddEdit Text Box" but not "SortByX AddEdit Text
            // Box". The result is null when no cell matches.
            return GetBodyGridRow("Edit", canvas).Cells.Cast<GridCell>().FirstOrDefault(cell => cell.Items.Any(item => item.Control.Name.IndexOf(name + " AddEdit ") == 0))?.Items[0]?.Control;
        }

        /// <summary>
        /// When the Display row has a "SortBy Data Label" cell, the first column becomes 6% wide
        /// and the other columns share the remaining 94% equally. Integer division is used, so with
        /// 5 columns each of the last four gets 94 / 4 = 23%, and the total is 98%.
        /// </summary>
        protected static GridColumnCollection ResizeColumnsAroundSortBy(View generatedView)
        {
            var columns = GetBodyGridLayout(generatedView.Canvas).Columns;
            if (GetBodyGridRow("Display", generatedView.Canvas).Cells.Cast<GridCell>().FirstOrDefault(c => c.Items[0].Control.Name == "SortBy Data Label") != null)
            {
                int sortByWidth = 6;
                columns[0].Size = sortByWidth + "%";
                // The guard avoids dividing by zero when the grid has only one column. In that
                // case only the 6% width is applied.
                if (columns.Count > 1)
                {
                    int colWidth = (100 - sortByWidth) / (columns.Count - 1);
                    for (int i = 1; i < columns.Count; i++)
                        columns[i].Size = colWidth.ToString() + "%";
                }
            }
            // Returns the column collection whether or not it was resized, so callers can keep
            // working with the same columns.
            return columns;
        }

        protected static void SortBySortBy(View generatedView)
        {
            // Runs only when the Display row has a "SortBy Data Label" cell. Every action in the
            // first handler of the "viewrule Load" event that calls GetList is then re-sorted
            // ascending by the SortBy source field.
            if (GetBodyGridRow("Display", generatedView.Canvas).Cells.Cast<GridCell>().FirstOrDefault(c => c.Items[0].Control.Name == "SortBy Data Label") != null)
            {
                foreach (SourceCode.Forms.Authoring.Eventing.Action action in RuleHelper.GetEventByRuleName("viewrule Load", generatedView.Events).Handlers[0].Actions)
                {
                    foreach (Property property in action.Properties)
                    {
                        if (property.Name == "Method" && property.Value == "GetList")
                        {
                            RuleHelper.SortBy(action.Properties, PropertyExpressionSourceType.Source, "SortBy", SourceCode.Forms.Authoring.Filters.SortDirection.Ascending);
                            // Stops scanning this action's properties once its sort has been set,
                            // so each GetList action gets exactly one SortBy call.
                            break;
                        }
                    }
                }
            }
        }

        #region Column movers
        protected static void MoveColumn(Guid fieldId, int index, Canvas canvas)
        {
            // Finds the Display row cell whose first control is bound to the field with this Guid.
            // If no cell is bound to it, a null cell is passed on, and the overload below does
            // nothing.
            MoveColumn(GetBodyGridRow("Display", canvas).Cells.Cast<GridCell>().FirstOrDefault(c => c.Items[0].Control.Field != null && c.Items[0].Control.Field.Guid == fieldId), index, canvas);
        }

        protected static void MoveLastColumn(int index, Canvas canvas)
        {
            // Moves the last Display cell, which is usually a column that was just appended, to
            // the given position.
            MoveColumn(GetBodyGridRow("Display", canvas).Cells.Cast<GridCell>().LastOrDefault(), index, canvas);
        }

        protected static void MoveColumn(GridCell cell, int index, Canvas canvas)
        {
            var rowLayout = GetBodyGridRow("Display", canvas);
            // Nothing happens for a null cell or for an index outside 0 to Count - 1 of the
            // Display row. For example, with 4 cells an index of 4 is ignored.
            if (cell != null && index >= 0 && index < rowLayout.Cells.Count)
            {
                // Move data cells
                var originalIndex = rowLayout.Cells.IndexOf(cell);
                rowLayout.Cells.Remove(cell);
                rowLayout.Cells.Insert(index, cell);
                // Move header cells
                rowLayout = GetBodyGridRow("Header", canvas);
                cell = rowLayout.Cells[originalIndex];
                rowLayout.Cells.Remove(cell);
                rowLayout.Cells.Insert(index, cell);
                // Move columns
                var columns = GetBodyGridLayout(canvas).Columns;
                var column = columns[originalIndex];
                columns.Remove(column);
                columns.Insert(index, column);
            }
        }

        /// <summary>
        /// Moves the Display cell, the Header cell and the grid column at index from to index to,
        /// with no range checks. Both indices must therefore be valid in all three collections.
        /// </summary>
        protected static void MoveColumn(int from, int to, Canvas canvas)
        {
            var rowLayout = GetBodyGridRow("Display", canvas);
            var cell = rowLayout.Cells[from];
            rowLayout.Cells.Remove(cell);
            rowLayout.Cells.Insert(to, cell);

            rowLayout = GetBodyGridRow("Header", canvas);
            cell = rowLayout.Cells[from];
            rowLayout.Cells.Remove(cell);
            rowLayout.Cells.Insert(to, cell);

            var columns = GetBodyGridLayout(canvas).Columns;
            var column = columns[from];
            columns.Remove(column);
            columns.Insert(to, column);
        }
        #endregion
        #endregion

        #region RuleCreation
        /// <summary>
        /// Adds every rule of a list view according to its ListViewType. The build order follows
        /// the name lookups: Load is registered before the parameter rules, Refresh before Delete
        /// and Save, Open Detail before Add, Save before the item-changed rules, and the click rule
        /// before the double-click rule.
        /// </summary>
        protected void AddListViewRules(string friendlyObjectName, ListViewType type, IntermediateAppComponent iAppComponent, View generatedView, IntermediateView iView)
        {
            // The Load rule is created and registered under "viewrule Load" first.
            // AddWhenParentParamChanges and SortBySortBy read it by that name, and it is handed to
            // AddListViewruleCheckState at the end.
            var viewruleLoad = AddStandardListViewLoadRule(iView, iAppComponent.AppComponentType);
            generatedView.Events.Add(viewruleLoad);
            var viewInitEvent = RuleHelper.GetOrCreateInitEvent(RuleType.View, generatedView.Name, generatedView.Guid, generatedView.Events);
            // The view's init event runs the Load rule only if GetOrCreateInitEvent returns an
            // event that already has a handler. Otherwise Load is not wired to init here.
            if (viewInitEvent != null && (viewInitEvent.Handlers.Count > 0))
            {
                RuleHelper.ExecuteAnotherRule(RuleType.View, viewruleLoad.DefinitionGuid, viewInitEvent.Handlers[0]);
            }

            // AddWhenIDDataLabelChanges looks up "viewrule Enable Items" and "viewrule Disable
            // Items" in EventDefinitionIds, so these two rules are built before it.
            generatedView.Events.Add(AddEnableItems(iView, type));
            generatedView.Events.Add(AddDisableItems(iView, type));
            // The refresh rule watches the ID Data Label, and its id is registered under its
            // RuleName. The Delete and Save builders look up "viewrule Refresh" when they are
            // built, so this registration must come before them.
            var refreshEvent = AddViewruleRefresh(generatedView.Name, generatedView.Guid, generatedView.Events, new List<Guid> { iView.ControlDefinitionIds["ID Data Label"] });
            iView.EventDefinitionIds.Add(refreshEvent.Properties["RuleName"], refreshEvent.DefinitionGuid);
            // Editable lists use row actions (EditItem, AddItem, RemoveItem) instead of opening
            // forms. The save rule is added before the item-added and item-changed rules, and
            // before the item-removed rule, because each of those runs "viewrule Save".
            if (type == ListViewType.Editable)
            {
                generatedView.Events.Add(AddEditableListViewruleOpenDetail(iView));
                generatedView.Events.Add(AddEditableListViewruleAdd(iView));
                generatedView.Events.Add(AddEditableListViewruleDelete(friendlyObjectName, iView));
                generatedView.Events.Add(AddEditableListViewruleSave(friendlyObjectName, iView, generatedView));
                generatedView.Events.Add(AddWhenItemIsX("ListItemAdded", "When the View executed List item added", "viewrule Save", iView));
                generatedView.Events.Add(AddWhenItemIsX("ListItemChanged", "When the View executed List item changed", "viewrule Save", iView));
                generatedView.Events.Add(AddWhenItemIsRemoved(iView));
            }
            else
            {
                // Draft lists get no read-only detail rule. Standard lists open the Update form
                // and get their own Add and Delete rules. Draft lists navigate to the submit form
                // instead. A ReadOnly list gets only the read-only detail rule from this branch.
                if (type != ListViewType.Draft)
                    generatedView.Events.Add(AddViewRuleOpenReadOnlyDetail(iView, iAppComponent));
                switch (type)
                {
                    case ListViewType.Standard:
                        generatedView.Events.Add(AddViewRuleOpenDetail(iView, iAppComponent, FormType.Update));
                        generatedView.Events.Add(AddViewRuleAdd(iView));
                        generatedView.Events.Add(AddViewRuleDelete(iView));
                        break;
                    case ListViewType.Draft:
                        generatedView.Events.Add(AddViewRuleOpenDetailDraft(iView));
                        generatedView.Events.Add(AddViewRuleDelete(iView));
                        break;
                }
            }
            generatedView.Events.Add(AddWhenIDDataLabelChanges(iView));
            generatedView.Events.Add(AddUnboundRuleToButtonClick(iView, "Refresh ToolBar Button", "viewrule Refresh"));
            // Toolbar wiring by type. ReadOnly gets Refresh and View. Standard gets Refresh, Add,
            // Edit, Delete and View. Draft gets Refresh, Edit and Delete. Editable gets Refresh,
            // Add, Edit, Delete and Save.
            if (type != ListViewType.ReadOnly)
            {
                if (type != ListViewType.Draft)
                    generatedView.Events.Add(AddUnboundRuleToButtonClick(iView, "Add ToolBar Button", "viewrule Add"));
                generatedView.Events.Add(AddUnboundRuleToButtonClick(iView, "Edit ToolBar Button", "viewrule Open Detail"));
                generatedView.Events.Add(AddUnboundRuleToButtonClick(iView, "Delete ToolBar Button", "viewrule Delete"));
            }
            if (type == ListViewType.Editable)
                generatedView.Events.Add(AddUnboundRuleToButtonClick(iView, "Save ToolBar Button", "viewrule Save"));
            else if (type != ListViewType.Draft)
                generatedView.Events.Add(AddUnboundRuleToButtonClick(iView, "View ToolBar Button", "viewrule Open Read Only Detail"));
            // The click rule is built after the toolbar rules and registers "When the View
            // executed List item click", which the double-click rule then looks up. The
            // double-click runs the View button's rule on ReadOnly lists and the Edit button's
            // rule on every other type.
            generatedView.Events.Add(AddWhenViewIsClicked(iView, RuleHelper.GetFieldID(generatedView.Sources, iView.IDColumnName)));
            if (type == ListViewType.ReadOnly)
                generatedView.Events.Add(AddStandardWhenViewIsDoubleClicked("When View ToolBar Button is Clicked", iView));
            else
                generatedView.Events.Add(AddStandardWhenViewIsDoubleClicked("When Edit ToolBar Button is Clicked", iView));
            // Only Standard lists reload when a parent parameter changes. One rule is built per
            // parent mapping name, each keyed to that parameter's definition id.
            if (type == ListViewType.Standard)
            {
                foreach (string paramName in iView.ParentObjectMappingNames)
                {
                    generatedView.Events.Add(AddWhenParentParamChanges(iView, paramName, iView.ParameterDefinitionIds[paramName]));
                }
            }
            // The check-state rule is added last because it may append a call to itself onto the
            // Load rule built at the start.
            generatedView.Events.Add(AddListViewruleCheckState(generatedView.Name, generatedView.Guid, generatedView.Canvas, viewruleLoad));
        }

        /// <summary>
        /// The ID Data Label's OnChange rule has two handlers. The If handler runs "viewrule Enable
        /// Items" when the label is not blank, and the Else handler runs "viewrule Disable Items"
        /// otherwise. Both rule ids must already be in EventDefinitionIds, or the indexer lookups
        /// below fail.
        /// </summary>
        protected static Event AddWhenIDDataLabelChanges(IntermediateView intermediateView)
        {
            // the 'When Category Name Data Label is Changed' event
            var wnvIdFldLblIsChgedEvt = new Event()
            {
                Name = "OnChange",
                Properties =
                {
                    { "ViewID", intermediateView.Guid.ToString() },
                    { "IsCustomName", "true" },
                    { "RuleName", "When hidden"+ intermediateView.ObjectName +"ID Data Label is Changed" },
                    { "RuleFriendlyName", "When hidden" + intermediateView.ObjectName + "ID Data Label is Changed" },
                    { "Location", intermediateView.SystemName }
                },
                SourceType = EventSourceType.Control,
                EventType = EventType.User,
                SourceGuid = intermediateView.ControlDefinitionIds["ID Data Label"]
            };
            // the If Logical Handler
            var ifLogicalHanlder = new Handler();
            ifLogicalHanlder.Properties.Add("HandlerName", "IfLogicalHandler");
            ifLogicalHanlder.Properties.Add("Location", "view");
            // the Simple Not Blank Control Condition
            var ctrlCondition = new Condition();
            ctrlCondition.Properties.Add("Location", "View");
            ctrlCondition.Properties.Add("Name", "SimpleNotBlankControlCondition");
            // [Not Blank ID Data Label]
            var isNotBlank = new IsNotBlank();
            var idLblIsNotBlank = new PropertyExpression
            {
                SourceID = intermediateView.ControlDefinitionIds["ID Data Label"].ToString(),
                SourceType = PropertyExpressionSourceType.Control,
                ExpressionType = ExpressionType.String
            };
            isNotBlank.Operands.Add(idLblIsNotBlank);
            ctrlCondition.Expressions.Add(isNotBlank);
            ifLogicalHanlder.Conditions.Add(ctrlCondition);
            // Add 'Enable Items' to 'Then'
            var thenEnableItemsAction = new SourceCode.Forms.Authoring.Eventing.Action();
            thenEnableItemsAction.Properties.Add("Location", "View");
            thenEnableItemsAction.Properties.Add("EventID", intermediateView.EventDefinitionIds["viewrule Enable Items"].ToString());
            thenEnableItemsAction.ActionType = SourceCode.Forms.Authoring.Eventing.ActionType.Execute;
            thenEnableItemsAction.ExecutionType = SourceCode.Forms.Authoring.Eventing.ActionExecutionType.Client;
            // add 'Then' to handler
            ifLogicalHanlder.Actions.Add(thenEnableItemsAction);
            // arguements to create the Else
            var elseDisableItemsAction = new SourceCode.Forms.Authoring.Eventing.Action();
            elseDisableItemsAction.Properties.Add("Location", "View");
            elseDisableItemsAction.Properties.Add("EventID", intermediateView.EventDefinitionIds["viewrule Disable Items"].ToString());
            elseDisableItemsAction.ActionType = SourceCode.Forms.Authoring.Eventing.ActionType.Execute;
            elseDisableItemsAction.ExecutionType = SourceCode.Forms.Authoring.Eventing.ActionExecutionType.Client;
            var elseEnableHandler = RuleHelper.NewElseHandler(RuleType.View);
            // add 'Else' to handler
            elseEnableHandler.Actions.Add(elseDisableItemsAction);
            // Add all handlers to event
            wnvIdFldLblIsChgedEvt.Handlers.Add(ifLogicalHanlder);
            wnvIdFldLblIsChgedEvt.Handlers.Add(elseEnableHandler);
            return wnvIdFldLblIsChgedEvt;
        }

        /// <summary>
        /// Builds an OnChange rule for one view parameter. When the parameter named paramName is
        /// not blank, the If handler runs "viewrule Load". Otherwise the Else handler calls the
        /// view's Clear method. paramName is the expression source, and paramID is the event
        /// source.
        /// </summary>
        protected static Event AddWhenParentParamChanges(IntermediateView intermediateView, string paramName, Guid paramID)
        {
            // ViewRule for when external source IDField Data Label is changed
            var wnvExtDataLblIsChgedEvt = new Event()
            {
                Name = "OnChange",
                Properties =
                {
                    { "ViewID", intermediateView.Guid.ToString() },
                    { "RuleFriendlyName", "When hidden" + intermediateView.ObjectName + "ID Data Label is Changed" },
                    { "Location", intermediateView.SystemName }
                },
                SourceType = EventSourceType.Parameter,
                EventType = EventType.User,
                SourceGuid = paramID
            };
            // If Logical Handler
            var ifLogicalHanlder = new Handler();
            ifLogicalHanlder.Properties.Add("HandlerName", "IfLogicalHandler");
            ifLogicalHanlder.Properties.Add("Location", "view");
            // Simple Not Blank Condition
            var exIdStatCondition = new Condition();
            exIdStatCondition.Properties.Add("Location", "View");
            exIdStatCondition.Properties.Add("Name", "SimpleNotBlankViewParameterCondition");
            // [Not Blank ID Data Label]
            var isNotBlank = new IsNotBlank();
            var idLblIsNotBlank = new PropertyExpression
            {
                SourceID = paramName,
                SourceType = PropertyExpressionSourceType.Param,
                ExpressionType = ExpressionType.String
            };
            isNotBlank.Operands.Add(idLblIsNotBlank);
            exIdStatCondition.Expressions.Add(isNotBlank);
            ifLogicalHanlder.Conditions.Add(exIdStatCondition);
            // Add Then
            var thenLoadAction = new SourceCode.Forms.Authoring.Eventing.Action();
            thenLoadAction.Properties.Add("Location", "View");
            thenLoadAction.Properties.Add("EventID", intermediateView.EventDefinitionIds["viewrule Load"].ToString());
            thenLoadAction.ActionType = SourceCode.Forms.Authoring.Eventing.ActionType.Execute;
            thenLoadAction.ExecutionType = SourceCode.Forms.Authoring.Eventing.ActionExecutionType.Client;
            ifLogicalHanlder.Actions.Add(thenLoadAction);
            // Else Handler
            var elseClearHandler = RuleHelper.NewElseHandler(RuleType.View);
            SourceCode.Forms.Authoring.Eventing.Action elseClearCDLAction = new SourceCode.Forms.Authoring.Eventing.Action();
            elseClearCDLAction.Properties.Add("Location", "View");
            elseClearCDLAction.Properties.Add("Method", "Clear");
            elseClearCDLAction.Properties.Add("ViewID", intermediateView.Guid.ToString());
            elseClearCDLAction.ActionType = SourceCode.Forms.Authoring.Eventing.ActionType.Execute;
            elseClearCDLAction.ExecutionType = SourceCode.Forms.Authoring.Eventing.ActionExecutionType.Client;
            elseClearHandler.Actions.Add(elseClearCDLAction);
            // add handlers to event
            wnvExtDataLblIsChgedEvt.Handlers.Add(ifLogicalHanlder);
            wnvExtDataLblIsChgedEvt.Handlers.Add(elseClearHandler);
            return wnvExtDataLblIsChgedEvt;
        }

        /// <summary>
        /// Builds the Load rule as a single If handler that calls GetList sorted ascending by the
        /// primary column. For AppSecondary components, the handler gets one not-blank condition
        /// and one parameter mapping per parent mapping name.
        /// </summary>
        protected Event AddStandardListViewLoadRule(IntermediateView iView, AppComponentType appCompType)
        {
            var viewruleLoad = RuleHelper.NewUnboundRule(RuleType.View, "viewrule Load", iView.SystemName, iView.Guid);
            var ifHandler = RuleHelper.NewIfHandler(RuleType.View);
            if (appCompType == AppComponentType.AppSecondary)
            {
                foreach (string paramName in iView.ParentObjectMappingNames)
                {
                    var nsbCondition = new Condition();
                    nsbCondition.Properties.Add("Location", "View");
                    nsbCondition.Properties.Add("Name", "SimpleNotBlankViewParameterCondition");
                    var isNotBlank = new IsNotBlank();
                    var propertyExpression = new PropertyExpression
                    {
                        SourceID = paramName,
                        SourceType = PropertyExpressionSourceType.Param,
                        ExpressionType = ExpressionType.String
                    };
                    isNotBlank.Operands.Add(propertyExpression);
                    nsbCondition.Expressions.Add(isNotBlank);
                    ifHandler.Conditions.Add(nsbCondition);
                }
            }
            var getListAction = new SourceCode.Forms.Authoring.Eventing.Action();
            getListAction.Properties.Add("Location", "View");
            getListAction.Properties.Add("Method", "GetList");
            getListAction.Properties.Add("ViewID", iView.Guid.ToString());
            RuleHelper.SortBy(getListAction.Properties, PropertyExpressionSourceType.Source, iView.PrimaryColumnName, SourceCode.Forms.Authoring.Filters.SortDirection.Ascending);
            getListAction.ActionType = SourceCode.Forms.Authoring.Eventing.ActionType.Execute;
            if (appCompType == AppComponentType.AppSecondary)
            {
                foreach (string paramName in iView.ParentObjectMappingNames)
                {
                    // A parent "InstanceID" parameter is mapped to the target name returned by
                    // hn.GetPrimaryIdName(). Every other parent parameter is mapped to a method
                    // parameter with the same name.
                    if (paramName == "InstanceID")
                        getListAction.Parameters.Add(new Mapping() { SourceID = "InstanceID", SourceType = MappingSourceType.Param, TargetID = hn.GetPrimaryIdName(), TargetType = MappingTargetType.Param });
                    else
                        getListAction.Parameters.Add(new Mapping() { SourceID = paramName, SourceType = MappingSourceType.Param, TargetID = paramName, TargetType = MappingTargetType.Param });
                }
            }
            // The IsDeleted=false mapping is omitted only when hn.IsDeletePhysical is true and the
            // component is Primary, Secondary or Workflow. For example, a Primary component with
            // IsDeletePhysical false still gets it.
            if (!(hn.IsDeletePhysical && (appCompType == AppComponentType.AppPrimary || appCompType == AppComponentType.AppSecondary || appCompType == AppComponentType.AppWorkflow)))
                getListAction.Parameters.Add(RuleHelper.CreateIsDeletedMapping(false));
            ifHandler.Actions.Add(getListAction);
            viewruleLoad.Handlers.Add(ifHandler);
            // Registered as "viewrule Load", the name AddWhenParentParamChanges and SortBySortBy
            // look up.
            iView.EventDefinitionIds.Add("viewrule Load", viewruleLoad.DefinitionGuid);
            return viewruleLoad;
        }

        protected Event AddViewRuleOpenDetail(IntermediateView iView, IntermediateAppComponent iAppComponent, FormType formType)
        {
            var viewruleOpenDetail = RuleHelper.NewUnboundRule(RuleType.View, "viewrule Open Detail", iView.SystemName, iView.Guid);
            var ifHandler = RuleHelper.NewIfHandler(RuleType.View);
            viewruleOpenDetail.Handlers.Add(ifHandler);

            var iForm = hn.GetForm(formType, iView.ObjectName);
            // Primary components open the form by "InstanceID". Other components open it by the
            // view's own ID column. In both cases the value comes from the ID Data Label.
            string iDColumnName = iAppComponent.AppComponentType == AppComponentType.AppPrimary ? "InstanceID" : iView.IDColumnName;
            var openSubFormAction = RuleHelper.OpenSubform(RuleType.View, RuleHelper.RemoveArtifactModifiers(iForm.FriendlyName), iForm.Guid, iDColumnName, iView.ControlDefinitionIds["ID Data Label"]);
            ifHandler.Actions.Add(openSubFormAction);

            var parentParamMappings = new List<string>();
            // Non-primary components also pass each parent mapping parameter to the subform under
            // the same name, tied to the subform through TargetSubFormGuid.
            if ((iAppComponent.AppComponentType != AppComponentType.AppPrimary))
                parentParamMappings.AddRange(iView.ParentObjectMappingNames);
            foreach (string paramName in parentParamMappings)
            {
                var mapping = RuleHelper.CreateBasicMapping(MappingTargetType.SubmitFormParameter, paramName, MappingSourceType.Param, paramName);
                mapping.TargetSubFormGuid = openSubFormAction.SubFormGuid;
                openSubFormAction.Parameters.Add(mapping);
            }
            iView.EventDefinitionIds.Add(viewruleOpenDetail.Properties["RuleName"], viewruleOpenDetail.DefinitionGuid);
            return viewruleOpenDetail;
        }

        protected Event AddViewRuleOpenDetailDraft(IntermediateView iView)
        {
            var viewruleOpenDetail = RuleHelper.NewUnboundRule(RuleType.View, "viewrule Open Detail", iView.SystemName, iView.Guid);
            var ifHandler = RuleHelper.NewIfHandler(RuleType.View);
            viewruleOpenDetail.Handlers.Add(ifHandler);
            // Draft lists navigate to the first Submit form rather than opening a subform, so at
            // least one Submit form is expected to exist.
            var submitForm = hn.GetFormsByType(FormType.Submit).FirstOrDefault();
            var navToSubmitDraftAction = RuleHelper.NavigateToForm(RuleType.View, submitForm.Guid);
            ifHandler.Actions.Add(navToSubmitDraftAction);

            // Clears whatever parameters NavigateToForm attached, so the action carries only the
            // mappings added below. These are ApplicationID, ApplicationTypeID and AppHost, when
            // the view defines them, plus InstanceID taken from the ID Data Label.
            navToSubmitDraftAction.Parameters.Clear();
            foreach (string paramName in iView.ParameterDefinitionIds.Keys)
            {
                if (paramName == "ApplicationID" || paramName == "ApplicationTypeID" || paramName == "AppHost")
                {
                    navToSubmitDraftAction.Parameters.Add(RuleHelper.CreateBasicMapping(MappingTargetType.SubmitFormParameter, paramName, MappingSourceType.Param, paramName));
                }
            }
            navToSubmitDraftAction.Parameters.Add(RuleHelper.CreateBasicMapping(MappingTargetType.SubmitFormParameter, "InstanceID", MappingSourceType.Control, iView.ControlDefinitionIds["ID Data Label"].ToString()));
            iView.EventDefinitionIds.Add(viewruleOpenDetail.Properties["RuleName"], viewruleOpenDetail.DefinitionGuid);
            return viewruleOpenDetail;
        }

        protected Event AddViewRuleOpenReadOnlyDetail(IntermediateView iView, IntermediateAppComponent iAppComponent)
        {
            var viewruleOpenDetail = RuleHelper.NewUnboundRule(RuleType.View, "viewrule Open Read Only Detail", iView.SystemName, iView.Guid);
            var ifHandler = RuleHelper.NewIfHandler(RuleType.View);

            var iForm = hn.GetForm(FormType.ReadOnly, iView.ObjectName);
            string iDColumnName = iAppComponent.AppComponentType == AppComponentType.AppPrimary ? "InstanceID" : iView.IDColumnName;
            var openSubFormAction = RuleHelper.OpenSubform(RuleType.View, RuleHelper.RemoveArtifactModifiers(iForm.FriendlyName), iForm.Guid, iDColumnName, iView.ControlDefinitionIds["ID Data Label"]);
            ifHandler.Actions.Add(openSubFormAction);

            var parentParamMappings = new List<string>();
            // Only AppSecondary components forward "InstanceID" to the read-only form. For every
            // other component type, the subform gets only the ID mapping made by OpenSubform.
            if (iAppComponent.AppComponentType == AppComponentType.AppSecondary)
                parentParamMappings.Add("InstanceID");

            foreach (var paramName in parentParamMappings)
            {
                var mapping = RuleHelper.CreateBasicMapping(MappingTargetType.SubmitFormParameter, paramName, MappingSourceType.Param, paramName);
                mapping.TargetSubFormGuid = openSubFormAction.SubFormGuid;
                openSubFormAction.Parameters.Add(mapping);
            }
            viewruleOpenDetail.Handlers.Add(ifHandler);
            iView.EventDefinitionIds.Add(viewruleOpenDetail.Properties["RuleName"], viewruleOpenDetail.DefinitionGuid);
            return viewruleOpenDetail;
        }

        protected Event AddViewRuleDelete(IntermediateView iView)
        {
            var viewruleDelete = RuleHelper.NewUnboundRule(RuleType.View, "viewrule Delete", iView.SystemName, iView.Guid);
            var ifHandler = RuleHelper.NewIfHandler(RuleType.View);
            // The confirmation is the handler's first action, so one of the three delete paths
            // below runs only after it.
            ifHandler.Actions.Add(RuleHelper.GetConfirmation(RuleType.View, "Delete Item", "This will permanently delete the record. Are you sure you want to delete this item?"));

            // ListLandingDraft views key deletion on "InstanceID". Other views use the
            // SmartObject's ID column. This value is used only by the draft-enabled path below.
            string iDColumnName = iView.ViewSubType == ViewSubType.ListLandingDraft ? "InstanceID" : iView.ISmartObject.IDColumn;

            // Three paths. With drafts enabled, a Delete form is opened with the ID and
            // parameters. With physical deletion, the Delete method is called. Otherwise, Save is
            // called with IsDeleted true.
            if (hn.IsDraftEnabled)
            {
                var deleteFormGuid = hn.GetFormsByType(FormType.Delete).FirstOrDefault().Guid;
                var deleteMapings = new List<Mapping>();
                deleteMapings.Add(RuleHelper.CreateBasicMapping(MappingTargetType.SubmitFormParameter, iDColumnName, MappingSourceType.Control, iView.ControlDefinitionIds["ID Data Label"].ToString()));
                var deleteMappings = deleteMapings;
                var paramsToInclude = new List<string>
                {
                    "ApplicationID",
                    "SN"
                };
                // InstanceID is added as an extra parameter only when the ID mapping does not
                // already target it, so it is never mapped twice.
                if (iDColumnName != "InstanceID")
                {
                    paramsToInclude.Add("InstanceID");
                }
                foreach (string paramName in paramsToInclude)
                {
                    deleteMappings.Add(RuleHelper.CreateBasicMapping(MappingTargetType.SubmitFormParameter, paramName, MappingSourceType.Param, paramName));
                }

                ifHandler.Actions.Add(RuleHelper.OpenSubform(RuleType.View, "Delete Related Records", "800", "150", deleteFormGuid, deleteMappings));
            }
            else if (hn.IsDeletePhysical)
            {
                var deleteAction = RuleHelper.ExecuteInternalMethod(RuleType.View, "Delete", iView.Guid);
                ifHandler.Actions.Add(deleteAction);
                deleteAction.Parameters.Add(RuleHelper.CreateBasicMapping(MappingTargetType.Param, iView.IDColumnName, MappingSourceType.Control, iView.ControlDefinitionIds["ID Data Label"].ToString()));
            }
            else
            {
                var saveAction = RuleHelper.ExecuteInternalMethod(RuleType.View, "Save", iView.Guid);
                ifHandler.Actions.Add(saveAction);
                saveAction.Parameters.Add(RuleHelper.CreateBasicMapping(MappingTargetType.Param, iView.IDColumnName, MappingSourceType.Control, iView.ControlDefinitionIds["ID Data Label"].ToString()));
                saveAction.Parameters.Add(RuleHelper.CreateIsDeletedMapping(true));
            }
            // Every path ends by running "viewrule Refresh", which must already be registered.
            RuleHelper.ExecuteAnotherRule(RuleType.View, iView.EventDefinitionIds["viewrule Refresh"], ifHandler);
            viewruleDelete.Handlers.Add(ifHandler);
            iView.EventDefinitionIds.Add(viewruleDelete.Properties["RuleName"], viewruleDelete.DefinitionGuid);
            return viewruleDelete;
        }

        protected static Event AddViewRuleAdd(IntermediateView iView)
        {
            var viewruleAdd = RuleHelper.NewUnboundRule(RuleType.View, "viewrule Add", iView.SystemName, iView.Guid);
            var ifHandler = RuleHelper.NewIfHandler(RuleType.View);

            var clearAction = new SourceCode.Forms.Authoring.Eventing.Action();
            clearAction.Properties.Add("Location", "View");
            clearAction.Properties.Add("ViewID", iView.Guid.ToString());
            clearAction.ActionType = SourceCode.Forms.Authoring.Eventing.ActionType.TransferData;
            clearAction.ExecutionType = SourceCode.Forms.Authoring.Eventing.ActionExecutionType.Client;
            // Transfers from the view's Sources into the ID Data Label, then runs "viewrule Open
            // Detail". The transfer is added first, so Open Detail reads the label after it has
            // changed. "viewrule Open Detail" must be registered before this rule is built.
            clearAction.Parameters.Add(new Mapping() { SourceID = "Sources", SourceType = MappingSourceType.SourceType, TargetID = iView.ControlDefinitionIds["ID Data Label"].ToString(), TargetType = MappingTargetType.Control });

            var openDetailAction = new SourceCode.Forms.Authoring.Eventing.Action();
            openDetailAction.Properties.Add("Location", "View");
            openDetailAction.Properties.Add("EventID", iView.EventDefinitionIds["viewrule Open Detail"].ToString());
            openDetailAction.ActionType = SourceCode.Forms.Authoring.Eventing.ActionType.Execute;
            openDetailAction.ExecutionType = SourceCode.Forms.Authoring.Eventing.ActionExecutionType.Client;
            ifHandler.Actions.Add(clearAction);
            ifHandler.Actions.Add(openDetailAction);

            viewruleAdd.Handlers.Add(ifHandler);
            iView.EventDefinitionIds.Add(viewruleAdd.Properties["RuleName"], viewruleAdd.DefinitionGuid);
            return viewruleAdd;
        }

        protected static Event AddWhenViewIsClicked(IntermediateView iView, Guid fieldID)
        {
            // On a list item click, the If handler copies the clicked row's ID field (fieldID)
            // into the ID Data Label. This is the label that the detail, delete and enable rules
            // read.
            var wnViewIsClickedEvent = RuleHelper.WhenMethodExecuted(RuleType.View, "ListClick", "When the View executed List item click", iView.Guid, iView.SystemName);

            var ifHandler = RuleHelper.NewIfHandler(RuleType.View);
            var actions = wnViewIsClickedEvent.Handlers[wnViewIsClickedEvent.Handlers.Add(ifHandler)].Actions;
            //TRANSFER DATA ACTION

            actions.Add(
                RuleHelper.TransferData(RuleType.View, iView.Guid, new List<Mapping>{RuleHelper.CreateBasicMapping(MappingTargetType.Control, iView.ControlDefinitionIds["ID Data Label"].ToString(), MappingSourceType.Field, fieldID.ToString())})
            );

            // Registered under its RuleFriendlyName. The double-click builder looks it up as "When
            // the View executed List item click".
            iView.EventDefinitionIds.Add(wnViewIsClickedEvent.Properties["RuleFriendlyName"], wnViewIsClickedEvent.DefinitionGuid);
            return wnViewIsClickedEvent;
        }

        protected static Event AddStandardWhenViewIsDoubleClicked(Guid listItemClickEventId, Guid btnClickEventId, Guid artifactId, string artifactName)
        {
            var wnViewIsDblClickedEvent = RuleHelper.WhenMethodExecuted(RuleType.View, "ListDoubleClick", "When the View executed List item double click", artifactId, artifactName);

            var ifHandler = RuleHelper.NewIfHandler(RuleType.View);
            var ifHandlerIndex = wnViewIsDblClickedEvent.Handlers.Add(ifHandler);
            // The click rule runs before the button rule, so the ID Data Label holds the clicked
            // row's ID by the time the button's rule runs.
            wnViewIsDblClickedEvent.Handlers[ifHandlerIndex].Actions.Add(RuleHelper.ExecuteAnotherRule(RuleType.View, listItemClickEventId));
            wnViewIsDblClickedEvent.Handlers[ifHandlerIndex].Actions.Add(RuleHelper.ExecuteAnotherRule(RuleType.View, btnClickEventId));
            return wnViewIsDblClickedEvent;
        }

        protected static Event AddStandardWhenViewIsDoubleClicked(string eventDefinitionName, IntermediateView iView)
        {
            // Takes the first key that contains eventDefinitionName, ignoring case. For example,
            // "When Edit ToolBar Button is Clicked" matches any registered key that contains that
            // phrase in any casing.
            var key = iView.EventDefinitionIds.Keys.FirstOrDefault(k => k.ToLower().Contains(eventDefinitionName.ToLower()));
            return AddStandardWhenViewIsDoubleClicked(iView.EventDefinitionIds["When the View executed List item click"], iView.EventDefinitionIds[key], iView.Guid, iView.SystemName);
        }

        /// <summary>
        /// Builds a generic method-executed rule whose If handler just runs the named viewrule.
        /// AddListViewRules uses it for list item added and changed, both of which run "viewrule
        /// Save".
        /// </summary>
        protected static Event AddWhenItemIsX(string name, string displayName, string viewruleToRun, IntermediateView iView)
        {
            var wnItemIsEvent = RuleHelper.WhenMethodExecuted(RuleType.View, name, displayName, iView.Guid, iView.SystemName);
            var ifHandler = RuleHelper.NewIfHandler(RuleType.View);
            RuleHelper.ExecuteAnotherRule(RuleType.View, iView.EventDefinitionIds[viewruleToRun], ifHandler);
            wnItemIsEvent.Handlers.Add(ifHandler);
            iView.EventDefinitionIds.Add(wnItemIsEvent.Properties["RuleFriendlyName"], wnItemIsEvent.DefinitionGuid);
            return wnItemIsEvent;
        }

        protected static Event AddWhenItemIsRemoved(IntermediateView iView)
        {
            var wnItemIsEvent = RuleHelper.WhenMethodExecuted(RuleType.View, "ListItemRemoved", "When the View executed List item removed", iView.Guid, iView.SystemName);
            var ifHandler = RuleHelper.NewIfHandler(RuleType.View);
            // When a row is removed, the handler accepts the item, saves, then refreshes, in that
            // order. Both "viewrule Save" and "viewrule Refresh" must be registered before this
            // rule is built.
            RuleHelper.RowAction("AcceptItem", iView, ifHandler);
            RuleHelper.ExecuteAnotherRule(RuleType.View, iView.EventDefinitionIds["viewrule Save"], ifHandler);
            RuleHelper.ExecuteAnotherRule(RuleType.View, iView.EventDefinitionIds["viewrule Refresh"], ifHandler);
            wnItemIsEvent.Handlers.Add(ifHandler);
            iView.EventDefinitionIds.Add(wnItemIsEvent.Properties["RuleFriendlyName"], wnItemIsEvent.DefinitionGuid);
            return wnItemIsEvent;
        }

        protected static Event AddEditableListViewruleAdd(IntermediateView iView)
        {
            var viewruleAdd = RuleHelper.NewUnboundRule(RuleType.View, "viewrule Add", iView.SystemName, iView.Guid);
            var ifHandler = RuleHelper.NewIfHandler(RuleType.View);
            RuleHelper.RowAction("AddItem", iView, ifHandler);
            viewruleAdd.Handlers.Add(ifHandler);
            iView.EventDefinitionIds.Add(viewruleAdd.Properties["RuleName"], viewruleAdd.DefinitionGuid);
            return viewruleAdd;
        }

        protected static Event AddEditableListViewruleOpenDetail(IntermediateView iView)
        {
            var viewruleOpenDetail = RuleHelper.NewUnboundRule(RuleType.View, "viewrule Open Detail", iView.SystemName, iView.Guid);
            var ifHandler = RuleHelper.NewIfHandler(RuleType.View);
            RuleHelper.RowAction("EditItem", iView, ifHandler);
            viewruleOpenDetail.Handlers.Add(ifHandler);
            iView.EventDefinitionIds.Add(viewruleOpenDetail.Properties["RuleName"], viewruleOpenDetail.DefinitionGuid);
            return viewruleOpenDetail;
        }

        protected static Event AddEditableListViewruleDelete(string friendlyObjectName, IntermediateView iView)
        {
            var viewruleDelete = RuleHelper.NewUnboundRule(RuleType.View, "viewrule Delete", iView.SystemName, iView.Guid);
            var ifHandler = RuleHelper.NewIfHandler(RuleType.View);
            ifHandler.Actions.Add(RuleHelper.GetConfirmation(RuleType.View, "Delete Item", "Are you sure you want to delete this item?"));
            // When the view has a "Valid" parameter, it is set to "Yes" before the row is removed.
            // "Yes" is the value that the save rule's last handler tests.
            if (iView.ParameterDefinitionIds.ContainsKey("Valid"))
                ifHandler.Actions.Add(RuleHelper.TransferData(RuleType.View, iView.Guid, new List<Mapping>{RuleHelper.CreateValueMapping(MappingTargetType.ViewParameter, "Valid", "Yes")}));
            RuleHelper.RowAction("RemoveItem", iView, ifHandler);
            viewruleDelete.Handlers.Add(ifHandler);
            iView.EventDefinitionIds.Add(viewruleDelete.Properties["RuleName"], viewruleDelete.DefinitionGuid);
            return viewruleDelete;
        }

        /// <summary>
        /// Inserts a new If handler at the start of the viewruleDelete rule. The new If handler will contain a condition to check
        /// whether the control is empty, and if it is, a message box will be shown, and delete will not be allowed to continue.
        /// </summary>
        /// <param name="viewruleDelete">The ViewRule Delete</param>
        /// <param name="dlblRowCountId">The Row Count DataLabel Guid</param>
        /// <param name="friendlyObjectName">The name of the SmartObject that the app is built 'On'</param>
        protected static void AddMininumCountDeleteValidation(Event viewruleDelete, Guid dlblRowCountId, string friendlyObjectName)
        {
            // The new If handler is inserted at index 0, so it is evaluated before the existing
            // delete handler. Its condition is that the row count label equals "1". When it is
            // met, a warning is shown and rule execution stops, so the last row cannot be removed.
            // A count of "2" passes through.
            viewruleDelete.Handlers.Insert(0, RuleHelper.NewIfHandler(RuleType.View));
            var index = 0;
            viewruleDelete.Handlers[index].Conditions.Add(RuleHelper.IfAdvancedCondition(RuleType.View, new Equals((new PropertyExpression(
                PropertyExpressionSourceType.Control,
                dlblRowCountId.ToString(),
                ExpressionType.String)),
                RuleHelper.StringValueExpression("1"))));

            var title = RuleHelper.SourceMappingToXml("View Validation");
            var message = RuleHelper.SourceMappingToXml("Minimum Record Count");
            var body = RuleHelper.SourceMappingToXml(new string[] {"<i>" + friendlyObjectName + " - </i>This view requires at least one entry.",
                                                                                        RuleHelper.lineBreak,
                                                                                        RuleHelper.lineBreak,
                                                                                        "First, add another entry, then delete the current record.",
                                                                                        RuleHelper.lineBreak,
                                                                                        RuleHelper.lineBreak});
            viewruleDelete.Handlers[index].Actions.Add(RuleHelper.ShowMessageRaw(RuleType.Form, RuleHelper.MessageBoxSize.Medium, RuleHelper.MessageBoxType.Warning, title, message, body));
            viewruleDelete.Handlers[index].Actions.Add(RuleHelper.StopRuleExecution(RuleType.View));
        }

        protected static Event AddEditableListViewruleSave(string friendlyObjectName, IntermediateView iView, View generatedView)
        {
            // This rule is named and placed using the generated view's name and Guid, while its
            // actions target iView.Guid.
            var viewruleSave = RuleHelper.NewUnboundRule(RuleType.View, "viewrule Save", generatedView.Name, generatedView.Guid);

            var ifHandlerIndex = viewruleSave.Handlers.Add(RuleHelper.NewIfHandler(RuleType.View));
            ValidationGroup validationGroup = new ValidationGroup();
            validationGroup.Name = "ValidationGroupForEvent";
            // Every required control goes into one validation group as required. A SortBy control
            // in the Edit row is added as not required.
            foreach (Guid controlDefId in iView.RequiredControlIds.Values)
            {
                ValidationGroupControl validationControl = new ValidationGroupControl();
                validationControl.ControlGuid = controlDefId;
                validationControl.IsRequired = true;
                validationGroup.Controls.Add(validationControl);
            }
            if (GetAddEditRowControl("SortBy", generatedView.Canvas) != null)
            {
                var sortByControl = new ValidationGroupControl();
                sortByControl.ControlGuid = GetAddEditRowControl("SortBy", generatedView.Canvas).Guid;
                sortByControl.IsRequired = false;
                validationGroup.Controls.Add(sortByControl);
            }
            generatedView.ValidationGroups.Add(validationGroup);

            // The first If handler runs the validation group and then sets Valid to "Yes". The
            // Else handler that follows sets Valid to "No", shows a warning and stops the rule.
            viewruleSave.Handlers[ifHandlerIndex].Actions.Add(RuleHelper.ValidationGroupAction(RuleType.View, validationGroup));
            viewruleSave.Handlers[ifHandlerIndex].Actions.Add(RuleHelper.TransferData(RuleType.View, iView.Guid, new List<Mapping>{RuleHelper.CreateValueMapping(MappingTargetType.ViewParameter, "Valid", "Yes")}));

            // Else Handler
            var elseHandlerIndex = viewruleSave.Handlers.Add(RuleHelper.NewElseHandler(RuleType.View));
            viewruleSave.Handlers[elseHandlerIndex].Actions.Add(RuleHelper.TransferData(RuleType.View, iView.Guid, new List<Mapping>{RuleHelper.CreateValueMapping(MappingTargetType.ViewParameter, "Valid", "No")}));

            // MBox
            var title = RuleHelper.SourceMappingToXml("View Validation");
            var message = RuleHelper.SourceMappingToXml("Validation Failed For " + friendlyObjectName);
            var body = RuleHelper.SourceMappingToXml(new string[] {"<i>Fields - </i>Please provide all required field values and ensure those values are of the correct type.",
                                                                                        RuleHelper.lineBreak,
                                                                                        RuleHelper.lineBreak});
            viewruleSave.Handlers[elseHandlerIndex].Actions.Add(RuleHelper.ShowMessageRaw(RuleType.Form, RuleHelper.MessageBoxSize.Medium, RuleHelper.MessageBoxType.Warning, title, message, body));
            viewruleSave.Handlers[elseHandlerIndex].Actions.Add(RuleHelper.StopRuleExecution(RuleType.View));

            // The third handler acts only when Valid is "Yes". It accepts the item, then runs
            // Create for new rows, Save for modified rows, and Save or Delete for removed rows,
            // all in parallel, and finally runs "viewrule Refresh".
            var ifParamValidHandlerIndex = viewruleSave.Handlers.Add(RuleHelper.NewIfHandler(RuleType.View));
            viewruleSave.Handlers[ifParamValidHandlerIndex].Conditions.Add(RuleHelper.IfParameterHasSpecificValue(RuleType.View, "Valid", "Yes"));

            RuleHelper.RowAction("AcceptItem", iView, viewruleSave.Handlers[ifParamValidHandlerIndex]);
            // Create sends every field bound in the Display row (includeDisplayRows true).
            // IsDeleted=false is added only when the SmartObject has an IsDeleted property.
            var createItemState = ExecuteMethodForAllItems(ActionExecutionType.Parallel, ActionItemState.New, "Create", true, generatedView, iView.Guid);
            viewruleSave.Handlers[ifParamValidHandlerIndex].Actions.Add(createItemState);
            if (iView.ISmartObject != null)
            {
                // Check if property exists
                if (iView.ISmartObject.Properties.Cast<IntermediateProperty>().Any(p => p.Name == "IsDeleted"))
                    createItemState.Parameters.Add(RuleHelper.CreateIsDeletedMapping(false));
            }

            var saveAction = ExecuteMethodForAllItems(ActionExecutionType.Parallel, ActionItemState.Modified, "Save", true, generatedView, iView.Guid);
            viewruleSave.Handlers[ifParamValidHandlerIndex].Actions.Add(saveAction);
            saveAction.Parameters.Add(RuleHelper.CreateBasicMapping(MappingTargetType.Param, iView.IDColumnName, MappingSourceType.Field, RuleHelper.GetFieldID(generatedView.Sources, iView.IDColumnName).ToString()));
            SourceCode.Forms.Authoring.Eventing.Action deleteAction;
            // Check if property exists
            if (iView.ISmartObject != null && iView.ISmartObject.Properties.Cast<IntermediateProperty>().Any(p => p.Name == "IsDeleted"))
            {
                deleteAction = ExecuteMethodForAllItems(ActionExecutionType.Parallel, ActionItemState.Removed, "Save", false, generatedView, iView.Guid);
                deleteAction.Parameters.Add(RuleHelper.CreateIsDeletedMapping(true));
            }
            else
            {
                deleteAction = ExecuteMethodForAllItems(ActionExecutionType.Parallel, ActionItemState.Removed, "Delete", false, generatedView, iView.Guid);
            }
            deleteAction.Parameters.Add(RuleHelper.CreateBasicMapping(MappingTargetType.Param, iView.IDColumnName, MappingSourceType.Field, RuleHelper.GetFieldID(generatedView.Sources, iView.IDColumnName).ToString()));
            viewruleSave.Handlers[ifParamValidHandlerIndex].Actions.Add(deleteAction);
            viewruleSave.Handlers[ifParamValidHandlerIndex].Actions.Add(RuleHelper.ExecuteAnotherRule(RuleType.View, iView.EventDefinitionIds["viewrule Refresh"]));
            iView.EventDefinitionIds.Add(viewruleSave.Properties["RuleName"], viewruleSave.DefinitionGuid);
            return viewruleSave;
        }

        protected static Event AddListViewruleCheckState(string viewName, Guid viewId, Canvas canvas, Event viewruleLoad)
        {
            GridColumnCollection columns = GetBodyGridLayout(canvas).Columns;
            var viewruleCheckState = RuleHelper.NewUnboundRule(RuleType.View, "viewrule Check State", viewName, viewId);
            // With two or fewer columns, the rule is returned with no handlers and Load is left
            // unchanged. With more columns, Load's last handler without conditions is made to run
            // this rule.
            if (columns.Count > 2)
            {
                RuleHelper.GetOrAddLastConditionlessHandler(RuleType.View, viewruleLoad).Actions.Add(RuleHelper.ExecuteAnotherRule(RuleType.View, viewruleCheckState.DefinitionGuid));
                viewruleCheckState.Handlers.Add(RuleHelper.NewIfHandler(RuleType.View));
                // A screen width under 601 hides the third column (index 2). With more than three
                // columns, a width under 801 also hides the fourth (index 3). For example, at
                // width 700 only index 3 is hidden, and at 500 both are.
                viewruleCheckState.Handlers[0].Conditions.Add(RuleHelper.IfAdvancedCondition(RuleType.View, new LessThan((new PropertyExpression(
                        PropertyExpressionSourceType.ClientEvent,
                        "ScreenWidth",
                        ExpressionType.String)),
                        RuleHelper.StringValueExpression("601"))));
                viewruleCheckState.Handlers[0].Actions.Add(RuleHelper.ShowOrHideControl(RuleType.View, RuleType.View, viewId, false, columns[2].Guid));
                if (columns.Count > 3)
                {
                    viewruleCheckState.Handlers.Add(RuleHelper.NewIfHandler(RuleType.View));
                    viewruleCheckState.Handlers[1].Conditions.Add(RuleHelper.IfAdvancedCondition(RuleType.View, new LessThan((new PropertyExpression(
                        PropertyExpressionSourceType.ClientEvent,
                        "ScreenWidth",
                        ExpressionType.String)),
                        RuleHelper.StringValueExpression("801"))));
                    viewruleCheckState.Handlers[1].Actions.Add(RuleHelper.ShowOrHideControl(RuleType.View, RuleType.View, viewId, false, columns[3].Guid));
                }
            }
            return viewruleCheckState;
        }
        #endregion

        /// <summary>
        /// Builds one Execute action that applies method to every item in the given state. When
        /// includeDisplayRows is true, each Display row cell whose first control is bound to a
        /// field adds a mapping from that field to a method parameter of the same name. Unbound
        /// cells are skipped.
        /// </summary>
        protected static SourceCode.Forms.Authoring.Eventing.Action ExecuteMethodForAllItems(ActionExecutionType executionType, ActionItemState state, string method, bool includeDisplayRows, View generatedView, Guid viewId)
        {
            SourceCode.Forms.Authoring.Eventing.Action executeMethodForAllItemsAction = new SourceCode.Forms.Authoring.Eventing.Action();
            executeMethodForAllItemsAction.ActionType = SourceCode.Forms.Authoring.Eventing.ActionType.Execute;
            executeMethodForAllItemsAction.ExecutionType = executionType;
            executeMethodForAllItemsAction.ItemState = state;
            executeMethodForAllItemsAction.Properties.Add("Location", "View");
            executeMethodForAllItemsAction.Properties.Add("Method", method);
            executeMethodForAllItemsAction.Properties.Add("ViewID", viewId.ToString());
            if (includeDisplayRows)
            {
                foreach (GridCell cell in GetBodyGridLayout(generatedView.Canvas).Rows.Cast<GridRow>().FirstOrDefault(r => r.Properties.Cast<Property>().Any(prop => prop.Name == "Template" && prop.Value == "Display")).Cells)
                {
                    if (cell.Items[0].Control.Field != null)
                    {
                        var name = cell.Items[0].Control.Field.Name;
                        executeMethodForAllItemsAction.Parameters.Add(new Mapping() { TargetType = MappingTargetType.Param, TargetID = name, SourceType = MappingSourceType.Field, SourceID = RuleHelper.GetFieldID(generatedView.Sources, name).ToString() });
                    }
                }
            }
            return executeMethodForAllItemsAction;
        }
    }
}
