namespace SourceCode.WebDesigner.Framework.Forms
{
    /// <summary>
    /// Represents set of constants used as the keys in the dictionary type
    /// </summary>
    public static class Constants
    {
        /// <summary>
        /// The key is compared by its exact text, so renaming the value breaks lookups of entries
        /// already stored under it.
        /// </summary>
        internal const string ContextType = @"ContextType";
    }
}
