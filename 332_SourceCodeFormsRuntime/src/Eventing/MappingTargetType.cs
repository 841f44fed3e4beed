using System;
using System.Xml.Serialization;

namespace SourceCode.Forms.Runtime.Eventing
{
	/// <remarks />
	[XmlTypeAttribute(AnonymousType = true)]
	[Serializable]
	public enum MappingTargetType
	{
		/// <remarks />
		ViewField,
		/// <remarks />
		ObjectProperty,
		/// <remarks />
		MethodParameter,
		/// <remarks />
		Control,
		/// <remarks />
		ControlProperty,
		/// <remarks />
		ViewProperty,
		/// <remarks />
		ViewSelection,
		/// <remarks />
		SystemVariable = 8,
		/// <remarks />
		WorkflowProcessProperty = 10,
		/// <remarks />
		WorkflowProcessDataField,
		/// <remarks />
		WorkflowProcessXmlField,
		/// <remarks />
		WorkflowActivityProperty,
		/// <remarks />
		WorkflowActivityDataField,
		/// <remarks />
		WorkflowActivityXmlField,
		/// <remarks />
		WorkflowEventProperty,
		/// <remarks />
		PanelProperty,
		/// <remarks />
		FormProperty,
		/// <remarks />
		FormParameter,
		/// <remarks />
		Value = 25,
		/// <remarks />
		Result,
		/// <remarks />
		MailProperty,
		/// <remarks />
		MessageProperty,
		/// <remarks />
		ProcessItemReference = 30,
		/// <remarks />
		ViewSource,
		/// <remarks />
		ControlMethodParameter,
		/// <remarks />
		ViewParameter = 34,
		/// <remarks />
		EnvironmentField = 36
	}
}
