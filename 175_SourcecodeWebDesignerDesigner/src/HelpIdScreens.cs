/*
 * Names the designer screens and dialogs that can be tied to help content. Values are numbered
 * from zero in declaration order, so inserting a member shifts every later value.
 */
namespace Sourcecode.WebDesigner.Designer
{
    public enum HelpIdScreens
    {
        WelcomeScreen,
        ProcessSettings,
        NewProcess,
        LoadProcess,
        GeneralWarning,
        ActivityWhat,
        ActivityWho,
        ActivityNotes,
        ActivityEscalation,
        ClientWizard,
        OutcomeRules,
        ActivityWhere,
        ServerWizard,
        MainDropdownMenu,
        SaveTemplate,
        Publish,
        Export,
        ShareProcess,
        DesignerOptions,
        GeneralHelp,
        MessageControl
    }
}
