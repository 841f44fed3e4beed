/*
 * Settings page that validates its content and reports whether any setting changed.
 */
namespace SourceCode.Management.SnapIns.K2Management.Dialogs
{
	public interface ISettingsPage : Management.SnapIns.Controls.IValidateContent
	{
		bool SettingsChanged { get; }
	}
}
