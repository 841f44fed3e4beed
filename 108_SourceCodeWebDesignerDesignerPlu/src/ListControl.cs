/*
 * Shows a two-column list of ListItemControl rows stacked in stackList, with a loader animation
 * and a no-items label whose visibility the ShowLoader and ShowNoItems setters keep in step.
 * During drag and drop the list never acts as a target itself: OnDragOver asks each row in turn
 * and hands back the first target a row offers. Switching the loader off after filling the list
 * through AddItem is what decides whether the empty message appears.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media.Animation;
using SourceCode.WebDesigner.DesignerPlugin.General.Controls;

namespace SourceCode.WebDesigner.DesignerPlugin.General {
    public partial class ListControl : UserControl, Sourcecode.WebDesigner.Designer.DragDrop.IDragDrop {
        /// <summary>
        /// Backing fields for ShowLoader and ShowNoItems; switching ShowLoader off also rewrites
        /// _showNoItems.
        /// </summary>
        protected bool _showLoader;
        protected bool _showNoItems;
        bool _isDisposed;

        public ListControl() {
            InitializeComponent();
        }

        #region Properties

        public string Column1Header {
            get { return lblColumn1.Text; }
            set { lblColumn1.Text = value; }
        }

        public string Column2Header {
            get { return lblColumn2.Text; }
            set { lblColumn2.Text = value; }
        }

        public StackPanel List {
            get { return this.stackList; }
        }

        public bool ShowLoader {
            get { return _showLoader; }
            set {
                _showLoader = value;
                if (_showLoader) {
                    this.loader.StartAnimation();
                    this.lblNoFields.Visibility = Visibility.Collapsed;
                }
                else {
                    // Switching off picks the empty state from the current rows: with 0 children
                    // the label shows and ShowNoItems reads true, with 3 children it hides and
                    // reads false.
                    if (this.stackList.Children.Count == 0) {
                        this.lblNoFields.Visibility = Visibility.Visible;
                        _showNoItems = true;
                    }
                    else {
                        this.lblNoFields.Visibility = Visibility.Collapsed;
                        _showNoItems = false;
                    }
                    this.loader.StopAnimation();
                }
            }
        }

        public bool ShowNoItems {
            get { return _showNoItems; }
            set {
                // Only toggles the label; the loader animation is left running or stopped as it
                // was.
                _showNoItems = value;
                if (_showNoItems)
                    this.lblNoFields.Visibility = Visibility.Visible;
                else
                    this.lblNoFields.Visibility = Visibility.Collapsed;
            }
        }

        public string ShowNoItemsMessasge {
            get { return lblNoFields.Text; }
            set { lblNoFields.Text = value; }
        }

        #endregion

        public void AddItem(ListItemControl ListItemControl) {
            this.stackList.Children.Add(ListItemControl);
        }

        #region IDragDrop Members

        public bool IsDisposed {
            get { return _isDisposed; }
        }

        public void Dispose() {
            _isDisposed = true;
        }

        public void OnDragLeave(object dragdata, MouseEventArgs e) {

        }

        public Sourcecode.WebDesigner.Designer.DragDrop.IDragDrop OnDragOver(object dragData, MouseEventArgs e) {
            Sourcecode.WebDesigner.Designer.DragDrop.IDragDrop dragDrop = null;
            // Rows are asked in order and the first non-null answer wins. Each child is cast to
            // ListItemControl, so anything added through List rather than AddItem must be one too.
            // Returns null when no row claims the drag, including on an empty list.
            foreach (UIElement _child in this.stackList.Children) {
                dragDrop = ((ListItemControl)_child).OnDragOver(dragData, e);
                if (dragDrop != null) {
                    return dragDrop;
                }
            }
            return null;
        }

        public void OnDrop(object dragData, MouseEventArgs e) {
        }

        #endregion
    }
}
