/*
 * Exposes SharePoint document-set operations as service-object methods and runs them.
 * DefineMethods builds seven method definitions from the library's field lists and registers them.
 * At run time Execute switches on the method's type and then on its name, reaching helpers that
 * build a DocumentSetFunctions over the inherited Context, List and ContentType. Most operations
 * identify a set by its LinkFilename input plus an optional Folder. Results come back as
 * DataTables, either built by the inherited buildReturnResultTable or as a one-row LinkToItem
 * table. When the service runs in dynamic mode, each registered method also takes a site URL
 * parameter.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using SourceCode.SharePoint.Client;
using SourceCode.SmartObjects.Client.Filters;
using SourceCode.SmartObjects.Services.ServiceSDK.Objects;
using Method = SourceCode.SmartObjects.Services.ServiceSDK.Objects.Method;
using Resources = SourceCode.SmartObjects.Services.SharePoint.Content.Resources;
using ServiceObjectHelper = SourceCode.SmartObjects.Services.SharePoint.Common.ServiceObjectHelper;
using RuntimeHelper = SourceCode.SmartObjects.Services.SharePoint.Common.RuntimeHelper;
using FilterObjects = SourceCode.SmartObjects.Services.SharePoint.Common.FilterObjects;

namespace SourceCode.SmartObjects.Services.SharePoint.Content
{
    /// <summary>
    /// Document-set variant of SmoSPDocument: it reuses the inherited field list, library and
    /// content type, and its DefineMethods override registers only the document-set methods below.
    /// </summary>
    public class SmoSPDocumentSet : SmoSPDocument
    {
        public const string BASEDOCUMENTSETID = "0x0120D520";

        /// <summary>
        /// Each of the three constructors forwards its arguments unchanged to SmoSPDocument and
        /// adds no state of its own.
        /// </summary>
        public SmoSPDocumentSet(ContentService broker, Context context, ServiceObject svcObject)
            : base(broker, context, svcObject)
        {
        }

        public SmoSPDocumentSet(ContentService broker, Context context,
            Microsoft.SharePoint.Client.List sourceLibrary)
            : base(broker, context, sourceLibrary)
        {
        }

        public SmoSPDocumentSet(ContentService broker, Context context,
            Microsoft.SharePoint.Client.List sourceLibrary, Microsoft.SharePoint.Client.ContentType contentType)
            : base(broker, context, sourceLibrary, contentType)
        {
        }

        #region DefineMethods

        /// <summary>
        /// The names given to these Method objects are the exact strings the call* helpers switch
        /// on; a definition whose name has no matching case makes Execute return null for it
        /// instead of failing.
        /// </summary>
        public override void DefineMethods(ServiceObject svcObj)
        {
            svcObj.Methods.Add(defineGetDocumentSetsMethod());
            svcObj.Methods.Add(defineCreateDocumentSetMethod());
            svcObj.Methods.Add(defineGetDocumentSetMethod());
            svcObj.Methods.Add(defineGetDocumentSetDocumentsMethod());
            svcObj.Methods.Add(defineUpdateDocumentSetMethod());
            svcObj.Methods.Add(defineRenameDocumentSetMethod());
            svcObj.Methods.Add(defineDeleteDocumentSetMethod());
        }


        /// <summary>
        /// List method: takes Recursive, LinkFilename and Folder as inputs, which act as search
        /// fields and, together with any method filter, narrow the sets returned by callListMethod.
        /// </summary>
        private Method defineGetDocumentSetsMethod()
        {
            var m = new Method("GetDocumentSets");

            m.Type = ServiceSDK.Types.MethodType.List;

            m.MetaData.DisplayName = Resources.label_GetDocumentSets;

            m.InputProperties.Add(ServiceObjectHelper.RecursiveProp(Resources.label_Recursive));

            #region Dyanmic Methods

            // The site URL parameter is added only when the service settings are dynamic; every
            // registered definition repeats this check.
            if (ContentService.Settings.Dynamic)
                m.MethodParameters.Add(ServiceObjectHelper.SiteUrlParameter());

            #endregion

            // First throws InvalidOperationException if the inherited field list has no
            // LinkFilename or Folder field, which aborts building the whole definition.
            var prop1 = SmoSPFields.First(dataField => dataField.InternalName.Equals("LinkFilename")).GetProperty();
            var prop2 = SmoSPFields.First(dataField => dataField.InternalName.Equals("Folder")).GetProperty();

            m.InputProperties.Add(prop1);
            m.InputProperties.Add(prop2);

            // Return columns come from a new SmoSPFields built for the content type rather than
            // from the inherited list, with the file-leaf and content-type identifier fields left
            // out.
            foreach (
                var f in
                    new SmoSPFields(ContentService, Context, ContentType)
                        .Where(f => !f.InternalName.Equals("FileLeafRef") && !f.InternalName.Equals("ContentType") &&
                                    !f.InternalName.Equals("ContentTypeId")))
                m.ReturnProperties.Add(f.GetProperty());

            // Folder is taken from the inherited field list and appended after the content-type
            // fields.
            m.ReturnProperties.Add(SmoSPFields.First(dataField => dataField.InternalName.Equals("Folder")).GetProperty());

            return m;
        }

        /// <summary>
        /// Read method for a single set: LinkFilename is the required key, Folder is an optional
        /// location, and every inherited field except FileLeafRef is returned.
        /// </summary>
        private Method defineGetDocumentSetMethod()
        {
            var m = new Method("GetDocumentSet");

            m.Type = ServiceSDK.Types.MethodType.Read;

            m.MetaData.DisplayName = Resources.label_GetDocumentSet;

            #region Dynamic Methods

            if (ContentService.Settings.Dynamic)
                m.MethodParameters.Add(ServiceObjectHelper.SiteUrlParameter());

            #endregion

            var keyProperty = SmoSPFields.First(dataField => dataField.InternalName.Equals("LinkFilename")).GetProperty();
            var prop2 = SmoSPFields.First(dataField => dataField.InternalName.Equals("Folder")).GetProperty();

            // callReadMethod depends on this rule, because it finds the LinkFilename input with
            // First and calls ToString on its value before any name check.
            m.Validation.RequiredProperties.Add(keyProperty);

            m.InputProperties.Add(keyProperty);
            m.InputProperties.Add(prop2);

            foreach (var f in SmoSPFields.Where(f => !f.InternalName.Equals("FileLeafRef")))
                m.ReturnProperties.Add(f.GetProperty());

            return m;
        }

        /// <summary>
        /// List method for the documents inside one set; every field is returned, and every field
        /// except the content-type and file-leaf fields is offered as an input.
        /// </summary>
        private Method defineGetDocumentSetDocumentsMethod()
        {
            var m = new Method("GetDocumentSetDocuments");

            m.Type = ServiceSDK.Types.MethodType.List;

            m.MetaData.DisplayName = Resources.label_GetDocumentsInDocumentSet;

            m.InputProperties.Add(ServiceObjectHelper.RecursiveProp(Resources.label_Recursive));

            #region Dynamic Methods

            if (ContentService.Settings.Dynamic)
                m.MethodParameters.Add(ServiceObjectHelper.SiteUrlParameter());

            #endregion

            var keyProperty = SmoSPFields.First(dataField => dataField.InternalName.Equals("LinkFilename")).GetProperty();

            // At run time only this key and Recursive reach GetDocumentSetDocuments;
            // callListMethod does not pass the other inputs declared here to it.
            m.Validation.RequiredProperties.Add(keyProperty);


            foreach (
                var f in
                    SmoSPFields.Where(
                        f =>
                            !f.InternalName.Equals("ContentType") && !f.InternalName.Equals("ContentTypeId") &&
                            !f.InternalName.Equals("FileLeafRef")))
                m.InputProperties.Add(f.GetProperty());


            foreach (var f in SmoSPFields)
                m.ReturnProperties.Add(f.GetProperty());


            return m;
        }

        /// <summary>
        /// Create method: input and required properties come from the content type's own field
        /// list, so the caller supplies the set's metadata and receives only its link.
        /// </summary>
        private Method defineCreateDocumentSetMethod()
        {
            var m = new Method("CreateDocumentSet");

            m.Type = ServiceSDK.Types.MethodType.Create;

            m.MetaData.DisplayName = Resources.label_CreateDocumentSet;

            #region Dynamic Methods

            if (ContentService.Settings.Dynamic)
                m.MethodParameters.Add(ServiceObjectHelper.SiteUrlParameter());

            #endregion


            var fields = new SmoSPFields(ContentService, Context, ContentType);

            // Every field the content type marks as required, apart from FileLeafRef, becomes a
            // required property of the method.
            foreach (
                var f in
                    fields.Where(f => f.Required.Equals(true) && !f.InternalName.Equals("FileLeafRef")))
                m.Validation.RequiredProperties.Add(f.GetProperty());

            // Only writable fields are offered as inputs: read-only, Computed and Lookup fields
            // and the content-type identifiers are removed, because their values come from
            // SharePoint itself.
            foreach (
                var f in
                    fields.Where(
                        f =>
                            !f.ReadOnly && !f.InternalName.Equals("FileLeafRef") && !f.TypeAsString.Equals("Computed") &&
                            !f.TypeAsString.Equals("Lookup") && !f.InternalName.Equals("ContentType") &&
                            !f.InternalName.Equals("ContentTypeId")))
                m.InputProperties.Add(f.GetProperty());

            // Folder picks the parent location for the new set, and the only return value is
            // LinkToItem, which matches the table built by BuildLinkToItemTable.
            m.InputProperties.Add(SmoSPFields.First(dataField => dataField.InternalName.Equals("Folder")).GetProperty());
            m.ReturnProperties.Add(
                SmoSPFields.First(smoField => smoField.InternalName.Equals("LinkToItem")).GetProperty());

            return m;
        }

        /// <summary>
        /// Update method: uses the same writable-field filter as create, but applies it to the
        /// inherited field list, and requires LinkFilename to find the set.
        /// </summary>
        private Method defineUpdateDocumentSetMethod()
        {
            var m = new Method("UpdateDocumentSet");

            m.Type = ServiceSDK.Types.MethodType.Update;

            m.MetaData.DisplayName = Resources.label_UpdateDocumentSet;

            #region Dynamic Methods

            if (ContentService.Settings.Dynamic)
                m.MethodParameters.Add(ServiceObjectHelper.SiteUrlParameter());

            #endregion   

            var keyProperty =
                SmoSPFields.First(dataField => dataField.InternalName.Equals("LinkFilename")).GetProperty();
            m.Validation.RequiredProperties.Add(keyProperty);

            foreach (
                var f in
                    SmoSPFields.Where(
                        f =>
                            !f.ReadOnly && !f.InternalName.Equals("FileLeafRef") && !f.TypeAsString.Equals("Computed") &&
                            !f.TypeAsString.Equals("Lookup") && !f.InternalName.Equals("ContentType") &&
                            !f.InternalName.Equals("ContentTypeId")))
                m.InputProperties.Add(f.GetProperty());

            m.ReturnProperties.Add(
                SmoSPFields.First(smoField => smoField.InternalName.Equals("LinkToItem")).GetProperty());

            return m;
        }

        /// <summary>
        /// Rename is registered as an Update type, so callUpdateMethods tells it apart from
        /// UpdateDocumentSet by its name alone.
        /// </summary>
        private Method defineRenameDocumentSetMethod()
        {
            var m = new Method("RenameDocumentSet");

            m.Type = ServiceSDK.Types.MethodType.Update;

            m.MetaData.DisplayName = Resources.label_RenameDocumentSet;

            #region Dynamic Methods

            if (ContentService.Settings.Dynamic)
                m.MethodParameters.Add(ServiceObjectHelper.SiteUrlParameter());

            #endregion   

            var keyProperty = SmoSPFields.First(dataField => dataField.InternalName.Equals("LinkFilename")).GetProperty();
            var prop2 = SmoSPFields.First(dataField => dataField.InternalName.Equals("Folder")).GetProperty();
            // executeRenameDocumentSet reads this property back under a fixed property name, so
            // that name and the one NewNameProp creates have to match.
            var newNameProperty = ServiceObjectHelper.NewNameProp(Resources.label_NewName);

            m.InputProperties.Add(keyProperty);
            m.InputProperties.Add(prop2);
            m.InputProperties.Add(newNameProperty);

            m.Validation.RequiredProperties.Add(keyProperty);
            m.Validation.RequiredProperties.Add(newNameProperty);

            m.ReturnProperties.Add(
                SmoSPFields.First(smoField => smoField.InternalName.Equals("LinkToItem")).GetProperty());

            return m;
        }

        /// <summary>
        /// Delete method: it declares no return properties, and callDeleteMethods returns no table
        /// for it.
        /// </summary>
        private Method defineDeleteDocumentSetMethod()
        {
            var m = new Method("DeleteDocumentSet");

            m.Type = ServiceSDK.Types.MethodType.Delete;

            m.MetaData.DisplayName = Resources.label_DeleteDocumentSet;

            #region Dynamic Methods

            if (ContentService.Settings.Dynamic)
                m.MethodParameters.Add(ServiceObjectHelper.SiteUrlParameter());

            #endregion   

            var keyProperty = SmoSPFields.First(dataField => dataField.InternalName.Equals("LinkFilename")).GetProperty();
            var prop2 = SmoSPFields.First(dataField => dataField.InternalName.Equals("Folder")).GetProperty();

            m.Validation.RequiredProperties.Add(keyProperty);

            m.InputProperties.Add(keyProperty);
            m.InputProperties.Add(prop2);

            return m;
        }

        private Method defineCopyDocumentSetMethod()
        {
            var m = new Method("CopyDocumentSet");

            m.Type = ServiceSDK.Types.MethodType.Read;

            m.MetaData.DisplayName = Resources.label_CopyDocumentSet;

            #region Dynamic Methods

            if (ContentService.Settings.Dynamic)
                m.MethodParameters.Add(ServiceObjectHelper.SiteUrlParameter());

            #endregion          
 
            var destSiteUrl = ServiceObjectHelper.DestinationSiteUrlProp(Resources.DestinationSiteUrl);
            var destList = ServiceObjectHelper.DestinationListTitleProp(Resources.DestinationList);
            var destFolderPath = ServiceObjectHelper.DestinationFolderPathProp(Resources.DestinationFolder);

            m.InputProperties.Add(destSiteUrl);
            m.Validation.RequiredProperties.Add(destSiteUrl);
            m.InputProperties.Add(destList);
            m.Validation.RequiredProperties.Add(destList);
            m.InputProperties.Add(destFolderPath);
            

            Property keyProperty = SmoSPFields.First(dataField => dataField.InternalName.Equals("LinkFilename")).GetProperty();
            Property prop2 = SmoSPFields.First(dataField => dataField.InternalName.Equals("Folder")).GetProperty();

            m.Validation.RequiredProperties.Add(keyProperty);

            m.InputProperties.Add(keyProperty);
            m.InputProperties.Add(prop2);

            m.ReturnProperties.Add(
                SmoSPFields.First(field => field.InternalName.Equals("LinkToItem")).GetProperty());

            return m;
        }

        private Method defineMoveDocumentSetMethod()
        {
            var m = new Method("MoveDocumentSet");

            m.Type = ServiceSDK.Types.MethodType.Read;

            m.MetaData.DisplayName = Resources.label_MoveDocumentSet;

            #region Dynamic Methods

            if (ContentService.Settings.Dynamic)
                m.MethodParameters.Add(ServiceObjectHelper.SiteUrlParameter());

            #endregion              

            Property keyProperty = SmoSPFields.First(dataField => dataField.InternalName.Equals("LinkFilename")).GetProperty();
            Property prop2 = SmoSPFields.First(dataField => dataField.InternalName.Equals("Folder")).GetProperty();

            

            var destSiteUrl = ServiceObjectHelper.DestinationSiteUrlProp(Resources.DestinationSiteUrl);
            var destList = ServiceObjectHelper.DestinationListTitleProp(Resources.DestinationList);
            var destFolderPath = ServiceObjectHelper.DestinationFolderPathProp(Resources.DestinationFolder);

            m.InputProperties.Add(keyProperty);
            m.Validation.RequiredProperties.Add(keyProperty);
            m.InputProperties.Add(prop2);

            m.InputProperties.Add(destSiteUrl);
            m.Validation.RequiredProperties.Add(destSiteUrl);
            m.InputProperties.Add(destList);
            m.Validation.RequiredProperties.Add(destList);
            m.InputProperties.Add(destFolderPath);


            m.ReturnProperties.Add(
                SmoSPFields.First(field => field.InternalName.Equals("LinkToItem")).GetProperty());

            return m;
        }

        #endregion

        #region Execute

        /// <summary>
        /// Dispatches first on method.Type and then, inside each helper, on method.Name. A type
        /// with no case leaves dt null. Any exception is rethrown as a plain Exception whose
        /// message is the resource format filled with the class name and the original exception's
        /// text; the original is not attached as InnerException.
        /// </summary>
        public DataTable Execute(Property[] inputs, RequiredProperties required, Property[] returns, Method method)
        {
            try
            {
                DataTable dt = null;

                switch (method.Type)
                {
                    case ServiceSDK.Types.MethodType.Create:

                        dt = callCreateMethod(inputs, returns, method);
                        break;
                    case ServiceSDK.Types.MethodType.Read:

                        dt = callReadMethod(inputs, returns, method);
                        break;
                    case ServiceSDK.Types.MethodType.Update:

                        dt = callUpdateMethods(inputs, returns, method);
                        break;
                    case ServiceSDK.Types.MethodType.Delete:

                        dt = callDeleteMethods(inputs, returns, method);
                        break;
                    case ServiceSDK.Types.MethodType.List:

                        dt = callListMethod(inputs, returns, method);
                        break;
                    case ServiceSDK.Types.MethodType.Execute:

                        dt = callExecuteMethod(inputs, method);
                        break;
                }

                return dt;
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format(Resources.error_ExecuteFailed, "SmoSPDocumentSet", ex));
            }
        }

        #region CallMethods

        /// <summary>
        /// Only CreateDocumentSet is handled here; any other Create-type name returns null.
        /// </summary>
        private DataTable callCreateMethod(Property[] inputs, Property[] returns, Method method)
        {
            DataTable dt = null;
            RuntimeField[] inputFields = RuntimeHelper.GetSearchFields(inputs);

            switch (method.Name)
            {
                case "CreateDocumentSet":

                        dt = executeCreateDocumentSet(inputs, inputFields, method.MethodParameters);
                    break;
            }
            return dt;
        }

        /// <summary>
        /// The key and folder are read before the name switch, so a Read call without a
        /// LinkFilename input throws InvalidOperationException from First before its name is
        /// checked.
        /// </summary>
        private DataTable callReadMethod(Property[] inputs, Property[] returns, Method method)
        {
            DataTable dt = null;
            var functions = new DocumentSetFunctions(Context, List, ContentType);
            string keyValue =
                inputs.First(input => input.Name.Equals("LinkFilename")).Value.ToString();
            string folder = GetFolderValue(inputs);

            switch (method.Name)
            {
                case "GetDocumentSet":

                    var item = functions.GetDocumentSet(keyValue, folder);     

                    // A missing set is reported twice: an error goes into the service package
                    // messages, and the exception that follows is wrapped by Execute.
                    if (item == null)
                    {
                        ContentService.ServicePackage.ServiceMessages.Add(Resources.error_DocumentSetNotFound,
                            ServiceSDK.Types.MessageSeverity.Error);
                        throw new Exception(Resources.error_DocumentSetNotFound);
                    }

                    // The single item is wrapped in a one-element array so that the same inherited
                    // table builder used by the list methods produces a one-row table.
                    dt = buildReturnResultTable(new[] {item}, returns);
                    break;
            }
            return dt;
        }

        /// <summary>
        /// Both update-type definitions come through here; UpdateDocumentSet receives no method
        /// parameters, while RenameDocumentSet does.
        /// </summary>
        private DataTable callUpdateMethods(Property[] inputs, Property[] returns, Method method)
        {
            DataTable dt = null;

            switch (method.Name)
            {
                case "UpdateDocumentSet":

                    dt = executeUpdateDocumentSet(inputs, returns);
                    break;
                case "RenameDocumentSet":

                    dt = executeRenameDocumentSet(inputs, returns, method.MethodParameters);
                    break;
            }
            return dt;
        }

        /// <summary>
        /// dt is never assigned here, so a delete call always yields null from Execute once it
        /// succeeds.
        /// </summary>
        private DataTable callDeleteMethods(Property[] inputs, Property[] returns, Method method)
        {
            DataTable dt = null;

            switch (method.Name)
            {
                case "DeleteDocumentSet":

                    executeDeleteDocumentSet(inputs, returns);
                    break;
            }
            return dt;
        }

        /// <summary>
        /// The row limit falls back to the DocumentsThrottle setting and recursion falls back to
        /// false when those inputs are absent; both, together with the folder and the search
        /// fields, are gathered before the name switch.
        /// </summary>
        private DataTable callListMethod(Property[] inputs, Property[] returns, Method method)
        {
            DataTable dt = null;
            var functions = new DocumentSetFunctions(Context, List, ContentType);
            RuntimeField[] searchFields = RuntimeHelper.GetSearchFields(inputs);
            var rowLimit = (uint) ServiceObjectHelper.GetPropertyValue("K2_Int_RowLimit", inputs,
                ContentService.Settings.DocumentsThrottle);
            var recursive = ServiceObjectHelper.GetPropertyValue("K2_Int_Recursive", inputs, false);
            var folder = GetFolderValue(inputs);

            switch (method.Name)
            {
                case "GetDocumentSets":

                    // The method filter is only turned into CAML for GetDocumentSets: the logical
                    // filter is converted using runtime fields built from the inputs and stored on
                    // functions before the query runs.
                    if (!string.IsNullOrEmpty(method.Filter))
                    {
                        LogicalFilter filter = FilterObjects.GetLogicalFilter(method.Filter);
                        var fields = RuntimeHelper.BuildBasicRuntimeFieldListFromProperties(inputs);
                        var filterString = new CAMLLogicalFilter(filter, fields);
                        functions.Filter = filterString;
                    }

                    dt = buildReturnResultTable(functions.GetDocumentSets(folder, searchFields, rowLimit, recursive),
                        returns);

                    break;
                case "GetDocumentSetDocuments":

                    // Here the key is read inside the case, so GetDocumentSets itself never needs
                    // a LinkFilename value.
                    string keyValue =
                        inputs.First(input => input.Name.Equals("LinkFilename")).Value.ToString();

                    dt = buildReturnResultTable(functions.GetDocumentSetDocuments(keyValue, recursive),
                        returns);
                    break;
            }
            return dt;
        }

        private DataTable callExecuteMethod(Property[] inputs, Method method)
        {
            var functions = new DocumentFunctions(Context, List);
            RuntimeField[] searchFields = RuntimeHelper.GetSearchFields(inputs);
            string keyValue =
                inputs.First(input => input.Name.Equals("FileLeafRef")).Value.ToString();
            string folder = GetFolderValue(inputs);
            return null;
        }

        #endregion

        #region BuildTables

        /// <summary>
        /// Builds a table named ResultSet with one LinkToItem row; the link is computed by the
        /// inherited GetLinkToDocumentSetValue from the item and the content type, then
        /// URL-escaped.
        /// </summary>
        private DataTable BuildLinkToItemTable(Microsoft.SharePoint.Client.ListItem item)
        {
            var dt = new DataTable("ResultSet");
            DataRow dr = dt.NewRow();
            dt.Columns.Add("LinkToItem");
            dr["LinkToItem"] = UrlFunctions.EscapeUrl(GetLinkToDocumentSetValue(item, ContentType));
            dt.Rows.Add(dr);

            return dt;
        }

        /// <summary>
        /// Appends one row to dt for a document. dt must already have a column for each return
        /// property name, because DataRow throws on an unknown column. A property left unmatched
        /// keeps the column's default value in the row.
        /// </summary>
        internal void createTableRowForFields(DataTable dt, FileInfoStruct document, Property[] returns)
        {
            DataRow dr = dt.NewRow();
            IEnumerable<string> requiredPropertieNames = returns.Select(returnProp => returnProp.Name);

            foreach (Property returnProp in
                returns)
            {
                // The field type is read from the SPField.Type metadata, or from typeasstring when
                // that entry is null; if both are null, ToString throws.
                if (((returnProp.MetaData.ServiceProperties["SPField.Type"] ??
                      returnProp.MetaData.ServiceProperties["typeasstring"])
                    .ToString()
                    .Equals("File")))
                {
                    // File-type properties hold the file's name together with its contents as a
                    // Base64 string, wrapped by FileProperty; the column receives that property's
                    // Value.
                    var fileProp = new FileProperty(document.File.Name);
                    fileProp.Content = Convert.ToBase64String(document.FileContents);

                    dr[returnProp.Name] = fileProp.Value;
                }
                else
                {
                    // Special fields are tried first; a plain field value is copied only when the
                    // list item actually holds a value under that property name.
                    if ((!AddSpecialFieldValue(document.ListItem, dr, returnProp)))
                    {
                        if (document.ListItem.FieldValues.ContainsKey(returnProp.Name))
                        {
                            AddFieldValue(dr, returnProp, document.ListItem);
                        }
                    }
                }
            }

            dt.Rows.Add(dr);
        }

        /// <summary>
        /// Same row-building steps for a CSOM File, but with no file-content branch;
        /// document.ListItemAllFields has to be loaded already, because CSOM throws on reading an
        /// unloaded property.
        /// </summary>
        internal void createTableRowForFields(DataTable dt, Microsoft.SharePoint.Client.File document,
            Property[] returns)
        {
            DataRow dr = dt.NewRow();
            IEnumerable<string> requiredPropertieNames = returns.Select(returnProp => returnProp.Name);

            foreach (Property returnProp in returns)
            {
                if (!(AddSpecialFieldValue(document.ListItemAllFields, dr, returnProp)))
                {
                    if (document.ListItemAllFields.FieldValues.ContainsKey(returnProp.Name))
                    {
                        AddFieldValue(dr, returnProp, document.ListItemAllFields);
                    }
                }
            }

            dt.Rows.Add(dr);
        }

        #endregion

        #region Execute Methods

        /// <summary>
        /// The folder comes straight from the Folder input, and the search fields are rebuilt from
        /// inputs to carry the new set's field values into CreateDocumentSet.
        /// </summary>
        private DataTable executeCreateDocumentSet(Property[] inputs, RuntimeField[] inputFields,
            MethodParameters methodParameters)
        {
            var dt = new DataTable("ResultSet");

            var functions = new DocumentSetFunctions(Context, List, ContentType);

            RuntimeField[] searchFields = RuntimeHelper.GetSearchFields(inputs);
            string folder = ServiceObjectHelper.GetPropertyValue("Folder", inputs);

            // The returned list item is turned directly into the LinkToItem result table that the
            // create definition declares.
            return BuildLinkToItemTable(functions.CreateDocumentSet(folder, searchFields));
        }

        /// <summary>
        /// Finds the set by LinkFilename and passes every input, as runtime fields, to
        /// UpdateDocumentSet; the updated item's link becomes the result.
        /// </summary>
        private DataTable executeUpdateDocumentSet(Property[] inputs, Property[] returnProperties)
        {
            var folders = new DocumentSetFunctions(Context, List, ContentType);
            RuntimeField[] inputFields = RuntimeHelper.GetSearchFields(inputs);
            string keyValue =
                inputs.First(input => input.Name.Equals("LinkFilename")).Value.ToString();
            string folder = "";


            return BuildLinkToItemTable(folders.UpdateDocumentSet(keyValue, folder, inputFields));
        }

        /// <summary>
        /// Deletes the set named by LinkFilename inside the folder resolved by GetFolderValue;
        /// nothing is returned, which matches the delete definition having no return properties.
        /// </summary>
        private void executeDeleteDocumentSet(Property[] inputs, Property[] returnProperties)
        {
            var functions = new DocumentSetFunctions(Context, List, ContentType);
            string keyValue =
                inputs.First(input => input.Name.Equals("LinkFilename")).Value.ToString();
            string folder = GetFolderValue(inputs);


            functions.DeleteDocumentSet(keyValue, folder);
        }


        /// <summary>
        /// Renames the set found by key and folder to the value of the new-name input, then returns
        /// the link of the item that comes back, so callers receive its new location.
        /// </summary>
        private DataTable executeRenameDocumentSet(Property[] inputs, Property[] returnProperties,
            MethodParameters methodParameters)
        {
            var functions = new DocumentSetFunctions(Context, List, ContentType);
            string keyValue =
                    inputs.First(input => input.Name.Equals("LinkFilename")).Value.ToString();
            string newName = ServiceObjectHelper.GetPropertyValue("K2_Int_NewName", inputs);
            string folder = GetFolderValue(inputs);

            return BuildLinkToItemTable(functions.RenameDocumentSet(keyValue, folder, newName));
        }

        #endregion

        #endregion
    }
}
