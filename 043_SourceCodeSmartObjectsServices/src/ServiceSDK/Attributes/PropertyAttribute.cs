using System;
using System.Xml.Schema;
using System.Xml.Serialization;
using SourceCode.SmartObjects.Services.ServiceSDK.Types;

namespace SourceCode.SmartObjects.Services.ServiceSDK.Attributes
{
    /// <summary>
    /// Describes a property by name and SoType. Unlike ParameterAttribute, there is no required
    /// flag.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class PropertyAttribute : System.Attribute
    {
        private string _name;
        private SoType _sotype;
        private string _displayname;
        private string _description;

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
        public string DisplayName
        { get { return _displayname; } }
        public string Description
        { get { return _description; } }

    }
}
