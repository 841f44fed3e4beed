using System;
using System.Xml.Serialization;

namespace SourceCode.Forms.Runtime.Eventing
{
	/// <remarks />
	[XmlTypeAttribute(AnonymousType = true)]
	[Serializable]
	public enum ActionExecutionType
	{
		/// <remarks />
		Synchronous,
		/// <remarks />
		Asynchronous,
		/// <remarks />
		Single,
		/// <remarks />
		Parallel
	}
}
