/*
 * Assigns a fixed integer to each kind of item the deployment package can look up, so a kind can
 * travel as a number and be cast back to its name. Each region owns a block that starts at a
 * multiple of 10000, from smart fields at 10000 up to eventing at 90000, after two negative
 * sentinels and two small values. Every value is written out, so reordering members changes no
 * number. No member is 0, yet default(LookupTypes) and any unset field of this type hold 0.
 * Enum.GetValues sorts by unsigned magnitude, so -2 and -1 come last.
 */
using System.Diagnostics.CodeAnalysis;

namespace SourceCode.WebDesigner.Framework.ObjectModel.Core.Deployment
{
    /// <summary>
    /// An enumeration of the Lookup types supported by the Deployment Package.
    /// </summary>
    /// <remarks>Any changes to this list need to be added to SourceCode/Source/Core/Configuration/LookupTypes.cs. Failure to update that enumeration will cause deployments to break, and developers to repeatedly update their local development environments.</remarks>
    public enum LookupTypes
    {

        /// <summary>
        /// Abstract XmlBaseComponent
        /// </summary>
        [SuppressMessage("Microsoft.Naming", "CA1709:IdentifiersShouldBeCasedCorrectly", MessageId = "AbstractBaseComponent")]
        AbstractBaseComponent = -2,

        /// <summary>
        /// No lookup type available or required.
        /// </summary>
        [SuppressMessage("Microsoft.Naming", "CA1709:IdentifiersShouldBeCasedCorrectly", MessageId = "NotApplicable")]
        NotApplicable = -1,


        /// <summary>
        /// Error Information
        /// </summary>
        [SuppressMessage("Microsoft.Naming", "CA1709:IdentifiersShouldBeCasedCorrectly", MessageId = "ErrorInformation")]
        ErrorInformation = 1,


        #region "Miscellaneous Forms 3.1"

        /// <summary>
        /// Set Folio
        /// </summary>
        [SuppressMessage("Microsoft.Naming", "CA1709:IdentifiersShouldBeCasedCorrectly", MessageId = "SetFolio")]
        SetFolio = 39,

        #endregion


        /// <summary>
        /// Smart Object Configuration
        /// </summary>
        [SuppressMessage("Microsoft.Naming", "CA1709:IdentifiersShouldBeCasedCorrectly", MessageId = "SmartObjectConfiguration")]
        SmartObjectConfiguration = 3031,


        #region SmartField

        /// <summary>
        /// Smart field kinds run from 10000 to 10031 with no gaps, so offset n in this block is
        /// (LookupTypes)(10000 + n); for example, casting 10005 gives SmartObjectSmartField. The
        /// SuppressMessage attribute on this and every following member only silences the CA1709
        /// casing rule for the identifier named in MessageId. It is conditional on the
        /// CODE_ANALYSIS symbol and changes neither the member's name nor its value.
        /// </summary>
        [SuppressMessage("Microsoft.Naming", "CA1709:IdentifiersShouldBeCasedCorrectly", MessageId = "DataFieldSmartField")]
        DataFieldSmartField = 10000,


        /// <summary>
        /// Offset 1 in the smart field block. Neighbours here differ by exactly one, so a new smart
        /// field kind can only take 10032 or higher without shifting existing numbers. Putting one
        /// in the middle would renumber every later member, and a cast from an old number would
        /// then give a different name.
        /// </summary>
        [SuppressMessage("Microsoft.Naming", "CA1709:IdentifiersShouldBeCasedCorrectly", MessageId = "EnvironmentSmartField")]
        EnvironmentSmartField = 10001,


        /// <summary>
        /// Value 10002. InlineFunctionParameters at 10017 is a separate member with its own number,
        /// so the two never compare equal even though their names share a prefix.
        /// </summary>
        [SuppressMessage("Microsoft.Naming", "CA1709:IdentifiersShouldBeCasedCorrectly", MessageId = "InlineFunctionSmartField")]
        InlineFunctionSmartField = 10002,

        /// <summary>
        /// Value 10003, offset 3 in the smart field block.
        /// </summary>
        [SuppressMessage("Microsoft.Naming", "CA1709:IdentifiersShouldBeCasedCorrectly", MessageId = "WorkflowSmartField")]
        WorkflowSmartField = 10003,

        /// <summary>
        /// Value 10004; the next value, 10005, is the first of the SmartObjectSmartField family,
        /// which continues at 10025 to 10029.
        /// </summary>
        [SuppressMessage("Microsoft.Naming", "CA1709:IdentifiersShouldBeCasedCorrectly", MessageId = "TextSmartField")]
        TextSmartField = 10004,

        /// <summary>
        /// Value 10005. The related SmartObjectSmartFieldMethod, Parameter, Property, Filter and
        /// MethodFilter members are not adjacent but sit at 10025 to 10029, so any range test meant
        /// to catch the whole family needs both 10005 and 10025 to 10029.
        /// </summary>
        [SuppressMessage("Microsoft.Naming", "CA1709:IdentifiersShouldBeCasedCorrectly", MessageId = "SmartObjectSmartField")]
        SmartObjectSmartField = 10005,


        /// <summary>
        /// Value 10006. FormControlSmartField, FormParameterSmartField and
        /// FormSystemValueSmartField are spelled without the "s" and sit much later at 10022 to
        /// 10024.
        /// </summary>
        [SuppressMessage("Microsoft.Naming", "CA1709:IdentifiersShouldBeCasedCorrectly", MessageId = "FormsSmartField")]
        FormsSmartField = 10006,

        /// <summary>
        /// Value 10007, offset 7 in the smart field block.
        /// </summary>
        [SuppressMessage("Microsoft.Naming", "CA1709:IdentifiersShouldBeCasedCorrectly", MessageId = "ClientContextSmartField")]
        ClientContextSmartField = 10007,

        /// <summary>
        /// ExpressionField has no "SmartField" in its name, but at 10008 it lies inside the 10000
        /// block, so a range check on the value counts it as a smart field kind.
        /// </summary>
        [SuppressMessage("Microsoft.Naming", "CA1709:IdentifiersShouldBeCasedCorrectly", MessageId = "ExpressionField")]
        ExpressionField = 10008,

        /// <summary>
        /// Value 10009, offset 9 in the smart field block.
        /// </summary>
        [SuppressMessage("Microsoft.Naming", "CA1709:IdentifiersShouldBeCasedCorrectly", MessageId = "WorkItemContextSmartField")]
        WorkItemContextSmartField = 10009,

        /// <summary>
        /// FormsControlSmartField (10010) and FormControlSmartField (10022) differ by one letter
        /// but are distinct values. Parsing a name or comparing by name needs the exact spelling to
        /// get the intended one of the two.
        /// </summary>
        [SuppressMessage("Microsoft.Naming", "CA1709:IdentifiersShouldBeCasedCorrectly", MessageId = "FormsControlSmartField")]
        FormsControlSmartField = 10010,

        /// <summary>
        /// Value 10011. ItemReferences and ItemReferenceProperty are separate members at 50008 and
        /// 50009 in the Datafield block.
        /// </summary>
        [SuppressMessage("Microsoft.Naming", "CA1709:IdentifiersShouldBeCasedCorrectly", MessageId = "ItemReferenceSmartField")]
        ItemReferenceSmartField = 10011,

        /// <summary>
        /// Value 10012, offset 12 in the smart field block.
        /// </summary>
        [SuppressMessage("Microsoft.Naming", "CA1709:IdentifiersShouldBeCasedCorrectly", MessageId = "UserSmartField")]
        UserSmartField = 10012,

        /// <summary>
        /// Value 10013, directly followed by HtmlElementFieldAttribute at 10014.
        /// </summary>
        [SuppressMessage("Microsoft.Naming", "CA1709:IdentifiersShouldBeCasedCorrectly", MessageId = "HtmlElementField")]
        HtmlElementField = 10013,

        /// <summary>
        /// Value 10014, one more than HtmlElementField.
        /// </summary>
        [SuppressMessage("Microsoft.Naming", "CA1709:IdentifiersShouldBeCasedCorrectly", MessageId = "HtmlElementFieldAttribute")]
        HtmlElementFieldAttribute = 10014,

        /// <summary>
        /// Value 10015, offset 15 in the smart field block.
        /// </summary>
        [SuppressMessage("Microsoft.Naming", "CA1709:IdentifiersShouldBeCasedCorrectly", MessageId = "AttachmentField")]
        AttachmentField = 10015,

        /// <summary>
        /// Value 10016, offset 16 in the smart field block.
        /// </summary>
        [SuppressMessage("Microsoft.Naming", "CA1709:IdentifiersShouldBeCasedCorrectly", MessageId = "DateTimeField")]
        DateTimeField = 10016,

        /// <summary>
        /// Value 10017, distinct from InlineFunctionSmartField at 10002.
        /// </summary>
        [SuppressMessage("Microsoft.Naming", "CA1709:IdentifiersShouldBeCasedCorrectly", MessageId = "InlineFunctionParameters")]
        InlineFunctionParameters = 10017,

        /// <summary>
        /// Value 10018. SmartWizardField belongs to this block, while members named SmartWizard...
        /// with other suffixes use the 60000 block and SmartWizardEvent uses 30011.
        /// </summary>
        [SuppressMessage("Microsoft.Naming", "CA1709:IdentifiersShouldBeCasedCorrectly", MessageId = "SmartWizardField")]
        SmartWizardField = 10018,

        /// <summary>
        /// Value 10019. This shares offset 19 with ClientEventConfigurationAction at 30019, but the
        /// two are separate values in separate blocks, so one never equals the other.
        /// </summary>
        [SuppressMessage("Microsoft.Naming", "CA1709:IdentifiersShouldBeCasedCorrectly", MessageId = "ClientEventConfigurationActionReferenceField")]
        ClientEventConfigurationActionReferenceField = 10019,

        /// <summary>
        /// Value 10020, offset 20 in the smart field block.
        /// </summary>
        [SuppressMessage("Microsoft.Naming", "CA1709:IdentifiersShouldBeCasedCorrectly", MessageId = "XmlField")]
        XmlField = 10020,

        /// <summary>
        /// Value 10021, offset 21 in the smart field block.
        /// </summary>
        [SuppressMessage("Microsoft.Naming", "CA1709:IdentifiersShouldBeCasedCorrectly", MessageId = "VotingOutcomeField")]
        VotingOutcomeField = 10021,

        /// <summary>
        /// Value 10022, distinct from FormsControlSmartField at 10010. Here begin three consecutive
        /// Form... members running to 10024.
        /// </summary>
        [SuppressMessage("Microsoft.Naming", "CA1709:IdentifiersShouldBeCasedCorrectly", MessageId = "FormControlSmartField")]
        FormControlSmartField = 10022,

        /// <summary>
        /// Value 10023. FormParameter in the event block is a separate member at 30018.
        /// </summary>
        [SuppressMessage("Microsoft.Naming", "CA1709:IdentifiersShouldBeCasedCorrectly", MessageId = "FormParameterSmartField")]
        FormParameterSmartField = 10023,

        /// <summary>
        /// Value 10024, the last of the three Form... members.
        /// </summary>
        [SuppressMessage("Microsoft.Naming", "CA1709:IdentifiersShouldBeCasedCorrectly", MessageId = "FormSystemValueSmartField")]
        FormSystemValueSmartField = 10024,

        /// <summary>
        /// Values 10025 to 10029 extend the SmartObjectSmartField family that begins at 10005; this
        /// one is offset 25.
        /// </summary>
        [SuppressMessage("Microsoft.Naming", "CA1709:IdentifiersShouldBeCasedCorrectly", MessageId = "SmartObjectSmartFieldMethod")]
        SmartObjectSmartFieldMethod = 10025,

        /// <summary>
        /// Value 10026, offset 26 in the smart field block.
        /// </summary>
        [SuppressMessage("Microsoft.Naming", "CA1709:IdentifiersShouldBeCasedCorrectly", MessageId = "SmartObjectSmartFieldParameter")]
        SmartObjectSmartFieldParameter = 10026,

        /// <summary>
        /// Value 10027, offset 27 in the smart field block.
        /// </summary>
        [SuppressMessage("Microsoft.Naming", "CA1709:IdentifiersShouldBeCasedCorrectly", MessageId = "SmartObjectSmartFieldProperty")]
        SmartObjectSmartFieldProperty = 10027,

        /// <summary>
        /// Value 10028, offset 28 in the smart field block.
        /// </summary>
        [SuppressMessage("Microsoft.Naming", "CA1709:IdentifiersShouldBeCasedCorrectly", MessageId = "SmartObjectSmartFieldFilter")]
        SmartObjectSmartFieldFilter = 10028,

        /// <summary>
        /// Value 10029, the last SmartObjectSmartField... member.
        /// </summary>
        [SuppressMessage("Microsoft.Naming", "CA1709:IdentifiersShouldBeCasedCorrectly", MessageId = "SmartObjectSmartFieldMethodFilter")]
        SmartObjectSmartFieldMethodFilter = 10029,

        /// <summary>
        /// Value 10030, offset 30 in the smart field block.
        /// </summary>
        [SuppressMessage("Microsoft.Naming", "CA1709:IdentifiersShouldBeCasedCorrectly", MessageId = "FormulaField")]
        FormulaField = 10030,

        /// <summary>
        /// Value 10031 is the highest smart field number, so the next free one in this block is
        /// 10032.
        /// </summary>
        [SuppressMessage("Microsoft.Naming", "CA1709:IdentifiersShouldBeCasedCorrectly", MessageId = "ConditionalField")]
        ConditionalField = 10031,

        #endregion



        #region ProcessDefinition

        /// <summary>
        /// Process definition kinds take 20000 to 20003 without gaps; the next free value is 20004.
        /// </summary>
        [SuppressMessage("Microsoft.Naming", "CA1709:IdentifiersShouldBeCasedCorrectly", MessageId = "DefaultProcessDefinition")]
        DefaultProcessDefinition = 20000,


        /// <summary>
        /// Value 20001, offset 1 in the process definition block.
        /// </summary>
        [SuppressMessage("Microsoft.Naming", "CA1709:IdentifiersShouldBeCasedCorrectly", MessageId = "SharePointProcessDefinition")]
        SharePointProcessDefinition = 20001,


        /// <summary>
        /// Value 20002, offset 2 in the process definition block.
        /// </summary>
        [SuppressMessage("Microsoft.Naming", "CA1709:IdentifiersShouldBeCasedCorrectly", MessageId = "FormsProcessDefinition")]
        FormsProcessDefinition = 20002,

        /// <summary>
        /// Value 20003 is the last process definition member.
        /// </summary>
        [SuppressMessage("Microsoft.Naming", "CA1709:IdentifiersShouldBeCasedCorrectly", MessageId = "WorkflowErrorEventProcessDefinition")]
        WorkflowErrorEventProcessDefinition = 20003,

        #endregion




        #region Event

        /// <summary>
        /// Event kinds run contiguously from 30000 to 30030, with no gaps. An event member and its
        /// configuration usually sit side by side, as here at 30000 and 30001.
        /// </summary>
        [SuppressMessage("Microsoft.Naming", "CA1709:IdentifiersShouldBeCasedCorrectly", MessageId = "SetDataFieldsEvent")]
        SetDataFieldsEvent = 30000,


        /// <summary>
        /// Value 30001, one above SetDataFieldsEvent.
        /// </summary>
        [SuppressMessage("Microsoft.Naming", "CA1709:IdentifiersShouldBeCasedCorrectly", MessageId = "SetDataFieldsEventConfiguration")]
        SetDataFieldsEventConfiguration = 30001,

        /// <summary>
        /// Value 30002, followed by DataFieldMappingInstance at 30003.
        /// </summary>
        [SuppressMessage("Microsoft.Naming", "CA1709:IdentifiersShouldBeCasedCorrectly", MessageId = "DataFieldMappingsCollection")]
        DataFieldMappingsCollection = 30002,

        /// <summary>
        /// Value 30003, offset 3 in the event block.
        /// </summary>
        [SuppressMessage("Microsoft.Naming", "CA1709:IdentifiersShouldBeCasedCorrectly", MessageId = "DataFieldMappingInstance")]
        DataFieldMappingInstance = 30003,



        /// <summary>
        /// The email event group is three consecutive values: event 30004, UI 30005, configuration
        /// 30006.
        /// </summary>
        [SuppressMessage("Microsoft.Naming", "CA1709:IdentifiersShouldBeCasedCorrectly", MessageId = "EmailEvent")]
        EmailEvent = 30004,

        /// <summary>
        /// Value 30005, between EmailEvent and EmailEventConfiguration.
        /// </summary>
        [SuppressMessage("Microsoft.Naming", "CA1709:IdentifiersShouldBeCasedCorrectly", MessageId = "EmailEventUI")]
        EmailEventUI = 30005,

        /// <summary>
        /// Value 30006, the last of the email group.
        /// </summary>
        [SuppressMessage("Microsoft.Naming", "CA1709:IdentifiersShouldBeCasedCorrectly", MessageId = "EmailEventConfiguration")]
        EmailEventConfiguration = 30006,



        /// <summary>
        /// Value 30007. SetFolio at 39 is a separate member outside every 10000 block, so the two
        /// never compare equal.
        /// </summary>
        [SuppressMessage("Microsoft.Naming", "CA1709:IdentifiersShouldBeCasedCorrectly", MessageId = "SetFolioEvent")]
        SetFolioEvent = 30007,



        /// <summary>
        /// Value 30008, one above SetFolioEvent.
        /// </summary>
        [SuppressMessage("Microsoft.Naming", "CA1709:IdentifiersShouldBeCasedCorrectly", MessageId = "SetFolioEventConfiguration")]
        SetFolioEventConfiguration = 30008,




        /// <summary>
        /// Value 30009. Other ClientEvent... members are spread out: configuration at 30010, the
        /// three form variants at 30015 to 30017, the configuration action at 30019 and the basic
        /// task form at 30030.
        /// </summary>
        [SuppressMessage("Microsoft.Naming", "CA1709:IdentifiersShouldBeCasedCorrectly", MessageId = "ClientEvent")]
        ClientEvent = 30009,


        /// <summary>
        /// Value 30010, one above ClientEvent.
        /// </summary>
        [SuppressMessage("Microsoft.Naming", "CA1709:IdentifiersShouldBeCasedCorrectly", MessageId = "ClientEventConfiguration")]
        ClientEventConfiguration = 30010,


        /// <summary>
        /// Value 30011. The matching configuration is at 30012, but SmartWizardEventUI is far off
        /// at 30027 and SmartWizardEventUIConfig at 30029.
        /// </summary>
        [SuppressMessage("Microsoft.Naming", "CA1709:IdentifiersShouldBeCasedCorrectly", MessageId = "SmartWizardEvent")]
        SmartWizardEvent = 30011,


        /// <summary>
        /// Value 30012, one above SmartWizardEvent.
        /// </summary>
        [SuppressMessage("Microsoft.Naming", "CA1709:IdentifiersShouldBeCasedCorrectly", MessageId = "SmartWizardEventConfiguration")]
        SmartWizardEventConfiguration = 30012,


        /// <summary>
        /// Value 30013, followed by its configuration at 30014.
        /// </summary>
        [SuppressMessage("Microsoft.Naming", "CA1709:IdentifiersShouldBeCasedCorrectly", MessageId = "DefaultEvent")]
        DefaultEvent = 30013,


        /// <summary>
        /// Value 30014, offset 14 in the event block.
        /// </summary>
        [SuppressMessage("Microsoft.Naming", "CA1709:IdentifiersShouldBeCasedCorrectly", MessageId = "DefaultEventConfiguration")]
        DefaultEventConfiguration = 30014,


        /// <summary>
        /// Values 30015 to 30017 are three consecutive client event form variants; this is the
        /// first.
        /// </summary>
        [SuppressMessage("Microsoft.Naming", "CA1709:IdentifiersShouldBeCasedCorrectly", MessageId = "ClientEventCustomForm")]
        ClientEventCustomForm = 30015,

        /// <summary>
        /// Value 30016, the second client event form variant.
        /// </summary>
        [SuppressMessage("Microsoft.Naming", "CA1709:IdentifiersShouldBeCasedCorrectly", MessageId = "ClientEventSmartForm")]
        ClientEventSmartForm = 30016,

        /// <summary>
        /// Value 30017, the third client event form variant.
        /// </summary>
        [SuppressMessage("Microsoft.Naming", "CA1709:IdentifiersShouldBeCasedCorrectly", MessageId = "ClientEventSharePointForm")]
        ClientEventSharePointForm = 30017,


        /// <summary>
        /// Value 30018, distinct from FormParameterSmartField at 10023.
        /// </summary>
        [SuppressMessage("Microsoft.Naming", "CA1709:IdentifiersShouldBeCasedCorrectly", MessageId = "FormParameter")]
        FormParameter = 30018,

        /// <summary>
        /// Value 30019. It shares offset 19 with ClientEventConfigurationActionReferenceField at
        /// 10019, but the values differ.
        /// </summary>
        [SuppressMessage("Microsoft.Naming", "CA1709:IdentifiersShouldBeCasedCorrectly", MessageId = "ClientEventConfigurationAction")]
        ClientEventConfigurationAction = 30019,

        /// <summary>
        /// Value 30020. ActivityDestinationSetLinkedReference, also a linked reference, is at
        /// 30024.
        /// </summary>
        [SuppressMessage("Microsoft.Naming", "CA1709:IdentifiersShouldBeCasedCorrectly", MessageId = "ActivityOutcomeLinkedReference")]
        ActivityOutcomeLinkedReference = 30020,


        /// <summary>
        /// The call sub-workflow group is event 30021, configuration 30022 and UI 30023. Note the
        /// order differs from the email group, where UI comes before configuration.
        /// </summary>
        [SuppressMessage("Microsoft.Naming", "CA1709:IdentifiersShouldBeCasedCorrectly", MessageId = "CallSubWorkflowEvent")]
        CallSubWorkflowEvent = 30021,

        /// <summary>
        /// Value 30022, between CallSubWorkflowEvent and CallSubWorkflowEventUI.
        /// </summary>
        [SuppressMessage("Microsoft.Naming", "CA1709:IdentifiersShouldBeCasedCorrectly", MessageId = "CallSubWorkflowEventConfiguration")]
        CallSubWorkflowEventConfiguration = 30022,

        /// <summary>
        /// Value 30023, the last of the call sub-workflow group.
        /// </summary>
        [SuppressMessage("Microsoft.Naming", "CA1709:IdentifiersShouldBeCasedCorrectly", MessageId = "CallSubWorkflowEventUI")]
        CallSubWorkflowEventUI = 30023,

        /// <summary>
        /// Value 30024, offset 24 in the event block.
        /// </summary>
        [SuppressMessage("Microsoft.Naming", "CA1709:IdentifiersShouldBeCasedCorrectly", MessageId = "ActivityDestinationSetLinkedReference")]
        ActivityDestinationSetLinkedReference = 30024,

        /// <summary>
        /// Value 30025, followed by ActivityExpectedDuration at 30026. Both belong to the event
        /// block, not the 40000 activity block, despite their names.
        /// </summary>
        [SuppressMessage("Microsoft.Naming", "CA1709:IdentifiersShouldBeCasedCorrectly", MessageId = "ActivityDeadline")]
        ActivityDeadline = 30025,

        /// <summary>
        /// Value 30026, offset 26 in the event block.
        /// </summary>
        [SuppressMessage("Microsoft.Naming", "CA1709:IdentifiersShouldBeCasedCorrectly", MessageId = "ActivityExpectedDuration")]
        ActivityExpectedDuration = 30026,

        /// <summary>
        /// Value 30027, well apart from SmartWizardEvent at 30011.
        /// </summary>
        [SuppressMessage("Microsoft.Naming", "CA1709:IdentifiersShouldBeCasedCorrectly", MessageId = "SmartWizardEventUI")]
        SmartWizardEventUI = 30027,

        /// <summary>
        /// IClientEventUI is an ordinary enum constant with value 30028; like the other members,
        /// its casing warning is suppressed by name.
        /// </summary>
        [SuppressMessage("Microsoft.Naming", "CA1709:IdentifiersShouldBeCasedCorrectly", MessageId = "IClientEventUI")]
        IClientEventUI = 30028,


        /// <summary>
        /// Value 30029, offset 29 in the event block.
        /// </summary>
        [SuppressMessage("Microsoft.Naming", "CA1709:IdentifiersShouldBeCasedCorrectly", MessageId = "SmartWizardEventUIConfig")]
        SmartWizardEventUIConfig = 30029,


        /// <summary>
        /// Value 30030 is the highest event number, so the next free one in this block is 30031.
        /// </summary>
        [SuppressMessage("Microsoft.Naming", "CA1709:IdentifiersShouldBeCasedCorrectly", MessageId = "ClientEventBasicTaskForm")]
        ClientEventBasicTaskForm = 30030,

        #endregion

        #region Activity


        /// <summary>
        /// Activity kinds run contiguously from 40000 to 40014.
        /// </summary>
        [SuppressMessage("Microsoft.Naming", "CA1709:IdentifiersShouldBeCasedCorrectly", MessageId = "DefaultActivity")]
        DefaultActivity = 40000,


        /// <summary>
        /// Value 40001, one above DefaultActivity. DefaultActivityUI is not adjacent but at 40009.
        /// </summary>
        [SuppressMessage("Microsoft.Naming", "CA1709:IdentifiersShouldBeCasedCorrectly", MessageId = "DefaultActivityConfiguration")]
        DefaultActivityConfiguration = 40001,


        /// <summary>
        /// Value 40002. StartActivity has no configuration member in this block, unlike
        /// EndActivity, which is followed by its configuration.
        /// </summary>
        [SuppressMessage("Microsoft.Naming", "CA1709:IdentifiersShouldBeCasedCorrectly", MessageId = "StartActivity")]
        StartActivity = 40002,


        /// <summary>
        /// Value 40003, followed by EndActivityConfiguration at 40004.
        /// </summary>
        [SuppressMessage("Microsoft.Naming", "CA1709:IdentifiersShouldBeCasedCorrectly", MessageId = "EndActivity")]
        EndActivity = 40003,


        /// <summary>
        /// Value 40004, offset 4 in the activity block.
        /// </summary>
        [SuppressMessage("Microsoft.Naming", "CA1709:IdentifiersShouldBeCasedCorrectly", MessageId = "EndActivityConfiguration")]
        EndActivityConfiguration = 40004,


        /// <summary>
        /// Value 40005, followed by its configuration at 40006.
        /// </summary>
        [SuppressMessage("Microsoft.Naming", "CA1709:IdentifiersShouldBeCasedCorrectly", MessageId = "TimerActivity")]
        TimerActivity = 40005,


        /// <summary>
        /// Value 40006, offset 6 in the activity block.
        /// </summary>
        [SuppressMessage("Microsoft.Naming", "CA1709:IdentifiersShouldBeCasedCorrectly", MessageId = "TimerActivityConfiguration")]
        TimerActivityConfiguration = 40006,


        /// <summary>
        /// Value 40007, followed by its configuration at 40008.
        /// </summary>
        [SuppressMessage("Microsoft.Naming", "CA1709:IdentifiersShouldBeCasedCorrectly", MessageId = "SplitActivity")]
        SplitActivity = 40007,


        /// <summary>
        /// Value 40008, offset 8 in the activity block.
        /// </summary>
        [SuppressMessage("Microsoft.Naming", "CA1709:IdentifiersShouldBeCasedCorrectly", MessageId = "SplitActivityConfiguration")]
        SplitActivityConfiguration = 40008,


        /// <summary>
        /// Value 40009, separated from DefaultActivity (40000) and its configuration (40001) by the
        /// timer and split members.
        /// </summary>
        [SuppressMessage("Microsoft.Naming", "CA1709:IdentifiersShouldBeCasedCorrectly", MessageId = "DefaultActivityUI")]
        DefaultActivityUI = 40009,


        /// <summary>
        /// Value 40010, followed by its configuration at 40011.
        /// </summary>
        [SuppressMessage("Microsoft.Naming", "CA1709:IdentifiersShouldBeCasedCorrectly", MessageId = "MergeActivity")]
        MergeActivity = 40010,


        /// <summary>
        /// Value 40011, offset 11 in the activity block.
        /// </summary>
        [SuppressMessage("Microsoft.Naming", "CA1709:IdentifiersShouldBeCasedCorrectly", MessageId = "MergeActivityConfiguration")]
        MergeActivityConfiguration = 40011,

        /// <summary>
        /// Value 40012. NodePort at 50003 is a separate member in the Datafield block.
        /// </summary>
        [SuppressMessage("Microsoft.Naming", "CA1709:IdentifiersShouldBeCasedCorrectly", MessageId = "ActivityPort")]
        ActivityPort = 40012,

        /// <summary>
        /// Value 40013. Line itself is a separate member at 50002.
        /// </summary>
        [SuppressMessage("Microsoft.Naming", "CA1709:IdentifiersShouldBeCasedCorrectly", MessageId = "LineConfiguration")]
        LineConfiguration = 40013,

       
        /// <summary>
        /// Value 40014 is the last activity number, so the next free one in this block is 40015.
        /// </summary>
        [SuppressMessage("Microsoft.Naming", "CA1709:IdentifiersShouldBeCasedCorrectly", MessageId = "DecisionActivityConfiguration")]
        DecisionActivityConfiguration = 40014,
        #endregion


        #region Datafield

        /// <summary>
        /// The Datafield block runs contiguously from 50000 to 50013. Besides the data field
        /// definition, it holds process, line, port, wizard tab and reference kinds, so a range
        /// check on 50000 to 59999 takes in all of these.
        /// </summary>
        [SuppressMessage("Microsoft.Naming", "CA1709:IdentifiersShouldBeCasedCorrectly", MessageId = "DataFieldDefinition")]
        DataFieldDefinition = 50000,

        /// <summary>
        /// Value 50001, distinct from the process definition kinds at 20000 to 20003.
        /// </summary>
        [SuppressMessage("Microsoft.Naming", "CA1709:IdentifiersShouldBeCasedCorrectly", MessageId = "Process")]
        Process = 50001,

        /// <summary>
        /// Value 50002, offset 2 in the Datafield block.
        /// </summary>
        [SuppressMessage("Microsoft.Naming", "CA1709:IdentifiersShouldBeCasedCorrectly", MessageId = "Line")]
        Line = 50002,

        /// <summary>
        /// Value 50003, offset 3 in the Datafield block.
        /// </summary>
        [SuppressMessage("Microsoft.Naming", "CA1709:IdentifiersShouldBeCasedCorrectly", MessageId = "NodePort")]
        NodePort = 50003,

                /// <summary>
                /// Value 50004, three above Process at 50001.
                /// </summary>
                [SuppressMessage("Microsoft.Naming", "CA1709:IdentifiersShouldBeCasedCorrectly", MessageId = "ProcessUI")]
        ProcessUI = 50004,

        /// <summary>
        /// Value 50005. Unlike the smart wizard kinds at 60000 and above, it sits in the Datafield
        /// block.
        /// </summary>
        [SuppressMessage("Microsoft.Naming", "CA1709:IdentifiersShouldBeCasedCorrectly", MessageId = "WizardDefinition")]
        WizardDefinition = 50005,

        /// <summary>
        /// Value 50006, followed by WizardTabObjectModel at 50007.
        /// </summary>
        [SuppressMessage("Microsoft.Naming", "CA1709:IdentifiersShouldBeCasedCorrectly", MessageId = "WizardTab")]
        WizardTab = 50006,

        /// <summary>
        /// Value 50007. WizardTabThirdPanel is not adjacent but at 50010.
        /// </summary>
        [SuppressMessage("Microsoft.Naming", "CA1709:IdentifiersShouldBeCasedCorrectly", MessageId = "WizardTabObjectModel")]
        WizardTabObjectModel = 50007,

        /// <summary>
        /// Value 50008, followed by ItemReferenceProperty at 50009.
        /// </summary>
        [SuppressMessage("Microsoft.Naming", "CA1709:IdentifiersShouldBeCasedCorrectly", MessageId = "ItemReferences")]
        ItemReferences = 50008,

        /// <summary>
        /// Value 50009, offset 9 in the Datafield block.
        /// </summary>
        [SuppressMessage("Microsoft.Naming", "CA1709:IdentifiersShouldBeCasedCorrectly", MessageId = "ItemReferenceProperty")]
        ItemReferenceProperty = 50009,

        /// <summary>
        /// Value 50010, offset 10 in the Datafield block.
        /// </summary>
        [SuppressMessage("Microsoft.Naming", "CA1709:IdentifiersShouldBeCasedCorrectly", MessageId = "WizardTabThirdPanel")]
        WizardTabThirdPanel = 50010,

        /// <summary>
        /// Value 50011. SmartWizardListOptionsControl is a separate member at 60042.
        /// </summary>
        [SuppressMessage("Microsoft.Naming", "CA1709:IdentifiersShouldBeCasedCorrectly", MessageId = "SmartObjectListOptions")]
        SmartObjectListOptions = 50011,

        /// <summary>
        /// Value 50012. SmartWizardExceptions is a separate member at 60037.
        /// </summary>
        [SuppressMessage("Microsoft.Naming", "CA1709:IdentifiersShouldBeCasedCorrectly", MessageId = "ExceptionSettings")]
        ExceptionSettings = 50012,

        /// <summary>
        /// Value 50013 ends the Datafield block. The smart wizard block that follows starts at
        /// 60000 but skips 60005, 60011, 60012, 60014, 60034 and 60036. A cast from one of those
        /// gives an unnamed value, and Enum.IsDefined returns false for it.
        /// </summary>
        [SuppressMessage("Microsoft.Naming", "CA1709:IdentifiersShouldBeCasedCorrectly", MessageId = "ExternalReferencePropertyReference")]
        ExternalReferencePropertyReference = 50013,

        #endregion


        #region SmartWizard

        /// <summary>
        /// Smart Wizard Control Values
        /// </summary>
        [SuppressMessage("Microsoft.Naming", "CA1709:IdentifiersShouldBeCasedCorrectly", MessageId = "SmartWizardControlValues")]
        SmartWizardControlValues = 60000,

        /// <summary>
        /// Smart Wizard Definition
        /// </summary>
        [SuppressMessage("Microsoft.Naming", "CA1709:IdentifiersShouldBeCasedCorrectly", MessageId = "SmartWizardDefinition")]
        SmartWizardDefinition = 60001,

        /// <summary>
        /// Smart Wizard Pages Definition
        /// </summary>
        [SuppressMessage("Microsoft.Naming", "CA1709:IdentifiersShouldBeCasedCorrectly", MessageId = "SmartWizardPages")]
        SmartWizardPages = 60002,

        /// <summary>
        /// Smart Wizard Control
        /// </summary>
        [SuppressMessage("Microsoft.Naming", "CA1709:IdentifiersShouldBeCasedCorrectly", MessageId = "SmartWizardControl")]
        SmartWizardControl = 60003,

        /// <summary>
        /// Smart Wizard Control -- Asset editor
        /// </summary>
        [SuppressMessage("Microsoft.Naming", "CA1709:IdentifiersShouldBeCasedCorrectly", MessageId = "SmartWizardAssetControl")]
        SmartWizardAssetControl = 60004,

        /// <summary>
        /// Smart Wizard Control -- ButtonType
        /// </summary>
        [SuppressMessage("Microsoft.Naming", "CA1709:IdentifiersShouldBeCasedCorrectly", MessageId = "SmartWizardButtonControl")]
        SmartWizardButtonControl = 60006,

        /// <summary>
        /// Smart Wizard Control -- CheckboxType
        /// </summary>
        [SuppressMessage("Microsoft.Naming", "CA1709:IdentifiersShouldBeCasedCorrectly", MessageId = "SmartWizardCheckBoxControl")]
        SmartWizardCheckBoxControl = 60007,

        /// <summary>
        /// Smart Wizard Control -- ComboboxType
        /// </summary>
        [SuppressMessage("Microsoft.Naming", "CA1709:IdentifiersShouldBeCasedCorrectly", MessageId = "SmartWizardComboBoxControl")]
        SmartWizardComboBoxControl = 60008,

        /// <summary>
        /// Smart Wizard Control -- RadiobuttonType
        /// </summary>
        [SuppressMessage("Microsoft.Naming", "CA1709:IdentifiersShouldBeCasedCorrectly", MessageId = "SmartWizardRadioButtonControl")]
        SmartWizardRadioButtonControl = 60009,

        /// <summary>
        /// Smart Wizard Control -- PropertyMapperType
        /// </summary>
        [SuppressMessage("Microsoft.Naming", "CA1709:IdentifiersShouldBeCasedCorrectly", MessageId = "SmartWizardPropertyMapperControl")]
        SmartWizardPropertyMapperControl = 60010,

        /// <summary>
        /// Smart Wizard Control -- TextboxType
        /// </summary>
        [SuppressMessage("Microsoft.Naming", "CA1709:IdentifiersShouldBeCasedCorrectly", MessageId = "SmartWizardTextBoxControl")]
        SmartWizardTextBoxControl = 60013,

        /// <summary>
        /// Smart Wizard DataMapping definition
        /// </summary>
        [SuppressMessage("Microsoft.Naming", "CA1709:IdentifiersShouldBeCasedCorrectly", MessageId = "SmartWizardDataMapping")]
        SmartWizardDataMapping = 60015,

        /// <summary>
        /// Smart Wizard Security Value Collection
        /// </summary>
        [SuppressMessage("Microsoft.Naming", "CA1709:IdentifiersShouldBeCasedCorrectly", MessageId = "SmartWizardSecurityValueCollection")]
        SmartWizardSecurityValueCollection = 60016,

        /// <summary>
        /// Smart Wizard DataMappingSet definition
        /// </summary>
        [SuppressMessage("Microsoft.Naming", "CA1709:IdentifiersShouldBeCasedCorrectly", MessageId = "SmartWizardDataMappingSet")]
        SmartWizardDataMappingSet = 60017,

        /// <summary>
        /// Smart Wizard Outcome
        /// </summary>
        [SuppressMessage("Microsoft.Naming", "CA1709:IdentifiersShouldBeCasedCorrectly", MessageId = "SmartWizardOutcome")]
        SmartWizardOutcome = 60018,

        /// <summary>
        /// Smart Wizard Outcome Rule
        /// </summary>
        [SuppressMessage("Microsoft.Naming", "CA1709:IdentifiersShouldBeCasedCorrectly", MessageId = "SmartWizardOutcomeRule")]
        SmartWizardOutcomeRule = 60019,


        /// <summary>
        /// Smart Wizard DefaultLoad definition
        /// </summary>
        [SuppressMessage("Microsoft.Naming", "CA1709:IdentifiersShouldBeCasedCorrectly", MessageId = "SmartWizardDefaultLoad")]
        SmartWizardDefaultLoad = 60020,

        /// <summary>
        /// Smart Wizard Reference
        /// </summary>
        [SuppressMessage("Microsoft.Naming", "CA1709:IdentifiersShouldBeCasedCorrectly", MessageId = "SmartWizardReference")]
        SmartWizardReference = 60021,

        /// <summary>
        /// Smart Wizard Runtime
        /// </summary>
        [SuppressMessage("Microsoft.Naming", "CA1709:IdentifiersShouldBeCasedCorrectly", MessageId = "SmartWizardRuntime")]
        SmartWizardRuntime = 60022,

        /// <summary>
        /// Smart Wizard Runtime Steps
        /// </summary>
        [SuppressMessage("Microsoft.Naming", "CA1709:IdentifiersShouldBeCasedCorrectly", MessageId = "SmartWizardRuntimeSteps")]
        SmartWizardRuntimeSteps = 60023,


        /// <summary>
        /// Smart Wizard Property
        /// </summary>
        [SuppressMessage("Microsoft.Naming", "CA1709:IdentifiersShouldBeCasedCorrectly", MessageId = "SmartWizardProperty")]
        SmartWizardProperty = 60024,

        /// <summary>
        /// Smart Wizard Object Mapping
        /// </summary>
        [SuppressMessage("Microsoft.Naming", "CA1709:IdentifiersShouldBeCasedCorrectly", MessageId = "SmartWizardObjectMapping")]
        SmartWizardObjectMapping = 60025,

        /// <summary>
        /// Smart Wizard Validation
        /// </summary>
        [SuppressMessage("Microsoft.Naming", "CA1709:IdentifiersShouldBeCasedCorrectly", MessageId = "SmartWizardValidation")]
        SmartWizardValidation = 60026,


        /// <summary>
        /// Smart Wizard Asset Control Item
        /// </summary>
        [SuppressMessage("Microsoft.Naming", "CA1709:IdentifiersShouldBeCasedCorrectly", MessageId = "SmartWizardAssetControlItem")]
        SmartWizardAssetControlItem = 60027,

        /// <summary>
        /// Smart Wizard List Control Item
        /// </summary>
        [SuppressMessage("Microsoft.Naming", "CA1709:IdentifiersShouldBeCasedCorrectly", MessageId = "SmartWizardListControlItem")]
        SmartWizardListControlItem = 60028,


        /// <summary>
        /// Smart Wizard Property Mapper Row
        /// </summary>
        [SuppressMessage("Microsoft.Naming", "CA1709:IdentifiersShouldBeCasedCorrectly", MessageId = "SmartWizardPropertyMapperRow")]
        SmartWizardPropertyMapperRow = 60029,

        /// <summary>
        /// Smart Wizard Methods
        /// </summary>
        [SuppressMessage("Microsoft.Naming", "CA1709:IdentifiersShouldBeCasedCorrectly", MessageId = "SmartWizardMethods")]
        SmartWizardMethods = 60030,

        /// <summary>
        /// Smart Wizard Definition Event
        /// </summary>
        [SuppressMessage("Microsoft.Naming", "CA1709:IdentifiersShouldBeCasedCorrectly", MessageId = "SmartWizardDefinitionEvent")]
        SmartWizardDefinitionEvent = 60031,

        /// <summary>
        /// Smart Wizard Row
        /// </summary>
        [SuppressMessage("Microsoft.Naming", "CA1709:IdentifiersShouldBeCasedCorrectly", MessageId = "SmartWizardRow")]
        SmartWizardRow = 60032,


        /// <summary>
        /// Smart Wizard Control -- SmartObjectPickerType
        /// </summary>
        [SuppressMessage("Microsoft.Naming", "CA1709:IdentifiersShouldBeCasedCorrectly", MessageId = "SmartWizardSmartObjectPickerControl")]
        SmartWizardSmartObjectPickerControl = 60033,

        /// <summary>
        /// Smart Wizard Datafield
        /// </summary>
        [SuppressMessage("Microsoft.Naming", "CA1709:IdentifiersShouldBeCasedCorrectly", MessageId = "SmartWizardDatafield")]
        SmartWizardDatafield = 60035,
       
        /// <summary>
        /// Smart Wizard Exceptions
        /// </summary>
        [SuppressMessage("Microsoft.Naming", "CA1709:IdentifiersShouldBeCasedCorrectly", MessageId = "SmartWizardExceptions")]
        SmartWizardExceptions = 60037,

        /// <summary>
        /// Smart Wizard Mapper Property
        /// </summary>
        [SuppressMessage("Microsoft.Naming", "CA1709:IdentifiersShouldBeCasedCorrectly", MessageId = "SmartWizardPropertyMapperProperty")]
        SmartWizardPropertyMapperProperty = 60038,


        /// <summary>
        /// Smart Wizard Control -- SaveSmartField
        /// </summary>
        [SuppressMessage("Microsoft.Naming", "CA1709:IdentifiersShouldBeCasedCorrectly", MessageId = "SmartWizardSaveSmartfieldControl")]
        SmartWizardSaveSmartfieldControl = 60039,

        /// <summary>
        /// Smart Wizard Control -- Filter
        /// </summary>
        [SuppressMessage("Microsoft.Naming", "CA1709:IdentifiersShouldBeCasedCorrectly", MessageId = "SmartWizardFilterControl")]
        SmartWizardFilterControl = 60040,

        /// <summary>
        /// Smart Wizard List Control Item Metadata
        /// </summary>
        [SuppressMessage("Microsoft.Naming", "CA1709:IdentifiersShouldBeCasedCorrectly", MessageId = "SmartWizardListControlItemMetaData")]
        SmartWizardListControlItemMetaData = 60041,

        /// <summary>
        /// Smart Wizard Control -- ListOptions
        /// </summary>
        [SuppressMessage("Microsoft.Naming", "CA1709:IdentifiersShouldBeCasedCorrectly", MessageId = "SmartWizardListOptionsControl")]
        SmartWizardListOptionsControl = 60042,


        /// <summary>
        /// Smart Wizard PropertyMapperRowValues
        /// </summary>
        [SuppressMessage("Microsoft.Naming", "CA1709:IdentifiersShouldBeCasedCorrectly", MessageId = "SmartWizardPropertyMapperRowValueCollection")]
        SmartWizardPropertyMapperRowValueCollection = 60043,

        /// <summary>
        /// Smart Wizard Control -- AccordionType
        /// </summary>
        [SuppressMessage("Microsoft.Naming", "CA1709:IdentifiersShouldBeCasedCorrectly", MessageId = "SmartWizardAccordionControl")]
        SmartWizardAccordionControl = 60044,

        /// <summary>
        /// Smart Wizard Control -- HyperlinkType
        /// </summary>
        [SuppressMessage("Microsoft.Naming", "CA1709:IdentifiersShouldBeCasedCorrectly", MessageId = "SmartWizardHyperlinkControl")]
        SmartWizardHyperlinkControl = 60045,
        #endregion




        #region TrackReferences

        /// <summary>
        /// Tracked References
        /// </summary>
        [SuppressMessage("Microsoft.Naming", "CA1709:IdentifiersShouldBeCasedCorrectly", MessageId = "TrackedReference")]
        TrackedReference = 70000,


        /// <summary>
        /// EnvironmentFieldExternalReference
        /// </summary>
        [SuppressMessage("Microsoft.Naming", "CA1709:IdentifiersShouldBeCasedCorrectly", MessageId = "EnvironmentFieldExternalReference")]
        EnvironmentFieldExternalReference = 70001,


        /// <summary>
        /// SmartObjectFieldExternalReference
        /// </summary>
        [SuppressMessage("Microsoft.Naming", "CA1709:IdentifiersShouldBeCasedCorrectly", MessageId = "SmartObjectFieldExternalReference")]
        SmartObjectFieldExternalReference = 70002,


        /// <summary>
        /// SmartFormsExternalReference
        /// </summary>
        [SuppressMessage("Microsoft.Naming", "CA1709:IdentifiersShouldBeCasedCorrectly", MessageId = "SmartFormsExternalReference")]
        SmartFormsExternalReference = 70004,

        /// <summary>
        /// Value 70005. The tracked reference block holds 70000 to 70002 and 70004 to 70006, so
        /// 70003 has no name.
        /// </summary>
        [SuppressMessage("Microsoft.Naming", "CA1709:IdentifiersShouldBeCasedCorrectly", MessageId = "SmartObjectMethodFieldExternalReference")]
        SmartObjectMethodFieldExternalReference = 70005,


        /// <summary>
        /// Value 70006 is the last tracked reference number, so the next unused one above the block
        /// is 70007, with 70003 also free.
        /// </summary>
        [SuppressMessage("Microsoft.Naming", "CA1709:IdentifiersShouldBeCasedCorrectly", MessageId = "SmartObjectPropertyFieldExternalReference")]
        SmartObjectPropertyFieldExternalReference = 70006,


        #endregion

        #region "Configured Task"

        /// <summary>
        /// Configured task kinds fill 80000 to 80021 without gaps, then jump to a separate run at
        /// 80101 to 80110, leaving 80022 to 80100 free.
        /// </summary>
        [SuppressMessage("Microsoft.Naming", "CA1709:IdentifiersShouldBeCasedCorrectly", MessageId = "ConfiguredSimpleExpression")]
        ConfiguredSimpleExpression = 80000,


        /// <summary>
        /// Value 80001, offset 1 in the configured task block.
        /// </summary>
        [SuppressMessage("Microsoft.Naming", "CA1709:IdentifiersShouldBeCasedCorrectly", MessageId = "ConfiguredLogicalExpression")]
        ConfiguredLogicalExpression = 80001,


        /// <summary>
        /// Value 80002. The other IfThenElse statement members are at 80012, 80014, 80020 and
        /// 80110.
        /// </summary>
        [SuppressMessage("Microsoft.Naming", "CA1709:IdentifiersShouldBeCasedCorrectly", MessageId = "ConfiguredIfThenElseStatement")]
        ConfiguredIfThenElseStatement = 80002,

        /// <summary>
        /// Value 80003, offset 3 in the configured task block.
        /// </summary>
        [SuppressMessage("Microsoft.Naming", "CA1709:IdentifiersShouldBeCasedCorrectly", MessageId = "ConfiguredEndPoint")]
        ConfiguredEndPoint = 80003,


        /// <summary>
        /// Value 80004, followed by ConfiguredGroupOperator at 80005.
        /// </summary>
        [SuppressMessage("Microsoft.Naming", "CA1709:IdentifiersShouldBeCasedCorrectly", MessageId = "ConfiguredComplexLogicalGroupExpression")]
        ConfiguredComplexLogicalGroupExpression = 80004,


        /// <summary>
        /// Value 80005, offset 5 in the configured task block.
        /// </summary>
        [SuppressMessage("Microsoft.Naming", "CA1709:IdentifiersShouldBeCasedCorrectly", MessageId = "ConfiguredGroupOperator")]
        ConfiguredGroupOperator = 80005,

        /// <summary>
        /// Values 80006 to 80008 are the three outcome members, outcome, outcome data and outcome
        /// item, in that order. ConfiguredStartOutcome sits apart at 80021.
        /// </summary>
        [SuppressMessage("Microsoft.Naming", "CA1709:IdentifiersShouldBeCasedCorrectly", MessageId = "ConfiguredOutcome")]
        ConfiguredOutcome = 80006,

        /// <summary>
        /// Value 80007, the second outcome member.
        /// </summary>
        [SuppressMessage("Microsoft.Naming", "CA1709:IdentifiersShouldBeCasedCorrectly", MessageId = "ConfiguredOutcomeData")]
        ConfiguredOutcomeData = 80007,

        /// <summary>
        /// Value 80008, the last of the three outcome members.
        /// </summary>
        [SuppressMessage("Microsoft.Naming", "CA1709:IdentifiersShouldBeCasedCorrectly", MessageId = "ConfiguredOutcomeItem")]
        ConfiguredOutcomeItem = 80008,


        /// <summary>
        /// Value 80009, offset 9 in the configured task block.
        /// </summary>
        [SuppressMessage("Microsoft.Naming", "CA1709:IdentifiersShouldBeCasedCorrectly", MessageId = "ConfiguredTaskExpression")]
        ConfiguredTaskExpression = 80009,

        /// <summary>
        /// Values 80010 to 80012 are the three destination set members; this is the set itself.
        /// </summary>
        [SuppressMessage("Microsoft.Naming", "CA1709:IdentifiersShouldBeCasedCorrectly", MessageId = "ConfiguredDestinationSet")]
        ConfiguredDestinationSet = 80010,

        /// <summary>
        /// Value 80011, the destination set item.
        /// </summary>
        [SuppressMessage("Microsoft.Naming", "CA1709:IdentifiersShouldBeCasedCorrectly", MessageId = "ConfiguredDestinationSetItem")]
        ConfiguredDestinationSetItem = 80011,

        /// <summary>
        /// Value 80012, the last destination set member.
        /// </summary>
        [SuppressMessage("Microsoft.Naming", "CA1709:IdentifiersShouldBeCasedCorrectly", MessageId = "ConfiguredDestinationIfThenElseStatement")]
        ConfiguredDestinationIfThenElseStatement = 80012,



        /// <summary>
        /// Value 80013. ConfiguredVotingResponseExpression, a related response expression, is at
        /// 80015.
        /// </summary>
        [SuppressMessage("Microsoft.Naming", "CA1709:IdentifiersShouldBeCasedCorrectly", MessageId = "ConfiguredThisResponseExpression")]
        ConfiguredThisResponseExpression = 80013,




        /// <summary>
        /// Value 80014. Its rule member, ConfiguredVotingCustomRule, is in the upper run at 80105.
        /// </summary>
        [SuppressMessage("Microsoft.Naming", "CA1709:IdentifiersShouldBeCasedCorrectly", MessageId = "ConfiguredVotingCustomRuleIfThenElseStatement")]
        ConfiguredVotingCustomRuleIfThenElseStatement = 80014,

        /// <summary>
        /// Value 80015, offset 15 in the configured task block.
        /// </summary>
        [SuppressMessage("Microsoft.Naming", "CA1709:IdentifiersShouldBeCasedCorrectly", MessageId = "ConfiguredVotingResponseExpression")]
        ConfiguredVotingResponseExpression = 80015,

        /// <summary>
        /// Value 80016, followed by ConfiguredFilterExpression at 80017.
        /// </summary>
        [SuppressMessage("Microsoft.Naming", "CA1709:IdentifiersShouldBeCasedCorrectly", MessageId = "ConfiguredFilter")]
        ConfiguredFilter = 80016,

        /// <summary>
        /// Value 80017, offset 17 in the configured task block.
        /// </summary>
        [SuppressMessage("Microsoft.Naming", "CA1709:IdentifiersShouldBeCasedCorrectly", MessageId = "ConfiguredFilterExpression")]
        ConfiguredFilterExpression = 80017,


        /// <summary>
        /// Values 80018 to 80020 are the merge expression, statement and rule statement. The merge
        /// rule itself is at 80104.
        /// </summary>
        [SuppressMessage("Microsoft.Naming", "CA1709:IdentifiersShouldBeCasedCorrectly", MessageId = "ConfiguredMergeExpression")]
        ConfiguredMergeExpression = 80018,

        /// <summary>
        /// Value 80019, the second merge member.
        /// </summary>
        [SuppressMessage("Microsoft.Naming", "CA1709:IdentifiersShouldBeCasedCorrectly", MessageId = "ConfiguredMergeStatement")]
        ConfiguredMergeStatement = 80019,

        /// <summary>
        /// Value 80020, the third merge member.
        /// </summary>
        [SuppressMessage("Microsoft.Naming", "CA1709:IdentifiersShouldBeCasedCorrectly", MessageId = "ConfiguredMergeRuleIfThenElseStatement")]
        ConfiguredMergeRuleIfThenElseStatement = 80020,


        /// <summary>
        /// Value 80021 is the top of the lower configured task run. A new expression or statement
        /// kind can take 80022 up to 80100 without reaching the rule run.
        /// </summary>
        [SuppressMessage("Microsoft.Naming", "CA1709:IdentifiersShouldBeCasedCorrectly", MessageId = "ConfiguredStartOutcome")]
        ConfiguredStartOutcome = 80021,


        /// <summary>
        /// The rule run starts at 80101, not 80022, so rules and the lower run are told apart by
        /// value: values from 80101 to 80110 are all rules or their display, start, return and
        /// conditional members.
        /// </summary>
        [SuppressMessage("Microsoft.Naming", "CA1709:IdentifiersShouldBeCasedCorrectly", MessageId = "ConfiguredDecisionRule")]
        ConfiguredDecisionRule = 80101,

        /// <summary>
        /// Value 80102, offset 2 in the rule run.
        /// </summary>
        [SuppressMessage("Microsoft.Naming", "CA1709:IdentifiersShouldBeCasedCorrectly", MessageId = "ConfiguredDestinationRule")]
        ConfiguredDestinationRule = 80102,


        /// <summary>
        /// Value 80103, offset 3 in the rule run.
        /// </summary>
        [SuppressMessage("Microsoft.Naming", "CA1709:IdentifiersShouldBeCasedCorrectly", MessageId = "ConfiguredSplitRule")]
        ConfiguredSplitRule = 80103,

        /// <summary>
        /// Value 80104, paired with the merge members at 80018 to 80020.
        /// </summary>
        [SuppressMessage("Microsoft.Naming", "CA1709:IdentifiersShouldBeCasedCorrectly", MessageId = "ConfiguredMergeRule")]
        ConfiguredMergeRule = 80104,

        /// <summary>
        /// Value 80105, paired with ConfiguredVotingCustomRuleIfThenElseStatement at 80014.
        /// </summary>
        [SuppressMessage("Microsoft.Naming", "CA1709:IdentifiersShouldBeCasedCorrectly", MessageId = "ConfiguredVotingCustomRule")]
        ConfiguredVotingCustomRule = 80105,

        /// <summary>
        /// Value 80106, offset 6 in the rule run.
        /// </summary>
        [SuppressMessage("Microsoft.Naming", "CA1709:IdentifiersShouldBeCasedCorrectly", MessageId = "ConfiguredRuleDisplayItem")]
        ConfiguredRuleDisplayItem = 80106,

        /// <summary>
        /// Value 80107. It relates to ConfiguredStartOutcome at 80021 only by name; the numbers are
        /// far apart.
        /// </summary>
        [SuppressMessage("Microsoft.Naming", "CA1709:IdentifiersShouldBeCasedCorrectly", MessageId = "ConfiguredStartRule")]
        ConfiguredStartRule = 80107,

        /// <summary>
        /// Value 80108, offset 8 in the rule run.
        /// </summary>
        [SuppressMessage("Microsoft.Naming", "CA1709:IdentifiersShouldBeCasedCorrectly", MessageId = "ConfiguredReturnStatement")]
        ConfiguredReturnStatement = 80108,

        /// <summary>
        /// Value 80109, followed by its IfThenElse statement at 80110.
        /// </summary>
        [SuppressMessage("Microsoft.Naming", "CA1709:IdentifiersShouldBeCasedCorrectly", MessageId = "ConfiguredConditionalRule")]
        ConfiguredConditionalRule = 80109,

        /// <summary>
        /// Value 80110 is the highest configured task number. The eventing block then starts at
        /// 90000 and ends at 90003, the largest value in the enum, well within the int range.
        /// </summary>
        [SuppressMessage("Microsoft.Naming", "CA1709:IdentifiersShouldBeCasedCorrectly", MessageId = "ConfiguredConditionalIfThenElseStatement")]
        ConfiguredConditionalIfThenElseStatement = 80110,



        #endregion


        #region eventing
        /// <summary>
        /// Configured EventPlatformConfiguration
        /// </summary>
        [SuppressMessage("Microsoft.Naming", "CA1709:IdentifiersShouldBeCasedCorrectly", MessageId = "ConfiguredEventPlatformConfiguration")]
        ConfiguredEventPlatformConfiguration = 90000,

        /// <summary>
        /// Configured Subscription
        /// </summary>
        [SuppressMessage("Microsoft.Naming", "CA1709:IdentifiersShouldBeCasedCorrectly", MessageId = "ConfiguredSubscription")]
        ConfiguredSubscription = 90001,

        /// <summary>
        /// Configured Data
        /// </summary>
        [SuppressMessage("Microsoft.Naming", "CA1709:IdentifiersShouldBeCasedCorrectly", MessageId = "ConfiguredData")]
        ConfiguredData = 90002,

        /// <summary>
        /// Configured Mapping
        /// </summary>
        [SuppressMessage("Microsoft.Naming", "CA1709:IdentifiersShouldBeCasedCorrectly", MessageId = "ConfiguredMapping")]
        ConfiguredMapping = 90003,
        #endregion
    }
}
