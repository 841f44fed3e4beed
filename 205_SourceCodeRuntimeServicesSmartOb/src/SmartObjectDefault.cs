/*
 * Serializes a smart object's read, list and report default methods to and from a "defaults"
 * element that wraps a "methods" element. ReadXml resolves each named method through the owning
 * definition's Methods collection, which is the Container set in the constructor, and adds a
 * DefaultMethod entry for it. WriteXml reduces the collection back to one method name per type and
 * always emits all three child elements. An empty name stands for "no default" in both directions.
 */
using System;
using System.Xml;

namespace SourceCode.Runtime.Services.SmartObjects
{
    public class SmartObjectDefault : ContainerXmlTextSerializable
    {
        private DefaultMethodCollection _defaultMethods;

        public SmartObjectDefault(SmartObjectDefinition smartObject)
        {
            // The collection is created with this instance as its owner.
            _defaultMethods = new DefaultMethodCollection(this);
            // ReadXml casts Container to SmartObjectDefinition to look up methods by name, so the
            // definition passed here must be the one whose methods the defaults refer to.
            Container = smartObject;
        }

        public DefaultMethodCollection DefaultMethods
        {
            get => _defaultMethods;
            protected set => _defaultMethods = value;
        }

        public override void ReadXml(XmlTextReader reader)
        {
            // When the reader is not on a "defaults" element, nothing is consumed.
            // SmartObjectDefinition.ReadXml loops on this same check, so the element must be
            // consumed when present.
            if (reader.IsStartElement("defaults"))
            {
                reader.ReadStartElement("defaults");
                reader.ReadStartElement("methods");

                // The children are matched in the fixed order read, list, report. Each check only
                // looks at the element the reader currently sits on, so an element out of this
                // order is not turned into an entry.
                if (reader.IsStartElement("read"))
                {
                    // WriteXml writes name="" for a type that has no default, and that value skips
                    // the entry here. The element is still skipped below.
                    if (reader.GetAttribute("name") != string.Empty)
                    {
                        var d = new DefaultMethod();
                        var n = reader.GetAttribute("name");
                        d.Type = DefaultMethodType.Read;
                        // The entry's Name is the enum text, for example "Read". The method's own
                        // name is reached through Method.
                        d.Name = DefaultMethodType.Read.ToString();
                        // The attribute value is used as a key into the definition's Methods
                        // collection, so the method must already have been read before the
                        // defaults.
                        d.Method = ((SmartObjectDefinition)Container).Methods[n];
                        DefaultMethods.Add(d);
                    }

                    // Skip moves past the whole element, including any children, to its next
                    // sibling.
                    reader.Skip();
                }

                if (reader.IsStartElement("list"))
                {
                    if (reader.GetAttribute("name") != string.Empty)
                    {
                        var d = new DefaultMethod();
                        var n = reader.GetAttribute("name");
                        d.Type = DefaultMethodType.List;
                        d.Name = DefaultMethodType.List.ToString();
                        d.Method = ((SmartObjectDefinition)Container).Methods[n];
                        DefaultMethods.Add(d);
                    }

                    reader.Skip();
                }

                if (reader.IsStartElement("report"))
                {
                    if (reader.GetAttribute("name") != string.Empty)
                    {
                        var d = new DefaultMethod();
                        var n = reader.GetAttribute("name");
                        d.Type = DefaultMethodType.Report;
                        d.Name = DefaultMethodType.Report.ToString();
                        d.Method = ((SmartObjectDefinition)Container).Methods[n];
                        DefaultMethods.Add(d);
                    }

                    reader.Skip();
                }

                // The first ReadEndElement closes "methods" and the second closes "defaults",
                // mirroring the two ReadStartElement calls.
                reader.ReadEndElement();
                reader.ReadEndElement();
            }
        }

        public override void WriteXml(XmlTextWriter writer)
        {
            writer.WriteStartElement("defaults");
            // Each name stays empty when no default of that type exists, which yields name="" in
            // the output.
            var r = string.Empty;
            var l = string.Empty;
            var rp = string.Empty;
            if (DefaultMethods.Count > 0)
                foreach (var m in DefaultMethods)
                    if (m.Method != null)
                    {
                        switch (m.Type)
                        {
                            case DefaultMethodType.Read:
                                r = m.MethodName;
                                break;
                            case DefaultMethodType.List:
                                l = m.MethodName;
                                break;
                            case DefaultMethodType.Report:
                                rp = m.MethodName;
                                break;
                        }
                    }

            writer.WriteStartElement("methods");

            #region Read

            writer.WriteStartElement("read");
            writer.WriteAttributeString("name", r);
            writer.WriteEndElement();

            #endregion

            #region List

            writer.WriteStartElement("list");
            writer.WriteAttributeString("name", l);
            writer.WriteEndElement();

            #endregion

            #region Report

            writer.WriteStartElement("report");
            writer.WriteAttributeString("name", rp);
            writer.WriteEndElement();

            #endregion

            // Closes "methods" first, then "defaults".
            writer.WriteEndElement();
            writer.WriteEndElement();
        }
    }
}
