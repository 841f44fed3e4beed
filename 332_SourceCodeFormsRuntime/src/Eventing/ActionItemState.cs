using System;
using System.Xml.Serialization;

namespace SourceCode.Forms.Runtime.Eventing
{
	/// <remarks />
	[XmlTypeAttribute(AnonymousType = true)]
	[Serializable]
	public enum ActionItemState
	{
		/// <remarks />
		All,
		/// <remarks />
		Unchanged,
		/// <remarks />
		Changed,
		/// <remarks />
		Added,
		/// <remarks />
		Removed,
		/// <remarks />
		Selected,
		/// <remarks />
		Checked,
		/// <remarks />
		Unchecked,
		/// <remarks />
		Custom,
		/// <remarks />
		Unselected,
	}
}
