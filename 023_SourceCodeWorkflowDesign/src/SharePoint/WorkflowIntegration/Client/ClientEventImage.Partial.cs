/*
 * Code-behind for the client event image, which the wizard definitions and SharePointEvent name in
 * their K2Image attribute.
 */
using SourceCode.Framework.Design;

namespace SourceCode.Workflow.Design.SharePoint.WorkflowIntegration.Client
{
    /// <summary>
    /// Interaction logic for ClientEventImage.xaml
    /// </summary>
    public partial class ClientEventImage
    {
        public ClientEventImage()
        {
            // Builds the content declared in the matching XAML; it must run before the control is
            // used.
            this.InitializeComponent();
        }
    }
}
