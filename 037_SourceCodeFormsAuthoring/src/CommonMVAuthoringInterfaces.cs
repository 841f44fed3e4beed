using System;
using System.Collections.Generic;
namespace SourceCode.Forms.Authoring
{
    public interface ITarget<TTargetType>
    {
        string TargetID { get; set; }
        string TargetName { get; set; }
        string TargetDisplayName { get; set; }

        TTargetType TargetType { get; set; }

        string TargetPathType { get; set; }
        string TargetPath { get; set; }
        string TargetPathName { get; set; }
        string TargetPathDisplayName { get; set; }

        Guid TargetInstanceGuid { get; set; }
        Guid TargetSubFormGuid { get; set; }
        Guid TargetSubFormInstanceGuid { get; set; }
    }
    public interface IValidationGroupContainer
    {
        ValidationGroupCollection ValidationGroups { get; }
    }
    public interface IXmlSerializableObject
    {
        void FromXml(string xml);
        string ToXml();
    }
    public enum LayoutType
    {
        Flow,
        Grid,
        Section
    }
    /// <summary>
    /// Indicates with which items should be layed out (used in a Prefixed and Suffixed panel)
    /// </summary>
    public enum PanelLayout
    {
        Rows,
        Columns
    }
    /// <summary>
    /// The XmlEnum names are the text written to XML, so a member can be renamed without changing
    /// stored documents, but changing one of these strings stops existing documents from reading
    /// back.
    /// </summary>
    public enum ParameterDataType
    {
        [System.Xml.Serialization.XmlEnum("txt")]
        Text,
        [System.Xml.Serialization.XmlEnum("bit")]
        Boolean,
        [System.Xml.Serialization.XmlEnum("dtm")]
        DateTime,
        [System.Xml.Serialization.XmlEnum("num")]
        Number
    }
    /// <summary>
    /// Implicit values run from V0 = 0 to V3 = 3, so new versions belong at the end to keep the
    /// existing numbers.
    /// </summary>
    public enum RenderVersion
    {
        V0,
        V1,
        V2,
        V3
    }
    public enum SectionType
    {
        Body,
        Header,
        Footer,
        ToolBar
    }
    /// <summary>
    /// Flags that can be combined; IsSystem | IsInternal gives 3.
    /// </summary>
    [System.Flags]
    public enum StyleProfileFlags
    {
        None = 0,
        IsSystem = 1,
        IsInternal = 2
    }
    /// <summary>
    /// Serialized as clr rather than as the member name.
    /// </summary>
    public enum StyleProfileVariableType
    {
        [System.Xml.Serialization.XmlEnum("clr")]
        Color
    }
    /// <summary>
    /// Flags that can be combined, e.g. IsSystem | AllowStandalone is 9; the value 32 is not
    /// assigned to any member.
    /// </summary>
    [System.Flags]
    public enum ViewFlags
    {
        None = 0,
        IsSystem = 1,
        IsInternal = 2,
        IsAnonymous = 4,
        AllowStandalone = 8,
        IsOffline = 16,
        IsGenerated = 64,
        IsUserModified = 128
    }
    public enum ViewSourceContextType
    {
        Primary,
        Association,
        External,
        None,
        PrimaryKeyProfile,
        // A source bound by the analyzer (part 359), with its own value.
        Binding = 5,
    }
    public enum ViewSourceType
    {
        Object,
        Process,
        WorklistItem,
        SmartObject,
        // Names the forms runtime service (part 251) gives, each with its own value.
        DataView = 4,
        StaticData = 5,
        Data = 6,
    }
    public enum ViewType
    {
        Capture,
        List,
        Content,
        CaptureList,
        Form,
        Workflow,
        Default,
        Context
    }
}
namespace SourceCode.Forms.Authoring.Eventing
{
    public enum ActionExecutionType
    {
        Synchronous,
        Asynchronous,
        Single,
        Parallel,
        Local,
        Sync,
        Always
    }
    /// <summary>
    /// Values are implicit from All = 0 to Unselected = 9; adding a member anywhere but the end
    /// renumbers those after it.
    /// </summary>
    public enum ActionItemState
    {
        None,
        All,
        Unchanged,
        Changed,
        Added,
        Removed,
        Selected,
        Checked,
        Unchecked,
        Custom,
        Unselected,
        // States the forms utilities' dependency analyzer (part 359) names, each with its own value.
        Enabled = 11,
        Under = 12,
        // States the forms utilities' rule helper (part 359) reads, each with its own value.
        Row = 13,
        AllRows = 14,
    }
    public enum ActionType
    {
        Transfer,
        Execute,
        Open,
        Popup,
        Navigate,
        Close,
        Cancel,
        List,
        Focus,
        Calculate,
        Validate,
        /// <summary>
        /// Validate takes 10 implicitly, so 11 is left unused; the members after this one count up
        /// from 12, e.g. Prompt is 13 and PopulateControl is 25, and inserting a member above would
        /// shift them.
        /// </summary>
        ExecuteWorkflow = 12,
        Prompt,
        Enable,
        Disable,
        SendMail,
        ShowMessage,
        ExecuteSharePoint,
        ApplyStyle,
        ExecuteControl,
        Continue,
        Exit,
        Handler,
        PopulateControl,
        CallServerMethod,
        ClientOnlyFunction,
        Condition,
        Data,
        ExecuteMethod,
        FormAction,
        IfFormMode,
        LoadFormExpression,
        Method,
        OpenDialog,
        OpenForm,
        OpenFormConditionally,
        OpenView,
        SetControlReadOnly,
        SetInitialWorkflowFields,
        SubForm,
        ViewAction,
        ViewParameter,
        View,
        Workflow,
        Folder,
        SetProperty,
        SessionContext,
        Label,
        SmartObject,
        // Names the forms runtime service (part 251) gives, each with its own value.
        CallSmartObjectMethod = 50,
        FormLifeCycle = 51,
        InitiateProcess = 52,
        OpnF = 53,
        OprF = 54,
        Srv = 55,
        UpdateSmartObject = 56,
        // Names the forms utilities' dependency analyzer (part 359) gives, each with its own value.
        ReturnWithMessage = 57,
        CloseForm = 58,
        ConnectSubForm = 59,
        OpenViewInstance = 60,
        ExecuteControlMethod = 61,
        Global = 62,
        GlobalExecutor = 63,
        // Sets the item parameters of a form (274's generated list forms), with its own value.
        SetParameters = 64,
        // Names the forms utilities' event stub helper (part 359) gives, each with its own value.
        CallSubForm = 65,
        CallSubmit = 66,
        IfThenElse = 67,
        // Names the forms utilities' rule helper (part 359) reads, each with its own value.
        Code = 68,
        RuleExit = 69,
        RuleContinue = 70,
        PopulateDataControl = 71,
        SubViewOpen = 72,
        SubViewClose = 73,
        MessageBoxQuestion = 74,
        MessageBox = 75,
        FormOpen = 76,
        DisableForm = 77,
        EnableForm = 78,
        ProcessAction = 79,
        ValidateCondition = 80,
        EditableList = 81,
        Email = 82,
        Document = 83,
        ControlMethodExecute = 84,
        HandlerAction = 85,
        CONTROL_HANDLER = 86,
        ActionExecute = 87,
    }
    /// <summary>
    /// Numbering starts at 1, so a default EventSourceType of 0 matches no member.
    /// </summary>
    public enum EventSourceType
    {
        Form = 1,
        View = 2,
        Control = 3,
        FormParameter = 4,
        ViewParameter = 5,
        Rule = 6,
        Parameter,
        Parent,
        System,
        // Names the forms runtime service (part 251) gives, each with its own value.
        InputParameter = 10,
        OutputParameter = 11,
        // A rule's event as the source of another event (part 359), with its own value.
        Event = 12,
    }
    public enum EventType
    {
        System,
        User,
        Custom,
        Event,
        FormInit,
        Page,
        Property,
        Standard,
        State,
        Unknown,
        Submit,
        Form,
        // Names the forms runtime service (part 251) gives, each with its own value.
        Control = 12,
        // A rule, as the forms utilities' dependency analyzer (part 359) tells it apart, with its own value.
        Rule = 13,
    }
    public enum HandlerType
    {
        conditional,
        If,
        Else,
        Error,
        ForEach,
        When,
        Client,
        // A handler that loops over an action's items, as the forms utilities' rule helper (part 359) names it.
        Action,
    }
    public interface IEventSource
    {
        Guid SourceID { get; }
        EventSourceType SourceType { get; }
    }
    interface IGlobalRulesInfoProvider
    {
        Form GetForm(Guid guid);
        View GetView(Guid guid);
        View GetView(Guid guid, bool ignoreExecuteRights);
    }
    /// <summary>
    /// Items point to a predecessor by Guid; a reference can be produced for, or merged into, a
    /// given view instance and subform.
    /// </summary>
    interface IPredecessorSortable<T>
    {
        Guid DefinitionGuid { get; }
        Guid PredecessorGuid { get; }
        bool IsReference { get; }
        T AsReference(Guid viewInstanceGuid, Guid subFormGuid);
        T MergeReference(T itemReferenced, Guid viewInstanceGuid, Guid subFormGuid);
    }
    public interface IStateContainer
    {
        StateCollection States { get; }
        State BaseState { get; }
        State DefaultState { get; set; }
    }
    /// <summary>
    /// Numbers here match MappingTargetType and PropertyExpressionSourceType for members with the
    /// same name, so keep any new value in step across the three enums; gaps such as 7, 9 and 21 to
    /// 24 are unassigned.
    /// </summary>
    public enum MappingSourceType
    {
        ViewField = 0,
        ObjectProperty = 1,
        MethodParameter = 2,
        Control = 3,
        ControlProperty = 4,
        ViewProperty = 5,
        ViewSelection = 6,
        SystemVariable = 8,
        WorkflowProcessProperty = 10,
        WorkflowProcessDataField = 11,
        WorkflowProcessXmlField = 12,
        WorkflowActivityProperty = 13,
        WorkflowActivityDataField = 14,
        WorkflowActivityXmlField = 15,
        WorkflowEventProperty = 16,
        PanelProperty = 17,
        FormProperty = 18,
        FormParameter = 19,
        Expression = 20,
        Value = 25,
        Result = 26,
        ProcessItemReference = 30,
        ViewSource = 31,
        ControlMethodResult = 33,
        ViewParameter = 34,
        EnvironmentField = 36,
        ControlField = 37,
        ActivityResult,
        Custom,
        FormConstant,
        Methods,
        MultiValue,
        Process,
        Property,
        SmartObject,
        SourceMappingCollection,
        SqiFormParam,
        View,
        Workflow,
        Action,
        ContainingFormParameter,
        ExternalDataField,
        ExternalXmlField,
        FormItemReference,
        ProcessDataField,
        ProcessProperty,
        ProcessXmlField,
        ServerMethod,
        CurrentWorkflowActivity,
        Load,
        ActionParameter,
        // Names the forms runtime service (part 251) gives, each with its own value.
        Com = 62,
        Data = 63,
        DtLc = 64,
        Entity = 65,
        Environment = 66,
        Inst = 67,
        Path = 68,
        Prm = 69,
        PrmC = 70,
        Prop = 71,
        Reference = 72,
        Str = 73,
        XO = 74,
        XOP = 75,
        // Names the forms utilities' dependency analyzer (part 359) gives, each with its own value.
        SourceValue = 76,
        Variable = 77,
    }
    /// <summary>
    /// Shares numbering with MappingSourceType, but MailProperty, MessageProperty and
    /// ControlMethodParameter exist only as targets, while Expression, ControlMethodResult and
    /// ControlField exist only as sources.
    /// </summary>
    public enum MappingTargetType
    {
        ViewField = 0,
        ObjectProperty = 1,
        MethodParameter = 2,
        Control = 3,
        ControlProperty = 4,
        ViewProperty = 5,
        ViewSelection = 6,
        SystemVariable = 8,
        WorkflowProcessProperty = 10,
        WorkflowProcessDataField = 11,
        WorkflowProcessXmlField = 12,
        WorkflowActivityProperty = 13,
        WorkflowActivityDataField = 14,
        WorkflowActivityXmlField = 15,
        WorkflowEventProperty = 16,
        PanelProperty = 17,
        FormProperty = 18,
        FormParameter = 19,
        Value = 25,
        Result = 26,
        MailProperty = 27,
        MessageProperty = 28,
        ProcessItemReference = 30,
        ViewSource = 31,
        ControlMethodParameter = 32,
        ViewParameter = 34,
        EnvironmentField = 36,
        Action,
        AllEvents,
        EventParam,
        Expression,
        List,
        ListParameter,
        Methods,
        ProjectParameters,
        View,
        Parameter,
        Grid,
        Method,
        Panel,
        // Names the forms runtime service (part 251) gives, each with its own value.
        Com = 50,
        Data = 51,
        Inst = 52,
        Path = 53,
        Prm = 54,
        PrmC = 55,
        Prop = 56,
        PropertyType = 57,
        XOP = 58,
        // A SmartObject property as the target of an action's parameter mapping (274, 287, 122).
        Property = 59,
        // A target the analyzer (part 359) leaves to the runtime, with its own value.
        Dynamic = 60,
    }
    public enum RenderMode
    {
        Normal,
        Offline
    }
}
namespace SourceCode.Forms.Authoring.Filters
{
    /// <summary>
    /// Values are powers of two, yet the type carries no Flags attribute; Any is -1, which has
    /// every bit set, so a bitwise test against Any matches every type.
    /// </summary>
    public enum ExpressionType
    {
        Unknown = 0,
        Boolean = 1,
        Text = 2,
        Number = 4,
        DateTime = 8,
        Guid = 16,
        Xml = 32,
        Date = 64,
        Time = 128,
        File = 256,
        Any = -1,
        Control = 512,
        SmartObject = 1024,
        Property = 2048
    }
    interface IExpressionVisitor
    {
        bool Visit(FunctionExpression expression);
        bool Visit(OperatorExpression expression);
        bool Visit(PropertyExpression expression);
        bool Visit(ValueExpression expression);
        bool Visit(LogicalExpression expression);
    }
    public enum OperatorArity
    {
        Nullary,
        Unary,
        Binary,
        Triadic,
        /// <summary>
        /// The first four members equal their operand count, from 0 to 3; -1 marks a variable
        /// number of operands.
        /// </summary>
        Variadic = -1
    }
    public enum OperatorType
    {
        Bracket,
        And,
        Or,
        Not,
        IsTrue,
        IsFalse,
        IsNull,
        IsNotNull,
        IsBlank,
        IsNotBlank,
        Equals,
        NotEquals,
        GreaterThanEquals,
        LessThanEquals,
        GreaterThan,
        LessThan,
        StartsWith,
        EndsWith,
        Contains,
        Plus,
        Minus,
        Multiply,
        Divide,
        Matches
    }
    /// <summary>
    /// Declaration order does not follow the values; WorkflowActivity is 41 although it sits among
    /// the 10 to 16 members, so rely on the explicit numbers, not on position.
    /// </summary>
    public enum PropertyExpressionSourceType
    {
        ViewField = 0,
        ObjectProperty = 1,
        MethodParameter = 2,
        Control = 3,
        ControlProperty = 4,
        ViewProperty = 5,
        ViewSelection = 6,
        SystemVariable = 8,
        WorkflowProcessProperty = 10,
        WorkflowProcessDataField = 11,
        WorkflowProcessXmlField = 12,
        WorkflowActivity = 41,
        WorkflowActivityProperty = 13,
        WorkflowActivityDataField = 14,
        WorkflowActivityXmlField = 15,
        WorkflowEventProperty = 16,
        PanelProperty = 17,
        FormProperty = 18,
        FormParameter = 19,
        Expression = 20,
        ViewParameter = 34,
        EnvironmentField = 36,
        ItemState = 40,
        Value = 25,
        Result = 26,
        MailProperty = 27,
        MessageProperty = 28,
        ControlField = 37,
        View = 38,
        Form = 39,
        MethodReturnedProperty = 42,
        Activity,
        Custom,
        Field,
        ItemBuffer,
        SqiFormParameter,
        Workflow,
        CurrentWorkflowActivity,
        WorkflowProcess,
        _Event,
        _ConstantValue,
        // Names the forms runtime service (part 251) gives, each with its own value.
        ContextObject = 53,
        ContextParameter = 54,
        Environment = 55,
        FormDataItems = 56,
        ProcessFact = 57,
        // Names the workflow forms wizards (part 186) give a rule condition, each with its own value.
        HostItemProperty = 58,
        WorkflowConstant = 59,
        Process = 60,
        // Names the forms utilities' dependency analyzer (part 359) gives, each with its own value.
        ViewInstance = 61,
        SubmitButtonParameters = 62,
        // Names the forms utilities' rule helper (part 359) reads, each with its own value.
        State = 63,
        ControlToManipulateId = 64,
        ViewDesigner = 65,
        FormParameterId = 66,
        ViewParameterId = 67,
        ConfigureActivityIdentifierActivityId = 68,
        Rule = 69,
        UrlParameter = 70,
    }
    public enum SortDirection
    {
        Ascending,
        Descending
    }
}
namespace SourceCode.Forms.Authoring.Styling
{
    public enum BorderStyle
    {
        None,
        Dotted,
        Dashed,
        Solid,
        Double,
        Groove,
        Ridge,
        Inset,
        WindowInset,
        Outset
    }
    public enum FontStyle
    {
        Normal,
        Italic
    }
    public enum FontWeight
    {
        Lighter,
        Normal,
        Bold,
        Bolder
    }
    public enum TextAlign
    {
        Left,
        Center,
        Right,
        Justify
    }
    public enum TextDecoration
    {
        None,
        Underline,
        Overline,
        LineThrough
    }
    /// <summary>
    /// No member has the value 0, so a default or uninitialised UnitType names no unit; declaration
    /// order also differs from the numeric order, which runs from Pixel at 1 to Ex at 9.
    /// </summary>
    public enum UnitType
    {
        Zero = 0,
        Cm = 6,
        Em = 8,
        Ex = 9,
        Inch = 4,
        Mm = 5,
        Percentage = 7,
        Pica = 3,
        Pixel = 1,
        Point = 2,
    }
    public enum VerticalAlign
    {
        Top,
        Middle,
        Bottom
    }
}
