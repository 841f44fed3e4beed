using System.Windows.Controls;

namespace SourceCode.Workflow.Design.Mail
{
    /// <summary>
    /// The mail event's design-time image, which the K2Image attribute on MailWizardDefinition points at.
    /// </summary>
    public partial class MailEventImage : UserControl
    {
        public MailEventImage()
        {
            this.InitializeComponent();
        }
    }
}
