/*
 * Keeps the service types of one ServiceTypeExplorer and finds them by name ignoring case. It
 * writes the whole set as one servicetypes XML element, built from each item's own ToXml output.
 */
#region Using directives

using System;
using System.Text;
using System.Xml;
using SourceCode.SmartObjects.Management.BaseClasses;
using SourceCode.SmartObjects.Management.Properties;

#endregion Using directives

namespace SourceCode.SmartObjects.Management
{
	#region ServiceTypeCollection class

	/// <summary>
	/// A collection of service types installed on the specific SourceCode.SmartObjects.Management.ServiceTypeExplorer
	/// </summary>
	public class ServiceTypeCollection : ContainerCollectionBase<ServiceTypeExplorer, ServiceType>
    {
        #region Constructors

        internal ServiceTypeCollection(ServiceTypeExplorer serviceTypeExplorer)
            : base(serviceTypeExplorer)
        {
        }

        #endregion

        #region Methods

        /// <summary>
        /// Returns a string representation in Xml of the entire collection and contents of all SourceCode.SmartObjects.Management.ServiceType items contained within.
        /// </summary>
        public string ToXml()
        {
            XmlDocument doc = new XmlDocument();
            XmlElement servicetypesElement = doc.CreateElement("servicetypes");
            doc.AppendChild(servicetypesElement);

            // With no items the element is left empty, so the result is a self-closing
            // servicetypes element.
            if (this.Count > 0)
            {
                StringBuilder sb = new StringBuilder();
                foreach (ServiceType servicetype in this)
                {
                    sb.Append(servicetype.ToXml());
                }
                // Setting InnerXml parses all the joined fragments at once, so each
                // ServiceType.ToXml result must be well-formed XML or this line throws an
                // XmlException.
                servicetypesElement.InnerXml = sb.ToString();
            }

            return doc.DocumentElement.OuterXml;
        }

        #endregion

        #region Internal Methods

        internal int Add(ServiceType servicetype)
        {
            return base.Add(servicetype);
        }

        /// <summary>
        /// A linear scan in insertion order where the first match ignoring case wins; -1 means no
        /// service type has that name.
        /// </summary>
        protected override int GetItemIndexByName(string name)
        {
            for (int i = 0; i < this.InnerList.Count; i++)
                if (String.Compare(((ServiceType)InnerList[i]).Name, name, true) == 0)
                    return i;
            return -1;
        }

        #endregion
    }

	#endregion ServiceTypeCollection class
}
