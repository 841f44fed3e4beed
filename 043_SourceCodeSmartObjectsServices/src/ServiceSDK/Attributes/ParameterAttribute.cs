using System;
using SourceCode.SmartObjects.Services.ServiceSDK.Types;
namespace SourceCode.SmartObjects.Services.ServiceSDK.Attributes
{
    [AttributeUsage(AttributeTargets.Parameter)]
    public class ParameterAttribute : Attribute
    {
        private string _name;
        private SoType _sotype;
        private string _displayname;
        private string _description;
        private bool _isRequired;

        /// <summary>
        /// A parameter declared through this overload is required.
        /// </summary>
        public ParameterAttribute(string name, SoType sotype, string displayname, string description)
        : this(name, sotype, displayname, description, true) { }

        public ParameterAttribute(string name, SoType sotype, string displayname, string description, bool isRequired)
        {
            _name = name;
            _sotype = sotype;
            _displayname = displayname;
            _description = description;
            _isRequired = isRequired;
        }


        public string Name
        {
            get { return _name; }
        }
        public SoType SOType
        {
            get { return _sotype; }
        }
        public string DisplayName
        {
            get { return _displayname; }
        }
        public string Description
        {
            get { return _description; }
        }
        public bool IsRequired
        {
            get { return _isRequired; }
        }
    }
}
