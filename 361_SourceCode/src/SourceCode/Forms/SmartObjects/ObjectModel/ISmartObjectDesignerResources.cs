namespace SourceCode.Forms.SmartObjects.ObjectModel
{
    /// <summary>
    /// Contract for the SmartObject designer resource implementation.
    /// </summary>
    internal interface ISmartObjectDesignerResources
    {
        /// <summary>
        /// Gets the serverside string resource text for type AUTO_GUID.
        /// </summary>
        string TypeAutoGuid { get; }

        /// <summary>
        /// Gets the serverside string resource text for type DATETIME.
        /// </summary>
        string TypeDateTime { get; }

        /// <summary>
        /// Gets the serverside string resource text for type DECIMAL.
        /// </summary>
        string TypeDecimal { get; }

        /// <summary>
        /// Gets the serverside string resource text for type GUID.
        /// </summary>
        string TypeGuid { get; }

        /// <summary>
        /// Gets the serverside string resource text for type HYPERLINK.
        /// </summary>
        string TypeHyperLink { get; }

        /// <summary>
        /// Gets the serverside string resource text for type NUMBER.
        /// </summary>
        string TypeNumber { get; }

        /// <summary>
        /// Gets the serverside string resource text for type TEXT.
        /// </summary>
        string TypeText { get; }

        /// <summary>
        /// Gets the serverside string resource text for type DATE.
        /// </summary>
        string TypeDate { get; }

        /// <summary>
        /// Gets the serverside string resource text for type TIME.
        /// </summary>
        string TypeTime { get; }

        /// <summary>
        /// Gets the serverside string resource text for type AUTONUMBER.
        /// </summary>
        string TypeAutoNumber { get; }
    }
}
