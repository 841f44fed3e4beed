/*
 * Shared base for the choice builders, giving them a helper that tells XML item data apart from
 * JSON.
 */
using SourceCode.Forms.Utilities;
using System;
using System.Xml;

namespace SourceCode.Forms.Controls.Web.ControlPack
{
    public class SFCChoiceBase
    {
        private XmlDocument xmlDoc;

        public SFCChoiceBase()
        {
            this.xmlDoc = new XmlDocument();
        }

        /// <summary>
        /// Returns the parsed document, or null when parsing throws. Callers take null to mean the
        /// text is JSON.
        /// </summary>
        internal XmlDocument CheckLegacyData(string data)
        {
            try
            {
                return XmlHelper.CreateXmlDocument(data);
            }
            catch (Exception)
            {
                return null;
            }
        }
    }
}
