using System;
using System.Xml.Serialization;

namespace SourceCode.Forms.Runtime.Eventing
{
	/// <remarks />
	[XmlTypeAttribute(AnonymousType = true)]
	[Serializable]
	public enum EventSourceType
	{
		/// <remarks />
		Form = 1,
		/// <remarks />
		View,
		/// <remarks />
		Control,
		/// <remarks />
		FormParameter,
		/// <remarks />
		ViewParameter,
		/// <remarks />
		Rule,
	}
}
