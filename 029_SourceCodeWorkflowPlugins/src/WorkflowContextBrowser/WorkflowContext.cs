/*
 * Fourteen implicitly numbered members, zero to thirteen, pairing a root item with an item for
 * process, originator, activity, destination, destination user, event and line.
 */
namespace SourceCode.Workflow.Plugins.WorkflowContextBrowser
{
	public enum WorkflowContext
	{
        ProcessRootItem,
        ProcessItem,
        ProcessOriginatorRootItem,
        ProcessOriginatorItem,
        ActivityRootItem,
        ActivityItem,
        ActivityDestRootItem,
        ActivityDestItem,
        ActivityDestUserRootItem,
        ActivityDestUserItem,
        EventRootItem,
        EventItem,
        LineRootItem,
        LineItem
	}
}
