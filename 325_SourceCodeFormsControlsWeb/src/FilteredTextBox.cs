using System;

namespace SourceCode.Forms.Controls.Web
{
    /// <summary>
    /// Determines which filter type or types are allowed.
    /// </summary>
    [Flags]
    public enum FilterTypes
    {
        /// <summary>
        /// Filtering will be done using a custom filter set using the FilteredTextBoxValidChars or
        /// FilteredTextBoxInvalidChars property.
        /// </summary>
        Custom = 1,
        /// <summary>
        /// Filtering will be done using a filter that allows only numbers.
        /// </summary>
        Numbers = 2,
        /// <summary>
        /// Filtering will be done using a filter that allows only uppercase letters.
        /// </summary>
        UppercaseLetters = 4,
        /// <summary>
        /// Filtering will be done using a filter that allows only lowercase letters.
        /// </summary>
        LowercaseLetters = 8,
        /// <summary>
        /// No filtering will be done for the particular key pressed.
        /// </summary>
        None = 16,
    }

    /// <summary>
    /// Determines how the text box handles filtering.
    /// </summary>
    [Flags]
    public enum FilterModes
    {
        /// <summary>
        /// Only the characters in the FilteredTextBoxValidChars will be allowed.
        /// </summary>
        ValidChars = 1,
        /// <summary>
        /// All characters except the ones in the FilteredTextBoxInvalidChars will be allowed.
        /// </summary>
        InvalidChars = 2
    }
}
