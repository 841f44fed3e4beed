/*
 * Parses an object-data XML string and records which settings sections its root contains, passing
 * each section found to its parser: FormSettings to FormSettingsClass, ParametersSettings to
 * ParameterSettingsClass and DataBindingsSettings to DataBindingsSettingsClass. It also derives
 * flags: IsEmpty for a root with no child elements, IsCopied from the form settings,
 * DefaultConfigureForm from its own element, and IsLive from the Data element. All of these are
 * computed once in the constructor, and assigning through the setters later does not recompute the
 * flags.
 */
using System;
using System.Xml.Linq;

namespace SourceCode.WebDesigner.DesignerPlugin.Forms.FormPlugins.HelperClasses
{
    public class ObjectDataClass
    {
        private string _objectData = "";

        public ObjectDataClass(string objectData)
        {
            IsLive = true;
            GetObjectData(objectData);
        }

        private void GetObjectData(string objectData)
        {
            _objectData = objectData;
            _doc = XDocument.Parse(objectData);

            // If _doc is an empty form, the default is to live 
            if (_doc.Root.HasElements == false)
            {
                IsEmpty = true;
                IsLive = true;
                return;
            }

            _formSettingsElement = _doc.Root.Element("FormSettings");

            if (_formSettingsElement != null)
            {
                IsFormSettingsSet = true;
                _formSettings = FormSettingsClass.GetFormSettingsFromXML(_formSettingsElement);

                if (_formSettings.Copied == true)
                {
                    // IsLive is reassigned from the Data element at the end of this method, and
                    // that later value is the one kept.
                    IsLive = true; // Copied forms don't have live/legacy mode option 
                    IsCopied = true;
                }
                else
                {
                    IsCopied = false;
                }
            }
            else
            {
                IsFormSettingsSet = false;
            }

            _parameterSettingsElement = _doc.Root.Element("ParametersSettings");
            // ParameterSettings stays null when the element is absent.
            if (_parameterSettingsElement != null)
            {
                IsParameterSettingsSet = true;
                _parameterSettings = ParameterSettingsClass.GetParameterSettingsFromXml(_parameterSettingsElement);
            }

            _dataBindingsSettingsElement = _doc.Root.Element("DataBindingsSettings");
            if (_dataBindingsSettingsElement != null)
            {
                IsDataBindingsSettingsSet = true;
                _dataBindingsSettings = DataBindingsSettingsClass.GetDataBindingsSettingsFromXml(_dataBindingsSettingsElement);
            }
            else
            {
                IsDataBindingsSettingsSet = false;
            }

            XElement defaultConfigureFormElement = _doc.Root.Element("DefaultConfigureForm");
            if (defaultConfigureFormElement != null)
            {
                // An absent element, or text other than 'true' or 'false', gives true, so only an
                // explicit false turns the option off.
                bool defaultConfigureForm = true;
                if (!Boolean.TryParse(defaultConfigureFormElement.Value, out defaultConfigureForm))
                {
                    defaultConfigureForm = true;
                }
                DefaultConfigureForm = defaultConfigureForm;
            }
            else
            {
                DefaultConfigureForm = true;
            }

            XElement data = _doc.Root.Element("Data");

            // A legacy form is not live
            if (data != null && data.Value.Equals("Legacy", StringComparison.OrdinalIgnoreCase))
            {
                this.IsLive = false;
            }
            else
            {
                this.IsLive = true; // set as default
            }
        }

        #region Properties

        public XDocument ObjectDataDocument
        {
            get { return this._doc; }
            set { this._doc = value; }
        }

        public bool IsFormSettingsSet { get; private set; }

        public bool IsParameterSettingsSet { get; private set; }

        public bool IsDataBindingsSettingsSet { get; private set; }

        public bool DefaultConfigureForm { get; set; }

        public bool IsEmpty { get; set; }

        public bool IsLive { get; private set; }

        public bool IsCopied { get; private set; }

        public XElement FormSettingsElement { get { return _formSettingsElement; } set { _formSettingsElement = value; } }
        public XElement ParameterSettingsElement { get { return _parameterSettingsElement; } set { _parameterSettingsElement = value; } }
        public XElement DataBindingsSettingsElement { get { return _dataBindingsSettingsElement; } set { _dataBindingsSettingsElement = value; } }
        public XElement StateElement { get { return _stateElement; } }

        public FormSettingsClass FormSettings { get { return _formSettings; } set { _formSettings = value; } }
        public DataBindingsSettingsClass DataBindingsSettings { get { return _dataBindingsSettings; } set { _dataBindingsSettings = value; } }
        public ParameterSettingsClass ParameterSettings { get { return _parameterSettings; } set { _parameterSettings = value; } }

        #endregion

        #region Variables

        private XDocument _doc;
        private XElement _formSettingsElement;
        private XElement _parameterSettingsElement;
        private XElement _dataBindingsSettingsElement;
        private XElement _stateElement;

        private FormSettingsClass _formSettings;
        private DataBindingsSettingsClass _dataBindingsSettings;
        private ParameterSettingsClass _parameterSettings;

        #endregion
    }
}
