/*
 * Marks a descriptor member as an attribute or a property; the Property descriptor's constructor
 * defaults to Property.
 */
using System.Xml.Serialization;

namespace SourceCode.Forms.Controls.Web.SDK.CustomControls.Descriptors
{
	public enum MemberType
	{
		Attribute,
		Property
	}
}
