/*
 * Converts objects that implement IXmlTextSerialization to and from XML strings through in-memory
 * string writers and readers; each object writes and reads its own elements with WriteXml and
 * ReadXml. ReadCollectionXml fills a list from repeated item elements, which may sit inside a
 * named collection element. It creates each item by reflection through createNewObject, and each
 * item then reads itself from the shared reader.
 */
using System;
using SourceCode.SmartObjects.Runtime;

public static class XMLHelper
{
    public static string ToXml(IXmlTextSerialization obj)
    {
        using (System.IO.StringWriter stringWriter = new System.IO.StringWriter())
        {
            using (System.Xml.XmlTextWriter xmlTextWriter = new System.Xml.XmlTextWriter(stringWriter))
            {
                obj.WriteXml(xmlTextWriter);
                return stringWriter.ToString();
            }
        }
    }

    public static void FromXml(IXmlTextSerialization obj, string strXml)
    {
        // Null or empty input is rejected before any reader is built.
        if (string.IsNullOrEmpty(strXml))
        {
            throw new Exception("Error object not found");
        }

        try
        {

            using (System.IO.StringReader stringReader = new System.IO.StringReader(strXml))
            {
                using (System.Xml.XmlTextReader xmlTextReader = new System.Xml.XmlTextReader(stringReader))
                {
                    obj.ReadXml(xmlTextReader);
                }
            }

        }
        catch (Exception ex)
        {
            // A read failure is rethrown as a plain Exception whose message holds the object's
            // runtime type, its Name and the first error's message. The first exception is not
            // attached as the inner exception.
            ContainerXmlTextSerializable temp = obj as ContainerXmlTextSerializable;
            throw new Exception(new System.Text.StringBuilder(string.Format("Deserialize error '{0}' '{1}' '{2}'", temp.GetType().ToString(), temp.Name, ex.Message)).ToString());
        }
    }

    public static void ReadCollectionXml(string colName, string itemName, System.Xml.XmlTextReader reader, System.Collections.IList container, Type itemType)
    {
        // An empty colName means there is no wrapper element and items are read where the reader
        // stands. Otherwise nothing is read unless the reader is on a colName start tag.
        if (reader.IsStartElement(colName) || colName == string.Empty)
        {
            // An empty wrapper such as an empty colName element is skipped, and the container is
            // left unchanged.
            if (colName == string.Empty || !reader.IsEmptyElement)
            {
                if (colName != string.Empty)
                    reader.ReadStartElement();

                // A single empty child element with no attributes counts as an empty collection,
                // so it is skipped and the wrapper is closed.
                if (reader.IsEmptyElement && reader.AttributeCount <= 0)
                {
                    reader.Skip();
                    if (colName != string.Empty)
                        reader.ReadEndElement();
                    return;
                }

                while (reader.IsStartElement(itemName))
                {
                    // The position is saved before each item is read. If an item's ReadXml does
                    // not move the reader, an exception is thrown, which stops the loop from
                    // running forever.
                    int linePos = reader.LinePosition;
                    int lineNumber = reader.LineNumber;
                    ContainerXmlTextSerializable newItem = createNewObject(itemType);
                    // The item is added to the list before it reads itself, so it stays in the
                    // list even if ReadXml throws.
                    container.Add(newItem);
                    newItem.ReadXml(reader);
                    if (linePos == reader.LinePosition && lineNumber == reader.LineNumber)
                        throw new Exception(string.Format("Error intenal loop: {0}", itemType.ToString()));
                }

                if (colName != string.Empty)
                    reader.ReadEndElement();
            }
            else
                reader.Skip();
        }
    }

    public static ContainerXmlTextSerializable createNewObject(Type typeofObject)
    {
        object value = new object();
        try
        {
            // Passing true allows types whose parameterless constructor is not public. The cast
            // below throws if the type does not derive from ContainerXmlTextSerializable.
            value = Activator.CreateInstance(typeofObject, true);
        }
        catch (Exception ex)
        {
            value = null;
            throw ex;
        }

        return (ContainerXmlTextSerializable)(value);
    }
}
