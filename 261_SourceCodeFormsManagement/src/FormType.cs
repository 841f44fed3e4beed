namespace SourceCode.Forms.Management
{
    #region Enums

    #region FormType

    /// <summary>
    /// Specifies the type of a given <see cref="Form"/> instance.
    /// </summary>
    public enum FormType
    {
        /// <summary>
        /// The form is a normal (standalone) form and can be invoked as desired.
        /// </summary>
        Normal = 0,

        /// <summary>
        /// The form is for a <c>CALRELIO</c> process (SmartObjects or WorkLists) and should only be invoked from a <c>CALRELIO</c> process.
        /// </summary>
        Workflow = 1,
    }

    #endregion FormType

    #endregion Enums
}
