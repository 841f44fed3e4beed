// Stand-in for a group of entries in a node's actions pane.
using System.Collections;

namespace Microsoft.ManagementConsole
{
    public class ActionGroup
    {
        public ActionGroup(string displayName, string description)
        {
            DisplayName = displayName;
            Description = description;
        }

        public string DisplayName { get; set; }
        public string Description { get; set; }
        public bool RenderAsRegion { get; set; }
        public ArrayList Items { get; } = new ArrayList();
    }
}
