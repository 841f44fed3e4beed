using System;
using System.Linq;
using System.Xml.Linq;

namespace SourceCode.WebDesigner.Framework.Forms
{
    /// <summary>
    /// Reads the designer's input data: a list of Property elements, each with a Name and a Value.
    /// </summary>
    internal static class Helpers
    {
        internal static string ReadInputData(string inputData, string propertyName)
        {
            return ReadInputData(XElement.Parse(inputData), propertyName);
        }

        /// <summary>
        /// The value of the property of that name (its case ignored), or null when there is none.
        /// </summary>
        internal static string ReadInputData(XElement inputData, string propertyName)
        {
            XElement property = inputData.Elements("Property").SingleOrDefault(p => p.Element("Name").Value.Equals(propertyName, StringComparison.OrdinalIgnoreCase));
            return property == null ? null : property.Element("Value").Value;
        }
    }
}
