/*
 * Carries the OAuth resource ID, audience and an optional Graph client base URL, and converts them
 * to and from an XML string with XmlSerializer. BuildAADRoleInit creates the object,
 * WithGraphClientBaseUrl can then be chained onto it, and ToXml and FromXml round-trip it through
 * XML.
 */
using System;
using System.IO;
using System.Text;
using System.Xml;
using System.Xml.Serialization;
using SourceCode.Logging;

namespace SourceCode.SmartObjects.Services.SharePoint.Integration.Execution
{
    internal static class EnvironmentConfig
    {
        internal static RoleInit BuildAADRoleInit(string resourceId, string audience)
        {
            return new RoleInit
            {
                OAuthResourceID = resourceId,
                OAuthResourceAudience = audience
            };
        }
    }

    [Serializable]
    public class RoleInit
    {
        public String OAuthResourceID { get; set; }
        public String OAuthResourceAudience { get; set; }

        // Optional Graph Client base URL override
        public String GraphClientBaseUrl { get; set; }

        /// <summary>
        /// Only a non-empty baseUrl replaces GraphClientBaseUrl, so null or "" keeps the current
        /// value; returning this lets the call chain onto BuildAADRoleInit.
        /// </summary>
        internal RoleInit WithGraphClientBaseUrl(string baseUrl)
        {
            if (!string.IsNullOrEmpty(baseUrl))
            {
                GraphClientBaseUrl = baseUrl;
            }
            return this;
        }



        /// <summary>
        ///     This method takes this object and flattens it into an XML string representation.
        /// </summary>
        public String ToXml()
        {
            XmlSerializer ser = new XmlSerializer(typeof(RoleInit));
            XmlWriterSettings settings = new XmlWriterSettings
            {
                OmitXmlDeclaration = true
            };
            // Writing into a StringBuilder gives a string whose content is not tied to any byte
            // encoding.
            StringBuilder result = new StringBuilder();

            // NOTE: To avoid encoding issues with CreateWriter, I call ToString on the StringBuilder.
            using (XmlWriter xw = XmlWriter.Create(result, settings))
            {
                XmlSerializerNamespaces xmlns = new XmlSerializerNamespaces();
                // Mapping the empty prefix to the empty namespace stops the serializer from adding
                // the default xsi and xsd declarations to the root element.
                xmlns.Add(String.Empty, String.Empty);
                ser.Serialize(xw, this, xmlns);
                xw.Flush();
                return result.ToString();
            }
        }

        public static RoleInit FromXml(String inputXml)
        {
            try
            {
                StringReader sr = new StringReader(inputXml);

                XmlSerializer serializer = new XmlSerializer(typeof (RoleInit));

                        return (RoleInit)serializer.Deserialize(sr);
                    
            }
            catch (Exception ex)
            {
                // Any read or type error comes out as a plain Exception whose text includes the
                // underlying message.
                throw new Exception("Could not Deserialize XML string: " + ex.Message);
            }
        }
    }
}
