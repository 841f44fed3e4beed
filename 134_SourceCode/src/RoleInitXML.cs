/*
 * Parses a role-init XML string once, from the constructor. The text of the first init element is
 * a semicolon-separated list of key=value pairs. LDAPPath sets the LDAPPath property. DataSources
 * holds a further XML document in which each DataSource element becomes a DomainAttribute, taking
 * its NetBiosName and Path attributes.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.Web;

public class RoleInitXML
{

    XmlDocument roleInitXmlDoc;
    XmlDocument dataSourcesXmlDoc;

    public List<DomainAttribute> DataSources = new List<DomainAttribute>();
    private String ldapPath = String.Empty;

    public RoleInitXML(String xml)
    {
        SetupRoleInit(xml);
    }

    public String LDAPPath
    {
        get { return this.ldapPath; }
        set { this.ldapPath = value; }
    }

    private void SetupRoleInit(String xml)
    {
        if (roleInitXmlDoc == null)
        {
            roleInitXmlDoc = new XmlDocument();
            // A null resolver stops external entities and DTDs referenced by the input from being
            // fetched.
            roleInitXmlDoc.XmlResolver = null;
            roleInitXmlDoc.LoadXml(xml);

            XmlNode roleInit = roleInitXmlDoc.SelectSingleNode("//init");
            // The text is split on ';' before anything else, so the DataSources XML must not
            // contain a semicolon or it is cut apart. Unknown keys are ignored.
            String[] nvp = roleInit.InnerText.Split(';');
            foreach (String keyValue in nvp)
            {
                KeyValuePair<String, String> nameValue = SplitKeyValue(keyValue);
                if (nameValue.Key == "LDAPPath")
                    this.LDAPPath = nameValue.Value;
                else if (nameValue.Key == "DataSources")
                {
                    dataSourcesXmlDoc = new XmlDocument();
                    dataSourcesXmlDoc.XmlResolver = null;
                    dataSourcesXmlDoc.LoadXml(nameValue.Value);
                    XmlNodeList dsSourcesNode = dataSourcesXmlDoc.SelectNodes("//DataSource");
                    foreach (XmlNode dsSourceNode in dsSourcesNode)
                    {
                        DomainAttribute domainAttrib = new DomainAttribute();
                        // A DataSource element without a NetBiosName or Path attribute throws
                        // NullReferenceException here.
                        domainAttrib.NetBiosName = dsSourceNode.Attributes["NetBiosName"].InnerText;
                        domainAttrib.Ldap = dsSourceNode.Attributes["Path"].InnerText;
                        DataSources.Add(domainAttrib);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Splits at the first '=', so "a=b=c" gives key a and value b=c. Text with no '=' yields an
    /// empty pair that matches neither known key.
    /// </summary>
    private KeyValuePair<String, String> SplitKeyValue(String keyValue)
    {
        var emptyKeyValue = new KeyValuePair<String, String>(String.Empty, String.Empty);
        if (keyValue.IndexOf('=') == -1)
            return emptyKeyValue;

        return new KeyValuePair<String, String>(
            keyValue.Substring(0, keyValue.IndexOf('=')),
            keyValue.Substring(keyValue.IndexOf('=') + 1));
    }
}
