namespace SourceCode.Forms.SmartObjects.ObjectModel
{
    using System;
    using SourceCode.Forms.Utilities;

    /// <summary>
    /// Contract for a category access implementation.
    /// </summary>
    internal interface ICategoryHelper : IDisposable
    {
        /// <summary>
        /// Gets a category by it's unique id.
        /// </summary>
        /// <param name="catId">The id of the category to retrieve.</param>
        /// <returns>A SourceCode.Forms.Utilities.CategoryHelper.Category instance for the category specified.</returns>
        Utilities.CategoryHelper.Category GetCategory(int catId);

        /// <summary>
        /// Verifies whether an object identified bu it's Guid exists in any category, including system categories.
        /// </summary>
        /// <param name="objectGuid">The object guid to verify.</param>
        /// <returns>Trye if the object is assigned to a category, false otherwise.</returns>
        bool DoesObjectExistInCategory(Guid objectGuid);
    }
}
