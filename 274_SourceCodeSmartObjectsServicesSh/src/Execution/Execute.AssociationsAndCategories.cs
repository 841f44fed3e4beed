/*
 * Maintains SmartObject associations for SharePoint list SmartObjects, resolves category ids,
 * paths and names, builds refresh XML for service objects, and calls management SmartObjects to
 * delete hidden lists and reset list form URLs. SetAssociations works in three passes over
 * dictionaries keyed by list Guid: it drops stale one-to-many associations, adds many-to-one
 * associations for choice and lookup SmartObjects, then publishes the changed definitions.
 * Category, OAuth and forms helpers each open their own client from _hostServerConnectionString.
 * General settings live in a static, lazily built collection guarded by _sharePointSettingsLock,
 * so reads and writes are serialized across threads.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Text;
using System.Xml;
using System.Data;
using System.IO;
using System.Web;
using SourceCode.Hosting.Client.BaseAPI;
using SourceCode.Hosting.Server.Interfaces;
using SourceCode.SmartObjects.Authoring;
using SourceCode.SmartObjects.Management;
using SourceCode.SmartObjects.Services.ServiceSDK.Objects;
using SourceCode.SmartObjects.Client;
using SourceCode.SmartObjects.Services.ServiceSDK.Types;
using Nonshared = SourceCode.Hosting.Server.Interfaces;
using BaseAPI = SourceCode.Hosting.Client.BaseAPI;
using ExecutionContext = SourceCode.Hosting.Server.Interfaces.ExecutionContext;
using ADM = SourceCode.SmartObjects.Authoring.AssociationDefinitionMappingType;
using ADM_2 = SourceCode.SmartObjects.Authoring.AssociationDefinition;
using ADM_3 = SourceCode.SmartObjects.Authoring.AssociationType;
using ADM_4 = SourceCode.SmartObjects.Authoring.AssociationDefinitionSmartObjectMappingType;
using ServiceObject = SourceCode.SmartObjects.Authoring.ServiceObject;
using Logger = SourceCode.SharePoint15.Utilities.Logger;
using Forms = SourceCode.Forms;
using CategoryHelper = SourceCode.Forms.Utilities.CategoryHelper;
using Extensions = SourceCode.SmartObjects.Services.SharePoint.Integration.Extensions;
using System.Net;
using System.Xml.Linq;
using SourceCode.SmartObjects.Services.SharePoint.Integration.Caching;
using S2015 = SourceCode.SharePoint15;

namespace SourceCode.SmartObjects.Services.SharePoint.Integration.Execution
{
    using Common = SourceCode.SmartObjects.Services.SharePoint15.Common;

    public partial class Execute
    {
        /// <summary>
        /// listsSmartObjDef and listsServiceObj are both looked up by list Guid, and each lookup
        /// must find its key or a KeyNotFoundException escapes. choices and lookups pair a
        /// SmartObject definition with its service object. Definitions are changed in memory and
        /// reach the server only through the PublishSmartObject calls at the end.
        /// </summary>
        internal void SetAssociations(Dictionary<Guid, SmartObjectDefinition> listsSmartObjDef, Dictionary<Guid, ServiceObject> listsServiceObj, Dictionary<SmartObjectDefinition, ServiceObject> choices, Dictionary<SmartObjectDefinition, ServiceObject> lookups, SmartObjectManagementServer smartObjectManagementServer)
        {
            // Holds every definition that a choice or lookup pass added an association to, keyed
            // by list Guid. Later additions for the same list then build on the same instance
            // instead of a fresh one from the input dictionaries.
            var publishListSmartObjects = new Dictionary<Guid, SmartObjectDefinition>();
            var listGuid = Guid.Empty;
            var lookupListGuid = Guid.Empty;
            SmartObjectDefinition smartObjectDef = null;
            ServiceObject serviceObject = null;
            SmartObjectDefinition smartObjectDefChoice = null;
            ServiceObject serviceObjectChoice = null;
            SmartPropertyDefinition parentSpDef = null;
            SmartPropertyDefinition childSpDef = null;
            // Declared outside the loops, so a value read from associationpropname stays in effect
            // for later lookup properties that lack that element.
            var fieldName = "ID";
            // Set only by the first pass. It matters only when the choice and lookup passes
            // changed nothing.
            var atLeastOnChange = false;
            try
            {
                //First, removes the one-to-many associations that no longer match a property.
                foreach (var smartObjectDefinition in listsSmartObjDef)
                {
                    // Walks the list from the end so that removing the current association does
                    // not shift the indexes still to be visited. For example, with a Count of 3
                    // the indexes run 2, 1, 0.
                    for (var associationcounter = (smartObjectDefinition.Value.Associations.Count - 1); associationcounter > -1; associationcounter--)
                    {
                        var association = smartObjectDefinition.Value.Associations[associationcounter];
                        // Compares the enum's name as text, ignoring case, so only OneToMany
                        // associations can be removed here.
                        if (association.AssociationType.ToString().Equals("OneToMany", StringComparison.OrdinalIgnoreCase))
                        {
                            var remove = true;
                            foreach (SmartPropertyDefinition smartPropertyDefinition in smartObjectDefinition.Value.Properties)
                            {
                                // This is a substring test. An association is kept if its name
                                // contains any property name: a property "Author" keeps
                                // "Docs_Author_Users". A short name such as "ID" keeps every
                                // association whose name contains "ID".
                                if (!association.Name.Contains(smartPropertyDefinition.Name)) continue;
                                remove = false;
                                break;
                            }
                            if (remove)
                            {
                                smartObjectDefinition.Value.RemoveAssociation(smartObjectDefinition.Value.Associations[associationcounter]);
                                atLeastOnChange = true;
                            }
                        }
                    }
                }
                //end of first step

                //look for choices field for Multiselect values
                foreach (var choicesSmartObjectDef in choices)
                {
                    smartObjectDefChoice = choicesSmartObjectDef.Key;
                    serviceObjectChoice = choicesSmartObjectDef.Value;
                    // The choice service object's ListID metadata names the list that owns the
                    // multi-select field. It must parse as a Guid, or a FormatException is thrown.
                    listGuid = Guid.Parse(serviceObjectChoice.Metadata.ServiceElements["ListID"].Value);
                    // Prefers the instance already modified in this call, so that several choice
                    // associations on one list all land in the same definition.
                    if (publishListSmartObjects.ContainsKey(listGuid))
                    {
                        smartObjectDef = publishListSmartObjects[listGuid];
                    }
                    else
                    {
                        smartObjectDef = listsSmartObjDef[listGuid];
                    }

                    serviceObject = listsServiceObj[listGuid];
                    // Associations are named "<list service object>_<choice SmartObject>". A name
                    // that already exists is skipped, so running this again adds nothing twice.
                    if (!smartObjectDef.Associations.ContainsName(serviceObject.Name + "_" + smartObjectDefChoice.Name))
                    {
                        // The list-side property is the one named by the choice object's
                        // lookupparentfield. The choice-side property is named by
                        // associationpropname.
                        childSpDef = smartObjectDef.Properties[serviceObjectChoice.Metadata.ServiceElements["lookupparentfield"].Value];
                        parentSpDef = smartObjectDefChoice.Properties[serviceObjectChoice.Metadata.ServiceElements["associationpropname"].Value];
                        // The second argument is a property of the associated definition and the
                        // third a property of smartObjectDef. The lookup pass below keeps that
                        // same order.
                        smartObjectDef.AddAssociation(smartObjectDefChoice, parentSpDef, childSpDef, ADM_3.ManyToOne, serviceObject.Name + "_" + smartObjectDefChoice.Name);
                        // Remove followed by Add replaces any earlier entry for this list. Remove
                        // returns false and changes nothing when the key is absent.
                        publishListSmartObjects.Remove(listGuid);
                        publishListSmartObjects.Add(listGuid, smartObjectDef);
                    }
                }

                //look for lookup field
                foreach (var lookupsSmartObjectDefs in lookups)
                {
                    smartObjectDefChoice = lookupsSmartObjectDefs.Key;
                    serviceObject = lookupsSmartObjectDefs.Value;

                    // The lookup service object names its own list through the ListId metadata
                    // key.
                    listGuid = Guid.Parse(serviceObject.Metadata.ServiceElements["ListId"].Value);

                    // Relationships holds Guid strings separated by semicolons, and empty entries
                    // are dropped. Each entry must be a valid Guid or the constructor below
                    // throws.
                    foreach (var relationship in serviceObject.Metadata.ServiceElements["Relationships"].Value.Split(";".ToCharArray(), StringSplitOptions.RemoveEmptyEntries))
                    {
                        lookupListGuid = new Guid(relationship);
                        foreach (ServiceObjectProperty serviceObjectProperty in serviceObject.Properties)
                        {
                            // Only properties whose lookuplist equals this relationship, ignoring
                            // case, get an association. A lookup column is tied to the related
                            // list this way.
                            if (serviceObjectProperty.Metadata.ServiceElements.ContainsName("lookuplist"))
                            {
                                if (serviceObjectProperty.Metadata.ServiceElements["lookuplist"].Value.Equals(relationship, StringComparison.InvariantCultureIgnoreCase))
                                {
                                    serviceObjectChoice = listsServiceObj[lookupListGuid];
                                    if (publishListSmartObjects.ContainsKey(listGuid))
                                    {
                                        smartObjectDef = publishListSmartObjects[listGuid];
                                    }
                                    else
                                    {
                                        // When this list has no modified instance yet, the lookup
                                        // definition from the dictionary key is used.
                                        smartObjectDef = lookupsSmartObjectDefs.Key;
                                    }
                                    // Two naming forms are checked. With service object "Orders",
                                    // property "Customer", related service object "CustList" and
                                    // related SmartObject "Customers", the names are
                                    // "Orders_Customer_CustList" and "Orders_Customer_Customers".
                                    var assocName = serviceObject.Name + "_" + serviceObjectProperty.Name + "_" + serviceObjectChoice.Name; //old implementation
                                    var assocName1 = serviceObject.Name + "_" + serviceObjectProperty.Name + "_" + listsSmartObjDef[lookupListGuid].Name;//new implementation
                                    // AssociationExists removes the first name if present, so it
                                    // changes smartObjectDef even when it returns false.
                                    if (!AssociationExists(smartObjectDef, assocName, assocName1))
                                    {
                                        smartObjectDefChoice = listsSmartObjDef[lookupListGuid];
                                        // Here the lookup list's own property, named by
                                        // lookupparentfield, is the list side. The related list's
                                        // property is read next.
                                        parentSpDef = smartObjectDef.Properties[serviceObjectProperty.Metadata.ServiceElements["lookupparentfield"].Value];
                                        if (serviceObjectProperty.Metadata.ServiceElements.ContainsName("associationpropname"))
                                        {
                                            fieldName = serviceObjectProperty.Metadata.ServiceElements["associationpropname"].Value;
                                        }
                                        // The property on the related list's SmartObject is "ID"
                                        // unless associationpropname overrides it.
                                        childSpDef = smartObjectDefChoice.Properties[fieldName];
                                        smartObjectDef.AddAssociation(smartObjectDefChoice, childSpDef, parentSpDef, ADM_3.ManyToOne, serviceObject.Name + "_" + serviceObjectProperty.Name + "_" + smartObjectDefChoice.Name);
                                        publishListSmartObjects.Remove(listGuid);
                                        publishListSmartObjects.Add(listGuid, smartObjectDef);
                                    }
                                }
                            }
                        }
                    }
                }
                // If the choice or lookup passes changed anything, only those collected
                // definitions are published. Otherwise every input definition is published, but
                // only when the first pass removed an association.
                if (publishListSmartObjects.Count > 0)
                {
                    foreach (var smartObjectDefinition in publishListSmartObjects)
                    {
                        // Each definition is sent as XML together with its Guid.
                        smartObjectManagementServer.PublishSmartObject(smartObjectDefinition.Value.ToXml(), smartObjectDefinition.Value.Guid);
                    }
                }
                else
                {
                    if (atLeastOnChange)
                    {
                        foreach (var smartObjectDefinition in listsSmartObjDef)
                        {
                            smartObjectManagementServer.PublishSmartObject(smartObjectDefinition.Value.ToXml(), smartObjectDefinition.Value.Guid);
                        }
                    }
                }
            }
            finally
            {
                //Release references
                listsSmartObjDef = null;
                // Assigning null to parameters and locals only drops these references. The
                // caller's dictionaries and definitions are not changed by it.
                listsServiceObj = null;
                choices = null;
                lookups = null;
                smartObjectDef = null;
                serviceObject = null;
                smartObjectDefChoice = null;
                serviceObjectChoice = null;
                parentSpDef = null;
                childSpDef = null;
            }
        }

        /// <summary>
        /// Delegates with string.Empty as the legacy name, so only the new-style name is checked.
        /// </summary>
        private bool AssociationExists(SmartObjectDefinition smartObjectDefinition, string associationName)
        {
            return AssociationExists(smartObjectDefinition, string.Empty, associationName);
        }

        /// <summary>
        /// Removes the legacy-named association first, then returns true only when the new-style
        /// name is present. Callers add the association when this returns false.
        /// </summary>
        private bool AssociationExists(SmartObjectDefinition smartObjectDefinition, string legacyAssociationName, string newAssociationName)
        {
            if (smartObjectDefinition.Associations.ContainsName(legacyAssociationName))
            {
                smartObjectDefinition.RemoveAssociation(smartObjectDefinition.Associations[legacyAssociationName]);
            }
            if (smartObjectDefinition.Associations.ContainsName(newAssociationName))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// GetDocumentById and GetListItem are each added as Read default methods when present, in
        /// that order. The definition is published only when the caller asks for it and at least
        /// one method was found. The single &amp; evaluates both flags, which have no side effects.
        /// </summary>
        private void SetSmartObjectDefaultMethods(SmartObjectDefinition smartObjectDefinition, SmartObjectManagementServer smartObjectManagementServer, bool publishSmartObject)
        {
            //Make sure GetListItem & GetDocumentById are set as the default service object methods
            var bIsChanged = false;
            if (smartObjectDefinition.Methods.Contains("GetDocumentById"))
            {
                smartObjectDefinition.Default.AddDefaultMethod(DefaultMethodType.Read, smartObjectDefinition.Methods["GetDocumentById"]);
                bIsChanged = true;
            }
            if (smartObjectDefinition.Methods.Contains("GetListItem"))
            {
                smartObjectDefinition.Default.AddDefaultMethod(DefaultMethodType.Read, smartObjectDefinition.Methods["GetListItem"]);
                bIsChanged = true;
            }
            if (publishSmartObject & bIsChanged)
                smartObjectManagementServer.PublishSmartObject(smartObjectDefinition.ToXml(), smartObjectDefinition.Guid);
        }

        #region Category Handling
        /// <summary>
        /// Each category method builds a new CategoryHelper from _hostServerConnectionString.
        /// Exceptions from the helper reach the caller.
        /// </summary>
        private int GetCategoryId(string categoryPath)
        {
            try
            {
                var categoryHelper = new CategoryHelper(_hostServerConnectionString);
                return categoryHelper.GetCategoryId(categoryPath);
            }
            finally
            {
            }
        }

        /// <summary>
        /// Resolves the SmartObject's Guid from its name through ConfigHelper, then asks for that
        /// object's category id.
        /// </summary>
        private int GetCategoryID(string smartObjectName)
        {
            return GetCategoryID(Common.Helpers.ConfigHelper.GetSmartObjectGuid(smartObjectName, _hostServerConnectionString));
        }

        /// <summary>
        /// Returns the id of the category the given SmartObject is filed under.
        /// </summary>
        private int GetCategoryID(Guid smartObjectId)
        {
            try
            {
                var categoryHelper = new CategoryHelper(_hostServerConnectionString);
                return categoryHelper.GetObjectCategoryId(smartObjectId);
            }
            finally
            {
            }
        }

        /// <summary>
        /// The path is HTML-decoded, so entities such as "&amp;amp;" come back as "&amp;".
        /// </summary>
        private string GetCategoryPath(int categoryId)
        {
            try
            {
                var categoryHelper = new CategoryHelper(_hostServerConnectionString);
                var category = categoryHelper.GetCategory(categoryId);
                return WebUtility.HtmlDecode(category.Path);
            }
            finally
            {
            }
        }

        /// <summary>
        /// Uses the caller's helper and client server instead of creating its own. The name
        /// resolves to a Guid, then to the SmartObject category whose decoded path is returned.
        /// </summary>
        private string GetCategoryPath(CategoryHelper categoryHelper, SmartObjectClientServer smartObjectClientServer, string smartObjectName)
        {
            return WebUtility.HtmlDecode(categoryHelper.GetCategory(Common.Helpers.ConfigHelper.GetSmartObjectGuid(smartObjectClientServer, smartObjectName), SourceCode.Categories.Client.CategoryServer.dataType.SmartObject).Path);
        }

        /// <summary>
        /// Same result as the overload above, but with a new helper and a name lookup over the host
        /// server connection string.
        /// </summary>
        private string GetCategoryPath(string smartObjectName)
        {
            try
            {
                var categoryHelper = new CategoryHelper(_hostServerConnectionString);
                return WebUtility.HtmlDecode(categoryHelper.GetCategory(Common.Helpers.ConfigHelper.GetSmartObjectGuid(smartObjectName, _hostServerConnectionString), SourceCode.Categories.Client.CategoryServer.dataType.SmartObject).Path);
            }
            finally
            {
            }
        }

        /// <summary>
        /// Takes the SmartObject Guid directly, skipping the name lookup.
        /// </summary>
        private string GetCategoryPathWithSmoId(Guid smartObjectId)
        {
            try
            {
                var categoryHelper = new CategoryHelper(_hostServerConnectionString);
                return WebUtility.HtmlDecode(categoryHelper.GetCategory(smartObjectId, SourceCode.Categories.Client.CategoryServer.dataType.SmartObject).Path);
            }
            finally
            {
            }
        }

        /// <summary>
        /// Returns the category's Name as stored, without HTML decoding, unlike the path methods.
        /// </summary>
        private string GetCategoryDisplayName(int id)
        {
            try
            {
                var categoryHelper = new CategoryHelper(_hostServerConnectionString);
                return categoryHelper.GetCategory(id).Name;
            }
            finally
            {
            }
        }
        #endregion

        #region Management Smart Objects
        /// <summary>
        /// Writes one object element per entry. The key serves as the name, the display name and
        /// the ListId service key, and the value as RelativeSiteUrl. For example, {"abc":
        /// "/sites/x"} gives an object named "abc" with version "0", active "true", ListId "abc"
        /// and RelativeSiteUrl "/sites/x".
        /// </summary>
        private static string GetListServiceObjectXMLforRefresh(Dictionary<string, string> lists)
        {
            var writerSettings = new XmlWriterSettings();
            // Without the declaration, the returned string starts directly with the objects
            // element.
            writerSettings.OmitXmlDeclaration = true;
            var stringBuilder = new StringBuilder();
            // XmlWriter escapes special characters in the keys and URLs written as text or
            // attributes.
            using (var writer = XmlWriter.Create(stringBuilder, writerSettings))
            {
                writer.WriteStartElement("objects");
                foreach (var list in lists)
                {
                    writer.WriteStartElement("object");
                    writer.WriteAttributeString("name", list.Key);
                    writer.WriteAttributeString("version", "0");
                    writer.WriteAttributeString("active", "true");
                    writer.WriteStartElement("metadata");
                    writer.WriteStartElement("display");
                    writer.WriteStartElement("displayname");
                    writer.WriteString(list.Key);
                    writer.WriteEndElement();
                    writer.WriteStartElement("description");
                    writer.WriteString("");
                    writer.WriteEndElement();
                    writer.WriteEndElement();
                    writer.WriteStartElement("service");
                    writer.WriteStartElement("key");
                    writer.WriteAttributeString("name", "ListId");
                    writer.WriteString(list.Key);
                    writer.WriteEndElement();
                    writer.WriteStartElement("key");
                    writer.WriteAttributeString("name", "RelativeSiteUrl");
                    writer.WriteString(list.Value);
                    writer.WriteEndElement();
                    writer.WriteEndElement();
                    writer.WriteEndElement();
                    writer.WriteEndElement();
                }
                writer.WriteEndElement();
                // Flushes buffered output into the StringBuilder before it is read. The string is
                // taken inside the using block, before the writer is disposed.
                writer.Flush();
                return stringBuilder.ToString();
            }
        }

        /// <summary>
        /// Same shape as the list refresh XML but with one fixed object named "Management" and an
        /// empty service element.
        /// </summary>
        private static string GetManagementServiceObjectXMLforRefresh()
        {
            var writerSettings = new XmlWriterSettings();
            writerSettings.OmitXmlDeclaration = true;
            var stringBuilder = new StringBuilder();
            using (var writer = XmlWriter.Create(stringBuilder, writerSettings))
            {
                writer.WriteStartElement("objects");
                writer.WriteStartElement("object");
                writer.WriteAttributeString("name", "Management");
                writer.WriteAttributeString("version", "0");
                writer.WriteAttributeString("active", "true");
                writer.WriteStartElement("metadata");
                writer.WriteStartElement("display");
                writer.WriteStartElement("displayname");
                writer.WriteString("Management");
                writer.WriteEndElement();
                writer.WriteStartElement("description");
                writer.WriteString("");
                writer.WriteEndElement();
                writer.WriteEndElement();
                writer.WriteStartElement("service");
                writer.WriteEndElement();
                writer.WriteEndElement();
                writer.WriteEndElement();
                writer.WriteEndElement();
                writer.Flush();
                return stringBuilder.ToString();
            }
        }

        /// <summary>
        /// The permission check runs first, and its exceptions reach the caller. Exceptions from
        /// the GetListByTitle read also propagate. Only errors from the delete call become the
        /// error message in the returned table.
        /// </summary>
        private DataTable DeleteSharePointHiddenList(string siteUrl, string listName)
        {
            CheckUserHasApproveItemsPermissions(siteUrl);

            var subSiteUrlManager = new SiteUrlManager(siteUrl);
            var errorMessage = "";
            // GetListByTitle runs against the list-type management SmartObject with
            // IgnoreMissingList set to "True". The delete is attempted only when this read returns
            // at least one row.
            if (ExecuteSmartObjectReadMethod(Common.Helpers.ConfigHelper.GenerateManagmentSmartObjectSystemName(subSiteUrlManager.InstanceSiteUrl, Common.ManagmentSmartObjectType.List), "GetListByTitle", new Dictionary<string, string>
            {
                {"K2_Int_SubSiteRelativeUrl", subSiteUrlManager.SubSiteRelativeUrl},
                {"Title", listName},
                {"IgnoreMissingList", "True" }
            }, false).Count > 0)
            {
                try
                {
                    ExecuteSmartObjectReadMethod(Common.Helpers.ConfigHelper.GenerateManagmentSmartObjectSystemName(subSiteUrlManager.InstanceSiteUrl, Common.ManagmentSmartObjectType.List), "DeleteListByTitle", new Dictionary<string, string>
                    {
                        {"K2_Int_SubSiteRelativeUrl", subSiteUrlManager.SubSiteRelativeUrl},
                        {"Title", listName},
                    }, false);
                }
                catch (Exception exception)
                {
                    // Joins the outer message and the first inner exception's message with ", ".
                    // Deeper inner exceptions are not included.
                    errorMessage = exception.Message + (exception.InnerException != null ? ", " + exception.InnerException.Message : String.Empty);
                }
            }
            return GetResultTable(errorMessage);
        }

        /// <summary>
        /// Unlike the delete method above, this does no permission or existence check. It calls
        /// ResetListFormsUrl on the forms-type management SmartObject for this site.
        /// </summary>
        private DataTable ResetSharePointListFormsUrl(string siteUrl, Guid listId)
        {
            var subSiteUrlManager = new SiteUrlManager(siteUrl);
            var errorMessage = "";
            try
            {
                ExecuteSmartObjectReadMethod(Common.Helpers.ConfigHelper.GenerateManagmentSmartObjectSystemName(subSiteUrlManager.InstanceSiteUrl, Common.ManagmentSmartObjectType.Forms), "ResetListFormsUrl", new Dictionary<string, string>
                {
                    {"K2_Int_SubSiteRelativeUrl", subSiteUrlManager.SubSiteRelativeUrl},
                    {"ListId", listId.ToString()},
                }, false);
            }
            catch (Exception exception)
            {
                errorMessage = exception.Message + (exception.InnerException != null ? ", " + exception.InnerException.Message : String.Empty);
            }
            finally
            {
                subSiteUrlManager = null;
            }
            // The table is built from the error message, which is empty when the call succeeded.
            return GetResultTable(errorMessage);
        }
        #endregion

        private string GetResourceTextFile(string filename)
        {
            var result = string.Empty;
            // The resource name is "<assembly name>.Properties.<filename>". If no such resource
            // exists, GetManifestResourceStream returns null and the StreamReader constructor
            // throws.
            using (var sr = new StreamReader(GetType().Assembly.GetManifestResourceStream(GetType().Assembly.GetName().Name + ".Properties." + filename)))
            {
                result = sr.ReadToEnd();
            }
            return result;
        }

        /// <summary>
        /// _sharePointSettings is built once, on first use, from ListGeneralSettings for the
        /// siteUrl of that first call. Later calls for any site read the same collection. The lock
        /// keeps two threads from building it at once.
        /// </summary>
        internal static ISharePointSetting GetGeneralSetting(string siteUrl, string key, string type)
        {
            lock (_sharePointSettingsLock)
            {
                if (_sharePointSettings == null)
                {
                    _sharePointSettings = new SharePointSettingsCollection(ListGeneralSettings(null, siteUrl, null, null, null));
                }
                return _sharePointSettings.GetSetting(siteUrl, key, type);
            }
        }

        /// <summary>
        /// Applies the change, reads the setting back and checks it. The check is skipped when
        /// value is empty. The lock is re-entrant for the owning thread, so the nested
        /// GetGeneralSetting call and the retry run without deadlock.
        /// </summary>
        internal ISharePointSetting ManageGeneralSettings(string siteUrl, string key, string type, string value, SettingSyncType settingType, bool round = true)
        {
            lock (_sharePointSettingsLock)
            {
                if (_sharePointSettings == null)
                {
                    _sharePointSettings = new SharePointSettingsCollection(ListGeneralSettings(null, siteUrl, null, null, null));
                }
                var ss = new SharePointSetting(siteUrl, key, type, value, settingType);
                _sharePointSettings.ApplyChanges(ss);

                //Ensure the sync database has been updated correctly, if not reapply setting
                var processGeneralSetting = GetGeneralSetting(siteUrl, key, type);
                var x = processGeneralSetting.Value;
                // UPDATE case: for example, writing "5" but reading back "4" retries once with
                // round set to false. If the second attempt still reads "4", an error is logged
                // instead of retrying again.
                if (!x.Equals(value) && settingType.Equals(SettingSyncType.UPDATE) && value != string.Empty)
                {
                    if (round)
                    {
                        ManageGeneralSettings(siteUrl, key, type, value, settingType, false);
                    }
                    else
                    {
                        using (var logger = new Logger())
                        {
                            logger.LogError(S2015.Utilities.LogSourceTypes.Fundamental, AssemblyName, ClassName, "ManageGeneralSettings", new Exception("Failed to update process general settings"));
                        }
                    }
                }
                else if (x.Equals(value) && settingType.Equals(SettingSyncType.DELETE) && value != string.Empty)
                {
                    if (round)
                    {
                        ManageGeneralSettings(siteUrl, key, type, value, settingType, false);
                    }
                    else
                    {
                        using (var logger = new Logger())
                        {
                            logger.LogError(S2015.Utilities.LogSourceTypes.Fundamental, AssemblyName, ClassName, "ManageGeneralSettings", new Exception("Failed to delete process general settings"));
                        }
                    }
                }
                // Returns the setting built from the arguments, not the value read back.
                return ss;
            }
        }

        /// <summary>
        /// Builds a new list on each call, so a caller may change its copy without affecting later
        /// calls.
        /// </summary>
        private static List<string> SmartObjectMethodPropsToExcludeFromSmartForms()
        {
            return new List<string>
            {
                "ContentType",
                "ContentTypeId",
                "Folder",
                "ID",
                "K2_Int_IgnoreEmptyPayload",
                "K2_Int_ContinueIfCheckedOut"
            };
        }

        #region HostServerConnectionString Handling
        /// <summary>
        /// Parses the "Host=" part of a semicolon-separated connection string, matching the key
        /// case-insensitively. For "Integrated=True;Host=srv01;Port=5555" it returns "srv01". A
        /// string without any ";" or without a Host part falls back to _hostName.
        /// </summary>
        private string GetHostName()
        {
            if (!string.IsNullOrEmpty(_hostServerConnectionString) && _hostServerConnectionString.Contains(";"))
            {
                var parts = _hostServerConnectionString.Split(';');
                if (parts.Count() > 0)
                {
                    foreach (var partKeyValue in parts)
                    {
                        if (partKeyValue.Contains("="))
                        {
                            // Only the text between the first and second "=" is returned, so
                            // "Host=a=b" yields "a". A space before "Host" stops the match.
                            var keyValue = partKeyValue.Split('=');
                            if (keyValue[0].Equals("Host", StringComparison.InvariantCultureIgnoreCase))
                            {
                                return keyValue[1];
                            }
                        }
                    }
                }
            }
            return _hostName;
        }
        #endregion
        #region UserName Encoding
        private string EnsureUserNameEncoding(string text)
        {
            string decoded = HttpUtility.UrlDecode(text);
            if (decoded != text)
                return decoded;
            else
                return text;
        }
        #endregion
        #region OAuthManagement
        /// <summary>
        /// Opens an OAuth management connection on the host server and impersonates the session
        /// user when pass-through applies. It then reads the named resource.
        /// </summary>
        private SourceCode.Security.OAuth.OAuthResource GetOAuthResource(string resourceName)
        {
            SourceCode.Security.OAuth.OAuthResource result = null;
            var oAuthManagement = new SourceCode.Security.OAuth.OAuthManagement();
            try
            {
                ((BaseAPI.BaseAPI)(oAuthManagement)).CreateConnection();
                ((BaseAPI.BaseAPI)(oAuthManagement)).Connection.Open(_hostServerConnectionString);
                Extensions.BaseAPIConnection.HostServerConnectionExtensions.ImpersonateIfPassThrough(((BaseAPI.BaseAPI)(oAuthManagement)).Connection, this._serverMarshalling, this._serverMarshalling.GetSessionManagerContext().CurrentSessionCookie);
                // The using block disposes the connection right after the single read.
                using (((BaseAPI.BaseAPI)(oAuthManagement)).Connection)
                {
                    result = oAuthManagement.GetOAuthResource(resourceName);
                }

                return (result);
            }
            finally
            {
                // The return value has already been evaluated, so nulling result here does not
                // change what the caller receives.
                result = null;
                oAuthManagement = null;
            }
        }
        #endregion

        #region Forms
        /// <summary>
        /// Returns an empty list when no Forms category has this id or the connection string is
        /// empty. Otherwise it returns each form whose definition could be loaded, in the order the
        /// category data lists them.
        /// </summary>
        private List<SourceCode.Forms.Authoring.Form> GetCategoryForms(int categoryId)
        {
            var forms = new List<Forms.Authoring.Form>();
            SourceCode.Categories.Client.Category clientCategory = null;
            SourceCode.Categories.Client.CategoryServer serverCategory = null;
            Forms.Authoring.Form authoringForm = null;

            try
            {
                serverCategory = new SourceCode.Categories.Client.CategoryServer();
                using (var baseAPIConnection = serverCategory.CreateConnection())
                {
                    serverCategory.Connection.Open(_hostServerConnectionString);
                    // Impersonation is applied after Open and before any category call, so those
                    // calls run as the session user when pass-through applies.
                    Extensions.BaseAPIConnection.HostServerConnectionExtensions.ImpersonateIfPassThrough(((BaseAPI.BaseAPI)(serverCategory)).Connection, this._serverMarshalling, this._serverMarshalling.GetSessionManagerContext().CurrentSessionCookie);

                    clientCategory = serverCategory.GetCategoryManager(SourceCode.Categories.Client.CategoryServer.categoryType.Forms, false).Categories.GetCategoryById(categoryId);
                    if (clientCategory != null)
                    {
                        // The category data is XML, and each /categories/objects/object node
                        // carries the form's Guid in its dataId attribute.
                        var categoryData = serverCategory.GetCategoryData(clientCategory, SourceCode.Categories.Client.CategoryServer.dataType.Forms.ToString());
                        if (!string.IsNullOrEmpty(_hostServerConnectionString))
                        {
                            using (var formsManager = new Forms.Management.FormsManager())
                            {
                                ((BaseAPI.BaseAPI)(formsManager)).Connection = baseAPIConnection;
                                foreach (XmlNode formCategory in categoryData.SelectNodes("/categories/objects/object"))
                                {
                                    // A form whose definition comes back null is skipped. A dataId
                                    // that is not a valid Guid throws.
                                    var formXml = formsManager.GetFormDefinition(new Guid(formCategory.Attributes["dataId"].Value));
                                    if (formXml != null)
                                    {
                                        authoringForm = new Forms.Authoring.Form(formXml);
                                        if (authoringForm != null)
                                        {
                                            forms.Add(authoringForm);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                return forms;
            }
            finally
            {
                clientCategory = null;
                serverCategory = null;
                authoringForm = null;
            }
        }
        #endregion
    }
}
