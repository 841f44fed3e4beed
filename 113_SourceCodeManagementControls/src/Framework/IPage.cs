using System;

namespace SourceCode.Management.Controls.Framework
{
	/// <summary>
	/// Implemented to allow interactions with the underlying control
	/// </summary>
	/// <remarks>
	/// Implement this interface for every control that is to be used within the <see cref="Wizards.BasicWizard"/>
	/// or control that inherits from <see cref="Wizards.IMultiPageView"/>.
	/// </remarks>
	public interface IPage : IServiceProvider, IDisposable
	{
		/// <summary>
		/// Called when the control is initialized with the services that it requires
		/// </summary>
		/// <remarks>
		/// This method may be called more than once; do not assume that only one value of
		/// parentProvider will be delivered.  The call to this method always precedes the call
		/// to <see cref="Activate">Activate</see>.
		/// </remarks>
		/// <param name="parentProvider"></param>
		void SetProvider(IServiceProvider parentProvider);

		/// <summary>
		/// Called to notify the control that it is about to be activated
		/// </summary>
		/// <remarks>
		/// This method WILL be called exactly once prior to this control being displayed.
		/// This method is guaranteed to be called after the call to <see cref="SetProvider">SetProvider</see>.
		/// </remarks>
		void Activate();

		/// <summary>
		/// Called to notify the control that it is about to be deactivated
		/// </summary>
		/// <remarks>
		/// This method WILL be called exactly once prior to the destruction of the control.
		/// </remarks>
		void Deactivate();

		/// <summary>
		/// Returns true if the underlying control has unresolved changes that need processing
		/// </summary>
		/// <remarks>
		/// When this method returns true, <see cref="Cancel" /> and/or <see cref="Finish"/>
		/// will be called.
		/// </remarks>
		bool IsDirty { get; }

		/// <summary>
		/// Called to notify the control that it must cancel cleanly with no state changes
		/// </summary>
		bool Cancel();

		/// <summary>
		/// Called to notify the control that it must commit all state changes
		/// </summary>
		bool Finish();

		/// <summary>
		/// Gets or sets the Text property
		/// </summary>
		string Text { get; set; }

		/// <summary>
		/// Gets or sets the Description property
		/// </summary>
		string Description { get; set; }

		/// <summary>
		/// Gets or sets the ID of the help topic associated with this page
		/// </summary>
		int HelpID { get; set; }

		/// <summary>
		/// Called before <see cref="Cancel" /> or <see cref="Finish"/> are called
		/// </summary>
		/// <remarks>
		/// May validate using <see cref="IInputValidator"/>, if available.
		/// </remarks>
		/// <returns>true to continue</returns>
		bool ValidateAccept();

		/// <summary>
		/// Called by the wizard before Cancel
		/// </summary>
		/// <remarks>
		/// May validate using <see cref="IInputValidator"/>, if available.
		/// </remarks>
		/// <returns>true to continue</returns>
		bool ValidateCancel();

		/// <summary>
		/// Called by the wizard when closing
		/// </summary>
		/// <returns>true to continue</returns>
		bool ValidateClose();
	}

	/// <summary>
	/// Provides a <see cref="IPage" /> that has the ability to go forwards and backwards.
	/// </summary>
	public interface IWizardPage : IPage
	{
		/// <summary>
		/// Called before moving forward to the next wizard page
		/// </summary>
		/// <remarks>
		/// May validate using <see cref="IInputValidator"/>, if available.
		/// </remarks>
		/// <returns>true to continue</returns>
		bool ValidateNext();

		/// <summary>
		/// Called before moving back to the previous wizard page
		/// </summary>
		/// <remarks>
		/// May validate using <see cref="IInputValidator"/>, if available.
		/// </remarks>
		/// <returns>true to continue</returns>
		bool ValidateBack();
	}
}
