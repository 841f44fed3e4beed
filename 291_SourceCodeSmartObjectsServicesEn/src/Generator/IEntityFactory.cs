#pragma warning disable CA1716, CS1591
namespace SourceCode.SmartObjects.Services.Endpoints.Rest.Generator
{
    /// <summary>
    /// Defines a factory for creating entities.
    /// </summary>
    public interface IEntityFactory
    {
        /// <summary>
        /// Gets the number of entities that exist in the factory.
        /// </summary>
        int NameCount { get; }

        /// <summary>
        /// Creates a new entity by using its next available index.
        /// </summary>
        /// <param name="index">The index of the created entity. If an entity cannot be created at the specified index, then the index will be incremented until a new index becomes available.</param>
        /// <returns>
        /// Returns the created entity.
        /// </returns>
        EntityFacade Create(int index);
    }
}
