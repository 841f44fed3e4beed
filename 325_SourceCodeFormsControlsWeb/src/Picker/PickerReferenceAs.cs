/*
 * Defines the FilterProperty reference role, which the picker analyzer uses to link filter entries
 * to the association SmartObject.
 */
using SourceCode.Forms.Utilities.Design;

namespace SourceCode.Forms.Controls.Web.Picker
{
	public class PickerReferenceAs : SFReferenceAs
	{
		public static readonly PickerReferenceAs FilterProperty = new PickerReferenceAs(PickerAnalyzer.NAMESPACE, "FilterProperty");

		public PickerReferenceAs(string @namespace, string value) : base(@namespace, value) { }
	}
}
