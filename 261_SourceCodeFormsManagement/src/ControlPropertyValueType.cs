using System.ComponentModel;

namespace SourceCode.Forms.Management
{
    #region Enums

    #region ControlPropertyValueType

    /// <summary>
    /// Specifies how a <see cref="ControlPropertyValue"/> is parsed into <see cref="DynamicValue"/>.
    /// </summary>
    [EditorBrowsable(EditorBrowsableState.Advanced)]
    public enum ControlPropertyValueType
    {
        /// <summary>
        /// Integers -- Client, Security Level.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        Int = 0,

        /// <summary>
        /// Strings -- Default Value, Style...
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        String = 1,

        /// <summary>
        /// XML Drops -- Events, DynamicRules.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        Drop = 2
    }

    #endregion ControlPropertyValueType

    #endregion Enums
}
