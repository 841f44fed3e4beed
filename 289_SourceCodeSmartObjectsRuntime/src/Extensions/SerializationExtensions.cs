/*
 * Writes dependencies as XML: the collection method opens one wrapper element and passes each item
 * to the single-item method, which writes one element holding class and system-name children. The
 * writer must already be positioned where these elements belong.
 */
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using SourceCode.SmartObjects.ServiceBrokerStore.Extensions;
namespace SourceCode.SmartObjects.Runtime.Extensions
{
    public static class SerializationExtensions
    {
        internal static void WriteXml(this Dependency dependency, XmlWriter writer)
        {
            // A null entry writes nothing, so nulls inside a collection are dropped.
            if (dependency == null) { return; }

            writer.WriteStartElement("dependancy");

            writer.WriteElementStringIfNotNull("class", dependency.Class);
            writer.WriteElementStringIfNotNull("systemname", dependency.SystemName);

            writer.WriteEndElement();
        }

        internal static void WriteXml(this IEnumerable<Dependency> dependencies, XmlWriter writer)
        {
            // Null or empty input writes no wrapper element at all.
            if (dependencies == null || !dependencies.Any()) { return; }

            writer.WriteStartElement("dependancies");

            foreach (Dependency dependency in dependencies)
            {
                dependency.WriteXml(writer);
            }

            writer.WriteEndElement();
        }
    }
}
