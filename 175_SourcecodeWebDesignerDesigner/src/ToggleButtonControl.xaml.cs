namespace Sourcecode.WebDesigner.Designer {
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Ink;
    using System.Windows.Media.Animation;
    using System.Windows.Controls.Primitives;

    public partial class ToggleButtonControl : UserControl {

        bool _showExpression = true;

        public ToggleButtonControl() {
            InitializeComponent();
            this.DropDownToggle.IsChecked = true;
           
        }

        public bool ShowExpression { get { return _showExpression; } set { DropDownToggle.IsChecked = value; _showExpression = value; } }

        public event RoutedEventHandler Click;

        /// <summary>
        /// The field is flipped before Click is raised so handlers read the new state; the button's
        /// checked state is then set from it. With no Click subscribers nothing changes at all.
        /// </summary>
        private void DropDownToggle_Click(object sender, RoutedEventArgs e) {
            // we need to do this before the Click event, because buttons may use this property to determine what info to display
            
            if(this.Click != null) {
                _showExpression = !ShowExpression;
                this.Click(this, e);                
                DropDownToggle.IsChecked = ShowExpression;                  
            }    
        }


    }
}
