/*
 * Reads the SmartObject's default read, list and report methods from
 * <defaults><methods>…</methods></defaults>. Each of the three children is optional, but they are
 * only recognised in that order. Each child with a name that is not empty adds a DefaultMethod:
 * its Name is the kind's name, and its Method points to the owning definition's method of that
 * name when such a method exists. Names are resolved against Container's Methods, so the methods
 * must be read before the defaults.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.Xml.Serialization;

namespace SourceCode.SmartObjects.Runtime
{
    public class SmartObjectDefault : ContainerXmlTextSerializable
    {
        /// <summary>
        /// Entries are only ever added, so each defaults element read appends to what earlier reads
        /// produced.
        /// </summary>
        private ICollection<DefaultMethod> _defaultMethods = new List<DefaultMethod>();

        public SmartObjectDefault(SmartObjectDefinition smartObject)
        {
            // The owner is stored as Container and is cast back to SmartObjectDefinition when
            // method names are resolved.
            Container = smartObject;
        }

        public ICollection<DefaultMethod> DefaultMethods { get => _defaultMethods; }
        
        public override void ReadXml(XmlTextReader reader)
        {
            if (!reader.IsStartElement("defaults"))
            {
                return;
            }

            reader.ReadStartElement("defaults");

            reader.ReadStartElement("methods");

            if (reader.IsStartElement("read"))
            {
                if (reader.GetAttribute("name") != string.Empty)
                {
                    var Method = new DefaultMethod();
                    var Method_name = reader.GetAttribute("name");

                    Method.Type = DefaultMethodType.Read;
                    Method.Name = DefaultMethodType.Read.ToString();

                    // When no method has that name, the entry is still added, with Method left
                    // unset.
                    if (((SmartObjectDefinition)Container).Methods.ContainsName(Method_name))
                    {
                        Method.Method = ((SmartObjectDefinition)Container).Methods[Method_name];
                    }

                    _defaultMethods.Add(Method);
                }

                // Skip moves past the element whether or not an entry was added, so the next check
                // sees the following sibling.
                reader.Skip();
            }

            if (reader.IsStartElement("list"))
            {
                if (reader.GetAttribute("name") != string.Empty)
                {
                    var Method = new DefaultMethod();
                    var Method_name = reader.GetAttribute("name");

                    Method.Type = DefaultMethodType.List;
                    Method.Name = DefaultMethodType.List.ToString();
                    if (((SmartObjectDefinition)Container).Methods.ContainsName(Method_name))
                    {
                        Method.Method = ((SmartObjectDefinition)Container).Methods[Method_name];
                    }

                    _defaultMethods.Add(Method);
                }

                reader.Skip();
            }

            if (reader.IsStartElement("report"))
            {
                if (reader.GetAttribute("name") != string.Empty)
                {
                    var Method = new DefaultMethod();
                    var Method_name = reader.GetAttribute("name");

                    Method.Type = DefaultMethodType.Report;
                    Method.Name = DefaultMethodType.Report.ToString();
                    if (((SmartObjectDefinition)Container).Methods.ContainsName(Method_name))
                    {
                        Method.Method = ((SmartObjectDefinition)Container).Methods[Method_name];
                    }

                    _defaultMethods.Add(Method);
                }

                reader.Skip();
            }

            // Closes </methods> and then </defaults>.
            reader.ReadEndElement();
            reader.ReadEndElement();
        }
        
    }
}
