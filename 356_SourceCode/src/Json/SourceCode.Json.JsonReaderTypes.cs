namespace SourceCode.Json
{
    /// <summary>
    /// All possible Json Reader Types
    /// </summary>
    [System.Flags]
    public enum JsonReaderTypes
    {
        /// <summary>
        /// Represents none
        /// </summary>
        None = 0,

        /// <summary>
        /// Represents an array start
        /// </summary>
        ArrayStart = 1,

        /// <summary>
        /// Represents an array end
        /// </summary>
        ArrayEnd = 2,

        /// <summary>
        /// Represents an object start
        /// </summary>
        ObjectStart = 16,

        /// <summary>
        /// Represents an object end
        /// </summary>
        ObjectEnd = 32,

        /// <summary>
        /// Represents a field name
        /// </summary>
        FieldName = 256,

        /// <summary>
        /// Represents a field value
        /// </summary>
        FieldValue = 512,

        /// <summary>
        /// Represents a string
        /// </summary>
        String = 4096,

        /// <summary>
        /// Represents a number
        /// </summary>
        Number = 8192,

        /// <summary>
        /// Represents a null value
        /// </summary>
        Null = 16384,

        /// <summary>
        /// Represents a boolean
        /// </summary>
        Boolean = 32768,

        /// <summary>
        /// Represents whitespace in the json string
        /// </summary>
        Whitespace = 65536,

        /// <summary>
        /// The names the forms runtime reads these states by
        /// </summary>
        StartArray = ArrayStart,
        EndArray = ArrayEnd,
        StartObject = ObjectStart,
        EndObject = ObjectEnd
    }
}
