/*
 * Five user option tip categories numbered 1 to 5; none equals 0, the default enum value.
 */
namespace SourceCode.WebDesigner.Framework.ObjectModel.Workflow.ItemProvider
{
    public enum UserOptionsTipTypes
    {
        SmartFieldEditorTips = 1,
        HelpDecisionTips = 2,
        IntroToDragTips = 3,
        WelcomeWizardTips = 4,
        HelpStartWorkflowTips = 5,
    }
}
