/*
 * A ribbon tab entry with a title-cased heading, an icon and a delayed hover tooltip. Two
 * dispatcher timers drive the tooltip: entering starts an 800 ms show delay, and leaving starts a
 * 400 ms hide delay. The RibbonTabItemTooltip calls back to keep the tooltip open or hide it, so
 * the pointer can move from the tab onto the tooltip. A mouse press either selects this item among
 * its sibling tabs, once EnableSelection was called, or starts a drag of the drag data. The
 * MouseOverRectangles highlight is shared by the hover and selection states, so the code hides it
 * only when the item is not selected.
 */
using System;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using System.Windows.Controls.Primitives;
using System.Collections.Generic;
using System.Linq;

namespace Sourcecode.WebDesigner.Designer.Ribbon
{
    public partial class RibbonTabItem : UserControl
    {
        /// <summary>
        /// Shown during a drag and handed to PrepareForDragDrop together with _dragData.
        /// </summary>
        private UserControl _dragIcon;
        private object _dragData;
        private DispatcherTimer _tooltipShowTimer;
        private DispatcherTimer _tooltipHideTimer;
        /// <summary>
        /// Created once per item and reused; only its visibility and the popup hosting it change.
        /// </summary>
        private RibbonTabItemTooltip _tooltip;
        /// <summary>
        /// Non-null only while the tooltip popup is open; each close path sets it back to null.
        /// </summary>
        private Popup _tooltipPopup;
        /// <summary>
        /// False until EnableSelection is called; it decides whether a press selects the item or
        /// starts a drag.
        /// </summary>
        private bool _allowSelection;
        private bool _isSelected;

        public RibbonTabItem()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Fields used by the mouse handlers are set only here, so an item made with the
        /// parameterless constructor has no tooltip or timers.
        /// </summary>
        public RibbonTabItem(string heading, UserControl icon, UserControl dragIcon, string tooltipHeading, string tooltipDescription, bool allowDelete, object dragData, object tooltipData)
        {
            InitializeComponent();
            _dragIcon = dragIcon;
            _dragData = dragData;
            Heading.Text = ToTitleCase(heading);
            Icon.Content = icon;

            _tooltip = new RibbonTabItemTooltip(this, tooltipHeading, tooltipDescription, allowDelete);
            _tooltip.Visibility = System.Windows.Visibility.Collapsed;

            _tooltipShowTimer = new DispatcherTimer();
            // The tooltip appears only after the pointer has rested 800 ms on the tab.
            _tooltipShowTimer.Interval = TimeSpan.FromMilliseconds(800);
            _tooltipShowTimer.Tick += new EventHandler(_tooltipShowTimer_Tick);

            _tooltipHideTimer = new DispatcherTimer();
            // The 400 ms hide delay leaves time to move the pointer from the tab onto the tooltip,
            // whose MouseEnter then stops this timer.
            _tooltipHideTimer.Interval = TimeSpan.FromMilliseconds(400);
            _tooltipHideTimer.Tick += new EventHandler(_tooltipHideTimer_Tick);

            // Sets a 7-unit horizontal gap on each side of every tab.
            Margin = new System.Windows.Thickness(7, 0, 7, 0);
        }

        /// <summary>
        /// Title-cases using a single space as the only word separator.
        /// </summary>
        private string ToTitleCase(string value)
        {
            string modified = value;
            List<char> separators = new List<char>();
            separators.Add(' ');
            return ToTitleCase(modified, separators);
        }

        /// <summary>
        /// Uppercases the first character of the string and each character that follows a
        /// separator, and leaves all other characters unchanged: "new process" becomes "New
        /// Process", and "hELLO wORLD" becomes "HELLO WORLD". Every character after a run of
        /// several spaces is still treated as a word start. An empty string returns "".
        /// </summary>
        private string ToTitleCase(string value, List<char> separators)
        {
            string modified = "";
            bool wordIsStart = true;
            for (int charIndex = 0; charIndex < value.Length; charIndex++)
            {
                string letter = value[charIndex].ToString();
                if (wordIsStart)
                {
                    letter = letter.ToUpper();
                }

                modified += letter;

                // The separator check is made on the original character, so the next character
                // starts a new word.
                if (separators.Any(c => c.Equals(value[charIndex])))
                {
                    wordIsStart = true;
                }
                else
                {
                    wordIsStart = false;
                }
            }
            return modified;
        }

        /// <summary>
        /// Fires once per leave, because it stops itself first. It closes the popup and drops the
        /// reference, and it keeps the highlight on a selected item.
        /// </summary>
        private void _tooltipHideTimer_Tick(object sender, EventArgs e)
        {
            _tooltipHideTimer.Stop();
            _tooltip.Visibility = System.Windows.Visibility.Collapsed;
            if (_tooltipPopup != null)
            {
                _tooltipPopup.IsOpen = false;
                _tooltipPopup = null;
            }

            if (!_isSelected)
            {
                MouseOverRectangles.Visibility = System.Windows.Visibility.Collapsed;
            }
        }

        private void _tooltipShowTimer_Tick(object sender, EventArgs e)
        {
            // Refreshes the layout so ActualWidth is current, then fixes Width to it so the
            // tooltip's highlight and offset match the tab.
            this.UpdateLayout();
            this.Width = this.ActualWidth;
            _tooltip.MouseOverRectangles.Width = LayoutRoot.ActualWidth;
            _tooltipShowTimer.Stop();
            _tooltip.Visibility = System.Windows.Visibility.Visible;
            // The offset places the popup above the tab and shifts it by the width difference: a
            // 200-wide tooltip over an 80-wide tab gives X = 120.
            _tooltipPopup = Page.MainPage.ShowPopup(_tooltip, this, false, new System.Windows.Point((_tooltip.Width - this.Width), (-this.Height)), PopupAnimations.Normal);
        }

        internal object DragData
        {
            get
            {
                return _dragData;
            }
        }

        internal void Dispose()
        {
        }

        private void UserControl_MouseEnter(object sender, MouseEventArgs e)
        {
            // Stopping the hide timer cancels a pending hide when the pointer returns from the
            // tooltip.
            MouseOverRectangles.Visibility = System.Windows.Visibility.Visible;
            StartTooltipShowTimer();
            _tooltipHideTimer.Stop();
        }

        /// <summary>
        /// Only starts the timer when it is not already running.
        /// </summary>
        private void StartTooltipShowTimer()
        {
            if (!_tooltipShowTimer.IsEnabled)
            {
                _tooltipShowTimer.Start();
            }
        }

        /// <summary>
        /// With the tooltip hidden, the highlight is removed unless the item is selected. With the
        /// tooltip shown, a hide is scheduled only if the pointer did not leave onto the tooltip.
        /// </summary>
        private void UserControl_MouseLeave(object sender, MouseEventArgs e)
        {
            try
            {
                if (_tooltip.Visibility == System.Windows.Visibility.Collapsed)
                {
                    if (!_isSelected)
                    {
                        MouseOverRectangles.Visibility = System.Windows.Visibility.Collapsed;
                    }
                }

                if (_tooltip.Visibility == System.Windows.Visibility.Visible)
                {
                    // If the mouse is NOT over the tooltip, we can hide it
                    System.Windows.Point point = e.GetPosition(_tooltip);
                    // Bounds are tested in the tooltip's own coordinates, from 0 to its width and
                    // its actual height.
                    if ((point.X < 0) || (point.X > _tooltip.Width) || (point.Y < 0) || (point.Y > _tooltip.ActualHeight))
                    {
                        StartTooltipHideTimer();
                    }
                }
                // Stopping the show timer here means a tooltip never appears after the pointer has
                // left.
                _tooltipShowTimer.Stop();
            }
            catch
            {
                // If any check above throws, the show timer is still stopped when it exists.
                if (_tooltipShowTimer != null)
                    _tooltipShowTimer.Stop();
            }
        }

        private void StartTooltipHideTimer()
        {
            if (!_tooltipHideTimer.IsEnabled)
            {
                _tooltipHideTimer.Start();
            }
        }

        /// <summary>
        /// The setter keeps the highlight in step with the selection state.
        /// </summary>
        private bool IsSelected
        {
            get
            {
                return _isSelected;
            }

            set
            {
                _isSelected = value;

                if (_isSelected)
                {
                    MouseOverRectangles.Visibility = System.Windows.Visibility.Visible;
                }
                else
                {
                    MouseOverRectangles.Visibility = System.Windows.Visibility.Collapsed;
                }
            }
        }

        private void UserControl_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            DoMouseDownEvent(e);
        }

        /// <summary>
        /// Passed as the completion callback to PrepareForDragDrop in DoMouseDownEvent.
        /// </summary>
        internal void OnDragDropCompleted(MouseEventArgs e)
        {
        }

        internal void Update(string heading, string tooltipHeading, string tooltipDescription, object data)
        {
            // Unlike the constructor, this sets the heading as given, without title-casing.
            Heading.Text = heading;
            _tooltip.Update(tooltipHeading, tooltipDescription);
            _dragData = data;
        }

        /// <summary>
        /// Called from the tooltip when the pointer is over it.
        /// </summary>
        internal void KeepTooltipOpen()
        {
            _tooltipHideTimer.Stop();
        }

        /// <summary>
        /// Called from the tooltip; unlike StartTooltipHideTimer, it starts the timer without
        /// checking IsEnabled.
        /// </summary>
        internal void StartHidingTooltip()
        {
            _tooltipHideTimer.Start();
        }

        /// <summary>
        /// Also clears the highlight even on a selected item; used before raising DeleteClicked.
        /// </summary>
        internal void HideTooltipImmediately()
        {
            if (_tooltipPopup != null)
            {
                _tooltipPopup.IsOpen = false;
            }
            _tooltipPopup = null;
            _tooltip.Visibility = System.Windows.Visibility.Collapsed;
            _tooltipHideTimer.Stop();
            _tooltipShowTimer.Stop();
            MouseOverRectangles.Visibility = System.Windows.Visibility.Collapsed;
        }

        /// <summary>
        /// Reached from this tab's press and from a press on the tooltip's highlight. The tooltip
        /// is closed and both timers are stopped before acting, so it cannot reappear during a
        /// selection or a drag.
        /// </summary>
        internal void DoMouseDownEvent(MouseEventArgs e)
        {
            if (_tooltipPopup != null)
            {
                _tooltipPopup.IsOpen = false;
            }
            _tooltipPopup = null;
            _tooltip.Visibility = System.Windows.Visibility.Collapsed;
            _tooltipHideTimer.Stop();
            _tooltipShowTimer.Stop();

            if (_allowSelection)
            {
                // Assumes the parent is a Panel whose children are all RibbonTabItem; every
                // sibling, this one included, is first deselected.
                foreach (RibbonTabItem item in (this.Parent as Panel).Children)
                {
                    item.IsSelected = false;
                }

                IsSelected = true;

                if (ItemSelected != null)
                {
                    ItemSelected(this, EventArgs.Empty);
                }
            }
            else
            {
                MouseOverRectangles.Visibility = System.Windows.Visibility.Collapsed;
                // Before EnableSelection, a press hands the drag icon and data to the main page to
                // begin a drag.
                Page.MainPage.PrepareForDragDrop(this, _dragIcon, _dragData, e, new Page.OnDragDropCompleted(OnDragDropCompleted));
            }
        }

        /// <summary>
        /// Raised only in selection mode, after this item has become the single selected sibling.
        /// </summary>
        public event EventHandler ItemSelected;

        internal void OnDeleteClicked()
        {
            if (DeleteClicked != null)
            {
                DeleteClicked(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Raised by the tooltip's delete button through OnDeleteClicked.
        /// </summary>
        public event EventHandler DeleteClicked;

        /// <summary>
        /// Switches presses from drag to selection; nothing shown turns it back off.
        /// </summary>
        internal void EnableSelection()
        {
            _allowSelection = true;
        }
    }
}
