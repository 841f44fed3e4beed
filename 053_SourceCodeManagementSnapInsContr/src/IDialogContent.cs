namespace SourceCode.Management.SnapIns.Controls
{
    /// <summary>
    /// Defines the contract for Container that can be hosted within a dialog.
    /// </summary>
    public interface IDialogContent : IValidateContent
    {
        /// <summary>
        /// Called when the host is set and can be used to associate a parent dialog.
        /// </summary>
        /// <param name="host"></param>
        void OnDialogHostSet(IDialogHost host);

        /// <summary>
        /// Gets the host for the dialog.
        /// </summary>
        IDialogHost Host { get; }

        /// <summary>
        /// Gets a value indicating whether the content closed the dialog or not.
        /// </summary>
        bool Closed { get; }
    }
}
