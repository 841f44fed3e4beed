namespace SourceCode.Workflow.Design.InfoPath.FormTemplate.Core
{
	/// <summary>
	/// <see cref="IDesignerObject"/> with parent support.
	/// </summary>
	public interface IDesignerObject
	{
		/// <summary>
		/// Gets the parent object.
		/// </summary>
        IDesignerObject Parent { get; }

		/// <summary>
		/// Sets the parent.
		/// </summary>
		/// <param name="parent">The parent.</param>
        void SetParent(IDesignerObject parent);

		/// <summary>
		/// Resets the parent value to <b>null</b>.
		/// </summary>
		void ResetParent();

        /// <summary>
        /// Determines whether the specified object has or is the dependency of the other objects.
        /// </summary>
        /// <returns>
        /// 	<c>true</c> if the specified object has dependencies; otherwise, <c>false</c>.
        /// </returns>
        bool HasDependencies();

        /// <summary>
        /// Determines whether the specified object supports editing.
        /// </summary>
        bool SupportEditing();
	}
}
