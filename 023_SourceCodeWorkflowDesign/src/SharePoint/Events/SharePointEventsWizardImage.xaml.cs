/*
 * Code-behind for a WPF user control; its constructor loads the XAML layout through
 * InitializeComponent.
 */
using System.Windows.Controls;

namespace SourceCode.Workflow.Design.SharePoint.Events {
    /// <summary>
    /// Interaction logic for SharePointEventsWizardImage.xaml
    /// </summary>
    public partial class SharePointEventsWizardImage : UserControl {
        public SharePointEventsWizardImage() {
            this.InitializeComponent();
        }
    }
}
