using System;

namespace SourceCode.Forms.Utilities
{
    /// <summary>
    /// The kinds of items FormsHelper lists for a target; several kinds are combined as flags, and
    /// there are more kinds than an int holds. Names its callers give a kind already listed share its value.
    /// </summary>
    [Flags]
    public enum ResultTypes : long
    {
        None = 0,
        Objects = 1L << 0,
        ObjectProperties = 1L << 1,
        ObjectMethods = 1L << 2,
        ObjectAssociations = 1L << 3,
        ObjectAssociationProperties = 1L << 4,
        ObjectViews = 1L << 5,
        MethodInputs = 1L << 6,
        MethodRequiredProperties = 1L << 7,
        MethodOptionalProperties = 1L << 8,
        MethodRequiredParameters = 1L << 9,
        MethodOptionalParameters = 1L << 10,
        MethodResultProperties = 1L << 11,
        Views = 1L << 12,
        View = 1L << 13,
        ViewControls = 1L << 14,
        ViewListingControls = 1L << 15,
        ViewFields = 1L << 16,
        ViewMethods = 1L << 17,
        ViewEvents = 1L << 18,
        ViewExpressions = 1L << 19,
        ViewParameters = 1L << 20,
        ViewParameterEvents = 1L << 21,
        SubViews = 1L << 22,
        Forms = 1L << 23,
        Form = 1L << 24,
        FormControls = 1L << 25,
        FormListingControls = 1L << 26,
        FormViews = 1L << 27,
        FormPanels = 1L << 28,
        FormEvents = 1L << 29,
        FormExpressions = 1L << 30,
        FormParameters = 1L << 31,
        FormParameterEvents = 1L << 32,
        FormStates = 1L << 33,
        SubForms = 1L << 34,
        States = 1L << 35,
        Events = 1L << 36,
        Parameters = 1L << 37,
        Header = 1L << 38,
        ControlTypes = 1L << 39,
        ControlTypeEvents = 1L << 40,
        ControlFields = 1L << 41,
        ControlProperties = 1L << 42,
        ControlMethods = 1L << 43,
        ControlMethodParameters = 1L << 44,
        ControlObjects = 1L << 45,
        RenderModes = 1L << 46,
        ActionExecutionTypes = 1L << 47,
        ActionItemStates = 1L << 48,
        ProcessSets = 1L << 49,
        ProcessFolders = 1L << 50,
        Processes = 1L << 51,
        ProcessProperties = 1L << 52,
        ProcessDataFields = 1L << 53,
        ProcessXmlFields = 1L << 54,
        ProcessItemReferences = 1L << 55,
        Activities = 1L << 56,
        ActivitiesWithClientEvents = 1L << 57,
        ActivityProperties = 1L << 58,
        ActivityDataFields = 1L << 59,
        ActivityXmlFields = 1L << 60,
        // How the process publisher asks for an item's dependencies: with their overrides, separated by server, or only
        // the local ones.
        Overrides = 1L << 61,
        Separated = 1L << 62,
        Local = 1L << 63,
        // The names the web designer's framework, context plug-ins and forms web service ask by, for the same results.
        // A form's views, which carry their ids, instances and types, and which are the items the form references:
        ViewList = FormViews,
        ViewId = FormViews,
        Items = FormViews,
        InstanceGuid = FormViews,
        ResultType = FormViews,
        Reference = FormViews,
        // a form's controls and parameters:
        ControlList = FormControls,
        ParameterList = FormParameters,
        // a view's controls, their fields and properties, with their types:
        ViewControl = ViewControls,
        ViewControlField = ViewFields,
        ViewControlFieldType = ViewFields,
        ViewControlProperty = ControlProperties,
        ViewControlPropertyType = ControlProperties,
        // the SmartObjects a view stands on, its own and those its controls are bound to, and one item's own:
        Source = Objects | ControlObjects,
        Sources = Source,
        ViewSources = Source,
        ControlSources = ControlObjects,
        One = Local,
        // a view's actions and their mappings: its methods, events and parameters.
        ActionList = ViewMethods,
        ActionMappings = ViewMethods,
        ViewActionMappings = ViewEvents,
        ParameterMappings = ViewParameters
    }
}
