/*
 * Describes a control type as a set of read-write values (a Guid, a category, flags, several name
 * strings, strings that hold method names, and creator and modifier audit fields), plus read-only
 * collections of data types, events, methods and implementations and a read-only IsCustomControl
 * flag. The interface adds no behavior; implementers hold all the state.
 */
namespace SourceCode.Forms.Management
{
    using System;
    using System.Security.Cryptography;
    using SourceCode.Forms.Management.Filters;
    public interface IControlTypeInfo
    {
        Guid Guid {
            get;
            set;
        }
        ControlTypeCategory Category {
            get;
            set;
        }
        ControlTypeFlags Flags {
            get;
            set;
        }
        string Name {
            get;
            set;
        }
        string DisplayName {
            get;
            set;
        }
        string FullName {
            get;
            set;
        }
        string Group {
            get;
            set;
        }
        string Properties {
            get;
            set;
        }
        string Styles {
            get;
            set;
        }
        string DefaultEvent {
            get;
            set;
        }
        /// <summary>
        /// These string properties hold method names as text; nothing in the interface says how
        /// those names are resolved or called.
        /// </summary>
        string ExecuteMethod {
            get;
            set;
        }
        string GetValueMethod {
            get;
            set;
        }
        string GetDefaultValueMethod {
            get;
            set;
        }
        string GetItemsMethod {
            get;
            set;
        }
        string SetValueMethod {
            get;
            set;
        }
        string SetItemsMethod {
            get;
            set;
        }
        string SettingItemsMethod {
            get;
            set;
        }
        string GetPropertyMethod {
            get;
            set;
        }
        string SetPropertyMethod {
            get;
            set;
        }
        string SetRulesMethod {
            get;
            set;
        }
        string ValidationMethod {
            get;
            set;
        }
        string AnalyzerFullName {
            get;
            set;
        }
        string SaveStateMethod {
            get;
            set;
        }
        string LoadStateMethod {
            get;
            set;
        }
        string CreatedBy {
            get;
            set;
        }
        string ModifiedBy {
            get;
            set;
        }
        /// <summary>
        /// CreatedDate and ModifiedDate are plain DateTime values; the interface sets neither a
        /// time zone nor a DateTime kind.
        /// </summary>
        DateTime CreatedDate {
            get;
            set;
        }
        DateTime ModifiedDate {
            get;
            set;
        }
        /// <summary>
        /// The four collection properties have getters only, so callers change what they hold
        /// through the returned collection instead of assigning a new one.
        /// </summary>
        ControlTypeDataTypeInfoCollection DataTypes {
            get;
        }
        ControlTypeEventInfoCollection Events {
            get;
        }
        ControlTypeMethodCollection Methods {
            get;
        }
        ControlTypeImplementationCollection Implementations {
            get;
        }
        /// <summary>
        /// IsCustomControl has no setter, so its value is decided by the implementing class.
        /// </summary>
        bool IsCustomControl {
            get;
        }


    }

}
