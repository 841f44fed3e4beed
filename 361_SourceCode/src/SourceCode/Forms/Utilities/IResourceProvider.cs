namespace SourceCode.Forms.Utilities
{
    /// <summary>
    /// Contract for a resource provider.
    /// </summary>
    public interface IResourceProvider
    {
        /// <summary>
        /// Gets a global resource value.
        /// </summary>
        /// <typeparam name="T">The type of value to return.</typeparam>
        /// <param name="resourceFile">The resource file name.</param>
        /// <param name="resourceKey">The resource key to look for.</param>
        /// <returns>An instance of the resource value.</returns>
        T GetGlobalResourceValue<T>(string resourceFile, string resourceKey);

        /// <summary>
        /// Gets a local resource value.
        /// </summary>
        /// <typeparam name="T">The type of value to return.</typeparam>
        /// <param name="resourceFile">The resource file name.</param>
        /// <param name="resourceKey">The resource key to look for.</param>
        /// <returns>An instance of the resource value.</returns>
        T GetLocalResourceValue<T>(string resourceFile, string resourceKey);
    }
}
