using System;
using System.Collections.Generic;

namespace SourceCode.SmartObjects.Client
{
    /// <summary>
    /// Operations that may be performed on SmartObjects.
    /// </summary>
    [Serializable]
    public enum MethodType
    {
        read,
        create,
        update,
        delete,
        list,
        execute,
        // Methods that work on one record; the smart wizard runtime asks for them by this name.
        SingleRecord,
        // A method of a type this client does not support; the form generator skips them.
        Unsupported_Method
    }

    /// <summary>
    /// Specifies the direction of the properties to order against.
    /// </summary>
    [Serializable]
    public enum OrderByDirection
    {
        /// <summary>
        /// Ascending order.
        /// </summary>
        ASC,

        /// <summary>
        /// Descending order.
        /// </summary>
        DESC
    }

    /// <summary>
    /// Specifies the scope of the join in the include statement
    /// </summary>
    [Serializable]
    public enum JoinScope
    {
        none,
        left,
        right,
        full
    }
    
    /// <summary>
    /// Specifies the type of join in the include statement
    /// </summary>
    [Serializable]
    public enum JoinType
    {
        inner,
        outer,
        none
    }
    
    /// <summary>
    /// Specifies the data type of SmartObject properties.
    /// </summary>
    [Serializable]
    public enum PropertyType
    {
        /// <summary>
        /// 254 chars
        /// </summary>
        Text,

        /// <summary>
        /// Upto 16 Megs of data
        /// </summary>
        Memo,

        Number,

        Decimal,

        /// <summary>
        /// Auto incrementing number
        /// </summary>
        Autonumber,

        /// <summary>
        /// True/False value
        /// </summary>
        YesNo,

        DateTime,

        Image,

        File,

        /// <summary>
        /// A collection of Text data
        /// </summary>
        MultiValue,

        /// <summary>
        /// Stored in XML format
        /// </summary>
        Xml,

        /// <summary>
        /// Default property type
        /// </summary>
        Default,

        /// <summary>
        /// Link to http://www.microsoft.com
        /// </summary>
        HyperLink,

        Guid,

        AutoGuid,

        Date,

        Time,

        // The property types the workflow Web API's schema code (part 107, Utils.ToJsonValue) also
        // names; appended, so the values above keep their numbers.
        Char,

        GrandNumber,

        Bigint,

        Binary,

        Double,

        Contentlist,

        Table,

        Hyperlink,

        // The types the PDF converter (part 146) refuses as a key property; appended likewise.
        Structured,

        BlankEnumeration,

        // The types the workflow's SmartObject filter builder (part 222) gives string and time span
        // values; appended likewise.
        String,

        TimeSpan,

        // The return types of a SmartObject reference that group their parts by name (029's data browser).
        Structure,

        Serializable,

        // What 324's SmartObject filter view gives a property whose type text names no member.
        Unknown
    }

    /// <summary>
    /// Specifies the severity of a message.
    /// </summary>
    [Serializable]
    public enum SeverityType
    {
        Information,
        Warning,
        Error,
        General,

        // The task list's user control (part 096) shows these with the information messages;
        // appended so the values above stay.
        Hint,
        Success
    }

    /// <summary>
    /// Defines the type of a SmartObject.
    /// </summary>
    [Serializable]
    public enum SmartObjectType
    {
        User,

        LookUp,

        System,

        Composite,

        OutOfBoxReport,

        None,

        Internal,

        WorkflowAnalytics,

        Uber
    }

    /// <summary>
    /// Latest is an alias with the same value as R1_4612, so it must be moved whenever a newer
    /// member is added.
    /// </summary>
    [Serializable]
    public enum SmartObjectVersion
    {
        SP1,
        SP1_805,
        SP1_806,
        SP1_807,
        SP1_904,
        SP2_1009,
        R1_4612,
        /// <summary>
        /// Latest version
        /// </summary>
        Latest = R1_4612
    }

    [Serializable]
    public enum SmartObjectExceptionType
    {
        Result,

        Exception
    }

    /// <summary>
    /// Specifies the type of transaction.
    /// </summary>
    public enum TransactionType
    {
        /// <summary>
        /// The numbers are set explicitly, so renaming or reordering the members does not change
        /// the stored values.
        /// </summary>
        Continue = 0,

        Stop = 1,

        Rollback = 2
    }

    public enum SmartParameterResolveType
    {
        Value,

        SmartProperty
    }

    public enum AssociationType
    {
        OneToOne,

        OneToMany,

        ManyToOne,

        ManyToMany
    }

    /// <summary>
    /// Only the member comments describe these modes; nothing shown here applies them.
    /// </summary>
    [Serializable]
    public enum ValueBehaviour
    {
        /// <summary>
        /// Default. The CLEAR | EMPTY | UNCHANGED behaviour can be toggled.
        /// </summary>
        None,

        /// <summary>
        /// When specified, the target property will take on the value of the
        /// source property (even if it's null).
        /// </summary>
        Clear,

        /// <summary>
        /// When specified, the target property will take on the value of the
        /// source property, unless the source property is null, in which case
        /// it's ignored and the target property keeps it's original value.
        /// </summary>
        Empty,

        /// <summary>
        /// When specified, the target property will take on the value of the
        /// source property, unless the source property is null or the original
        /// value, in which case it's ignored and the target property keeps it's
        /// original value.
        /// </summary>
        Unchanged
    }

    public enum DefaultsMethodType
    {
        Read,
        List,
        Report,
        Create,
        // The default method that runs a SmartObject's transaction; the smart wizard runtime asks for it.
        TransactionSmartMethod,
        // The default method that runs when a SmartObject loads; the SmartObject service functions ask for it.
        LoadEvent,
        // The default methods other than Create; the form generator asks for them.
        NonCreateMethod
    }
}
