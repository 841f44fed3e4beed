using System;
using System.Collections.Generic;
using System.Xml;
using System.IO;
using System.Text;
using System.Diagnostics.CodeAnalysis;

namespace SourceCode.SmartObjects.Client
{
    /// <summary>
    /// Provides information about the object and version being called
    /// </summary>
    public class ServerInfo
    {
        string _name;
        List<string> _methods ;
        string _version;
        long _ticks;

        /// <summary>
        /// Provides information about the object and version being called
        /// </summary>
        public ServerInfo(string name, string version, long ticks, List<string> methods)
        {
            _name = name;
            _version = version;
            _methods = methods;
            _ticks = ticks;
        }
        
        ServerInfo()
        {
            _methods = new List<string>();
        }

        /// <summary>
        /// Version of the current service or endpoint
        /// </summary>
        public string Version
        {
            get { return _version; }
        }
        /// <summary>
        /// Major production of the version of the current service or endpoint
        /// </summary>
        public int MajorVersion
        {
            get 
            {
                if (String.IsNullOrEmpty(_version)) return 0;
                int subVersion;
                // If the first segment is not numeric, TryParse leaves the value at 0. For
                // example, "4.6.2" gives 4.
                Int32.TryParse(_version.Split('.')[0], out subVersion);
                return subVersion;
            }
        }
        /// <summary>
        /// Minor production of the version of the current service or endpoint
        /// </summary>
        public int MinorVersion
        {
            get 
            {
                if (String.IsNullOrEmpty(_version)) return 0;
                int subVersion;
                // A version with no '.' such as "4" has no minor segment, because
                // Split returns a single element, so 0 is returned.
                string[] segments = _version.Split('.');
                if (segments.Length < 2) return 0;
                Int32.TryParse(segments[1], out subVersion);
                return subVersion; 
            }
        }
        /// <summary>
        /// Name of the current service or endpoint
        /// </summary>
        public string Name
        {
            get { return _name; }
        }
        /// <summary>
        /// Methods available in the current service or endpoint
        /// </summary>
        public List<string> Methods
        {
            get { return _methods; }
        }
        /// <summary>
        /// Date/time in ticks when the server's version is released
        /// </summary>
        public DateTime Date
        {
            get { return new DateTime(_ticks); }
        }
        /// <summary>
        /// Create an instance of ServerInfo from an xml string
        /// </summary>
        public static ServerInfo Create(string xml)
        {
            ServerInfo result = new ServerInfo();
            result.FromXml(xml);
            return result;
        }

        /// <summary>
        /// Initializes ServerInfo from an xml string
        /// </summary>
        public void FromXml(string xml)
        {
            using (XmlTextReader reader = new XmlTextReader(new StringReader(xml)))
            {
                // External resolution is switched off, so a DTD or entity in the server text is
                // not fetched.
                reader.XmlResolver = null;
                if (reader.IsStartElement("versioninfo"))
                {
                    // An empty <versioninfo/> leaves all fields at their defaults; the name and
                    // version stay null.
                    if (!reader.IsEmptyElement)
                    {
                        _name = reader.GetAttribute("name");
                        _version = reader.GetAttribute("version");
                        // A missing or non-numeric dateticks value leaves the ticks at 0, so Date
                        // returns DateTime.MinValue.
                        Int64.TryParse(reader.GetAttribute("dateticks"), out _ticks);
                        reader.ReadStartElement("versioninfo");
                        bool emptyMethods = reader.IsStartElement("methods") && reader.IsEmptyElement;
                        reader.ReadStartElement("methods");
                        _methods = new List<string>();
                        // Each ReadElementString moves to the next node, so the loop stops at the
                        // first non-"method" node, normally </methods>. Whitespace between
                        // elements would end the loop early.
                        while (reader.Name == "method")
                        {
                            _methods.Add(reader.ReadElementString("method"));
                        }
                        // Unless methods was empty, the first call closes methods; the last closes versioninfo.
                        if (!emptyMethods) reader.ReadEndElement(); // consume the end elem informatin
                        reader.ReadEndElement();
                    }
                }
            }

        }
        /// <summary>
        /// Generates an xml string serialized form for this object
        /// </summary>
        public string ToXml()
        {
            StringBuilder sb = new StringBuilder();
            using (XmlTextWriter writer = new XmlTextWriter(new StringWriter(sb)))
            {
                writer.WriteStartElement("versioninfo");
                writer.WriteAttributeString("name", _name);
                writer.WriteAttributeString("version", _version);
                writer.WriteAttributeString("dateticks", _ticks.ToString());
                writer.WriteStartElement("methods");
                foreach (string name in _methods)
                {
                    writer.WriteStartElement("method");
                    writer.WriteString(name);
                    writer.WriteEndElement();
                }
                writer.WriteEndElement(); // methods
                writer.WriteEndElement(); // versioninfo
                writer.Flush();
                // Returned inside the using block after Flush, so the builder holds the full text
                // before the writer is disposed.
                return sb.ToString(); 
            }        
        }
    }
}
