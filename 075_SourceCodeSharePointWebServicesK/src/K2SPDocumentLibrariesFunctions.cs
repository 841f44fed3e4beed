using System;
using System.Collections;
using System.Collections.Generic;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Taxonomy;
using SourceCode.SharePoint.WebServices.K2SPObjects;
using SourceCode.SharePoint.Common;
using System.Xml;
using System.Text.RegularExpressions;
using System.Linq;

using FSGS = SourceCode.SharePoint.WebServices.K2SPFunctions.Resources.K2SPSharedResources;
using DSGS = SourceCode.SharePoint.WebServices.K2SPFunctions.Resources.K2SPDocumentLibrariesFunctionsResources;
using FSCT = SourceCode.SharePoint.WebServices.K2SPFunctions.Resources.K2SPContentTypesFunctionsResources;
using SourceCode.SharePoint.WebServices.K2SPFunctions.SharedClasses;
using Microsoft.Office.DocumentManagement.DocumentSets;

namespace SourceCode.SharePoint.WebServices.K2SPFunctions
{
    /// <summary>
    /// Document Library related functions
    /// </summary>
    public static class K2SPDocumentLibrariesFunctions
    {
        #region Document Library Settings

        /// <summary>
        /// Get Custom settings for a Document Library based on 
        /// SPDocumentLibrary > K2SPDocumentLibrary.
        /// </summary>
        /// <param name="spObject">SharePoint Site Object. Contains multiple SharePoint Classes</param>
        /// <param name="DocumentLibraryName">Document Library Title, Name or URL</param>
        /// <returns>Document Library Properties object called K2SPDocumentLibrary</returns>
        public static K2SPDocumentLibrary GetSettings(SPObject spObject, string DocumentLibraryName)
        {
            // Every public entry point checks its arguments before touching SharePoint, so a
            // missing argument fails with a named method in the message rather than a null
            // reference deep in the object model.
            if (spObject is null)
            {
                throw new ArgumentNullException(FSGS.errorSPObjectNull
                    .Replace("{0}", "K2SPDocumentLibrariesFunctions")
                    .Replace("{1}", "GetSettings"));
            }
            if (string.IsNullOrEmpty(DocumentLibraryName))
            {
                throw new ArgumentNullException(FSCT.errorDocumentTemplatePathNull
                    .Replace("{0}", "GetSettings"));
            }
            // The indexer looks the library up by title, name or URL. The "as" cast yields null
            // when the list is not a document library, so CreateObject may receive null.
            return K2SPDocumentLibrary.CreateObject(spObject.SPWeb.Lists[DocumentLibraryName] as SPDocumentLibrary);
        }

        /// <summary>
        /// Enable or disable Content Types in a Document Library setting.
        /// </summary>
        /// <param name="spObject">SharePoint Objects relating to a Web that can then be used to access Lists / Libraries.  Construct using K2SPSite or K2SPWeb</param>
        /// <param name="DocumentLibraryName">Document Library Title, Name or URL</param>
        /// <param name="ContentTypesEnabled">True to enable or False to disable</param>
        public static void SetContentTypesEnabled(SPObject spObject, string DocumentLibraryName, bool ContentTypesEnabled)
        {
            if (spObject is null)
            {
                throw new ArgumentNullException(FSGS.errorSPObjectNull
                    .Replace("{0}", "K2SPDocumentLibrariesFunctions")
                    .Replace("{1}", "SetContentTypesEnabled"));
            }
            if (string.IsNullOrEmpty(DocumentLibraryName))
            {
                throw new ArgumentNullException(FSCT.errorDocumentTemplatePathNull
                    .Replace("{0}", "SetContentTypesEnabled"));
            }
            // A list that is not a document library gives null here, so the setter on the next
            // line would throw.
            var list = spObject.SPWeb.Lists[DocumentLibraryName] as SPDocumentLibrary;
            list.ContentTypesEnabled = ContentTypesEnabled;
            // The property change is only persisted by Update.
            list.Update();
        }

        /// <summary>
        /// Browser Enable or disable Documents in a Document Library setting.
        /// </summary>
        /// <param name="spObject">SharePoint Objects relating to a Web that can then be used to access Lists / Libraries.  Construct using K2SPSite or K2SPWeb</param>
        /// <param name="DocumentLibraryName">Document Library Title, Name or URL</param>
        /// <param name="itemOpen">ItemOpen struct containing enumeration for Client and Browser, in a String</param>
        public static void SetBrowserEnabledDocuments(SPObject spObject, string DocumentLibraryName, ItemOpen itemOpen)
        {
            if (spObject is null)
            {
                throw new ArgumentNullException(FSGS.errorSPObjectNull
                    .Replace("{0}", "K2SPDocumentLibrariesFunctions")
                    .Replace("{1}", "SetBrowserEnabledDocuments"));
            }
            if (string.IsNullOrEmpty(DocumentLibraryName))
            {
                throw new ArgumentNullException(FSCT.errorDocumentTemplatePathNull
                    .Replace("{0}", "SetBrowserEnabledDocuments"));
            }
            // PreferClient is the fallback for any ItemOpen value other than the two handled
            // below.
            var openType = DefaultItemOpen.PreferClient;
            switch (itemOpen)
            {
                // BrowserClient maps to opening in the browser. Client maps to preferring the
                // desktop client.
                case ItemOpen.BrowserClient:
                    openType = DefaultItemOpen.Browser;
                    break;
                case ItemOpen.Client:
                    openType = DefaultItemOpen.PreferClient;
                    break;
            }
            var list = spObject.SPWeb.Lists[DocumentLibraryName] as SPDocumentLibrary;
            list.DefaultItemOpen = openType;
            list.Update();
        }

        /// <summary>
        /// Add a relative Content Type to a Document Library.
        /// </summary>
        /// <param name="spObject">SharePoint Objects relating to a Web that can then be used to access Lists / Libraries.  Construct using K2SPSite or K2SPWeb</param>
        /// <param name="DocumentLibraryName">Document Library Name</param>
        /// <param name="ContentTypeName">Name of the Content Type</param>
        public static void AddContentTypeFromWeb(SPObject spObject, string DocumentLibraryName, string ContentTypeName)
        {
            if (spObject is null)
            {
                throw new ArgumentNullException(FSGS.errorSPObjectNull
                    .Replace("{0}", "K2SPDocumentLibrariesFunctions")
                    .Replace("{1}", "AddContentTypeFromWeb"));
            }
            if (string.IsNullOrEmpty(DocumentLibraryName))
            {
                throw new ArgumentNullException(FSCT.errorDocumentTemplatePathNull
                    .Replace("{0}", "AddContentTypeFromWeb"));
            }
            if (string.IsNullOrEmpty(ContentTypeName))
            {
                throw new ArgumentNullException(FSGS.errorContentTypeNameNull
                    .Replace("{0}", "K2SPDocumentLibrariesFunctions")
                    .Replace("{1}", "AddContentTypeFromWeb"));
            }
            var web = spObject.SPWeb;
            // The content type is resolved from this web's collection, so it must be visible from
            // this web.
            var lib = web.Lists[DocumentLibraryName] as SPDocumentLibrary;
            var type = web.ContentTypes[ContentTypeName];
            // ContentTypes.Add persists on its own, which is why no Update call follows.
            lib.ContentTypes.Add(type);
        }

        /// <summary>
        /// Add a Content Type to a Document Library from SPSite root. 
        /// </summary>
        /// <param name="spObject">SharePoint Objects relating to a Web that can then be used to access Lists / Libraries.  Construct using K2SPSite or K2SPWeb</param>
        /// <param name="DocumentLibraryName">Document Library Name</param>
        /// <param name="ContentTypeName">Name of the Content Type</param>
        public static void AddContentTypeFromSite(SPObject spObject, string DocumentLibraryName, string ContentTypeName)
        {
            if (spObject is null)
            {
                throw new ArgumentNullException(FSGS.errorSPObjectNull
                    .Replace("{0}", "K2SPDocumentLibrariesFunctions")
                    .Replace("{1}", "AddContentTypeFromSite"));
            }
            if (string.IsNullOrEmpty(DocumentLibraryName))
            {
                throw new ArgumentNullException(FSCT.errorDocumentTemplatePathNull
                    .Replace("{0}", "AddContentTypeFromSite"));
            }
            if (string.IsNullOrEmpty(ContentTypeName))
            {
                throw new ArgumentNullException(FSGS.errorContentTypeNameNull
                    .Replace("{0}", "K2SPDocumentLibrariesFunctions")
                    .Replace("{1}", "AddContentTypeFromSite"));
            }
            // The type comes from the site collection's root web, while the library still comes
            // from the current web. This lets a site-level type be attached to a library in a
            // subweb.
            var web = spObject.SPSite.RootWeb;
            var lib = spObject.SPWeb.Lists[DocumentLibraryName] as SPDocumentLibrary;
            var type = web.ContentTypes[ContentTypeName];
            lib.ContentTypes.Add(type);
        }

        /// <summary>
        /// Get Meta Data from a Document Library and all its items, based on 
        /// SPField > K2SPField.
        /// </summary>
        /// <param name="spObject">SharePoint Objects relating to a Web that can then be used to access Lists / Libraries.  Construct using K2SPSite or K2SPWeb</param>
        /// <param name="DocumentLibraryUrl">Document Library Title, Name or URL</param>
        /// <param name="IncludeReadOnly">True includes ReadOnly Fields, False does not</param>
        /// <returns>Array of Document Library Meta Data objects called K2SPField</returns>
        public static K2SPField[] GetDocumentLibraryDetails(SPObject spObject, string DocumentLibraryUrl, bool IncludeReadOnly)
        {
            // The library is resolved twice: first to get its root folder, then again through that
            // folder's containing library ID. Both lookups must name the same library.
            var RootFolder = spObject.SPWeb.Lists[DocumentLibraryUrl].RootFolder;
            var FL = spObject.SPWeb.Lists[RootFolder.ContainingDocumentLibrary].Fields;

            //create new List for K2SPFields 
            var LST = new List<K2SPField>();
            K2SPField K2F = null;

            // Hidden fields are always skipped. Read-only fields are kept only when
            // IncludeReadOnly is true. The two branches copy the same properties.
            foreach (SPField F in FL)
            {
                if (!F.Hidden)
                {
                    if (IncludeReadOnly)
                    {
                        K2F = new K2SPField();
                        K2F.DefaultFormula = F.DefaultFormula;
                        K2F.DefaultValue = F.DefaultValue;
                        K2F.Description = F.Description;
                        K2F.Hidden = F.Hidden;
                        K2F.ID = F.Id;
                        K2F.InternalName = F.InternalName;
                        K2F.ReadOnlyField = F.ReadOnlyField;
                        K2F.Required = F.Required;
                        K2F.SchemaXml = F.SchemaXml;
                        K2F.Title = F.Title;
                        K2F.Type = F.TypeAsString;
                        K2F.XPath = F.XPath;
                        K2F.TranslationXML = F.TranslationXml;
                        LST.Add(K2F);
                    }
                    else
                    {
                        if (!F.ReadOnlyField)
                        {
                            K2F = new K2SPField();
                            K2F.DefaultFormula = F.DefaultFormula;
                            K2F.DefaultValue = F.DefaultValue;
                            K2F.Description = F.Description;
                            K2F.Hidden = F.Hidden;
                            K2F.ID = F.Id;
                            K2F.InternalName = F.InternalName;
                            K2F.ReadOnlyField = F.ReadOnlyField;
                            K2F.Required = F.Required;
                            K2F.SchemaXml = F.SchemaXml;
                            K2F.Title = F.Title;
                            K2F.Type = F.TypeAsString;
                            K2F.XPath = F.XPath;
                            K2F.TranslationXML = F.TranslationXml;
                            LST.Add(K2F);
                        }
                    }
                }

            }
            return LST.ToArray();
        }
        #endregion

        #region Folder - Return, Get, Create and Remove
        /// <summary>
        /// Get SubFolders from a specified Folder path, based on 
        /// SPFolderCollection > K2SPFolder.
        /// </summary>
        /// <param name="spObject">SharePoint Objects relating to a Web that can then be used to access Lists / Libraries.  Construct using K2SPSite or K2SPWeb</param>
        /// <param name="FolderUrl">Document Library Title, Name or URL</param>
        /// <returns>List of SharePoint Folders contained within a subfolder, based on K2SPFolder</returns>
        public static List<K2SPFolder> GetFolders(SPObject spObject, string FolderUrl)
        {
            // GetFolder accepts a web-relative or server-relative URL. A URL that does not resolve
            // gives a folder whose Exists is false.
            var spfc = spObject.SPWeb.GetFolder(FolderUrl).SubFolders;
            List<K2SPFolder> k2sf = new List<K2SPFolder>();

            foreach (SPFolder F in spfc)
            {
                k2sf.Add(K2SPFolder.CreateObject(F));
            }

            return k2sf;
        }

        /// <summary>
        /// Get Folders from the root folder of SPWeb, based on 
        /// SPFolderCollection > K2SPFolder.
        /// </summary>
        /// <param name="spObject">SharePoint Objects relating to a Web that can then be used to access Lists / Libraries.  Construct using K2SPSite or K2SPWeb</param>
        /// <returns>List of SharePoint Folders contained within the root folder, based on K2SPFolder</returns>
        public static List<K2SPFolder> GetFolders(SPObject spObject)
        {
            // This lists the web's top-level folders, which include each library's root folder.
            var spfc = spObject.SPWeb.RootFolder.SubFolders;
            List<K2SPFolder> k2sf = new List<K2SPFolder>();
            foreach (SPFolder F in spfc)
            {
                k2sf.Add(K2SPFolder.CreateObject(F));
            }

            return k2sf;
        }

        /// <summary>
        /// Get a Folder property.
        /// </summary>
        /// <param name="spObject">SharePoint Objects relating to a Web that can then be used to access Lists / Libraries.  Construct using K2SPSite or K2SPWeb</param>
        /// <param name="folderUrl">Folder Name</param>
        /// <param name="propertyName">Property Name</param>
        /// <returns></returns>
        public static string GetFolderProperty(SPObject spObject, string folderUrl, string propertyName)
        {
            // Properties is the folder's property bag. A missing key returns null, and ToString
            // then throws.
            return spObject.SPWeb.GetFolder(folderUrl).Properties[propertyName].ToString();
        }

        /// <summary>
        /// Delete a Folder by specifying folder path / url.
        /// </summary>
        /// <param name="spObject">SharePoint Objects relating to a Web that can then be used to access Lists / Libraries.  Construct using K2SPSite or K2SPWeb</param>
        /// <param name="FolderUrl">Folder Path / URL</param>
        public static void DeleteFolder(SPObject spObject, string FolderUrl)
        {
            SPFolderCollection folders = spObject.SPWeb.Folders;
            // When the web application's recycle bin is on, the folder is recycled so it can still
            // be restored. Otherwise it is deleted permanently.
            if (spObject.SPWeb.Site.WebApplication.RecycleBinEnabled)
            {
                folders[FolderUrl].Recycle();
            }
            else
            {
                folders.Delete(FolderUrl);
            }
        }

        /// <summary>
        /// Create a Folder, and specify its path / url.
        /// </summary>
        /// <param name="spObject">SharePoint Objects relating to a Web that can then be used to access Lists / Libraries.  Construct using K2SPSite or K2SPWeb</param>
        /// <param name="DocumentLibraryName">Document Library Title, Name or URL</param>
        /// <param name="FolderUrl">Folder Path / URL</param>
        public static void CreateFolder(SPObject spObject, string DocumentLibraryName, string FolderUrl)
        {
            // The combined path only locates the target's parent, to check whether the parent is a
            // document set. Example: "Docs" and "A\\B" give "Docs\\A\\B", whose parent is
            // "Docs/A".
            string postURL = $"{DocumentLibraryName}\\{FolderUrl}";

            SPFolder folder = spObject.SPWeb.GetFolder(postURL);
            folder = folder.ParentFolder;
            // A folder without a list item, such as a library root, cannot be a document set, so
            // the check is skipped.
            if (folder.Exists && folder.Item != null)
            {
                // Any content type derived from the Document Set type counts, so custom document
                // set types are refused too.
                if (folder.Item.ContentTypeId.IsChildOf(new SPContentTypeId(K2SPContentTypesFunctions.DocSetContentTypeID)))
                {
                    throw new ApplicationException(DSGS.errorCannotCreateFolderInDocSet);
                }
            }
            // Items.Add expects forward slashes, so backslash separators from callers are
            // normalised. Example: "A\\B" becomes "A/B".
            FolderUrl = FolderUrl.Replace('\\', '/');
            // An empty first argument places the new folder relative to the library root, with
            // FolderUrl as its leaf URL. The item only exists once Update runs.
            spObject.SPWeb.Lists[DocumentLibraryName].Items.Add("", SPFileSystemObjectType.Folder, FolderUrl).Update();
        }
        #endregion

        #region Document Set Methods

        /// <summary>
        /// Get Meta Data from a Folder contains within a Document Library based on 
        /// SPField > K2SPField.
        /// </summary>
        /// <param name="spObject">SharePoint Objects relating to a Web that can then be used to access Lists / Libraries.  Construct using K2SPSite or K2SPWeb</param>
        /// <param name="listNameOrTitle">Document Library Title, Name or URL</param>
        /// <param name="folderURL">Folder Path / URL</param>
        /// <param name="includeReadOnly">True inlcudes ReadOnly fields, False does not</param>
        /// <returns>Document Set Meta Data, within an array of K2SPField objects</returns>
        public static K2SPField[] GetFolderMetaData(SPObject spObject, string listNameOrTitle, string folderURL, bool includeReadOnly)
        {
            if (spObject is null)
            {
                throw new ArgumentNullException(FSGS.errorSPObjectNull
                    .Replace("{0}", "K2SPFilesFunctions")
                    .Replace("{1}", "GetFolderMetaData"));
            }
            if (string.IsNullOrEmpty(listNameOrTitle))
            {
                throw new ArgumentNullException(FSGS.errorListNameOrTitleNull
                    .Replace("{0}", "K2SPFilesFunctions")
                    .Replace("{1}", "GetFolderMetaData"));
            }
            var folder = Shared.GetListFolder(spObject, listNameOrTitle, folderURL);
            List<K2SPField> fields = new List<K2SPField>();

            // A missing folder raises an exception rather than returning an empty array.
            if (folder.Exists)
            {
                K2SPField field = null;
                foreach (SPField spfield in folder.Item.Fields)
                {
                    //include ContentType, even its readonly
                    if (spfield.InternalName.Equals("ContentType", StringComparison.InvariantCultureIgnoreCase) || Shared.IsValidFieldType(spfield.TypeAsString))
                    {
                        if (!includeReadOnly)
                        {
                            // With includeReadOnly false, any field whose ReadOnlyField is true is
                            // skipped.
                            if (!spfield.ReadOnlyField.Equals(includeReadOnly))
                            {
                                continue;
                            }
                        }
                        // Fields with no value on the item are left out, so the result holds only
                        // populated fields.
                        if (folder.Item[spfield.Id] != null)
                        {
                            field = new K2SPField
                            {
                                Title = spfield.Title,
                                InternalName = spfield.InternalName,
                                Value = Shared.GetSPListItemValue(spObject, folder.Item, spfield),
                                Type = spfield.TypeAsString
                            };
                            fields.Add(field);
                        }
                    }
                }
            }
            else
            {
                throw new Exception("Get Meta Data failed - Specified folder does not exist.");
            }
            return fields.ToArray();
        }

        /// <summary>
        /// Set Document Set Meta Data, using a list of Internal Names for each field.
        /// </summary>
        /// <param name="spObject">SharePoint Objects relating to a Web that can then be used to access Lists / Libraries.  Construct using K2SPSite or K2SPWeb</param>
        /// <param name="listNameOrTitle">Document Library Title, Name or URL</param>
        /// <param name="folderUrl">Folder Path / URL</param>
        /// <param name="metaData">Document Set Meta Data, within an array of K2SPField objects</param>
        public static void SetDocumentSetMetaDataUsingInternalNames(SPObject spObject, string listNameOrTitle, string folderUrl, K2SPField[] metaData)
        {
            if (spObject is null)
            {
                throw new ArgumentNullException(FSGS.errorSPObjectNull
                    .Replace("{0}", "K2SPFilesFunctions")
                    .Replace("{1}", "SetDocumenSettMetaData"));
            }
            if (string.IsNullOrEmpty(listNameOrTitle))
            {
                throw new ArgumentNullException(FSGS.errorListNameOrTitleNull
                    .Replace("{0}", "K2SPFilesFunctions")
                    .Replace("{1}", "SetDocumentSetMetaData"));
            }
            if (metaData is null || metaData.Length.Equals(0))
            {
                throw new ArgumentNullException(Resources.K2SPFilesFunctionsResources.errorMetadataNull
                    .Replace("{0}", "SetDocumentSetMetaData"));
            }
            // Unsafe updates are allowed so that item writes from a GET-style web service request
            // are not rejected by SharePoint's form digest check.
            spObject.SPWeb.AllowUnsafeUpdates = true;
            // GetDocumentSet wraps an existing folder. The folder must be a document set for the
            // item updates below to make sense.
            var selectedDocSet = DocumentSet.GetDocumentSet(Shared.GetListFolder(spObject, listNameOrTitle, folderUrl));
            SetDocumentSetMetaDataUsingInternalNames(spObject, selectedDocSet, metaData);
        }

        /// <summary>
        /// Set Document Set Meta Data, using the Display Names for each field.
        /// </summary>
        /// <param name="spObject">SharePoint Objects relating to a Web that can then be used to access Lists / Libraries.  Construct using K2SPSite or K2SPWeb</param>
        /// <param name="selectedDocSet">Selected Document Set object</param>
        /// <param name="metaData">Document Set Meta Data, within an array of K2SPField objects</param>
        internal static void SetDocumentSetMetaDataUsingInternalNames(SPObject spObject, DocumentSet selectedDocSet, K2SPField[] metaData)
        {
            // setData gathers whether any field was written, so that Item.Update runs at most once
            // for all the changes.
            var setData = false;
            foreach (K2SPField item in metaData)
            {
                // An empty Value is ignored unless IsClear is set. This keeps "leave unchanged"
                // apart from "clear".
                if (!item.Value.Equals("") || item.IsClear)
                {
                    // Entries are matched by display title, and values are written through the
                    // field's internal name. Titles not on the item are skipped silently.
                    if (selectedDocSet.Item.Fields.ContainsField(item.Title))
                    {
                        // The switch key is the upper-cased TypeAsString, so "DateTime" and
                        // "DATETIME" are treated the same.
                        var metaType = selectedDocSet.Item.Fields.GetField(item.Title).TypeAsString.ToUpper();
                        switch (metaType)
                        {
                            case "BOOLEAN":
                                selectedDocSet.Item[selectedDocSet.Item.Fields.GetField(item.Title).InternalName] = Shared.GetBooleanValue(item.Value);
                                setData = true;
                                break;
                            case "DATETIME":
                                if (!item.Value.Equals(""))
                                {
                                    if (item.Value.Equals(FSGS.labelTodaysDate))
                                    {
                                        // The value is written as ISO text without a zone.
                                        // Example: 5 March 2024 at 14:07:09 gives
                                        // "2024-03-05T14:07:09".
                                        selectedDocSet.Item[selectedDocSet.Item.Fields.GetField(item.Title).InternalName] = System.DateTime.Now.ToString("yyyy-MM-dd'T'HH:mm:ss");
                                    }
                                    else
                                    {
                                        // Convert.ToDateTime parses with the server's current
                                        // culture, so an ambiguous input such as "03/05/2024"
                                        // depends on locale.
                                        var datetime = Convert.ToDateTime(item.Value);
                                        var dateString = datetime.ToString("yyyy-MM-dd'T'HH:mm:ss");
                                        // Dates outside the range that Shared.IsDateWithinLimits
                                        // allows are dropped silently, and the field keeps its old
                                        // value.
                                        if (Shared.IsDateWithinLimits(dateString))
                                        {
                                            selectedDocSet.Item[selectedDocSet.Item.Fields.GetField(item.Title).InternalName] = dateString;
                                        }
                                    }
                                }
                                else
                                {
                                    // An empty value with IsClear set clears the date.
                                    selectedDocSet.Item[selectedDocSet.Item.Fields.GetField(item.Title).InternalName] = null;
                                }
                                setData = true;
                                break;
                            case "NUMBER":
                                // Percentage fields store a fraction. Example: "25" is saved as
                                // 0.25. double.Parse throws on non-numeric text.
                                if (Shared.IsNumberItemPercentageSelected(selectedDocSet.Item.Fields[item.Title].SchemaXml))
                                {
                                    selectedDocSet.Item[selectedDocSet.Item.Fields.GetField(item.Title).InternalName] = double.Parse(item.Value) / 100; //to assure percentage saved properly
                                }
                                else
                                {
                                    selectedDocSet.Item[selectedDocSet.Item.Fields.GetField(item.Title).InternalName] = item.Value;
                                }
                                setData = true;
                                break;
                            case "USER":
                            case "USERMULTI":
                                var fieldVal = selectedDocSet.Item.Fields.GetField(item.Title).FieldValueType;
                                // Single-user fields take the principal ID only. An empty value
                                // leaves the field untouched.
                                if (fieldVal.Equals(typeof(SPFieldUserValue)))
                                {
                                    if (!item.Value.Equals(""))
                                    {
                                        selectedDocSet.Item[selectedDocSet.Item.Fields.GetField(item.Title).InternalName] = K2SPUsersGroupsFunctions.GetPrincipalID(spObject, item.Value);
                                    }
                                }
                                else if (fieldVal.Equals(typeof(SPFieldUserValueCollection)))
                                {
                                    // The multi-user field is emptied first, then rebuilt by
                                    // appending "id;#login" pairs.
                                    selectedDocSet.Item[item.Title] = "";
                                    var count = 0;
                                    if (item.Value.Contains(";"))
                                    {
                                        // Example: "a; b" becomes "1;#a-login;#2;#b-login". The
                                        // separator is added after every entry but the last.
                                        var arr = Regex.Split(item.Value, ";");
                                        foreach (var str in arr)
                                        {
                                            var principal = str.Trim();
                                            selectedDocSet.Item[selectedDocSet.Item.Fields.GetField(item.Title).InternalName] += K2SPUsersGroupsFunctions.GetPrincipalID(spObject, principal) + ";#" + K2SPUsersGroupsFunctions.GetPrincipalLoginName(spObject, principal);
                                            count++;
                                            if (!count.Equals(arr.Length))
                                            {
                                                selectedDocSet.Item[selectedDocSet.Item.Fields.GetField(item.Title).InternalName] += ";#";
                                            }
                                        }
                                    }
                                    else
                                    {
                                        selectedDocSet.Item[selectedDocSet.Item.Fields.GetField(item.Title).InternalName] += K2SPUsersGroupsFunctions.GetPrincipalID(spObject, item.Value) + ";#" + K2SPUsersGroupsFunctions.GetPrincipalLoginName(spObject, item.Value);
                                    }
                                }
                                setData = true;
                                break;
                            case "NOTE":
                                // A plain-text note field takes the value as given. Rich text
                                // fields are rebuilt as paragraph HTML below.
                                if (selectedDocSet.Item.Fields.GetField(item.Title).FieldRenderingControl.GetType().Equals(typeof(Microsoft.SharePoint.WebControls.NoteField)))
                                {
                                    selectedDocSet.Item[selectedDocSet.Item.Fields.GetField(item.Title).InternalName] = item.Value;
                                }
                                else
                                {
                                    var newValue = item.Value;
                                    // Input already wrapped in paragraphs is turned back into
                                    // newline-separated lines before it is re-wrapped.
                                    if (newValue.StartsWith("<p>") && newValue.EndsWith("</p>"))
                                    {
                                        newValue = newValue.Replace("<p>", "");
                                        newValue = newValue.Replace("</p>", "\n");
                                    }
                                    // A single line gets a trailing newline so it goes through the
                                    // same split path. Example: "x" becomes "<p>x</p>".
                                    if (!newValue.Contains("\n"))
                                    {
                                        newValue = newValue + "\n";
                                    }
                                    var returnString = "";
                                    if (newValue.Contains("\n"))
                                    {
                                        var arr = Regex.Split(newValue, "\n");
                                        for (var i = 0; i < arr.Length; i++)
                                        {
                                            var strVal = arr[i];
                                            if (!strVal.Equals(""))
                                            {
                                                // Empty lines are dropped and carriage returns
                                                // stripped. Example: "a\r\nb" gives
                                                // "<p>a</p><p>b</p>".
                                                returnString = returnString + "<p>" + strVal.Replace("\r", "") + "</p>";
                                            }
                                        }
                                    }
                                    // A CRLF is placed between paragraphs. Example:
                                    // "<p>a</p>\r\n<p>b</p>".
                                    selectedDocSet.Item[selectedDocSet.Item.Fields.GetField(item.Title).InternalName] = returnString.Replace("</p><p>", "</p>\r\n<p>");
                                }
                                setData = true;
                                break;

                            case "TAXONOMYFIELDTYPE":
                                // Taxonomy values are resolved and written by TaxonomyHelper. The
                                // flag selects single-value or multi-value handling.
                                TaxonomyHelper.SetTaxonomyValues(false, selectedDocSet.Item, item);
                                setData = true;
                                break;
                            case "TAXONOMYFIELDTYPEMULTI":
                                TaxonomyHelper.SetTaxonomyValues(true, selectedDocSet.Item, item);
                                setData = true;
                                break;
                                

                            case "CROSSPROJECTLINK":
                                // A cross-project link is written only when the item already holds
                                // a value under this title.
                                if (selectedDocSet.Item[item.Title] != null)
                                {
                                    selectedDocSet.Item[selectedDocSet.Item.Fields.GetField(item.Title).InternalName] = item.Value;
                                }
                                setData = true;
                                break;

                            case "LOOKUP":
                            case "LOOKUPMULTI":
                                // This branch runs only when the field is an SPFieldLookup
                                // object. Otherwise the raw value is written as-is in the
                                // "id;#text" form.
                                if (selectedDocSet.Item.Fields.GetField(item.Title) is SPFieldLookup lmetaData)
                                {
                                    // The second argument false means a missing lookup list
                                    // returns null instead of throwing.
                                    var lookupList = spObject.SPWeb.Lists.GetList(new Guid(lmetaData.LookupList), false);

                                    if (lookupList.Fields[lmetaData.LookupField].Type == SPFieldType.Text)
                                    {
                                        // Text without ";#" is treated as the display text and
                                        // resolved to an item ID. Text that already contains ";#"
                                        // is assumed to be "id;#text" and is written directly.
                                        if (item.Value.IndexOf(";#") == -1)
                                        {
                                            var query = new SPQuery();
                                            var querydoc = new XmlDocument();
                                            // This builds the CAML <Where><Eq><FieldRef
                                            // Name="field"/><Value
                                            // Type="Text">value</Value></Eq></Where>. Using
                                            // XmlDocument escapes special characters in the value.
                                            XmlElement root = querydoc.CreateElement("Where");
                                            XmlNode eq = querydoc.CreateElement("Eq");
                                            XmlNode fieldref = querydoc.CreateElement("FieldRef");
                                            XmlAttribute attr = querydoc.CreateAttribute("Name");
                                            attr.Value = lmetaData.LookupField;
                                            fieldref.Attributes.Append(attr);
                                            eq.AppendChild(fieldref);
                                            XmlNode val = querydoc.CreateElement("Value");
                                            attr = querydoc.CreateAttribute("Type");
                                            attr.Value = "Text";
                                            val.Attributes.Append(attr);
                                            val.InnerText = item.Value;
                                            eq.AppendChild(val);
                                            root.AppendChild(eq);
                                            querydoc.AppendChild(root);
                                            query.Query = querydoc.OuterXml;
                                            querydoc = null;
                                            eq = null;
                                            fieldref = null;
                                            val = null;
                                            attr = null;
                                            SPListItemCollection myItems = lookupList.GetItems(query);
                                            // Only the first match is used. Example: item 7 with
                                            // text "Red" gives "7;#Red". When nothing matches, the
                                            // field is left unchanged.
                                            if (myItems.Count > 0)
                                            {
                                                selectedDocSet.Item[selectedDocSet.Item.Fields.GetField(item.Title).InternalName] = myItems[0].ID + ";#" + item.Value;
                                            }
                                        }
                                        else
                                        {
                                            selectedDocSet.Item[selectedDocSet.Item.Fields.GetField(item.Title).InternalName] = item.Value;
                                        }
                                    }
                                    else
                                    {
                                        selectedDocSet.Item[selectedDocSet.Item.Fields.GetField(item.Title).InternalName] = item.Value;
                                    }
                                    lmetaData = null;
                                    lookupList = null;
                                }
                                else
                                {
                                    selectedDocSet.Item[selectedDocSet.Item.Fields.GetField(item.Title).InternalName] = item.Value;
                                }
                                setData = true;
                                break;

                            default:
                                // The "Content Type" title is handled by switching the item's
                                // ContentTypeId to the library content type with that name. That
                                // name must exist in the library.
                                if (item.Title.ToUpper() == ("Content Type").ToUpper())
                                {
                                    SPContentType newCt = selectedDocSet.Item.ParentList.ContentTypes[item.Value];
                                    selectedDocSet.Item["ContentTypeId"] = newCt.Id;
                                }
                                else
                                {
                                    selectedDocSet.Item[selectedDocSet.Item.Fields.GetField(item.Title).InternalName] = item.Value;
                                }
                                setData = true;
                                break;
                        }
                    }
                }
            }

            // No Update runs when nothing was written, so the item's version and modified date
            // stay the same.
            if (setData)
            {
                selectedDocSet.Item.Update();
            }
        }

        /// <summary>
        /// Create a Document Set.
        /// </summary>
        /// <param name="spObject">SharePoint Objects relating to a Web that can then be used to access Lists / Libraries.  Construct using K2SPSite or K2SPWeb</param>
        /// <param name="documentLibraryName">Document Library Title, Name or URL</param>
        /// <param name="folderUrl">Folder Path / URL</param>
        /// <param name="documentSetContentTypeId">Document Set Content Type</param>
        /// <param name="documentSetName">Document Set Name</param>
        /// <param name="description">Document Description</param>
        /// <param name="metadataXml">Metadata</param>
        public static void CreateDocumentSet(SPObject spObject, string documentLibraryName, string folderUrl,
            string documentSetContentTypeId, string documentSetName, string description,
            string metadataXml)
        {
            // An empty content type name means no fallback by name when the ID is not found in the
            // library.
            CreateDocumentSet(spObject, documentLibraryName, folderUrl, documentSetContentTypeId,
                string.Empty, documentSetName,
                description, metadataXml);
        }

        /// <summary>
        /// Create a Document Set.
        /// </summary>
        /// <param name="spObject">SharePoint Objects relating to a Web that can then be used to access Lists / Libraries.  Construct using K2SPSite or K2SPWeb</param>
        /// <param name="documentLibraryName">Document Library Title, Name or URL</param>
        /// <param name="folderUrl">Folder Path / URL</param>
        /// <param name="documentSetContentTypeId">Document Set Content Type</param>
        /// <param name="documentSetContentTypeName">Content Type Name</param>
        /// <param name="documentSetName">Document Set Name</param>
        /// <param name="description">Document Description</param>
        /// <param name="metadataXml">Metadata</param>
        public static void CreateDocumentSet(SPObject spObject, string documentLibraryName, string folderUrl,
            string documentSetContentTypeId, string documentSetContentTypeName, string documentSetName, string description,
            string metadataXml)
        {
            try
            {
                // The resolved list is stored on spObject because the internal overload below
                // reads it from there.
                spObject.SPList = Shared.GetList(spObject, documentLibraryName);
                var properties = new Hashtable();
                // The description is always passed, even when empty.
                properties.Add("DocumentSetDescription", description);
                // metadataXml must not be null. It is expected in the form
                // <Fields><Field><Name/><Type/><Value/></Field></Fields>, and each Field needs all
                // three children or SelectSingleNode returns null.
                if (metadataXml != string.Empty)
                {
                    var xDoc = new XmlDocument();
                    xDoc.LoadXml(metadataXml);
                    var xElements = xDoc.SelectNodes("//Fields/Field");

                    foreach (XmlNode xElement in xElements)
                    {
                        var value = xElement.SelectSingleNode("Value").InnerText;
                        var type = xElement.SelectSingleNode("Type").InnerText;
                        var fieldName = xElement.SelectSingleNode("Name").InnerText;
                        var field = spObject.SPList.Fields.GetField(fieldName);

                        // Fields with empty values are not added to the properties, so the
                        // document set takes its defaults for them.
                        if (!string.IsNullOrEmpty(value))
                        {
                            ResolveDocumentSetMetaData(spObject, type, fieldName, value, field, ref properties);
                        }
                    }
                }
                CreateDocumentSet(spObject, folderUrl, documentSetContentTypeId, documentSetContentTypeName, documentSetName, properties);
            }
            catch (Exception ex)
            {
                // Every failure, including XML parsing and lookup errors, reaches the caller as
                // ApplicationException with only the inner message appended.
                throw new ApplicationException(DSGS.errorDocumentSetNotCreated + " " + ex.Message);
            }
        }

        /// <summary>
        /// Set the Document Set field properties.
        /// </summary>
        /// <param name="spObject">SharePoint Objects relating to a Web that can then be used to access Lists / Libraries.  Construct using K2SPSite or K2SPWeb</param>
        /// <param name="metaDataType">Meta Data Type</param>
        /// <param name="metaDataFieldName">Meta Data Field Name</param>
        /// <param name="metaDataValue">Meta Data Field Value</param>
        /// <param name="field">SPField object</param> 
        /// <param name="properties">Document Set Properties</param>
        internal static void ResolveDocumentSetMetaData(SPObject spObject, string metaDataType, string metaDataFieldName, string metaDataValue, SPField field, ref Hashtable properties)
        {
            // The type is upper-cased, so the case labels match whatever case the caller used.
            var value = metaDataType.ToUpper();
            switch (value)
            {
                case "DATETIME":
                    // "Today" is resolved to midnight of the current day, unlike the item-update
                    // path, which keeps the time of day.
                    if (!string.IsNullOrEmpty(metaDataValue) && metaDataValue.Equals(FSGS.labelTodaysDate, StringComparison.CurrentCultureIgnoreCase))
                    {
                        var date = DateTime.Now.Date;
                        metaDataValue = date.ToString("yyyy-MM-dd'T'HH:mm:ss");
                    }
                    // Hashtable.Add throws on a duplicate key, so a field named twice in the XML
                    // fails the whole creation.
                    properties.Add(metaDataFieldName, metaDataValue);
                    break;
                case "USERMULTI":
                case "USER":
                    var returnElement = string.Empty;
                    if (metaDataValue.Contains(";"))
                    {
                        // The value becomes "id;#login" pairs joined by ";#". Empty segments, such
                        // as one after a trailing ";", are skipped before the lookup.
                        var arr = Regex.Split(metaDataValue, ";").Where(s => !string.IsNullOrEmpty(s)).ToArray();
                        var count = 0;
                        foreach (var str in arr)
                        {
                            var str2 = str.Trim();
                            returnElement += K2SPUsersGroupsFunctions.GetPrincipalID(spObject, str2) + ";#" + K2SPUsersGroupsFunctions.GetPrincipalLoginName(spObject, str2);
                            count++;
                            if (!count.Equals(arr.Length))
                            {
                                returnElement += ";#";
                            }
                        }
                    }
                    else
                    {
                        returnElement += K2SPUsersGroupsFunctions.GetPrincipalID(spObject, metaDataValue) + ";#" + K2SPUsersGroupsFunctions.GetPrincipalLoginName(spObject, metaDataValue);
                    }

                    properties.Add(metaDataFieldName, returnElement);
                    break;

                case "TAXONOMYFIELDTYPE":
                    // The string is validated against the term store by TaxonomyHelper before it
                    // is stored as a creation property.
                    properties.Add(metaDataFieldName, TaxonomyHelper.GetTaxonomyValidatedString(false, spObject, field, metaDataValue));
                    break;
                case "TAXONOMYFIELDTYPEMULTI":
                    properties.Add(metaDataFieldName, TaxonomyHelper.GetTaxonomyValidatedString(true, spObject, field, metaDataValue));
                    break;

                default:
                    // Empty values never reach this point from the XML path, but the check keeps
                    // direct callers from adding empty entries.
                    if (metaDataValue != string.Empty)
                    {
                        properties.Add(metaDataFieldName, metaDataValue);
                    }
                    break;
            }
        }
        /// <summary>
        /// Create a Document Set.
        /// </summary>
        /// <param name="spObject">SharePoint Objects relating to a Web that can then be used to access Lists / Libraries.  Construct using K2SPSite or K2SPWeb</param>
        /// <param name="folderUrl">Folder Path / URL</param>
        /// <param name="documentSetContentTypeId">Document Set Content Type</param>
        /// <param name="documentSetContentTypeName">Content Type Name</param>
        /// <param name="documentSetName">Document Set Name</param>
        /// <param name="properties">Document Set Properties</param>
        /// <returns>Document Set</returns>
        internal static DocumentSet CreateDocumentSet(SPObject spObject, string folderUrl, string documentSetContentTypeId, string documentSetContentTypeName,
            string documentSetName, Hashtable properties)
        {
            // An ID that is not in the list falls back to the named content type, but only when
            // the name is given and exists in the list. Otherwise the original ID is used and
            // DocumentSet.Create decides.
            var contentTypeId = new SPContentTypeId(documentSetContentTypeId);
            if (spObject.SPList.ContentTypes[contentTypeId] is null && !string.IsNullOrEmpty(documentSetContentTypeName) && !(spObject.SPList.ContentTypes[documentSetContentTypeName] is null))
            {
                contentTypeId = spObject.SPList.ContentTypes[documentSetContentTypeName].Id;
            }
            // A blank folderUrl creates the set at the library root. Otherwise the path is
            // combined with the root folder URL and used as a subfolder.
            if (folderUrl.Trim() == string.Empty)
            {
                return DocumentSet.Create(spObject.SPList.RootFolder, documentSetName, contentTypeId, properties);
            }
            else
            {
                return DocumentSet.Create(spObject.SPWeb.GetFolder(Shared.CombineWebPaths(spObject.SPList.RootFolder.ToString(), folderUrl)), documentSetName, contentTypeId, properties);
            }
        }

        /// <summary>
        /// Create a Document Set making use of K2SPFields for Meta Data
        /// </summary>
        /// <param name="spObject">SharePoint Objects relating to a Web that can then be used to access Lists / Libraries.  Construct using K2SPSite or K2SPWeb</param>
        /// <param name="documentLibraryName">Document Library Title, Name or URL</param>
        /// <param name="folderUrl">Folder Path / URL</param>
        /// <param name="documentSetContentTypeId">Document Set Content Type</param>
        /// <param name="documentSetName">Document Set Name</param>
        /// <param name="metadataFields">Document Set Meta Data, within K2SPField Objects</param>
        public static void CreateDocumentSetUsingK2SPFields(SPObject spObject, string documentLibraryName, string folderUrl,
            string documentSetContentTypeId, string documentSetName, K2SPField[] metadataFields)
        {
            // The set is created with no properties. Its metadata is written afterwards through
            // the K2SPField path, so the same type conversions apply as for updates.
            spObject.SPList = Shared.GetList(spObject, documentLibraryName);
            var properties = new Hashtable();
            var selectedDocSet = CreateDocumentSet(spObject, folderUrl, documentSetContentTypeId, string.Empty, documentSetName, properties);
            // The set is reloaded from its folder so that the item reflects what SharePoint stored
            // at creation before it is updated.
            selectedDocSet = DocumentSet.GetDocumentSet(selectedDocSet.Folder);
            SetDocumentSetMetaDataUsingInternalNames(spObject, selectedDocSet, metadataFields);
        }

        /// <summary>
        /// Check wether a Folder exists.
        /// </summary>
        /// <param name="spObject">SharePoint Objects relating to a Web that can then be used to access Lists / Libraries.  Construct using K2SPSite or K2SPWeb</param>
        /// <param name="FolderUrl">Folder Path / URL</param>
        /// <returns>True if found, False if not found</returns>
        public static bool FolderExist(SPObject spObject, string FolderUrl)
        {
            // GetFolder does not throw for a missing path, so Exists is the test.
            return spObject.SPWeb.GetFolder(FolderUrl).Exists;
        }
        #endregion
        #region Document Libraries

        /// <summary>
        /// Gets Document Library information
        /// </summary>
        /// <param name="spObject">SharePoint Objects relating to a Web that can then be used to access Lists / Libraries.  Construct using K2SPSite or K2SPWeb</param>
        /// <param name="documentLibraryUrl">Document Library Title, Name or URL</param>
        /// <param name="includeObjects">Whether or not to include K2SPObjects inside returned K2SPList </param>
        /// <param name="includeCollections">Whether or not to include K2SPCollections inside returned K2SPList </param>
        /// <returns>K2SPList object</returns>
        public static K2SPDocumentLibrary GetDocumentLibrary(SPObject spObject, String documentLibraryUrl, bool includeObjects, bool includeCollections)
        {
            var list = Shared.GetList(spObject, documentLibraryUrl);
            // Lists that are not document libraries raise an error instead of returning null.
            if (list is SPDocumentLibrary)
            {
                return K2SPDocumentLibrary.CreateObject((SPDocumentLibrary)list, includeObjects, includeCollections);
            }
            throw new Exception(string.Format(Resources.Resource.errorNotDocumentLibrary, documentLibraryUrl));
        }

        /// <summary>
        /// Gets all Document Libraries
        /// </summary>
        /// <param name="spObject">SharePoint Objects relating to a Web that can then be used to access Lists / Libraries.  Construct using K2SPSite or K2SPWeb</param>
        /// <returns>Array of K2SPList objects</returns>
        public static K2SPDocumentLibrary[] GetDocumentLibraries(SPObject spObject)
        {
            var l = spObject.SPWeb.GetListsOfType(SPBaseType.DocumentLibrary);
            var k2splists = new List<K2SPDocumentLibrary>(l.Count);

            foreach (SPList list in l)
            {
                // GetListsOfType returns only document-library-based lists, so the cast holds for
                // form and other library templates too.
                k2splists.Add(K2SPDocumentLibrary.CreateObject(((SPDocumentLibrary)list)));
            }

            return k2splists.ToArray();
        }

        /// <summary>
        /// Gets Document Libraries based on the specified options
        /// </summary>
        /// <param name="spObject">SharePoint Objects relating to a Web that can then be used to access Lists / Libraries.  Construct using K2SPSite or K2SPWeb</param>
        /// <param name="includeHidden">Whether or not to include hidden lists</param>
        /// <param name="includeObjects">Whether or not to include K2SPObjects inside returned K2SPList </param>
        /// <param name="includeCollections">Whether or not to include K2SPCollections inside returned K2SPList </param>
        /// <param name="templates">Filter based on the specified array of K2SPListTemplateTypes</param>
        /// <returns>Array of K2SPList Objects</returns>
        public static K2SPDocumentLibrary[] GetDocumentLibraries(SPObject spObject, bool includeHidden, bool includeObjects, bool includeCollections, K2SPListTemplateType[] templates)
        {
            return GetDocumentLibraries(spObject, includeHidden, includeObjects, includeCollections, true, templates);
        }

        /// <summary>
        /// Gets Document Libraries based on the specified options
        /// </summary>
        /// <param name="spObject">SharePoint Objects relating to a Web that can then be used to access Lists / Libraries.  Construct using K2SPSite or K2SPWeb</param>
        /// <param name="includeHidden">Whether or not to include hidden lists</param>
        /// <param name="includeObjects">Whether or not to include K2SPObjects inside returned K2SPList </param>
        /// <param name="includeCollections">Whether or not to include K2SPCollections inside returned K2SPList </param>
        /// <param name="includeLongOperations">Whether or not to include long running operations inside returned K2SPList</param>
        /// <param name="templates">Filter based on the specified array of K2SPListTemplateTypes</param>
        /// <returns>Array of K2SPList Objects</returns>
        public static K2SPDocumentLibrary[] GetDocumentLibraries(SPObject spObject, bool includeHidden, bool includeObjects, bool includeCollections, bool includeLongOperations, K2SPListTemplateType[] templates)
        {
            var l = spObject.SPWeb.GetListsOfType(SPBaseType.DocumentLibrary);
            var k2splists = new List<K2SPDocumentLibrary>(l.Count);

            // A null or empty template array means no template filter. Only the hidden flag is
            // applied.
            if (templates is null || templates.Length == 0)
            {
                foreach (SPList list in l)
                {
                    if (!list.Hidden || includeHidden)
                    {
                        k2splists.Add(K2SPDocumentLibrary.CreateObject(((SPDocumentLibrary)list), includeObjects, includeCollections, includeLongOperations));
                    }
                }
            }
            else
            {
                foreach (SPList list in l)
                {
                    // A list is added once for each matching entry, so repeated template values in
                    // the array give duplicate results.
                    foreach (K2SPListTemplateType templateType in templates)
                    {
                        // Templates are compared by their integer values, so K2SPListTemplateType
                        // must share numbering with SPListTemplateType.
                        if (Convert.ToInt32(templateType) == Convert.ToInt32(list.BaseTemplate))
                        {
                            if (!list.Hidden || includeHidden)
                            {
                                k2splists.Add(K2SPDocumentLibrary.CreateObject(((SPDocumentLibrary)list), includeObjects, includeCollections, includeLongOperations));
                            }
                        }
                    }
                }
            }

            return k2splists.ToArray();
        }

        /// <summary>
        /// Returns only those Lists and Libraires NOT containing any matches within specified List Template Types
        /// <remarks>
        /// Returned Libraryies
        /// - Only visible Lists
        /// - Only lists of type Document Libraries (inc records and form libraries)
        /// - Only libraries not mentioned in the included list templates optional parameter
        /// </remarks>
        /// </summary>
        /// <param name="spObject">SharePoint Objects relating to a Web that can then be used to access Lists / Libraries.  Construct using K2SPSite or K2SPWeb</param>
        /// <param name="IncludeHidden">True to include hidden libraries</param>
        /// <param name="IncludeFolders">True to include folders</param>
        /// <param name="TemplateTypes">Optional List template types to exclude from results, e.g. DiscussionBoard, WebPageLibrary and DocumentLibrary.</param>
        /// <returns>Array of K2SPList</returns>
        public static K2SPDocumentLibrary[] GetDocumentLibrariesExcludeTemplateTypes(SPObject spObject, bool IncludeHidden, bool IncludeFolders, bool includeObjects, params K2SPListTemplateType[] TemplateTypes)
        {
            var l = spObject.SPWeb.GetListsOfType(SPBaseType.DocumentLibrary);
            List<K2SPDocumentLibrary> k2splists = new List<K2SPDocumentLibrary>();
            bool match = false;

            foreach (SPList list in l)
            {
                match = false;
                // Any library whose template appears in TemplateTypes is excluded, hidden or not.
                // All others are returned, hidden ones only when IncludeHidden is true.
                foreach (K2SPListTemplateType B in TemplateTypes)
                {
                    if (Convert.ToInt32(B) == Convert.ToInt32(list.BaseTemplate))
                    {
                        if (list.Hidden)
                        {
                            match = true;
                            break;
                        }
                        match = true;
                        break;
                    }
                }
                if (!match && (!list.Hidden || IncludeHidden))
                {
                    k2splists.Add(K2SPDocumentLibrary.CreateObject(((SPDocumentLibrary)list), includeObjects, IncludeFolders));
                }

            }

            return k2splists.ToArray();
        }

        #endregion

        #region Document Library Templates


        /// <summary>
        /// Get Document Templates from a SharePoint Site, based on 
        /// SPDocTemplate > K2SPDocTemplate.
        /// </summary>
        /// <param name="spObject">SharePoint Objects relating to a Web that can then be used to access Lists / Libraries.  Construct using K2SPSite or K2SPWeb</param>
        /// <returns></returns>
        public static K2SPDocTemplate[] GetDocTemplates(SPObject spObject)
        {
            var k2spds = new List<K2SPDocTemplate>();
            // This returns the templates offered by the current web, not by the site collection.
            foreach (SPDocTemplate D in spObject.SPWeb.DocTemplates)
            {
                k2spds.Add(K2SPDocTemplate.CreateObject(D));
            }
            return k2spds.ToArray();
        }

        /// <summary>
        /// Add InfoPath Form Template to a Form Library
        /// </summary>
        /// <param name="spObject">SharePoint Objects relating to a Web that can then be used to access Lists / Libraries.  Construct using K2SPSite or K2SPWeb</param>
        /// <param name="formLibraryTitle">Name of Form Library</param>
        /// <param name="contentTypeName">Content Type of the Form Library</param>
        /// <param name="formTemplateFileURL">XSN URL of the form template</param>
        /// <param name="openInWeb">Open in browser or client</param>
        public static void AddFormTemplateToFormLibrary(SPObject spObject, string formLibraryTitle, string contentTypeName, string formTemplateFileURL, bool? openInWeb)
        {
            #region Validation

            if (spObject is null)
            {
                throw new ArgumentNullException(FSGS.errorSPObjectNull
                    .Replace("{0}", "K2SPDocumentLibrariesFunctions")
                    .Replace("{1}", "AddFormTemplateToFormLibrary"));
            }
            if (spObject.SPWeb is null)
            {
                throw new ArgumentNullException(FSGS.errorSPWebNull
                    .Replace("{0}", "K2SPDocumentLibrariesFunctions")
                    .Replace("{1}", "AddFormTemplateToFormLibrary"));
            }
            if (string.IsNullOrEmpty(formLibraryTitle))
            {
                throw new ArgumentNullException(DSGS.errorFormTemplateTitleNull
                    .Replace("{0}", "AddFormTemplateToFormLibrary"));
            }
            if (string.IsNullOrEmpty(formTemplateFileURL))
            {
                throw new ArgumentNullException(DSGS.errorFormTemplateFileURLNull
                    .Replace("{0}", "AddFormTemplateToFormLibrary"));
            }
            if (string.IsNullOrEmpty(contentTypeName))
            {
                throw new ArgumentNullException(FSGS.errorContentTypeNameNull
                    .Replace("{0}", "K2SPDocumentLibrariesFunctions")
                    .Replace("{1}", "AddFormTemplateToFormLibrary"));
            }

            #endregion

            SPDocumentLibrary formLibrary = GetFormLibrary(spObject.SPWeb, formLibraryTitle);
            if (formLibrary is null)
            {
                throw new Exception(string.Format(Resources.Resource.errorLibraryNotFound, formLibraryTitle));
            }
            // Only libraries built on the XMLForm template count as form libraries. A document
            // library with the same title is rejected.
            if (formLibrary.BaseTemplate != SPListTemplateType.XMLForm)
            {
                throw new Exception(string.Format(Resources.Resource.errorNotFormLibrary, formLibraryTitle));
            }

            // Both ManageLists and ViewPages are required for the current user before any change
            // is made.
            if (!(formLibrary.DoesUserHavePermissions(SPBasePermissions.ManageLists) && formLibrary.DoesUserHavePermissions(SPBasePermissions.ViewPages)))
            {
                throw new UnauthorizedAccessException(Resources.Resource.errorFormLibraryAccessDenied);
            }

            // A null openInWeb leaves the library's open behaviour as it is.
            if (openInWeb.HasValue)
            {
                formLibrary.DefaultItemOpen = GetDefaultItemOpenFromBool(openInWeb.Value);
                formLibrary.Update();
            }

            // "Form" is matched case-sensitively. Any other name is handled as a custom content
            // type attached to the library.
            if (contentTypeName.CompareTo("Form") != 0) //Form is a special Content Type
            {
                // Content types must be enabled on the library before a second content type can be
                // attached.
                formLibrary.ContentTypesEnabled = true;
                formLibrary.Update();
                SPContentType ct = GetContentType(formLibrary, contentTypeName);
                if (ct is null)
                {
                    // A newly added type keeps the template it has at the root web. Only an
                    // existing library type has its template repointed.
                    AddContentType(formLibrary, contentTypeName);
                }
                else if (ct.DocumentTemplate != formTemplateFileURL)
                {
                    ct.DocumentTemplate = formTemplateFileURL;
                    ct.Update();
                }
            }
            else 
            {
                // The built-in Form type is found by its ID 0x010101, through its parent or its
                // own ID.
                SPContentType ct = GetContentTypeById(formLibrary, _formContentTypeID);
                // The placeholder template.xml is removed first, so that it does not linger once
                // the type points at the real form template.
                RemoveTempTemplate(ct);
                UpdateTemplateContentType(ct, formTemplateFileURL);
                // The library template URL is kept in step with the content type template.
                formLibrary.DocumentTemplateUrl = formTemplateFileURL;
                formLibrary.Update();
            }

        }

        private static void RemoveTempTemplate(SPContentType form)
        {
            if (form.DocumentTemplate.Contains("template.xml"))
            {
                // DocumentTemplate is server-relative, so it is made absolute before lookup. A
                // missing file is skipped.
                SPFile tempFile = form.ParentWeb.GetFile(form.ParentWeb.Site.MakeFullUrl(form.DocumentTemplate));
                if (tempFile.Exists)
                {
                    tempFile.Delete();
                }
            }
        }

        private static void UpdateTemplateContentType(SPContentType form, string formTemplateFileURL)
        {
            form.DocumentTemplate = formTemplateFileURL;
            // Client rendering is turned off and the new-document control set, so that new items
            // open through the form template.
            form.RequireClientRenderingOnNew = false;
            form.NewDocumentControl = "SharePoint.OpenXmlDocuments.2";
            form.Update();
        }


        private static void AddContentType(SPDocumentLibrary formLibrary, string name)
        {
            // Types are taken from the root web, so a type defined only in a subweb is reported as
            // not found.
            SPContentType ct = formLibrary.ParentWeb.Site.RootWeb.ContentTypes[name];
            if (ct is null)
            {
                throw new Exception(string.Format(Resources.Resource.errorFormTemplateContentTypeNotFound, name));
            }

            // With no custom order, the type is added to the library collection. With a custom
            // order on the root folder, the folder's order list is extended and saved instead.
            if (formLibrary.RootFolder.UniqueContentTypeOrder is null)
            {
                formLibrary.ContentTypes.Add(ct);
                formLibrary.Update();
            }
            else
            {
                var currentSPContentTypeOrder = formLibrary.RootFolder.UniqueContentTypeOrder;
                currentSPContentTypeOrder.Add(ct);
                formLibrary.RootFolder.UniqueContentTypeOrder = currentSPContentTypeOrder;
                formLibrary.RootFolder.Update();
            }
        }


        /// <summary>
        /// Set a Form Library template File URL
        /// </summary>
        /// <param name="spObject">SharePoint Objects relating to a Web that can then be used to access Lists / Libraries.  Construct using K2SPSite or K2SPWeb</param>
        /// <param name="formLibraryTitle">Name of Form Library</param>
        /// <param name="fullFileURL">XSN URL of the form template</param>
        public static void SetFormLibraryTemplateFileURL(SPObject spObject, string formLibraryTitle, string fullFileURL)
        {
            #region Validation

            if (spObject is null)
            {
                throw new ArgumentNullException(FSGS.errorSPObjectNull
                    .Replace("{0}", "K2SPDocumentLibrariesFunctions")
                    .Replace("{1}", "SetFormLibraryTemplateFileURL"));
            }
            if (spObject.SPWeb is null)
            {
                throw new ArgumentNullException(FSGS.errorSPWebNull
                    .Replace("{0}", "K2SPDocumentLibrariesFunctions")
                    .Replace("{1}", "SetFormLibraryTemplateFileURL"));
            }
            if (string.IsNullOrEmpty(formLibraryTitle))
            {
                throw new ArgumentNullException(DSGS.errorFormTemplateTitleNull
                    .Replace("{0}", "SetFormLibraryTemplateFileURL"));
            }
            if (string.IsNullOrEmpty(fullFileURL))
            {
                throw new ArgumentNullException(DSGS.errorFormTemplateFileURLNull
                    .Replace("{0}", "SetFormLibraryTemplateFileURL"));
            }

            #endregion

            SPDocumentLibrary formLibrary = GetFormLibrary(spObject.SPWeb, formLibraryTitle);
            if (formLibrary is null)
            {
                throw new Exception(string.Format(Resources.Resource.errorLibraryNotFound, formLibraryTitle));
            }
            if (formLibrary.BaseTemplate != SPListTemplateType.XMLForm)
            {
                throw new Exception(string.Format(Resources.Resource.errorNotFormLibrary, formLibraryTitle));
            }

            if (!(formLibrary.DoesUserHavePermissions(SPBasePermissions.ManageLists) && formLibrary.DoesUserHavePermissions(SPBasePermissions.ViewPages)))
            {
                throw new UnauthorizedAccessException(Resources.Resource.errorFormLibraryAccessDenied);
            }

            // fullFileURL cannot be null here after validation, so the template URL is always
            // updated.
            if (fullFileURL != null)
            {
                formLibrary.DocumentTemplateUrl = fullFileURL;
                formLibrary.Update();
            }
        }

        #region Form Library Methods

        /// <summary>
        /// Get the Form Library URL
        /// </summary>
        /// <param name="spObject">SharePoint Objects relating to a Web that can then be used to access Lists / Libraries.  Construct using K2SPSite or K2SPWeb</param>
        /// <param name="title">Library Title</param>
        /// <returns>Library location String</returns>
        public static string GetFormLibraryUrl(SPObject spObject, string title)
        {
            #region Validation

            if (spObject is null)
            {
                throw new ArgumentNullException(FSGS.errorSPObjectNull
                    .Replace("{0}", "K2SPDocumentLibrariesFunctions")
                    .Replace("{1}", "GetFormLibraryUrl"));
            }
            if (spObject.SPWeb is null)
            {
                throw new ArgumentNullException(FSGS.errorSPWebNull
                    .Replace("{0}", "K2SPDocumentLibrariesFunctions")
                    .Replace("{1}", "GetFormLibraryUrl"));
            }
            if (string.IsNullOrEmpty(title))
            {
                throw new ArgumentNullException(DSGS.errorFormTemplateTitleNull
                    .Replace("{0}", "GetFormLibraryUrl"));
            }

            #endregion

            SPDocumentLibrary formLibrary = GetFormLibrary(spObject.SPWeb, title);
            if (formLibrary is null)
            {
                throw new Exception(string.Format(Resources.Resource.errorLibraryNotFound, title));
            }
            if (formLibrary.BaseTemplate != SPListTemplateType.XMLForm)
            {
                throw new Exception(string.Format(Resources.Resource.errorNotFormLibrary, title));
            }

            return formLibrary.ParentWeb.Site.MakeFullUrl(formLibrary.RootFolder.ServerRelativeUrl);

        }

        /// <summary>
        /// Get a Form Library Template File URL
        /// </summary>
        /// <param name="spObject">SharePoint Objects relating to a Web that can then be used to access Lists / Libraries.  Construct using K2SPSite or K2SPWeb</param>
        /// <param name="formLibraryTitle">Title of Form Library</param>
        /// <param name="contentTypeName">Content Type Name</param>
        /// <returns>String of Form Library Template File URL</returns>
        public static string GetFormLibraryTemplateFileUrl(SPObject spObject, string formLibraryTitle, string contentTypeName)
        {
            return GetFormLibraryTemplateFileUrl(spObject, formLibraryTitle, contentTypeName, null);
        }

        /// <summary>
        /// Get a Form Library Template File URL, using contentTypeID to determine Form Library
        /// </summary>
        /// <param name="spObject">SharePoint Objects relating to a Web that can then be used to access Lists / Libraries.  Construct using K2SPSite or K2SPWeb</param>
        /// <param name="formLibraryTitle">Title of the Form Library</param>
        /// <param name="contentTypeName">Content Type Name, e.g. Form</param>
        /// <param name="contentTypeID">Content Type GUID, -&gt; 0x01010100000000000000000000000000000FFDAC24D264EB48B6C423ECBD926979</param>
        /// <returns>String of Form Library Template File URL</returns>
        public static string GetFormLibraryTemplateFileUrl(SPObject spObject, string formLibraryTitle, string contentTypeName, string contentTypeID)
        {
            #region Validation

            if (spObject is null)
            {
                throw new ArgumentNullException(FSGS.errorSPObjectNull
                    .Replace("{0}", "K2SPDocumentLibrariesFunctions")
                    .Replace("{1}", "GetFormLibraryTemplateFileUrl"));
            }
            if (spObject.SPWeb is null)
            {
                throw new ArgumentNullException(FSGS.errorSPWebNull
                    .Replace("{0}", "K2SPDocumentLibrariesFunctions")
                    .Replace("{1}", "GetFormLibraryTemplateFileUrl"));
            }
            if (string.IsNullOrEmpty(formLibraryTitle))
            {
                throw new ArgumentNullException(DSGS.errorFormTemplateTitleNull
                    .Replace("{0}", "GetFormLibraryTemplateFileUrl"));
            }
            if (string.IsNullOrEmpty(contentTypeName))
            {
                throw new ArgumentNullException(FSGS.errorContentTypeNameNull
                    .Replace("{0}", "K2SPDocumentLibrariesFunctions")
                    .Replace("{1}", "GetFormLibraryTemplateFileUrl"));
            }

            #endregion

            SPDocumentLibrary formLibrary = GetFormLibrary(spObject.SPWeb, formLibraryTitle);
            if (formLibrary is null)
            {
                throw new Exception(string.Format(Resources.Resource.errorLibraryNotFound, formLibraryTitle));
            }
            if (formLibrary.BaseTemplate != SPListTemplateType.XMLForm)
            {
                throw new Exception(string.Format(Resources.Resource.errorNotFormLibrary, formLibraryTitle));
            }

            SPContentType ct = GetContentType(formLibrary, contentTypeName, contentTypeID);
            if (ct is null)
            {
                throw new Exception(string.Format(Resources.Resource.errorFormLibraryContentTypeNotFound, contentTypeName));
            }

            // The URL is decoded and then re-escaped, so that encoded characters do not break the
            // absolute check. Absolute template URLs are returned unchanged, and relative ones are
            // made absolute against the site.
            if (Uri.IsWellFormedUriString(Uri.EscapeUriString(Uri.UnescapeDataString(ct.DocumentTemplateUrl)), UriKind.Absolute))
            {
                return ct.DocumentTemplateUrl;
            }

            return ct.ParentWeb.Site.MakeFullUrl(ct.DocumentTemplateUrl);
        }

        #region InfoPath Library Methods

        /// <summary>
        /// Add InfoPath Form Templates Library to the root site of the SharePoint web Url the user specifies.
        /// <para>If the library already exists it returns its location.</para>
        /// </summary>
        /// <param name="spObject">SharePoint Objects relating to a Web that can then be used to access Lists / Libraries.  Construct using K2SPSite or K2SPWeb</param>
        /// <param name="title">Library Title</param>
        /// <param name="description">Library Description</param>
        /// <returns>String of InfoPath Form Templates Library Url</returns>
        public static string AddIPFormTemplatesLibrary(SPObject spObject, string title, string description)
        {
            #region Validation

            if (spObject is null)
            {
                throw new ArgumentNullException(FSGS.errorSPObjectNull
                    .Replace("{0}", "K2SPDocumentLibrariesFunctions")
                    .Replace("{1}", "AddIPFormTemplatesLibrary"));
            }
            if (spObject.SPWeb is null)
            {
                throw new ArgumentNullException(FSGS.errorSPWebNull
                    .Replace("{0}", "K2SPDocumentLibrariesFunctions")
                    .Replace("{1}", "AddIPFormTemplatesLibrary"));
            }
            if (string.IsNullOrEmpty(title))
            {
                throw new ArgumentNullException(DSGS.errorFormTemplateTitleNull
                    .Replace("{0}", "AddIPFormTemplatesLibrary"));
            }

            #endregion

            // new Guid() equals Guid.Empty, which marks "not found" for the loop below.
            Guid guid = new Guid();
            // The library is always created at the root web, whatever web spObject points to, so
            // every subweb shares one library.
            SPWeb web = spObject.SPWeb.Site.RootWeb; //stick to the root to reduce duplications

            foreach (SPList list in web.Lists)
            {
                // The title match here is case-sensitive, unlike GetFormLibrary's. "Forms" and
                // "forms" therefore count as different libraries.
                if (list.Title.CompareTo(title) == 0)
                {
                    guid = list.ID;
                    break;
                }
            }
            if (guid == Guid.Empty)
            {
                // A plain document library is created, not a form library, and Lists.Add returns
                // its ID.
                guid = web.Lists.Add(title, description, SPListTemplateType.DocumentLibrary);
                web.Update();
            }

            // The returned address is the library's root folder made absolute with the site's
            // host.
            return web.Lists[guid].ParentWeb.Site.MakeFullUrl(web.Lists[guid].RootFolder.ServerRelativeUrl);
        }

        #endregion

        /// <summary>
        /// Check if user has specified permissions on provided list title
        /// </summary>
        /// <param name="spObject">SharePoint Objects relating to a Web that can then be used to access Lists / Libraries.  Construct using K2SPSite or K2SPWeb</param>
        /// <param name="ListTitle">List Title</param>
        /// <param name="Permissions">Permissions</param>
        /// <returns>True if user has permissions, False if user does not have permissions</returns>
        public static bool DoesUserHavePermissions(SPObject spObject, string ListTitle, SPBasePermissions Permissions)
        {
            // A list that is not a document library gives null from the cast, and the call then
            // throws.
            return (Shared.GetList(spObject, ListTitle) as SPDocumentLibrary).DoesUserHavePermissions(Permissions);
        }

        /// <summary>
        /// Get the form library, title is primary here, url is default
        /// </summary>
        /// <param name="web">The Web object</param>
        /// <param name="title">The library title</param>
        /// <returns>A SPDocumentLibrary with all defaults set</returns>
        private static SPDocumentLibrary GetFormLibrary(SPWeb web, string title)
        {
            //try by match title
            try
            {
                foreach (SPList list in web.Lists)
                {
                    // The first title match wins, ignoring case. A list with that title that is
                    // not a document library gives null.
                    if (string.Compare(list.Title, title, true) == 0)
                    {
                        return list as SPDocumentLibrary;
                    }
                }
                return null;
            }
            catch (UnauthorizedAccessException)
            {
                // Access errors while enumerating lists are re-raised with the form-library
                // message.
                throw new UnauthorizedAccessException(Resources.Resource.errorFormLibraryAccessDenied);
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Get the form library content type
        /// </summary>
        /// <param name="formLibrary">The form library</param>
        /// <param name="name">Name of the content type to find</param>
        /// <returns>The required content type</returns>
        private static SPContentType GetContentType(SPDocumentLibrary formLibrary, string name)
        {
            return GetContentType(formLibrary, name, null);
        }

        /// <summary>
        /// Get the form library content type
        /// </summary>
        /// <param name="formLibrary">The form library</param>
        /// <param name="name">Name of the content type to find</param>
        /// <param name="id">The ID of the content type</param>
        /// <returns>The required content type</returns>
        private static SPContentType GetContentType(SPDocumentLibrary formLibrary, string name, string id)
        {
            SPContentType contentType = null;
            // A non-empty ID takes precedence over the name for the lookup in the library.
            if (!string.IsNullOrEmpty(id))
            {
                SPContentTypeId cid = new SPContentTypeId(id);
                if (!(formLibrary.ContentTypes[cid] is null))
                {
                    contentType = formLibrary.ContentTypes[cid];
                }
            }
            else if (!(formLibrary.ContentTypes[name] is null))
            {
                contentType = formLibrary.ContentTypes[name];
            }

            // A name match in the root folder's unique content type order overrides any earlier
            // result. When several match, the last one is used.
            if (!(formLibrary.RootFolder.UniqueContentTypeOrder is null))
            {
                foreach (SPContentType ct in formLibrary.RootFolder.UniqueContentTypeOrder)
                {
                    if (string.Compare(ct.Name, name, true) == 0)
                    {
                        contentType = ct;
                    }
                }
            }

            return contentType;
        }

        private static SPContentType GetContentTypeById(SPDocumentLibrary formLibrary, string id)
        {
            SPContentType contentType = null;

            // The first library type whose parent has this ID is taken. For 0x010101 this finds
            // the library's copy of Form, whose own ID is longer.
            foreach (SPContentType ct in formLibrary.ContentTypes)
            {
                if (ct.Parent.Id.ToString() == id)
                {
                    contentType = ct;
                    break;
                }
            }

            // An exact ID match in the library overrides the parent match.
            if (!(formLibrary.ContentTypes[id] is null))
            {
                contentType = formLibrary.ContentTypes[id];
            }

            // A match in the unique content type order overrides both earlier results. When
            // several match, the last one is used.
            if (!(formLibrary.RootFolder.UniqueContentTypeOrder is null))
            {
                foreach (SPContentType ct in formLibrary.RootFolder.UniqueContentTypeOrder)
                {
                    if (ct.Id.ToString() == id)
                    {
                        contentType = ct;
                    }
                }
            }

            return contentType;
        }


        /// <summary>
        /// Convert True / False to DefaultItemOpen enumeration
        /// </summary>
        /// <param name="openInWeb"></param>
        /// <returns></returns>
        private static DefaultItemOpen GetDefaultItemOpenFromBool(bool openInWeb)
        {
            // True maps to opening in the browser. False maps to preferring the client.
            if (openInWeb)
            {
                return DefaultItemOpen.Browser;
            }
            else
            {
                return DefaultItemOpen.PreferClient;
            }
        }

        /// <summary>
        /// The ID of the built-in Form content type.
        /// </summary>
        private static string _formContentTypeID = "0x010101";
        #endregion

        #endregion

    }
}
