namespace SourceCode.Json
{
    /// <summary>
    /// All possible states of the Json Writer
    /// </summary>
    [System.Flags]
    public enum JsonWriterStates
    {
        /// <summary>
        /// Represents no state
        /// </summary>
        None = 0,

        /// <summary>
        /// Represents the value state
        /// </summary>
        Value = 1,

        /// <summary>
        /// Represents the array state
        /// </summary>
        Array = 2,

        /// <summary>
        /// Represents the member state
        /// </summary>
        Member = 4
    }
}
