/*
 * Provides document-set operations over one SharePoint list, built on the inherited
 * DocumentFunctions query helpers. The content type given at construction becomes a ContentTypeId
 * filter when sets are listed. A single set is found by its FileLeafRef name within a folder path,
 * and update, delete and rename throw a resource-formatted error when that lookup returns null.
 * The private helpers create a folder-type item that carries the document set content type, and
 * they read the content type's schema XML for allowed content types, shared fields and default
 * documents. They also copy default documents from the list's forms folder into a set, and each
 * step relies on the Context's ClientContext for its server round trips.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.SharePoint.Client;
using System.IO;
using SP = Microsoft.SharePoint.Client;
using System.Xml.Linq;
using System.Xml;

namespace SourceCode.SharePoint.Client
{
    /// <summary>
    /// Document set utility class that contains helper methods
    /// </summary>
    /// <seealso cref="SourceCode.SharePoint.Client.DocumentFunctions" />
    public partial class DocumentSetFunctions : DocumentFunctions
    {

        #region [ fields]

        /// <summary>
        /// The document set content type passed to the constructor; GetDocumentSets filters on its
        /// Id, so items of any other content type are not returned.
        /// </summary>
        ContentType  _docSetContentType;
        #endregion

        #region [constructors]

        /// <summary>
        /// Initializes a new instance of the <see cref="DocumentSetFunctions"/> class.
        /// </summary>
        /// <param name="context">The context.</param>
        /// <param name="list">The list.</param>
        /// <param name="contentType">The document set content type.</param>
        public DocumentSetFunctions(Context context,Microsoft.SharePoint.Client.List list, ContentType contentType)
            :base(context,list)
        {
            _docSetContentType = contentType;
        }



        #endregion

        #region [ methods]

        /// <summary>
        /// Gets the document sets.
        /// </summary>
        /// <param name="folderPath">The folder path.</param>
        /// <param name="searchFields">The search fields.</param>
        /// <param name="rowLimit">The row limit.</param>
        /// <param name="recursiveAll">if set to <c>true</c> [recursive all].</param>
        /// <returns></returns>
        
        public Microsoft.SharePoint.Client.ListItem[] GetDocumentSets(string folderPath, RuntimeField[] searchFields, uint rowLimit, bool recursiveAll)
        {
            //add contenttypeid
            var f = new List<RuntimeField>(searchFields);
            // The caller's fields are copied into a new list, so adding the ContentTypeId filter
            // leaves the passed array unchanged; the filter value is the full id string of the
            // document set content type.
            f.Add(new RuntimeField("Content Type", "ContentTypeId", "ContentTypeId", false, false,_docSetContentType.Id.ToString(), ""));
            // Document sets are stored as folders, so the query asks the inherited getListItems
            // for FileSystemObjectType.Folder items only.
            return getListItems(f.ToArray(), folderPath, false, rowLimit, FileSystemObjectType.Folder, recursiveAll);

        }


        /// <summary>
        /// Gets the document set.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <param name="folderPath">The folder path.</param>
        /// <returns></returns>
        public Microsoft.SharePoint.Client.ListItem GetDocumentSet(string name, string folderPath)
        {
            // The set is matched only by its leaf name (FileLeafRef), not by Title; callers in
            // this class treat a null result as not found.
            RuntimeField[] inputFields = new RuntimeField[] { new RuntimeField("Document", "FileLeafRef", "File", false, false, name, "") };
            return getListItem(inputFields, folderPath);
        }

        /// <summary>
        /// Gets the document set documents.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <param name="recursiveAll">if set to <c>true</c> [recursive all].</param>
        /// <returns></returns>
        public FileInfoStruct[] GetDocumentSetDocuments(string name, bool recursiveAll)
        {
            // UrlFunctions turns the set name into a relative URL, which is used as the folder to
            // read documents from, and 100 is passed as GetDocuments' second argument.
            return GetDocuments(UrlFunctions.GetFormattedRelativeUrl(name, true, false), 100, recursiveAll);
        }


        /// <summary>
        /// Creates the document set.
        /// </summary>
        /// <param name="folderPath">The folder path.</param>
        /// <param name="inputFields">The input fields.</param>
        /// <returns></returns>
        public Microsoft.SharePoint.Client.ListItem CreateDocumentSet(string folderPath, RuntimeField[] inputFields)
        {
            // The set name comes from the LinkFilename field; First throws
            // InvalidOperationException when no such field is present, and ToString throws when
            // its Value is null.
            var docSetName = inputFields.First(f => f.InternalName.Equals("LinkFilename")).Value.ToString();
            // LinkFilename is removed, so the remaining fields are written as ordinary column
            // values rather than as the name.
            var otherFields = inputFields.Where(inputField => inputField.InternalName != "LinkFilename");
            var item = addDocSet(docSetName, folderPath, otherFields.ToArray());
            // The returned item is loaded again by the id of the item that addDocSet created.
            return getListItem(item.Id);
        }

        public Microsoft.SharePoint.Client.ListItem UpdateDocumentSet(string name, string folderPath,RuntimeField[] inputFields)
        {
            var item = GetDocumentSet(name, folderPath);
            if(item == null)
            {
                throw new Exception(string.Format(Resources.error_DocSetNotFound, name));
            }
            // LinkFilename is dropped here too, so this method never renames the set; renaming
            // goes through RenameDocumentSet.
            var otherFields = inputFields.Where(inputField => inputField.InternalName != "LinkFilename");
            var listFunctions = new ListItemFunctions(Context, List);
            var cFunctions = new ContentTypeFunctions(Context);
            // The content type is resolved from the list's own collection by the item's content
            // type id, so the update works against the list-scoped copy rather than the site
            // content type.
            var ct = cFunctions.GetContentTypeById(List, item.ContentType.Id.ToString());
            listFunctions.UpdateListItem(item.Id, ct, otherFields.ToArray());
            return item;
        }


        /// <summary>
        /// Deletes the document set.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <param name="folderPath">The folder path.</param>
        /// <exception cref="System.Exception"></exception>
        public void DeleteDocumentSet(string name, string folderPath)
        {
            var item = GetDocumentSet(name, folderPath);
            if(item == null)
            {
                throw new Exception(string.Format(Resources.error_DocSetNotFound, name));
            }
            // DeleteObject only queues the delete on the client context; the ExecuteQuery call
            // sends it to the server.
            item.DeleteObject();
            Context.ClientContext.ExecuteQuery();
        }

        /// <summary>
        /// Renames the document set.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <param name="folderPath">The folder path.</param>
        /// <param name="newName">The new name.</param>
        /// <returns></returns>
        /// <exception cref="System.Exception"></exception>
        public Microsoft.SharePoint.Client.ListItem RenameDocumentSet(string name, string folderPath, string newName)
        {
            var item = GetDocumentSet(name, folderPath);
            if (item == null)
            {
                throw new Exception(string.Format(Resources.error_DocSetNotFound, name));
            }
            // Renaming writes the FileLeafRef field; the set is then looked up again under newName
            // in the same folder, so the returned item carries the new name.
            item["FileLeafRef"] = newName;
            item.Update();
            Context.ClientContext.ExecuteQuery();
            return GetDocumentSet(newName, folderPath);
        }

        /// <summary>
        /// Copies the document set.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <param name="folderPath">The folder path.</param>
        /// <param name="destinationUrl">The destination URL.</param>
        /// <param name="destinationListTitle">The destination list title.</param>
        /// <param name="destinationFolderPath">The destination folder path.</param>
        /// <returns></returns>
        public Microsoft.SharePoint.Client.ListItem CopyDocumentSet(string name, string folderPath, string destinationUrl, string destinationListTitle, string destinationFolderPath)
        {
            return null;
        }
        /// <summary>
        /// Moves the document set.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <param name="folderPath">The folder path.</param>
        /// <param name="destinationUrl">The destination URL.</param>
        /// <param name="destinationListTitle">The destination list title.</param>
        /// <param name="destinationFolderPath">The destination folder path.</param>
        /// <returns></returns>
        public Microsoft.SharePoint.Client.ListItem MoveDocumentSet(string name, string folderPath, string destinationUrl, string destinationListTitle, string destinationFolderPath)
        {
            return null;
        }
        #endregion

        #region [ private methods]
        /// <summary>
        /// Creates the set as a folder-type list item: LeafName receives the relative URL,
        /// ContentTypeId switches the folder to the given document set content type, and Title
        /// receives the plain set name.
        /// </summary>
        private ListItem createDocSetItem(string newDocSetName, RuntimeField[] fields, ContentType targetDocumentSetContentType, string targetDocSetRelativeUrl)
        {
            
            
            var itemCreateInfo = new ListItemCreationInformation();

            itemCreateInfo.UnderlyingObjectType = FileSystemObjectType.Folder;
            itemCreateInfo.LeafName = targetDocSetRelativeUrl;
            var newItem = List.AddItem(itemCreateInfo);            
            newItem["ContentTypeId"] = targetDocumentSetContentType.Id.ToString();
            newItem["Title"] = newDocSetName;

            // User and UserMulti fields go through dedicated helpers; every other field is
            // assigned its raw Value by internal name.
            foreach (var field in fields)
            {
                if (field.TypeAsString == "User")
                {
                    assignUserFieldType(newItem, field);
                }
                else if (field.TypeAsString == "UserMulti")
                {
                    assignUserFieldTypeMulti(newItem, field);
                }
                else
                {
                    newItem[field.InternalName] = field.Value;
                }
            }

            // Update queues the write, and List is loaded in the same batch, so one ExecuteQuery
            // commits the item and refreshes the list.
            newItem.Update();
            Context.ClientContext.Load(List);
            Context.ClientContext.ExecuteQuery();
            return newItem;
        }
        
        
        /// <summary>
        /// Joins the folder path and the name with a slash, so folderPath "Projects" and name
        /// "Alpha" give "Projects/Alpha", while a null or empty path gives "Alpha"; slashes are not
        /// trimmed, so "Projects/" gives "Projects//Alpha".
        /// </summary>
        string getDocSetRelativeUrl(string newDocSetName, string folderPath)
        {
            string targetDocSetRelativeUrl = string.Empty;

            if (string.IsNullOrEmpty(folderPath))
            {
                targetDocSetRelativeUrl = newDocSetName;
            }
            else
            {
                targetDocSetRelativeUrl = folderPath + "/" + newDocSetName;
            }

            return targetDocSetRelativeUrl;
        }
        
        /// <summary>
        /// Collects the id attributes of AllowedContentType elements in the namespaced
        /// AllowedContentTypes section of the schema. Each id is then matched against the Parent id
        /// of every list content type, so the result holds list-level content types whose parent is
        /// allowed. Parent must already be loaded on each item, and when no ids are found an empty
        /// list is returned.
        /// </summary>
        private List<ContentTypeId> getAllowedContentTypes(string listSchemaXml, ContentTypeCollection listContentTypes) 
        {
            List<string> allowedContentTypeIDs = new List<string>();
            List<ContentTypeId> allowedContentTypes = new List<ContentTypeId>();
            XNamespace SFNS = "http://schemas.microsoft.com/office/documentsets/allowedcontenttypes";
            IEnumerable<string> distributionXML = (from e in XDocument.Parse(listSchemaXml).Descendants().Elements("XmlDocuments").Elements("XmlDocument").Elements(SFNS + "AllowedContentTypes").Elements("AllowedContentType").Attributes("id") select e.Value);
            if (distributionXML != null && distributionXML.Count() > 0)
                allowedContentTypeIDs = distributionXML.ToList();

            foreach (string strID in allowedContentTypeIDs)
            {
                foreach (ContentType spCtToCheck in listContentTypes)
                {
                    if (spCtToCheck.Parent.Id.ToString() == strID)
                        allowedContentTypes.Add(spCtToCheck.Id);
                }
            }
            return allowedContentTypes;
        }


        /// <summary>
        /// Loads the list's fields, root folder URL and title, then builds the forms folder URL for
        /// the content type. For each DefaultDocument element in the content type schema, it
        /// downloads the template from that folder, uploads it into the set folder, and stamps the
        /// template's content type and the shared field values on the new item. targetContentType
        /// must already have Name and SchemaXml loaded.
        /// </summary>
        void setDefaultDocuments(ContentType targetContentType, Folder targetDocSetFolder,string documentSetName, IEnumerable<KeyValuePair<string,string>> properties)
        {
            
            var files = new List<Microsoft.SharePoint.Client.File>();
            FieldCollection listFields = List.Fields;
            FileCollection targetDocSetFiles = null;                        
            string targetFileNameValue = string.Empty;
            string strMasterFormsUrl = string.Empty;
            
            Context.ClientContext.Load(listFields);
            Context.ClientContext.Load(List, l => l.RootFolder.ServerRelativeUrl, l => l.Title);
            Context.ClientContext.ExecuteQuery();
                        
            
            // For example, root folder "/sites/x/Shared Documents" and content type "Project Set"
            // give "/sites/x/Shared Documents/forms/Project Set".
            strMasterFormsUrl = List.RootFolder.ServerRelativeUrl + "/forms/" + targetContentType.Name;
            
            XDocument targetContentTypeXml = XDocument.Parse(targetContentType.SchemaXml);
            bool addDocSet = getAddDocumentSetNameValue(targetContentTypeXml);
            IEnumerable<XElement> defaultDocuments = getDefaultDocuments(targetContentTypeXml);
            Dictionary<string, string> sharedFields = getSharedFields(targetContentTypeXml,properties);

            targetDocSetFiles = targetDocSetFolder.Files;           
            Context.ClientContext.Load(targetDocSetFiles);
            Context.ClientContext.ExecuteQuery();
            
            FileFunctions fileFunctions = new FileFunctions(Context, List);
            
            foreach (XElement defaultDocument in defaultDocuments)
            {
                if (addDocSet)
                {
                    // With AddSetName true, set "Alpha" and template "Plan.docx" give the file
                    // name "Alpha - Plan.docx"; otherwise the template name is used unchanged.
                    targetFileNameValue = documentSetName + " - " + defaultDocument.Attribute("name").Value;
                }
                else
                {
                    targetFileNameValue = defaultDocument.Attribute("name").Value;
                }

                // The template is read from the forms folder under its original name, whatever the
                // name of the target file.
                using (FileInformation fileInfo = Microsoft.SharePoint.Client.File.OpenBinaryDirect(Context.ClientContext, (strMasterFormsUrl) + "/" + defaultDocument.Attribute("name").Value))
                {
                    // copyStream buffers the whole template in memory before the upload.
                    fileFunctions.uploadDocument(targetFileNameValue, targetDocSetFolder, copyStream(fileInfo.Stream), false);
                }

                // The uploaded file is found by its target name, with the set name passed as
                // GetDocumentItem's folder argument; each document costs one Update and one
                // ExecuteQuery.
                ListItem targetItem = GetDocumentItem(targetFileNameValue, documentSetName);
                targetItem["ContentTypeId"] = defaultDocument.Attribute("idContentType").Value;
                foreach (var sharedField in sharedFields.Where(f => f.Key != null))
                    targetItem[sharedField.Key] = sharedField.Value;

                targetItem.Update();
                Context.ClientContext.ExecuteQuery();
            }
        }


        /// <summary>
        /// For each SharedField id in the schema, loads the list field with that GUID, using one
        /// round trip per field. When a property key equals that field's Title, the field's
        /// InternalName is mapped to the first matching value. new Guid throws FormatException for
        /// a malformed id, and Add throws ArgumentException if two shared fields resolve to the
        /// same internal name.
        /// </summary>
        Dictionary<string, string> getSharedFields(XDocument schemaDocument, IEnumerable<KeyValuePair<string, string>> properties)
        {
            Field listSharedFieldfield = null;
            XNamespace SFNS = "http://schemas.microsoft.com/office/documentsets/sharedfields";
            Dictionary<string, string> distributionValues = new Dictionary<string, string>();

            IEnumerable<string> distributionXML = (from e in schemaDocument.Descendants().Elements("XmlDocuments").Elements("XmlDocument").Elements(SFNS + "SharedFields").Elements("SharedField").Attributes("id") select e.Value);
            if (distributionXML != null && distributionXML.Count() > 0)
            {
                foreach (string field in distributionXML)
                {
                    listSharedFieldfield = List.Fields.GetById(new Guid(field));
                    Context.ClientContext.Load(listSharedFieldfield);
                    Context.ClientContext.ExecuteQuery();

                    var searchProp = properties.Where(prop => prop.Key.Equals(listSharedFieldfield.Title));

                    if (listSharedFieldfield != null && searchProp.Count() > 0)
                        distributionValues.Add(listSharedFieldfield.InternalName, searchProp.First().Value);
                }
            }
            return distributionValues;
        }

        /// <summary>
        /// Reads the AddSetName attribute of the first DefaultDocuments element; a missing or
        /// non-boolean value yields false because TryParse sets false when it fails, while "True"
        /// and "true" both parse.
        /// </summary>
        bool getAddDocumentSetNameValue(XDocument schemaDocument)
        {
            bool addDocSetSetting = false;
            XNamespace SFNS = "http://schemas.microsoft.com/office/documentsets/defaultdocuments";
            bool.TryParse(( 
                from e in schemaDocument.Descendants().Elements("XmlDocuments").Elements("XmlDocument").Elements(SFNS + "DefaultDocuments").Attributes("AddSetName")
                select e.Value).FirstOrDefault()
                ,out addDocSetSetting);

            return addDocSetSetting;
        }

        /// <summary>
        /// Returns a lazily evaluated query over DefaultDocument elements, which is evaluated again
        /// each time it is enumerated.
        /// </summary>
        IEnumerable<XElement> getDefaultDocuments(XDocument schemaDocument)
        {
            XNamespace SFNS = "http://schemas.microsoft.com/office/documentsets/defaultdocuments";
            return (from e in schemaDocument.Descendants().Elements("XmlDocuments").Elements("XmlDocument").Elements(SFNS + "DefaultDocuments").Elements("DefaultDocument")
                    
                    select e);
        }
                
        /// <summary>
        /// Reads 32 KB chunks until Read returns 0 and writes only the bytes actually read, so
        /// short reads are handled; the source stream is not disposed here.
        /// </summary>
        byte[] copyStream(Stream source)
        {
            using (var memoryStream = new MemoryStream())
            {
                var bytes = new byte[32768];
                int num = -1;
                do
                {
                    num = source.Read(bytes, 0, bytes.Length);
                    if (num > 0)
                        memoryStream.Write(bytes, 0, num);
                } while (num != 0);
                return memoryStream.ToArray();
            }
        }

        /// <summary>
        /// Calls the Lists web service's UpdateListItems with a one-method batch that writes the
        /// current UTC time into the docset_LastRefresh MetaInfo property of the item with the
        /// given id.
        /// </summary>
        void updateFolder(string id)
        {
            string batch = string.Empty;
            SourceCode.SharePoint.Client.ListsService.Lists lists = new SourceCode.SharePoint.Client.ListsService.Lists();
            ServiceFunctions.CreateWSClient(lists,Context, Resources.ListsWebService);
            batch = @"<Batch OnError='Continue'>" +
            @"<Method ID='1' Cmd='Update'>" +
            @"<Field Name='ID'>{0}</Field>" +
            @"<Field Name='MetaInfo' Property='docset_LastRefresh'>{1}</Field>" +
            @"</Method></Batch>";

            // DateTime.ToString without a format uses the current culture, so the stored text
            // depends on the thread's culture settings.
            var dateString = System.DateTime.UtcNow.ToString();
            // SecurityElement.Escape encodes XML special characters, so an id or date containing
            // them cannot alter the batch markup before LoadXml parses it.
            batch = string.Format(batch, System.Security.SecurityElement.Escape(id), System.Security.SecurityElement.Escape(dateString));
            System.Xml.XmlDocument xdoc = new System.Xml.XmlDocument();
            xdoc.LoadXml(batch);
            System.Xml.XmlNode batchNode = xdoc.SelectSingleNode("//Batch");
            string ndResult = lists.UpdateListItems(List.Title, batchNode).InnerXml;
        }

        #endregion

    }

}
