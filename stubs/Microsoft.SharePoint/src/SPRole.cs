// Stand-in for SharePoint's server object model (no registry serves it; SharePoint is a host
// program these machines lack): only the members the SharePoint parts call.
namespace Microsoft.SharePoint
{
    /// <summary>
    /// A permission level of a web in the older object model: the groups that hold it.
    /// </summary>
    public class SPRole
    {
        internal SPRole(string name)
        {
            Name = name;
            Groups = new SPGroupCollection();
        }

        public string Name { get; private set; }

        public SPGroupCollection Groups { get; private set; }

        public void AddGroup(SPGroup group)
        {
            Groups.Add(group);
        }

        public void RemoveGroup(SPGroup group)
        {
            Groups.RemoveByID(group.ID);
        }
    }
}
