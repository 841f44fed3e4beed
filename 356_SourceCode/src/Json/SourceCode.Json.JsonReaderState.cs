namespace SourceCode.Json
{
    /// <summary>
    /// Represents all states within the JsonReader
    /// </summary>
    [System.Flags]
    public enum JsonReaderState
    {
        /// <summary>
        /// Represents none
        /// </summary>
        None = 0,

        /// <summary>
        /// Represents a Value state
        /// </summary>
        Value = 1,

        /// <summary>
        /// Represents an Array state
        /// </summary>
        Array = 2,

        /// <summary>
        /// Represents an Object state
        /// </summary>
        Object = 4
    }
}
