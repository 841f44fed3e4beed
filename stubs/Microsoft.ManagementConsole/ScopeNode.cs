// Stand-in for a node of the console's scope tree: its name and images, its actions pane and views, the standard
// verbs it enables, and the handlers the console calls when the node is renamed, refreshed or an action is chosen.
using System.Collections;
using System.Collections.Generic;

namespace Microsoft.ManagementConsole
{
    public class ScopeNode
    {
        public string DisplayName { get; set; }
        public string HelpTopic { get; set; }
        public int ImageIndex { get; set; }
        public int SelectedImageIndex { get; set; }
        public StandardVerbs EnabledStandardVerbs { get; set; }
        public ArrayList ActionsPaneItems { get; } = new ArrayList();
        public List<FormViewDescription> ViewDescriptions { get; } = new List<FormViewDescription>();

        /// <summary>
        /// The snap-in whose tree holds this node.
        /// </summary>
        public SnapIn SnapIn { get; internal set; }

        protected virtual void OnRename(string newText, SyncStatus status)
        {
        }

        protected virtual void OnRefresh(AsyncStatus status)
        {
        }

        protected virtual void OnAction(Action action, AsyncStatus status)
        {
        }
    }
}
