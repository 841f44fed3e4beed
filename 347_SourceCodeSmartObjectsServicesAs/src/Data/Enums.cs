/*
 * Declares the enumerations shared by the signing-service models: delivery and formatting options,
 * envelope and workflow states, field, signature and placeholder kinds, event stages and
 * comparison operators. Members get implicit values from zero in declaration order. Inserting or
 * reordering members therefore changes the numbers behind them and which member a zero or default
 * value maps to. Two enums also carry EnumMember values that give the camel-case strings a
 * serializer honouring that attribute reads and writes, plus Description text for display.
 */
using System;
using System.Threading.Tasks;

namespace SourceCode.SmartObjects.Services.AssureSign.Data
{
    public enum TransmissionType
    {
        WEB,
        SFTP,
        FTP,
        FTPS
    }

    public enum FormatterType
    {
        ALPHANUMERIC,
        CREDITCARD,
        SSN,
        CUSTOM
    }
    /// <summary>
    /// The underscored member names differ from the service strings, so a converter honouring
    /// EnumMember writes "declineAll" or "declineSingle", not the member name.
    /// </summary>
    public enum DeclineBehaviorType
    {
        // declineAll is the default
        [System.Runtime.Serialization.EnumMember(Value = "declineAll"), System.ComponentModel.Description("Decline All")]
        Decline_All,
        [System.Runtime.Serialization.EnumMember(Value = "declineSingle"), System.ComponentModel.Description("Decline Single")]
        Decline_Single,
    }
    /// <summary>
    /// These members have no EnumMember mapping, so a name-based string conversion uses names such
    /// as IN_PROGRESS exactly as written.
    /// </summary>
    public enum EnvelopeStatusType
    {
        CREATED,
        IN_PROGRESS,
        COMPLETED,
        EXPIRED,
        DECLINED,
        CANCELLED,
        STALED,
        SIGNER_AUTHENTICATION_FAILED
    }

    public enum FieldType
    {
        Typed,
        Signature
    }

    public enum FontName
    {
        Arial,
        Bradley_Hand_ITC,
        Brush_Script_BT,
        Courier_New,
        Times_New_Roman,
        My_Handwriting,
        Otto
    }

    /// <summary>
    /// None is last, so it is not the zero value; an uninitialised GraphicRenderType reads as
    /// Empty.
    /// </summary>
    public enum GraphicRenderType
    {
        Empty,

        Check,

        X,

        No_Box_Empty,

        No_Box_Check,

        No_Box_X,

        Text,

        None
    }

    public enum InputType
    {
        Signer,

        Fixed,

        Signatory
    }

    public enum HorizontalAlignment
    {

        Left,

        Center,

        Right
    }

    public enum MessageType
    {
        Information,

        Verbose,

        Warning,

        Error
    }

    public enum ObjectEntityType
    {
        // default
        Field,
        SignerAttachment,
        SignerPayment
    }

    public enum PenColor
    {

        Black,

        Blue
    }

    public enum PlaceholderType
    {

        String,

        File_Addendum,

        File_Document,

        Signature,

        Date,

        Email,

        PhoneNumber,

        Number,

        Currency,

        MultipleStrings
    }

    public enum SignatureStyle
    {

        Selectable,

        Drawn,

        Typed,

        Classic
    }

    public enum SignatureType
    {

        Signature,

        Initials
    }

    /// <summary>
    /// Undefined is last, so a default SignerInputType is Free_Text, not Undefined.
    /// </summary>
    public enum SignerInputType
    {

        Free_Text,

        Prefill,

        Multiple_Choice_Text,

        Multiple_Choice_Graphic,

        Timestamp,

        Custom_Validation,

        Multiple_Choice_Radio,

        Multiple_Choice_Checkbox,

        Undefined
    }

    public enum Stage
    {
        Envelope_Start,

        Envelope_PreExpire,

        Envelope_Expire,

        Envelope_Complete,

        Envelope_Cancel,

        Envelope_Decline,

        Signer_Feedback,

        Signer_Auth_Failure,

        Signer_Kba_Start,

        Signer_Kba_Complete,

        Step_Start,

        Step_Complete,

        On_Payment_Approved,

        On_Payment_Declined,

        On_Payment_Refunded,

        On_Envelope_Landing_Visit,

        On_Envelope_Signer_Delegated
    }

    public enum TemplatePermission
    {
        User,

        Account,

        AccountTree,

        Role
    }
    public enum ViewBehaviorType
    {
        /// <summary>
        /// These attributes apply to View_Signer_Only despite the comment between them. As the
        /// first member, it is also the zero value.
        /// </summary>
        [System.Runtime.Serialization.EnumMember(Value = "viewSignerOnly"), System.ComponentModel.Description("View Signer Only")]
        // viewSignerOnly is the default
        View_Signer_Only,
        [System.Runtime.Serialization.EnumMember(Value = "viewAll"), System.ComponentModel.Description("View All")]
        View_All

    }
    public enum Timing
    {
        On_Document_Start,

        On_Document_Complete
    }

    public enum VerticalAlignment
    {

        Top,

        Middle,

        Bottom
    }

    public enum WorkflowType
    {

        Sequential,

        Parallel,

        Custom
    }

    public enum CompareType
    {
        Anything,
        EqualTo,
        NotEqualTo,
        GreaterThan,
        LessThan,
        Skipped,
        Enabled,
        Regex
    }

    public enum AndOrType
    {
        And,
        Or
    }
}
