/*
 * Describes one parameter of a service method through an attribute on that parameter: its name,
 * field type, display name, description and whether it is required. Every shorter constructor
 * chains to the five-argument one with required set to true.
 */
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
        /// <summary>
        /// IsRequired has no setter, so it cannot be given as a named argument, and the
        /// five-argument constructor is the only way to mark a parameter optional.
        /// </summary>
        private bool _isRequired;

        public ParameterAttribute(string name, SoType sotype, string displayname, string description)
        : this(name, sotype, displayname, description, true) { }

        /// <summary>
        /// For declarations that name the type, display name and description as named arguments;
        /// required, as above.
        /// </summary>
        public ParameterAttribute(string name)
        : this(name, SoType.Text, null, null, true) { }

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
        /// <summary>
        /// Settable alias of SOType over the same field. The one-name constructor leaves it at Text
        /// until a named Type argument changes it.
        /// </summary>
        public SoType Type
        {
            get { return _sotype; }
            set { _sotype = value; }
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
        public bool IsRequired
        {
            get { return _isRequired; }
        }
    }
}
