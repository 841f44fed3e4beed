namespace SourceCode.Forms.Utilities.Design
{
    using System;
    using SourceCode.Forms.Authoring;
    using SourceCode.Forms.Management;
    using IBaseNamedObject = SourceCode.Forms.Authoring.IBaseNamedObject;

    /// <summary>
    /// Contract for the form provider implementation.
    /// </summary>
    internal interface IFormsProvider : IDisposable
    {
        /// <summary>
        /// Gets the base named item.
        /// </summary>
        /// <param name="context">The context to query the item.</param>
        /// <returns>The form instance.</returns>
        IBaseNamedObject GetItem(Context context);
    }
}
