namespace SourceCode.Web.Api.Common.DataContexts
{
    /// <summary>
    /// Represents a IUserRoleManagerServer
    /// </summary>
    public interface IUserRoleManagerServer
    {
        /// <summary>
        /// Get Security Label by Default
        /// </summary>
        /// <returns></returns>
        string GetDefaultLabelName();

        /// <summary>
        /// Formats the item name.
        /// </summary>
        /// <param name="item">The item.</param>
        /// <param name="label">The label.</param>
        /// <returns></returns>
        string FormatItemName(string item, string label);

        /// <summary>
        /// Gets the security labels.
        /// </summary>
        /// <returns></returns>
        string[] GetLabels();
    }
}
