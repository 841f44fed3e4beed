/*
 * Hosts a scrollable column of ListViewItemControl rows, with a search box, a refresh icon and a
 * greyed overlay shown while disabled. Rows are added through AddItem or the List panel. The rows
 * record the current selection in the Tag of that panel: a single row when only one row may be
 * selected, or a list of rows when several may. SelectedItem and SelectedItems only cast that Tag.
 * Typing in the search box hides rows whose header does not match. It also places each visible
 * row's SelectionRectangle over the matched part of the header.
 */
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
using static Sourcecode.WebDesigner.Designer.MainApplication;
using Sourcecode.WebDesigner.Designer.WizardIcons;
using SourceCode.WebDesigner.DesignerPlugin.General.Expressions;

namespace SourceCode.WebDesigner.DesignerPlugin.General.Controls
{
    public partial class ListView : UserControl
    {
        public event EventHandler SelectionChanged;
        ListViewItemControl _selectedItem;
        List<ListViewItemControl> _selectedItems;
        bool _allowMultipleSelections;
        /// <summary>
        /// Raised when the refresh icon is clicked. The sender is the Image, whose Tag has been set
        /// to this control's Tag, and the event args are null.
        /// </summary>
        public event EventHandler RefreshClicked;
        public ListView()
        {
            InitializeComponent();
            // The relative path is resolved against MainApplicationControl.RootURL by
            // SetImageSource.
            this.SetImageSource("SmartWizards/Refresh24.png");
        }

        public string Column1Header
        {
            get { return lblColumn1.Text; }
            set { lblColumn1.Text = value; }
        }

        public string Column2Header
        {
            get { return lblColumn2.Text; }
            set { lblColumn2.Text = value; }
        }

        public string SearchWatermarkText
        {
            get 
            {
                return this.txtFilter.Watermark;
            }
            set 
            {
                this.txtFilter.Watermark = value;
            }
        }

        public StackPanel List
        {
            get
            {
                return this.stackList;
            }
        }

        public TextBlock NoFields
        {
            get { return this.lblNoFields; }
        }

        /// <summary>
        /// Returns null in multiple-selection mode, where Tag holds a list, and also when nothing
        /// has been selected yet.
        /// </summary>
        public ListViewItemControl SelectedItem
        {
            get 
            {
                return this.stackList.Tag as ListViewItemControl;
            }
        }

        /// <summary>
        /// Returns null in single-selection mode, where Tag holds a single row rather than a list.
        /// </summary>
        public List<ListViewItemControl> SelectedItems
        {
            get
            {
                return this.stackList.Tag as List<ListViewItemControl>;
            }
        }

        /// <summary>
        /// This only changes the width of the header's first column: 25 for single selection, 50
        /// for multiple. Each row takes its own selection mode from its constructor, so rows
        /// already added keep their old mode.
        /// </summary>
        public bool AllowMultipleSelections
        {
            get
            {
               return _allowMultipleSelections;
            }
            set
            {
                _allowMultipleSelections = value;
                if (!_allowMultipleSelections)
                    Columns.ColumnDefinitions[0].Width = new GridLength(25);
                else
                    Columns.ColumnDefinitions[0].Width = new GridLength(50);
            }
        }

        /// <summary>
        /// Hides the "no fields" label as soon as any row is added. Nothing in this class shows
        /// that label again.
        /// </summary>
        public void AddItem(ListViewItemControl ListViewItemControl)
        {
            lblNoFields.Visibility = Visibility.Collapsed;
            stackList.Children.Add(ListViewItemControl);
        }

        /// <summary>
        /// Both branches call FilterFields(true), so every key press, Backspace included, re-checks
        /// every row against the whole filter text.
        /// </summary>
        private void txtFilter_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Back)
            {
                FilterFields(true);
            }
            else
                FilterFields(true);
        }

        /// <summary>
        /// Rows are tested case-insensitively. A one-character filter must match the start of the
        /// header, and a longer filter may match anywhere in it. With resetAll false, rows that are
        /// already collapsed are skipped, so the filter can only narrow the list further. Every
        /// child of stackList must be a ListViewItemControl, or the cast fails.
        /// </summary>
        public void FilterFields(bool resetAll)
        {
            ListViewItemControl item = null;
            // A throwaway TextBlock, reused for every row, that holds the matched text when a
            // match falls in the middle of a header.
            TextBlock t = new TextBlock();
            for (int count = 0; count < stackList.Children.Count; count++)
            {
                item = (ListViewItemControl)stackList.Children[count];   
                if (item.Visibility!=Visibility.Collapsed || resetAll)
                { 
                    if (!item.lblHeader.Text.ToLower().StartsWith(txtFilter.GetText().ToLower()) && txtFilter.GetText().Length == 1)
                    {
                        item.Visibility = Visibility.Collapsed;
                    }

                     else if (!item.lblHeader.Text.ToLower().Contains(txtFilter.GetText().ToLower()) && txtFilter.GetText().Length > 1)
                    {
                        item.Visibility = Visibility.Collapsed;
                    }

                    else
                    {
                        // An empty filter also reaches this branch, so clearing the search box
                        // shows every row again.
                        item.Visibility = Visibility.Visible;
                        if (txtFilter.GetText().Length > 0)
                        {
                            // For a match at the start, lblTitle receives the matched prefix in
                            // the header's own casing. The rectangle is sized to that prefix.
                            // Example: filter "na" on header "Name" sets lblTitle to "Na", and the
                            // rectangle width becomes the width of "Na".
                            if (item.lblHeader.Text.ToLower().StartsWith(txtFilter.GetText().ToLower()))
                            {
                                item.lblTitle.Text = item.lblHeader.Text.Substring(0, txtFilter.GetText().Length);
                                item.lblTitle.UpdateLayout();
                                item.SelectionRectangle.Width = item.lblTitle.ActualWidth;
                                // A row under the mouse keeps its rectangle hidden. Its MouseLeave
                                // handler makes the rectangle visible again.
                                if (!item.Highlighted)
                                    item.SelectionRectangle.Visibility = Visibility.Visible;
                            }
                            else if (item.lblHeader.Text.ToLower().IndexOf(txtFilter.GetText().ToLower()) > -1)
                            {
                                // For a match inside the header, lblTitle holds the text before
                                // the match, and its width becomes the rectangle's left margin.
                                // The matched text is placed in t, whose ActualWidth becomes the
                                // rectangle's width. Example: filter "na" on "UserName" gives i =
                                // 4, t = "Na", lblTitle = "User", and a margin equal to the width
                                // of "User".
                                int i = 0;
                                i = item.lblHeader.Text.ToLower().IndexOf(txtFilter.GetText().ToLower());
                                t.Text = item.lblHeader.Text.Substring(i, txtFilter.GetText().Length);
                                t.UpdateLayout();
                                item.lblTitle.Text = item.lblHeader.Text.Substring(0, i);
                                item.lblTitle.UpdateLayout();
                                item.SelectionRectangle.Margin = new Thickness(item.lblTitle.ActualWidth, 0, 0, 0);
                                item.SelectionRectangle.Width = t.ActualWidth;
                                if (!item.Highlighted)
                                    item.SelectionRectangle.Visibility = Visibility.Visible;
                            }
                            else
                            {
                                item.lblTitle.Text = string.Empty;
                                item.lblTitle.UpdateLayout();
                                item.SelectionRectangle.Width = 0;
                                item.SelectionRectangle.Visibility = Visibility.Collapsed;
                            }

                        }
                        else
                        {
                            // With an empty filter, the highlight is cleared by emptying lblTitle
                            // and collapsing a zero-width rectangle.
                            item.lblTitle.Text = string.Empty;
                            item.lblTitle.UpdateLayout();
                            item.SelectionRectangle.Width = 0;
                            item.SelectionRectangle.Visibility = Visibility.Collapsed;
                        }
                    }
                }

            }
        }

        /// <summary>
        /// The DisablePanel overlay is shown exactly while the control is disabled.
        /// </summary>
        private void ListView_IsEnabledChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (this.IsEnabled)
                DisablePanel.Visibility = Visibility.Collapsed;
            else
                DisablePanel.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Reveals the second column header and its separator.
        /// ListViewItemControl.showDescriptionField calls this when a row first shows its value
        /// column.
        /// </summary>
        public void showDescriptionField()
        {

            lblColumn2.Visibility = Visibility.Visible;
            gridSeperator.Visibility = Visibility.Visible;

        }

        /// <summary>
        /// A path that does not start with "http" (in any letter case) becomes RootURL + "/images/"
        /// + path. For example, "SmartWizards/Refresh24.png" becomes
        /// RootURL/images/SmartWizards/Refresh24.png.
        /// </summary>
        private void SetImageSource( string RefreshImageSource)
        {
            System.Windows.Media.ImageSourceConverter sc = new System.Windows.Media.ImageSourceConverter();
            imgRefereshIcon.Visibility = Visibility.Visible;
            if (!RefreshImageSource.StartsWith("http", StringComparison.OrdinalIgnoreCase) && !RefreshImageSource.StartsWith("https", StringComparison.OrdinalIgnoreCase))
                RefreshImageSource = MainApplicationControl.RootURL + "/images/" + RefreshImageSource;
            sc = new System.Windows.Media.ImageSourceConverter();
            this.imgRefereshIcon.Source = sc.ConvertFromString(RefreshImageSource) as ImageSource;
        }
        
        /// <summary>
        /// If the icon fails to load, it is hidden and a default 16-pixel wizard icon is shown in
        /// its place.
        /// </summary>
        private void imgRefereshIcon_ImageFailed(object sender, ExceptionRoutedEventArgs e)
        {

            this.imgRefereshIcon.Visibility = Visibility.Collapsed;
            this.RefreshFailSafeImage.Content = new Sourcecode.WebDesigner.Designer.WizardIcons.DefaultWizardIcon16();
            this.RefreshFailSafeImage.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Nothing happens when no handler is attached. The sender is expected to be the Image,
        /// since its Tag is written before the event is raised.
        /// </summary>
        private void imgRefereshIcon_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (RefreshClicked != null)
            {
                Image image = sender as Image;
                image.Tag = this.Tag;
                this.RefreshClicked(sender, null);
            }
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
            System.Windows.Application.LoadComponent(this, new System.Uri("/SourceCode.WebDesigner.DesignerPlugin.General;component/Controls/ListView.xa" +
                        "ml", System.UriKind.Relative));
            this.LayoutRoot = ((System.Windows.Controls.Grid)(this.FindName("LayoutRoot")));
            this.Path_4 = ((System.Windows.Shapes.Path)(this.FindName("Path_4")));
            this.loader = ((Sourcecode.WebDesigner.Designer.Loaders.Loader24)(this.FindName("loader")));
            this.stackListScroller = ((System.Windows.Controls.ScrollViewer)(this.FindName("stackListScroller")));
            this.stackList = ((System.Windows.Controls.StackPanel)(this.FindName("stackList")));
            this.Path_5 = ((System.Windows.Shapes.Path)(this.FindName("Path_5")));
            this.lblSearch = ((System.Windows.Controls.TextBlock)(this.FindName("lblSearch")));
            this.txtFilter = ((SourceCode.WebDesigner.DesignerPlugin.General.Expressions.WatermarkExpressionBuilder)(this.FindName("txtFilter")));
            this.Separator_1 = ((System.Windows.Shapes.Rectangle)(this.FindName("Separator_1")));
            this.imgRefereshIcon = ((System.Windows.Controls.Image)(this.FindName("imgRefereshIcon")));
            this.RefreshFailSafeImage = ((System.Windows.Controls.ContentControl)(this.FindName("RefreshFailSafeImage")));
            this.Columns = ((System.Windows.Controls.Grid)(this.FindName("Columns")));
            this.Path_2 = ((System.Windows.Shapes.Rectangle)(this.FindName("Path_2")));
            this.Path_3 = ((System.Windows.Shapes.Rectangle)(this.FindName("Path_3")));
            this.Rectangle_1 = ((System.Windows.Shapes.Rectangle)(this.FindName("Rectangle_1")));
            this.Rectangle1 = ((System.Windows.Shapes.Rectangle)(this.FindName("Rectangle1")));
            this.lblColumn1 = ((System.Windows.Controls.TextBlock)(this.FindName("lblColumn1")));
            this.gridSeperator = ((System.Windows.Controls.Grid)(this.FindName("gridSeperator")));
            this.Rectangle_2 = ((System.Windows.Shapes.Rectangle)(this.FindName("Rectangle_2")));
            this.Rectangle2 = ((System.Windows.Shapes.Rectangle)(this.FindName("Rectangle2")));
            this.lblColumn2 = ((System.Windows.Controls.TextBlock)(this.FindName("lblColumn2")));
            this.lblTitleWidth = ((System.Windows.Controls.TextBlock)(this.FindName("lblTitleWidth")));
            this.lblNoFields = ((System.Windows.Controls.TextBlock)(this.FindName("lblNoFields")));
            this.DisablePanel = ((System.Windows.Shapes.Rectangle)(this.FindName("DisablePanel")));
        }

        /// <summary>
        /// imgRefereshIcon__name__ control.
        /// </summary>
        internal System.Windows.Controls.Image imgRefereshIcon;
        
        /// <summary>
        /// RefreshFailSafeImage__name__ control.
        /// </summary>
        internal System.Windows.Controls.ContentControl RefreshFailSafeImage;
        
        /// <summary>
        /// Columns__name__ control.
        /// </summary>
        internal System.Windows.Controls.Grid Columns;
        
        /// <summary>
        /// Path_2__name__ control.
        /// </summary>
        internal System.Windows.Shapes.Rectangle Path_2;
        
        /// <summary>
        /// Path_3__name__ control.
        /// </summary>
        internal System.Windows.Shapes.Rectangle Path_3;
        
        /// <summary>
        /// Rectangle_1__name__ control.
        /// </summary>
        internal System.Windows.Shapes.Rectangle Rectangle_1;
        
        /// <summary>
        /// Rectangle1__name__ control.
        /// </summary>
        internal System.Windows.Shapes.Rectangle Rectangle1;
        
        /// <summary>
        /// lblColumn1__name__ control.
        /// </summary>
        internal System.Windows.Controls.TextBlock lblColumn1;
        
        /// <summary>
        /// gridSeperator__name__ control.
        /// </summary>
        internal System.Windows.Controls.Grid gridSeperator;
        
        /// <summary>
        /// Rectangle_2__name__ control.
        /// </summary>
        internal System.Windows.Shapes.Rectangle Rectangle_2;
        
        /// <summary>
        /// Rectangle2__name__ control.
        /// </summary>
        internal System.Windows.Shapes.Rectangle Rectangle2;
        
        /// <summary>
        /// lblColumn2__name__ control.
        /// </summary>
        internal System.Windows.Controls.TextBlock lblColumn2;
        
        /// <summary>
        /// lblTitleWidth__name__ control.
        /// </summary>
        internal System.Windows.Controls.TextBlock lblTitleWidth;
        
        /// <summary>
        /// lblNoFields__name__ control.
        /// </summary>
        internal System.Windows.Controls.TextBlock lblNoFields;
        
        /// <summary>
        /// DisablePanel__name__ control.
        /// </summary>
        internal System.Windows.Shapes.Rectangle DisablePanel;

        /// <summary>
        /// LayoutRoot__name__ control.
        /// </summary>
        internal System.Windows.Controls.Grid LayoutRoot;
        
        /// <summary>
        /// Path_4__name__ control.
        /// </summary>
        internal System.Windows.Shapes.Path Path_4;
        
        /// <summary>
        /// loader__name__ control.
        /// </summary>
        internal Sourcecode.WebDesigner.Designer.Loaders.Loader24 loader;
        
        /// <summary>
        /// stackListScroller__name__ control.
        /// </summary>
        internal System.Windows.Controls.ScrollViewer stackListScroller;
        
        /// <summary>
        /// stackList__name__ control.
        /// </summary>
        internal System.Windows.Controls.StackPanel stackList;
        
        /// <summary>
        /// Path_5__name__ control.
        /// </summary>
        internal System.Windows.Shapes.Path Path_5;
        
        /// <summary>
        /// lblSearch__name__ control.
        /// </summary>
        internal System.Windows.Controls.TextBlock lblSearch;
        
        /// <summary>
        /// txtFilter__name__ control.
        /// </summary>
        internal SourceCode.WebDesigner.DesignerPlugin.General.Expressions.WatermarkExpressionBuilder txtFilter;
        
        /// <summary>
        /// Separator_1__name__ control.
        /// </summary>
        internal System.Windows.Shapes.Rectangle Separator_1;
    }
}
