using System.Diagnostics.CodeAnalysis;

namespace SourceCode.Runtime.Services.SmartWizards
{
    /// <summary>
    /// Enumerates the possible association nature between a smart wizard and the referenced item.
    /// </summary>
    public enum SmartWizardReferredAssociationNature
    {
        /// <summary>
        /// Represents an unknown association, typically used when we don't know from the item reference itself what the use of the referenced item is.
        /// </summary>
        Unknown,

        /// <summary>
        /// Represents an association through a service instance.
        /// </summary>
        ServiceInstanceGuid,

        /// <summary>
        /// Association through the service instance name.
        /// </summary>
        ServiceInstanceName,

        /// <summary>
        /// Represents an association through the SmartObject name.
        /// </summary>
        SmartObjectName,

        /// <summary>
        /// Association through the SmartObject GUID.
        /// </summary>
        SmartObjectGuid,

        /// <summary>
        /// Represents an association through the SmartObject method name.
        /// </summary>
        SmartObjectMethodName,

        /// <summary>
        /// Association through the SmartObject method type.
        /// </summary>
        SmartObjectMethodType,

        /// <summary>
        /// The suppression covers the naming rule that objects to "Field" appearing in the
        /// identifier.
        /// </summary>
        [SuppressMessage("Microsoft.Naming", "CA1720:IdentifiersShouldNotContainTypeNames")]
        SmartObjectFieldName,
    }
}
