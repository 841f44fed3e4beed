using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace SourceCode.Forms.Controls.Web.SDK.CustomControls.Descriptors
{
	/// <summary>
	/// XML elements of this type are named "Prop" rather than "Property".
	/// </summary>
	[XmlType(TypeName = "Prop")]
	public class Property
	{
		[XmlAttribute("ID")]
		public string ID { get; set; }

		[XmlAttribute("friendlyname")]
		public string FriendlyName { get; set; }

		[XmlAttribute("type")]
		public string Type { get; set; }

		[XmlAttribute("membertype")]
		public MemberType MemberType { get; set; }

		/// <summary>
		/// This is nullable so that "not set" can be told apart from false.
		/// </summary>
		[XmlAttribute("changesdisplay")]
		public bool? ChangesDisplay { get; set; }

		[XmlAttribute("initialvalue")]
		public string InitialValue { get; set; }

		[XmlAttribute("category")]
		public string Category { get; set; }

		[XmlAttribute("visibility")]
		public string Visibility { get; set; }

		/// <summary>
		/// A List cannot be written as an XML attribute, so it is written as a child array element.
		/// Changing this member changes whether the type can be serialized at all.
		/// </summary>
		[XmlArray("listparts")]
		public List<Property> ListParts { get; set; }

		/// <summary>
		/// There is no XML attribute on this member, so it serializes as a child element under its
		/// property name.
		/// </summary>
		public List<DropItem> DropItems { get; set; }

		[XmlAttribute("inputlength")]
		public string InputLength { get; set; }

		[XmlAttribute("validationpattern")]
		public string ValidationPattern { get; set; }

		[XmlAttribute("validationmessage")]
		public string ValidationMessage { get; set; }

		/// <summary>
		/// MemberType defaults to Property, and ListParts starts empty rather than null, so callers
		/// can add to it without a null check.
		/// </summary>
		public Property()
		{
			this.MemberType = MemberType.Property;
			this.ListParts = new List<Property>();
		}
	}
}
