// Stand-in for an entry of a node's actions pane.
namespace Microsoft.ManagementConsole
{
    /// <summary>
    /// An actions-pane entry that starts out enabled when constructed.
    /// </summary>
    public class Action
    {
        public Action(string displayName, string description, int imageIndex)
        {
            DisplayName = displayName;
            Description = description;
            ImageIndex = imageIndex;
            Enabled = true;
        }

        public string DisplayName { get; set; }
        public string Description { get; set; }
        public int ImageIndex { get; set; }
        public bool Enabled { get; set; }
    }
}
