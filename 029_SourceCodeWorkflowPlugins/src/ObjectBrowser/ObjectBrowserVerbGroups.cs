/*
 * Eight explicitly numbered groups, 0 through 7, with Dynamic last at 7.
 */
namespace SourceCode.Workflow.Plugins.ObjectBrowser
{
	public enum ObjectBrowserVerbGroups
	{
        SelectedItemVerbsGroup1 = 0,
        ShowCodeGroup1 = 1,
        EventActionsGroup1 = 2,
        ZoomingGroup1 = 3,
        ShowGroup1 = 4,
        LabelGroup1 = 5,
        AlignGroup1 = 6,
        Dynamic = 7
	}
}
