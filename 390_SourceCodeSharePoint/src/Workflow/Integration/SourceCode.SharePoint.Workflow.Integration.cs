/*
 * Holds the settings of one workflow integration entry as plain get/set properties and fills them
 * from a SharePoint list item. UpdateItem reads named fields from the item. It requires
 * K2ServerName, K2ManagementServerName and SharePointIntegrationServiceSiteURL and throws when any
 * of them is missing or null, while the other fields are copied only when present. The
 * MetaDataDetail field is passed twice through GetMetaDataValue, once for user metadata and once
 * for item metadata. That method accepts either an older XML layout with a Fields root or a newer
 * one with a MetaDataMapping root, and either may be wrapped in CDATA markers. Fields missing from
 * the item leave the properties as they were, so a reused instance can keep old settings.
 */
#pragma warning disable 1591

namespace SourceCode.SharePoint.Workflow.Integration {
    using System.Xml.Serialization;
    using System;
    using System.Collections.Generic;
    using Microsoft.SharePoint.Workflow;
    using System.Xml;
    using System.Collections.ObjectModel;

    /// <summary>
    /// Represents a Single K2 Workflow instance state
    /// </summary>
    public class K2IntegrationItem
    {
        #region Member Variables

        /// <summary>
        /// Starts as an empty string, while the other string fields stay null until they are set.
        /// </summary>
        private string _sourceListTitle = "";
        private string _k2ServerName;
        private string _k2ManagementServerName;
        private string _sharePointRuntimeServiceSiteURL;
        private string _folio;
        private string _events;
        private string _metadata;
        private string _serialNr;
        /// <summary>
        /// UpdateItem never sets this field or SerialNr, so they keep 0 and null unless the caller
        /// assigns them.
        /// </summary>
        private int _procInstID;
        private string _procFullName;
        private bool _setUserPermissionsOnStart;
        private bool _registerFolderEvent = false;
        private string _associations;
        private string _formsTechnology;
        private string _sharePointItemMetaData;

        #endregion
        #region Constructor

        /// <summary>
        /// Constructor
        /// </summary>
        public K2IntegrationItem()
        {

        }
        #endregion
        #region Properties
        /// <summary>
        /// K2ServerName
        /// </summary>
        public string K2ServerName
        {
            get { return _k2ServerName; }
            set { _k2ServerName = value; }
        }
        /// <summary>
        /// K2ManagementServerName
        /// </summary>
        public string K2ManagementServerName
        {
            get { return _k2ManagementServerName; }
            set { _k2ManagementServerName = value; }
        }

        /// <summary>
        /// SharePointRuntimeServiceSiteURL
        /// </summary>
        public string SharePointRuntimeServiceSiteURL
        {
            get { return _sharePointRuntimeServiceSiteURL; }
            set { _sharePointRuntimeServiceSiteURL = value; }
        }
        /// <summary>
        /// Assigned Folio
        /// </summary>
        public string Folio
        {
            get { return _folio; }
            set { _folio = value; }
        }

        /// <summary>
        /// List title of the list/library from where the event handler was registered.
        /// </summary>
        public string SourceListTitle
        {
            get { return _sourceListTitle; }
            set { _sourceListTitle = value; }
        }

        /// <summary>
        /// Metadata Collection
        /// </summary>
        public string MetaData
        {
            get { return _metadata; }
            set { _metadata = value; }
        }

        /// <summary>
        /// Serial Number
        /// </summary>
        public String SerialNr
        {
            get { return _serialNr; }
            set { _serialNr = value; }
        }
        /// <summary>
        /// Process Instance ID
        /// </summary>
        public int ProcInstID
        {
            get { return _procInstID; }
            set { _procInstID = value; }
        }
        /// <summary>
        /// Full name of the process
        /// </summary>
        public string ProcFullName
        {
            get { return _procFullName; }
            set { _procFullName = value; }
        }
        /// <summary>
        /// Lists the events to be hooked to: e.g.: ItemAdded,ItemUpdated
        /// </summary>
        public string Events
        {
            // UpdateItem copies the Events field text as it is; nothing in this class splits it
            // into separate events.
            get { return _events; }
            set { _events = value; }
        }
        /// <summary>
        /// SetUserPermissionsOnStart
        /// </summary>
        public bool SetUserPermissionsOnStart
        {
            get { return _setUserPermissionsOnStart; }
            set { _setUserPermissionsOnStart = value; }

        }

        /// <summary>
        /// RegisterFolderEvent
        /// </summary>
        public bool RegisterFolderEvent
        {
            get { return _registerFolderEvent; }
            set { _registerFolderEvent = value; }

        }

        /// <summary>
        /// This serialized version of the mettadata will be used to map
        /// sharepoint item to a sourcefolio object
        /// </summary>
        public string SharePointItemMetaData
        {
            get { return _sharePointItemMetaData; }
            set { _sharePointItemMetaData = value; }
        }

        /// <summary>
        /// Associations
        /// </summary>
        public string Associations
        {
            get { return _associations; }
            set { _associations = value; }
        }
        /// <summary>
        /// FormsTechnology
        /// </summary>
        public string FormsTechnology
        {
            get { return _formsTechnology; }
            set { _formsTechnology = value; }
        }

        #endregion

        #region Methods
        /// <summary>
        /// Reads each value by field name. A required field that is missing throws partway through,
        /// which leaves the properties already assigned updated and the later ones untouched.
        /// </summary>
        public void UpdateItem(Microsoft.SharePoint.SPListItem spListItem)
        {
            // When the list has no K2ServerName column, the existence check sends control to the
            // ArgumentNullException below instead of indexing an undefined field.
            if (Lists.CheckFieldExists(spListItem.Fields, "K2ServerName") && spListItem["K2ServerName"] != null)
            {
                this.K2ServerName = spListItem["K2ServerName"].ToString();
            }
            else
            {
                throw new ArgumentNullException("K2ServerName");
            }

            if (Lists.CheckFieldExists(spListItem.Fields, "K2ManagementServerName") && spListItem["K2ManagementServerName"] != null)
            {
                this.K2ManagementServerName = spListItem["K2ManagementServerName"].ToString();
            }
            else
            {
                throw new ArgumentNullException("K2ManagementServerName");
            }

            // Title, ListTitle, Events, Associations and FormsTechnology are indexed without a
            // CheckFieldExists guard, unlike the fields above. A null value leaves the property
            // unchanged.
            if (spListItem["Title"] != null)
            {
                this.ProcFullName = spListItem["Title"].ToString();
            }

            if (spListItem["ListTitle"] != null)
            {
                this.SourceListTitle = spListItem["ListTitle"].ToString();
            }

            if (spListItem["Events"] != null)
            {
                this.Events = spListItem["Events"].ToString();
            }

            // The same raw XML is parsed twice. Passing true selects the UserMetaData text for
            // MetaData, and passing false selects the SharePointItemMetaData text. With the older
            // Fields layout, both properties get the whole XML.
            if (Lists.CheckFieldExists(spListItem.Fields, "MetaDataDetail") && spListItem["MetaDataDetail"] != null)
            {
                this.MetaData = this.GetMetaDataValue(spListItem["MetaDataDetail"].ToString(), true);
                this.SharePointItemMetaData = this.GetMetaDataValue(spListItem["MetaDataDetail"].ToString(), false);
            }

            // Folio keeps its previous value when the field is absent or holds null.
            if (Lists.CheckFieldExists(spListItem.Fields, "Folio") && spListItem["Folio"] != null)
            {
                if (spListItem["Folio"] == null)
                {
                    this.Folio = "";
                }
                else
                {
                    this.Folio = spListItem["Folio"].ToString();
                }
            }

            // Unlike the earlier required fields, a missing or null site URL throws a plain
            // Exception whose message is the field name.
            if (Lists.CheckFieldExists(spListItem.Fields, "SharePointIntegrationServiceSiteURL") && spListItem["SharePointIntegrationServiceSiteURL"] != null)
            {
                if (spListItem["SharePointIntegrationServiceSiteURL"] == null)
                {
                    this.SharePointRuntimeServiceSiteURL = "http://localhost";
                }
                else
                {
                    this.SharePointRuntimeServiceSiteURL = spListItem["SharePointIntegrationServiceSiteURL"].ToString();
                }
            }
            else
            {
                throw new Exception("SharePointIntegrationServiceSiteURL");
            }

            // A null value turns the flag off, but a missing field leaves it as it was. bool.Parse
            // accepts only text such as "True" or "false" and throws FormatException on anything
            // else, for example "1".
            if (Lists.CheckFieldExists(spListItem.Fields, "SetUserPermissionsOnStart"))
            {
                if (spListItem["SetUserPermissionsOnStart"] == null)
                {
                    this.SetUserPermissionsOnStart = false;
                }
                else
                {
                    this.SetUserPermissionsOnStart = bool.Parse(spListItem["SetUserPermissionsOnStart"].ToString());
                }
            }

            // Follows the same rules as SetUserPermissionsOnStart. Because the field starts as
            // false, a new instance reads false when the list has no such column.
            if (Lists.CheckFieldExists(spListItem.Fields, "RegisterFolderEvent"))
            {
                if (spListItem["RegisterFolderEvent"] == null)
                {
                    this.RegisterFolderEvent = false;
                }
                else
                {
                    this.RegisterFolderEvent = bool.Parse(spListItem["RegisterFolderEvent"].ToString());
                }
            }

            if (spListItem["Associations"] != null)
            {
                this.Associations = spListItem["Associations"].ToString();
            }

            if (spListItem["FormsTechnology"] != null)
            {
                this.FormsTechnology = spListItem["FormsTechnology"].ToString();
            }
        }

        /// <summary>
        /// Get Xml representation of the Metadaa
        /// </summary>
        /// <param name="MetaDataDetail"></param>
        /// <param name="IsUserMetaData"></param>
        /// <returns></returns>
        public string GetMetaDataValue(string MetaDataDetail, bool IsUserMetaData)
        {
            // Returns an empty string for null or empty input, and also when the root element is
            // neither Fields nor MetaDataMapping.
            string value = string.Empty;
            if (MetaDataDetail != null && !MetaDataDetail.Equals(string.Empty))
            {
                // Strips a surrounding CDATA marker. For "<![CDATA[<Fields/>]]>", removing the
                // 9-character prefix leaves "<Fields/>]]>", and dropping the last 3 characters
                // then leaves "<Fields/>".
                if (MetaDataDetail.StartsWith("<![CDATA[") && MetaDataDetail.EndsWith("]]>"))
                {
                    MetaDataDetail = MetaDataDetail.Remove(0, "<![CDATA[".Length);
                    MetaDataDetail = MetaDataDetail.Substring(0, MetaDataDetail.Length - 3);
                }
                //If the old structure of M-D exists simply use it on the item
                XmlDocument xmlDoc = new XmlDocument();
                // LoadXml throws XmlException if the remaining text is not well-formed XML.
                xmlDoc.LoadXml(MetaDataDetail);
                // A relative path evaluated from the document node matches only the root element,
                // so Fields is found only when it is the root, not when it is nested deeper.
                XmlNode fieldsNode = xmlDoc.SelectSingleNode("Fields"); // "Fields" tag - old meta data structure
                if (fieldsNode != null)
                {
                    //Its the old style meta data - old sharepoint integrations
                    value = MetaDataDetail;
                }
                else
                {
                    //Its the new style meta data
                    fieldsNode = xmlDoc.SelectSingleNode("MetaDataMapping");
                    if (fieldsNode != null)
                    {
                        //New M-D for new integration mechanism
                        string UserMetaData = xmlDoc.SelectSingleNode("MetaDataMapping//UserMetaData").InnerText;
                        string SharepointItemMetaData = xmlDoc.SelectSingleNode("MetaDataMapping//SharePointItemMetaData").InnerText;

                        // InnerText returns only text content, so mapping XML kept inside these
                        // elements comes back as markup only when it was stored escaped or in
                        // CDATA; child element tags are dropped.
                        if (IsUserMetaData)
                            value = UserMetaData;
                        else
                            value = SharepointItemMetaData;
                    }
                }
            }
            return value;
        }

        #endregion
    }
}

#pragma warning restore 1591
