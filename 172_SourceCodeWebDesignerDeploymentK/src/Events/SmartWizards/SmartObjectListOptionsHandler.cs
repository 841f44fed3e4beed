/*
 * Converts SmartObject list options to and from an XML element that is stored as text inside a
 * K2Field. CreateListOptions builds an element named after the filter option, adds an index
 * attribute and an orderby child when they apply, and stores the element as one value part.
 * LoadListOptions parses that kind of XML back into a new options object. It throws when a
 * required attribute is missing.
 */
using System;
using System.Linq;
using System.Xml.Linq;
using SourceCode.Workflow.Authoring;
using SourceCode.Workflow.Design;

namespace SourceCode.WebDesigner.Deployment.K2Process.Events.SmartWizards
{
    public static class SmartObjectListOptionsHandler
    {
        public static K2Field CreateListOptions(WebDesigner.Framework.ObjectModel.Workflow.Process.K2Process.SmartObjectListOptions listOptions)
        {
            if (listOptions == null)
            {
                throw new ArgumentNullException(nameof(listOptions));
            }
            K2Field k2Field = new K2Field();
            XElement listElement = new XElement(listOptions.filterOption);
            // The index is written only when it is above 1. When the attribute is absent, loading
            // leaves index at its default value.
            if (listOptions.index > 1)
            {
                listElement.Add(new XAttribute("index", listOptions.index));
            }
            if (listOptions.orderedBy)
            {
                XElement orderByElement = new XElement("orderby");
                orderByElement.Add(new XAttribute("property", listOptions.orderedByProperty));
                orderByElement.Add(new XAttribute("direction", listOptions.direction));
                listElement.Add(orderByElement);
            }
            // The whole element is serialized to a string and stored as a single ValueTypePart, so
            // the field holds the XML as plain text.
            k2Field.Parts.Add(new ValueTypePart(listElement.ToString()));
            return k2Field;
        }

        public static WebDesigner.Framework.ObjectModel.Workflow.Process.K2Process.SmartObjectListOptions LoadListOptions(string xml)
        {
            // Check to see if the string is empty
            if (string.IsNullOrWhiteSpace(xml))
            {
                throw new ArgumentNullException(nameof(xml));
            }

            var listOptions = new WebDesigner.Framework.ObjectModel.Workflow.Process.K2Process.SmartObjectListOptions();
            XElement xmlOptions = null;

            try
            {
                xmlOptions = XElement.Parse(xml);
            }
            catch (Exception)
            {
                // Any parse failure is replaced by a generic exception that carries the resource
                // message, and the original exception is not kept.
                throw new Exception(Resources.XMLParseError);
            }

            if (xmlOptions.Name != null)
            {
                listOptions.filterOption = xmlOptions.Name.ToString();
            }
            else
            {
                throw new Exception(string.Format(Resources.XMLXNameError));
            }

            // If the root has attributes but none is named index, loading fails. An index below 1
            // is ignored rather than rejected.
            if (xmlOptions.HasAttributes == true)
            {
                if (xmlOptions.Attribute("index") != null)
                {
                    int i = Convert.ToInt32(xmlOptions.Attribute("index").Value);
                    if (i >= 1)
                    {
                        listOptions.index = i;
                    }
                }
                else
                {
                    throw new Exception(string.Format(Resources.XMLAttributeError, "index"));
                }
            }

            if (xmlOptions.HasElements == true)
            {
                // Only the last child element is read, and its name is not checked, so any child
                // is treated as the orderby element.
                var xmlOrderBy = xmlOptions.Elements().LastOrDefault();
                if (xmlOrderBy == null)
                {
                    throw new Exception(string.Format(Resources.XMLChildError));
                }

                listOptions.orderedBy = true;

                if (xmlOrderBy.Attribute("property") != null)
                {
                    listOptions.orderedByProperty = xmlOrderBy.Attribute("property").Value;
                }
                else
                {
                    throw new Exception(string.Format(Resources.XMLAttributeError, "property"));
                }

                if (xmlOrderBy.Attribute("direction") != null)
                {
                    listOptions.direction = xmlOrderBy.Attribute("direction").Value;
                }
                else
                {
                    throw new Exception(string.Format(Resources.XMLAttributeError, "direction"));
                }
            }
            else
            {
                // With no child elements, ordering stays off and direction defaults to
                // "ascending".
                listOptions.direction = "ascending";
            }
            return listOptions;
        }
    }
}
