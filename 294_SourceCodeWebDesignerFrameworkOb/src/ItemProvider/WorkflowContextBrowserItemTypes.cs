/*
 * Context browser item types: values 1 through 10 are explicit, and the three Responsible members
 * continue implicitly as 11, 12 and 13.
 */
namespace SourceCode.WebDesigner.Framework.ObjectModel.Workflow.ItemProvider
{
    public enum WorkflowContextBrowserItemTypes
    {
        @string = 1,
        number = 2,
        yesNo = 3,
        dateTime = 4,
        @object = 5,
        identityUser = 6,
        identityGroup = 7,
        identityRole = 8,
        @decimal = 9,
        xml = 10,
        ResponsiblePosition,
        ResponsibleRole,
        ResponsibleUser
     }
}
