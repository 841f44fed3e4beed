namespace SourceCode.Forms.Management
{
    using System;

    /// <summary>
    /// Specifies the group grouping of available <see cref="ControlTypeInfo"/> objects.
    /// </summary>
    /// <remarks>
    /// New entries must be added at the end of the enum and the previous values
    /// cannot be modified.
    /// </remarks>
    public enum ControlTypeGroup {
        /// <summary>
        /// Export is fixed at -1, so Display starts counting at 0.
        /// </summary>
        Export = -1,
        Display,                // Value: 0
        Input,                  // Value: 1
        Action,                 // Value: 2
        Attachment,             // Value: 3
        Silverlight,            // Value: 4
        Lists,                  // Value: 5
        Layout,                 // Value: 6
        Canvas,                 // Value: 7
        Information,            // Value: 8
        Reports,                // Value: 9
        Worklist,               // Value: 10
        Testing,               // Value: 11
        /// <summary>
        /// Takes the value 12 by following Testing.
        /// </summary>
        Custom
    }

}
