using System;
using System.Xml.Serialization;

namespace SourceCode.Forms.Runtime.Eventing
{
	/// <remarks />
	[XmlTypeAttribute(AnonymousType = true)]
	[Serializable]
	public enum EventType
	{
		/// <remarks />
		System,
		/// <remarks />
		User,
	}
}
