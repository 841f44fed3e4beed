/*
 * A clickable list-item control showing a heading shortened to 380 pixels, with the full heading
 * as its tooltip. Its two constructors accept either a SettingsPluginControl or a
 * WhatPluginControl parent. The shared doEllipses routine does the measuring. Hover animations run
 * only while the item is unselected. A click is routed to whichever parent type was stored, and
 * the IsSelected setter toggles SelectionRectangle.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;

namespace SourceCode.WebDesigner.DesignerPlugin.SharepointInfoPath
{
    public partial class WhatPluginItemControl : UserControl, IDisposable
    {
        private object _data = null;
        /// <summary>
        /// Stored as object so either parent type fits; the click handler tests which one it is.
        /// </summary>
        private object _parent = null;

        #region Constructor and destructor
        private bool _isDisposed = false;

        /// <summary>
        /// Constructor for items listed on a SettingsPluginControl.
        /// </summary>
        public WhatPluginItemControl(SettingsPluginControl parent, string heading, object data)
        {
            // Required to initialize variables
            _parent = parent;
            _data = data;

            InitializeComponent();

            Column.Text = heading;

            // Column.Text must be set before this call, because doEllipses trims the text already
            // in Column.
            doEllipses(heading);
        }

        /// <summary>
        /// used by the final InfopathContextBrowser screen
        /// </summary>
        public WhatPluginItemControl(WhatPluginControl parent, string heading, object data)
        {
            // Required to initialize variables
            _parent = parent;
            _data = data;

            InitializeComponent();

            Column.Text = heading;

            doEllipses(heading);
        }

        /// <summary>
        /// The loop trims Column.Text, and the heading argument only supplies the tooltip. For
        /// example, a 450-pixel heading loses one character per layout pass until it is 380 pixels
        /// or narrower, then gains "...".
        /// </summary>
        private void doEllipses(string heading)
        {
            Column.UpdateLayout();
            bool isChanged = false;

            if (Column.ActualWidth >= 380 )// LINE LENGTH IN SCREEN
            {
                while (Column.Text.Length > 0 && Column.ActualWidth > 380)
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

            // The full heading is set as the tooltip even when nothing was cut, so the complete
            // name is always visible on hover.
            ToolTipService.SetToolTip(this, heading);
        }
        public bool IsDisposed
        {
            get { return _isDisposed; }
        }
        public void Dispose()
        {
            _isDisposed = true;
            // After this call Data returns null; the parent reference and the visuals remain.
            _data = null;
        }
        #endregion

        private void UserControl_MouseEnter(object sender, MouseEventArgs e)
        {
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
                // Only a real change updates the rectangle, so repeated assignments do not replay
                // the leave animation.
                if (value != _isSelected)
                {
                    _isSelected = value;
                    SelectionRectangle.Visibility = _isSelected ? Visibility.Visible : Visibility.Collapsed;
                    if (_isSelected == false)
                    {
                        MouseLeaveAnimation.Begin();
                    }
                }
            }
        }

        private void UserControl_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // WhatPluginControl is checked first, and the return keeps a click from being handled
            // twice.
            if (_parent is WhatPluginControl)
            {
                (_parent as WhatPluginControl).SelectItem(this);
                return;
            }
            if (_parent is SettingsPluginControl)
            {
                (_parent as SettingsPluginControl).SelectItem(this);
            }
        }
    }
}
