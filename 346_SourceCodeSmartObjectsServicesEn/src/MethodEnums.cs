namespace SourceCode.SmartObjects.Services.Endpoints.Common
{
    /// <summary>
    /// Holds enums shared by endpoint methods; only nested types, so nothing here is ever
    /// instantiated.
    /// </summary>
    public class MethodEnums
    {
        /// <summary>
        /// duplicate error handling behaviors for creating items
        /// </summary>
        public enum DuplicateNameHandler
        {
            /// <summary>
            /// Zero value, so an unset field means this; the target service decides about
            /// duplicates.
            /// </summary>
            Default = 0,

            /// <summary>Throw an exception/return error when a name is duplicate </summary>
            Block = 1
        }
    }
}
