using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace SourceCode.Forms.Runtime.Eventing
{
	/// <remarks />
	[XmlTypeAttribute(AnonymousType = true)]
	[Serializable]
	public enum ActionType
	{
		/// <remarks />
		Transfer,
		/// <remarks />
		Execute,
		/// <remarks />
		Open,
		/// <remarks />
		Popup,
		/// <remarks />
		Navigate,
		/// <remarks />
		Close,
		/// <remarks />
		Cancel,
		/// <remarks />
		List,
		/// <remarks />
		Focus,
		/// <remarks />
		Calculate,
		/// <remarks />
		Validate,
		/// <remarks />
		ExecuteWorkflow = 12,
		/// <remarks />
		Prompt,
		/// <remarks />
		Enable,
		/// <remarks />
		Disable,
		/// <remarks />
		SendMail,
		/// <remarks />
		ShowMessage,
		/// <remarks />
		ExecuteSharePoint,
		/// <remarks />
		ApplyStyle,
		/// <remarks />
		ExecuteControl,
		/// <remarks />
		Continue,
		/// <remarks />
		Exit,
		/// <remarks />
		Handler,
		/// <remarks />
		PopulateControl
	}
}
