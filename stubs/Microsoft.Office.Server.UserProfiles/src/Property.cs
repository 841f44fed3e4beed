// Stand-in for SharePoint Server's user profile service (see the project file): only the members
// the SharePoint web services call.
namespace Microsoft.Office.Server.UserProfiles
{
    /// <summary>
    /// One property of the profile schema.
    /// </summary>
    public class Property
    {
        internal Property(string name, string displayName, bool isMultivalued)
        {
            Name = name;
            DisplayName = displayName;
            IsMultivalued = isMultivalued;
        }

        public string Name { get; private set; }

        public string DisplayName { get; private set; }

        public bool IsMultivalued { get; private set; }
    }
}
