namespace SourceCode.Workflow.Plugins.SharePointBrowser
{
    /// <summary>
    /// Represents the various people and groups item types
    /// </summary>
    public enum PeopleGroupType
    {
        /// <summary>
        /// The Root values head a list, and the Instance values are single entries. The NoExpand
        /// values cannot be expanded.
        /// </summary>
        PeopleRoot,
        GroupRoot,
        GroupRootNoExpand,
        PersonInstance,
        GroupInstance,
        GroupInstanceNoExpand
    }
}
