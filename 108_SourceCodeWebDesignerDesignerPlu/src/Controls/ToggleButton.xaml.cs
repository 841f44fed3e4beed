/*
 * Wraps a toggle button whose checked state follows ShowExpression, and re-raises the toggle's
 * clicks as this control's Click event.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace SourceCode.WebDesigner.DesignerPlugin.General.Controls
{
    public partial class ToggleButton : UserControl
    {
        public ToggleButton()
        {
            InitializeComponent();
            DropDownToggle.IsChecked = true;
        }

        bool _showExpression = true;
        public bool ShowExpression
        {
            get { return this._showExpression; }
            // Sets the toggle and the flag together; the constructor and the field both start them
            // as true.
            set { DropDownToggle.IsChecked = value; this._showExpression = value; }
        }

        #region "Public Events"

        public event RoutedEventHandler Click;

        #endregion

        #region "Private Event Handlers"

        /// <summary>
        /// The flag flips only when a Click handler is attached. IsChecked is then set from the
        /// flag after the handlers run, so a handler that sets ShowExpression has its value shown.
        /// </summary>
        private void DropDownToggle_Click(object sender, RoutedEventArgs e)
        {
            if (this.Click != null)
            {
                this._showExpression = !this._showExpression;
                this.Click(this, e);
                DropDownToggle.IsChecked = this._showExpression;
            }
        }

        #endregion
    }
}
