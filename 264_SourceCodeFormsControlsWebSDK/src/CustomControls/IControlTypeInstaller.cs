using SourceCode.Forms.Controls.Web.SDK.CustomControls.Descriptors;
using SourceCode.Forms.Controls.Web.SDK.Models;

namespace SourceCode.Forms.Controls.Web.SDK.CustomControls
{
	/// <summary>
	/// Installs and removes control types.
	/// </summary>
	public interface IControlTypeInstaller
	{
		/// <summary>
		/// Register a new control type. Works for both new and updates.
		/// </summary>
		/// <remarks>
		/// For the installation to work, the controlTypeServiceObject.ControlFileName must be an absolute path. In case relative paths are given,
		/// the App_Data folder of SourceCode.Forms.Controls.Web.Designer will be used (since this is where Forms Designer saves uploaded files).
		/// </remarks>
		ControlInstallResult RegisterControlTypeFromService(ControlTypeServiceObject controlTypeServiceObject);

		/// <summary>
		/// replaceWith names the control type that takes the place of the removed one.
		/// </summary>
		ControlInstallResult DeregisterControlType(string controlTypeName, string replaceWith);
	}
}
