/*
 * Fixed error texts for resource type validation failures, kept as internal compile-time constants
 * so every check in the assembly reports the same wording.
 */
namespace SourceCode.SmartObjects.Runtime.Connector.Constants
{
    class MessageConstants
    {
        #region Resource Type Sync Errors

        /// <summary>
        /// Text reported when a resource id is not valid.
        /// </summary>
        internal const string InvalidResourceId = "Resource Id is invalid.";

        /// <summary>
        /// The <see cref="ResourceType.Name"/> is required, but it was null.
        /// </summary>
        internal const string ResourceTypeNameIsRequired = 
            "ResourceType name is required.";

        /// <summary>
        /// The <see cref="ResourceType"/> is required, but it was null.
        /// </summary>
        internal const string ResourceTypeIsRequired = 
            "ResourceType is required.";

        /// <summary>
        /// An Error Message when the <see cref="ResourceType.Parameters.Name" /> is empty.
        /// </summary>
        internal const string ResourceTypeParameterNameIsRequired =
            "Name is required for all ResourceType Parameters.";

        #endregion
    }
}
