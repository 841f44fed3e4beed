using System;
using System.Xml.Serialization;

namespace SourceCode.Forms.Runtime.Eventing
{
	/// <remarks />
	[XmlTypeAttribute(AnonymousType = true)]
	[Serializable]
	public enum HandlerType
	{
		/// <remarks />
		If,
		/// <remarks />
		Else,
		/// <remarks />
		Error,
		/// <remarks />
		ForEach
	}
}
