/*
 * Defines a category data collection indexed by an object id string that can be written out as an
 * XML string or an XmlDocument.
 */
using SourceCode.Categories.Client;
using System.Xml;

namespace SourceCode.WebDesigner.Framework.SmartForms.Interfaces
{
    public interface ICategoryDataCollectionWrapper
    {
        ICategoryDataWrapper this[string objID] { get; }
        string ToXml();
        XmlDocument ToXmlDocument();
    }
}
