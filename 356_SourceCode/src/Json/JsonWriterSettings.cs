namespace SourceCode.Json
{
    /// <summary>
    /// Represents the JSON writer settings.
    /// </summary>
    public class JsonWriterSettings
    {
        /// <summary>
        /// Creates a new <see cref="JsonWriterSettings"/> instance.
        /// </summary>
        public JsonWriterSettings()
        {
            // Default settings.
            AllowSimpleRootValue = false;
            // Stack treats 0 as an initial capacity and grows as containers are nested.
            InitialStackSize = 0;
        }

        /// <summary>
        /// Gets or sets the initial stack size.
        /// </summary>
        public int InitialStackSize { get; set; }

        /// <summary> Whether to allow simple values at the root level, making it an invalid JSON stream. </summary>
        public bool AllowSimpleRootValue;
    }
}
