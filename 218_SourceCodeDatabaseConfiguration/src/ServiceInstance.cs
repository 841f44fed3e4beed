/*
 * Wraps one service's XML node, reading its guid attribute and the semicolon-separated LDAP and
 * NETBIOSNAME key values into lists, and lets callers rewrite a named key's text.
 */
#region Using Directives
using System;
using System.Collections.Generic;
using System.Xml;
#endregion

namespace SourceCode.Database.Configuration
{
    #region ServiceInstance
    public class ServiceInstance
    {
        public readonly List<string> LdapNodes;
        public readonly List<string> NetBiosNodes;
        public readonly string Guid;
        public readonly XmlNode ServiceXml;

        public ServiceInstance(XmlNode node)
        {
            this.ServiceXml = node;
            this.Guid = this.ServiceXml.Attributes["guid"].Value;
            // The leading // searches the whole owner document, not just this node; Split keeps
            // empty entries, so "a;;b" gives three items.
            this.LdapNodes = new List<string>(node.SelectSingleNode("//key[@name='LDAP']").InnerText.Split(';'));
            this.NetBiosNodes = new List<string>((node.SelectSingleNode("//key[@name='NETBIOSNAME']").InnerText.Split(';')));
        }

        public void SetNode(string name, string innerText)
        {
            // Same document-wide search, so only the first matching key changes; with no match,
            // node is null and the next line throws.
            XmlNode node = this.ServiceXml.SelectSingleNode(string.Format("//key[@name='{0}']", name));
            node.InnerText = innerText;
        }
    }
    #endregion
}
