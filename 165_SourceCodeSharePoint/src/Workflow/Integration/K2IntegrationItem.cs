using System;
using System.Xml;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Utilities;
using System.Collections.Generic;
using System.Web.UI.WebControls;

namespace SourceCode.SharePoint.Workflow.Integration
{
    /// <summary>
    /// Class used to hold the settings to register a K2 SharePoint integration item
    /// </summary>
    public class K2IntegrationItem
    {
        private string _k2ServerName;
        private string _k2ManagementServerName;
        private string _sharePointRuntimeServiceSiteURL;
        private string _folio;
        private string _events;
        private string _metadata;
        private string _serialNr;
        private int _procInstID;
        private string _procFullName;
        private bool _setUserPermissionsOnStart;
        private bool _registerFolderEvent;

        private string _associations;
        private string _formsTechnology; 

        /// <summary>
        /// Gets or sets the name of the K2 server.
        /// </summary>
        /// <value>The name of the K2 server.</value>
        public string K2ServerName
        {
            get
            {
                return this._k2ServerName;
            }
            set
            {
                this._k2ServerName = value;
            }
        }
        /// <summary>
        /// Gets or sets the name of the K2 Management server.
        /// </summary>
        /// <value>The name of the K2 Management server.</value>
        public string K2ManagementServerName
        {
            get
            {
                return this._k2ManagementServerName;
            }
            set
            {
                this._k2ManagementServerName = value;
            }
        }
        /// <summary>
        /// Gets or sets the site URL of the SharePoint runtime service.
        /// </summary>
        /// <value>The site URL of the SharePoint runtime service.</value>
        public string SharePointRuntimeServiceSiteURL
        {
            get
            {
                return this._sharePointRuntimeServiceSiteURL;
            }
            set
            {
                this._sharePointRuntimeServiceSiteURL = value;
            }
        }
        /// <summary>
        /// Gets or sets the folio.
        /// </summary>
        /// <value>The folio.</value>
        public string Folio
        {
            get
            {
                return this._folio;
            }
            set
            {
                this._folio = value;
            }
        }

        /// <summary>
        /// Gets or sets the Source List Title.
        /// </summary>
        /// <value>The Source List Title.</value>
        public string SourceListTitle
        {
            get
            {
                return this._sourceListTitle;
            }
            set
            {
                this._sourceListTitle = value;
            }
        }
        /// <summary>
        /// Gets or sets the meta data.
        /// </summary>
        /// <value>The meta data.</value>
        public string MetaData
        {
            get
            {
                return this._metadata;
            }
            set
            {
                this._metadata = value;
            }
        }
        /// <summary>
        /// Gets or sets the serial nr.
        /// </summary>
        /// <value>The serial nr.</value>
        public string SerialNr
        {
            get
            {
                return this._serialNr;
            }
            set
            {
                this._serialNr = value;
            }
        }
        /// <summary>
        /// Gets or sets the proc inst ID.
        /// </summary>
        /// <value>The proc inst ID.</value>
        public int ProcInstID
        {
            get
            {
                return this._procInstID;
            }
            set
            {
                this._procInstID = value;
            }
        }
        /// <summary>
        /// Gets or sets the full name of the proc.
        /// </summary>
        /// <value>The full name of the proc.</value>
        public string ProcFullName
        {
            get
            {
                return this._procFullName;
            }
            set
            {
                this._procFullName = value;
            }
        }
        /// <summary>
        /// Gets or sets the events.
        /// </summary>
        /// <value>The events.</value>
        public string Events
        {
            get
            {
                return this._events;
            }
            set
            {
                this._events = value;
            }
        }

        /// <summary>
        /// Gets or sets the set user permissions on start.
        /// </summary>
        /// <value>The set user permissions on start.</value>
        public bool SetUserPermissionsOnStart
        {
            get
            {
                return this._setUserPermissionsOnStart;
            }
            set
            {
                this._setUserPermissionsOnStart = value;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether to register folder event that fires the workflow
        /// </summary>
        /// <value><c>true</c> if register folder event; otherwise, <c>false</c>.</value>
        public bool RegisterFolderEvent
        {
            get
            {
                return this._registerFolderEvent;
            }
            set
            {
                this._registerFolderEvent = value;
            }
        }

        /// <summary>
        /// Gets or sets the share point item meta data.
        /// </summary>
        /// <value>The share point item meta data.</value>
        public string SharePointItemMetaData
        {
            get
            {
                return this._sharePointItemMetaData;
            }
            set
            {
                this._sharePointItemMetaData = value;
            }
        }

        /// <summary>
        /// Gets or sets the associations.
        /// </summary>
        /// <value>The associations.</value>
        public string Associations
        {
            get
            {
                return this._associations;
            }
            set
            {
                this._associations = value;
            }
        }
        
        public string FormsTechnology
        {
            get
            {
                return this._formsTechnology;
            }
            set
            {
                this._formsTechnology = value;
            }
        }

        /// <summary>
        /// Starts as an empty string rather than null, so the title stays empty when the ListTitle
        /// column holds no value.
        /// </summary>
        private string _sourceListTitle = "";
        private string _sharePointItemMetaData;

        /// <summary>
        /// Initializes a new instance of the <see cref="K2IntegrationItem"/> class.
        /// </summary>
        public K2IntegrationItem()
        {
        }

        /// <summary>
        /// Updates the item with the specified spListItem.
        /// </summary>
        /// <param name="spListItem">The spListItem.</param>
        public void UpdateItem(SPListItem spListItem)
        {
            // The two server names are required: a missing field or a null value stops the update
            // with an ArgumentNullException, and every later setting on the item is left
            // untouched.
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
            
            // Title, ListTitle, Events, Associations and FormsTechnology are read without first
            // checking that the field exists, so these fields must be defined on the list. A null
            // value leaves the property as it was.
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

            // The same stored detail is parsed twice, once for the user part and once for the
            // list-item part. See GetMetaDataValue.
            if (Lists.CheckFieldExists(spListItem.Fields, "MetaDataDetail") && spListItem["MetaDataDetail"] != null)
            {
                this.MetaData = this.GetMetaDataValue(spListItem["MetaDataDetail"].ToString(), true);
                this.SharePointItemMetaData = this.GetMetaDataValue(spListItem["MetaDataDetail"].ToString(), false);
            }

            // The outer condition already excludes null, so a null Folio leaves the property
            // unchanged rather than blanking it.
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

            // This setting is required: a missing field or a null value throws a plain Exception.
            // The outer condition excludes null, so the localhost fallback below is never reached.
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

            // A missing field leaves the current value, while a null value resets it to false. Any
            // text other than "True" or "False", matched case-insensitively, makes bool.Parse
            // throw a FormatException.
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

            // Follows the same rules as SetUserPermissionsOnStart: a missing field keeps the
            // value, a null resets it to false, and unparsable text throws.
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

            if (Lists.CheckFieldExists(spListItem.Fields, "Associations") && spListItem["Associations"] != null)
            {
                this.Associations = spListItem["Associations"].ToString();
            }

            if (Lists.CheckFieldExists(spListItem.Fields, "FormsTechnology") && spListItem["FormsTechnology"] != null)
            {
                this.FormsTechnology = spListItem["FormsTechnology"].ToString();
            }          
            
        }

        /// <summary>
        /// Gets the meta data value.
        /// </summary>
        /// <param name="MetaDataDetail">The meta data detail.</param>
        /// <param name="IsUserMetaData">if set to <c>true</c> [is user meta data].</param>
        /// <returns></returns>
        public string GetMetaDataValue(string MetaDataDetail, bool IsUserMetaData)
        {
            string metaDataValue = string.Empty;
            // A null or empty detail yields an empty string for both the user and the list-item
            // metadata, and no XML is parsed.
            if (MetaDataDetail != null && MetaDataDetail != string.Empty)
            {
                // A value wrapped in a CDATA section is unwrapped before parsing, so that the
                // inner markup is read as elements rather than as text. Example:
                // "<![CDATA[<Fields/>]]>" becomes "<Fields/>".
                if (MetaDataDetail.StartsWith("<![CDATA[") && MetaDataDetail.EndsWith("]]>"))
                {
                    MetaDataDetail = MetaDataDetail.Remove(0, "<![CDATA[".Length);
                    // The trailing three characters removed here are the "]]>" terminator checked
                    // above.
                    MetaDataDetail = MetaDataDetail.Substring(0, MetaDataDetail.Length - 3);
                }

                XmlDocument xDoc = new XmlDocument();
                // With no resolver set, external DTDs and entities referenced by the stored XML
                // are not fetched while loading.
                xDoc.XmlResolver = null;
                // Text that is not well-formed XML makes LoadXml throw, and that exception
                // propagates out of UpdateItem.
                xDoc.LoadXml(MetaDataDetail);
							
                // A bare "Fields" root is returned unchanged whatever IsUserMetaData is, so the
                // same string is assigned to both MetaData and SharePointItemMetaData.
                if (xDoc.SelectSingleNode("Fields") != null)
                {
                    metaDataValue = MetaDataDetail;
                }
                else if (xDoc.SelectSingleNode("MetaDataMapping") != null)
                {
                    // Both child nodes are read before IsUserMetaData is checked, so a mapping
                    // that lacks either one throws a NullReferenceException even when only the
                    // other part is requested.
                    string userMetaData = xDoc.SelectSingleNode("MetaDataMapping//UserMetaData").InnerText;
                    string listitemMetaData = xDoc.SelectSingleNode("MetaDataMapping//SharePointItemMetaData").InnerText;

                    if (IsUserMetaData)
                    {
                        metaDataValue = userMetaData;
                    }
                    else
                    {
                        metaDataValue = listitemMetaData;
                    }
                }
            }
            // Any other root element falls through and yields an empty string.
            return metaDataValue;
        }
    }
}
