/*
 * Declares the FilterProperty reference type that tags the picker analyzer's parsed filter
 * content; its private constructor makes FilterProperty the only instance.
 */
using SourceCode.Forms.Utilities.Design;

namespace SourceCode.Forms.Controls.Web.Picker
{
	public class PickerReferenceType : ReferenceType
	{
		public static readonly PickerReferenceType FilterProperty = new PickerReferenceType(PickerAnalyzer.NAMESPACE, "FilterProperty");

		PickerReferenceType(string @namespace, string value) : base(@namespace, value) { }
	}
}
