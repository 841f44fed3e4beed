/*
 * Code-behind for a WPF user control; its only work is loading its XAML in the constructor.
 */
using System.Windows.Controls;
namespace SourceCode.Workflow.Design.SharePoint.Publishing
{
    public partial class PublishingServerImage : UserControl
    {
        public PublishingServerImage()
        {
            this.InitializeComponent();
        }
    }
}
