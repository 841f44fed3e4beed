namespace SourceCode.Forms.SmartObjects.ObjectModel
{
    /// <summary>
    /// Contract for the designer framework translation and access.
    /// </summary>
    internal interface IDesignerFramework
    {
        /// <summary>
        /// Updates the current user's most recently used categories.
        /// </summary>
        /// <param name="catId">The category id.</param>
        void UpdateRecentUserCategories(int catId);
    }
}
