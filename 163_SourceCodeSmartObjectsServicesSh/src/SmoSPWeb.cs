/*
 * Builds the SmartObject service definitions for one SharePoint site from its lists and libraries.
 * The first constructor reads the site and prepares the taxonomy object plus the list item,
 * document and document set collections in one pass. CreateServiceObjects then adds one service
 * folder per kind and registers each prepared object both in the service and in its folder. The
 * second constructor fills only the single collection named by a given service object's Type.
 * Errors while creating an individual service object are added to the service package's messages,
 * and the remaining objects are still processed.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Linq;
using SourceCode.SmartObjects.Services.ServiceSDK.Objects;
using SourceCode.SmartObjects.Services.ServiceSDK.Types;
using SourceCode.SmartObjects.Services.SharePoint.Common;
using SourceCode.SharePoint.Client;
using Microsoft.SharePoint.Client;

namespace SourceCode.SmartObjects.Services.SharePoint.Content
{
    public class SmoSPWeb
    {
        #region Members
        private ContentService _contentService = null;
        private Context _context = null;
        private WebFunctions _webFunctions = null;

        /// <summary>
        /// Filled by the initialize methods. Each holds one entry per list, plus one per content
        /// type when a list has more than one usable content type.
        /// </summary>
        private List<SmoSPListItem> _smoSPListItems = null;
        private List<SmoSPDocument> _smoSPDocuments = null;
        private List<SmoSPDocumentSet> _smoSPDocumentSets = null;
        private SmoSPTaxonomy _smoSPTaxonomy = null;
        #endregion

        #region Properties
        public ContentService ContentService { get { return _contentService; } internal set { _contentService = value; } }
        public string Title { get; set; }
        public Guid Id { get; set; }
        public string Url { get; set; }
        public List<SmoSPListItem> ListItems { get { return _smoSPListItems; } }
        public List<SmoSPDocument> Documents { get { return _smoSPDocuments; } }
        #endregion

        #region Constructors
        /// <summary>
        /// Reads the site values first and then builds every definition, so CreateServiceObjects
        /// can be called right after construction.
        /// </summary>
        public SmoSPWeb(ContentService broker, Context context)
        {
            _contentService = broker;
            _context = context;
            _webFunctions = new WebFunctions(context);

            this.initializeWeb();
            this.initializeObjects();
        }

        /// <summary>
        /// Reads the object's type from the ServiceProperties key Type and the list title from the
        /// object's Name. The taxonomy object and the collections of other kinds are not created
        /// here and stay null.
        /// </summary>
        public SmoSPWeb(ContentService broker, Context context, ServiceObject svcObject)
        {
            _contentService = broker;
            _context = context;
            _webFunctions = new WebFunctions(context);

            this.initializeWeb();
            this.initializeObject(svcObject.MetaData.ServiceProperties["Type"].ToString(), svcObject.Name);            
        }
        #endregion

        #region Public
        /// <summary>
        /// Each step adds its folder to the service in this fixed order. A failure while creating
        /// or adding one object is logged and does not stop the step.
        /// </summary>
        public void CreateServiceObjects()
        {
            this.createTaxonomyServiceObject();
            this.createContentTypeServiceObject();
            this.createDocumentsServiceObjects();
            this.createListItemsServiceObjects();
            this.createDocumentSetsServiceObjects();
        }
        #endregion        

        #region Private
        /// <summary>
        /// Adds the object to the service before adding it to the folder. If the service add
        /// throws, the folder is left untouched, and the logged message includes the object's name.
        /// </summary>
        private void createServiceObject(ServiceFolder sfDefinitions, ServiceObject svcObj)
        {
            try
            {
                this.ContentService.Service.ServiceObjects.Add(svcObj);
                sfDefinitions.Add(svcObj);
            }
            catch (Exception ex)
            {
                StringBuilder sb = new StringBuilder();
                sb.Append("Error occurred trying to create the service object (" + svcObj.Name + ").");
                sb.Append(Environment.NewLine);
                sb.Append("Exception Details: ");
                sb.Append(Environment.NewLine);
                sb.Append(ex.Message);
                this.ContentService.ServicePackage.ServiceMessages.Add(sb.ToString(), MessageSeverity.Error);
            }
        }

        private void createTaxonomyServiceObject()
        {
            try
            {
                // When TermStoreId is empty, neither the Taxonomy folder nor its object is
                // created.
                if (this.ContentService.Settings.TermStoreId.Equals(Guid.Empty))
                    return;

                ServiceFolder sfContentTypes = new ServiceFolder("Taxonomy", new MetaData(Resources.label_Taxonomy, ""));
                this.ContentService.Service.ServiceFolders.Add(sfContentTypes);

                // _smoSPTaxonomy is set only by initializeObjects, so this path depends on the
                // first constructor.
                this.createServiceObject(sfContentTypes, this._smoSPTaxonomy.CreateServiceObject());
            }
            catch (Exception ex)
            {
                StringBuilder sb = new StringBuilder();
                sb.Append("Error occurred trying to create the service object (Managed Metadata).");
                sb.Append(Environment.NewLine);
                sb.Append("Exception Details: ");
                sb.Append(Environment.NewLine);
                sb.Append(ex.Message);
                this.ContentService.ServicePackage.ServiceMessages.Add(sb.ToString(), MessageSeverity.Error);
            }
        }

        private void createDocumentsServiceObjects()
        {
            ServiceFolder sfDocuments = new ServiceFolder("Documents", new MetaData(Resources.label_Documents, ""));
            ServiceObject soDocument = null;

            this.ContentService.Service.ServiceFolders.Add(sfDocuments);

            // The Documents folder is added even when there are no libraries. When one document
            // object fails, the loop moves on to the next, and the logged message carries the list
            // title.
            foreach (SmoSPDocument SObjSPDocument in this._smoSPDocuments)
            {
                try
                {
                    soDocument = SObjSPDocument.CreateServiceObject();
                    this.ContentService.Service.ServiceObjects.Add(soDocument);
                    sfDocuments.Add(soDocument);
                }
                catch (Exception ex)
                {
                    StringBuilder exBuilder = new StringBuilder();
                    exBuilder.Append(String.Format(Resources.error_ServiceObjCreationFailed, SObjSPDocument.List.Title));
                    exBuilder.Append(Environment.NewLine);
                    exBuilder.Append(Resources.label_ExceptionDetails);
                    exBuilder.Append(Environment.NewLine);
                    exBuilder.Append(ex.Message);
                    this.ContentService.ServicePackage.ServiceMessages.Add(exBuilder.ToString(), MessageSeverity.Error);
                }
            }
        }

        private void createContentTypeServiceObject()
        {

        }

        private void createListItemsServiceObjects()
        {
            ServiceFolder sfListItems = new ServiceFolder("ListItems", new MetaData(Resources.label_ListItems, ""));
            ServiceObject svcObj = null;

            this.ContentService.Service.ServiceFolders.Add(sfListItems);

            // Same per-item error handling as for documents: each failure is logged with its list
            // title and the loop continues.
            foreach (SmoSPListItem SObjSPListItem in _smoSPListItems)
            {
                try
                {
                    svcObj = SObjSPListItem.CreateServiceObject();
                    this.ContentService.Service.ServiceObjects.Add(svcObj);
                    sfListItems.Add(svcObj);
                }
                catch (Exception ex)
                {
                    StringBuilder exBuilder = new StringBuilder();
                    exBuilder.Append(String.Format(Resources.error_ServiceObjCreationFailed, SObjSPListItem.List.Title));
                    exBuilder.Append(Environment.NewLine);
                    exBuilder.Append(Resources.label_ExceptionDetails);
                    exBuilder.Append(Environment.NewLine);
                    exBuilder.Append(ex.Message);
                    this.ContentService.ServicePackage.ServiceMessages.Add(exBuilder.ToString(), MessageSeverity.Error);
                }
            }
        }

        private void createDocumentSetsServiceObjects()
        {
            ServiceFolder sfDocumentSets = new ServiceFolder("DocumentSets", new MetaData(Resources.label_DocumentSets, ""));
            ServiceObject svcObj = null;

            this.ContentService.Service.ServiceFolders.Add(sfDocumentSets);

            // The error text names both the library and the content type, because one library can
            // yield several document set objects.
            foreach (SmoSPDocumentSet SObjSPDocumentSet in _smoSPDocumentSets)
            {
                try
                {
                    svcObj = SObjSPDocumentSet.CreateServiceObject();
                    this.ContentService.Service.ServiceObjects.Add(svcObj);
                    sfDocumentSets.Add(svcObj);
                }
                catch (Exception ex)
                {
                    StringBuilder exBuilder = new StringBuilder();
                    exBuilder.Append(String.Format(Resources.error_ServiceObjCreationFailed, SObjSPDocumentSet.List.Title + " - " + SObjSPDocumentSet.ContentType.Name));
                    exBuilder.Append(Environment.NewLine);
                    exBuilder.Append(Resources.label_ExceptionDetails);
                    exBuilder.Append(Environment.NewLine);
                    exBuilder.Append(ex.Message);
                    this.ContentService.ServicePackage.ServiceMessages.Add(exBuilder.ToString(), MessageSeverity.Error);
                }   
            }
        }

        /// <summary>
        /// Url comes from the site collection, while Id and Title come from the current web. For a
        /// subsite, Url is therefore not the web's own address.
        /// </summary>
        private void initializeWeb()
        {
            this.Url = this._context.ClientContext.Site.Url;
            this.Id = this._context.ClientContext.Web.Id;
            this.Title = this._context.ClientContext.Web.Title;
        }

        private void initializeObjects()
        {
            // Generic lists, issue lists and surveys all become list item objects. Document
            // libraries are fetched twice, once for documents and once for document sets.
            this._smoSPTaxonomy = new SmoSPTaxonomy(this.ContentService, this._context);

            ListFunctions listFunctions = new ListFunctions(this._context);
            List<Microsoft.SharePoint.Client.List> lists = new List<Microsoft.SharePoint.Client.List>();
            lists.AddRange(listFunctions.GetLists(true, Microsoft.SharePoint.Client.BaseType.GenericList));
            lists.AddRange(listFunctions.GetLists(true, Microsoft.SharePoint.Client.BaseType.Issue));
            lists.AddRange(listFunctions.GetLists(true, Microsoft.SharePoint.Client.BaseType.Survey));

            this.initializeSmoSPListItems(lists.ToArray());
            this.initializeSmoSPDocuments(listFunctions.GetLists(true, BaseType.DocumentLibrary));
            this.initializeSmoSPDocumentSets(listFunctions.GetLists(true, BaseType.DocumentLibrary));
        }

        /// <summary>
        /// Creates one base object per list. When a list has more than one valid content type, it
        /// also creates one object per such type; for example, content types Item, Task and Folder
        /// yield the base object plus Item and Task. The user catalog list at /_catalogs/users is
        /// skipped in the loop and added once at the end with its own method type array.
        /// </summary>
        private void initializeSmoSPListItems(Microsoft.SharePoint.Client.List[] lists)
        {
            List<Microsoft.SharePoint.Client.List> filteredLists = lists.ToList<Microsoft.SharePoint.Client.List>();
            Microsoft.SharePoint.Client.List userListingList = null;

            // Hidden lists are dropped unless the settings include them.
            if (!this.ContentService.Settings.IncludeHiddenLists)
                filteredLists = lists.Where(l => l.Hidden.Equals(false)).ToList<Microsoft.SharePoint.Client.List>();

            this._smoSPListItems = new List<SmoSPListItem>(filteredLists.Count);            
            foreach (Microsoft.SharePoint.Client.List list in filteredLists)
            {
                // The comparison ignores case.
                if (list.RootFolder.ServerRelativeUrl.Equals("/_catalogs/users", StringComparison.InvariantCultureIgnoreCase))
                    continue;

                SmoSPListItem smoSPListItem = new SmoSPListItem(this.ContentService, this._context, list);
                smoSPListItem.CreateDefinition(new MethodTypes[0]);
                _smoSPListItems.Add(smoSPListItem);

                // These checks only decide whether content types are examined. If
                // getValidContentTypes returns one type or none, the list keeps just its base
                // object.
                if (list.AllowContentTypes && list.ContentTypesEnabled && list.ContentTypes.Count > 1)
                {
                    List<ContentType> validContentTypes = this.getValidContentTypes(list);
                    if (validContentTypes.Count > 1)
                    {
                        foreach (ContentType ct in validContentTypes)
                        {
                            smoSPListItem = new SmoSPListItem(this.ContentService, this._context, list, ct);
                            smoSPListItem.CreateDefinition(new MethodTypes[0]);
                            _smoSPListItems.Add(smoSPListItem);
                        }
                    }
                }
            }

            // Searches the unfiltered array, so the user catalog is added even when it is hidden
            // and hidden lists are excluded. Only the first match is used.
            var userListingLists = lists.Where(l => l.RootFolder.ServerRelativeUrl.Equals("/_catalogs/users"));
            if (userListingLists.Count() > 0)
                userListingList = userListingLists.First();

            if (userListingList != null)
            {
                SmoSPListItem smoSPListItem = new SmoSPListItem(this.ContentService, this._context, userListingList);
                // The user catalog gets this array of method types in CreateDefinition, while
                // every other list passes an empty array.
                smoSPListItem.CreateDefinition(new MethodTypes[] { MethodTypes.Attachments, MethodTypes.CopyMove, MethodTypes.Create, MethodTypes.Delete,
                                                   MethodTypes.Execute, MethodTypes.Moderation, MethodTypes.Update, MethodTypes.Versioning });
                _smoSPListItems.Add(smoSPListItem);
            }
        }

        /// <summary>
        /// Follows the same pattern as list items: one base object per library, plus one per valid
        /// content type when there are at least two.
        /// </summary>
        private void initializeSmoSPDocuments(Microsoft.SharePoint.Client.List[] libraries)
        {
            List<Microsoft.SharePoint.Client.List> filteredLists = libraries.ToList<Microsoft.SharePoint.Client.List>();

            if (!this.ContentService.Settings.IncludeHiddenLists)
                filteredLists = libraries.Where(l => l.Hidden.Equals(false)).ToList<Microsoft.SharePoint.Client.List>();

            this._smoSPDocuments = new List<SmoSPDocument>(libraries.Length);
            foreach (Microsoft.SharePoint.Client.List list in filteredLists)
            {
                SmoSPDocument smoSPDocument = new SmoSPDocument(this.ContentService, this._context, list);
                smoSPDocument.CreateDefinition(new MethodTypes[0]);
                this._smoSPDocuments.Add(smoSPDocument);

                if (list.AllowContentTypes && list.ContentTypesEnabled && list.ContentTypes.Count > 1)
                {
                    List<ContentType> validContentTypes = this.getValidContentTypes(list);
                    if (validContentTypes.Count > 1)
                    {
                        foreach (ContentType ct in validContentTypes)
                        {
                            smoSPDocument = new SmoSPDocument(this.ContentService, this._context, list, ct);
                            smoSPDocument.CreateDefinition(new MethodTypes[0]);
                            this._smoSPDocuments.Add(smoSPDocument);
                        }
                    }
                }              
            }
        }

        /// <summary>
        /// Unlike documents, no base object is made per library. Each content type whose Id begins
        /// with 0x0120D520 gives one document set object, so libraries without such types add
        /// nothing.
        /// </summary>
        private void initializeSmoSPDocumentSets(Microsoft.SharePoint.Client.List[] libraries)
        {
            List<Microsoft.SharePoint.Client.List> filteredLists = libraries.ToList<Microsoft.SharePoint.Client.List>();

            if (!this.ContentService.Settings.IncludeHiddenLists)
                filteredLists = libraries.Where(l => l.Hidden.Equals(false)).ToList<Microsoft.SharePoint.Client.List>();

            this._smoSPDocumentSets = new List<SmoSPDocumentSet>();
            foreach (Microsoft.SharePoint.Client.List list in filteredLists)
            {
                List<ContentType> documentSetContentTypes = this.getDocumentSetContentTypes(list);

                foreach (ContentType contentType in documentSetContentTypes)
                {                                        
                    SmoSPDocumentSet smoSPDocumentSet = new SmoSPDocumentSet(this.ContentService, this._context, list, contentType);
                    smoSPDocumentSet.CreateDefinition(new MethodTypes[0]);

                    this._smoSPDocumentSets.Add(smoSPDocumentSet);
                }
            }
        }

        /// <summary>
        /// Excludes the content type named exactly Folder and those whose Id begins with
        /// 0x0120D520. That is the same prefix getDocumentSetContentTypes selects, so those types
        /// appear only as document sets.
        /// </summary>
        private List<ContentType> getValidContentTypes(Microsoft.SharePoint.Client.List list)
        {
            List<ContentType> result = new List<ContentType>();
            foreach (ContentType ct in list.ContentTypes)
                if (!ct.Name.Equals("Folder") && !ct.Id.ToString().StartsWith("0x0120D520"))
                    result.Add(ct);

            return result;
        }

        private List<ContentType> getDocumentSetContentTypes(Microsoft.SharePoint.Client.List list)
        {
            List<ContentType> result = new List<ContentType>();
            foreach (ContentType ct in list.ContentTypes)
                if (ct.Id.ToString().StartsWith("0x0120D520"))
                    result.Add(ct);

            return result;
        }

        /// <summary>
        /// Builds only the base object for the list found by title, without the hidden-list filter
        /// or per-content-type objects. ListItem and Document each fill only their own collection,
        /// while ContentType or any other value leaves every collection null.
        /// </summary>
        private void initializeObject(string svcObjType, string svcObjName)
        {
            ListFunctions _listFunctions = null;
            switch (svcObjType)
            {
                case "ListItem":
                    SmoSPListItem smoSPListItem = null;
                    this._smoSPListItems = new List<SmoSPListItem>(1);
                    _listFunctions = new ListFunctions(this._context);
                    smoSPListItem = new SmoSPListItem(this.ContentService, this._context, _listFunctions.GetListByTitle(svcObjName));
                    smoSPListItem.CreateDefinition(new MethodTypes[0]);
                    this._smoSPListItems.Add(smoSPListItem);
                    break;
                case "Document":
                    SmoSPDocument smoSPDoc = null;
                    this._smoSPDocuments = new List<SmoSPDocument>(1);
                    _listFunctions = new ListFunctions(this._context);
                    smoSPDoc = new SmoSPDocument(this.ContentService, this._context, _listFunctions.GetListByTitle(svcObjName));
                    smoSPDoc.CreateDefinition(new MethodTypes[0]);
                    this._smoSPDocuments.Add(smoSPDoc);
                    break;
                case "ContentType":
                    break;
            }
        }
        #endregion        
    }
}
