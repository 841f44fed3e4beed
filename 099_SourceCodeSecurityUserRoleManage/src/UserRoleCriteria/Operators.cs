/*
 * Defines a list type and an operator description that pairs a Comparison with a display name, a
 * UI type and Pre and Post strings. Operator writes itself to XML with XmlSerializer and reads it
 * back, covering its public read/write properties, so one operator can be passed around as text.
 */
using System;
using System.Collections.Generic;

namespace SourceCode.Security.UserRoleManager.Management.UserRoleCriteria
{
    [Serializable]
    public class Operators : List<Operator>
    {
        public Operators()
        {
        }
    }
    [Serializable]
    public class Operator
    {
        private Comparison _comparison;
        private string _compareItem;
        private string _uiType;
        private string _pre;
        private string _post;

        /// <summary>
        /// StringWriter reports UTF-16 as its encoding, so the XML declaration written here names
        /// utf-16.
        /// </summary>
        public string SerializeGUIComparison()
        {
            System.IO.StringWriter stringWriter = new System.IO.StringWriter();
            System.Xml.Serialization.XmlSerializer xmlSerializer = new System.Xml.Serialization.XmlSerializer(typeof(Operator));
            xmlSerializer.Serialize(stringWriter, this);
            return stringWriter.ToString();
        }

        /// <summary>
        /// The reader comes from SourceCode.Xml.XmlExtensions.CreateXmlReader and is disposed after
        /// reading; malformed XML surfaces as InvalidOperationException from XmlSerializer.
        /// </summary>
        public static Operator DeserializeGUIComparison(string QueryXML)
        {
            using (System.Xml.XmlReader reader = SourceCode.Xml.XmlExtensions.CreateXmlReader(QueryXML, false))
            {
                System.Xml.Serialization.XmlSerializer xmlSerializer = new System.Xml.Serialization.XmlSerializer(typeof(Operator));
                return (Operator)xmlSerializer.Deserialize(reader);
            }
        }

        /// <summary>
        /// XmlSerializer needs this parameterless constructor to create instances when reading.
        /// </summary>
        public Operator()
        {
        }

        /// <summary>
        /// UIType, Pre and Post stay null.
        /// </summary>
        public Operator(Comparison CompareValue, string CompareItem)
        {
            _compareItem = CompareItem;
            _comparison = CompareValue;
        }

        public Comparison Actual
        {
            get { return _comparison; }
            set { _comparison = value; }
        }

        public string Name
        {
            get { return _compareItem; }
            set { _compareItem = value; }
        }

        public string UIType
        {
            get { return _uiType; }
            set { _uiType = value; }
        }

        public string Pre
        {
            get { return _pre; }
            set { _pre = value; }
        }

        public string Post
        {
            get { return _post; }
            set { _post = value; }
        }
    }
}
