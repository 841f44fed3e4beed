/*
 * A single clickable entry in a breadcrumb bar that shows a heading, a description and an icon,
 * and reports selection back to its owning BreadCrumbControl by writing that control's
 * SelectedItemData, SelectedItemText and SelectedItem. The parent's IsPlainBreadCrumbControl flag
 * chooses the click path. Plain bars count presses inside a 300 ms timer to tell single clicks
 * from double clicks, while other bars act at once through MouseEvent. Each path reaches
 * SelectItem, which walks the sibling items in the parent's stack panel so that, of the selected
 * siblings, only those carrying the same data stay selected.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using static Sourcecode.WebDesigner.Designer.MainApplication;
using Sourcecode.WebDesigner.Designer.WizardIcons;

namespace SourceCode.WebDesigner.DesignerPlugin.General.Controls
{
    public partial class BreadCrumbItemControl : UserControl
    {
        /// <summary>
        /// Key of this item; SelectItem compares it across siblings to decide which stay selected,
        /// and the parent receives it as its selected data.
        /// </summary>
        private string itemData = string.Empty;
        private string itemText = string.Empty;
        private string itemDescription = string.Empty;
        /// <summary>
        /// Compared with the parent's CategoryType when a double click is resolved; an empty value
        /// means the double click creates a parent button.
        /// </summary>
        private string itemCategoryType = string.Empty;
        private BreadCrumbControl _parentCrumb;
        /// <summary>
        /// The parent's stackList, whose children SelectItem walks as the sibling items.
        /// </summary>
        private StackPanel _parent;
        private bool isCategory;
        private bool isHighlighted;
        private bool _isSelected;
        private bool _fireEvent;
        private int _previousMouseLeftDownStamp;
        /// <summary>
        /// Presses counted while _clickTimer runs; the timer is non-null only between the first
        /// press and its tick, and that null check is what lets the next press start a new window.
        /// </summary>
        private int _clickCount;
        private DispatcherTimer _clickTimer;

        public event EventHandler Selected;

        /// <summary>
        /// The parent must be non-null, since both it and its stackList are kept for later
        /// selection work.
        /// </summary>
        public BreadCrumbItemControl(string heading, string data, string description, string imageSource, bool category, BreadCrumbControl parent)
        {
            InitializeComponent();

            lblHeader.Text = heading;
            ToolTipService.SetToolTip(lblHeader, heading);
            itemText = heading;

            lblValue.Text = description;
            ToolTipService.SetToolTip(lblValue, description);
            itemDescription = description;

            itemData = data;
            isCategory = category;
            _parent = parent.stackList;
            _parentCrumb = parent;

            this.SetImageSource(imageSource);
            _previousMouseLeftDownStamp = Environment.TickCount;
        }
        public string SelectedItemData
        {
            get
            {
                return itemData;
            }
            set
            {
                itemData = value;
            }
        }
        public string SelectedItemText
        {
            get
            {
                return itemText;
            }
            set
            {
                itemText = value;
            }
        }
        public string SelectedItemDescription
        {
            get
            {
                return itemDescription;
            }
            set
            {
                itemDescription = value;
            }
        }
        public string ItemCategoryType
        {
            get
            {
                return itemCategoryType;
            }
            set
            {
                this.itemCategoryType = value;
            }
        }
        public bool IsCategory
        {
            get
            {
                return isCategory;
            }
            set
            {
                isCategory = value;
            }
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

        #region private

        /// <summary>
        /// Names not starting with http are read as relative to the application's image folder, so
        /// "folder.png" becomes RootURL + "/images/folder.png"; full URLs are used unchanged, and a
        /// load failure falls to imgIcon_ImageFailed.
        /// </summary>
        private void SetImageSource(string Source)
        {
            this.imgIcon.Visibility = System.Windows.Visibility.Visible;
            //handle case where the image might actually be from a Wizard/Control and not the root
            if (!(Source.StartsWith("http", StringComparison.OrdinalIgnoreCase) || Source.StartsWith("https", StringComparison.OrdinalIgnoreCase)))
            {
                Source = MainApplicationControl.RootURL + "/images/" + Source;
            }
            ImageSourceConverter conv = new ImageSourceConverter();
            this.imgIcon.Source = conv.ConvertFromString(Source) as ImageSource;
        }

        /// <summary>
        /// Hover effects run only while unselected, so a selected item keeps its look; the title
        /// and selection rectangle hide during the hover and Highlighted follows it.
        /// </summary>
        private void UserControl_MouseEnter(object sender, MouseEventArgs e)
        {
            if (_isSelected == false)
            {
                this.MouseEnterAnimation.Begin();
                this.lblTitle.Visibility = Visibility.Collapsed;
                this.SelectionRectangle.Visibility = Visibility.Collapsed;
                Highlighted = true;
            }
        }
        private void UserControl_MouseLeave(object sender, MouseEventArgs e)
        {
            if (_isSelected == false)
            {
                this.MouseLeaveAnimation.Begin();
                this.lblTitle.Visibility = Visibility.Visible;
                this.SelectionRectangle.Visibility = Visibility.Visible;
                Highlighted = false;
            }
        }

        #endregion
        public bool IsSelected
        {
            get
            {
                return _isSelected;
            }
            // Setting true registers this item and its data and text as the parent's current
            // selection; setting false only plays the leave animation, and assigning the current
            // value does nothing.
            set
            {
                if (value != _isSelected)
                {
                    _isSelected = value;
                    if (_isSelected == false)
                    {
                        this.MouseLeaveAnimation.Begin();
                    }
                    else
                    {
                        _parentCrumb.SelectedItemData = itemData;
                        _parentCrumb.SelectedItemText = itemText;
                        _parentCrumb.SelectedItem = this;
                    }

                }
            }
        }

        public bool FireEvent
        {
            get
            {
                return _fireEvent;
            }
            set
            {
                _fireEvent = value;
            }
        }
        /// <summary>
        /// Marks this item selected first, so the loop also meets it. Every selected sibling has
        /// its rectangle hidden and plays its leave animation; siblings whose data equals this
        /// item's, itself included, then show this item's rectangle and, when Selected has handlers
        /// and the bar is not plain, raise Selected with the sibling as sender after setting
        /// ClearBreadCrumb to false for categories and true otherwise. Selected siblings with other
        /// data are deselected.
        /// </summary>
        public void SelectItem()
        {
            this.IsSelected = true;

            foreach (BreadCrumbItemControl Item in _parent.Children)
            {
                if (Item.IsSelected == true)
                {
                    Item.SelectRectangle.Visibility = Visibility.Collapsed;
                    Item.MouseLeaveAnimation.Begin();

                    if (Item.SelectedItemData == this.SelectedItemData)
                    {
                        this.SelectRectangle.Visibility = Visibility.Visible;
                        _parentCrumb.SelectedItem = this;
                        if (Selected != null)
                        {
                            if (Item.IsCategory == true)
                            {
                                _parentCrumb.ClearBreadCrumb = false;
                            }
                            else
                            {
                                _parentCrumb.ClearBreadCrumb = true;
                            }
                            if (_parentCrumb.IsPlainBreadCrumbControl == false)
                            {
                                Selected(Item, null);
                            }
                        }
                    }//end of if
                    else
                    {
                        Item.IsSelected = false;
                    }
                }//end of if
            }
        }

        #region Implement Single Click / Double Click
        public event EventHandler DoubleClicked;
        /// <summary>
        /// On a plain bar the first press opens a 300 ms window; every press inside it is counted
        /// and selects the item at once, and _clickTimer_Tick decides afterwards what the presses
        /// meant.
        /// </summary>
        private void UserControl_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (_parentCrumb.IsPlainBreadCrumbControl == true)
            {
                if (_clickCount == 0 && _clickTimer == null)
                {
                    _clickTimer = new DispatcherTimer();
                    _clickTimer.Interval = TimeSpan.FromMilliseconds(300);
                    _clickTimer.Tick += new EventHandler(_clickTimer_Tick);
                    _clickTimer.Start();
                }
                _clickCount++;
                this.SelectItem();
            }
            else
                this.MouseEvent();
        }

        /// <summary>
        /// Runs once per window: the timer is detached and dropped so the next press starts afresh.
        /// Two presses 200 ms apart leave _clickCount at 2 and take the double-click branch; a
        /// single press raises Selected, with ClearBreadCrumb set from IsCategory, and reselects
        /// the item.
        /// </summary>
        void _clickTimer_Tick(object sender, EventArgs e)
        {
            _clickTimer.Tick -= new EventHandler(_clickTimer_Tick);
            _clickTimer.Stop();
            _clickTimer = null;
            if (_clickCount > 1)
            {
                // When both category types are set and differ, the double click is treated as a
                // plain selection; otherwise the parent gets a new button for this item and
                // DoubleClicked is raised.
                if (!string.IsNullOrEmpty(_parentCrumb.CategoryType) && !string.IsNullOrEmpty(this.ItemCategoryType) && !string.Equals(this.ItemCategoryType, _parentCrumb.CategoryType, StringComparison.OrdinalIgnoreCase))
                {
                    if (Selected != null)
                    {
                        if (this.IsCategory == true)
                        {
                            _parentCrumb.ClearBreadCrumb = false;
                        }
                        else
                        {
                            _parentCrumb.ClearBreadCrumb = true;
                        }
                        Selected(this, null);
                    }
                    this.SelectItem();
                }
                else
                {
                    _parentCrumb.createButton(itemText, itemData);
                    if (DoubleClicked != null)
                        DoubleClicked(this, e);
                }
            }
            else
            {
                if (Selected != null)
                {
                    if (this.IsCategory == true)
                    {
                        _parentCrumb.ClearBreadCrumb = false;
                    }
                    else
                    {
                        _parentCrumb.ClearBreadCrumb = true;
                    }
                    Selected(this, null);
                }
                this.SelectItem();
            }
            // Reset so the next window counts from zero.
            _clickCount = 0;
        }

        /// <summary>
        /// With Selected handlers attached, the parent gets this item's data and text and its
        /// SelectedItem is cleared before SelectItem runs, and category items also add a parent
        /// button; without handlers FireEvent is cleared and the item is only selected.
        /// </summary>
        private void MouseEvent()
        {
            if (Selected != null)
            {
                _parentCrumb.SelectedItemData = itemData;
                _parentCrumb.SelectedItemText = itemText;
                _parentCrumb.SelectedItem = null;
                if (this.IsCategory == true)
                {
                    _parentCrumb.createButton(itemText, itemData);
                }
                this.SelectItem();
            }
            else
            {
                _fireEvent = false;
                this.SelectItem();
            }
        }
        #endregion

        #region IDisposable Members

        /// <summary>
        /// Only drops the reference to the parent's stack panel.
        /// </summary>
        public void Dispose()
        {
            _parent = null;
        }

        #endregion

        /// <summary>
        /// When the icon cannot load it is hidden and a default wizard icon is shown in its place.
        /// </summary>
        private void imgIcon_ImageFailed(object sender, ExceptionRoutedEventArgs e)
        {
            this.imgIcon.Visibility = System.Windows.Visibility.Collapsed;
            this.FailSafeImage.Content = new DefaultWizardIcon16();

            this.FailSafeImage.Visibility = System.Windows.Visibility.Visible;
        }
    }
}
