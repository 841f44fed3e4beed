using System;

namespace SourceCode.SmartObjects.Services.ServiceSDK.Types
{
    /// <summary>
    /// When called for, how the processor should insert the named property value.
    /// </summary>
    [Serializable]
    public enum ValueBehaviour
    {
        /// <summary>
        /// Insert nothing at all
        /// </summary>
        None,
        /// <summary>
        /// Insert the literal "CLEAR" to the exchange.
        /// </summary>
        Clear,
        /// <summary>
        /// Insert an Empty/Null value
        /// </summary>
        Empty,
        /// <summary>
        /// Don't change the property value at all
        /// </summary>
        Unchanged,
        /// <summary>
        /// The property holds a null value
        /// </summary>
        Null,
        /// <summary>
        /// The property is written to the exchange but has no value to read back
        /// </summary>
        WriteOnly,
        /// <summary>
        /// Leave the property out of the exchange: it has no value to write
        /// </summary>
        Omit,
        // The names the Azure Active Directory broker gives these behaviours.
        User = None,
        DoNotClear = Unchanged,
        SetNull = Empty,
        // The behaviours the SmartBox broker reads: NULL is Null; the others are its own. Keep
        // NULL last: a member declared after it would take its value plus one.
        // Default follows Omit, not the aliases above.
        Default = Omit + 1,
        Ignore,
        Remove,
        Reset,
        Replace,
        NULL = Null
    }
}
