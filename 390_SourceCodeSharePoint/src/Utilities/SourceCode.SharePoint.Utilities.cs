/*
 * Provides static XML helpers: a namespace manager tied to a document's root namespace, a lookup
 * of a keyed Property node inside a feature definition, and two pairs of string round-trips that
 * turn objects into UTF-8 text and back, one pair using SoapFormatter and the other XmlSerializer.
 * Serialize is read back by Deserialize, and SerializeXml by DeserializeXml, because each reader
 * expects the format its own writer produces. GetPropertyNode uses GetNSManager to map the "sp"
 * prefix so its XPath queries can match elements in a namespace. The name encode and decode
 * wrappers pass straight through to XmlConvert.
 */
namespace SourceCode.SharePoint.Utilities
{
    using System;
    using System.IO;
    using System.Text;
    using System.Xml;
    using System.Xml.Serialization;
    using System.Runtime.Serialization.Formatters;
    using System.Runtime.Serialization.Formatters.Soap;
    using System.Xml.Xsl;

    /// <summary>
    /// Utility Class. 
    /// Provides utility methods usable across various classes.
    /// </summary>
    public class XMLUtil
    {
        /// <summary>
        /// Binds the given prefix to the namespace URI of the document element, so XPath queries
        /// using that prefix match elements in the root's default namespace. The document must have
        /// a root element. The manager shares the document's name table, so names are compared
        /// against the same atomized strings.
        /// </summary>
        public static XmlNamespaceManager GetNSManager(XmlDocument xDoc, String prefix)
        {
            XmlNameTable nt = xDoc.NameTable;
            XmlNamespaceManager nm = new XmlNamespaceManager(nt);
            nm.AddNamespace(prefix, xDoc.DocumentElement.NamespaceURI);
            return nm;
        }

        public static XmlNode GetPropertyNode(XmlNode featureNode, string property)
        {
            // Reloads the node's outer XML into a separate document, so GetNSManager reads the
            // namespace from this node as the root and the "//" searches look only inside the
            // feature node's subtree.
            XmlDocument xmlDoc = new XmlDocument();
            xmlDoc.LoadXml(featureNode.OuterXml);
            XmlNamespaceManager xnsm = GetNSManager(xmlDoc, "sp");
            XmlAttribute receiverClass = xmlDoc.SelectSingleNode("//sp:Feature", xnsm).Attributes["ReceiverClass"];
            // Returns the first sp:Property whose Key attribute equals the argument, or null if
            // none matches. For example, the property "Name" builds the query
            // //sp:Property[@Key='Name'].
            XmlNode xmlNode = xmlDoc.SelectSingleNode("//sp:Property[@Key='" + property + "']", xnsm);

            return xmlNode;

        }


        /// <summary>
        /// Serializes the given object using the .Net SoapFormatter class. 
        /// It is assumed that this class is Serializable. The reason for the use of the SoapFormatter is that it has the ability to handle 
        /// nested hashtables/dictionaries.
        /// </summary>
        /// <param name="obj">The object to be serialized.</param>
        /// <returns>The serialized representation of the input object as a UTF8 encoded string.</returns>
        public static String Serialize(Object obj)
        {
            String retVal = "";
            MemoryStream pMemoryStream = null;
            try
            {
                // SoapFormatter writes the whole object graph, so obj and every object it
                // references must be serializable. The stream bytes are then decoded as UTF-8
                // text.
                SoapFormatter pFormatter = new SoapFormatter();
                pMemoryStream = new MemoryStream();
                pFormatter.Serialize(pMemoryStream, obj);

                Byte[] byteArray = pMemoryStream.ToArray();
                retVal = Encoding.UTF8.GetString(byteArray);
            }
            catch (Exception exception)
            {
                throw exception;
            }
            finally
            {
                // Closes the stream whether or not serialization threw. ToArray has already copied
                // the bytes, so closing does not affect retVal.
                if (pMemoryStream != null)
                    pMemoryStream.Close();
            }

            return retVal;
        }

        /// <summary>
        /// Serializes the given object using the .Net XmlSerializer class. 
        /// </summary>
        /// <param name="obj">The object to be serialized.</param>
        /// <returns>The serialized representation of the input object as a UTF8 encoded string.</returns>
        public static String SerializeXml(Object obj)
        {
            String retVal = "";
            MemoryStream pMemoryStream = null;
            try
            {
                // The serializer is built for the runtime type of obj. A null obj throws here
                // before any stream is created, and the finally block then finds the stream still
                // null.
                XmlSerializer serializer = new XmlSerializer(obj.GetType());
                pMemoryStream = new MemoryStream();
                serializer.Serialize(pMemoryStream, obj);

                Byte[] byteArray = pMemoryStream.ToArray();
                retVal = Encoding.UTF8.GetString(byteArray);
            }
            catch (Exception exception)
            {
                throw exception;
            }
            finally
            {
                if (pMemoryStream != null)
                    pMemoryStream.Close();
            }

            return retVal;
        }

        /// <summary>
        /// Deserializes an object that was encoded using the Serialize() method in this class.
        /// </summary>
        /// <typeparam name="T">The expected type of the deserialized object.</typeparam>
        /// <param name="xml">The encoded representation of the object to be deserialized. Normally, this string will have been reproduced using the Serialize() method in this class.</param>
        /// <returns>An object of the indicated type.</returns>
        public static T Deserialize<T>(String xml)
        {
            // Undoes Serialize: the string is turned back into UTF-8 bytes and read from a memory
            // stream.
            Byte[] byteArray = UTF8Encoding.UTF8.GetBytes(xml);
            MemoryStream stream = new MemoryStream(byteArray);
            T retVal = default(T);

            try
            {
                SoapFormatter formatter = new SoapFormatter();
                // Simple assembly style lets the formatter bind types by assembly name without
                // needing the exact assembly version stored in the serialized data.
                formatter.AssemblyFormat = FormatterAssemblyStyle.Simple;

                object obj = formatter.Deserialize(stream) as object;
                // The cast throws InvalidCastException if the root of the stored graph is not a T.
                retVal = (T)obj;
            }
            finally
            {
                if (stream != null)
                    stream.Close();
            }

            return retVal;
        }

        /// <summary>
        /// Deserializes an object that was encoded using the SerializeXml() method in this class.
        /// </summary>
        /// <typeparam name="T">The expected type of the deserialized object.</typeparam>
        /// <param name="xml">The encoded representation of the object to be deserialized. Normally, this string will have been reproduced using the SerializeXml() method in this class.</param>
        /// <returns>An object of the indicated type.</returns>
        public static T DeserializeXml<T>(String xml)
        {
            Byte[] byteArray = UTF8Encoding.UTF8.GetBytes(xml);
            MemoryStream stream = new MemoryStream(byteArray);
            T retVal = default(T);
            try
            {
                // The serializer is built for the declared type T rather than a runtime type, so
                // the XML root must match what XmlSerializer writes for T.
                XmlSerializer serializer = new XmlSerializer(typeof(T));
                object obj = serializer.Deserialize(stream);
                retVal = (T)obj;
            }
            catch (Exception exception)
            {
                throw exception;
            }
            finally
            {
                if (stream != null)
                    stream.Close();
            }

            return retVal;
        }

        /// <summary>
        /// XmlConvert.EncodeName - This converts a string to a valid XML element name.
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public static string XmlEncodeName(string data)
        {
            // For example, "a b" becomes "a_x0020_b", and XmlDecodeName turns it back into "a b".
            return System.Xml.XmlConvert.EncodeName(data);
        }

        /// <summary>
        /// XmlConvert.DecodeName - This converts XML encoded element name into its normal string representation.
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public static string XmlDecodeName(string data)
        {
            return System.Xml.XmlConvert.DecodeName(data);
        }
    }
}
