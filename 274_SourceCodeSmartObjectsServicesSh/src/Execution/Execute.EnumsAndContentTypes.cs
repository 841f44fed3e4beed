/*
 * Declares enums nested in the partial Execute class, a subscription data holder, and a named
 * collection of content-type form settings that round-trips through XML. ContentTypes keeps
 * ContentTypeInfo entries in a list and matches them by exact Name, taking the first match if
 * names repeat. fromXml replaces the whole list from ContentTypeInfo elements, Update edits one
 * existing entry in place, and toXml writes the same element shape under a ContentTypes root so
 * the output can be parsed back.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace SourceCode.SmartObjects.Services.SharePoint.Integration.Execution
{
    public partial class Execute
    {
		#region Services27

        /// <summary>
        /// Marked Flags so values combine bitwise, e.g. ListTitleChange | ListHashAdded gives 0xC;
        /// None is zero and therefore means no flag is set.
        /// </summary>
        [Flags]
        public enum Change
        {
            None = 0x0,
            NoChange = 0x1,
            UnspecifiedChange = 0x2,
            ListTitleChange = 0x4,
            ListHashAdded = 0x8
        }

        private enum EnvironmentFieldType
        {
            SmartFormsDesignerUrl = 0,
            SmartFormsRuntimeUrl = 1,
            SmartFormsDesignerUrlName = 2,
            SmartFormsRuntimeUrlName = 3,
            WebServiceUrl = 4,
            WebServiceUrlName = 5
        }
                
        #endregion

        #region Services27

        public enum NavigateUrlOpenIn
        {
            Current,
            Expression,
            New,
            Parent
        }

        
        public enum NavigateUrlParameterValueSourceType
        {
            FormParameter,
            ViewParameter
        }
        #endregion Services27
		internal enum SmartFormObjectType { View, Form}
    }

    public class Subscription
    {
        public System.Guid id { get; set; }
        public System.DateTime expirationDateTime { get; set; }
        public string notificationUrl { get; set; }
        public string resource { get; set; }
        public string ClientState { get; set; }
    }

    internal class ContentTypes
    {
        List<ContentTypeInfo> contentTypeInfos = new List<ContentTypeInfo>();
        /// <summary>
        /// First throws InvalidOperationException when no entry has this name, so callers check
        /// Contains beforehand, as Update does; the comparison is case-sensitive.
        /// </summary>
        public ContentTypeInfo this[string name]
        {
            get
            {
                return contentTypeInfos.Where(c => c.Name == name).First();
            }
        }

        public void Add(ContentTypeInfo contentTypeInfo)
        {
            contentTypeInfos.Add(contentTypeInfo);
        }

        public bool Contains(string contentTypeName)
        {
            return contentTypeInfos.Any(c => c.Name == contentTypeName);
        }

        /// <summary>
        /// Silently does nothing when no entry has the given name; no new entry is added.
        /// </summary>
        public void Update(
            string contentTypeName, 
            string newFormUrl, string newFormType,
            string editFormUrl, string editFormType,
            string displayFormUrl, string displayFormType,
            bool isSpfx)
        {
            if (Contains(contentTypeName))
            {
                var contentType = this[contentTypeName];

                // The form type strings and IsSpfx are stored unconditionally, while each URL
                // below depends on its type.
                contentType.NewFormType = newFormType;
                contentType.EditFormType = editFormType;
                contentType.DisplayFormType = displayFormType;
                contentType.IsSpfx = isSpfx;

                // A URL is kept only when its type is exactly the matching literal; e.g.
                // newFormType "NewForm" keeps newFormUrl, while any other type stores an empty
                // string instead.
                contentType.NewFormUrl = (newFormType == "NewForm") ? newFormUrl : string.Empty;
                contentType.EditFormUrl = (editFormType == "EditForm") ? editFormUrl : string.Empty;
                contentType.DisplayFormUrl = (displayFormType == "DisplayForm") ? displayFormUrl : string.Empty;
            }
        }

        /// <summary>
        /// Yields an empty string when no entry is flagged as default, and the first flagged entry
        /// in list order when several are.
        /// </summary>
        public string DefaultContentTypeName
        {
            get
            {
                var defaultContentType = contentTypeInfos.FirstOrDefault(x => x.IsDefaultContentType);

                if (defaultContentType != null)
                    return defaultContentType.Name;

                return string.Empty;
            }
        }

        public void fromXml(string xml)
        {
            // Clearing happens before parsing, so if the XML is malformed the collection is left
            // empty rather than holding its earlier entries.
            contentTypeInfos.Clear();

            XDocument xdoc = XDocument.Parse(xml);

            foreach (var xElement in xdoc.Descendants("ContentTypeInfo"))
            {
                // Each of these seven child elements must exist: a missing one makes Element
                // return null and .Value throw, leaving only the entries added so far.
                var contentTypeInfo = new ContentTypeInfo
                {
                    Name = xElement.Element("Name").Value,
                    NewFormUrl = xElement.Element("NewFormUrl").Value,
                    NewFormType = xElement.Element("NewFormType").Value,
                    EditFormUrl = xElement.Element("EditFormUrl").Value,
                    EditFormType = xElement.Element("EditFormType").Value,
                    DisplayFormUrl = xElement.Element("DisplayFormUrl").Value,
                    DisplayFormType = xElement.Element("DisplayFormType").Value,
                };

                // Optional flag; when the element is absent the property keeps its false default.
                // bool.Parse accepts "True" or "False" in any case and throws on other text.
                if (xElement.Element("IsDefaultContentType") != null && xElement.Element("IsDefaultContentType").Value != null)
                    contentTypeInfo.IsDefaultContentType = bool.Parse(xElement.Element("IsDefaultContentType").Value);

                if (xElement.Element("IsSpfx") != null && xElement.Element("IsSpfx").Value != null)
                    contentTypeInfo.IsSpfx = bool.Parse(xElement.Element("IsSpfx").Value);

                contentTypeInfos.Add(contentTypeInfo);
            }
        }

        public XDocument toXml()
        {
            XDocument xdoc = new XDocument(new XElement("ContentTypes"));

            foreach (var contentTypeInfo in contentTypeInfos)
            {
                // The root is the only ContentTypes element, so each entry's element is appended
                // directly beneath it in list order.
                xdoc.Descendants("ContentTypes").First().Add(contentTypeInfo.toXml());
            }

            return xdoc;
        }
    }

    internal class ContentTypeInfo
    {
        public string Name { get; set; }
        public string NewFormUrl { get; set; }
        public string NewFormType { get; set; }
        public string EditFormUrl { get; set; }
        public string EditFormType { get; set; }
        public string DisplayFormUrl { get; set; }
        public string DisplayFormType { get; set; }
        public bool IsDefaultContentType { get; set; }
        public bool IsSpfx { get; set; }

        /// <summary>
        /// Element names mirror those fromXml reads; booleans are written as "True"/"False", and a
        /// null string property becomes an empty element that reads back as an empty string.
        /// </summary>
        public XElement toXml()
        {
            return new XElement(new XElement("ContentTypeInfo",
                new XElement("Name", Name),
                new XElement("NewFormUrl", NewFormUrl),
                new XElement("NewFormType", NewFormType),
                new XElement("EditFormUrl", EditFormUrl),

                new XElement("EditFormType", EditFormType),
                new XElement("DisplayFormUrl", DisplayFormUrl), 
                new XElement("DisplayFormType", DisplayFormType),
                new XElement("IsDefaultContentType", IsDefaultContentType.ToString()),
                new XElement("IsSpfx", IsSpfx.ToString())
                ));
        }


    }
}
