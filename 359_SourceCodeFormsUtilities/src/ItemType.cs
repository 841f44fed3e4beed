namespace SourceCode.Forms.Utilities
{
    /// <summary>
    /// The kinds of design-time item that Item and ItemCollection describe; a collection of one kind is named after
    /// its plural.
    /// </summary>
    public enum ItemType
    {
        Unknown = 0,
        ActionExecutionType,
        ActionItemState,
        Activity,
        ActivityDataField,
        ActivityProperty,
        ActivityXmlField,
        Control,
        ControlEvent,
        ControlMethod,
        ControlMethodParameter,
        ControlProperty,
        ControlType,
        Event,
        Expression,
        FieldContext,
        Form,
        FormEvent,
        FormParameter,
        FormParameterEvent,
        FormState,
        Method,
        MethodOptionalProperty,
        MethodParameter,
        MethodRequiredProperty,
        MethodReturnedProperty,
        Object,
        ObjectAssociation,
        ObjectAssociationProperty,
        ObjectProperty,
        Panel,
        Process,
        ProcessDataField,
        ProcessFolder,
        ProcessInstance,
        ProcessItemReference,
        ProcessProperty,
        ProcessSet,
        ProcessXmlField,
        RenderMode,
        Result,
        SubForm,
        SubView,
        View,
        ViewField,
        ViewMethod,
        ViewParameter,
        ViewParameterEvent,
        // A SmartObject among the items a server (source) holds, as the process publisher reads them.
        SmartObject,
        // A view's source, and a SmartObject method an element of a form stands on, as the web designer reads them.
        Source,
        SmartObjectMethodReference
    }
}
