/*
 * Shows one outcome template as a row with an icon and a name, and lets the user drag it to the
 * page. The constructor builds the row from the template, and a mouse-down hands the template and
 * a second icon copy to Page.MainPage.PrepareForDragDrop. The drag-completed callback clears the
 * selection. HighlightText sizes a canvas to the width of a name prefix for search matches.
 * Dispose clears the references to the drag icon, the drag panel and the template.
 */
namespace Sourcecode.WebDesigner.Designer {
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Ink;
    using System.Windows.Input;
    using System.Windows.Media.Animation;
    using Sourcecode.WebDesigner.Designer.MVC;

    public partial class ContextBrowserOutcomeLineControl : UserControl, IDisposable {

        OutcomeTemplate _outcome;
        UserControl _dragIcon;
        Panel _dragBackground;
        public ContextBrowserOutcomeLineControl(OutcomeTemplate outcome, Panel dragBackground) {
            // Two separate instances are created from the same type name: one is shown in the row
            // and the other serves as the drag visual. A single element cannot sit in two visual
            // trees at once.
            UserControl mainIconControl = Activator.CreateInstance(Type.GetType(outcome.MainIconTypeDefinition)) as UserControl;
            UserControl dragIcon = Activator.CreateInstance(Type.GetType(outcome.MainIconTypeDefinition)) as UserControl;
            _dragBackground = dragBackground;
            _dragIcon = dragIcon;
            _outcome = outcome;
            InitializeComponent();

            this.Icon.Content = mainIconControl;
            this.NameText.Text = _outcome.Name;
            ToolTipService.SetToolTip(this, _outcome.Name);
        }

        public OutcomeTemplate OutcomeTemplate {
            get { return _outcome; }
        }

        private void UserControl_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e) {
            // _dragIcon is null only after Dispose, so a disposed row no longer highlights on
            // hover.
            if (_dragIcon != null) {
                this.SelectionRectangle.Visibility = Visibility.Visible;
            }
        }

        private void UserControl_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e) {
            this.SelectionRectangle.Visibility = Visibility.Collapsed;
        }

        private void UserControl_MouseLeftButtonDown(object sender, MouseButtonEventArgs e) {
            // OnDragDropCompleted is passed as the callback, so the drag code can clear this row's
            // selection rectangle when the drop ends.
            Page.MainPage.PrepareForDragDrop(this, _dragIcon, _outcome, e, new Page.OnDragDropCompleted(OnDragDropCompleted), _dragBackground);
        }

        internal void OnDragDropCompleted(MouseEventArgs e) {
            this.SelectionRectangle.Visibility = Visibility.Collapsed;
        }

        internal void SetAlwaysSelected() {
            this.SelectionRectangle.Visibility = Visibility.Visible;
        }

        internal void SetDragPanel(Panel dragPanel) {
            _dragBackground = dragPanel;
        }

        public void Dispose() {
            _dragBackground = null;
            _dragIcon = null;
            _outcome = null;
        }

        internal ContextBrowserOutcomeLineControl Clone() {
            // This creates a fresh row with its own icon instances, sharing only the template and
            // the drag panel with the original.
            return new ContextBrowserOutcomeLineControl(_outcome, _dragBackground);
        }

        /// <summary>
        /// The prefix width is measured with the hidden SearchText block. The block is shown with
        /// the first searchTextLength characters, its ActualWidth and ActualHeight are copied to
        /// the canvas, and it is then hidden and emptied. For example, the name "Approve" with a
        /// length of 3 measures "App".
        /// </summary>
        internal void HighlightText(int searchTextLength) {
            SearchText.Visibility = Visibility.Visible;
            SearchText.Text = NameText.Text.Substring(0, searchTextLength);
            HighlightTextCanvas.Visibility = Visibility.Visible;
            HighlightTextCanvas.Width = SearchText.ActualWidth;
            HighlightTextCanvas.Height = SearchText.ActualHeight;
            SearchText.Visibility = Visibility.Collapsed;
            SearchText.Text = "";
        }
    }
}
