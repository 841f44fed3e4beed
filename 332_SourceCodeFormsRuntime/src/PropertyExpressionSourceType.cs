using System;
using System.Xml.Serialization;

namespace SourceCode.Forms.Runtime
{
    /// <remarks/>
    [XmlTypeAttribute(AnonymousType = true)]
    [Serializable]
    public enum PropertyExpressionSourceType
    {

        /// <remarks/>
        ViewField,
        /// <remarks/>
        ObjectProperty,
        /// <remarks/>
        MethodParameter,
        /// <remarks/>
        Control,
        /// <remarks/>
        ControlProperty,
        /// <remarks/>
        ViewProperty,
        /// <remarks/>
        ViewSelection,
        /// <remarks/>
        SystemVariable = 8,
        /// <remarks/>
        WorkflowProcessProperty = 10,
        /// <remarks/>
        WorkflowProcessDataField,
        /// <remarks/>
        WorkflowProcessXmlField,
        /// <remarks/>
        WorkflowActivity = 41,
        /// <remarks/>
        WorkflowActivityProperty = 13,
        /// <remarks/>
        WorkflowActivityDataField,
        /// <remarks/>
        WorkflowActivityXmlField,
        /// <remarks/>
        WorkflowEventProperty,
        /// <remarks/>
        PanelProperty,
        /// <remarks/>
        FormProperty,
        /// <remarks/>
        FormParameter,
        /// <remarks/>
        Expression,
        /// <remarks/>
        ViewParameter = 34,
        /// <remarks/>
        EnvironmentField = 36,
        /// <remarks/>
        ItemState = 40,
        /// <remarks/>
        Value = 25,
        /// <remarks/>
        Result = 26,
        /// <remarks/>
        MailProperty = 27,
        /// <remarks/>
        MessageProperty = 28,
        /// <remarks/>
        ControlField = 37,
        /// <remarks/>
        View = 38,
        /// <remarks/>
        Form = 39,
        /// <remarks/>
        MethodReturnedProperty = 42,
    }
}
