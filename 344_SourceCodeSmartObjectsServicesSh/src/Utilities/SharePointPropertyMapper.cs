/*
 * Turns selected properties of a SharePoint client-object-model List into an XML string. The
 * constructor keeps the object only when the caller says it is a List and it really is one;
 * MapSharePointListProperties then reads each requested property by name through a switch and
 * writes them as child elements of a Root element. Other object types are accepted by the
 * constructor but leave nothing to map.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Microsoft.SharePoint.Client;

namespace SourceCode.SmartObjects.Services.SharePoint15.Common.Utilities
    {
    public class SharePointPropertyMapper
        {
        /// <summary>
        /// Null when the constructor was given a non-List type or an object that is not a List.
        /// </summary>
        private List _list;

        public enum SharePointObjectType
            {
            ListItem,
            List,
            Site,
            Web
            }

        public SharePointPropertyMapper(SecurableObject sharePointObject, SharePointObjectType sharePointObjectType)
            {
            if (sharePointObjectType == SharePointObjectType.List)
                {
                _list = sharePointObject as List;
                }
            }

        /// <summary>
        /// A repeated name throws from Dictionary.Add, and an unsupported name throws before any
        /// XML is built. For example, Id and Title give a Root element with an Id child holding the
        /// GUID text and a Title child holding the title.
        /// </summary>
        public string MapSharePointListProperties(string[] propertyNames)
            {
            if (_list == null)
                {
                throw new ArgumentException("SharePoint object is not a valid {0}");
                }
            var propertyCollection = new Dictionary<string, object>();

            foreach (string propertyName in propertyNames)
                {
                KeyValuePair<string, object> propertyValue = GetSharePointListObjectPropertyValue(propertyName);
                propertyCollection.Add(propertyValue.Key, propertyValue.Value);
                }

            return EncodeGuidListToXml(propertyCollection);
            }

        /// <summary>
        /// An empty collection yields an empty string, not an empty Root element; each value is
        /// written with ToString, so booleans appear as True or False.
        /// </summary>
        private string EncodeGuidListToXml(IDictionary<string, object> propertyCollection)
            {
            if (propertyCollection == null || propertyCollection.Count == 0)
                {
                return string.Empty;
                }

            var xmlDoc = new XDocument(new XElement("Root", from p in propertyCollection select new XElement(p.Key, p.Value.ToString())));

            return xmlDoc.ToString();
            }

        /// <summary>
        /// Names are matched case-sensitively and become element names. Reading a List property the
        /// client context has not loaded throws from the SharePoint client library.
        /// </summary>
        private KeyValuePair<string, object> GetSharePointListObjectPropertyValue(string propertyName)
            {
            switch (propertyName)
                {
                case "Id":
                    return new KeyValuePair<string, object>("Id", _list.Id);
                case "Title":
                    return new KeyValuePair<string, object>("Title", _list.Title);
                case "BaseTemplate":
                    return new KeyValuePair<string, object>("BaseTemplate", _list.BaseTemplate);
                case "Hidden":
                    return new KeyValuePair<string, object>("Hidden", _list.Hidden);
                case "AllowContentTypes":
                    return new KeyValuePair<string, object>("AllowContentTypes", _list.AllowContentTypes);
                case "ContentTypesEnabled":
                    return new KeyValuePair<string, object>("ContentTypesEnabled", _list.ContentTypesEnabled);
                case "Created":
                    return new KeyValuePair<string, object>("Created", _list.Created);
                case "EnableAttachments":
                    return new KeyValuePair<string, object>("EnableAttachments", _list.EnableAttachments);
                case "EnableFolderCreation":
                    return new KeyValuePair<string, object>("EnableFolderCreation", _list.EnableFolderCreation);
                case "ItemCount":
                    return new KeyValuePair<string, object>("ItemCount", _list.ItemCount);
                case "OnQuickLaunch":
                    return new KeyValuePair<string, object>("OnQuickLaunch", _list.OnQuickLaunch);
                case "ParentWebUrl":
                    return new KeyValuePair<string, object>("ParentWebUrl", _list.ParentWebUrl);
                default:
                    throw new ArgumentException("Property is not supported");
                }
            }
        }
    }
