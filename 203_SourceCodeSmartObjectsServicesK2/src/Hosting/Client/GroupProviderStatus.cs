namespace SourceCode.SmartObjects.Services.K2Management.Hosting.Client
{
    /// <summary>
    /// Represents the result of an attempt to add a provider
    /// </summary>
    public enum GroupProviderStatus
    {
        /// <summary>
        /// The security group provider was not found
        /// </summary>
        SecurityGroupProviderNotFound,
        /// <summary>
        /// The security group provider already exists
        /// </summary>
        SecurityGroupProviderAlreadyExists,
    }
}
