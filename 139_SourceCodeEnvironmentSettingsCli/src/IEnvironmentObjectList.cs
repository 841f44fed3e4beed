using System;
using System.Collections;
using SourceCode.Hosting.Client.BaseAPI;

namespace SourceCode.EnvironmentSettings.Client
{
    /// <summary>
    /// Untyped list contract for environment objects; implementers also own disposal of held
    /// resources.
    /// </summary>
    public interface IEnvironmentObjectList :IEnumerable, IDisposable
    {
        /// <summary>
        /// Adds the object at the end of the collection
        /// </summary>
        /// <param name="item">Object to add</param>
        void Add(Object item);

        /// <summary>
        /// Removes the object
        /// </summary>
        /// <param name="item">Object to remove</param>
        void Remove(Object item);

        /// <summary>
        /// Determines the index of the item or -1 if not found
        /// </summary>
        /// <param name="item">Object to locate</param>
        /// <returns></returns>
        int IndexOf(Object item);

        /// <summary>
        /// Locates item
        /// </summary>
        /// <param name="itemname">Name of object to locate</param>
        /// <returns>position of the object</returns>
        int Contains(String itemname);

        /// <summary>
        /// Inserts item at the specified index
        /// </summary>
        /// <param name="index"> The Zero-based index at which value item should be inserted </param>
        /// <param name="item">The object to add</param>
        void Insert(int index, Object item);

        /// <summary>
        /// Clears all items
        /// </summary>
        void Clear();

        /// <summary>
        /// Number of items
        /// </summary>
        int Count { get; }
    }

    /// <summary>
    /// Stored as a byte; Warning is zero and therefore the default value.
    /// </summary>
    public enum FieldValidationResultTypes : byte
    {
        Warning,
        Error,
        Information,
        Other,
        NotApplicable
    }

    /// <summary>
    /// A default instance has both fields null.
    /// </summary>
    public struct ValidationResult
    {
        public System.Attribute ErrorAttribute;
        public String ErrorMessage;
    }

}
