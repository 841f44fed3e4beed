/*
 * Turns objects implementing IXmlTextSerialization into XML strings and fills such objects back
 * from XML strings. Read failures are wrapped in ExceptionXml, which keeps the XML that failed.
 * Also converts strings to ASCII bytes.
 */
using System;
using System.Xml;
using System.Text;
using System.IO;

namespace SourceCode.ServiceObjectModel.UI.Shared.BPHelpers 
{
    public static class XMLHelper
    {
        /// <summary>
        /// Carries the XML text that failed to load, plus an object name. Its constructors are
        /// internal, so only this assembly creates it.
        /// </summary>
        public class ExceptionXml : Exception
        {
            internal ExceptionXml()
            {
                XmlText = string.Empty;
            }
            internal ExceptionXml(string message) : base(message)
            {
            }

            private string _xmlText;
            private string _objectName;

            public string XmlText
            {
                get
                {
                    return _xmlText; 
                }
                set
                {
                    _xmlText = value;
                }
            }

            public string ObjectName
            {
                get
                {
                    return _objectName;
                }
                set
                {
                    _objectName = value;
                }
            }
        }

        /// <summary>
        /// The object writes itself through an XmlTextWriter over a StringWriter. Both writers are
        /// closed in the finally, and the text is returned afterwards.
        /// </summary>
        public static string ToXml(IXmlTextSerialization obj)
        {
            StringWriter stringWriter = null;
            XmlTextWriter xtw = null;

            try
            {
                stringWriter = new StringWriter();
                xtw = new XmlTextWriter(stringWriter);
                obj.WriteXml(xtw);
            }
            catch(Exception ex)
            {
                throw ex;
            }
            finally
            {
                if (stringWriter != null)
                    stringWriter.Close();
                if (xtw != null)
                {
                    xtw.Flush();
                    xtw.Close();
                }
            }

            return stringWriter.ToString();
        }

        /// <summary>
        /// Null or empty input throws "Object not found" before any reader exists. A failure during
        /// ReadXml becomes an ExceptionXml with the same message and XmlText set to the input.
        /// </summary>
        public static void FromXml(IXmlTextSerialization obj, string strXml)
        {
            if (String.IsNullOrEmpty(strXml))
            {
                throw new Exception("Object not found");
            }

            XmlTextReader xtr = null;
            StringReader strReader = null;

            try
            {
                strReader = new StringReader(strXml);
                xtr = new XmlTextReader(strReader);
                obj.ReadXml(xtr);
            }
            catch(Exception ex)
            {
                StringBuilder resMsg = new StringBuilder(ex.Message);
                throw new ExceptionXml (resMsg.ToString()){XmlText = strXml};
            }
            finally
            {
                if (xtr != null)
                    xtr.Close();
                if (strReader != null)
                    strReader.Close();
            }
        }

        /// <summary>
        /// Characters outside ASCII become '?' (0x3F), so "é" yields one byte 0x3F.
        /// </summary>
        public static byte[] StrToByteArray(string str)
        {
            ASCIIEncoding encoding = new ASCIIEncoding();
            return encoding.GetBytes(str);
        }
    }
}
