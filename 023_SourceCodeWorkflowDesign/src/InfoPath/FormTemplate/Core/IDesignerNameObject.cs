namespace SourceCode.Workflow.Design.InfoPath.FormTemplate.Core
{
    /// <summary>
    /// <see cref="IDesignerObject"/> with <see cref="Name">name</see> support.
    /// </summary>
    public interface IDesignerNameObject : IDesignerObject
    {
        /// <summary>
        /// Gets the name.
        /// </summary>
        string Name { get; }

        /// <summary>
        /// Determines whether or not the specified <see cref="Name">name</see> exists in the object.
        /// </summary>
        /// <param name="name">Name of the item.</param>
        /// <returns>
        /// 	<c>true</c> if the item exists; otherwise, <c>false</c>.
        /// </returns>
        bool NameExists(string name);

        /// <summary>
        /// Sets the <see cref="Name">name</see>.
        /// </summary>
        /// <param name="value">The value.</param>
        void SetName(string value);
    }
}
