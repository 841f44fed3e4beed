/*
 * Converts setting values between their stored form and the text shown in a control.
 */
namespace SourceCode.Management.SnapIns.K2Management.Dialogs
{
	public interface IValueConverter
	{
		object OnSetValue(object value);
		object OnGetValue(object value);
	}
}
