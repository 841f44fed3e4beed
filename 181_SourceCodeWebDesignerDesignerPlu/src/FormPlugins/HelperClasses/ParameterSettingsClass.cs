/*
 * Reads the Parameter elements under ParametersSettings/Parameters into a list of Parameter
 * objects, and writes such a list back out as a ParametersSettings element. Reading keeps each
 * parameter's name, default value, current value and serial-number flag. Writing emits only Name
 * and a resolved Value per parameter, so reading that output back gives empty default values and
 * null flags.
 */
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace SourceCode.WebDesigner.DesignerPlugin.Forms.FormPlugins.HelperClasses
{
    public class ParameterSettingsClass
    {
        public class Parameter
        {
            public bool? IsSerialNumber { get; set; }
            public string Name { get; set; }
            public string DefaultValue { get; set; }
            public string Value { get; set; }
        }

        public List<Parameter> Parameters { get; set; }

        /// <summary>
        /// Get Parameter Settings From Xml
        /// </summary>
        public static ParameterSettingsClass GetParameterSettingsFromXml(XElement parameterSettingsFromXml)
        {
            // A null element gives null rather than an empty settings object.
            if (parameterSettingsFromXml == null)
            {
                return null;
            }

            // Each Parameter needs a Name child, while DefaultValue and Value fall back to empty
            // strings. isSerialNum, when present, must be text that bool.Parse accepts, or parsing
            // throws.
            return new ParameterSettingsClass()
            {
                Parameters = parameterSettingsFromXml.Elements("Parameters").Elements("Parameter").Select(x => new Parameter()
                {
                    Name = x.Element("Name").Value,
                    DefaultValue = (x.Element("DefaultValue") != null) ? x.Element("DefaultValue").Value : string.Empty,
                    Value = (x.Element("Value") != null) ? x.Element("Value").Value : string.Empty,
                    IsSerialNumber = (x.Attribute("isSerialNum") == null) ? null : (bool?)bool.Parse(x.Attribute("isSerialNum").Value),
                }).ToList()
            };
        }
        
        /// <summary>
        /// Get Parameters settings
        /// </summary>
        public XElement GetParameterSettings()
        {
            XElement parameterSettingsElement = new XElement("ParametersSettings");
            XElement parameters = new XElement("Parameters");

            // Parameters must be non-null here. With no parameters the result is a bare
            // ParametersSettings element with no Parameters child.
            if (Parameters.Count > 0)
            {
                parameterSettingsElement.Add(parameters);

                foreach (Parameter p in Parameters)
                {
                    XElement newParameter = new XElement("Parameter");
                    XElement name = new XElement("Name", p.Name);
                    XElement value = new XElement("Value");

                    if (p.IsSerialNumber != null && p.IsSerialNumber.Value)
                    {
                        // Serial-number parameters take their value from
                        // Helpers.General.SerialNumberField for the parameter name, ignoring the
                        // stored values.
                        value.Value = Helpers.General.SerialNumberField(p.Name).ToString();
                    }
                    else
                    {
                        string valueString = string.Empty;
                        // The current value wins when non-empty, else the default: Value '' with
                        // DefaultValue '5' writes <Value>5</Value>.
                        valueString = !string.IsNullOrEmpty(p.Value) ? p.Value : p.DefaultValue;
                        value.Value = valueString;
                    }

                    newParameter.Add(name);
                    newParameter.Add(value);
                    parameters.Add(newParameter);
                }
            }

            return parameterSettingsElement;
        }
    }
}
