/*
 * Re-raises its inner toggle's click as its own Click event, passing itself as sender along with
 * the original event arguments.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;

namespace SourceCode.WebDesigner.DesignerPlugin.General.Controls {
    public partial class RefreshButton : UserControl {
        public RefreshButton() {
            InitializeComponent();
        }

        public event RoutedEventHandler Click;
        private void DropDownToggle_Click(object sender, RoutedEventArgs e) {
            if (Click != null)
                Click(this, e);
        }
    }
}
