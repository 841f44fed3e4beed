namespace SourceCode.Workflow.Wizards.Mail
{
    using System.Windows.Controls;
    using SourceCode.Workflow.WizardFramework;
    using SourceCode.Workflow.Design.Mail;

    /// <summary>
    /// The first page of the mail event wizard: it names the wizard and what it configures.
    /// </summary>
    public class WelcomePage : WizardPage
    {
        public WelcomePage(MailEvent mailEvent)
            : base(mailEvent)
        {
            Name = "pageWelcome";
            Content = new TextBlock { Text = global::SourceCode.Workflow.Wizards.Mail.Resources.Resource.labelWizard_Heading, Margin = new System.Windows.Thickness(10) };
        }
    }
}
