using System.Windows.Controls;

namespace SourceCode.Workflow.Design.SharePoint.SitesAndWorkspaces
{
    /// <summary>
    /// The image the sites and workspaces event and its wizard show.
    /// </summary>
    public partial class SharePointSitesWizardImage : UserControl
    {
        public SharePointSitesWizardImage()
        {
            this.InitializeComponent();
        }
    }
}
