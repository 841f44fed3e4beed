/*
 * Parses an input-data XML string into a list of name/value properties and caches the ones the
 * designer reads as typed fields. The constructor parses the document, then builds Properties from
 * the Property elements under the InputData root, then reads each known name through
 * GetPropertyValue. That order matters, because the lookups need the list. Text flags such as
 * FormRequired, IsDocLib and FormCheckedOut become nullable booleans, which are null when absent
 * or unparseable. The setters on several cached values change only the field, not the document.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using System.Xml.XPath;

namespace SourceCode.WebDesigner.DesignerPlugin.Forms.FormPlugins.HelperClasses
{
    public class InputDataClass
    {
      
        public class Property
        {
            public string Name { get; set; }
            public string Value { get; set; }
        }

        private XDocument _inputDataDocument; 
        private string _currentEnvironment = String.Empty;
        private string _currentFormName = String.Empty;
        private string _currentFormId = String.Empty;
        private string _editFormGuid = String.Empty;
        private string _editFormName = String.Empty;
        private XElement _secondaryItemRefs;
        private bool? _isDocLib;
        private bool? _formRequired;
        private string _smoConnection = String.Empty;
        private string _contextType;
        private string _loggedInUser;
        private bool? _isFormCheckedOut;
        private string _formCheckedOutBy;
        private string _workFlowStartType;

        public InputDataClass(string inputData)
        {
            this._inputDataDocument = XDocument.Parse(inputData);
            GetPropertiesList();
            PopulatePropertiesFromXML();
        }

        public List<Property> Properties { get; set; }

        /// <summary>
        /// Reassigning the document does not rerun the parsing, so Properties and the cached fields
        /// keep describing the document given to the constructor.
        /// </summary>
        public XDocument InputDataDocument
        {
            get { return this._inputDataDocument; }
            set { this._inputDataDocument = value; }
        }

        /// <summary>
        /// Holds the Value child element of the SecondarySmartObjects property itself, so callers
        /// read its nested XML rather than its text. It is null when that property is absent.
        /// </summary>
        public XElement SecondaryItemRefs
        {
            get { return this._secondaryItemRefs; }
        }

        public string CurrentEnvironment
        {
            get { return this._currentEnvironment; }
        }

        public string CurrentFormName
        {
            get { return _currentFormName; }
        }

        public string CurrentFormId
        {
            get { return _currentFormId; }
        }

        public bool? IsDocLib
        {
            get { return _isDocLib; }
        }

        public string EditFormGuid
        {
            get { return _editFormGuid; }
        }

        public string EditFormName
        {
            get { return _editFormName; }
        }

        public bool? FormRequired
        {
            get { return _formRequired; }
        }

        public string SmoConnection
        {
            get { return _smoConnection; }
            set { _smoConnection = value; }
        }

        public string ContextType
        {
            get { return _contextType; }
            set { _contextType = value; }
        }

        public string LoggedInUser
        {
            get { return _loggedInUser; }
            set { _loggedInUser = value; }
        }

        public bool? IsFormCheckedOut
        {
            get { return _isFormCheckedOut; }
            set { _isFormCheckedOut = value; }
        }

        public string FormCheckedOutBy
        {
            get { return _formCheckedOutBy; }
            set { _formCheckedOutBy = value; }
        }

        public string WorkflowStartType
        {
            get { return _workFlowStartType; }
            set { _workFlowStartType = value; }
        }

        /// <summary>
        /// Each Property element must have Name and Value children. If the root is not InputData,
        /// Properties is left as it was, which is null on first construction, and the lookups that
        /// follow depend on it being set.
        /// </summary>
        private void GetPropertiesList()
        {

            if (Properties != null && Properties.Count > 0)
            {
                Properties.Clear();
            }
            XElement propertyList = _inputDataDocument.Element("InputData");
            if (propertyList != null)
            {
                Properties = propertyList.Elements("Property").Select(x => new Property { Name = (x.Element("Name")).Value, Value = (x.Element("Value")).Value }).ToList();
            }
        }
        
        private void PopulatePropertiesFromXML()
        {
            // A missing property comes back as an empty string, so these string fields are empty,
            // not null, after construction.
            _smoConnection = GetPropertyValue("SmartObjectServer");

            string formRequired = GetPropertyValue("FormRequired");
            bool formRequiredOut;
            // bool.TryParse accepts 'true' or 'false' in any case. Anything else, including a
            // missing property, leaves FormRequired null.
            if (bool.TryParse(formRequired, out formRequiredOut))
            {
                _formRequired = formRequiredOut;
            }
            else
            {
                _formRequired = null;
            }

            _editFormName = GetPropertyValue("EditFormName");

            _editFormGuid = GetPropertyValue("EditFormGuid");

            bool isDocLib; 
            if (bool.TryParse(GetPropertyValue("IsDocLib"), out isDocLib))
            {
                _isDocLib = isDocLib;
            }
            else
            {
                _isDocLib = null;
            }

            this._currentFormId = GetPropertyValue("ObjectId");

            this._currentFormName = GetPropertyValue("FormName");

            // Read as an element through XPath because the Value holds nested XML that the string
            // lookup would flatten into concatenated text.
            XElement secondaryItemRefsElement = GetPropertyElementByName("SecondarySmartObjects");

            if (secondaryItemRefsElement != null)
            {
                this._secondaryItemRefs = secondaryItemRefsElement.XPathSelectElement("Value");
            }
            else
            {
                this._secondaryItemRefs = null;
            }
            _contextType = GetPropertyValue("ContextType");
            _currentEnvironment = this.GetPropertyValue("CurrentEnvironment");
            _loggedInUser = GetPropertyValue("LoggedInUser");
            _workFlowStartType = GetPropertyValue("WorkflowStartType");
            var isFormCheckedOutString = GetPropertyValue("FormCheckedOut");
            bool isFormCheckedOutBoolean;
            // FormCheckedOutBy is read only when FormCheckedOut parses. Otherwise it stays null,
            // even if that property exists.
            if (bool.TryParse(isFormCheckedOutString, out isFormCheckedOutBoolean))
            {
                _isFormCheckedOut = isFormCheckedOutBoolean;
                _formCheckedOutBy = GetPropertyValue("FormCheckedOutBy");
            }
            else
            {
                _isFormCheckedOut = null;
            }
        }

        /// <summary>
        /// Returns the value of the first property whose name matches ignoring case, so among
        /// duplicate names the earliest wins. An unknown name gives an empty string.
        /// </summary>
        public string GetPropertyValue(string propertyName)
        {
            string value = string.Empty;

            Property property = (from x in Properties
                                 where string.Equals(x.Name, propertyName, StringComparison.OrdinalIgnoreCase)
                                 select x).FirstOrDefault();

            if (property == null)
            {
                return string.Empty;
            }

            return property.Value;
        } 

        /// <summary>
        /// Unlike GetPropertyValue, this XPath match is exact and case-sensitive. The name is
        /// placed inside single quotes, so it must not contain one. Returns the first matching
        /// Property element, or null.
        /// </summary>
        private XElement GetPropertyElementByName(string propertyName)
        {
            return this._inputDataDocument.XPathSelectElement("InputData/Property[Name='" + propertyName + "']");
        }
    }
}
