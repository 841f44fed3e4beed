/*
 * Represents one row of a ListView, showing an icon, a header, an optional value column and, in
 * multiple-selection mode, a check box. The constructor ties the row to its parent ListView and to
 * that view's List panel. Selection is shared between sibling rows through the Tag of that panel.
 * Rows are identified by SelectedItemData, so rows with equal data count as the same row. A click
 * runs SelectItem and then raises Selected, and ticking or clearing the check box changes
 * IsSelected. The mouse-over handlers hide the search highlight and set Highlighted, a flag that
 * ListView.FilterFields reads.
 */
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
using static Sourcecode.WebDesigner.Designer.MainApplication;
using Sourcecode.WebDesigner.Designer.WizardIcons;


namespace SourceCode.WebDesigner.DesignerPlugin.General.Controls
{
    public partial class ListViewItemControl : UserControl, IDisposable
    {
        public event EventHandler Selected;
        private ListView _parentView;
        /// <summary>
        /// The parent view's List panel. Its Tag holds the selection that every sibling row reads
        /// and writes.
        /// </summary>
        StackPanel _parent;
        /// <summary>
        /// Compared by IsSelected and SelectItem to find this row among its siblings. It starts
        /// empty, so rows that are never given data all match one another.
        /// </summary>
        string itemData = string.Empty;
        string itemText = string.Empty;

        bool isHighlighted;
        bool _allowMultipleSelections;
        bool _isSelected;

        /// <summary>
        /// Creates a row in single-selection mode.
        /// </summary>
        public ListViewItemControl(string header, string value, ListView parent, string imageSource)
            : this(header, value, parent, imageSource, false)
        { }

        /// <summary>
        /// parent must not be null, because its List panel is read at once. In single-selection
        /// mode, column 0 gets a width of 0 and the check box is collapsed. In multiple-selection
        /// mode, the column gets 25 pixels and the check box is shown.
        /// </summary>
        public ListViewItemControl(string header, string value, ListView parent, string imageSource, bool allowMultipleSelection)
        {
            InitializeComponent();
            lblHeader.Text = header;
            lblValue.Text = value;
            _parentView = parent;
            _parent = parent.List;
            this.SetImageSource(imageSource);
            ToolTipService.SetToolTip(lblValue, value);
            ToolTipService.SetToolTip(lblHeader, header);
            AllowMultipleSelection = allowMultipleSelection;
            if (!allowMultipleSelection)
            {
                this.Controls.ColumnDefinitions[0].Width = new GridLength(0);
                selectedBox.Visibility = Visibility.Collapsed;
            }
            else
            {
                this.Controls.ColumnDefinitions[0].Width = new GridLength(25);
                selectedBox.Visibility = Visibility.Visible;
            }
        }

        public string SelectedItemData
        {
                get { return itemData; }
                set { itemData = value; }
        }

        public string SelectedItemText
        {
            get { return itemText; }
            set { itemText = value; }
        }

        public bool Highlighted
        {
            get
            {
                return isHighlighted;
            }
            set
            {
                isHighlighted = value;

            }
        }

        /// <summary>
        /// Read by SelectItem. IsSelected uses the parent view's AllowMultipleSelections instead of
        /// this value.
        /// </summary>
        public bool AllowMultipleSelection
        {
            get
            {
                return _allowMultipleSelections;
            }
            set
            {
                _allowMultipleSelections = value;

            }
        }

        /// <summary>
        /// Unlike ListView.SetImageSource, this prefix test is case-sensitive. Any path not
        /// starting with lowercase "http" is prefixed with RootURL + "/images/".
        /// </summary>
        private void SetImageSource( string Source)
        {
            imgIcon.Visibility = Visibility.Visible;
            if (!Source.StartsWith("http") && !Source.StartsWith("https"))
                Source = MainApplicationControl.RootURL + "/images/" + Source;
            System.Windows.Media.ImageSourceConverter sc = new System.Windows.Media.ImageSourceConverter();
            this.imgIcon.Source = sc.ConvertFromString(Source) as ImageSource;
        }

        /// <summary>
        /// Only unselected rows react to the mouse. The search highlight (lblTitle and
        /// SelectionRectangle) is hidden while the pointer is over the row and restored when it
        /// leaves.
        /// </summary>
        private void UserControl_MouseEnter(object sender, MouseEventArgs e)
        {
            if (!_isSelected)
            {
                MouseEnterAnimation.Begin();
                this.lblTitle.Visibility = Visibility.Collapsed;
                this.SelectionRectangle.Visibility = Visibility.Collapsed;
                Highlighted = true;
            }
        }

        private void UserControl_MouseLeave(object sender, MouseEventArgs e)
        {
            if (!_isSelected)
            {
                MouseLeaveAnimation.Begin();
                this.lblTitle.Visibility = Visibility.Visible;
                this.SelectionRectangle.Visibility = Visibility.Visible;
                Highlighted = false;
            }
        }

        public bool IsSelected
        {
            get
            {
                return _isSelected;
            }
            // Setting the same value again does nothing. Deselecting in multiple-selection mode
            // removes the first listed row with matching SelectedItemData. Deselecting in
            // single-selection mode leaves Tag pointing at this row. Selecting adds the row to the
            // list only if no row with the same data is already there, or in single mode stores
            // the row itself in Tag.
            set
            {

                if (value != _isSelected)
                {

                    _isSelected = value;
                    if (!_isSelected)
                    {
                        MouseLeaveAnimation.Begin();
                        if (_parentView.AllowMultipleSelections)
                        {
                            // When Tag is still null, a new list is created and stored back into
                            // Tag after the update.
                            List<ListViewItemControl> selectedItems = (this._parent.Tag != null) ? this._parent.Tag as List<ListViewItemControl> : new List<ListViewItemControl>();
                            foreach (ListViewItemControl c in selectedItems)
                            {
                                if (c.SelectedItemData == this.SelectedItemData)
                                {
                                    selectedItems.Remove(c);
                                    break;
                                }
                            }
                            this._parent.Tag = selectedItems;
                        } 
                    }
                    else
                    {
                        if (_parentView.AllowMultipleSelections)
                        {
                            
                            List<ListViewItemControl> selectedItems = (this._parent.Tag != null) ? this._parent.Tag as List<ListViewItemControl> : new List<ListViewItemControl>();
                            bool exists = false;
                            foreach (ListViewItemControl c in selectedItems)
                            {
                                if (c.SelectedItemData == this.SelectedItemData)
                                {
                                    exists = true;
                                    break;
                                }
                            }
                            if (!exists)
                                selectedItems.Add(this);
                            this._parent.Tag = selectedItems;

                        }
                        else
                            this._parent.Tag = this;
                    }
                }
            }
        }

        /// <summary>
        /// Marks this row selected, then walks every sibling, each of which must be a
        /// ListViewItemControl. Each selected sibling has its SelectRectangle collapsed. The
        /// sibling whose data matches, normally this row, then shows this row's rectangle again,
        /// and in multiple mode its check box is flipped. That flip runs the Checked or Unchecked
        /// handler, so clicking a ticked row clears it and removes it from the list. In single
        /// mode, every other selected sibling is deselected.
        /// </summary>
        public void SelectItem()
        {
            IsSelected = true;
            foreach (ListViewItemControl c in _parent.Children)
            {
                if (c.IsSelected)
                {
                    c.SelectRectangle.Visibility = Visibility.Collapsed;
                    c.MouseLeaveAnimation.Begin();
                    if (c.SelectedItemData == this.SelectedItemData)
                    {
                        SelectRectangle.Visibility = Visibility.Visible;
                        if (this.AllowMultipleSelection)
                        {
                            if (c.selectedBox.IsChecked.Value)
                                c.selectedBox.IsChecked = false;
                            else
                                c.selectedBox.IsChecked = true;
                        }
                    }
                    else if (!this.AllowMultipleSelection)
                        c.IsSelected = false;
                }
            }
        }

        /// <summary>
        /// Selection is updated before Selected is raised, so handlers reading the parent's
        /// SelectedItem see the new row. The sender is passed on and the args are null.
        /// </summary>
        private void UserControl_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            this.SelectItem();
            if (this.Selected != null)
            {
                Selected(sender, null);
            }
        }

        /// <summary>
        /// Drops only the reference to the parent panel. Any later call that uses _parent, such as
        /// IsSelected or SelectItem, would find it null.
        /// </summary>
        public void Dispose()
        {
            _parent = null;
        }

        private void imgIcon_ImageFailed(object sender, ExceptionRoutedEventArgs e)
        {
            this.imgIcon.Visibility = Visibility.Collapsed;
            this.FailSafeImage.Content = new DefaultWizardIcon16();
            this.FailSafeImage.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Runs only while lblValue is collapsed, so the two extra grid columns are appended only
        /// once. It also asks the parent view to show its second header. It then sets the header
        /// and title to 170 pixels and adds a 3-pixel gap column and a star column.
        /// </summary>
        public void showDescriptionField()
        {
            if (this.lblValue.Visibility == Visibility.Collapsed)
            {
                this._parentView.showDescriptionField();
                lblValue.Visibility = Visibility.Visible;
                lblHeader.Width = 170;
                lblHeader.MaxWidth = 170;
                lblTitle.Width = 170;
                lblTitle.MaxWidth = 170;
                this.Controls.ColumnDefinitions[3].Width = new GridLength(170);
                ColumnDefinition c1 = new ColumnDefinition() { Width = new GridLength(3) };
                ColumnDefinition c2 = new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) };
                this.Controls.ColumnDefinitions.Add(c1);
                this.Controls.ColumnDefinitions.Add(c2);
            }
        }

        /// <summary>
        /// Ticking the box shows the selection rectangle and selects the row, adding it to the
        /// parent's list in multiple-selection mode.
        /// </summary>
        private void selectedBox_Checked(object sender, RoutedEventArgs e)
        {
            this.SelectRectangle.Visibility = Visibility.Visible;
            MouseLeaveAnimation.Begin();
            IsSelected = true;
        }

        /// <summary>
        /// Clearing the box hides the selection rectangle and deselects the row, removing it from
        /// the parent's list in multiple-selection mode.
        /// </summary>
        private void selectedBox_Unchecked(object sender, RoutedEventArgs e)
        {
            this.SelectRectangle.Visibility = Visibility.Collapsed;
            MouseLeaveAnimation.Begin();
            IsSelected = false;
        }

        private bool _contentLoaded;
        /// <summary>
        /// InitializeComponent
        /// </summary>
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public void InitializeComponent()
        {
            if (_contentLoaded)
            {
                return;
            }
            _contentLoaded = true;
            System.Windows.Application.LoadComponent(this, new System.Uri("/SourceCode.WebDesigner.DesignerPlugin.General;component/Controls/ListViewItem" +
                        "Control.xaml", System.UriKind.Relative));
            this.MouseEnterAnimation = ((System.Windows.Media.Animation.Storyboard)(this.FindName("MouseEnterAnimation")));
            this.MouseLeaveAnimation = ((System.Windows.Media.Animation.Storyboard)(this.FindName("MouseLeaveAnimation")));
            this.LayoutRoot = ((System.Windows.Controls.Grid)(this.FindName("LayoutRoot")));
            this.path = ((System.Windows.Shapes.Rectangle)(this.FindName("path")));
            this.SelectRectangle = ((System.Windows.Shapes.Rectangle)(this.FindName("SelectRectangle")));
            this.Controls = ((System.Windows.Controls.Grid)(this.FindName("Controls")));
            this.lblTitle = ((System.Windows.Controls.TextBlock)(this.FindName("lblTitle")));
            this.SelectionRectangle = ((System.Windows.Shapes.Rectangle)(this.FindName("SelectionRectangle")));
            this.lblHeader = ((System.Windows.Controls.TextBlock)(this.FindName("lblHeader")));
            this.lblValue = ((System.Windows.Controls.TextBlock)(this.FindName("lblValue")));
            this.imgIcon = ((System.Windows.Controls.Image)(this.FindName("imgIcon")));
            this.selectedBox = ((System.Windows.Controls.CheckBox)(this.FindName("selectedBox")));
            this.FailSafeImage = ((System.Windows.Controls.ContentControl)(this.FindName("FailSafeImage")));
        }

        /// <summary>
        /// MouseEnterAnimation__name__ control.
        /// </summary>
        internal System.Windows.Media.Animation.Storyboard MouseEnterAnimation;
        
        /// <summary>
        /// MouseLeaveAnimation__name__ control.
        /// </summary>
        internal System.Windows.Media.Animation.Storyboard MouseLeaveAnimation;
        
        /// <summary>
        /// LayoutRoot__name__ control.
        /// </summary>
        internal System.Windows.Controls.Grid LayoutRoot;
        
        /// <summary>
        /// path__name__ control.
        /// </summary>
        internal System.Windows.Shapes.Rectangle path;
        
        /// <summary>
        /// SelectRectangle__name__ control.
        /// </summary>
        internal System.Windows.Shapes.Rectangle SelectRectangle;
        
        /// <summary>
        /// Controls__name__ control.
        /// </summary>
        internal System.Windows.Controls.Grid Controls;
        
        /// <summary>
        /// lblTitle__name__ control.
        /// </summary>
        internal System.Windows.Controls.TextBlock lblTitle;
        
        /// <summary>
        /// SelectionRectangle__name__ control.
        /// </summary>
        internal System.Windows.Shapes.Rectangle SelectionRectangle;
        
        /// <summary>
        /// lblHeader__name__ control.
        /// </summary>
        internal System.Windows.Controls.TextBlock lblHeader;
        
        /// <summary>
        /// lblValue__name__ control.
        /// </summary>
        internal System.Windows.Controls.TextBlock lblValue;
        
        /// <summary>
        /// imgIcon__name__ control.
        /// </summary>
        internal System.Windows.Controls.Image imgIcon;

        /// <summary>
        /// selectedBox__name__ control.
        /// </summary>
        internal System.Windows.Controls.CheckBox selectedBox;
        
        /// <summary>
        /// FailSafeImage__name__ control.
        /// </summary>
        internal System.Windows.Controls.ContentControl FailSafeImage;
    }
}
