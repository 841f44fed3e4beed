/*
 * Serialises the history items under one HistoryItems element, importing each item's node because
 * it was created in a separate XML document.
 */
using SourceCode.Install.Logging;
using System.Xml;

namespace SourceCode.Install.Package.Repositories;

public class EntryHistory : System.Collections.Generic.List<EntryHistoryItem>
{
    public XmlNode Save()
    {
        var document = new XmlDocument();
        document.LoadXml("<HistoryItems />");
        foreach (var item in this)
        {
            document.DocumentElement.AppendChild(document.ImportNode(item.Save(), true));
        }
        return document.DocumentElement;
    }
}
