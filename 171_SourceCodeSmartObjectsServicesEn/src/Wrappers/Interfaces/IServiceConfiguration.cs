namespace SourceCode.SmartObjects.Services.Endpoints.CloudStorage.Wrappers.Interfaces
{
    /// <summary>
    /// IServiceConfiguration interface.
    /// </summary>
    public interface IServiceConfiguration
    {
        #region Indexers

        /// <summary>
        /// Gets or sets the value at key.
        /// </summary>
        /// <param name="key">The key.</param>
        object this[string key] { get; set; }

        #endregion

        #region Properties

        /// <summary>
        /// Gets or sets the service authentication.
        /// </summary>
        IServiceAuthentication ServiceAuthentication { get; set; }

        #endregion

        #region Methods

        /// <summary>
        /// Add key/value pair and mark protected as false.
        /// </summary>
        /// <param name="key">The key.</param>
        /// <param name="value">The value.</param>
        void Add(string key, object value);

        /// <summary>
        /// Add key/value pair and set mark protected as false.
        /// </summary>
        /// <param name="key">The key.</param>
        /// <param name="required">The required.</param>
        /// <param name="value">The value.</param>
        void Add(string key, bool required, object value);

        /// <summary>
        /// Add key/value pair.
        /// </summary>
        /// <param name="key">The key.</param>
        /// <param name="required">if set to <c>true</c> [required].</param>
        /// <param name="value">The value.</param>
        /// <param name="protectedField">if set to <c>true</c> [protected field].</param>
        void Add(string key, bool required, object value, bool protectedField);

        #endregion
    }
}
