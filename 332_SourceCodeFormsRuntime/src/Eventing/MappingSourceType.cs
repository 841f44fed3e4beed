using System;
using System.Xml.Serialization;

namespace SourceCode.Forms.Runtime.Eventing
{
	/// <remarks />
	[XmlTypeAttribute(AnonymousType = true)]
	[Serializable]
	public enum MappingSourceType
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
		Expression,

		/// <remarks />
		Value = 25,

		/// <remarks />
		Result,

		/// <remarks />
		ProcessItemReference = 30,

		/// <remarks />
		ViewSource,

		/// <remarks />
		ControlMethodResult = 33,

		/// <remarks />
		ViewParameter = 34,

		/// <remarks />
		EnvironmentField = 36,

		/// <remarks />
		ControlField = 37,

		/// <remarks />
		WorkflowActivity = 41
	}
}
