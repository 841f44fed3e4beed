namespace SourceCode.Forms.Management
{
    #region Enums

    #region SettingType

    /// <summary>
    /// Specifies he setting type of the instance.
    /// </summary>
    public enum SettingType
    {
        /// <summary>
        /// The setting is for a user setting.
        /// </summary>
        User = 0,

        /// <summary>
        /// The setting is for a global setting (used as a default/baseline).
        /// </summary>
        Global = 1,

        /// <summary>
        /// The setting is for a form setting.
        /// </summary>
        Form = 0x03,

        /// <summary>
        /// The setting is for a view setting.
        /// </summary>
        View = 0x04,
    }

    #endregion SettingType

    #endregion Enums
}
