/*
 * Describes a method of a service object through an attribute placed on that method: its name,
 * method type, display name, description and three string arrays naming required properties,
 * inputs and returns. All but the name can be changed after construction or given as named
 * arguments. Several properties are paired aliases over one field, so setting one changes what its
 * partner reads.
 */
using System;
using SourceCode.SmartObjects.Services.ServiceSDK.Types;
namespace SourceCode.SmartObjects.Services.ServiceSDK.Attributes
{
    [AttributeUsage(AttributeTargets.Method)]
    public class MethodAttribute : Attribute
    {
        private string _name;
        private MethodType _type;
        private string _displayname;
        private string _description;
        private string[] _requiredproperties;
        private string[] _inputs;
        private string[] _returns;

        /// <summary>
        /// All three arrays may be null. No check is made that required properties, inputs or
        /// returns name real properties.
        /// </summary>
        /// <summary>
        /// For declarations that name the rest as named arguments.
        /// </summary>
        public MethodAttribute(string name) : this(name, default(MethodType), null, null, null, null, null) { }

        /// <summary>
        /// Stores each argument as given with no checks, so null strings and arrays stay null.
        /// </summary>
        public MethodAttribute(string name, MethodType type, string displayname, string description, string[] requiredproperties, string[] inputs, string[] returns)
        {
            _name = name;
            _type = type;
            _displayname = displayname;
            _description = description;
            _requiredproperties = requiredproperties;
            _inputs = inputs;
            _returns = returns;
        }

        public string Name
        {
            get { return _name; }
        }
        /// <summary>
        /// Read-only view of the field that MethodType sets, so a named MethodType argument shows
        /// up here too.
        /// </summary>
        public MethodType Type
        {
            get { return _type; }
        }
        /// <summary>
        /// Settable twin of Type. With the one-name constructor it starts at default(MethodType),
        /// which is Read because Read is the enum's first member, numbered 0.
        /// </summary>
        public MethodType MethodType
        {
            get { return _type; }
            set { _type = value; }
        }
        public string DisplayName
        {
            get { return _displayname; }
            set { _displayname = value; }
        }
        public string Description
        {
            get { return _description; }
            set { _description = value; }
        }
        public string[] RequiredProperties
        {
            get { return _requiredproperties; }
            set { _requiredproperties = value; }
        }
        public string[] InputParameters
        {
            get { return _inputs; }
            set { _inputs = value; }
        }
        public string[] ReturnProperties
        {
            get { return _returns; }
            set { _returns = value; }
        }
        /// <summary>
        /// Input and Return are read-only aliases of InputParameters and ReturnProperties, and each
        /// pair hands back the same array reference.
        /// </summary>
        public string[] Input
        {
            get { return _inputs; }
        }
        public string[] Return
        {
            get { return _returns; }
        }
    }
}
