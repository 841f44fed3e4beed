namespace SourceCode.Web.Api.Common.DataContexts
{
    /// <summary>
    /// The application UserRoleManager server defined for the environment.
    /// </summary>
    public interface IUserRoleManagerServer
    {
        string GetDefaultLabelName();

        /// <summary>
        /// Produces the fully qualified name of an item for the given label.
        /// </summary>
        string FormatItemName(string item, string label);

        string[] GetLabels();
    }
}
