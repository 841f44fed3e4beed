/*
 * Describes one property of a service object through an attribute on that property: its name,
 * field type, display name and description. The one-name constructor chains to the four-argument
 * one with Text and null strings.
 */
using System;
using System.Xml.Schema;
using System.Xml.Serialization;
using SourceCode.SmartObjects.Services.ServiceSDK.Types;

namespace SourceCode.SmartObjects.Services.ServiceSDK.Attributes
{
    [AttributeUsage(AttributeTargets.Property)]
    public class PropertyAttribute : System.Attribute
    {
        private string _name;
        private SoType _sotype;
        private string _displayname;
        private string _description;

        /// <summary>
        /// For declarations that name the type, display name and description as named arguments.
        /// </summary>
        public PropertyAttribute(string name) : this(name, SoType.Text, null, null) { }

        public PropertyAttribute(string name, SoType sotype,string displayname, string description)
        {
            _name = name;
            _sotype = sotype;
            _displayname = displayname;
            _description = description;
        }

        public string Name
        { get { return _name; } }
        public SoType SoType
        { get { return _sotype; } }
        /// <summary>
        /// Settable alias of SoType over the same field, so a named Type argument replaces the Text
        /// default and SoType then reads the new value.
        /// </summary>
        public SoType Type
        { get { return _sotype; } set { _sotype = value; } }
        public string DisplayName
        { get { return _displayname; } set { _displayname = value; } }
        public string Description
        { get { return _description; } set { _description = value; } }

    }
}
