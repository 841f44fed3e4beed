/*
 * Copies or moves SharePoint files and list items from one site to another by running a
 * content-deployment export of the source site, editing the XML files it writes, and importing
 * them into the destination site. Callers register items with AddExportObject and then call
 * CopyItems or MoveItems. Export settings are built in the constructor, but import settings are
 * built only after the export has run, because they reuse the export's file location and base file
 * name. The export-completed handler removes content type data and link elements, makes relative
 * URL field values absolute, and trims UserGroup.xml to the users and groups the items reference.
 * The import-started handler edits the manifests again and re-parents root objects, and each
 * imported object raises ObjectImported; on a move, the source is then deleted after the pages
 * linking to it are repointed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Microsoft.SharePoint.Deployment;
using SourceCode.SharePoint.Common;
using Microsoft.SharePoint;
using System.Xml;
using System.Collections.Specialized;
using System.Globalization;

namespace SourceCode.SharePoint.WebServices.K2SPFunctions.SharedClasses
{
    /// <summary>
    /// One instance serves one batch: export objects added to _spExportSettings are never removed,
    /// so each call to CopyItems or MoveItems runs the export again over every object registered so
    /// far.
    /// </summary>
    class ExportImport
    {
        /// <summary>
        /// Created once by the constructor. It gathers the export objects, and after the export
        /// runs it supplies the FileLocation and BaseFileName that the import reads.
        /// </summary>
        private SPExportSettings _spExportSettings;
        /// <summary>
        /// Rebuilt by ConfigureImportSettings on every ActionItems call, after the export has
        /// produced its files.
        /// </summary>
        private SPImportSettings _spImportSettings;
        /// <summary>
        /// Per-item options keyed by source URL, compared ignoring case. Files are keyed by their
        /// ServerRelativeUrl and list items by the path built in AddExportObject. The import
        /// handlers look entries up by the import's SourceUrl, so only objects whose SourceUrl
        /// equals a key get re-parented, field remapping or an ObjectImported event.
        /// </summary>
        private Dictionary<string, ItemExportImportProperties> _itemProperties;
        private string _destSite = String.Empty;
        private string _sourceSite = String.Empty;
        /// <summary>
        /// Set by CopyItems (false) or MoveItems (true) before ActionItems. The import handlers
        /// read it to decide whether to flag DocIdPersist and whether to delete the source after
        /// import.
        /// </summary>
        private bool _move;
        /// <summary>
        /// Only seeds the export settings in ConfigureExportSettings; the IncludeVersions property
        /// reads and writes the export settings directly and does not touch this field.
        /// </summary>
        private SPIncludeVersions _includeVersions = SPIncludeVersions.CurrentVersion;
        /// <summary>
        /// Copied into the import settings each time ActionItems runs, so a value set before
        /// CopyItems or MoveItems takes effect for that run.
        /// </summary>
        private SPUpdateVersions _updateVersions = SPUpdateVersions.Overwrite;
        /// <summary>
        /// Holds the enum's default value until ImportUserInfo is set, and is copied into the
        /// import settings at each run.
        /// </summary>
        private SPImportUserInfoDateTimeOption _importUserInfo;
        /// <summary>
        /// Reset to false at the start of every run and set by ImportEventError when an error is
        /// recorded.
        /// </summary>
        private bool _errorOccurred;
        private Logger eventLog = new Logger();
        /// <summary>
        /// Collects import error messages, one per line. It is emptied at the start of every run.
        /// </summary>
        private StringBuilder _sbImportErrors;
        /// <summary>
        /// Raised once per imported file or list item that has an entry in _itemProperties, and
        /// only when a handler is attached.
        /// </summary>
        internal event ObjectImportedEvent ObjectImported;
        /// <summary>
        /// Source URLs of objects already imported, with leading slashes trimmed and compared
        /// ignoring case. ImportEventError ignores errors for any object whose source URL ends with
        /// one of these. The set is never cleared, so entries carry over into later runs on the
        /// same instance.
        /// </summary>
        private HashSet<string> sourceUrls = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        /// <summary>
        /// Holds the choice made by the most recent AddExportObject call: false after a file and
        /// true after a list item. If it is true when the import starts, every manifest gets new
        /// DocId values.
        /// </summary>
        private bool setNewDocId;

        /// <summary>
        /// Passes straight through to the export settings, so it must be set before CopyItems or
        /// MoveItems to affect which versions are exported.
        /// </summary>
        public SPIncludeVersions IncludeVersions
        {
            get { return _spExportSettings.IncludeVersions; }
            set { _spExportSettings.IncludeVersions = value; }
        }

        public SPImportUserInfoDateTimeOption ImportUserInfo
        {
            set { _importUserInfo = value; }
            get { return _importUserInfo; }
        }

        public SPUpdateVersions UpdateVersions
        {
            get { return _updateVersions; }
            set { _updateVersions = value; }
        }

        

        /// <summary>
        /// Contains only Error and Other messages for objects not already imported in this
        /// instance, as filtered by ImportEventError.
        /// </summary>
        public string ImportErrors
        {
            get { return _sbImportErrors.ToString(); }
        }

        public bool ErrorOccurred
        {
            get { return _errorOccurred; }
        }
        /// <summary>
        /// The two arguments are site URLs, later opened with SPSite. Export settings are
        /// configured here so that AddExportObject can add objects before any run.
        /// </summary>
        public ExportImport(string sourceSite, string destSite)
        {
            _sourceSite = sourceSite;
            _destSite = destSite;
            _itemProperties = new Dictionary<string, ItemExportImportProperties>(StringComparer.OrdinalIgnoreCase);
            _sbImportErrors = new StringBuilder();
            ConfigureExportSettings(_sourceSite);
        }

        public void CopyItems()
        {
            _move = false;
            ActionItems();
        }

        public void MoveItems()
        {
            _move = true;
            ActionItems();
        }

        /// <summary>
        /// Registers a file. The export URL is built from the parent web's URL and the file's
        /// web-relative URL, but the dictionary key is the file's ServerRelativeUrl. Descendants
        /// are included and children are not excluded. Any failure is logged with the URL and
        /// rethrown.
        /// </summary>
        public void AddExportObject(SPFile file, ItemExportImportProperties extExpImpProps)
        {
            string fileUrl = string.Empty;
            try
            {
                // Marks the batch as file-based, which turns off DocId regeneration at import
                // start unless a list item is added afterwards.
                setNewDocId = false;
                SPExportObject exportObject = new SPExportObject();
                exportObject.ExcludeChildren = false;

                fileUrl = Shared.CombineWebPaths(file.ParentFolder.ParentWeb.Url, file.Url);
                
                exportObject.Url = fileUrl;
                exportObject.Type = SPDeploymentObjectType.File;
                exportObject.IncludeDescendants = SPIncludeDescendants.All;
                _spExportSettings.ExportObjects.Add(exportObject);
                // Dictionary.Add throws on a key that is already present, ignoring case. That
                // failure is logged and rethrown, after the export object has already been
                // appended on the line above.
                _itemProperties.Add(file.ServerRelativeUrl, extExpImpProps);
            }catch (Exception ex)
            {
                eventLog.LogError(SourceTypes.K2SPFunctions, "AddExportObject File URL: " + fileUrl + ' ' + ex.ToString());
                throw;
            }
            
        }

        /// <summary>
        /// Registers a list item. The path built from the parent web's server-relative URL and the
        /// item's URL serves as both the export URL and the dictionary key. No descendant options
        /// are set here, unlike the file overload.
        /// </summary>
        public void AddExportObject(SPListItem listItem, ItemExportImportProperties extExpImpProps)
        {
            string listItemUrl = string.Empty;
            try
            {
                // Turns on SetDocId for every manifest at import start, so the imported list items
                // get new DocId values.
                setNewDocId = true;
                SPExportObject exportObject = new SPExportObject();

                listItemUrl = Shared.CombineWebPaths(listItem.ParentList.ParentWeb.ServerRelativeUrl, listItem.Url);

                exportObject.Url = listItemUrl;
                exportObject.Type = SPDeploymentObjectType.ListItem;
                _spExportSettings.ExportObjects.Add(exportObject);
                _itemProperties.Add(listItemUrl, extExpImpProps);
            }catch (Exception ex)
            {
                eventLog.LogError(SourceTypes.K2SPFunctions, "AddExportObject ListItem URL: " + listItemUrl + ' ' + ex.ToString());
                throw;
            }
        }

        /// <summary>
        /// Runs one copy or move. The export runs first, and its Completed handler rewrites the
        /// files on disk. Import settings are then built from the export's output location, and the
        /// import runs with its handlers attached. Any failure is logged with the move flag and
        /// rethrown. The finally block deletes the export's generated data files whether or not the
        /// import succeeded.
        /// </summary>
        private void ActionItems()
        {
            _errorOccurred = false;
            // Setting Length to 0 empties the builder, so ImportErrors shows only this run's
            // messages.
            _sbImportErrors.Length = 0;
            SPExport export = null;
            try
            {
                export = new SPExport(_spExportSettings);
                // The handler is attached before Run so that the manifests are edited before the
                // import reads them.
                export.Completed += DeploymentEventExportCompleted;
                export.Run();
                ConfigureImportSettings(_destSite);
                using (SPImport import = new SPImport(_spImportSettings))
                {
                    import.ObjectImported += ImportEventObjectImported;
                    import.Started += ImportEventStarted;
                    import.Error += ImportEventError;
                    import.Run();
                }
            }
            catch (Exception ex)
            {
                eventLog.LogError(SourceTypes.K2SPFunctions, "ActionItems MOVE: " + _move.ToString() + ' ' + ex.ToString());
                throw;
            }finally
            {
                if (export != null)
                {
                    // Cleanup runs only after the import has finished with the files, because the
                    // import reads those same files.
                    export.CleanUpAutoGeneratedDataFiles();
                    export.Dispose();
                }
                export = null;
            }
        }
        
        /// <summary>
        /// Exports everything under each registered object, including security, and excludes
        /// dependencies. Compression is off, so the handlers can load and save the manifest and
        /// UserGroup files as plain XML.
        /// </summary>
        private void ConfigureExportSettings(string sourceSite)
        {
            _spExportSettings = new SPExportSettings();
            _spExportSettings.SiteUrl = sourceSite;
            _spExportSettings.IncludeVersions = _includeVersions;
            _spExportSettings.IncludeSecurity = SPIncludeSecurity.All;
            _spExportSettings.OverwriteExistingDataFile = true;
            _spExportSettings.AutoGenerateDataFileName = true;
            _spExportSettings.FileCompression = false;
            _spExportSettings.ExportMethod = SPExportMethodType.ExportAll;
            _spExportSettings.CommandLineVerbose = false;
            _spExportSettings.ExcludeDependencies = true;
        }

        /// <summary>
        /// Points the import at the export's files and destination site. Compression stays off to
        /// match the export. UserInfoDateTime and UpdateVersions come from the caller-set fields,
        /// and all security is included.
        /// </summary>
        private void ConfigureImportSettings(string desSite)
        {
            _spImportSettings = new SPImportSettings();
            _spImportSettings.SiteUrl = desSite;
            _spImportSettings.UserInfoDateTime = _importUserInfo;
            _spImportSettings.FileLocation = _spExportSettings.FileLocation;
            _spImportSettings.BaseFileName = _spExportSettings.BaseFileName;
            _spImportSettings.UpdateVersions = _updateVersions;
            _spImportSettings.IncludeSecurity = SPIncludeSecurity.All;
            _spImportSettings.FileCompression = false;

        }

        /// <summary>
        /// Records an import error unless it belongs to an object already reported as imported. An
        /// error with no import object is always considered, and only Error or Other types are
        /// kept. For example, if sourceUrls holds a trimmed URL and a later error carries the same
        /// URL with a leading slash, EndsWith matches and the error is ignored. Exceptions in here
        /// are logged and rethrown.
        /// </summary>
        private void ImportEventError(object sender, SPDeploymentErrorEventArgs e)
        {
            try{
                SPImportObject importObj = (SPImportObject)e.DeploymentObject;
                if (importObj != null && !sourceUrls.Any(x => importObj.SourceUrl.EndsWith(x, StringComparison.OrdinalIgnoreCase)) || importObj == null)
                {
                    if (e.ErrorType == SPDeploymentErrorType.Error || e.ErrorType == SPDeploymentErrorType.Other)
                    {
                        _errorOccurred = true;
                        _sbImportErrors.Append(e.ErrorMessage);
                        _sbImportErrors.Append(Environment.NewLine);
                    }
                }
            } catch (Exception ex)
            {
                eventLog.LogError(SourceTypes.K2SPFunctions, "ImportEventError :" + ex.ToString());
                throw;
            }
        }

        /// <summary>
        /// Edits every manifest file before the import reads it. New DocIds are set only if the
        /// batch's last registered item was a list item, field IDs are remapped when root objects
        /// are present, and on a move the DocIdPersist flags are set. Each file is saved back to
        /// the same path.
        /// </summary>
        private void ImportEventStarted(object sender, SPDeploymentEventArgs e)
        {
            try
            {
                XmlDocument manifestDom = null;
                foreach (string manifestPath in GetManifestPaths(e.TempDirectoryPath))
                {
                    try
                    {
                        manifestDom = new XmlDocument();
                        manifestDom.Load(manifestPath);
                        if (setNewDocId){SetDocId(manifestDom);}
                        if (e.RootObjects != null) { UpdateSpFields(e.RootObjects, manifestDom); }
                        if (_move) { SetDocIdPersist(manifestDom); }
                       
                        manifestDom.Save(manifestPath);
                    }catch(Exception ex)
                    {
                        // If Load failed, OuterXml is empty, so the log holds the path and
                        // exception but no XML.
                        eventLog.LogError(SourceTypes.K2SPFunctions, "ImportEventStarted Loop manifestPath: " + manifestPath + "xml:" + manifestDom.OuterXml + " " + ex.ToString());
                        throw;
                    }
                }
                // Runs after all manifests are saved. It only changes the in-memory import
                // objects, not the files.
                if (e.RootObjects != null) { ReparentImportObjects(e.RootObjects); }
            }catch (Exception ex)
            {
                eventLog.LogError(SourceTypes.K2SPFunctions, "ImportEventStarted: " + ex.ToString());
                throw;
            }
        }

        /// <summary>
        /// Remaps field IDs in the manifest so they match the destination list. For each registered
        /// root object, it finds the SPObject with the same Id and reads its field ID to internal
        /// name pairs. When the destination list has no field with that ID but does have one with
        /// the same internal name, every FieldId under that object is rewritten to the destination
        /// field's ID. For example, if field X has ID A at the source and ID B at the destination,
        /// A becomes B.
        /// </summary>
        private void UpdateSpFields(SPImportObjectCollection importObjects, XmlDocument xmlDocument)
        {
            using (SPSite site = new SPSite(_destSite))
            {
                using (SPWeb web = site.OpenWeb())
                {
                    foreach (SPImportObject importObj in importObjects)
                    {
                        try
                        {
                            if (_itemProperties.ContainsKey(importObj.SourceUrl))
                            {
                                XmlNamespaceManager nsmgr = new XmlNamespaceManager(xmlDocument.NameTable);
                                nsmgr.AddNamespace("deployment", "urn:deployment-manifest-schema");
                                // importObj.Id is a Guid, so quoting it inside the XPath predicate
                                // yields a valid expression.
                                XmlNode spObject = xmlDocument.SelectSingleNode("//deployment:SPObject[@Id='" + importObj.Id + "']", nsmgr);
                                // Each manifest file holds only some objects, so an object missing
                                // from this file is skipped here and handled when its own file is
                                // processed.
                                if (spObject == null) { continue; }
                                Dictionary<string, string> allFieldIds = GetAllFieldIdsPerSPObject(spObject, nsmgr);
                                // The destination list comes from the TargetParentUrl registered
                                // for the item, which is the same parent ReparentImportObjects
                                // assigns later.
                                SPList list = web.GetList(_itemProperties[importObj.SourceUrl].TargetParentUrl);

                                foreach (KeyValuePair<string, string> item in allFieldIds)
                                {

                                    // new Guid throws FormatException if a FieldId is not a GUID.
                                    // Any failure for this object is logged and rethrown, which
                                    // stops the loop.
                                    if (!FieldExists(list.Fields, new Guid(item.Key)) && FieldExists(list.Fields, (string)item.Value))
                                    {
                                        ChangeFieldIdGuid(spObject, item.Key, list.Fields.GetFieldByInternalName(item.Value).Id.ToString(), nsmgr);
                                    }
                                }
                            }
                        }catch(Exception ex)
                        {
                            eventLog.LogError(SourceTypes.K2SPFunctions, "ReparentImportObjects: SourceUrl" + importObj.SourceUrl + ex.ToString());
                            throw;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Linear scan; true on the first field whose internal name matches exactly, with case
        /// sensitivity.
        /// </summary>
        private bool FieldExists(SPFieldCollection fieldCollection, string internalName)
        {
            foreach (SPField field in fieldCollection)
            {
                if (field.InternalName == internalName)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Linear scan by field ID; false for an empty collection.
        /// </summary>
        private bool FieldExists(SPFieldCollection fieldCollection, Guid fieldId)
        {
            foreach (SPField field in fieldCollection)
            {
                if (field.Id == fieldId)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Deletes every SPObject element that contains a ContentType child, so those whole objects
        /// are dropped from the manifest before import. Errors are logged and rethrown.
        /// </summary>
        private void RemoveContentTypes(XmlDocument xmlDocument)
        {
            try{
                XmlNamespaceManager namespaceManager = new XmlNamespaceManager(xmlDocument.NameTable);
                namespaceManager.AddNamespace("deployment", "urn:deployment-manifest-schema");
                XmlNodeList listItemNodes = xmlDocument.SelectNodes("//deployment:SPObject[deployment:ContentType]", namespaceManager); 
                if (listItemNodes != null) 
                { 
                    foreach (XmlNode spObject in listItemNodes) 
                    { 
                        spObject.ParentNode.RemoveChild(spObject);
                    } 
                }
            }catch (Exception ex)
            {
                eventLog.LogError(SourceTypes.K2SPFunctions, "RemoveContentTypes: " + ex.ToString());
                throw;
            }
        }

        /// <summary>
        /// Strips the ContentTypeId attribute from every ListItem element in the manifest, at any
        /// depth. Errors are logged and rethrown.
        /// </summary>
        private void RemoveContentTypeID(XmlDocument xmlDocument)
        {
            try { 
                XmlNamespaceManager namespaceManager = new XmlNamespaceManager(xmlDocument.NameTable); 
                namespaceManager.AddNamespace("deployment", "urn:deployment-manifest-schema"); 
                XmlNodeList listItemNodes = xmlDocument.SelectNodes("//deployment:ListItem[@ContentTypeId]", namespaceManager); 
                if (listItemNodes != null) 
                { 
                    foreach (XmlNode listItem in listItemNodes) 
                    { 
                        XmlAttribute attribute = listItem.Attributes["ContentTypeId"]; 
                        listItem.Attributes.Remove(attribute); 
                    } 
                }
            }catch (Exception ex)
            {
                eventLog.LogError(SourceTypes.K2SPFunctions, "RemoveContentTypeID: " + ex.ToString());
                throw;
            }
        }
        /// <summary>
        /// This method replaces the Guids for the fieldIds
        /// When the keys in the collection match the old one are replaced with the value match.
        /// </summary>
        /// <param name="spObject">The node with all fields.</param>
        /// <param name="oldId">The fieldID (Guid) that must be replaced.</param>
        /// <param name="newId">The FieldID (Guid) that will replace the oldId</param>
        private void ChangeFieldIdGuid(XmlNode spObject, string oldId, string newId, XmlNamespaceManager namespaceManager)
        {
            try{
                Dictionary<string, string> newFieldIds = new Dictionary<string, string>();
                // The relative XPath limits the change to fields under this one object, and
                // matching is an exact string comparison with the FieldId attribute as written.
                XmlNodeList fieldIDs = spObject.SelectNodes(".//deployment:Field[@FieldId='" + oldId + "']", namespaceManager);
                if (fieldIDs != null)
                {
                    foreach (XmlNode item in fieldIDs)
                    {
                        XmlAttribute idattribute = item.Attributes["FieldId"];
                        if (idattribute != null) { idattribute.Value = newId; }
                    }
                }
            }catch (Exception ex)
            {
                eventLog.LogError(SourceTypes.K2SPFunctions, "ChangeFieldIdGuid: " + ex.ToString());
                throw;
            }
        }


        /// <summary>
        /// This method gets ALL the fields with the fieldID per list.
        /// </summary>
        /// <param name="xmlDocument">The xmldocument to go through</param>
        /// <returns>A dictionary where the key are the listId and the value is and list with the fields with that list.</returns>
        private Dictionary<string, StringCollection> GetAllFieldIdsPerList(XmlDocument xmlDocument)
        {
            // Keys are list IDs compared ignoring case. Each list's StringCollection keeps every
            // field ID once, compared exactly. For example, two items in list L that both carry
            // fields F1 and F2 yield one entry, L to [F1, F2].
            try{
                Dictionary<string, StringCollection> allFieldIds = new Dictionary<string, StringCollection>(StringComparer.OrdinalIgnoreCase);
                XmlNamespaceManager namespaceManager = new XmlNamespaceManager(xmlDocument.NameTable);
                namespaceManager.AddNamespace("deployment", "urn:deployment-manifest-schema");
                XmlNodeList fieldIDs = xmlDocument.SelectNodes("//deployment:Field[@FieldId]", namespaceManager);
                if (fieldIDs != null)
                {
                    foreach (XmlNode field in fieldIDs)
                    {
                        // The list ID is read from the Field's grandparent, the element that holds
                        // the Fields element. Fields whose grandparent lacks ParentListId are
                        // skipped.
                        XmlAttribute listIdattribute = field.ParentNode.ParentNode.Attributes["ParentListId"];
                        if (listIdattribute != null)
                        {
                            if (!allFieldIds.Keys.Contains(listIdattribute.Value)) { allFieldIds.Add(listIdattribute.Value, new StringCollection()); }

                            StringCollection fields = allFieldIds[listIdattribute.Value];

                            XmlAttribute idattribute = field.Attributes["FieldId"];
                            if (idattribute != null)
                            {
                                if (!fields.Contains(idattribute.Value))
                                {
                                    fields.Add(idattribute.Value);
                                }
                            }
                        }
                    }
                }
                return allFieldIds;
            }catch (Exception ex)
            {
                eventLog.LogError(SourceTypes.K2SPFunctions, "GetAllFieldIdFields: " + ex.ToString());
                throw;
            }
        }

        /// <summary>
        /// Maps each FieldId to its Name attribute for all fields under one SPObject. Fields
        /// missing either attribute are skipped, and when an ID repeats, the first name is kept.
        /// The keys are compared with case sensitivity.
        /// </summary>
        private Dictionary<string, string> GetAllFieldIdsPerSPObject(XmlNode spObject, XmlNamespaceManager namespaceManager)
        {
            try
            {
                Dictionary<string, string> fieldIDs = new Dictionary<string, string>();
                XmlNodeList fieldIdNodes = spObject.SelectNodes(".//deployment:Field[@FieldId]", namespaceManager);
                if (fieldIdNodes != null)
                {
                    foreach (XmlNode field in fieldIdNodes)
                    {
                        XmlAttribute fieldIdAtribute = field.Attributes["FieldId"];
                        XmlAttribute fieldNameAtribute = field.Attributes["Name"];
                        if (fieldIdAtribute != null && fieldNameAtribute != null)
                        {
                            if (!fieldIDs.Keys.Contains(fieldIdAtribute.Value))
                            {
                                fieldIDs.Add(fieldIdAtribute.Value, fieldNameAtribute.Value);
                            }
                        }
                    }
                }
                return fieldIDs;
            }catch (Exception ex)
            {
                eventLog.LogError(SourceTypes.K2SPFunctions, "GetAllFieldIdFields: " + ex.ToString());
                throw;
            }
        }

        private StringCollection GetAllUrlFields(XmlDocument xmlDocument)
        {
            try{
                StringCollection allUrlFields = new StringCollection();
                XmlNamespaceManager namespaceManager = new XmlNamespaceManager(xmlDocument.NameTable);
                namespaceManager.AddNamespace("deployment", "urn:deployment-manifest-schema");
                XmlNodeList listNodes = xmlDocument.SelectNodes("//deployment:Field[@Type='URL']", namespaceManager);
                if (listNodes != null)
                {
                    foreach (XmlNode field in listNodes)
                    {
                        XmlAttribute nameAttribute = field.Attributes["Name"];
                        if (nameAttribute != null && !allUrlFields.Contains(nameAttribute.Value)) { allUrlFields.Add(nameAttribute.Value); }
                    }
                }
                return allUrlFields;
            }catch (Exception ex)
            {
                eventLog.LogError(SourceTypes.K2SPFunctions, "GetAllUrlFields: " + ex.ToString());
                throw;
            }
        }

        /// <summary>
        /// Removes the Links child of each top-level File and ListItem element, after
        /// UpdateFieldHyperlinkToAbsolute has run. Links under version elements are not matched by
        /// these paths.
        /// </summary>
        private void RemoveLinkElements(XmlDocument xmlDocument)
        {
            try { 
                XmlNamespaceManager namespaceManager = new XmlNamespaceManager(xmlDocument.NameTable); 
                namespaceManager.AddNamespace("deployment", "urn:deployment-manifest-schema"); 
                XmlNodeList fileNodes = xmlDocument.SelectNodes("//deployment:SPObjects/deployment:SPObject[@ObjectType='SPFile']/deployment:File/deployment:Links", namespaceManager); 
                if (fileNodes != null) { foreach (XmlNode item in fileNodes) { item.ParentNode.RemoveChild(item); } } 
                 
                XmlNodeList fileNodesListItemNodes = xmlDocument.SelectNodes("//deployment:SPObjects/deployment:SPObject[@ObjectType='SPListItem']/deployment:ListItem/deployment:Links", namespaceManager); 
                if (fileNodesListItemNodes != null) { foreach (XmlNode item in fileNodesListItemNodes) { item.ParentNode.RemoveChild(item); } } 
            }catch (Exception ex)
            {
                eventLog.LogError(SourceTypes.K2SPFunctions, "RemoveLinkElments: " + ex.ToString());
                throw;
            }
        }

        /// <summary>
        /// Applies SetHyperlinkToAbsolute to each top-level File and ListItem element, which also
        /// recurses into their list item versions.
        /// </summary>
        private void UpdateFieldHyperlinkToAbsolute(XmlDocument xmlDocument, StringCollection allUrlFields)
        {
            try {
                XmlNamespaceManager namespaceManager = new XmlNamespaceManager(xmlDocument.NameTable);
                namespaceManager.AddNamespace("deployment", "urn:deployment-manifest-schema");
                XmlNodeList fileNodes = xmlDocument.SelectNodes("//deployment:SPObjects/deployment:SPObject[@ObjectType='SPFile']/deployment:File", namespaceManager);
                if (fileNodes != null) { foreach (XmlNode file in fileNodes) { SetHyperlinkToAbsolute(file, namespaceManager, allUrlFields); } }

                XmlNodeList listItemNodes = xmlDocument.SelectNodes("//deployment:SPObjects/deployment:SPObject[@ObjectType='SPListItem']/deployment:ListItem", namespaceManager);
                if (listItemNodes != null) { foreach (XmlNode listItem in listItemNodes) { SetHyperlinkToAbsolute(listItem, namespaceManager, allUrlFields); } } 
            }catch (Exception ex)
            {
                eventLog.LogError(SourceTypes.K2SPFunctions, "UpdateFieldHyperlinkToAbsolute: " + ex.ToString());
                throw;
            }
        }

        /// <summary>This method checks if the hyperlink is a relative or absolute link.
        /// If relative then set it to absolute.
        /// </summary>
        /// <param name="listItemNode">The node to examine</param>
        /// <param name="nsmgr">namespacemanager which is used in the xmldoc</param>
        /// <param name="allUrlFields">A list of all fields with Type=URL</param>
        private void SetHyperlinkToAbsolute(XmlNode listItemNode, XmlNamespaceManager nsmgr, StringCollection allUrlFields)
        {
            // allUrlFields holds field IDs, as GetAllUrlFields returns them, and each one is
            // matched against the FieldId attribute.
            try{
                if (listItemNode.SelectSingleNode("deployment:Fields", nsmgr) != null)
                {
                    foreach (string fieldId in allUrlFields)
                    {
                        XmlNode fieldsUrlToConvert = listItemNode.SelectSingleNode("deployment:Fields/deployment:Field[@FieldId='" + fieldId + "']", nsmgr);
                        if (fieldsUrlToConvert != null)
                        {
                            XmlAttribute valueAttribute = fieldsUrlToConvert.Attributes["Value"];
                            if (valueAttribute != null)
                            {
                                // UriKind.RelativeOrAbsolute accepts both kinds. A malformed value
                                // throws UriFormatException, which is logged and rethrown.
                                Uri hyperlink = new Uri(valueAttribute.Value, UriKind.RelativeOrAbsolute);
                                if (!hyperlink.IsAbsoluteUri)
                                {
                                    // Relative values are resolved against the source site URL
                                    // using standard URI rules. If that URL has no trailing slash,
                                    // its last segment is replaced rather than kept. Absolute
                                    // values are left unchanged.
                                    Uri url = new Uri(new Uri(_sourceSite), hyperlink);
                                    valueAttribute.Value = url.ToString();
                                }
                            }
                        }
                    }
                }
                // Versions carry their own field values, so each version ListItem is processed in
                // the same way.
                foreach (XmlNode version in listItemNode.SelectNodes("deployment:Versions/deployment:ListItem", nsmgr))
                {
                    SetHyperlinkToAbsolute(version, nsmgr, allUrlFields);
                }
            }catch (Exception ex)
            {
                eventLog.LogError(SourceTypes.K2SPFunctions, "SetHyperlinkToAbsolute: " + ex.ToString());
                throw;
            }
        }
        /// <summary>
        /// For each registered item, it finds the SPListItem whose FileUrl equals the item's
        /// RelativeUrl without its leading slash, and replaces its DocId with a new GUID. Only the
        /// first match is changed, and items with no DocId attribute are left as they are.
        /// </summary>
        private void SetDocId(XmlDocument xmlDocument)
        {
            XmlNamespaceManager namespaceManager = new XmlNamespaceManager(xmlDocument.NameTable);
            namespaceManager.AddNamespace("deployment", "urn:deployment-manifest-schema");
            foreach (ItemExportImportProperties properties in _itemProperties.Values)
            {
                string url = properties.RelativeUrl; if (url.StartsWith("/")) { url = url.Substring(1); }
                XmlNode listItem = GetListItemNode(url, xmlDocument, namespaceManager);
                if (listItem != null) { XmlAttribute attrib = listItem.Attributes["DocId"]; if (attrib != null) { attrib.Value = Guid.NewGuid().ToString(); } } 
            }
        }

        private XmlNode GetListItemNode(string fileUrl, XmlDocument manifestDom, XmlNamespaceManager nsmgr)
        {
            // The URL is placed inside double quotes in the predicate, and the object type is
            // fixed to SPListItem.
            string xpath = string.Format(CultureInfo.InvariantCulture, "//deployment:SPObjects/deployment:SPObject[@ObjectType='{0}']/deployment:ListItem[@FileUrl=\"{1}\"]", "SPListItem", fileUrl);
            return manifestDom.SelectSingleNode(xpath, nsmgr);
        }

        /// <summary>
        /// Runs only on a move. Files get their _dlc_DocIdPersistId property set to 1, and list
        /// items get the field of that name set to true.
        /// </summary>
        private void SetDocIdPersist(XmlDocument xmlDocument)
        {
            try{
                XmlNamespaceManager namespaceManager = new XmlNamespaceManager(xmlDocument.NameTable);
                namespaceManager.AddNamespace("deployment", "urn:deployment-manifest-schema");
                XmlNodeList fileNodes = xmlDocument.SelectNodes("//deployment:SPObjects/deployment:SPObject[@ObjectType='SPFile']/deployment:File", namespaceManager);
                if (fileNodes != null) { foreach (XmlNode file in fileNodes) { SetDocIdPersistProperties(file, namespaceManager); } }

                XmlNodeList listItemNodes = xmlDocument.SelectNodes("//deployment:SPObjects/deployment:SPObject[@ObjectType='SPListItem']/deployment:ListItem", namespaceManager);
                if (listItemNodes != null) { foreach (XmlNode listItem in listItemNodes) { SetDocIdPersistListItemFields(listItem, namespaceManager); } } 
            }catch (Exception ex)
            {
                eventLog.LogError(SourceTypes.K2SPFunctions, "SetDocIdPersist: " + ex.ToString());
                throw;
            }
        }



        /// <summary>This method is used to set the DocID to Persist
        /// </summary>
        /// <param name="propertyContianingNode">The node to examine</param>
        /// <param name="nsmgr">namespacemanager which is used in the xmldoc</param>
        private void SetDocIdPersistProperties(XmlNode propertyContianingNode, XmlNamespaceManager nsmgr)
        {
            try{
                // A Value attribute is changed only if it already exists; unlike list item fields,
                // a missing one is not added.
                XmlNode propertyNode = propertyContianingNode.SelectSingleNode("deployment:Properties", nsmgr);
                if (propertyNode != null)
                {
                    XmlNode prop = propertyNode.SelectSingleNode("deployment:Property[@Name='_dlc_DocIdPersistId']", nsmgr);
                    if (prop != null)
                    {
                        if (prop.Attributes["Value"] != null) { prop.Attributes["Value"].Value = "1"; }
                    }
                }


                // File versions sit under Versions as File elements and are handled recursively.
                foreach (XmlNode version in propertyContianingNode.SelectNodes("deployment:Versions/deployment:File", nsmgr))
                {
                    SetDocIdPersistProperties(version, nsmgr);
                }
            }catch (Exception ex)
            {
                eventLog.LogError(SourceTypes.K2SPFunctions, "SetDocIdPersistProperties: " + ex.ToString());
                throw;
            }
        }

        private void SetDocIdPersistListItemFields(XmlNode listItemNode, XmlNamespaceManager nsmgr)
        {
            try
            {
                // The Value attribute is created when absent, so the field ends up true either
                // way.
                if (listItemNode.SelectSingleNode("deployment:Fields", nsmgr) != null)
                {
                    XmlNode prop = listItemNode.SelectSingleNode("deployment:Fields/deployment:Field[@Name='_dlc_DocIdPersistId']", nsmgr);
                    if (prop != null)
                    {
                        XmlAttribute valueAttribute = prop.Attributes["Value"];
                        if (valueAttribute != null)
                        {
                            prop.Attributes["Value"].Value = "true";
                        }
                        else
                        {
                            valueAttribute = prop.OwnerDocument.CreateAttribute("Value");
                            valueAttribute.Value = "true";
                            prop.Attributes.Append(valueAttribute);
                        }
                    }
                }


                // List item versions sit under Versions as ListItem elements and get the same
                // flag.
                foreach (XmlNode version in listItemNode.SelectNodes("deployment:Versions/deployment:ListItem", nsmgr))
                {
                    SetDocIdPersistListItemFields(version, nsmgr);
                }
            }
            catch (Exception ex)
            {
                eventLog.LogError(SourceTypes.K2SPFunctions, "SetDocIdPersistListItemFields: " + ex.ToString());
                throw;
            }
        }
        /// <summary>
        /// This method goes through the xml of the Export to get the user and groups.
        /// But it also gets all the fieldIds with Type="Url" and removes unwanted nodes.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void DeploymentEventExportCompleted(object sender, SPDeploymentEventArgs e)
        {
            // Rewrites each manifest in place. It drops content type data, classifies field IDs
            // against the source site, makes URL values absolute, removes Links, and gathers
            // referenced user and group IDs. It then prunes UserGroup.xml. Any failure is logged
            // with the temp path and rethrown, which makes the export run throw.
            try
            {
                StringCollection XmlFiles = GetManifestPaths(e.TempDirectoryPath);
                // A single set shared by all manifests, so a user referenced in any file is kept
                // in UserGroup.xml.
                HashSet<string> userIds = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
                foreach (string manifestPath in XmlFiles)
                {
                    XmlDocument manifestDom = null;
                    StringCollection allUrlFields = null;
                    StringCollection allUserIdFields = null;
                    try
                    {
                        manifestDom = new XmlDocument();
                        manifestDom.Load(manifestPath);
                        RemoveContentTypeID(manifestDom);
                        RemoveContentTypes(manifestDom);

                        Dictionary<string, StringCollection> allFieldIdsPerList = GetAllFieldIdsPerList(manifestDom);
                        // The source site and its root web are opened once per manifest, only to
                        // look up field types, and disposed before the XML is edited further.
                        using (SPSite sourceSite = new SPSite(_sourceSite))
                        {
                            using (SPWeb sourceWeb = sourceSite.OpenWeb())
                            {
                                allUrlFields = GetAllUrlFields(allFieldIdsPerList, sourceSite, sourceWeb);
                                allUserIdFields = GetAllUserFields(allFieldIdsPerList, sourceSite, sourceWeb);
                            }
                        }

                        // Must come before RemoveLinkElements and uses the URL-typed field IDs
                        // found just above.
                        UpdateFieldHyperlinkToAbsolute(manifestDom, allUrlFields);

                        RemoveLinkElements(manifestDom);
                        GetAllUserIds(manifestDom, allUserIdFields, userIds);
                        manifestDom.Save(manifestPath);
                    } catch(Exception ex)
                    {
                        eventLog.LogError(SourceTypes.K2SPFunctions, "ImportEventStarted Loop manifestPath: " + manifestPath + "xml:" + manifestDom.OuterXml + " " + ex.ToString());
                        throw;
                    }
                    
                }
                // BEGIN: Deal with the UserGroup.xml file.
                XmlDocument usergroupDom = new XmlDocument();
                // UserGroup.xml is expected in the export's temp directory; Load throws if it is
                // missing.
                usergroupDom.Load(e.TempDirectoryPath + "\\UserGroup.xml");
                // Group owners and members are added to the set before pruning, so users who
                // appear only through a referenced group survive RemoveUnusedUsers.
                GetGroupMemberIds(usergroupDom, userIds);
                RemoveUnusedUsers(usergroupDom, userIds);
                RemoveUnusedGroups(usergroupDom, userIds);
                usergroupDom.Save(e.TempDirectoryPath + "\\UserGroup.xml");
                // END: Deal with the UserGroup.xml file.
            }catch (Exception ex)
            {
                eventLog.LogError(SourceTypes.K2SPFunctions, "DeploymentEventExportCompleted: path: " + e.TempDirectoryPath + " " + ex.ToString());
                throw;
            }
        }

        /// <summary>
        /// This method gets a collection of fieldids of ony Type Url
        /// </summary>
        /// <param name="allFieldIdsPerList">A collection of fieldsIds per List</param>
        /// <returns></returns>
        private StringCollection GetAllUrlFields(Dictionary<string, StringCollection> allFieldIdsPerList, SPSite spSite, SPWeb sourceWeb)
        {
            StringCollection fieldIdWithUrlType = new StringCollection();
            try
            {
                foreach (KeyValuePair<string, StringCollection> listFields in allFieldIdsPerList)
                {
                    SPList sourceList = sourceWeb.Lists[new Guid(listFields.Key)];
                    foreach (string fieldID in listFields.Value)
                    {
                        if (sourceList.Fields[new Guid(fieldID)].Type == SPFieldType.URL) { fieldIdWithUrlType.Add(fieldID); }
                    }
                }
            } catch(Exception ex)
            {
                eventLog.LogError(SourceTypes.K2SPFunctions, "GetAllUrlFields: path: " + ex.ToString());
                throw;
            }
            return fieldIdWithUrlType;
        }



        /// <summary>This method is used to get al the user Ids.
        /// </summary>
        /// <param name="xmlDocument">The node to examine</param>
        /// <param name="nsmgr">A namespace manager to read the xml</param>
        /// <param name="allUserFields">A list of all fields with Type=User</param>
        /// <param name="userIds">The in/out parameter of users.</param>
        private void GetAllUserIds(XmlDocument xmlDocument, StringCollection allUserFields, HashSet<string> userIds)
        {
            // Collects IDs from every top-level File and ListItem element into the caller's set.
            try { 
                XmlNamespaceManager namespaceManager = new XmlNamespaceManager(xmlDocument.NameTable);
                namespaceManager.AddNamespace("deployment", "urn:deployment-manifest-schema"); 
                XmlNodeList fileNodes = xmlDocument.SelectNodes("//deployment:SPObjects/deployment:SPObject[@ObjectType='SPFile']/deployment:File", namespaceManager); 
                if (fileNodes != null) { foreach (XmlNode file in fileNodes) { AddListItemUserIds(file, namespaceManager, allUserFields, userIds); } } 
                 
                XmlNodeList listItemNodes = xmlDocument.SelectNodes("//deployment:SPObjects/deployment:SPObject[@ObjectType='SPListItem']/deployment:ListItem", namespaceManager); 
                if (listItemNodes != null) { foreach (XmlNode listItem in listItemNodes) { AddListItemUserIds(listItem, namespaceManager, allUserFields, userIds); } } 
            }catch (Exception ex)
            {
                eventLog.LogError(SourceTypes.K2SPFunctions, "GetAllUserIds: " + ex.ToString());
                throw;
            }
        }

        /// <summary>This method is used to get al the user Ids.
        /// </summary>
        /// <param name="listItemNode">The node to examine</param>
        /// <param name="nsmgr">A namespace manager to read the xml</param>
        /// 
        /// <param name="allUserIdFields">A list of all fields with Type=User</param>
        /// <param name="userIds">The in/out parameter of users.</param>
        private void AddListItemUserIds(XmlNode listItemNode, XmlNamespaceManager nsmgr, StringCollection allUserIdFields, HashSet<string> userIds)
        {
            // Author and ModifiedBy are read from the element's own attributes. User-typed field
            // values are read only when a Fields child exists. List item versions are walked
            // recursively.
            try{
                AddModifiedBy(listItemNode, userIds);
                AddAuthor(listItemNode, userIds);
                if (listItemNode.SelectSingleNode("deployment:Fields", nsmgr) != null)
                {
                    AddUserFieldUserIds(listItemNode, nsmgr, allUserIdFields, userIds);
                }
                foreach (XmlNode version in listItemNode.SelectNodes("deployment:Versions/deployment:ListItem", nsmgr))
                {
                    AddListItemUserIds(version, nsmgr, allUserIdFields, userIds);
                }
            }catch (Exception ex)
            {
                eventLog.LogError(SourceTypes.K2SPFunctions, "AddListItemUserIds: " + ex.ToString());
                throw;
            }
        }

        private void AddUserFieldUserIds(XmlNode listItemNode, XmlNamespaceManager nsmgr, StringCollection allUserIdFields, HashSet<string> userIds)
        {
            // Each ID in allUserIdFields is matched against FieldId, and the Value attribute is
            // parsed as user IDs.
            foreach (string fieldId in allUserIdFields)
            {
                XmlNode fieldsUrlToConvert = listItemNode.SelectSingleNode("deployment:Fields/deployment:Field[@FieldId='" + fieldId + "']", nsmgr);
                if (fieldsUrlToConvert != null)
                {
                    XmlAttribute valueAttribute = fieldsUrlToConvert.Attributes["Value"];
                    if (valueAttribute != null)
                    {
                        ParseAndAddIds(valueAttribute.Value, userIds);
                    }
                }
            }
        }

        private void AddModifiedBy(XmlNode listItemNode, HashSet<string> userIds)
        {
            AddUserIdsFromXmlNode(listItemNode, "ModifiedBy", userIds);
        }

        private void AddAuthor(XmlNode listItemNode, HashSet<string> userIds)
        {
            AddUserIdsFromXmlNode(listItemNode, "Author", userIds);
        }

        /// <summary>
        /// Used for the Author, ModifiedBy, Owner and UserId attributes. A missing attribute adds
        /// nothing.
        /// </summary>
        private void AddUserIdsFromXmlNode(XmlNode listItemNode, string attribName, HashSet<string> userIds)
        {
            try
            {
                XmlAttribute authorAttribute = listItemNode.Attributes[attribName];
                if (authorAttribute != null)
                {
                    this.ParseAndAddIds(authorAttribute.Value, userIds);
                }
            } catch(Exception ex)
            {
                eventLog.LogError(SourceTypes.K2SPFunctions, "AddUserIdsFromXmlNode: Attrib name: " + attribName + " " + ex.ToString());
                throw;
            }
        }

        /// <summary>
        /// Splits a value and adds every piece except the last. For example, "5;#A;#7;#B" splits
        /// into 5, A, 7 and B, adding 5, A and 7. "5;7;" splits into 5 and 7, adding only 5. "5" is
        /// added whole, and blank values add nothing. With ";#", a lone single-space piece is also
        /// skipped.
        /// </summary>
        private void ParseAndAddIds(String value, HashSet<string> ids)
        {
            try{
                if (value.Contains(";#"))
                {
                    String[] idArray = value.Split(new string[] { ";#" }, StringSplitOptions.RemoveEmptyEntries); 
                    ids.UnionWith(idArray.Take(idArray.Length -1).Where(x => x != " ")); 

                } 
                else if (value.Contains(";")) 
                { 
                    String[] idArray = value.Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries); 
                    ids.UnionWith(idArray.Take(idArray.Length - 1)); 
                } 
                else if (!string.IsNullOrEmpty(value.Trim())) 
                { 
                    ids.Add(value); 
                }
            }
            catch (Exception ex)
            {
                eventLog.LogError(SourceTypes.K2SPFunctions, "ParseAndAddIds: value: " + value + " " + ex.ToString());
                throw;
            }
        }

        /// <summary>
        /// Same walk as the URL variant, but it keeps field IDs whose type is User, in list order,
        /// with no cross-list duplicate check.
        /// </summary>
        private StringCollection GetAllUserFields(Dictionary<string, StringCollection> allFieldIdsPerList, SPSite sourceSite, SPWeb sourceWeb)
        {
            StringCollection fieldIdWithUserType = new StringCollection();
            try { 
                foreach (KeyValuePair<string, StringCollection> listFields in allFieldIdsPerList) 
                { 
                    SPList sourceList = sourceWeb.Lists[new Guid(listFields.Key)]; 
                    foreach (string fieldID in listFields.Value) 
                    { 
                        if (sourceList.Fields[new Guid(fieldID)].Type == SPFieldType.User) { fieldIdWithUserType.Add(fieldID); } 
                    } 
                }
            }catch (Exception ex)
            {
                eventLog.LogError(SourceTypes.K2SPFunctions, "GetAllUserFields: path: " + ex.ToString());
                throw;
            }
            return fieldIdWithUserType;
        }


        /// <summary>
        /// Uses the user-group map namespace. In one pass in document order, for each group whose
        /// Id is already in the set, it adds the group's Owner and each Member's UserId. A group
        /// whose ID is added only by an earlier group's members is expanded only if it appears
        /// later in the file.
        /// </summary>
        private void GetGroupMemberIds(XmlDocument xmlDocument, HashSet<string> userIds)
        {
            try{
                XmlNamespaceManager namespaceManager = new XmlNamespaceManager(xmlDocument.NameTable);
                namespaceManager.AddNamespace("deployment", "urn:deployment-usergroupmap-schema");

                XmlNodeList groupNodeList = xmlDocument.SelectNodes("//deployment:UserGroupMap/deployment:Groups/deployment:Group", namespaceManager);
                if (groupNodeList != null)
                {
                    foreach (XmlNode group in groupNodeList)
                    {
                        XmlAttribute idAttribute = group.Attributes["Id"];
                        if (idAttribute != null && userIds.Contains(idAttribute.Value)) { AddOwner(group, userIds); AddMemberId(group, namespaceManager, userIds); }
                }
                }
            }catch (Exception ex)
            {
                eventLog.LogError(SourceTypes.K2SPFunctions, "GetGroupMemberIds: " + ex.ToString());
                throw;
            }
        }

        private void AddOwner(XmlNode groupNode, HashSet<string> userIds)
        {
            AddUserIdsFromXmlNode(groupNode, "Owner", userIds);
        }

        private void AddMemberId(XmlNode groupNode, XmlNamespaceManager namespaceManager, HashSet<string> userIds)
        {
            try{
                XmlNodeList memberNodes = groupNode.SelectNodes("deployment:Member", namespaceManager);
                if (memberNodes != null)
                {
                    foreach (XmlNode member in memberNodes)
                    {
                        AddUserIdsFromXmlNode(member, "UserId", userIds);
                    }
                }
            }catch (Exception ex)
            {
                eventLog.LogError(SourceTypes.K2SPFunctions, "AddMemberId: " + ex.ToString());
                throw;
            }
        }

        /// <summary>
        /// Removes each Group element whose Id is not in the set. Groups without an Id attribute
        /// are kept. User and group IDs share the one set.
        /// </summary>
        private void RemoveUnusedGroups(XmlDocument xmlDocument, HashSet<string> usedUserIds)
        {
            try{
                XmlNamespaceManager namespaceManager = new XmlNamespaceManager(xmlDocument.NameTable);
                namespaceManager.AddNamespace("deployment", "urn:deployment-usergroupmap-schema");
                XmlNodeList groupNodeList = xmlDocument.SelectNodes("//deployment:UserGroupMap/deployment:Groups/deployment:Group", namespaceManager);
                if (groupNodeList != null)
                {
                    foreach (XmlNode group in groupNodeList)
                    {


                        XmlAttribute idAttribute = group.Attributes["Id"];
                        if (idAttribute != null && !usedUserIds.Contains(idAttribute.Value)) { group.ParentNode.RemoveChild(group); }
                    }
                }
            }catch (Exception ex)
            {
                eventLog.LogError(SourceTypes.K2SPFunctions, "RemoveUnusedGroups: " + ex.ToString());
                throw;
            }
        }

        /// <summary>
        /// Removes each User element whose Id is not in the set. Users without an Id attribute are
        /// kept.
        /// </summary>
        private void RemoveUnusedUsers(XmlDocument xmlDocument, HashSet<string> usedUserIds)
        {
            try{

                XmlNamespaceManager namespaceManager = new XmlNamespaceManager(xmlDocument.NameTable);
                namespaceManager.AddNamespace("deployment", "urn:deployment-usergroupmap-schema");
                XmlNodeList userNodeList = xmlDocument.SelectNodes("//deployment:UserGroupMap/deployment:Users/deployment:User", namespaceManager);
                if (userNodeList != null)
                {
                    foreach (XmlNode user in userNodeList)
                    {


                        XmlAttribute idAttribute = user.Attributes["Id"];
                        if (idAttribute != null && !usedUserIds.Contains(idAttribute.Value)) { user.ParentNode.RemoveChild(user); }
                    }
                }
            }catch (Exception ex)
            {
                eventLog.LogError(SourceTypes.K2SPFunctions, "RemoveUnusedUsers: " + ex.ToString());
                throw;
            }
        }

        /// <summary>
        /// Points each registered root object at its requested target parent. Unregistered objects
        /// keep the parent the import assigned. Failures are logged with the source URL and
        /// rethrown.
        /// </summary>
        private void ReparentImportObjects(SPImportObjectCollection importObjects)
        {
            foreach (SPImportObject importObj in importObjects)
            {
                try
                {
                    if (_itemProperties.ContainsKey(importObj.SourceUrl)) { importObj.TargetParentUrl = _itemProperties[importObj.SourceUrl].TargetParentUrl; }
                }
                catch (Exception ex)
                {
                    eventLog.LogError(SourceTypes.K2SPFunctions, "ReparentImportObjects: SourceUrl" + importObj.SourceUrl + ex.ToString());
                    throw;
                }
            }
        }

        private void ImportEventObjectImported(object sender, SPObjectImportedEventArgs e)
        {
            // Leading slashes are trimmed so ImportEventError's EndsWith test matches however the
            // error's URL begins.
            sourceUrls.Add(e.SourceUrl.TrimStart(char.Parse("/")));
            SPImport import = sender as SPImport;
            string targetUrl = e.TargetUrl;
            // The sender is the running SPImport, so its SiteUrl is the destination site.
            using (SPSite site = new SPSite(import.Settings.SiteUrl))
            {
                // requireExactUrl is false, so the web containing the target URL is opened.
                using (SPWeb web = site.OpenWeb(targetUrl, false))
                {
                    try
                    {
                        object importedItem = web.GetObject(targetUrl);
                        if (importedItem is SPListItem)
                        {
                            var importedListItem = importedItem as SPListItem;
                            // Keys must match e.SourceUrl exactly apart from case, or no event is
                            // raised for this object.
                            if (ObjectImported != null && _itemProperties.ContainsKey(e.SourceUrl))
                            {
                                ItemExportImportProperties extExpImpProps = _itemProperties[e.SourceUrl];
                                // The new item's ID is written into the stored properties object
                                // itself, so event subscribers receive the destination ID. Files
                                // are reported without setting an ID.
                                extExpImpProps.ID = importedListItem.ID;
                                ObjectImported(new ObjectImportedEventArgs(extExpImpProps));
                            }

                        }
                        else if (importedItem is SPFile)
                        {
                            if (ObjectImported != null && _itemProperties.ContainsKey(e.SourceUrl))
                            {
                                ItemExportImportProperties extExpImpProps = _itemProperties[e.SourceUrl];
                                ObjectImported(new ObjectImportedEventArgs(extExpImpProps));
                            }
                        }
                    }catch(Exception ex)
                    {
                        eventLog.LogError(SourceTypes.K2SPFunctions, "ImportEventObjectImported: SourceUrl: " + e.SourceUrl + "URL: " + targetUrl + " " + ex.ToString());
                        throw;
                    }
                }
                // Deletion happens per object, right after it is imported during the import run.
                // If a later object fails, sources already processed stay deleted.
                if (_move)
                {
                    using (SPSite sourceSite = new SPSite(_sourceSite))
                    {
                        using (SPWeb web = sourceSite.OpenWeb())
                        {
                            try
                            {
                                // The source object is resolved by its SourceUrl in the source
                                // site's root web.
                                object sourceItem = web.GetObject(e.SourceUrl);
                                if (sourceItem is SPListItem)
                                {
                                    var sourceListItem = sourceItem as SPListItem;
                                    // Pages that link to the source are rewritten to the new
                                    // location before the source is deleted.
                                    ReplaceLinks(sourceListItem.BackwardLinks, sourceSite, e.SourceUrl, e.TargetUrl);
                                    sourceListItem.Delete();
                                }
                                else if (sourceItem is SPFile)
                                {
                                    var sourceFile = sourceItem as SPFile;
                                    ReplaceLinks(sourceFile.BackwardLinks, sourceSite, e.SourceUrl, e.TargetUrl);
                                    sourceFile.Delete();
                                }
                            }catch(Exception ex)
                            {
                                eventLog.LogError(SourceTypes.K2SPFunctions, "ImportEventObjectImported: SourceUrl: " + e.SourceUrl + "Target: " + e.TargetUrl + " " + ex.ToString());
                                throw;
                            }
                        }
                    }
                }
            }
        }

        private void ReplaceLinks(SPLinkCollection links, SPSite site, string source, string target)
        {
            // Walks the links from last to first. For each one, it opens the web containing the
            // linking page and replaces source with target, whether the page is a file or a list
            // item.
            if (links == null) { return; }
            for (int i = links.Count - 1; i >= 0; i--)
            {
                var link = links[i];
                using (SPWeb web = site.OpenWeb(link.ServerRelativeUrl, false))
                {
                    var linkItem = web.GetObject(link.ServerRelativeUrl);
                    if (linkItem is SPFile) { (linkItem as SPFile).ReplaceLink(source, target); }
                    if (linkItem is SPListItem) { (linkItem as SPListItem).ReplaceLink(source, target); }
                }
            }
        }

        private StringCollection GetManifestPaths(string tempDirectory)
        {
            StringCollection xmlFilePaths = null;
            try
            {
                // An empty or null directory returns null rather than an empty collection.
                if (string.IsNullOrEmpty(tempDirectory)) { return null; }
                xmlFilePaths = new StringCollection();
                string systemDataPath = tempDirectory + "\\SystemData.Xml";
                XmlDocument systemDataDom = new XmlDocument();
                // SystemData.xml in the temp directory lists the manifest files, and each child of
                // ManifestFiles supplies a file name that is joined to the directory. A missing
                // file, element or Name attribute throws, and the error is logged and rethrown.
                systemDataDom.Load(systemDataPath);
                XmlNamespaceManager manager = new XmlNamespaceManager(systemDataDom.NameTable);
                manager.AddNamespace("systemdata", "urn:deployment-systemdata-schema");
                XmlNode manifestFilesNode = systemDataDom.SelectSingleNode("//systemdata:SystemData/systemdata:ManifestFiles", manager);
                foreach (XmlNode manifestNode in manifestFilesNode.ChildNodes)
                {
                    string name = manifestNode.Attributes["Name"].Value;
                    xmlFilePaths.Add(tempDirectory + "\\" + name);
                }
            }catch (Exception ex)
            {
                eventLog.LogError(SourceTypes.K2SPFunctions, "GetManifestPaths: " + ex.ToString());
                throw;
            }
            return xmlFilePaths;
        }
    }
}
