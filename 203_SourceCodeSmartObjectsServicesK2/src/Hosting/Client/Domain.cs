/*
 * Maps DataSource XML elements to Domain objects, taking the LDAP path from the Path attribute and
 * the NetBIOS name from the NetBiosName attribute. GetEnumerable lazily maps every descendant of
 * the given elements. Convert maps a single element. SecurityLabel is not filled by either.
 */
using System.Collections.Generic;
using System.Xml.Linq;

namespace SourceCode.SmartObjects.Services.K2Management.Hosting.Client
{
    public class Domain
    {
        public string LDAPPath
        {
            get;
            set;
        }

        public string NetBiosName
        {
            get;
            set;
        }

        public string SecurityLabel
        {
            get;
            set;
        }

        public static IEnumerable<Domain> GetEnumerable(IEnumerable<XElement> dataSources)
        {
            // Descendants reaches nested elements at any depth. An element without Path or
            // NetBiosName throws NullReferenceException when .Value is read.
            foreach (XElement xElement in dataSources.Descendants())
            {
                yield return new Domain
                {
                    LDAPPath = xElement.Attribute("Path").Value,
                    NetBiosName = xElement.Attribute("NetBiosName").Value
                };
            }
        }

        internal static Domain Convert(XElement xElement) => new Domain
        {
            LDAPPath = xElement.Attribute("Path").Value,
            NetBiosName = xElement.Attribute("NetBiosName").Value
        };
    }
}
