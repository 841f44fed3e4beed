namespace SourceCode.SmartObjects.Services.Endpoints.CloudStorage.Wrappers
{
    using Interfaces;
    using ServiceSDK.Objects;

    /// <summary>
    /// Service Objects Wrapper.
    /// </summary>
    /// <seealso cref="IServiceObjects" />
    internal sealed class ServiceObjectsWrapper : IServiceObjects
    {
        /// <summary>
        /// The service objects.
        /// </summary>
        private readonly ServiceObjects _serviceObjects;

        /// <summary>
        /// Initializes a new instance of the <see cref="ServiceObjectsWrapper"/> class.
        /// </summary>
        /// <param name="serviceObjects">The service objects.</param>
        public ServiceObjectsWrapper(ServiceObjects serviceObjects) => _serviceObjects = serviceObjects;

        /// <summary>
        /// Gets or sets the <see cref="ServiceObject"/> at the specified index.
        /// </summary>
        /// <param name="index">The index.</param>
        /// <returns>
        /// The <see cref="ServiceObject"/> at the specified index.
        /// </returns>
        public ServiceObject this[int index]
        {
            // Index range is checked by the wrapped collection, not by this wrapper.
            get => _serviceObjects[index];
            set => _serviceObjects[index] = value;
        }

        /// <summary>
        /// Gets the number of <see cref="ServiceObject"/>.
        /// </summary>
        public int Count => _serviceObjects.Count;

        /// <summary>
        /// Creates the specified template.
        /// </summary>
        /// <param name="template">Service object template.</param>
        /// <returns>
        /// The Service object created.
        /// </returns>
        public ServiceObject Create(ServiceObject template) => _serviceObjects.Create(template);
    }
}
