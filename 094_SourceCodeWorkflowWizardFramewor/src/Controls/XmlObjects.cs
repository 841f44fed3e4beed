/*
 * Holds plain types shaped for XmlSerializer and a helper that turns one of them into an indented
 * XML fragment. ModalDialog carries the text box expression and the breadcrumb selection built by
 * ModalDialog.getControlValueXML. Property and Value wrap it one level deeper.
 */
using System;
using System.Xml;
using System.Xml.Serialization;
using System.IO;

namespace SourceCode.Workflow.WizardFramework.Controls
{
    public class XmlObjects
    {
            public class Property
            {
                public string Name { get; set; }
                public string Description { get; set; }
                public string Type { get; set; }
                public string Parts { get; set; }
                public Value Value { get; set; }
            }

            public class Value
            {
                public ModalDialog ModalDialog { get; set; }
            }

            public class ModalDialog
            {
                public string WaterMarkExpression { get; set; }
                public string BreadCrumb { get; set; }
                public string BreadCrumb_Data { get; set; }
            }
    }

    #region Static Helper Methods For Serialization

    public static class SerializeObject
    {
        #region - ToXML
        /// <summary>
        /// This Method creates an xml string representation of an object
        /// </summary>
        public static string ToXML<T>(T objectToConvert)
        {
            string xmlString = "";

            XmlSerializer serializer = new XmlSerializer(typeof(XmlObjects.ModalDialog));
            XmlSerializerNamespaces namespaces = new XmlSerializerNamespaces(new[] { XmlQualifiedName.Empty });
            // Serializes with the runtime type of the argument, so a null argument throws at
            // GetType.
            XmlSerializer xmlSerializer = new XmlSerializer(objectToConvert.GetType());
            XmlWriterSettings settings = new XmlWriterSettings();
            settings.Indent = true;
            // With the empty namespace map passed to Serialize, the xsi and xsd declarations are
            // dropped, and the output starts directly at the root element.
            settings.OmitXmlDeclaration = true;
            using (StringWriter textWriter = new StringWriter())
            {
                using (XmlWriter writer = XmlWriter.Create(textWriter, settings))
                {
                    xmlSerializer.Serialize(writer, objectToConvert, namespaces);
                    xmlString = textWriter.ToString();
                }
            }

            return xmlString;
        }
        #endregion
    }
    #endregion
}
