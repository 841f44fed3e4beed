namespace SourceCode.SmartObjects.Services.Endpoints.CloudStorage.Wrappers.Interfaces
{
    /// <summary>
    /// IMetadata interface.
    /// </summary>
    public interface IMetadata
    {
        #region Properties

        /// <summary>
        /// Gets or sets the description.
        /// </summary>
        string Description { get; set; }

        /// <summary>
        /// Gets or sets the display name.
        /// </summary>
        string DisplayName { get; set; }

        #endregion
    }
}
