namespace SourceCode.SmartObjects.Services.Endpoints.CloudStorage.Wrappers
{
    using Interfaces;
    using ServiceSDK.Objects;

    /// <summary>
    /// MetaData Wrapper.
    /// </summary>
    /// <seealso cref="IMetadata" />
    internal sealed class MetadataWrapper : IMetadata
    {
        /// <summary>
        /// The meta data.
        /// </summary>
        private readonly MetaData _metaData;

        /// <summary>
        /// Initializes a new instance of the <see cref="MetadataWrapper"/> class.
        /// </summary>
        /// <param name="metaData">The meta data.</param>
        public MetadataWrapper(MetaData metaData) => _metaData = metaData;

        /// <summary>
        /// Gets or sets the display name.
        /// </summary>
        /// <value>
        /// The display name.
        /// </value>
        public string DisplayName
        {
            // Passes straight through to the platform metadata with no caching.
            get => _metaData.DisplayName;
            set => _metaData.DisplayName = value;
        }

        /// <summary>
        /// Gets or sets the description.
        /// </summary>
        /// <value>
        /// The description.
        /// </value>
        public string Description
        {
            get => _metaData.Description;
            set => _metaData.Description = value;
        }
    }
}
