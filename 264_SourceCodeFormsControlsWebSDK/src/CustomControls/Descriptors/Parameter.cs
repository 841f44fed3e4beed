/*
 * Describes one method parameter entirely as XML attributes. IsRequired is written as true or
 * false, and DataType as its enum member name.
 */
using System.Xml.Serialization;
using SourceCode.Forms.Management;

namespace SourceCode.Forms.Controls.Web.SDK.CustomControls.Descriptors
{
	public class Parameter
	{
		[XmlAttribute("name")]
		public string Name { get; set; }

		[XmlAttribute("displayname")]
		public string DisplayName { get; set; }

		[XmlAttribute("description")]
		public string Description { get; set; }

		[XmlAttribute("isrequired")]
		public bool IsRequired { get; set; }

		[XmlAttribute("datatype")]
		public ParameterDataType DataType { get; set; }
	}
}
