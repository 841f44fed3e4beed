/*
 * Hosts a main input control in mainControlPlaceHolder next to an expression text box, txtTextBox,
 * that starts hidden. SetupControl configures the text box with the current Type, and for the
 * drop-down kind it places a new DropDownCombo whose Selected event is relayed as valueChanged.
 * When the empty text box loses focus, loses the mouse or gets a key release, the placeholder is
 * shown again and the text box is collapsed.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Sourcecode.WebDesigner.Designer;
using SourceCode.WebDesigner.DesignerPlugin.General.Expressions;
using System.Windows.Input;

namespace SourceCode.WebDesigner.Designer.Events.Controls
{
    public partial class DragDropControl : UserControl
    {
        /// <summary>
        /// Defaults to "System.String"; SetupControl copies it into txtTextBox, so a later change
        /// reaches the text box only if SetupControl runs again.
        /// </summary>
        private string _type = "System.String";
        public string Type
        {
            get { return _type; }
            set { _type = value; }
        }

        public int MyProperty { get; set; }



        public event EventHandler valueChanged;


        public DragDropControl()
        {
            this.InitializeComponent();
            // Runs with the default Type, since no other has been set at this point.
            this.SetupControl(ControlType.DropDown);
           
        }
        public void SetupControl(ControlType TypeOfControl)
        {
          
            this.txtTextBox.VerticalAlignment = VerticalAlignment.Center;
            this.txtTextBox.ExpressionType = this.Type;
            this.txtTextBox.SetParentType(this.Type, true);
            this.txtTextBox.LostFocus += new RoutedEventHandler(HideExpresionControlLostFocus);
            this.txtTextBox.MouseLeave += new MouseEventHandler(HideExpresionControlMouseLeave);
            this.txtTextBox.KeyUp += new KeyEventHandler(HideExpresionControlKeyUp);
            this.txtTextBox.Visibility = Visibility.Collapsed;
            this.txtTextBox.EnableSimpleExpressions();
            this.txtTextBox.VerticalAlignment = System.Windows.VerticalAlignment.Center;


            // Only the drop-down case fills the placeholder; DateTime and any other kind leave its
            // content as it was.
            switch (TypeOfControl)
            {
                case ControlType.DropDown:
                    // The created combo is placed in mainControlPlaceHolder.
                    DropDownCombo ddControl = new DropDownCombo();
                    ddControl.VerticalAlignment = VerticalAlignment.Center;
                    ddControl.Visibility = Visibility.Visible;
                    ddControl.Selected += new EventHandler(this.ValueChanged);
                    this.mainControlPlaceHolder.Content = ddControl;
                    break;
                case ControlType.DateTime:
                   break;
                default:
                    break;
            }
            this.txtTextBox.Visibility = Visibility.Collapsed;
        }

        public void ValueChanged(object sender, EventArgs e)
        {
            // Re-raises the combo's selection as valueChanged, with this control as sender and
            // empty arguments; with no subscribers nothing happens.
            if (this.valueChanged != null)
                this.valueChanged(this, EventArgs.Empty);
        }

        public void HideExpresionControlLostFocus(object sender, RoutedEventArgs e)
        {
            // The three hide handlers share this check: a text box with content stays visible, and
            // an empty one hands the display back to the main control.
            if (this.txtTextBox.IsEmpty())
            {
 
                this.mainControlPlaceHolder.Visibility = Visibility.Visible;
                this.txtTextBox.Visibility = Visibility.Collapsed;
                
            }
        }
        public void HideExpresionControlMouseLeave(object sender, MouseEventArgs e)
        {
            if (this.txtTextBox.IsEmpty())
            {
                this.mainControlPlaceHolder.Visibility = Visibility.Visible;
                this.txtTextBox.Visibility = Visibility.Collapsed;
                
            }
        }
        public void HideExpresionControlKeyUp(object sender, KeyEventArgs e)
        {
            if (this.txtTextBox.IsEmpty())
            {
               
                this.mainControlPlaceHolder.Visibility = Visibility.Visible;
                this.txtTextBox.Visibility = Visibility.Collapsed;
               
               
            }
        }
    }
}
