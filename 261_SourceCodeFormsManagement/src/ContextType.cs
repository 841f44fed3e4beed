namespace SourceCode.Forms.Management
{
    #region Enums

    #region ContextType

    /// <summary>
    /// Specifies the settings context type of a given instance.
    /// </summary>
    public enum ContextType
    {
        /// <summary>
        /// The source is a form and the context is likely a <see cref="UserFormSettings"/>.
        /// </summary>
        Form = 0,

        /// <summary>
        /// The source is a view and the context is likely a <see cref="UserViewSettings"/>.
        /// </summary>
        View = 1,

        /// <summary>
        /// The source is a style profile and the context cannot have a setting.
        /// </summary>
        StyleProfile = 2,
    }

    #endregion ContextType

    #endregion Enums
}
