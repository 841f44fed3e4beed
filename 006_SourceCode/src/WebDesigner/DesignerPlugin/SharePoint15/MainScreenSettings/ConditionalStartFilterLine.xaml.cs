/*
 * Renders one editable row of a conditional-start filter: an And/Or selector, a left field, an
 * operator, and a right value that is either another field or typed text. The constructor can fill
 * the row from a saved FilterLine. GetData reads the row back, and CanFinish decides whether the
 * current choices form a complete, valid rule. Picking a left field rebuilds the operator list
 * through SetOperators and refills the right list, and operators that take no value disable the
 * right side. The owning ConditionalStartFilterPlugin supplies the field list and event flags,
 * draws group brackets into GroupingCanvas through the Render methods, and is told when the row's
 * checkbox changes.
 */
namespace SourceCode.WebDesigner.DesignerPlugin.SharePoint15.MainScreenSettings
{
    using System;
    using System.Collections.Generic;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Documents;
    using System.Windows.Ink;
    using System.Windows.Input;
    using System.Windows.Media;
    using System.Windows.Media.Animation;
    using System.Windows.Shapes;
    using Line = System.Windows.Shapes.Line;
    using System.Linq;
    using System.Globalization;
    using SourceCode.SharePoint15.WorkflowIntegration.Objects.ConditionalStartRules;
    using Sourcecode.WebDesigner.Designer;
    using static Sourcecode.WebDesigner.Designer.Page;
    using SourceCode.WebDesigner.Designer.ObjectModel;
    using Sourcecode.WebDesigner.Designer.OperatorIcons;
    using Sourcecode.WebDesigner.Designer.MVC;
    using SourceCode.WebDesigner.DesignerPlugin.SharePoint15.Properties;
    using Sourcecode.WebDesigner.Designer.DragDrop;
    using static Sourcecode.WebDesigner.Designer.MainApplication;
    using System.Xml.Linq;

    public partial class ConditionalStartFilterLine : UserControl, IDisposable, IDragDrop
    {
        /// <summary>
        /// Chooses which bracket segment GetGroupLine draws. Top shapes run from the row's vertical
        /// middle down to the bottom, Bottom shapes run from the top edge down to the middle, and
        /// VerticalMiddle spans the full height.
        /// </summary>
        public enum GroupLineType
        {
            HorizontalTop,
            VerticalTop,
            HorizontalBottom,
            VerticalBottom,
            VerticalMiddle
        }
        
        /// <summary>
        /// Pairs an operator's display text with the icon shown in the drop-down list and the icon
        /// shown once it is selected. SetOperators stores these by operator key and passes them to
        /// OperatorCombo.AddItem.
        /// </summary>
        private class OperatorClass
        {
            private string _text;
            private UserControl _listIcon;
            private UserControl _selectIcon;
            public OperatorClass(string text, UserControl listIcon, UserControl selectIcon)
            {
                _text = text;
                _listIcon = listIcon;
                _selectIcon = selectIcon;
            }

            public string Text
            {
                get
                {
                    return _text;
                }
            }

            public UserControl ListIcon
            {
                get
                {
                    return _listIcon;
                }
            }

            public UserControl SelectIcon
            {
                get
                {
                    return _selectIcon;
                }
            }
        }

        /// <summary>
        /// Passed to RightCombo in the constructor as the limit on its selection text.
        /// </summary>
        private const int SelectionTextMaxLength = 255;
        /// <summary>
        /// GroupWidth plus two GroupOffsets gives the 11-unit slot that each group nesting level
        /// takes in GroupingCanvas.
        /// </summary>
        private static double GroupWidth = 7.0;
        private static double GroupOffset = 2.0;
        /// <summary>
        /// Color1 draws the main bracket stroke, and Color2 draws the companion stroke placed one
        /// unit to the side of it.
        /// </summary>
        private static Color Color1 = Color.FromArgb(255, 220, 216, 215);
        private static Color Color2 = Color.FromArgb(255, 144, 140, 138);

        public bool IsItemUpdatedEvent;
        public bool IsDocumentLibraryEvent;
        private ConditionalStartFilterPlugin _parent;
        /// <summary>
        /// The UI groups this row belongs to. GetData copies each group's FilterGroup into the
        /// FilterLine it returns.
        /// </summary>
        private List<ConditionalStartFilterPlugin.UIGroup> _groups;
        private List<FilterGroup> _filterGroups;
        private bool _isDisposed = false;
        private bool _isSelected = false;
        /// <summary>
        /// Counts start, middle and end segments handled since the last ClearRenderedGroupings,
        /// whether they were only pre-rendered or actually drawn. Exposed as GroupRenderCount.
        /// </summary>
        private int _groupRenderCount = 0;
        private string _filterLineTitle;
        /// <summary>
        /// Keyed by operator name, such as "Equals" or "NotEqualTo". The same key is the data
        /// stored in OperatorCombo and matches the names of the saved Operator enum.
        /// </summary>
        private Dictionary<string, OperatorClass> _operators;
        private bool _currentPluginIsNew = true;
        private ExpressionField _pluginExpressionObject;
        private bool _isLoaded;

        /// <summary>
        /// Builds an empty row. And/Or items are added with the display text first and "And"/"Or"
        /// as their data, and left fields are listed alphabetically by title. The operator and
        /// right combos stay disabled until a left field is chosen.
        /// </summary>
        public ConditionalStartFilterLine(ConditionalStartFilterPlugin parent)
        {
            _filterGroups = new List<FilterGroup>();
            _groups = new List<ConditionalStartFilterPlugin.UIGroup>();
            _parent = parent;

            _operators = new Dictionary<string, OperatorClass>();

            InitializeComponent();

            AndOrCombo.AddItem(FilterOperators.logicalOperatorAnd, "And");
            AndOrCombo.AddItem(FilterOperators.logicalOperatorOr, "Or");

            foreach (SharePointField sharePointField in _parent.FilterFields.OrderBy(x => x.Title))
            {
                LeftCombo.AddItem(sharePointField.Title, sharePointField);
            }

            OperatorCombo.IsEnabled = false;
            RightCombo.IsEnabled = false;

            RightCombo.SelectionTextMaxLength = SelectionTextMaxLength;
        }

        /// <summary>
        /// Restores a saved rule. The left field is set first because PopulateRightCombo and
        /// SetOperators both depend on it; then come the logical operator, the operator by its enum
        /// name, and finally the right value. A null filterLine leaves the row empty, and a missing
        /// left source throws.
        /// </summary>
        public ConditionalStartFilterLine(ConditionalStartFilterPlugin parent, FilterLine filterLine)
            : this(parent)
        {
            IsDocumentLibraryEvent = parent.IsDocumentLibraryEvent;
            IsItemUpdatedEvent = parent.IsItemUpdatedEvent;
            _filterGroups = new List<FilterGroup>();

            if (filterLine == null)
            {
                return;
            }

            if (filterLine.Left.Source != null)
            {
                // Left.Source is cast directly, so a saved source of any other type throws
                // InvalidCastException.
                SharePointField sharePointField = (SharePointField)filterLine.Left.Source;
                LeftCombo.SelectedItemText = sharePointField.Title;
                LeftCombo.SelectedItemData = sharePointField;
                PopulateRightCombo(sharePointField.FieldSmartObjectPropertyType);
            }
            else
            {
                throw new Exception("Left Source cannot be null");
            }


            // A LogicalOperator of None marks a row with no And/Or to show, so the combo is
            // collapsed.
            if (filterLine.LogicalOperator == LogicalOperator.None)
            {
                AndOrCombo.Visibility = Visibility.Collapsed;
            }
            else
            {
                AndOrCombo.Visibility = Visibility.Visible;
                AndOrCombo.SelectedItemText = filterLine.LogicalOperator.ToString();
                AndOrCombo.SelectedItemData = AndOrCombo.SelectedItemText;
            }
            // Operator.ToString gives the same key used in _operators, so the saved operator is
            // reselected when the left field's type offers it. Otherwise the operator combo stays
            // unselected.
            SetOperators(filterLine.Operator.ToString());
            OperatorCombo.IsEnabled = true;

            string type = (LeftCombo.SelectedItemData as SharePointField).FieldSmartObjectPropertyType;
            RightCombo.EnableText();

            if (filterLine.Right.Source != null)
            {
                SharePointField sharePointField = (SharePointField)filterLine.Right.Source;
                RightCombo.SelectedItemText = sharePointField.Title;
                RightCombo.SelectedItemData = sharePointField;
            }
            else
            {
                // Saved dates are ISO strings in UTC. They are parsed with invariant rules and
                // AssumeUniversal, then shown as local time with invariant formatting.
                // If the text does not parse, the box stays empty.
                if (filterLine.Left.Source != null && filterLine.Left.Source is SharePointField && (filterLine.Left.Source as SharePointField).FieldSmartObjectPropertyType.Equals("System.DateTime", StringComparison.OrdinalIgnoreCase))
                {
                    DateTime dt;
                    if (DateTime.TryParse(filterLine.Right.Value.ToString(), DateTimeFormatInfo.InvariantInfo, DateTimeStyles.AssumeUniversal, out dt))
                    {
                        RightCombo.SelectedItemText = dt.ToString(DateTimeFormatInfo.InvariantInfo);
                    }
                }
                else
                {
                    RightCombo.SelectedItemText = filterLine.Right.Value.ToString();
                }
                // Null data marks the right side as free text. GetData and CanFinish both treat a
                // non-field SelectedItemData as typed input.
                RightCombo.SelectedItemData = null;
            }
            RightCombo.IsEnabled = true;
            // Runs last so that a restored Changed, IsEmpty or IsNotEmpty operator clears and
            // disables the right value that was just filled in.
            EnsureDisabledOperators();
        }

        public bool IsChangeOperatorSelected()
        {
            return true;
        }

        /// <summary>
        /// Fills the right list with the same fields as the left list, sorted by title. It then
        /// clears any earlier choice and allows free typing alongside picking a field.
        /// </summary>
        void PopulateRightCombo(string type)
        {
            RightCombo.ClearItems();

            if (_parent != null)
            {
                foreach (SharePointField sharePointField in _parent.FilterFields.OrderBy(x => x.Title))
                {
                    RightCombo.AddItem(sharePointField.Title, sharePointField);
                }
            }

            // Resetting and blanking the text and data keeps a value chosen for an earlier left
            // field from carrying over to the new one.
            RightCombo.Reset();
            RightCombo.SelectedItemText = "";
            RightCombo.SelectedItemData = null;
            RightCombo.IsEnabled = true;
            RightCombo.EnableText();

            RightCombo.AllowItemSelectionWithFreeType();

            // Because OperatorCombo is enabled here, every path that picks a left field also
            // unlocks the operator choice.
            OperatorCombo.IsEnabled = true;
        }

        public bool IsDisposed
        {
            get
            {
                return _isDisposed;
            }
        }

        /// <summary>
        /// After Dispose the parent reference is null. PopulateRightCombo and UserControl_Loaded
        /// then skip their parent work, and the checkbox handlers no longer notify the parent.
        /// </summary>
        public void Dispose()
        {
            _isDisposed = true;

            _operators.Clear();
            _parent = null;
        }

        internal void DisableAndOr()
        {
            AndOrCombo.Visibility = Visibility.Collapsed;
        }

        internal void EnableAndOr()
        {
            AndOrCombo.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Selecting hides the hover highlight so only the selection rectangle shows. Deselecting
        /// hides the selection rectangle, and the hover highlight stays hidden until the next
        /// MouseEnter or CheckMouseOver.
        /// </summary>
        public bool IsSelected
        {
            get
            {
                return _isSelected;
            }
            set
            {
                if (value != _isSelected)
                {
                    _isSelected = value;
                    if (_isSelected)
                    {
                        SelectionRectangle.Visibility = Visibility.Visible;
                        MouseOverRectangle.Visibility = Visibility.Collapsed;
                    }
                    else
                    {
                        SelectionRectangle.Visibility = Visibility.Collapsed;
                    }
                }
            }
        }

        /// <summary>
        /// Bounds are strict, so a point exactly on an edge, such as X equal to 0 or to
        /// ActualWidth, does not count as inside. A point outside hides nothing.
        /// </summary>
        internal void CheckMouseOver(MouseEventArgs e)
        {
            Point p = e.GetPosition(this);
            if (p.X > 0 && p.X < ActualWidth && p.Y > 0 && p.Y < ActualHeight)
            {
                MouseOverRectangle.Visibility = Visibility.Visible;
            }
        }

        public bool IsItemGrouped
        {
            get
            {
                return false;
            }
        }

        void UserControl_MouseEnter(object sender, MouseEventArgs e)
        {
            if (!_isSelected)
            {
                MouseOverRectangle.Visibility = Visibility.Visible;
            }
        }

        void UserControl_MouseLeave(object sender, MouseEventArgs e)
        {
            if (!_isSelected)
            {
                MouseOverRectangle.Visibility = Visibility.Collapsed;
            }
        }

        void UserControl_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
        }

        /// <summary>
        /// Records the group in both lists. RemoveGroup removes it only from _groups, which is the
        /// list that GetData and Groupings read.
        /// </summary>
        internal void AddGroup(ConditionalStartFilterPlugin.UIGroup group)
        {
            _filterGroups.Add(group.FilterGroup);
            _groups.Add(group);
        }

        /// <summary>
        /// Removes every drawn bracket line and resets the render count, so the parent can redraw
        /// groupings from scratch.
        /// </summary>
        internal void ClearRenderedGroupings()
        {
            _groupRenderCount = 0;
            GroupingCanvas.Children.Clear();
        }

        internal List<ConditionalStartFilterPlugin.UIGroup> Groupings
        {
            get
            {
                return _groups;
            }
        }

        /// <summary>
        /// Sizes the canvas to hold maxIndex slots of 11 units plus 4 units of padding. For
        /// maxIndex 3 the width is 11 × 3 + 4 = 37.
        /// </summary>
        public void UpdateGroupingWidth2(int maxIndex)
        {
            GroupingCanvas.Width = ((GroupWidth + GroupOffset * 2.0) * maxIndex) + 4.0;            
        }
        /// <summary>
        /// Counts slots back from the canvas's right edge, so higher indexes sit further left. With
        /// a width of 37, currentIndex 1 gives 26 and currentIndex 3 gives 4. The result depends on
        /// GroupingCanvas.Width, so that width must be set before any lines are drawn.
        /// </summary>
        internal double GetElementDrawPosition(int maxIndex, int currentIndex)
        {

            double size = GroupWidth + GroupOffset * 2.0;
            return GroupingCanvas.Width - size * currentIndex;
        }


        /// <summary>
        /// Advances the render count without drawing, so a segment is counted but no lines are
        /// added. PreRenderGroupEnd and PreRenderGroupMiddle behave the same way.
        /// </summary>
        internal void PreRenderGroupStart()
        {
            _groupRenderCount++;
        }

        /// <summary>
        /// Builds one line from the slot position and ActualHeight, so the row must already be laid
        /// out. Horizontal segments run 5 units to the right at half height: at position 26 in a
        /// row 30 high, the line goes from (26, 15) to (31, 15).
        /// </summary>
        internal Line GetGroupLine(GroupLineType lineType, int maxIndex, int currentIndex, Color color)
        {
            double drawPosition = GetElementDrawPosition(maxIndex, currentIndex);
            Line groupLine = new Line();
            groupLine.Stroke = new SolidColorBrush(color);
            switch (lineType)
            {
                case GroupLineType.HorizontalTop:
                case GroupLineType.HorizontalBottom:
                    groupLine.X1 = drawPosition;
                    groupLine.X2 = drawPosition + (GroupWidth - GroupOffset);
                    groupLine.Y1 = groupLine.Y2 = ActualHeight / 2.0;
                    break;
                case GroupLineType.VerticalTop:
                    groupLine.X1 = groupLine.X2 = drawPosition;
                    groupLine.Y1 = ActualHeight / 2.0;
                    groupLine.Y2 = ActualHeight;
                    break;
                case GroupLineType.VerticalBottom:
                    groupLine.X1 = groupLine.X2 = drawPosition;
                    groupLine.Y1 = 0;
                    groupLine.Y2 = ActualHeight / 2.0;
                    break;
                case GroupLineType.VerticalMiddle:
                    groupLine.X1 = groupLine.X2 = drawPosition;
                    groupLine.Y1 = 0;
                    groupLine.Y2 = ActualHeight;
                    break;
            }
            return groupLine;
        }

        /// <summary>
        /// Draws an opening bracket: a vertical stroke from the middle to the bottom, joined by a
        /// horizontal stroke at the middle. Each stroke is repeated in Color2 one unit to the right
        /// and one unit lower, giving a two-tone edge.
        /// </summary>
        internal void RenderGroupStart(int maxIndex, int currentIndex)
        {
            _groupRenderCount++;
            Line groupLineVerticalA = GetGroupLine(GroupLineType.VerticalTop, maxIndex, currentIndex, Color1);
            GroupingCanvas.Children.Add(groupLineVerticalA);

            Line groupLineHorizontalA = GetGroupLine(GroupLineType.HorizontalTop, maxIndex, currentIndex, Color1);
            GroupingCanvas.Children.Add(groupLineHorizontalA);

            Line groupLineVerticalB = GetGroupLine(GroupLineType.VerticalTop, maxIndex, currentIndex, Color2);
            groupLineVerticalB.X1 += 1.0;
            groupLineVerticalB.X2 += 1.0;
            groupLineVerticalB.Y1 += 1.0;
            GroupingCanvas.Children.Add(groupLineVerticalB);

            Line groupLineHorizontalB = GetGroupLine(GroupLineType.HorizontalTop, maxIndex, currentIndex, Color2);
            groupLineHorizontalB.X1 += 1.0;
            groupLineHorizontalB.Y1 += 1.0;
            groupLineHorizontalB.Y2 += 1.0;
            GroupingCanvas.Children.Add(groupLineHorizontalB);                        
        }

        internal void PreRenderGroupEnd()
        {
            _groupRenderCount++;
        }

        /// <summary>
        /// Mirrors RenderGroupStart for a closing bracket. The vertical strokes run from the top
        /// down to the middle, and the Color2 copies shift one unit right and one unit up instead
        /// of down.
        /// </summary>
        internal void RenderGroupEnd(int maxIndex, int currentIndex)
        {
            _groupRenderCount++;
            Line groupLineVerticalA = GetGroupLine(GroupLineType.VerticalBottom, maxIndex, currentIndex, Color1);
            GroupingCanvas.Children.Add(groupLineVerticalA);

            Line groupLineHorizontalA = GetGroupLine(GroupLineType.HorizontalBottom, maxIndex, currentIndex, Color1);
            GroupingCanvas.Children.Add(groupLineHorizontalA);

            Line groupLineVerticalB = GetGroupLine(GroupLineType.VerticalBottom, maxIndex, currentIndex, Color2);
            groupLineVerticalB.X1 += 1.0;
            groupLineVerticalB.X2 += 1.0;
            groupLineVerticalB.Y2 -= 1.0;
            GroupingCanvas.Children.Add(groupLineVerticalB);

            Line groupLineHorizontalB = GetGroupLine(GroupLineType.HorizontalBottom, maxIndex, currentIndex, Color2);
            groupLineHorizontalB.X1 += 1.0;
            groupLineHorizontalB.Y1 -= 1.0;
            groupLineHorizontalB.Y2 -= 1.0;
            GroupingCanvas.Children.Add(groupLineHorizontalB);
        }

        internal void PreRenderGroupMiddle()
        {
            _groupRenderCount++;
        }

        /// <summary>
        /// Draws only a full-height vertical pair, which carries the bracket through rows between a
        /// group's first and last lines.
        /// </summary>
        internal void RenderGroupMiddle(int maxIndex, int currentIndex)
        {
            _groupRenderCount++;
            Line groupLineVerticalA = GetGroupLine(GroupLineType.VerticalMiddle, maxIndex, currentIndex, Color1);
            GroupingCanvas.Children.Add(groupLineVerticalA);

            Line groupLineVerticalB = GetGroupLine(GroupLineType.VerticalMiddle, maxIndex, currentIndex, Color2);
            groupLineVerticalB.X1 += 1.0;
            groupLineVerticalB.X2 += 1.0;
            GroupingCanvas.Children.Add(groupLineVerticalB);
        }

        private void UpdateGroupingWidth(int maxIndex)
        {
            double widthPerItem = 10;
            GroupingCanvas.Width = widthPerItem * (maxIndex+1);      
        }

        public double GroupCanvasWidth
        {
            get
            {
                return GroupingCanvas.Width;
            }
            set
            {
                GroupingCanvas.Width = value;
            }
        }

        public int GroupRenderCount
        {
            get
            {
                return _groupRenderCount;
            }
        }

        internal void RemoveGroup(ConditionalStartFilterPlugin.UIGroup group)
        {
            _groups.Remove(group);
        }

        /// <summary>
        /// Removes every space so that display texts containing spaces can be parsed as enum names;
        /// for example, "Greater Than" becomes "GreaterThan". Null, empty or whitespace-only input
        /// returns an empty string.
        /// </summary>
        string TrimString(string target)
        {
            if (string.IsNullOrWhiteSpace(target))
            {
                return string.Empty;
            }

            while (target.Contains(" "))
            {
                target = target.Replace(" ", "");
            }

            return target;
        }

        /// <summary>
        /// Reads the row into a new FilterLine and builds its Name as "left operator right" from
        /// the display texts. A left SharePointField must be selected; otherwise reading its Title
        /// throws a NullReferenceException.
        /// </summary>
        internal FilterLine GetData()
        {
            FilterLine filterLine = new FilterLine("");
            // When the And/Or combo is hidden, the row is stored with LogicalOperator None. A
            // visible combo's text is stripped of spaces and parsed ignoring case, so empty or
            // unmatched text makes Enum.Parse throw.
            string logicalOperator = AndOrCombo.Visibility == System.Windows.Visibility.Visible ? AndOrCombo.SelectedItemText : LogicalOperator.None.ToString();
            filterLine.LogicalOperator = (LogicalOperator)System.Enum.Parse(typeof(LogicalOperator), TrimString(logicalOperator), true);

            Left left = new Left();
            if (LeftCombo.SelectedItemData is SharePointField)
            {
                left.Source = (SharePointField)LeftCombo.SelectedItemData;
            }
            left.Key = "FieldInternalName";
            left.Value = string.Empty;

            var fieldValue = (left.Source as SharePointField).Title + " ";

            _filterLineTitle = fieldValue;
            filterLine.Left = left;

            var selectedOprText = OperatorCombo.SelectedItemText;
            _filterLineTitle += selectedOprText + " ";
            // The operator enum is parsed from the display text, not from the key in
            // SelectedItemData. Each FilterOperators text must therefore spell an Operator name
            // once spaces are removed and case is ignored.
            filterLine.Operator = (SourceCode.SharePoint15.WorkflowIntegration.Objects.ConditionalStartRules.Operator)System.Enum.Parse(typeof(SourceCode.SharePoint15.WorkflowIntegration.Objects.ConditionalStartRules.Operator), TrimString(selectedOprText), true);

            var type = (LeftCombo.SelectedItemData as SharePointField).FieldSmartObjectPropertyType;
            

            Right right = new Right();
            // A field picked on the right is stored as the source. Anything else, including text
            // typed after RightCombo_KeyUp cleared the data, is stored as a literal value with an
            // empty key.
            if (RightCombo.SelectedItemData is SharePointField)
            {
                right.Source = (SharePointField)RightCombo.SelectedItemData;
                right.Key = "FieldInternalName";
                fieldValue = (right.Source as SharePointField).Title + " ";
            }
            else
            {
                if (type.IsDateTime())
                {
                    if (filterLine.Operator != SourceCode.SharePoint15.WorkflowIntegration.Objects.ConditionalStartRules.Operator.Changed)
                    {
                        var data = RightCombo.SelectedItemText.ToString();
                        if (!string.IsNullOrWhiteSpace(data))
                        {
                            // The typed date is read with invariant rules as local time, converted
                            // to UTC, and saved in round-trip "o" form; the constructor reverses
                            // this when loading. For Changed no value is written, matching
                            // EnsureDisabledOperators, which clears the right side for that
                            // operator.
                            right.Value = TimeZoneInfo.ConvertTime(DateTime.Parse(data, DateTimeFormatInfo.InvariantInfo), TimeZoneInfo.Utc).ToString("o");                        
                        }
                    }
                }
                else
                {
                    right.Value = RightCombo.SelectedItemText.ToString();
                }
                right.Key = "";
                fieldValue = right.Value + " ";
            }

            // In the title, date values appear as a parsed DateTime rather than the stored UTC
            // string. Parsing the "o" text yields local time, which is then appended in the
            // current culture's default format.
            if ((type.IsDateTime()) &&
                    !(right.Source is SharePointField) && !string.IsNullOrEmpty(right.Value as string))
            {
                _filterLineTitle += DateTime.Parse(fieldValue, DateTimeFormatInfo.InvariantInfo);
            }
            else
            {
                _filterLineTitle += fieldValue;
            }

            filterLine.Right = right;

            filterLine.Name = _filterLineTitle.TrimEnd();

            // Group membership comes from _groups, so a group removed with RemoveGroup is no
            // longer written.
            foreach (FilterGroup filterGroup in _groups.Select(x => x.FilterGroup))
            {
                filterLine.FilterGroups.Add(filterGroup);
            }

            return filterLine;
        }

        /// <summary>
        /// Returns false as soon as any character of targetValue appears in invalidCharacters, and
        /// true otherwise. An empty targetValue returns true.
        /// </summary>
        internal bool HasValidCharacters(string invalidCharacters, string targetValue)
        {
            //* Non double quote/backslash escaped double quote          
            //< 60
            //> 62                                    
            //& 38
            for (int index = 0; index < targetValue.Length; index++)
            {
                if (invalidCharacters.Contains(targetValue[index].ToString()))
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Returns whether the row forms a complete, storable rule, optionally showing a message
        /// when it does not. Checks run in stages: required selections and allowed characters
        /// first, then whether the operator needs a right value and whether dates are valid, then a
        /// rule against NotEqualTo on the same field. Note that invalidChars is true when the text
        /// has none of the forbidden characters.
        /// </summary>
        internal bool CanFinish(bool showMessage)
        {
            // An And/Or choice is required only while that combo is visible.
            var logic = (AndOrCombo.Visibility == System.Windows.Visibility.Visible) ? AndOrCombo.SelectedItemData != null : true;
            var left = LeftCombo.SelectedItemData != null;
            var oprData = OperatorCombo.SelectedItemData != null;
            bool rightDataIsNull = RightCombo.SelectedItemData == null;
            // The right side counts as filled when a field is picked or, if free typing is
            // allowed, when any text has been typed.
            var right = (!rightDataIsNull || (RightCombo.AllowFreeType && !string.IsNullOrEmpty(RightCombo.SelectedItemText)));
            var invalidChars = true;
            if (right)
            {
                invalidChars = HasValidCharacters(@"""<>&", RightCombo.SelectedItemText);
            }

            var check = invalidChars && logic && left && oprData;

            if (check)
            {
                // ifNotEmpty is true for operators that need a right value. IsEmpty, Changed and
                // IsNotEmpty compare against nothing, so the final check accepts an empty right
                // side for them.
                var ifNotEmpty = ((OperatorCombo.SelectedItemData.ToString() != "IsEmpty") && (OperatorCombo.SelectedItemData.ToString() != "Changed") && (OperatorCombo.SelectedItemData.ToString() != "IsNotEmpty"));
                var invalidDateTime = true;
                // For a date left field, typed text must parse with invariant rules, and a picked
                // right field must itself be a date. Null text passes here but fails the
                // right-side check.
                if(((LeftCombo.SelectedItemData as SharePointField).FieldSmartObjectPropertyType.IsDateTime()) && ifNotEmpty)
                {
                    if(RightCombo.SelectedItemData == null)
                    {
                        DateTime dateTime;
                        if(RightCombo.SelectedItemText != null)
                        {                           
                            if(!DateTime.TryParse(RightCombo.SelectedItemText, DateTimeFormatInfo.InvariantInfo, DateTimeStyles.AssumeUniversal, out dateTime))
                            {
                                invalidDateTime = false;
                            }
                        }
                    }
                    else
                    {
                        if(!(RightCombo.SelectedItemData as SharePointField).FieldSmartObjectPropertyType.IsDateTime())
                        {
                            invalidDateTime = false;
                        }
                    }
                }
                check = invalidChars && logic && left && oprData && (right || !ifNotEmpty) && (invalidDateTime);
                if ((OperatorCombo.SelectedItemData != null) && (LeftCombo.SelectedItemData != null))
                {
                    // When the left field is not a before value, NotEqualTo against the very same
                    // selected field is rejected with its own message. It returns at once, even
                    // when showMessage is false.
                    var isBeforeField = (LeftCombo.SelectedItemData as SharePointField).BeforeProperty;
                    if (!isBeforeField)
                    {
                        if (((OperatorCombo.SelectedItemData).ToString()) == "NotEqualTo")
                        {
                            if (RightCombo.SelectedItemData == LeftCombo.SelectedItemData)
                            {
                                check = false;
                                Sourcecode.WebDesigner.Designer.Page.MainPage.ShowMessage(SourceCode.WebDesigner.DesignerPlugin.SharePoint15.Properties.Resources.NotEqualtoSelfNotPrior, false);
                                return check;
                            }
                        }
                    }
                }
            }

            // The invalid-characters message appears only when a forbidden character caused the
            // failure. Every other failure reports the filter as incomplete.
            if (!check && showMessage)
            {
                string message = string.Empty;
                if(invalidChars)
                {
                    message = SourceCode.WebDesigner.DesignerPlugin.SharePoint15.Properties.Resources.FiltersIncomplete;
                }
                else
                {
                    message = SourceCode.WebDesigner.DesignerPlugin.SharePoint15.Properties.Resources.FilterInputContainsInvalidCharacters;
                }

                Sourcecode.WebDesigner.Designer.Page.MainPage.ShowMessage(message, false);
            }

            return check;
        }

        void SetOperators()
        {
            SetOperators(string.Empty);
        }

        /// <summary>
        /// True when the left list holds a before-property field with the same internal name,
        /// compared without case. Each list entry is read through its first item's data.
        /// </summary>
        bool HasRelatedBeforeProperty(SharePointField spField)
        {
            return LeftCombo.GetItems().Any(x => (x.Value[0].Data as SharePointField).FieldInternalName.Equals(spField.FieldInternalName, StringComparison.OrdinalIgnoreCase)
                && (x.Value[0].Data as SharePointField).BeforeProperty);
        }

        /// <summary>
        /// Rebuilds the operator choices for the selected left field. Changed is offered only for a
        /// before field or a field that has a before counterpart. Numeric and date fields add four
        /// comparisons, string fields add the text operators, and other types keep just Equals and
        /// NotEqualTo; with no left field the list is empty.
        /// </summary>
        void SetOperators(string @operator)
        {
            _operators.Clear();

            if (LeftCombo.SelectedItemData != null)
            {
                if ((LeftCombo.SelectedItemData as SharePointField).BeforeProperty || HasRelatedBeforeProperty((LeftCombo.SelectedItemData as SharePointField)))
                {
                    _operators.Add("Changed", new OperatorClass(FilterOperators.operatorChanged, new NotEqualIcon(), new NotEqualIcon()));
                }
                _operators.Add("Equals", new OperatorClass(FilterOperators.operatorEquals, new EqualIcon(), new EqualIcon()));
                _operators.Add("NotEqualTo", new OperatorClass(FilterOperators.operatorNotEqualTo, new NotEqualIcon(), new NotEqualIcon()));

                string type = (LeftCombo.SelectedItemData as SharePointField).FieldSmartObjectPropertyType;
                if (type.IsNumeric() || type.IsDateTime())
                {
                    _operators.Add("LessThan", new OperatorClass(FilterOperators.operatorLessThan, new LessThanIcon(), new LessThanIcon()));
                    _operators.Add("GreaterThan", new OperatorClass(FilterOperators.operatorGreaterThan, new GreaterThanIcon(), new GreaterThanIcon()));
                    _operators.Add("LessThanorEqualTo", new OperatorClass(FilterOperators.operatorLessThanorEqualTo, new LessThanIcon(), new LessThanIcon()));
                    _operators.Add("GreaterThanorEqualTo", new OperatorClass(FilterOperators.operatorGreaterThanorEqualTo, new GreaterThanIcon(), new GreaterThanIcon()));
                }
                else if (type.IsString())
                {
                    _operators.Add("Contains", new OperatorClass(FilterOperators.operatorContains, new ContainsIcon(), new ContainsIcon()));
                    _operators.Add("StartsWith", new OperatorClass(FilterOperators.operatorStartsWith, new StartsWithIcon(), new StartsWithIcon()));
                    _operators.Add("EndsWith", new OperatorClass(FilterOperators.operatorEndsWith, new EndsWithIcon(), new EndsWithIcon()));
                    _operators.Add("IsEmpty", new OperatorClass(FilterOperators.operatorIsEmpty, new EqualIcon(), new EqualIcon()));
                    _operators.Add("IsNotEmpty", new OperatorClass(FilterOperators.operatorIsNotEmpty, new EqualIcon(), new EqualIcon()));
                }
            }

            OperatorCombo.ClearItems();

            // A selection the combo still holds takes precedence over the operator argument.
            // Rebuilding therefore keeps the user's choice when the new list still contains it.
            if (OperatorCombo.SelectedItemData != null)
            {
                @operator = OperatorCombo.SelectedItemData.ToString();
            }
            OperatorCombo.SelectedItemText = string.Empty;
            OperatorCombo.SelectedItemData = null;

            foreach (KeyValuePair<string, OperatorClass> item in _operators)
            {
                OperatorCombo.AddItem(item.Value.Text, item.Key, item.Value.ListIcon, item.Value.SelectIcon);

                // Matching ignores case. If no key matches, the combo is left with empty text and
                // null data, which CanFinish reports as incomplete.
                if (item.Key.Equals(@operator, StringComparison.OrdinalIgnoreCase))
                {
                    OperatorCombo.SelectedItemText = item.Value.Text;
                    OperatorCombo.SelectedItemData = item.Key;
                }
            }

            OperatorCombo.CheckIcon();
        }

        void AndOrCombo_Selected(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Order matters here. Operators are rebuilt first, then PopulateRightCombo clears and
        /// re-enables the right side, so EnsureDisabledOperators must run afterwards to disable it
        /// again for operators that take no value.
        /// </summary>
        void LeftCombo_Selected(object sender, EventArgs e)
        {
            string type = (LeftCombo.SelectedItemData as SharePointField).FieldSmartObjectPropertyType;
            SetOperators();
            PopulateRightCombo(type);
            EnsureDisabledOperators();
            EnsureChangedRemoved();
        }

        private void OperatorCombo_Selected(object sender, EventArgs e)
        {
            EnsureDisabledOperators();
        }

        /// <summary>
        /// This method checks whether the combos selection(right and left) are not before properties, if so deselect these property in the opertator combo
        /// </summary>
        private void EnsureChangedRemoved()
        {
            // Each SetOperators call rebuilds the list while keeping the current operator if it is
            // still offered. A right item with empty text also forces a rebuild and ends the
            // checks early.
            if(LeftCombo.SelectedItemData!=null)
            {
                if(!(LeftCombo.SelectedItemData as SharePointField).BeforeProperty)
                {
                    SetOperators();
                }
            }
            if(RightCombo.SelectedItemData != null)
            {
                if(RightCombo.SelectedItemText == string.Empty)
                {
                    SetOperators();
                    return;
                }
                if((RightCombo.SelectedItemData is SharePointField) && !(RightCombo.SelectedItemData as SharePointField).BeforeProperty)
                {
                    SetOperators();
                }
            }
        }

        /// <summary>
        /// Changed, IsEmpty and IsNotEmpty take no right value, so the right value is cleared and
        /// its combo disabled. Any other selected operator re-enables the combo, and with no
        /// operator selected nothing changes.
        /// </summary>
        private void EnsureDisabledOperators()
        {
            if (OperatorCombo.SelectedItemData != null)
            {
                var selectedOprData = OperatorCombo.SelectedItemData.ToString();
                if ((selectedOprData == "Changed") || (selectedOprData == "IsEmpty") || (selectedOprData == "IsNotEmpty"))
                {
                    RightCombo.SelectedItemData = null;
                    RightCombo.SelectedItemText = string.Empty;
                    RightCombo.IsEnabled = false;
                }
                else
                {
                    RightCombo.IsEnabled = true;
                }
            }

        }

        /// <summary>
        /// Re-applies the operator rules after a right-side pick, since the new item can affect
        /// which operators remain.
        /// </summary>
        void RightCombo_Selected(object sender, EventArgs e)
        {
            EnsureDisabledOperators();
            EnsureChangedRemoved();
        }

        void RightCombo_IconClicked(object sender, EventArgs e)
        {
            ShowPlugin(RightCombo.SelectedItemData as ExpressionField, false);
        }

        /// <summary>
        /// The expression object and its new flag are kept only when the main application accepts
        /// the request, so OnPluginFinished can later write results back to that object.
        /// </summary>
        internal void ShowPlugin(ExpressionField expressionObject, bool isNew)
        {
            if (MainApplicationControl.ShowPlugin(expressionObject.Template, expressionObject.TemplatePluginData, ((XElement)LeftCombo.SelectedItemData).Elements().Single(tmp => tmp.Name == "Type").Value, true, OnPluginFinished, false, string.Empty, string.Empty, true))
            {
                _currentPluginIsNew = isNew;

                _pluginExpressionObject = expressionObject;
            }
        }

        /// <summary>
        /// Unless cancelled, stores the design-time value and the plugin's XML on the remembered
        /// expression object, then makes that object the right selection.
        /// </summary>
        private void OnPluginFinished(ContextTemplatePlugin plugin, ContextRuleTemplate template, string updatedDisplayValue, string[] updatedReturnValues, string designTimeValue, bool isCancelled)
        {
            if (!isCancelled)
            {
                _pluginExpressionObject.DesigntimeValue = designTimeValue;
                _pluginExpressionObject.TemplatePluginData = plugin.GetXml();
                RightCombo.SelectedItemData = _pluginExpressionObject;
            }
        }

        /// <summary>
        /// Drag-over is handed to the right combo only while it is enabled. Returning null offers
        /// no drop target, for example when the operator takes no right value.
        /// </summary>
        public IDragDrop OnDragOver(object dragData, MouseEventArgs e)
        {
            if (RightCombo.IsEnabled)
            {
                return RightCombo.OnDragOver(dragData, e);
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
        /// Runs once per control. UpdateLayout gives the row its ActualHeight before the parent
        /// draws group brackets, which GetGroupLine sizes from that height; later Loaded events are
        /// ignored.
        /// </summary>
        void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            if (!_isLoaded)
            {
                this.UpdateLayout();
                _isLoaded = true;

                if (_parent != null)
                {
                    _parent.RenderGroupings();
                }
            }
        }

        /// <summary>
        /// With showAndOr, column 1 becomes zero pixels and column 2 gets 60 star, and hideAndOr
        /// keeps the combo's current visibility instead of showing it. Without showAndOr, the combo
        /// is hidden and both columns shrink to zero.
        /// </summary>
        internal void UpdateColumns(bool showAndOr, bool hideAndOr)
        {
            if (showAndOr)
            {
                if (!hideAndOr)
                {
                    AndOrCombo.Visibility = Visibility.Visible;
                }
                LayoutRoot.ColumnDefinitions[1].Width = new GridLength(0.0, GridUnitType.Pixel);
                LayoutRoot.ColumnDefinitions[2].Width = new GridLength(60, GridUnitType.Star);
            }
            else
            {
                AndOrCombo.Visibility = Visibility.Collapsed;

                LayoutRoot.ColumnDefinitions[1].Width = new GridLength(0.0, GridUnitType.Star);
                LayoutRoot.ColumnDefinitions[2].Width = new GridLength(0.0, GridUnitType.Star);
            }

        }

        /// <summary>
        /// Checking the row's box selects it and lets the parent refresh its buttons; unchecking
        /// does the reverse.
        /// </summary>
        void SelectedCheckbox_Checked(object sender, RoutedEventArgs e)
        {
            this.IsSelected = true;

            if (_parent != null)
            {
                _parent.CheckButtons();
            }
        }

        void SelectedCheckbox_Unchecked(object sender, RoutedEventArgs e)
        {
            this.IsSelected = false;

            if (_parent != null)
            {
                _parent.CheckButtons();
            }
        }

        /// <summary>
        /// Typing in the right combo drops any picked field, so GetData and CanFinish treat the
        /// entry as free text.
        /// </summary>
        private void RightCombo_KeyUp(object sender, KeyEventArgs e)
        {
            if (RightCombo.SelectedItemData != null)
            {
                RightCombo.SelectedItemData = null;
            }
        }
    }
}
