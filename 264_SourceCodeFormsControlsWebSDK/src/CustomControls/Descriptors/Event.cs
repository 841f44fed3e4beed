/*
 * Describes one control event for XML serialization. Each property maps to a lowercase attribute,
 * except ID, which keeps its capitals.
 */
using System.Xml.Serialization;

namespace SourceCode.Forms.Controls.Web.SDK.CustomControls.Descriptors
{
	public class Event
	{
		[XmlAttribute("ID")]
		public string ID { get; set; }

		[XmlAttribute("displayname")]
		public string DisplayName { get; set; }

		[XmlAttribute("displaynameresourcekey")]
		public string DisplayNameResourceKey { get; set; }

		[XmlAttribute("description")]
		public string Description { get; set; }
	}
}
