namespace SourceCode.SharePoint15.WorkflowIntegration.Objects.ConditionalStartRules
{
    /// <summary>
    /// Class to store contextual key/value with before/after properties
    /// </summary>
    public class BeforeAfterProperty
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="BeforeAfterProperty"/> class.
        /// </summary>
        public BeforeAfterProperty()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="BeforeAfterProperty"/> class.
        /// </summary>
        /// <param name="key">The key.</param>
        /// <param name="beforeValue">The before value.</param>
        /// <param name="afterValue">The after value.</param>
        public BeforeAfterProperty(string key, object beforeValue, object afterValue)
        {
            // Plain holder; both values may be null and no comparison happens here.
            this.Key = key;
            this.BeforeValue = beforeValue;
            this.AfterValue = afterValue;
        }

        /// <summary>
        /// Gets or sets the key.
        /// </summary>
        /// <value>The key.</value>
        public string Key { get; set; }

        /// <summary>
        /// Gets or sets the before value.
        /// </summary>
        /// <value>The before value.</value>
        public object BeforeValue { get; set; }

        /// <summary>
        /// Gets or sets the after value.
        /// </summary>
        /// <value>The after value.</value>
        public object AfterValue { get; set; }
    }
}
