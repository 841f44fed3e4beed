/*
 * Describes a callable control method for XML serialization. The scalar fields become attributes,
 * while Parameters is written as repeated "parameters" elements with no wrapper, one per item.
 */
using System.Collections.Generic;
using System.Xml.Serialization;
using SourceCode.Forms.Management;

namespace SourceCode.Forms.Controls.Web.SDK.CustomControls.Descriptors
{
	public class Method
	{
		[XmlAttribute("ID")]
		public string ID { get; set; }

		[XmlAttribute("displayname")]
		public string DisplayName { get; set; }

		[XmlAttribute("displaynameresourcekey")]
		public string DisplayNameResourceKey { get; set; }

		[XmlAttribute("description")]
		public string Description { get; set; }

		[XmlAttribute("returntype")]
		public MethodReturnType ReturnType { get; set; }

		[XmlElement(ElementName = "parameters")]
		public List<Parameter> Parameters { get; set; }
	}
}
