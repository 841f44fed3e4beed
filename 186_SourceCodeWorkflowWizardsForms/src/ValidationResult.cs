namespace SourceCode.Workflow.Wizards.Forms
{
    /// <summary>
    /// Validation Return Type
    /// </summary>
    public class ValidationResult
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ValidationResult"/> class.
        /// </summary>
        public ValidationResult() : this(true, string.Empty)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ValidationResult"/> class.
        /// </summary>
        /// <param name="message">The message.</param>
        public ValidationResult(string message) : this(false, message)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ValidationResult"/> class.
        /// </summary>
        /// <param name="isValid">if set to <c>true</c> [is valid].</param>
        /// <param name="message">The message.</param>
        public ValidationResult(bool isValid, string message)
        {
            // The parameterless constructor gives a valid result with an empty message, and the
            // message-only constructor gives an invalid one.
            this.Message = message;
            this.IsValid = isValid;
        }

        /// <summary>
        /// Gets a value indicating whether this validation result is valid.
        /// </summary>
        /// <value><c>true</c> if this instance is valid; otherwise, <c>false</c>.</value>
        public bool IsValid { get; private set; }

        /// <summary>
        /// Gets the message.
        /// </summary>
        /// <value>The message.</value>
        public string Message { get; private set; }
    }
}
