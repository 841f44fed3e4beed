/*
 * Internal helpers that turn XML-serializable objects into strings and back. ToXml runs the
 * object's WriteXml against an in-memory writer and returns the text. FromXml rejects empty input,
 * hardens a reader with EnsureSecureXmlTextReader and hands it to the object's ReadXml. Any
 * failure is wrapped in an ExceptionXml that carries the source XML. StrToByteArray encodes a
 * string as ASCII.
 */
using System;
using System.IO;
using System.Xml;
using System.Xml.XPath;
using System.Xml.Xsl;
using System.Diagnostics;
using System.Text;
using SourceCode.SmartObjects.Authoring.Properties;

namespace SourceCode.SmartObjects.Authoring
{
    /// <summary>
    /// The debugger steps over these helpers instead of into them.
    /// </summary>
    [DebuggerStepThrough]
    internal static class XMLHelper
    {
        internal static string ToXml(IXmlTextSerialization obj)
        {
            StringWriter strWriter = null;
            XmlTextWriter xmlWriter = null;
            try
            {
                strWriter = new StringWriter();
                xmlWriter = new XmlTextWriter(strWriter);
                obj.WriteXml(xmlWriter);
            }
            catch(Exception e)
            {
                throw e;
            }
            finally
            {
                if(strWriter != null) strWriter.Close();
                if(xmlWriter != null)
                {
                    xmlWriter.Flush();
                    xmlWriter.Close();
                }
            }
            return strWriter.ToString();
        }

        /// <summary>
        /// Null or empty input fails before any reader is created, with the object-not-found
        /// resource message rather than a parse error.
        /// </summary>
        internal static void FromXml(IXmlTextSerialization obj, string strXml)
        {
            if (String.IsNullOrEmpty(strXml))
            {
                throw new Exception(Resources.ErrorObjectNotFound);
            }
            try
            {
                using (StringReader strReader = new StringReader(strXml))
                {
                    using (XmlTextReader reader = new XmlTextReader(strReader))
                    {
                        obj.ReadXml(EnsureSecureXmlTextReader(reader));
                    }
                }
            }
            catch (Exception ex)
            {
                // The message combines the target's runtime type, its Name and the inner message,
                // and XmlText keeps the full input so callers can see what failed to load.
                PersistableContainerObjectXmlTextSerializable objSmo = obj as PersistableContainerObjectXmlTextSerializable;
                ExceptionXml exc = new ExceptionXml(String.Format(Resources.ErrorDeserialize, objSmo.GetType().ToString(), objSmo.Name, ex.Message))
                {
                    XmlText = strXml
                };
                throw exc;
            }
        }

        /// <summary>
        /// Carries the XML text and an optional object name alongside the message; only the
        /// parameterless constructor initialises XmlText to an empty string.
        /// </summary>
        internal class ExceptionXml : Exception
        {
            private string _xmlText;
            private String _objectName;

            internal ExceptionXml()
            {
                XmlText = String.Empty;
            }

            internal ExceptionXml(string message)
                : base(message)
            {
            }

            internal string XmlText
            {
                get { return _xmlText; }
                set { _xmlText = value; }
            }

            internal String ObjectName
            {
                get { return _objectName; }
                set { _objectName = value; }
            }
        }

        /// <summary>
        /// A null reader is passed back unchanged. Otherwise the same instance is configured in
        /// place and returned, so the call can wrap an argument inline, as FromXml does.
        /// </summary>
        public static XmlTextReader EnsureSecureXmlTextReader(XmlTextReader reader)
        {
            if (reader == null)
                return reader;

            // [OWASP] http://www.owasp.org/index.php/XML_External_Entity_%28XXE%29_Vulnerability
            // [C#]    http://msdn.microsoft.com/en-us/library/185hkzde.aspx

            // [OWASP](a) ensure that XmlTextReader properly sets the XmlResolver to own (not external)
            if (reader.Settings != null)
            {
                reader.Settings.IgnoreProcessingInstructions = true;
                // Caps the characters produced by expanding entities at 1024, which bounds how far
                // entity references can grow the input.
                reader.Settings.MaxCharactersFromEntities = 1024;
                reader.Settings.XmlResolver = null;
            }

            // [OWASP](b) programmatically configure XmlTextReader to not treat entity references as expanded entities and to set a null resolver
            reader.ProhibitDtd = true; // .NET 3.5+
            reader.XmlResolver = null;

            return reader;
        }

        internal static byte[] StrToByteArray(string str)
        {
            // Characters outside the 0–127 range have no ASCII form and are replaced with
            // question-mark bytes.
            System.Text.ASCIIEncoding encoding = new System.Text.ASCIIEncoding();
            return encoding.GetBytes(str);
        }    

    }
}
