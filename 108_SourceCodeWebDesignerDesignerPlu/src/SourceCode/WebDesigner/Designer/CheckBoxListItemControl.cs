/*
 * Wraps one CheckBox named Selection whose content text is both the label and the Value that the
 * parent list joins and matches.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;

namespace Sourcecode.WebDesigner.Designer
{
    public partial class CheckBoxListItemControl : UserControl
    {
        #region Fields

        CheckBoxListControl _parent;

        #endregion

        #region Properties

        public string Value
        {
            get
            {
                return Selection.Content.ToString();
            }
        }

        #endregion

        #region Event Handlers

        public event RoutedEventHandler ValueChanged;

        /// <summary>
        /// Forwards user clicks with the original args; the IsSelected setter raises the same event
        /// with null args.
        /// </summary>
        private void chk_Click(object sender, RoutedEventArgs e)
        {
            if(ValueChanged != null) this.ValueChanged(this, e);
        }

        #endregion

        #region Methods

        internal bool IsSelected 
        {
            get
            {
                // Reads IsChecked.Value, so the box must hold true or false rather than null.
                return Selection.IsChecked.Value;
            }
            set
            {
                Selection.IsChecked = value;
                if (ValueChanged != null) this.ValueChanged(this, null);
            }
        }

        #endregion

        public CheckBoxListItemControl(CheckBoxListControl parent, string text)
        {
            _parent = parent;
            // InitializeComponent must run before Selection.Content is set, since it creates the
            // named Selection element.
            InitializeComponent();
            Selection.Content = text;
        }
    }
}
