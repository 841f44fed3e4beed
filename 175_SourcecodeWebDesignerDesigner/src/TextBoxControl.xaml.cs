using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Windows.Browser;

namespace Sourcecode.WebDesigner.Designer
{
    /// <summary>
    /// User control TextBox (including MouseOver animation) with MouseOver event in mind (navigation)!
    /// </summary>
	public partial class TextBoxControl : UserControl
	{
        /// <summary>
        /// Constructor
        /// </summary>
		public TextBoxControl()
		{
			// Controls must be created before the TextBox field can be used below.
			this.InitializeComponent();

			// Apply this hack to safari browsers that does not trigger the KeyUpEvent when backspace is pressed!
			if (HtmlPage.BrowserInformation.ProductName == "Safari")
			{
				// The handler is registered with handledEventsToo set to true, so it still runs
				// for key-up events that the TextBox has already marked handled.
				TextBox.AddHandler(UserControl.KeyUpEvent, new KeyEventHandler(SafariBackspaceHandler.Backspace_KeyUp), true); 
			}
		}

        #region Animation events
        /// <summary>
        /// Invoked when the MouseEnter method has been called
        /// This starts an animation
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
		private void UserControl_MouseEnter(object sender, MouseEventArgs e)
		{
			// The enter and leave storyboards are started separately, so quick mouse movement can
			// start one while the other is still running.
			MouseOverAnim.Begin();
		}

        /// <summary>
        /// Invoked when the MouseLeave event has been called
        /// This starts an animation
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
		private void UserControl_MouseLeave(object sender, MouseEventArgs e)
		{
			MouseLeaveAnim.Begin();
		}
        #endregion // Animation events

        #region Properties

        /// <summary>
        /// Contains the text in the textbox
        /// </summary>
        public string Text
        {
            get
            {
                return this.TextBox.Text;
            }
            set
            {
                this.TextBox.Text = value;
            }
        }

        #endregion // Properties

        internal void SetFocus()
        {
            TextBox.Focus();
        }
    }
}
