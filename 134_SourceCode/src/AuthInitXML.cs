/*
 * Parses an XML string into a list holding the inner text of every Domain element at any depth. It
 * can also write that list back out as an AuthInit element with one Domain child per entry.
 * Parsing happens once, in the constructor. The parsed document is then dropped, so Domains is the
 * only state that SerializeToXML reads.
 */
using System.Collections.Generic;
using System.Text;
using System.Xml;
using System.IO;

public class AuthInitXML
{
    XmlDocument xmlDoc;

    public List<string> Domains;

    public AuthInitXML(string xml) 
    {
        this.Domains = new List<string>();
        this.SetupAuthInit(xml);
    }

    void SetupAuthInit(string xml)
    {
        if (this.xmlDoc == null)
        {
            xmlDoc = new XmlDocument();
        }

        this.xmlDoc.LoadXml(xml); // We will just overwrite

        XmlNodeList nodeLst = xmlDoc.SelectNodes("//Domain");

        this.Domains.Clear();

        foreach (XmlNode node in nodeLst)
        {
            this.Domains.Add(node.InnerText);
        }

        xmlDoc.RemoveAll();
        // Dropping the document means later edits to Domains are the only input to serialization.
        xmlDoc = null;
    }

    public string SerializeToXML()
    {
        StringBuilder sb = new StringBuilder();
        StringWriter sw = new StringWriter(sb);
        XmlTextWriter Output = new XmlTextWriter(sw);

        Output.WriteStartElement("AuthInit");

        foreach (string domain in this.Domains)
        {
            Output.WriteStartElement("Domain");
            Output.WriteString(domain);
            Output.WriteEndElement();
        }

        // No XML declaration is written; the output starts directly with the AuthInit element.
        Output.WriteEndElement();

        Output.Flush();
        Output.Close();
        sw.Flush();
        sw.Close();

        return sb.ToString();
    }
}
