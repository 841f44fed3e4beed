namespace SourceCode.Forms.SmartObjects.ObjectModel
{
    using System;
    using SourceCode.SmartObjects.Management;

    /// <summary>
    /// Contract for the SmartObject Management implementation.
    /// </summary>
    internal interface ISmartObjectManager
    {
        /// <summary>
        /// Gets the management server instance.
        /// </summary>
        SmartObjectManagementServer ManagementServer { get; }

        /// <summary>
        /// Verifies that a smartobject exists in the current environment.
        /// </summary>
        /// <param name="smoGuid">The guid to look for.</param>
        /// <returns>True if the object is found and not deleted, false otherwise.</returns>
        bool CheckSmartObjectExists(Guid smoGuid);
    }
}
