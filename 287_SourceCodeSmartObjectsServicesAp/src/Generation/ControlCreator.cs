using SourceCode.Forms.Authoring;
using SourceCode.Forms.Authoring.Filters;
using SourceCode.Forms.Authoring.Styling;
using SourceCode.Forms.Management;
using SourceCode.Forms.Utilities;
using SourceCode.HostServerInterfaces.Serialization;
using SourceCode.SmartObjects.Authoring;
using System;
using System.Collections.Generic;
using System.Linq;


namespace SourceCode.SmartObjects.Services.AppWizard.Generation
{
    public static class ControlCreator
    {
        /// <summary>
        /// Creates a simple label containing cell text, left-aligned 
        /// </summary>
        /// <param name="name"></param>
        /// <param name="text"></param>
        /// <returns></returns>
        public static Control CreateLabel(string name, string text)
        {
            Control control = new Control(name: name, type: "Label");

            control.Properties.Add("ControlName", control.Name);

            control.Properties.Add("LiteralVal", "false");
            control.Properties.Add("Text", text);

            Style style = new Style();
            style.TextAlign = TextAlign.Left;
            control.Styles.Add(style);

            return control;
        }

        public static Control CreateLabel(string name, string text, string dataType)
        {
            var control = CreateLabel(name, text);
            // DataType is added on top of the base label's properties, so it must not already be
            // present there.
            control.Properties.Add("DataType", dataType);
            return control;
        }

        public static Control CreateLabel(string name, string text, Field field)
        {
            // The field type's enum name becomes the label's DataType, and the field's Guid is
            // stored so the label is bound to that field.
            var label = CreateLabel(name, text, Enum.GetName(typeof(FieldType), field.Type));
            label.Field = field;
            label.Properties.Add("Field", field.Guid.ToString());
            return label;
        }

        /// <summary>
        /// Creates a data label, which is essentially a label with a YML expression 
        /// attribute attached so that it can contain dynamic content.
        /// </summary>
        /// <param name="name"></param>
        /// <param name="isVisible"></param>
        /// <returns></returns>
        public static Control CreateDataLabel(string name, bool isVisible)
        {
            Control control = new Control(name: name, type: "DataLabel");
            control.DisplayName = control.Name;
            control.Properties.Add("ControlName", control.Name);

            // datalabels are like labels, but don't need to know what their text 
            // value is at design-time; evaluation is handled at runtime 
            control.Properties.Add("DataType", "Text");
            control.Properties.Add("LiteralVal", "false");

            if (!isVisible)
            {
                // details on invisible controls are set to 60 width; see 
                // DevDocs for more detail 
                control.Properties.Add("Width", "60");
                // Hidden data labels get a fixed width and are marked invisible. Visible ones keep
                // the default width.
                control.Properties.Add("IsVisible", "false");
            }

            return control;
        }

        /// <summary>
        /// Creates a hidden control, which is referred to in DevDocs as a "Details control". This is 
        /// essentially a DataLabel control with some predetermined settings. 
        /// 
        /// This control should be used if you want to store a hidden value. View the IntermediateView 
        /// class for examples of how these controls are commonly used. 
        /// </summary>
        /// <param name="name"></param>
        /// <param name="isVisible"></param>
        /// <param name="text">Default text to be displayed (can be a literal value or a YML formula)</param>
        /// <returns></returns>
        public static Control CreateDataLabel(string name, bool isVisible, string text)
        {
            Control control = CreateDataLabel(name, isVisible);

            // default values need to be displayed when a task is initially opened 
            RuleHelper.OverwriteProperty(propertyName: "Text", value: text, properties: control.Properties);

            return control;
        }

        /// <summary>
        /// Creates a list that can store one (single select) or many (multi-select) list items 
        /// </summary>
        /// <param name="name"></param>
        /// <param name="controlType">Either "DropDown" or "MultiDropDown"</param>
        /// <param name="dataType">Set to the dataType of the field being viewed/changed</param>
        /// <param name="smartObjectId"></param>
        /// <param name="smartObjectMethod"></param>
        /// <param name="valueProperty"></param>
        /// <returns></returns>
        public static Control CreateListControl(string name, string controlType, string dataType, Guid smartObjectId,
            string smartObjectMethod, string valueProperty)
        {
            Control control = new Control(name: name, type: controlType);
            control.Properties.Add("ControlName", control.Name);

            control.Properties.Add("DataType", dataType);

            control.Properties.Add("WaterMarkText", "No items to display");

            control.Properties.Add("AssociationSO", smartObjectId.ToString());
            control.Properties.Add("AssociationMethod", smartObjectMethod);
            control.Properties.Add("ValueProperty", valueProperty);

            // one is typically used to display more than just the value 
            // specified.
            FunctionExpression expression = new FunctionExpression("Template");
            // The display template shows the current item's value property as a string.
            expression.Parameters.Add(new PropertyExpression(
                PropertyExpressionSourceType.CurrentItem, valueProperty, ExpressionType.String)
            );
            // The template is stored as XML text in the property.
            control.Properties.Add("DisplayTemplate", expression.ToXml());

            return control;
        }

        public static Control CreateRating(string name, int maxRating)
        {
            Control control = new Control(name: name, type: "Rating");
            control.Properties.Add("ControlName", control.Name);

            control.Properties.Add("DataType", "Number");

            // The maximum rating is stored as text, as all these properties are.
            control.Properties.Add("MaxRating", maxRating.ToString());

            return control;
        }

        public static Control CreateTextBox(string name)
        {
            Control control = new Control(name: name, type: "TextBox");
            control.Properties.Add("ControlName", control.Name);

            control.Properties.Add("DataType", "Text");

            control.Properties.Add("WaterMarkText", "Type a value");

            return control;
        }

        public static Control CreateNumberTextBox(string name)
        {
            Control control = new Control(name: name, type: "TextBox");

            // N0 shows whole numbers with group separators and no decimals, for example 1234 shows
            // as 1,234.
            control.Styles.Add(new Style { Format = new Format() { Type = "Number", Pattern = "N0" } });

            control.Properties.Add("ControlName", control.Name);

            control.Properties.Add("DataType", "Number");

            control.Properties.Add("WaterMarkText", "Type a value");

            return control;
        }

        public static Control CreateDecimalTextBox(string name)
        {
            Control control = new Control(name: name, type: "TextBox");

            // N shows group separators and the culture's default number of decimal places.
            control.Styles.Add(new Style { Format = new Format() { Type = "Number", Pattern = "N" } });

            control.Properties.Add("ControlName", control.Name);

            control.Properties.Add("DataType", "Decimal");

            control.Properties.Add("WaterMarkText", "Type a value");

            return control;
        }

        public static Control CreateTextArea(string name, int rows)
        {
            Control control = CreateTextBox(name);

            // uses typical textbox props with a few alterations 
            control.Type = "TextArea";
            control.Properties.Add("Rows", rows.ToString());

            return control;
        }

        public static Control CreateHyperlink(string name, string text)
        {
            Control control = new Control(name: name, type: "SharePointHyperLink");
            control.Properties.Add("ControlName", control.Name);

            // Available data types: Hyperlink, Text 
            control.Properties.Add("DataType", "Hyperlink");
            control.Properties.Add("ShowPreview", "true");
            control.Properties.Add("AddressWatermark", "Click here to specify hyperlink URL");
            control.Properties.Add("DescriptionWatermark", "Click here to specify hyperlink text");
            control.Properties.Add("TestLinkText", "Click here to test");

            control.Properties.Add("DisplayType", "hyperlink");
            control.Properties.Add("Delimiter", ", ");
            control.Properties.Add("Text", text);

            return control;
        }

        public static Control CreateButton(string name, string text)
        {
            Control control = new Control(name: name, type: "Button");
            control.Properties.Add("ControlName", control.Name);

            control.Properties.Add("Text", text);

            return control;
        }

        /// <summary>
        /// Creates a chart, given a specific type of chart 
        /// </summary>
        /// <param name="name"></param>
        /// <param name="chartType">
        /// One of the following pie, spline, area, bar,
        /// line, column
        /// </param>
        /// <returns></returns>
        public static Control CreateChart(string name, string chartType)
        {
            Control control = new Control(name: name, type: "GenericChart");
            control.Properties.Add("ControlName", control.Name);

            control.Properties.Add("WatermarkText", "No data to display");
            control.Properties.Add("ChartType", chartType);

            // Charts are created with no stacking.
            control.Properties.Add("ChartStackType", "none");

            return control;
        }

        /// <summary>
        /// Creates a picture control. The picture source can be controlled via a url or a smart object 
        /// field, depending on the type of picture the developer is working with.
        /// </summary>
        /// <param name="name"></param>
        /// <param name="sourceValue">This can either be a full URL to point to a web resource, or a YML
        /// formula pointing to a smart object field</param>
        /// <param name="sourceDisplayName">controls the source value while in
        /// design-time. This can be a floater name or a friendly name pointing to
        /// a smart object field</param>
        /// <param name="width">The width of the control in pixels</param>
        /// <returns></returns>
        public static Control CreatePicture(string name, string sourceValue, string sourceDisplayName, int width)
        {
            Control control = new Control(name: name, type: "Picture");
            control.Properties.Add("ControlName", control.Name);

            // this call sets the source of the picture
            control.Properties.Add("Source", sourceValue, sourceDisplayName, sourceDisplayName);

            // The width is passed as a number, unlike the text values used elsewhere.
            control.Properties.Add("Width", width);

            return control;
        }

        /// <summary>
        /// Creates a date-only calendar picker with a date style applied.
        /// </summary>
        /// <param name="name">The name of the picker</param>
        /// <returns>The date-only calendar picker</returns>
        public static Control CreateDateCalendar(string name)
        {
            Control control = new Control(name: name, type: "Calendar");
            Style style = new Style();
            //Attempting to use Format.Type = "DateTime" will cause a bindingexception and break on open.
            style.Format = new Format() { Type = "Date", Pattern = "d" };
            control.Styles.Add(style);
            control.Properties.Add("ControlName", control.Name);

            control.Properties.Add("CalendarPicker", "datePicker");

            control.Properties.Add("DataType", "Date");
            // The same first-day-of-week value is set on both the editor and the picker so the two
            // agree.
            control.Properties.Add("FirstDayOfWeek", "7");
            control.Properties.Add("WaterMarkText", "Select a date");
            control.Properties.Add("PickerFirstDayOfWeek", "7");

            return control;
        }

        /// <summary>
        /// Creates a time-only calendar picker with a short time style applied.
        /// </summary>
        /// <param name="name">The name of the calendar</param>
        /// <returns>The time-only calendar picker</returns>
        public static Control CreateTimeCalendar(string name)
        {
            Control control = new Control(name: name, type: "Calendar");
            Style style = new Style();
            //Attempting to use Format.Type = "DateTime" will cause a bindingexception and break on open.
            style.Format = new Format() { Type = "Date", Pattern = "t" };
            control.Styles.Add(style);
            control.Properties.Add("ControlName", control.Name);

            control.Properties.Add("CalendarPicker", "timePicker");

            control.Properties.Add("PickerTimeFormat", "shorttime");
            control.Properties.Add("DataType", "Time");
            control.Properties.Add("MinInterval", "1");
            control.Properties.Add("SecInterval", "1");

            // appearance properties  
            control.Properties.Add("WaterMarkText", "Select a time");
            control.Properties.Add("PickerFirstDayOfWeek", "7");

            return control;
        }

        /// <summary>
        /// Creates a date+time calendar picker with a full date and time style applied.
        /// </summary>
        /// <param name="name">The name of the calendar</param>
        /// <returns>The date+time calendar picker</returns>
        public static Control CreateDateTimeCalendar(string name)
        {
            Control control = new Control(name: name, type: "Calendar");
            Style style = new Style();
            //Attempting to use Format.Type = "DateTime" will cause a bindingexception and break on open.
            style.Format = new Format() { Type = "Date", Pattern = "F" };
            control.Styles.Add(style);
            control.Properties.Add("ControlName", control.Name);

            control.Properties.Add("CalendarPicker", "dateTimePicker");

            // picker config settings 
            control.Properties.Add("PickerTimeFormat", "shorttime");
            control.Properties.Add("PickerMinInterval", "1");
            control.Properties.Add("PickerSecInterval", "1");


            // editor config settings 
            control.Properties.Add("DataType", "DateTime");
            control.Properties.Add("FirstDayOfWeek", "7");
            control.Properties.Add("WaterMarkText", "Select a date and time");
            control.Properties.Add("PickerFirstDayOfWeek", "7");

            return control;
        }

        /// <summary>
        /// Creates a TRUE/FALSE checkbox control 
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        public static Control CreateCheckBox(string name)
        {
            Control control = new Control(name: name, type: "CheckBox");
            control.Properties.Add("ControlName", control.Name);

            control.Properties.Add("DataType", "YesNo");

            return control;
        }

        /// <summary>
        /// Creates a TRUE/FALSE radiobutton control 
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        public static Control CreateBooleanYesNo(string name)
        {
            Control control = new Control(name: name, type: "RadioButtonList");
            control.Properties.Add("ControlName", control.Name);

            control.Properties.Add("DataType", "Text");
            control.Properties.Add("WaterMarkText", "No items to display");

            control.Properties.Add("IsHorizontal", "false");
            control.Properties.Add("StackCapacity", "1");

            control.Properties.Add("DataSourceType", "Static");
            // The static list stores the text values "Yes" and "No", which matches the Text data
            // type above rather than YesNo.
            control.Properties.Add(new Property
            {
                Name = "FixedListItems",
                DisplayValue = "Yes; No",
                Value = /*lang=json,strict*/ "[{\"display\":\"Yes\",\"value\":\"Yes\"},{\"display\":\"No\",\"value\":\"No\"}]"
            });

            return control;
        }

        /// <summary>
        /// Creates a generic file attachment 
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        public static Control CreateFileAttachment(string name)
        {
            Control control = new Control(name: name, type: "FilePostBack");
            control.Properties.Add("ControlName", control.Name);

            control.Properties.Add("DataType", "File");

            Style style = new Style();
            // A fresh default border is created before it is set. The image attachment uses the
            // same one-pixel solid grey border.
            style.Border.Default = new Border();
            style.Border.Default.Style = BorderStyle.Solid;
            style.Border.Default.Color = "#BBBBBB";
            style.Border.Default.Width = new Unit(1, UnitType.Pixels);
            control.Styles.Add(style);

            return control;
        }

        /// <summary>
        /// Creates an image attachment 
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        public static Control CreateImageAttachment(string name)
        {
            Control control = new Control(name: name, type: "ImagePostBack");
            control.Properties.Add("ControlName", control.Name);

            control.Properties.Add("DataType", "Image");

            Style style = new Style();
            style.Border.Default = new Border();
            style.Border.Default.Style = BorderStyle.Solid;
            style.Border.Default.Color = "#BBBBBB";
            style.Border.Default.Width = new Unit(1, UnitType.Pixels);
            control.Styles.Add(style);

            return control;
        }

        /// <summary>
        /// Creates and configures a worklist control with an Area, AreaItem, and Area Container for the control to live in.
        /// </summary>
        /// <param name="areaIndex"></param>
        /// <param name="workflowSystemName"></param>
        /// <param name="areas"></param>
        /// <param name="controls"></param>
        /// <returns></returns>
        public static Control CreateWorklist(int areaIndex, string workflowSystemName, AreaCollection areas,
            ControlCollection controls)
        {
            Control control = new Control();
            control.Name = "WorklistControl";
            control.Type = "Worklist";
            control.Properties.Add("FilterGrouping", "(Custom)");
            control.Properties.Add("ControlName", "Worklist");
            control.Properties.Add("Text", "Worklist");
            control.Properties.Add("ColumnLayoutConfiguration", "Grid");
            // Refresh interval of 300 for the task list, with 5 rows shown.
            control.Properties.Add("RefreshInterval", "300");
            control.Properties.Add("showToolBar", "true");
            control.Properties.Add("showFilter", "true");
            control.Properties.Add("showSearch", "false");
            control.Properties.Add("enableSearch", "true");
            control.Properties.Add("Width", "100%");
            control.Properties.Add("WatermarkText", "No tasks to display");
            control.Properties.Add("Rows", "5");
            // The workflow name is inserted as-is into the JSON text. A name containing a quote or
            // backslash would give an invalid filter string.
            string filter = /*lang=json,strict*/ @"[
                    {
                        ""type"":""filter"",
                        ""field"":""ProcessName"",
                        ""compareOperator"":""Like"",
                        ""displayValue"":""" + workflowSystemName + @""",
                        ""value"":""" + workflowSystemName + @""",
                        ""logicOperator"":""AndBracket"",
                        ""valueType"":""String""
                    },
                    {
                        ""sortfield"":""activityname"",
                        ""order"":""Descending"",
                        ""type"":""sort""
                    }
                ]";
            control.Properties.Add("FilterGroupingString", filter);
            control.Properties.Add("ActionMenuItemData", "viewWorkflow,sleep,redirect,release,share");
            controls.Add(control);

            // The count includes the worklist control added just above, so the first worklist on a
            // view gives "Worklist {0} 1". The {0} placeholder is filled with "AreaItem" or "Area"
            // below, so the two names differ, for example "Worklist Area 1".
            var worklistTitle = "Worklist {0} " + controls.Cast<Control>().Where(c => c.Type == "Worklist").Count();
            var areaItem = new Control { Type = "AreaItem" };
            areaItem.Name = string.Format(worklistTitle, areaItem.Type);
            areaItem.DisplayName = areaItem.Name;
            controls.Add(areaItem);
            var area = new Control { Type = "Area" };
            area.Name = string.Format(worklistTitle, area.Type);
            area.DisplayName = area.Name;
            controls.Add(area);

            var wlArea = new Area();
            // The layout Area shares the Guid of the Area control so the two stay linked. The same
            // pairing is used for the area item and the worklist control below.
            wlArea.SetGuid(area.Guid);
            // Inserts at areaIndex, so the worklist area sits at that position among the existing
            // areas rather than at the end.
            areas.Insert(areaIndex, wlArea);

            var wlAreaItem = wlArea.Items.Add();
            wlAreaItem.SetGuid(control.Guid);
            
            var canvas = new FlowLayout();
            canvas.Items.AddControl(control);
            wlAreaItem.Canvas = new Canvas(canvas);

            return control;
        }

        public static Control CreateViewControl(string systemName, string displayName)
        {
            return new Control(systemName, "View")
            {
                DisplayName = displayName,
                Properties = {
                        { "ControlName", systemName }
                    }
            };
        }

        /// <summary>
        /// Creates a grid layout that uses a flow layout for each cell, along with 
        /// a control for the grid itself and columns for each cell.
        /// </summary>
        /// <param name="name"></param>
        /// <param name="columns"></param>
        /// <param name="rows"></param>
        /// <param name="controls"></param>
        /// <returns></returns>
        public static GridLayout CreateGridControl(string name, int columns, int rows, ControlCollection controls,
            FlowItemCollection flowItems)
        {
            Control tableControl = new Control(name: $"{name} Table", type: "Table");
            tableControl.DisplayName = tableControl.Name;
            tableControl.Properties.Add("ControlName", tableControl.Name);
            // The table control is marked as not visible.
            tableControl.Properties.Add("isVisible", "false");
            controls.Add(control: tableControl);

            GridLayout grid = new GridLayout(columns, rows);
            // The layout shares the Table control's Guid. The loops below do the same for every
            // column, row and cell, so each layout element has a matching control.
            grid.SetGuid(tableControl.Guid);

            for (int i = 0; i < grid.Columns.Count; ++i)
            {
                Control columnControl = new Control(name: $"{name} Column {i}", type: "Column");
                columnControl.DisplayName = columnControl.Name;
                columnControl.Properties.Add("ControlName", columnControl.Name);
                columnControl.SetGuid(grid.Columns[i].Guid);
                controls.Add(columnControl);
            }

            for (int i = 0; i < grid.Rows.Count; ++i)
            {
                Control rowControl = new Control(name: $"{name} Row {i}", type: "Row");
                rowControl.DisplayName = rowControl.Name;
                rowControl.Properties.Add("ControlName", rowControl.Name);
                rowControl.SetGuid(grid.Rows[i].Guid);
                controls.Add(rowControl);

                for (int j = 0; j < grid.Rows[i].Cells.Count; ++j)
                {
                    Control cellControl = new Control(name: $"{name} Cell {i}.{j}", type: "Cell");
                    cellControl.DisplayName = cellControl.Name;
                    cellControl.Properties.Add("ControlName", cellControl.Name);
                    cellControl.SetGuid(grid.Rows[i].Cells[j].Guid);
                    controls.Add(cellControl);

                    grid.Rows[i].Cells[j].Layout = new FlowLayout();
                }
            }

            // Adds the table to the given flow and puts the grid layout inside it, so the grid is
            // placed where the caller's flow items are.
            flowItems.AddControl(tableControl).Layout = grid;

            return grid;
        }

        public static GridLayout CreateGridControl(string name, int columns, int rows,
            ControlCollection controls, AreaCollection areas)
        {
            Control tableAreaItemControl = new Control(name: name + " AreaItem", type: "AreaItem");
            tableAreaItemControl.DisplayName = tableAreaItemControl.Name;
            tableAreaItemControl.Properties.Add("ControlName", tableAreaItemControl.Name);
            controls.Add(tableAreaItemControl);

            var flowTableAreaItem = new AreaItem();
            flowTableAreaItem.SetGuid(tableAreaItemControl.Guid);
            // The area item gets a flow layout canvas. Its items collection is passed on below, so
            // the table is placed inside this area item.
            flowTableAreaItem.Canvas = new Canvas(new FlowLayout());

            var grid = CreateGridControl(name: name, columns: columns, rows: rows, controls: controls,
                flowItems: ((FlowLayout)flowTableAreaItem.Canvas.Layout).Items);

            Control tableArea = new Control(name: name + " Area", type: "Area");
            tableArea.DisplayName = tableArea.Name;
            tableArea.Properties.Add("ControlName", tableArea.Name);
            controls.Add(tableArea);

            Area area = new Area();
            area.SetGuid(tableArea.Guid);
            area.Items.Add(flowTableAreaItem);
            // The new area is appended after any areas already present.
            areas.Add(area);

            return grid;
        }

        /// <summary>
        /// Spans the first cell in the passed row to columnCount length.
        /// </summary>
        /// <param name="row"></param>
        /// <param name="columnCount"></param>
        /// <param name="grid"></param>
        /// <param name="controls"></param>
        public static void SpanFirstCellToRow(GridRow row, int columnCount,
            GridLayout grid, ControlCollection controls)
        {
            for (int i = columnCount - 1; i > 0; i--)
            {
                // Removes the cell's Cell control along with the cell, so the control list keeps
                // no control for a cell that is gone. The loop runs from the right end down to
                // index 1, so removing a cell never shifts the index of a cell still to be
                // visited, and cell 0 is always kept. For columnCount 4, cells 3, 2 and 1 go and
                // cell 0 remains.
                controls.Remove(controls.Cast<Control>().FirstOrDefault(control => control.Guid == row.Cells[i].Guid));
                row.Cells.RemoveAt(i);
            }

            // The one cell left now covers the whole row. With a columnCount of 1 or less the loop
            // does nothing and only the span is set.
            row.Cells[0].ColumnSpan = columnCount;
        }

        /// <summary>
        /// Creates a new "Source" object which is assist in the formatting of grid columns that need to be filled with values.
        /// This method copies all column information from a SmartObject and stores it in the new created object.
        /// This new source object can be used by the CreateInitializedTable method to quickly add a row of controls into
        /// a grid control, where each cell contains a control for a specific SmartObject field.
        /// </summary>
        /// <param name="smartObjectName">Specifies which SmartObject fields to query from.</param>
        /// <param name="contextId">A unique ID that identifies the view that this source is being used in.</param>
        /// <returns>A populated Source object, which contains all the SmartObject fields from the given SmartObject name.</returns>
        public static Source CloneSource(string smartObjectName, Guid contextId)
        {
            // Create a temporary view which generates a source object containing all the SmartObject's
            // fields, with a field per column. This is required since certain source values, like View.Name,
            // only populate if the view is being generated through the Form Designer. It is more effecient
            // to use one of these sources to clone whenever possible!
            var sourceAutoGen = new AutoGenerator(ConnectionSettings.CategoryServer.Connection);
            var sourceViewGen = new ViewGenerator(ViewType.List);
            // Dots in the SmartObject name are replaced with underscores before generating the
            // view. The temporary view is used only to read its source and is not returned.
            View tempView = sourceAutoGen.Generate(
                viewGen: sourceViewGen,
                so: smartObjectName.Replace('.', '_'),
                viewName: "TempViewForCloningSource");

            // Create a copy of the source object and reassign the ContextType
            Source copiedSource = tempView.Source.Clone<Source>();
            copiedSource.ContextType = ViewSourceContextType.View;
            copiedSource.ContextID = contextId.ToString();

            return copiedSource;
        }

        /// <summary>
        /// Adds a control to a flow layout contained within a grid control cell. This method
        /// assumes that the caller knows the grid control layout.
        /// Column indexes are zero-based, starting from left to right. (0, 1, 2, etc.)
        /// Row indexes are also zero-based, starting from top to bottom. (0, 1, 2, etc.)
        /// For example, column 1 and row 4 would be the second column of the fifth row.
        /// </summary>
        /// <param name="column">(0, 1, 2, etc.)</param>
        /// <param name="row">(0, 1, 2, etc.)</param>
        /// <param name="control">Any form control.</param>
        /// <param name="grid">The grid layout object, which is received after it gets created.</param>
        /// <returns>The FlowItem object that contains the control. An exception is thrown if the grid cell is missing</returns>
        public static FlowItem AddControlToGrid(int column, int row, Control control, GridLayout grid)
        {
            try
            {
                // Row and column are zero-based. A missing row or cell fails here, and the
                // exception is rethrown with a readable message instead of being swallowed.
                return grid.Rows[row].Cells[column].Items.AddControl(control);
            }
            catch (System.IndexOutOfRangeException)
            {
                // The message gives one-based positions, so column 0 and row 4 are reported as (1,
                // 5).
                throw new IndexOutOfRangeException(string.Format("Grid control cell at ({0}, {1}) not found.", column + 1, row + 1));
            }
            catch (System.NullReferenceException)
            {
                throw new NullReferenceException("Attempted to add a control to a missing grid control element.");
            }
        }

        public static GridRow AddGridRow(string name, int cellCount, GridLayout grid,
            ControlCollection controls)
        {
            // The new row's index equals the row count before adding it. It is used both in the
            // control names and to find the row when adding cells, so it must be read before
            // Rows.Add.
            int rowIndex = grid.Rows.Count;

            Control rowControl = new Control(name: $"{name} Row {rowIndex}", type: "Row");
            rowControl.DisplayName = rowControl.Name;
            rowControl.Properties.Add("ControlName", rowControl.Name);
            controls.Add(rowControl);
            GridRow newRow = grid.Rows.Add(rowControl.Guid);

            // create new Cell controls to add to the table
            for (int i = 0; i < cellCount; ++i)
            {
                Control cellControl = new Control(name: $"{name} Cell {rowIndex}.{i}", type: "Cell");
                cellControl.DisplayName = cellControl.Name;
                cellControl.Properties.Add("ControlName", cellControl.Name);
                controls.Add(cellControl);

                // Each cell takes the Guid of its Cell control and gets its own empty flow layout,
                // so AddControlToGrid can add items to it later.
                grid.Rows[rowIndex].Cells.Add(cellControl.Guid).Layout = new FlowLayout();
            }

            return newRow;
        }

        public static GridRow AddFooterRow(string name, int cellCount, GridLayout bodyGrid, ControlCollection controls)
        {
            var row = AddGridRow(name, cellCount, bodyGrid, controls);

            // This property marks the row as a footer. It is set before the row is moved, on the
            // same row object that gets reinserted.
            row.Properties.Add("Template", "Footer");

            // HACK: manually move the footer element above the last row 
            bodyGrid.Rows.Remove(row);
            // Rows.Count is taken after the removal, so the footer lands just before the row that
            // was last. With rows A, B, C and footer F added as A, B, C, F, removing F leaves a
            // count of 3 and inserting at 2 gives A, B, F, C.
            bodyGrid.Rows.Insert(bodyGrid.Rows.Count - 1, row);

            return row;
        }

        public static GridRow AddFooterRow(string name, GridLayout bodyGrid, ControlCollection controls)
        {
            // add a new row control to the grid with one cell per column
            return AddFooterRow(name, bodyGrid.Columns.Count, bodyGrid, controls);
        }

        public static Control CreateToolbarButton(IntermediateView iView, string name, string imageClass, bool isEnabled)
        {
            var uniqueName = name + " ToolBar Button";

            Control tbButton = new Control();
            tbButton.Type = "ToolBarButton";
            tbButton.Name = uniqueName;
            // Only the display name uses the friendly form. The control name and its Text keep the
            // name as passed.
            tbButton.DisplayName = RuleHelper.ConvertToFriendlyName(name: name) + " ToolBar Button";
            tbButton.Properties.Add("ControlName", uniqueName);
            tbButton.Properties.Add("Text", name);
            tbButton.Properties.Add("ImageClass", imageClass);
            // Gives "true" or "false" in lower case. bool.ToString gives "True" or "False".
            tbButton.Properties.Add("IsEnabled", isEnabled.ToString().ToLower());
            // The unique name becomes a key in this dictionary, so creating two buttons with the
            // same name on one view fails.
            iView.ControlDefinitionIds.Add(uniqueName, tbButton.Guid);

            return tbButton;
        }

        public static Control CreateControlFromType(SmartObjectDataType k2Type, string name)
        {
            // Text box is the default for any data type not matched below, such as Text.
            Control field = CreateTextBox(name);

            switch (k2Type)
            {
                case SmartObjectDataType.YesNo:
                    // Replaces the default text box with a Yes/No radio list, shown borderless at
                    // a quarter width.
                    field = CreateBooleanYesNo(name);
                    field.Properties.Add("IsBorderless", "true");
                    field.Properties.Add("Width", "25%");
                    break;
                case SmartObjectDataType.Date:
                    field = CreateDateCalendar(name: name);
                    break;
                case SmartObjectDataType.Time:
                    field = CreateTimeCalendar(name: name);
                    break;
                case SmartObjectDataType.DateTime:
                    field = CreateDateTimeCalendar(name: name);
                    break;
                case SmartObjectDataType.Number:
                    field = CreateNumberTextBox(name: name);
                    break;
                case SmartObjectDataType.Decimal:
                    field = CreateDecimalTextBox(name: name);
                    break;
                case SmartObjectDataType.Memo:
                    // Memo fields get a six-row text area.
                    field = CreateTextArea(name: name, rows: 6);
                    break;
                case SmartObjectDataType.File:
                    field = CreateFileAttachment(name: name);
                    break;
                case SmartObjectDataType.Image:
                    field = CreateImageAttachment(name: name);
                    break;
            }

            return field;
        }

        /// <summary>
        /// Convenience method to calculate the amount of rows given a grid control and display 
        /// the count in a label 
        /// </summary>
        /// <param name="sourceFieldId"></param>
        /// <param name="expressions"></param>
        /// <returns></returns>
        public static Control CreateRowCount(Guid sourceFieldId, ControlExpressionCollection expressions)
        {
            var listCount = new FunctionExpression(functionName: "ListCount");
            listCount.Parameters.Add(item: new PropertyExpression
            {
                SourceType = PropertyExpressionSourceType.Field,
                ExpressionType = ExpressionType.String,
                SourceID = sourceFieldId.ToString()
            });

            // create a new expression to track the Count of the table's rows/columns 
            ControlExpression rowCount = new ControlExpression(name: "Count", expression: listCount);
            expressions.Add(item: rowCount);
            
            // draw a new label on the form that contains the row count and add the 
            // relevant attribute 
            Control rowCountLabel = CreateDataLabel(name: "hidden RowCount Data Label", isVisible: false);
            rowCountLabel.Properties.Add("ControlExpression", rowCount.Guid.ToString());
            // Starts at 0 until the expression is evaluated at runtime.
            rowCountLabel.Properties.Add("Text", "0");
            rowCountLabel.Styles.Add(new Style { FontWeight = FontWeight.Bold });
            rowCountLabel.Expression = rowCount;

            return rowCountLabel;
        }

        public static Control CreateFieldDescriptionDataLabel(string fieldName, string hexColor)
        {
            Control descriptionDataLabel = CreateDataLabel(
                name: $"{fieldName} Description Data Label",
                isVisible: true);

            // Overwrite replaces any existing value, so visible labels end up wrapping text at
            // full width.
            RuleHelper.OverwriteProperty(
                propertyName: "WrapText",
                value: "true",
                properties: descriptionDataLabel.Properties);

            RuleHelper.OverwriteProperty(
                propertyName: "Width",
                value: "100%",
                properties: descriptionDataLabel.Properties);

            // Colours the label's default style with the given colour.
            RuleHelper.GetDefaultStyle(descriptionDataLabel.Styles).Color = hexColor;

            return descriptionDataLabel;
        }
    }
}
