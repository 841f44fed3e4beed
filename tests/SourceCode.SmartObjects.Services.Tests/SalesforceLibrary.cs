// Stand-in: the Salesforce query library, an outside library the broker loads by path.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

/// <summary>
/// Stands in for the Salesforce query library that the Salesforce broker loads from its
/// configured query path and calls by reflection: logs in with the service account and answers a
/// K2sForce query document from the records a test holds, as the library answers it from the
/// Salesforce organisation. Fields a record lacks come back as the library's null marker.
/// </summary>
public class sForceImportQuery
{
    public static readonly List<XElement> Records = new List<XElement>();
    public static string Password = "secret";

    public string sForceQuery(string queryXml, string userName, string password, string wsdlFullName, ref string sessionID, ref string sessionURL)
    {
        if (sessionID == "")
        {
            if (password != Password)
                throw new UnauthorizedAccessException("INVALID_LOGIN: Invalid username or password for " + userName);
            sessionID = Guid.NewGuid().ToString();
            sessionURL = "urn:sforce:session";
        }

        var query = XElement.Parse(queryXml).Element("query");
        var from = (string)query.Element("from").Attribute("sfobject");
        var fields = query.Element("select").Attributes().Select(a => a.Value).ToList();
        var conditions = query.Element("where").Elements("sffields").ToList();
        var rows = Records
            .Where(r => r.Name == from && conditions.All(c => (string)r.Attribute((string)c.Attribute("sffieldname")) == (string)c.Attribute("sfvalue")))
            .Select(r => new XElement(from, fields.Select(f => new XAttribute(f, (string)r.Attribute(f) ?? "-setasnull-"))));
        return new XElement("K2sForce", new XElement("queryresult", rows)).ToString(SaveOptions.DisableFormatting);
    }
}
