/*
 * A clickable list-item control that shows a heading and a modified date and fits the heading into
 * 165 pixels, ending a shortened heading with "...". The payload passed in stays reachable through
 * Data, while XsnName keeps the full heading. Hover animations run only while the item is
 * unselected. A left click passes the item to the parent's SelectItem. The IsSelected setter shows
 * or hides SelectionRectangle.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media.Animation;
using Sourcecode.WebDesigner.Designer;

namespace SourceCode.WebDesigner.DesignerPlugin.SharepointInfoPath
{
    public partial class FormTemplatePluginItemControl : UserControl, IDisposable
    {
        /// <summary>
        /// Opaque payload handed back through Data; Dispose sets it to null.
        /// </summary>
        private object _data = null;
        /// <summary>
        /// Held as object and type-tested on click, so a null parent makes clicks do nothing.
        /// </summary>
        private object _parent = null;
        #region Constructor and destructor
        private bool _isDisposed = false;

        public FormTemplatePluginItemControl(SettingsPluginControl parent, string heading, object data, string modifiedDate, string tooltip)
        {
            // Required to initialize variables
            _parent = parent;
            _data = data;

            InitializeComponent();

            Column.Text = heading;
            // XsnName keeps the full heading even after Column.Text is shortened below.
            this.XsnName = heading;
            Date.Text = modifiedDate;

            // Forces a layout pass so ActualWidth measures the new text rather than stale or zero
            // values.
            Column.UpdateLayout();
            bool isChanged = false;

            if (Column.ActualWidth >= 165)
            {
                // Removes one character per pass and re-measures. For example, a 200-pixel heading
                // shrinks until it is 165 pixels or narrower, or until the text is empty.
                while (Column.Text.Length > 0 && Column.ActualWidth > 165)
                {
                    Column.Text = Column.Text.Substring(0, Column.Text.Length - 1);
                    isChanged = true;
                    (this as UserControl).UpdateLayout();
                }
            }
            if (isChanged == true)
            {
                Column.Text = Column.Text + "...";

            }

            // The tooltip comes from the separate argument, not from the heading.
            ToolTipService.SetToolTip(this, tooltip);
        }
        public bool IsDisposed
        {
            get { return _isDisposed; }
        }
        public void Dispose()
        {
            // After this call Data returns null; the parent reference and the visuals remain.
            _isDisposed = true;
            _data = null;
        }
        #endregion

        private void UserControl_MouseEnter(object sender, MouseEventArgs e)
        {
            // Skipped while selected, so hovering does not replace the selected appearance.
            if (_isSelected == false)
            {
                MouseEnterAnimation.Begin();
            }
        }

        private void UserControl_MouseLeave(object sender, MouseEventArgs e)
        {
            if (_isSelected == false)
            {
                MouseLeaveAnimation.Begin();
            }
        }

        public object Data
        {
            get
            {
                return _data;
            }
        }

        bool _isSelected = false;
		public bool IsSelected
        {
            get
            {
                return _isSelected;
            }
            set
            {
                // Acts only on a real change, so setting the same value twice does not replay the
                // animation.
                if (value != _isSelected)
                {
                    _isSelected = value;
                    SelectionRectangle.Visibility = _isSelected ? Visibility.Visible : Visibility.Collapsed;
                    if (_isSelected == false)
                    {
                        // Playing the leave animation on deselection resets any hover state left
                        // over from before the item was selected.
                        MouseLeaveAnimation.Begin();
                    }
                }
            }
        }

        private void UserControl_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // The type test is false for null or any other parent type, so the click is then
            // ignored.
            if (_parent is SettingsPluginControl)
            {
                (_parent as SettingsPluginControl).SelectItem(this);
            }
            
        }

        public string XsnUrl { get; set; }
        public string XsnName { get; set; }

    }
}
