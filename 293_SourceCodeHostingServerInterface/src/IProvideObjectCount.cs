namespace SourceCode.Hosting.Server.Interfaces
{
    /// <summary>
    /// IProvideObjectCount interface.
    /// </summary>
    public interface IProvideObjectCount
    {
        /// <summary>
        /// Gets an gauge the number of dynamic users the role and group provider knows about.
        /// </summary>
        /// <returns>The number of user objects the provider has.</returns>
        int GetUserObjectCount();

        /// <summary>
        /// The kind of licensed object the count is of.
        /// </summary>
        LicensedObjectType ObjectType { get; }
    }
}
