// Stand-in for SharePoint's client object model (see Microsoft.SharePoint.Client.csproj).
using System;
using System.Collections;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;

namespace Microsoft.SharePoint.Client
{
    /// <summary>Writes method and property parameters of a client query request.</summary>
    internal static class ClientRequestSerializer
    {
        internal static XElement Parameters(object[] parameters)
        {
            var element = new XElement(ClientRuntimeContext.Ns + "Parameters");
            if (parameters != null)
                foreach (var parameter in parameters)
                    element.Add(Parameter("Parameter", parameter));
            return element;
        }

        internal static XElement Parameter(string elementName, object value)
        {
            var element = new XElement(ClientRuntimeContext.Ns + elementName);
            if (value == null)
                element.Add(new XAttribute("Type", "Null"));
            else if (value is string)
                element.Add(new XAttribute("Type", "String"), value);
            else if (value is bool)
                element.Add(new XAttribute("Type", "Boolean"), (bool)value ? "true" : "false");
            else if (value is Enum)
                element.Add(new XAttribute("Type", "Enum"), Convert.ToInt64(value, CultureInfo.InvariantCulture));
            else if (value is Guid)
                element.Add(new XAttribute("Type", "Guid"), ((Guid)value).ToString("B"));
            else if (value is DateTime)
                element.Add(new XAttribute("Type", "DateTime"), ((DateTime)value).ToString("o", CultureInfo.InvariantCulture));
            else if (value is int || value is long || value is short || value is uint || value is byte || value is double || value is float || value is decimal)
                element.Add(new XAttribute("Type", value.GetType().Name), Convert.ToString(value, CultureInfo.InvariantCulture));
            else if (value is byte[])
                element.Add(new XAttribute("Type", "Base64Binary"), Convert.ToBase64String((byte[])value));
            else if (value is ClientObject)
                element.Add(new XAttribute("ObjectPathId", ((ClientObject)value).Path.Id));
            else if (value is ClientValue)
            {
                element.Add(new XAttribute("TypeId", ((ClientValue)value).TypeId));
                foreach (var property in value.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance).Where(p => p.CanRead && p.GetIndexParameters().Length == 0 && p.Name != "TypeId"))
                {
                    var propertyElement = Parameter("Property", property.GetValue(value));
                    propertyElement.Add(new XAttribute("Name", property.Name));
                    element.Add(propertyElement);
                }
            }
            else if (value is IEnumerable)
            {
                element.Add(new XAttribute("Type", "Array"));
                foreach (var item in (IEnumerable)value)
                    element.Add(Parameter("Object", item));
            }
            else
                element.Add(new XAttribute("Type", "String"), value.ToString());
            return element;
        }
    }
}
