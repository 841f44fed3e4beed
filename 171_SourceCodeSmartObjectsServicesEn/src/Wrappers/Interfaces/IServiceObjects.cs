#region Imports

using SourceCode.SmartObjects.Services.ServiceSDK.Objects;

#endregion

namespace SourceCode.SmartObjects.Services.Endpoints.CloudStorage.Wrappers.Interfaces
{
    /// <summary>
    /// IServiceObjects interface.
    /// </summary>
    public interface IServiceObjects
    {
        /// <summary>
        /// Gets or sets the <see cref="ServiceObject"/> at the specified index.
        /// </summary>
        /// <param name="index">The zero-based index of the element to get or set.</param>
        ServiceObject this[int index] { get; set; }

        /// <summary>
        /// Gets the count.
        /// </summary>
        int Count { get; }

        /// <summary>
        /// Creates new service object from template.
        /// </summary>
        /// <param name="template">The template.</param>
        /// <returns>The <see cref="ServiceObject"/>.</returns>
        ServiceObject Create(ServiceObject template);
    }
}
