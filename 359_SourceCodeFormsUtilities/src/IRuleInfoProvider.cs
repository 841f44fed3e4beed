namespace SourceCode.Forms.Utilities
{
	using System;
	using System.Collections.Generic;
	using SourceCode.Forms.Authoring;
	using SourceCode.Forms.Management;

	/// <summary>
	/// Base details for rule analysis
	/// </summary>
	public interface IRuleInfoProvider
	{
		/// <summary>
		/// Gets the full view.
		/// </summary>
		/// <param name="guid">The GUID.</param>
		/// <returns>View.</returns>
		/// <exception cref="SourceCode.Forms.Authoring.AuthoringServicesException">
		/// The file could not be read.
		/// or
		/// The file XML is invalid.
		/// </exception>
		View GetView(Guid guid);

		/// <summary>
		/// Gets the full form.
		/// </summary>
		/// <param name="guid">The GUID.</param>
		/// <returns>Form.</returns>
		/// <exception cref="SourceCode.Forms.Authoring.AuthoringServicesException">
		/// The file could not be read.
		/// or
		/// The file XML is invalid.
		/// </exception>
		Form GetForm(Guid guid);

		/// <summary>
		/// Gets the information on the control types.
		/// </summary>
		/// <returns>IEnumerable&lt;ControlTypeInfo&gt;.</returns>
		IEnumerable<ControlTypeInfo> GetControlTypes();

		/// <summary>
		/// Tries to get the display name for a process.
		/// </summary>
		/// <param name="procesFullName">The process full name.</param>
		/// <param name="displayName">The display name.</param>
		/// <returns><c>true</c> if found, <c>false</c> otherwise.</returns>
		bool TryGetProcessDisplayName(string procesFullName, out string displayName);

		/// <summary>
		/// Tries to get the display name for an activity.
		/// </summary>
		/// <param name="processFullName">The process full name.</param>
		/// <param name="activityName">Name of the activity.</param>
		/// <param name="displayName">The display name.</param>
		/// <returns><c>true</c> if found, <c>false</c> otherwise.</returns>
		bool TryGetActivityDisplayName(string processFullName, string activityName, out string displayName);

		/// <summary>
		/// Tries to get the display name for a SmartObject method.
		/// </summary>
		/// <param name="smartObjectGuid">The smart object unique identifier.</param>
		/// <param name="methodName">The method internal name.</param>
		/// <param name="displayName">The display name.</param>
		/// <returns><c>true</c> if found, <c>false</c> otherwise.</returns>
		bool TryGetSmartMethodDisplayName(Guid smartObjectGuid, string methodName, out string displayName);

		/// <summary>
		/// Tries to get the display name for a SmartObject.
		/// </summary>
		/// <param name="smartObjectGuid">The smart object unique identifier.</param>
		/// <param name="displayName">The display name.</param>
		/// <returns><c>true</c> if found, <c>false</c> otherwise.</returns>
		bool TryGetSmartObjectDisplayName(Guid smartObjectGuid, out string displayName);
	}
}
