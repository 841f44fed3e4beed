/*
 * Shows one SmartObject field as a row: its title and a read-only expression box that accepts
 * dragged context rule templates. The row can turn a bound field back into a Binding XML fragment.
 * The constructor takes either a bare field element or a saved Binding element, which it unwraps
 * into the field and its stored expression. The hint text DragOrTypeValueRight is shown or hidden
 * as focus and clicks move between the row and the expression box. The hover animations run only
 * while _isSelected is false.
 */
#pragma warning disable 1591

namespace SourceCode.WebDesigner.DesignerPlugin.General.SmartObject {
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;
    using System.Windows.Ink;
    using System.Windows.Input;
    using System.Windows.Media.Animation;
    using System.Windows.Shapes;
    using System;
    using System.Linq;
    using System.Xml.Linq;
    using Sourcecode.WebDesigner.Designer;
    using Sourcecode.WebDesigner.Designer.MVC;
    using Sourcecode.WebDesigner.Designer.DragDrop;
    
    
    public partial class SmartObjectLineControl : UserControl, IDisposable, IDragDrop {
        
        internal System.Windows.Media.Animation.Storyboard MouseEnterAnimation;
        
        internal System.Windows.Media.Animation.Storyboard MouseLeaveAnimation;
        
        internal System.Windows.Controls.Grid LayoutRoot;
        
        internal System.Windows.Shapes.Rectangle SelectionRectangle;
        
        internal System.Windows.Controls.TextBlock FieldTitle;
        
        internal System.Windows.Controls.Grid CompareValueGrid;
        
        internal System.Windows.Controls.Grid ActionBorder1;
        
        internal System.Windows.Controls.Border Border1;
        
        internal System.Windows.Shapes.Rectangle CompareValueDropped;

        /// <summary>
        /// This holds the field element whose Title is displayed. For a Binding input it is
        /// replaced by the first child of Left, so GetXml writes out the bare field and not the
        /// whole Binding.
        /// </summary>
        private XElement _element;
        private bool _isDisposed;
        private bool _isSelected;

        internal General.Expressions.ExpressionBuilder ExpressionControl;
        
        internal System.Windows.Controls.Grid CompareValueBorder;
        
        internal System.Windows.Controls.TextBlock DragOrTypeValueRight;

        /// <summary>
        /// Expects either a field element with exactly one Title child, or a Binding element with
        /// exactly one Left and one Expression child, each with at least one child of its own.
        /// Single and First throw otherwise.
        /// </summary>
        public SmartObjectLineControl(XElement element) {
            this._element = element;
            this.InitializeComponent();

            if (element.Name == "Binding") {
                this._element = (from tmp in ((from tmp in element.Elements()
                                               where tmp.Name == "Left"
                                               select tmp).Single()).Elements() select tmp).First();

                // The expression box is loaded from the first child of Expression, the same place
                // GetXml puts the expression control's XML.
                this.ExpressionControl.SetValue(((from tmp in element.Elements()
                                                  where tmp.Name == "Expression"
                                                  select tmp).Single().Elements().First()));

                if (this.ExpressionControl.IsEmpty()) {
                    this.DragOrTypeValueRight.Visibility = System.Windows.Visibility.Collapsed;
                }
                this.DragOrTypeValueRight.Visibility = System.Windows.Visibility.Collapsed;
            }


            // This is read after the Binding unwrap, so the title comes from the field element and
            // not from the Binding wrapper.
            this.FieldTitle.Text = (from tmp in _element.Elements()
                                    where tmp.Name == "Title"
                                    select tmp).Single().Value;

            // These settings are applied after any saved expression has been loaded by SetValue
            // above.
            ExpressionControl.EnableSimpleExpressions();
            ExpressionControl.IsReadOnly = true;

            ExpressionControl.LostAllFocus += new EventHandler(ExpressionControl_LostAllFocus);
            ExpressionControl.GotAllFocus += new EventHandler(ExpressionControl_GotAllFocus);

        }

        void ExpressionControl_GotAllFocus(object sender, EventArgs e) {
            this.DragOrTypeValueRight.Visibility = System.Windows.Visibility.Collapsed;
        }

        /// <summary>
        /// The hint reappears only when focus leaves an empty expression box; a filled box keeps it
        /// hidden.
        /// </summary>
        void ExpressionControl_LostAllFocus(object sender, EventArgs e) {
            if (ExpressionControl.IsEmpty()) {
                DragOrTypeValueRight.Visibility = System.Windows.Visibility.Visible;
            }
        }

        #region IDisposable Members

        public bool IsDisposed {
            get { return this._isDisposed; }
        }

        public void Dispose() {
            this._isDisposed = true;
        }

        #endregion

        #region IDragDrop Members

        /// <summary>
        /// Accepts only ContextRuleTemplate data, and only while the pointer lies inside
        /// CompareValueBorder. The position is measured in that element's own coordinates, then the
        /// expression box decides the target. Returning null tells the caller this row is not a
        /// target, which lets SmartObjectPlugin.OnDragOver try the next row.
        /// </summary>
        public IDragDrop OnDragOver(object dragData, MouseEventArgs e) {

            if (dragData is SourceCode.WebDesigner.Designer.ObjectModel.ContextRuleTemplate) {
                var pos = e.GetPosition(this.CompareValueBorder);

                // For example, with a border 200 wide and 30 high, a point at (210, 10) fails the
                // X test and the row declines the drag.
                if (pos.X >= 0 && pos.X <= this.CompareValueBorder.ActualWidth && pos.Y >= 0 && pos.Y <= this.CompareValueBorder.ActualHeight) {
                    return ExpressionControl.OnDragOver(dragData, e);
                }
            }
            return null;
        }

        public void OnDrop(object dragData, MouseEventArgs e) {

        }

        public void OnDragLeave(object dragdata, MouseEventArgs e) {

        }

        #endregion

        /// <summary>
        /// Clicking the hint hides it and moves focus into the expression box. Marking the event
        /// handled stops the click from bubbling to the row, whose MouseLeftButtonDown handler
        /// would make the hint visible again while the box is still empty.
        /// </summary>
        private void DragOrTypeValueRight_MouseLeftButtonDown(object sender, MouseButtonEventArgs e) {
            this.DragOrTypeValueRight.Visibility = System.Windows.Visibility.Collapsed;


            this.ExpressionControl.SetFocus();
            e.Handled = true;
        }

        public bool IsSelected {
            get {
                return this._isSelected;
            }
            set {
            }
        }

        private void UserControl_MouseEnter(object sender, MouseEventArgs e) {
            if (!this._isSelected) {
                this.MouseEnterAnimation.Begin();
            }
        }

        private void UserControl_MouseLeave(object sender, MouseEventArgs e) {
            if (!this._isSelected) {
                this.MouseLeaveAnimation.Begin();
            }
        }

        /// <summary>
        /// Clicking elsewhere in the row brings the hint back when nothing has been entered.
        /// </summary>
        private void UserControl_MouseLeftButtonDown(object sender, MouseButtonEventArgs e) {
            if (ExpressionControl.IsEmpty()) {
                this.DragOrTypeValueRight.Visibility = System.Windows.Visibility.Visible;
            }
        }

        private void CompareValue_TextChanged(object sender, TextChangedEventArgs e) {

        }

        /// <summary>
        /// An empty expression yields an empty string, so SmartObjectPlugin.GetResultXml leaves
        /// unbound rows out. Otherwise the method returns a Binding element holding Left, which
        /// wraps the field element, and Expression, which wraps the expression control's XML. This
        /// is the shape the constructor's Binding branch reads back.
        /// </summary>
        internal string GetXml() {
            if (this.ExpressionControl.IsEmpty()) {
                return "";
            }

            System.Text.StringBuilder sb = new System.Text.StringBuilder();

            sb.Append("<Binding>");
            sb.Append("<Left>" + this._element.ToString() + "</Left>");
            sb.Append("<Expression>" + this.ExpressionControl.GetXml() + "</Expression>");
            sb.Append("</Binding>");

            return sb.ToString();
        }
    }
}

#pragma warning restore 1591
