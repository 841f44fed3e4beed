/*
 * Code-behind for a button control: a click on its button raises Clicked with the button as sender
 * and the original click arguments, and does nothing when no handler is attached.
 */
using System.Windows;
using System.Windows.Controls;

namespace SourceCode.WebDesigner.Designer.Events.Controls
{
    public partial class TextboxInfoButton : UserControl
    {
        public TextboxInfoButton()
        {
            InitializeComponent();
        }

        public event RoutedEventHandler Clicked;

        private void Button_01b1_Click(object sender, RoutedEventArgs e)
        {
            if (Clicked != null)
                Clicked(sender, e);
        }
    }
}
