/*
 * Defines one data item filed under a category: its payload, path, owning category, data type and
 * name, a writable Guid and rights value, and XML output as a string, a document or an element.
 */
using SourceCode.Categories.Client;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Xml;

namespace SourceCode.WebDesigner.Framework.SmartForms.Interfaces
{
    public interface ICategoryDataWrapper
    {
        string Data { get; }
        string CategoryPath { get; }
        ICategoryWrapper Category { get; }
        CategoryServer.dataType DataType { get; }
        string Name { get; }
        Guid Guid { get; set; }
        long ObjectRights { get; set; }
        IEnumerable ContainedList { get; }
        string ToXml();
        XmlDocument ToXmlDocument();
        XmlElement ToXmlElement(XmlDocument dataDoc);
    }
}
