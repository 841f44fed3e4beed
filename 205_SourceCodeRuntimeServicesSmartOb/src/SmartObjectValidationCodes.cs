namespace SourceCode.Runtime.Services.SmartObjects
{
    /// <summary>
    /// SmartObject validation codes.
    /// </summary>
    public class SmartObjectValidationCodes
    {
        /// <summary>
        /// The row limit.
        /// </summary>
        public const int NumberOfRows = 4000;
    }
}
