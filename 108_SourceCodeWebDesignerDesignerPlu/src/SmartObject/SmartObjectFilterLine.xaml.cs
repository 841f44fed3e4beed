/*
 * Edits one row of a filter: an optional And/Or joiner, a left field, a comparison operator and a
 * right operand, which can be a typed value, another field or a dragged expression. A row is
 * hosted by either a SmartObjectFilterPlugin or a FilterControl. Each constructor sets only one of
 * the two host references, and the callbacks test the plugin host first. Picking a left field
 * rebuilds the operator list and the list of type-compatible right fields. The XElement
 * constructors read back the SOFilter XML that GetXml writes. The host draws grouping brackets by
 * calling ClearRenderedGroupings and then RenderGroupStart, RenderGroupMiddle or RenderGroupEnd,
 * which put Line shapes on GroupingCanvas.
 */
namespace SourceCode.WebDesigner.DesignerPlugin.General.SmartObject
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Documents;
    using System.Windows.Ink;
    using System.Windows.Input;
    using System.Windows.Media;
    using System.Windows.Media.Animation;
    using System.Windows.Shapes;
    using System.Xml.Linq;
    using Sourcecode.WebDesigner.Designer;
    using Sourcecode.WebDesigner.Designer.DragDrop;
    using static Sourcecode.WebDesigner.Designer.MainApplication;
    using Sourcecode.WebDesigner.Designer.MVC;
    using Sourcecode.WebDesigner.Designer.OperatorIcons;
    using static Sourcecode.WebDesigner.Designer.Page;
    using Sourcecode.WebDesigner.Designer.WizardIcons;
    using SourceCode.WebDesigner.Designer.ObjectModel;
    using SourceCode.WebDesigner.DesignerPlugin.General.Controls;
    using Line = System.Windows.Shapes.Line;

    public partial class SmartObjectFilterLine : UserControl, IDisposable, IDragDrop
    {
        /// <summary>
        /// Host set by the SmartObjectFilterPlugin constructors and cleared by Dispose; null on
        /// rows built for a FilterControl.
        /// </summary>
        private SmartObjectFilterPlugin _parent;
        /// <summary>
        /// Host set by the FilterControl constructors; null on rows built for a
        /// SmartObjectFilterPlugin.
        /// </summary>
        private FilterControl _parentFilter;
        /// <summary>
        /// Created only by the plugin constructor, so it stays null on FilterControl rows and the
        /// plugin overloads of AddGroup and RemoveGroup need a plugin row.
        /// </summary>
        private List<SmartObjectFilterPlugin.SmartObjectGrouping> _groups;
        /// <summary>
        /// Created only by the FilterControl constructor, so the FilterControl overloads of
        /// AddGroup and RemoveGroup need a row built that way.
        /// </summary>
        private List<FilterControl.SmartObjectGrouping> _groupsFilter;
        private bool _isDisposed;
        private bool _isSelected;
        /// <summary>
        /// Counts the bracket segments drawn since the last ClearRenderedGroupings; each Render
        /// call adds one.
        /// </summary>
        private int _groupRenderCount;
        /// <summary>
        /// Maps the display label to the operator. SetOperators rebuilds it from the left field's
        /// type.
        /// </summary>
        private Dictionary<string, OperatorClass> _operators;
        /// <summary>
        /// Set by ShowPlugin when the host accepts the plugin request.
        /// </summary>
        private bool _currentPluginIsNew = true;
        /// <summary>
        /// The expression whose plugin editor is open; OnPluginFinished writes the editor's results
        /// into this object.
        /// </summary>
        private ExpressionField _pluginExpressionObject;
        /// <summary>
        /// Horizontal step between bracket levels: level n's vertical stroke sits at canvas
        /// ActualWidth - n * 7. With a width of 20 and level 2, that is x = 6.
        /// </summary>
        private static double GroupWidth = 7.0;
        /// <summary>
        /// Shortens each bracket tick so it is GroupWidth - GroupOffset = 5 units long. This leaves
        /// a gap before the next level's stroke.
        /// </summary>
        private static double GroupOffset = 2.0;
        /// <summary>
        /// Makes UserControl_Loaded ask the host for groupings only the first time the row loads.
        /// </summary>
        private bool _isLoaded;

        /// <summary>
        /// Builds an empty row for a plugin host. The And/Or items carry their own text as data.
        /// The left combo gets one item for each child of FilterFields, labelled by its Title and
        /// carrying the whole field element. Single throws if a field has no Title child or more
        /// than one. The operator and right combos stay disabled until a left field is chosen.
        /// </summary>
        public SmartObjectFilterLine(SmartObjectFilterPlugin parent)
        {
            this._groups = new List<SmartObjectFilterPlugin.SmartObjectGrouping>();
            this._parent = parent;
            this._operators = new Dictionary<string, OperatorClass>();
            this.InitializeComponent();
            this.AndOrCombo.AddItem("And", "And");
            this.AndOrCombo.AddItem("Or", "Or");
            foreach (var element in this._parent.FilterFields.Elements())
            {
                this.LeftCombo.AddItem(element.Elements().Single(tmp => (tmp.Name == "Title")).Value, element);
            }

            this.OperatorCombo.IsEnabled = false;
            this.RightCombo.IsEnabled = false;
        }

        /// <summary>
        /// Same as the plugin constructor, but lists the FilterControl's FilterFields and leaves
        /// _groups null.
        /// </summary>
        public SmartObjectFilterLine(FilterControl parent)
        {
            this._groupsFilter = new List<FilterControl.SmartObjectGrouping>();
            this._parentFilter = parent;
            this._operators = new Dictionary<string, OperatorClass>();
            this.InitializeComponent();
            this.AndOrCombo.AddItem("And", "And");
            this.AndOrCombo.AddItem("Or", "Or");
            foreach (var element in this._parentFilter.FilterFields.Elements())
            {
                this.LeftCombo.AddItem(element.Elements().Single(tmp => (tmp.Name == "Title")).Value, element);
            }

            this.OperatorCombo.IsEnabled = false;
            this.RightCombo.IsEnabled = false;
        }

        /// <summary>
        /// Rebuilds a row from an SOFilter element. The left selection must be set first, because
        /// SetOperators reads LeftCombo.SelectedItemData to pick the operator set. SetupRightCombo
        /// clears the right combo, so the right value is restored last.
        /// </summary>
        public SmartObjectFilterLine(SmartObjectFilterPlugin parent, XElement element) : this(parent)
        {
            // An empty LogicOperator marks a row with no joiner: GetXml writes empty text whenever
            // the combo is hidden.
            if (string.IsNullOrEmpty(element.Element("LogicOperator").Value))
            {
                this.AndOrCombo.Visibility = Visibility.Collapsed;
            }
            else
            {
                this.AndOrCombo.Visibility = Visibility.Visible;
                // Text and data are both the operator word, which matches the items added in the
                // constructor.
                this.AndOrCombo.SelectedItemText = element.Element("LogicOperator").Value;
                this.AndOrCombo.SelectedItemData = this.AndOrCombo.SelectedItemText;
            }

            this.LeftCombo.SelectedItemText = element.Element("Left").Element("Field").Element("Title").Value;
            this.LeftCombo.SelectedItemData = element.Element("Left").Element("Field");

            // Fills the right list with fields whose type is compatible with the stored left
            // field, and enables the right and operator combos.
            this.SetupRightCombo(element.Element("Left").Element("Field").Elements().Single(tmp => (tmp.Name == "Type")).Value);

            // The stored operator is the OperatorClass Text (for example "NotEquals").
            // SetOperators matches it to select the label "Not Equal To".
            this.SetOperators(element.Element("Operator").Value);

            this.OperatorCombo.IsEnabled = true;

            // The child under Right decides the kind: Value means a typed literal, Field means
            // another field, and anything else is read as an ExpressionField.
            if (element.Element("Right").Elements().Count(tmp => (tmp.Name == "Value")) > 0)
            {
                // Only the text is restored and the data stays null, so GetXml writes the literal
                // back as a Value element.
                if (Utilities.IsNumeric(((XElement)this.LeftCombo.SelectedItemData).Element("Type").Value))
                {
                    this.RightCombo.EnableNumeric();
                }
                else
                {
                    this.RightCombo.EnableText();
                }

                this.RightCombo.SelectedItemText = element.Element("Right").Element("Value").Value;
            }
            else if (element.Element("Right").Elements().Count(tmp => (tmp.Name == "Field")) > 0)
            {
                // The data is the whole Field element, which GetXml copies verbatim; the readonly
                // state stops the text being edited away from that field.
                this.RightCombo.SelectedItemText = element.Element("Right").Element("Field").Element("Title").Value;
                this.RightCombo.SelectedItemData = element.Element("Right").Element("Field");
                this.RightCombo.MakeReadonly();
            }
            else
            {
                // The icon is clickable only when plugin data exists; clicking it reopens the
                // plugin editor through RightCombo_IconClicked.
                ExpressionField obj = new ExpressionField(element.Element("Right").Element("ExpressionField"));
                this.RightCombo.SelectedItemText = obj.Template.Title;
                this.RightCombo.SelectedItemData = obj;
                this.RightCombo.SetIcon(new ServerWizardIcon(obj.Template.ImageName, ServerWizardIconSizes.s16), !string.IsNullOrEmpty(obj.TemplatePluginData));
                if (!string.IsNullOrEmpty(obj.TemplatePluginData))
                {
                    this.RightCombo.IconClicked += new EventHandler(this.RightCombo_IconClicked);
                }

                this.RightCombo.SetAsDropped();
            }

            this.RightCombo.IsEnabled = true;
        }

        /// <summary>
        /// The FilterControl counterpart of the plugin XML constructor, with the same order of
        /// steps and the same three right-operand cases.
        /// </summary>
        public SmartObjectFilterLine(FilterControl parent, XElement element) : this(parent)
        {
            if (string.IsNullOrEmpty(element.Element("LogicOperator").Value))
            {
                this.AndOrCombo.Visibility = Visibility.Collapsed;
            }
            else
            {
                this.AndOrCombo.Visibility = Visibility.Visible;
                this.AndOrCombo.SelectedItemText = element.Element("LogicOperator").Value;
                this.AndOrCombo.SelectedItemData = this.AndOrCombo.SelectedItemText;
            }

            this.LeftCombo.SelectedItemText = element.Element("Left").Element("Field").Element("Title").Value;
            this.LeftCombo.SelectedItemData = element.Element("Left").Element("Field");

            this.SetupRightCombo(element.Element("Left").Element("Field").Elements().Single(tmp => (tmp.Name == "Type")).Value);

            this.SetOperators(element.Element("Operator").Value);

            this.OperatorCombo.IsEnabled = true;

            if (element.Element("Right").Elements().Count(tmp => (tmp.Name == "Value")) > 0)
            {
                if (Utilities.IsNumeric(((XElement)this.LeftCombo.SelectedItemData).Element("Type").Value))
                {
                    this.RightCombo.EnableNumeric();
                }
                else
                {
                    this.RightCombo.EnableText();
                }

                this.RightCombo.SelectedItemText = element.Element("Right").Element("Value").Value;
            }
            else if (element.Element("Right").Elements().Count(tmp => (tmp.Name == "Field")) > 0)
            {
                this.RightCombo.SelectedItemText = element.Element("Right").Element("Field").Element("Title").Value;
                this.RightCombo.SelectedItemData = element.Element("Right").Element("Field");
                this.RightCombo.MakeReadonly();
            }
            else
            {
                ExpressionField obj = new ExpressionField(element.Element("Right").Element("ExpressionField"));
                this.RightCombo.SelectedItemText = obj.Template.Title;
                this.RightCombo.SelectedItemData = obj;
                this.RightCombo.SetIcon(new ServerWizardIcon(obj.Template.ImageName, ServerWizardIconSizes.s16), !string.IsNullOrEmpty(obj.TemplatePluginData));
                if (!string.IsNullOrEmpty(obj.TemplatePluginData))
                {
                    this.RightCombo.IconClicked += new EventHandler(this.RightCombo_IconClicked);
                }

                this.RightCombo.SetAsDropped();
            }

            this.RightCombo.IsEnabled = true;
        }

        /// <summary>
        /// Lists the right candidates: a field is added when both types fall in the same family
        /// (string, boolean, date/time or numeric, per Utilities) or the type strings are equal.
        /// The equality test means the left field always lists itself. The method then clears any
        /// selection, sets numeric or text input, allows free typing and drops limited to this
        /// type, and enables the operator combo.
        /// </summary>
        private void SetupRightCombo(string type)
        {
            // Cleanup the combobox, then add everything that matches the type.
            this.RightCombo.ClearItems();

	        // The plugin host takes precedence; FilterFields is read from whichever host this row
	        // was built for.
	        if (this._parent != null)
	        {
		        foreach (var element in this._parent.FilterFields.Elements())
		        {
			        string rightType = element.Elements().Single(tmp => (tmp.Name == "Type")).Value;
			        if ((Utilities.IsString(type) && Utilities.IsString(rightType)) || (Utilities.IsBoolean(type) && Utilities.IsBoolean(rightType)) || (Utilities.IsDateTime(type) && Utilities.IsDateTime(rightType)) || (Utilities.IsNumeric(type) && Utilities.IsNumeric(rightType)) || (type == rightType))
			        {
						this.RightCombo.AddItem(element.Elements().Single(tmp => (tmp.Name == "Title")).Value, element);
			        }
		        }
	        }
	        else if (this._parentFilter != null) // Else... we are in the filter control
	        {
		        foreach (var element in this._parentFilter.FilterFields.Elements())
		        {
			        string rightType = element.Elements().Single(tmp => (tmp.Name == "Type")).Value;
			        if ((Utilities.IsString(type) && Utilities.IsString(rightType)) || (Utilities.IsBoolean(type) && Utilities.IsBoolean(rightType)) || (Utilities.IsDateTime(type) && Utilities.IsDateTime(rightType)) || (Utilities.IsNumeric(type) && Utilities.IsNumeric(rightType)) || (type == rightType))
			        {
						this.RightCombo.AddItem(element.Elements().Single(tmp => (tmp.Name == "Title")).Value, element);
			        }
		        }
	        }

            // Remove the selection from the right combo.
            this.RightCombo.Reset();
            // Clearing text and data means a previous right value never survives a change of left
            // field; CanFinish fails until a new one is entered.
            this.RightCombo.SelectedItemText = string.Empty;
            this.RightCombo.SelectedItemData = null;

            // Enable the combobox...
            this.RightCombo.IsEnabled = true;

            // Set the proper settings for the right combo.
            if (Utilities.IsNumeric(type))
            {
                this.RightCombo.EnableNumeric();
            }
            else
            {
                this.RightCombo.EnableText();
            }

            // Free typing is what lets CanFinish accept a right operand that has text but no data.
            this.RightCombo.AllowItemSelectionWithFreeType();

            // Allow dragdrop...
            this.RightCombo.AllowDrop();
            // Dropped items are limited to the left field's type string, not to the wider type
            // family used for listing.
            this.RightCombo.AllowedDropType = type;

            // Enable operator combo...
            this.OperatorCombo.IsEnabled = true;
        }

        public bool IsDisposed
        {
            get
            {
                return this._isDisposed;
            }
        }

        /// <summary>
        /// Marks the row disposed, empties the operator map and drops the plugin host reference;
        /// _parentFilter and the combos are left as they are.
        /// </summary>
        public void Dispose()
        {
            this._isDisposed = true;
            this._operators.Clear();

            this._parent = null;
        }

        /// <summary>
        /// Hiding the combo also makes GetXml write an empty LogicOperator and makes CanFinish skip
        /// the And/Or check.
        /// </summary>
        internal void DisableAndOr()
        {
            this.AndOrCombo.Visibility = Visibility.Collapsed;
        }

        internal void EnableAndOr()
        {
            this.AndOrCombo.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Acts only when the value changes. Selecting shows the selection frame and hides the
        /// hover frame. Deselecting hides only the selection frame; the hover frame returns on the
        /// next MouseEnter.
        /// </summary>
        public bool IsSelected
        {
            get
            {
                return this._isSelected;
            }
            set
            {
                if (value != this._isSelected)
                {
                    this._isSelected = value;
                    if (this._isSelected)
                    {
                        this.SelectionRectangle.Visibility = Visibility.Visible;
                        this.MouseOverRectangle.Visibility = Visibility.Collapsed;
                    }
                    else
                    {
                        this.SelectionRectangle.Visibility = Visibility.Collapsed;
                    }
                }
            }
        }

        /// <summary>
        /// Shows the hover frame when the pointer is strictly inside the row (the edges count as
        /// outside). It never hides the frame and ignores _isSelected.
        /// </summary>
        internal void CheckMouseOver(MouseEventArgs e)
        {
            Point p = e.GetPosition(this);
            if (p.X > 0 && p.X < this.ActualWidth && p.Y > 0 && p.Y < this.ActualHeight)
            {
                this.MouseOverRectangle.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// Always false, whatever _groups or _groupsFilter hold.
        /// </summary>
        public bool IsItemGrouped
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// Hover is shown only on unselected rows, so it never covers the selection frame.
        /// </summary>
        private void UserControl_MouseEnter(object sender, MouseEventArgs e)
        {
            if (!this._isSelected)
            {
                this.MouseOverRectangle.Visibility = Visibility.Visible;
            }
        }

        private void UserControl_MouseLeave(object sender, MouseEventArgs e)
        {
            if (!this._isSelected)
            {
                this.MouseOverRectangle.Visibility = Visibility.Collapsed;
            }
        }

        private void UserControl_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
        }

        /// <summary>
        /// Only registers the grouping; nothing is drawn until the host calls a Render method.
        /// </summary>
        internal void AddGroup(SmartObjectFilterPlugin.SmartObjectGrouping group)
        {
            this._groups.Add(group);
        }

        internal void AddGroup(FilterControl.SmartObjectGrouping group)
        {
            this._groupsFilter.Add(group);
        }

        /// <summary>
        /// Without this reset, each re-render would stack new lines over the old ones and keep
        /// raising the count.
        /// </summary>
        internal void ClearRenderedGroupings()
        {
            this._groupRenderCount = 0;
            this.GroupingCanvas.Children.Clear();
        }

        /// <summary>
        /// Returns the live list, so the caller's changes affect this row.
        /// </summary>
        internal List<SmartObjectFilterPlugin.SmartObjectGrouping> Groupings
        {
            get
            {
                return this._groups;
            }
        }

        internal List<FilterControl.SmartObjectGrouping> GroupingsFilter
        {
            get
            {
                return this._groupsFilter;
            }
        }

        /// <summary>
        /// Draws the opening of a bracket at level maxIndex: a light stroke from mid-height to the
        /// bottom and a tick pointing right at mid-height, each with a darker copy offset by one
        /// unit as a shade. With ActualWidth 20, height 30 and level 2, the stroke is at x = 6 from
        /// y 15 to 30, the tick runs from 6 to 11, and the shade is at x = 7, y 16. Positions use
        /// ActualWidth and ActualHeight, so the row must already be laid out.
        /// </summary>
        internal void RenderGroupStart(int maxIndex)
        {
            this._groupRenderCount++;

            Line line = new Line();

            line.Stroke = new SolidColorBrush(Color.FromArgb(255, 220, 216, 215));
            line.X1 = this.GroupingCanvas.ActualWidth - (maxIndex * GroupWidth);
            line.X2 = this.GroupingCanvas.ActualWidth - (maxIndex * GroupWidth);
            line.Y1 = this.ActualHeight / 2;
            line.Y2 = this.ActualHeight;

            this.GroupingCanvas.Children.Add(line);

            line = new Line();

            line.Stroke = new SolidColorBrush(Color.FromArgb(255, 220, 216, 215));
            line.X1 = this.GroupingCanvas.ActualWidth - (maxIndex * GroupWidth);
            line.X2 = this.GroupingCanvas.ActualWidth - (maxIndex * GroupWidth) + GroupWidth - GroupOffset;
            line.Y1 = this.ActualHeight / 2;
            line.Y2 = this.ActualHeight / 2;

            this.GroupingCanvas.Children.Add(line);

            line = new Line();

            line.Stroke = new SolidColorBrush(Color.FromArgb(255, 144, 140, 138));
            line.X1 = this.GroupingCanvas.ActualWidth - (maxIndex * GroupWidth) + 1;
            line.X2 = this.GroupingCanvas.ActualWidth - (maxIndex * GroupWidth) + 1;
            line.Y1 = (this.ActualHeight / 2) + 1;
            line.Y2 = this.ActualHeight;

            this.GroupingCanvas.Children.Add(line);

            line = new Line();

            line.Stroke = new SolidColorBrush(Color.FromArgb(255, 144, 140, 138));
            line.X1 = this.GroupingCanvas.ActualWidth - (maxIndex * GroupWidth) + 1;
            line.X2 = this.GroupingCanvas.ActualWidth - (maxIndex * GroupWidth) + GroupWidth - GroupOffset;
            line.Y1 = (this.ActualHeight / 2) + 1;
            line.Y2 = (this.ActualHeight / 2) + 1;

            this.GroupingCanvas.Children.Add(line);

            // Recomputed after every segment so the canvas always spans all the lines drawn so
            // far.
            this.UpdateGroupingWidth();
        }

        /// <summary>
        /// Draws the mirror image for a bracket's last row: the stroke runs from the top to
        /// mid-height. The shade stops one unit above the middle, with its tick at mid-height minus
        /// one.
        /// </summary>
        internal void RenderGroupEnd(int maxIndex)
        {
            this._groupRenderCount++;

            Line line = new Line();

            line.Stroke = new SolidColorBrush(Color.FromArgb(255, 220, 216, 215));
            line.X1 = this.GroupingCanvas.ActualWidth - (maxIndex * GroupWidth);
            line.X2 = this.GroupingCanvas.ActualWidth - (maxIndex * GroupWidth);
            line.Y1 = 0;
            line.Y2 = this.ActualHeight / 2;

            this.GroupingCanvas.Children.Add(line);

            line = new Line();

            line.Stroke = new SolidColorBrush(Color.FromArgb(255, 220, 216, 215));
            line.X1 = this.GroupingCanvas.ActualWidth - (maxIndex * GroupWidth);
            line.X2 = this.GroupingCanvas.ActualWidth - (maxIndex * GroupWidth) + GroupWidth - GroupOffset;
            line.Y1 = this.ActualHeight / 2;
            line.Y2 = this.ActualHeight / 2;

            this.GroupingCanvas.Children.Add(line);

            line = new Line();

            line.Stroke = new SolidColorBrush(Color.FromArgb(255, 144, 140, 138));
            line.X1 = this.GroupingCanvas.ActualWidth - (maxIndex * GroupWidth) + 1;
            line.X2 = this.GroupingCanvas.ActualWidth - (maxIndex * GroupWidth) + 1;
            line.Y1 = 0;
            // The shade ends above the middle, unlike RenderGroupStart where it starts below it,
            // so it sits inside the bracket corner.
            line.Y2 = (this.ActualHeight / 2) - 1;

            this.GroupingCanvas.Children.Add(line);

            line = new Line();

            line.Stroke = new SolidColorBrush(Color.FromArgb(255, 144, 140, 138));
            line.X1 = this.GroupingCanvas.ActualWidth - (maxIndex * GroupWidth) + 1;
            line.X2 = this.GroupingCanvas.ActualWidth - (maxIndex * GroupWidth) + GroupWidth - GroupOffset;
            line.Y1 = (this.ActualHeight / 2) - 1;
            line.Y2 = (this.ActualHeight / 2) - 1;

            this.GroupingCanvas.Children.Add(line);

            this.UpdateGroupingWidth();
        }

        /// <summary>
        /// Draws a row inside a bracket: a full-height light stroke and its shade, with no tick.
        /// </summary>
        internal void RenderGroupMiddle(int maxIndex)
        {
            this._groupRenderCount++;

            Line line = new Line();

            line.Stroke = new SolidColorBrush(Color.FromArgb(255, 220, 216, 215));
            line.X1 = this.GroupingCanvas.ActualWidth - (maxIndex * GroupWidth);
            line.X2 = this.GroupingCanvas.ActualWidth - (maxIndex * GroupWidth);
            line.Y1 = 0;
            line.Y2 = this.ActualHeight;

            this.GroupingCanvas.Children.Add(line);

            line = new Line();

            line.Stroke = new SolidColorBrush(Color.FromArgb(255, 144, 140, 138));
            line.X1 = this.GroupingCanvas.ActualWidth - (maxIndex * GroupWidth) + 1;
            line.X2 = this.GroupingCanvas.ActualWidth - (maxIndex * GroupWidth) + 1;
            line.Y1 = 0;
            line.Y2 = this.ActualHeight;

            this.GroupingCanvas.Children.Add(line);

            this.UpdateGroupingWidth();
        }

        /// <summary>
        /// Resets Width to NaN (automatic sizing), then finds the smallest and largest X over all
        /// lines and sets Width to that span plus 5. Lines from 6 to 11 give a width of 10. The
        /// loop casts every child to Line, so the canvas must hold only Line shapes.
        /// </summary>
        private void UpdateGroupingWidth()
        {
            this.GroupingCanvas.Width = double.NaN;
            // Sentinels: with no children they stay unchanged, the width test below fails and the
            // canvas keeps automatic width.
            double maxLeft = int.MaxValue;
            double maxRight = int.MinValue;

            foreach (Line line in this.GroupingCanvas.Children)
            {
                if (line.X1 < maxLeft)
                {
                    maxLeft = line.X1;
                }

                if (line.X2 < maxLeft)
                {
                    maxLeft = line.X2;
                }

                if (line.X1 > maxRight)
                {
                    maxRight = line.X1;
                }

                if (line.X2 > maxRight)
                {
                    maxRight = line.X2;
                }
            }

            if (maxLeft != int.MaxValue && maxRight != int.MinValue)
            {
                this.GroupingCanvas.Width = Math.Abs(maxLeft - maxRight) + 5;
            }
        }

        /// <summary>
        /// Writes go straight to GroupingCanvas.Width, so the next Render call replaces the value
        /// through UpdateGroupingWidth.
        /// </summary>
        public double GroupCanvasWidth
        {
            get
            {
                return this.GroupingCanvas.Width;
            }
            set
            {
                this.GroupingCanvas.Width = value;
            }
        }

        public int GroupRenderCount
        {
            get
            {
                return this._groupRenderCount;
            }
        }

        /// <summary>
        /// Only unregisters the grouping; lines already drawn stay until ClearRenderedGroupings.
        /// </summary>
        internal void RemoveGroup(SmartObjectFilterPlugin.SmartObjectGrouping group)
        {
            this._groups.Remove(group);
        }

        internal void RemoveGroup(FilterControl.SmartObjectGrouping group)
        {
            this._groupsFilter.Remove(group);
        }

        /// <summary>
        /// Writes the row as SOFilter XML, the shape the XElement constructors read back. Left is
        /// the full field element. Operator is the stored OperatorClass Text, not the display
        /// label. Right copies an XElement, serializes an ExpressionField through its own GetXml,
        /// or wraps the free text in a Value element, which XElement escapes. It casts the left
        /// data without a check, so a left field must be selected, which CanFinish tests.
        /// </summary>
        internal string GetXml()
        {
            System.Text.StringBuilder xml = new System.Text.StringBuilder();

            xml.Append("<SOFilter>");

            // A hidden combo writes empty text, which the reader takes to mean there is no joiner.
            xml.Append("<LogicOperator>" + (this.AndOrCombo.Visibility == Visibility.Visible ? this.AndOrCombo.SelectedItemText : string.Empty) + "</LogicOperator>");

            xml.Append("<Left>" + ((XElement)this.LeftCombo.SelectedItemData).ToString() + "</Left>");

            // The operator text is appended without escaping; its values come from the fixed list
            // in SetOperators.
            xml.Append("<Operator>" + (string)this.OperatorCombo.SelectedItemData + "</Operator>");

            xml.Append("<Right>");
            if (this.RightCombo.SelectedItemData is XElement)
            {
                xml.Append(((XElement)this.RightCombo.SelectedItemData).ToString());
            }
            else if (this.RightCombo.SelectedItemData is ExpressionField)
            {
                xml.Append((this.RightCombo.SelectedItemData as ExpressionField).GetXml());
            }
            else
            {
                xml.Append(new XElement("Value", this.RightCombo.SelectedItemText).ToString());
            }

            xml.Append("</Right>");
            xml.Append("</SOFilter>");

            return xml.ToString();
        }

        /// <summary>
        /// A row is complete when the And/Or combo has data (if visible) and the left and operator
        /// combos have data. The right combo also needs data, or free-typed non-empty text. The
        /// message appears only when the row is incomplete and showMessage is true.
        /// </summary>
        internal bool CanFinish(bool showMessage)
        {
            bool finish = ((this.AndOrCombo.Visibility == Visibility.Visible ? this.AndOrCombo.SelectedItemData != null : true) && this.LeftCombo.SelectedItemData != null && this.OperatorCombo.SelectedItemData != null && (this.RightCombo.SelectedItemData != null || (this.RightCombo.AllowFreeType && !string.IsNullOrEmpty(this.RightCombo.SelectedItemText))));

            if (!finish && showMessage)
            {
                MainPage.ShowMessage(global::SourceCode.WebDesigner.DesignerPlugin.General.Resources.Message_CompleteSmartObjectFilterFields, false);
            }

            return finish;
        }

        private void SetOperators()
        {
            this.SetOperators(string.Empty);
        }

        /// <summary>
        /// Rebuilds the operators from the left field's type. Numeric and date/time types get four
        /// comparisons. Strings get the two equality tests plus Contains, Ends With and Starts
        /// With. Any other type, boolean for example, gets only the two equality tests. With no
        /// left field the list is empty and shows only the placeholder. The item whose Text equals
        /// the argument is preselected; an empty argument matches none.
        /// </summary>
        private void SetOperators(string @operator)
        {
            // Cleared first because Dictionary.Add throws on a key that is already present.
            this._operators.Clear();

            this.OperatorCombo.SetDefaultText(global::SourceCode.WebDesigner.DesignerPlugin.General.Resources.SmartObjectFilter_SelectOperator);

            if (this.LeftCombo.SelectedItemData != null)
            {
                string t = ((XElement)this.LeftCombo.SelectedItemData).Elements().Single(tmp => (tmp.Name == "Type")).Value;

                if (Utilities.IsNumeric(t) || Utilities.IsDateTime(t))
                {
                    // The Text values ("Equals", "NotEquals", "EndWith" and so on) are what GetXml
                    // saves. Changing one stops rows saved with the old text from matching on
                    // reload.
                    this._operators.Add("Equals", new OperatorClass("Equals", new EqualIcon(), new EqualIcon()));
                    this._operators.Add("Not Equal To", new OperatorClass("NotEquals", new NotEqualIcon(), new NotEqualIcon()));
                    this._operators.Add("Less Than", new OperatorClass("LessThan", new LessThanIcon(), new LessThanIcon()));
                    this._operators.Add("Greater Than", new OperatorClass("GreaterThan", new GreaterThanIcon(), new GreaterThanIcon()));
                }
                else if (Utilities.IsString(t))
                {
                    this._operators.Add("Equals", new OperatorClass("Equals", new EqualIcon(), new EqualIcon()));
                    this._operators.Add("Not Equal To", new OperatorClass("NotEquals", new NotEqualIcon(), new NotEqualIcon()));
                    this._operators.Add("Contains", new OperatorClass("Contains", new ContainsIcon(), new ContainsIcon()));
                    this._operators.Add("Ends With", new OperatorClass("EndWith", new EndsWithIcon(), new EndsWithIcon()));
                    this._operators.Add("Starts With", new OperatorClass("StartsWith", new StartsWithIcon(), new StartsWithIcon()));
                }
                else
                {
                    // The label is "Equal To" here but "Equals" above; both store the Text
                    // "Equals", so saved XML is the same.
                    this._operators.Add("Equal To", new OperatorClass("Equals", new EqualIcon(), new EqualIcon()));
                    this._operators.Add("Not Equal To", new OperatorClass("NotEquals", new NotEqualIcon(), new NotEqualIcon()));
                }
            }

            this.OperatorCombo.ClearItems();
            foreach (KeyValuePair<string, OperatorClass> o in this._operators)
            {
                this.OperatorCombo.AddItem(o.Key, o.Value.Text, o.Value.ListIcon, o.Value.SelectIcon);
                if (o.Value.Text == @operator)
                {
                    this.OperatorCombo.SelectedItemText = o.Key;
                    this.OperatorCombo.SelectedItemData = o.Value.Text;
                }
            }

            // Check the icon for the current value made in selecteditemdata... this will hide/show it accordingly.
            this.OperatorCombo.CheckIcon();
        }

        private void AndOrCombo_Selected(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Rebuilds the operators before the right list; SetOperators gets no operator, so none is
        /// preselected after a change of left field.
        /// </summary>
        private void LeftCombo_Selected(object sender, EventArgs e)
        {
            string type = (this.LeftCombo.SelectedItemData as XElement).Elements().Single(tmp => (tmp.Name == "Type")).Value;

            this.SetOperators();

            this.SetupRightCombo(type);
        }

        private void OperatorCombo_Selected(object sender, EventArgs e)
        {
        }

        private void RightCombo_Selected(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// At this point the right combo's data is the dropped ContextRuleTemplate; any other
        /// object makes the cast return null. It is wrapped in an ExpressionField named by the
        /// title plus " (DisplayType)" when DisplayType is not empty, for example "Today (Date)".
        /// The combo text shows only the title. When the template has plugin XML, initial plugin
        /// data is built and the editor opens at once as a new expression.
        /// </summary>
        private void RightCombo_DragDropped(object sender, EventArgs e)
        {
            ContextRuleTemplate con = this.RightCombo.SelectedItemData as ContextRuleTemplate;
            ExpressionField obj = new ExpressionField(con, con.Title + ((con.DisplayType.Length > 0) ? " (" + con.DisplayType + ")" : ""));

            if (!string.IsNullOrEmpty(con.PluginXml))
            {
                obj.TemplatePluginData = new ContextTemplatePlugin(obj.Template.PluginXml, obj.Template.ExtraData, string.Empty, obj.Template.ImageName).GetXml();
            }

            this.RightCombo.SelectedItemText = con.Title;
            this.RightCombo.SelectedItemData = obj;
            ServerWizardIcon sw = new ServerWizardIcon(con.ImageName, ServerWizardIconSizes.s16);

            this.RightCombo.SetIcon(sw, !string.IsNullOrEmpty(con.PluginXml));
            if (!string.IsNullOrEmpty(con.PluginXml))
            {
                this.RightCombo.IconClicked += new EventHandler(this.RightCombo_IconClicked);
                this.ShowPlugin(obj, true);
            }
        }

        /// <summary>
        /// Reopens the plugin editor for the expression already held as the right operand, as an
        /// existing expression.
        /// </summary>
        private void RightCombo_IconClicked(object sender, EventArgs e)
        {
            this.ShowPlugin(this.RightCombo.SelectedItemData as ExpressionField, false);
        }

        /// <summary>
        /// Passes the template, its current plugin data and the left field's type to the host's
        /// ShowPlugin. The expression is recorded only when that call returns true, so
        /// OnPluginFinished updates the expression that was actually opened.
        /// </summary>
        internal void ShowPlugin(ExpressionField expressionObject, bool isNew)
        {
            if (MainApplicationControl.ShowPlugin(expressionObject.Template, expressionObject.TemplatePluginData, ((XElement)this.LeftCombo.SelectedItemData).Elements().Single(tmp => (tmp.Name == "Type")).Value, true, new OnContextRulePluginFinished(this.OnPluginFinished), false, string.Empty, string.Empty, true))
            {
                this._currentPluginIsNew = isNew;
                this._pluginExpressionObject = expressionObject;
            }
        }

        /// <summary>
        /// A cancelled edit changes nothing. Otherwise the design-time value and the plugin's XML
        /// are stored on the tracked expression, which is assigned to the right combo again.
        /// </summary>
        private void OnPluginFinished(ContextTemplatePlugin plugin, ContextRuleTemplate template, string updatedDisplayValue, string[] updatedReturnValues, string designTimeValue, bool isCancelled)
        {
            if (!isCancelled)
            {
                this._pluginExpressionObject.DesigntimeValue = designTimeValue;
                this._pluginExpressionObject.TemplatePluginData = plugin.GetXml();
                this.RightCombo.SelectedItemData = this._pluginExpressionObject;
            }
        }

        /// <summary>
        /// Drops are offered only to an enabled right combo, which needs a left field. A null
        /// return means this row takes no drop.
        /// </summary>
        public IDragDrop OnDragOver(object dragData, MouseEventArgs e)
        {
            if (this.RightCombo.IsEnabled)
            {
                return this.RightCombo.OnDragOver(dragData, e);
            }

            return null;
        }

        public void OnDragLeave(object dragdata, MouseEventArgs e)
        {
        }

        public void OnDrop(object dragData, MouseEventArgs e)
        {
        }

        /// <summary>
        /// Runs once. UpdateLayout gives the row real ActualWidth and ActualHeight before the host
        /// draws groupings, which the Render methods use for positions.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            if (!this._isLoaded)
            {
                this.UpdateLayout();
                this._isLoaded = true;
                if (this._parent != null)
                {
                    this._parent.RenderGroupings();
                }
                else if (this._parentFilter != null)
                {
                    this._parentFilter.RenderGroupings();
                }
            }
        }

        /// <summary>
        /// When showAndOr is true, column 1 sizes to its content and column 2 is fixed at 60 units.
        /// hideAndOr then keeps that space but leaves the combo's visibility unchanged. When
        /// showAndOr is false, the combo is hidden and both columns shrink to zero.
        /// </summary>
        internal void UpdateColumns(bool showAndOr, bool hideAndOr)
        {
            if (showAndOr)
            {
                if (!hideAndOr)
                {
                    this.AndOrCombo.Visibility = Visibility.Visible;
                }

                this.LayoutRoot.ColumnDefinitions[1].Width = new GridLength(0, GridUnitType.Auto);
                this.LayoutRoot.ColumnDefinitions[2].Width = new GridLength(60, GridUnitType.Pixel);
            }
            else
            {
                this.AndOrCombo.Visibility = Visibility.Collapsed;
                this.LayoutRoot.ColumnDefinitions[1].Width = new GridLength(0, GridUnitType.Pixel);
                this.LayoutRoot.ColumnDefinitions[2].Width = new GridLength(0, GridUnitType.Pixel);
            }
        }

        /// <summary>
        /// Updates the selection visuals, then lets the host refresh its buttons, preferring the
        /// plugin host as elsewhere.
        /// </summary>
        private void SelectedCheckbox_Checked(object sender, RoutedEventArgs e)
        {
            this.IsSelected = true;
            if (this._parent != null)
            {
                this._parent.CheckButtons();
            }
            else if (this._parentFilter != null)
            {
                this._parentFilter.CheckButtons();
            }
        }

        private void SelectedCheckbox_Unchecked(object sender, RoutedEventArgs e)
        {
            this.IsSelected = false;
            if (this._parent != null)
            {
                this._parent.CheckButtons();
            }
            else if (this._parentFilter != null)
            {
                this._parentFilter.CheckButtons();
            }
        }

        /// <summary>
        /// Pairs an operator's stored Text with the icons shown in the dropdown list and in the
        /// selected state; the values are fixed at construction.
        /// </summary>
        private class OperatorClass
        {
            private string _text;
            private UserControl _listIcon, _selectIcon;

            public OperatorClass(string text, UserControl listIcon, UserControl selectIcon)
            {
                this._text = text;
                this._listIcon = listIcon;
                this._selectIcon = selectIcon;
            }

            public string Text
            {
                get
                {
                    return this._text;
                }
            }

            public UserControl ListIcon
            {
                get
                {
                    return this._listIcon;
                }
            }

            public UserControl SelectIcon
            {
                get
                {
                    return this._selectIcon;
                }
            }
        }
    }
}
