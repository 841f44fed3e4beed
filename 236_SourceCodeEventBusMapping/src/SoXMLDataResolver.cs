/*
 * Reads and writes named property values in an XML document held as the ResolverManager's context.
 * The document is parsed on first use and cached on this instance.
 */
using System;
using System.Xml;
using SourceCode.EventBus.Common;
using SourceCode.Framework.Data;

namespace SourceCode.EventBus.Mapping
{
    public class SOXMLDataResolver : RuntimeDataResolverBase
    {
        #region Private members
        private XmlDocument _xmldoc;
        #endregion
        #region Interface Overrides
        public override string Id
        {
            get { return "4756240D-45B8-4ac0-B47F-C0670BFF28BB"; }
        }
       
        /// <summary>
        /// Looks first for property elements of that name in the Out broker package: one match
        /// yields its text, and several yield an object[] of their texts in document order, so
        /// matches "a" and "b" give {"a", "b"}. With no Out match it takes the first matching
        /// property in the In package, or returns null.
        /// </summary>
        public override object OnGetValue(string data)
        {
            object result = null;
            XmlNode dataNode = null;
            XmlNodeList resultList = null;
            int ctr = 0;

            EnsureXmlDocument();

            resultList = _xmldoc.DocumentElement.SelectNodes(String.Format("brokerpackage[@type='Out']/smartobject/property[@name='{0}']", data));
            if (resultList != null && resultList.Count > 0)
            {
                if (resultList.Count == 1)
                {
                    result = resultList[0].InnerText;
                }

                if (resultList.Count > 1)
                {
                    object[] dataarray = new object[resultList.Count];
                    foreach (XmlNode xmlnode in resultList)
                    {
                        dataarray[ctr] = xmlnode.InnerText;
                        ctr++;
                    }
                    return dataarray;
                }
            }
            else
            {
                dataNode = _xmldoc.DocumentElement.SelectSingleNode(String.Format("brokerpackage[@type='In']/smartobject/property[@name='{0}']", data));
                if (dataNode != null)
                { result = dataNode.InnerText; }
            }
            return result;
        }

        public override void OnSetValue(String data, Object value)
        {
            EnsureXmlDocument();
            // Targets the first matching property in any broker package; if none matches, data is
            // used as an XPath from the document root.
            XmlNode dataNode = _xmldoc.DocumentElement.SelectSingleNode(String.Format("brokerpackage/smartobject/property[@name='{0}']", data)) ?? _xmldoc.SelectSingleNode(data);
            dataNode.InnerText = value.ToString();
        }
        #endregion

        #region Private methods
        private void EnsureXmlDocument()
        {
            if (_xmldoc == null)
            {
                // The context must be a string, and once the document is cached, later changes to
                // the context are not seen.
                string xml = (string)ResolverManager.Context;
                _xmldoc = new XmlDocument();
                _xmldoc.XmlResolver = null;
                _xmldoc.LoadXml(xml);
            }
        }
        #endregion
    }
}
