using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Microsoft.SharePoint.Client;

namespace SourceCode.SharePoint.Client
{
    /// <summary>
    /// A manager class for handling the logic for 
    /// interacting with SharePoint Lists.
    /// </summary>
    public partial class ListItemBaseFunctions : ListBaseFunctions
    {
        #region member variables

        private List _list;

        #endregion

        #region properties

        /// <summary>
        /// Gets the <see cref="Microsoft.SharePoint.Client.List"/> that we are working with.
        /// </summary>
        internal Microsoft.SharePoint.Client.List List
        {
            get { return _list; }
        }

        /// <summary>
        /// Allows us to apply a CAMLLogicalFilter to all queries.
        /// </summary>
        public CAMLLogicalFilter Filter { get; set; }

        #endregion

        #region constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="ListItemBaseFunctions"/> class.
        /// </summary>
        /// <param name="context">The context.</param>
        /// <param name="list">The list.</param>
        public ListItemBaseFunctions (Context context, Microsoft.SharePoint.Client.List list)
            : base (context)
        {
            _list = list;
        }


        /// <summary>
        /// Initializes a new instance of the <see cref="ListItemBaseFunctions"/> class.
        /// </summary>
        /// <param name="context">The context.</param>
        /// <param name="listTitle">The list title.</param>
        public ListItemBaseFunctions (Context context, String listTitle)
            : base(context)
        {
            // This constructor loads the list by title at once. The other constructor takes a list
            // that the caller has already obtained.
            _list = this.Context.ClientContext.Web.Lists.GetByTitle(listTitle);
            this.loadList(_list);
        }

        #endregion constructor

        #region internal methods

        #region CRUD (Read methods)

        /// <summary>
        /// Gets the list items.
        /// </summary>
        /// <param name="contentType">Type of the content.</param>
        /// <param name="fields">The fields.</param>
        /// <param name="folder">The folder.</param>
        /// <param name="includeFile">if set to <c>true</c> [include file].</param>
        /// <param name="rowLimit">The row limit.</param>
        /// <param name="recursiveAll">if set to <c>true</c> [recursive all].</param>
        /// <returns>Microsoft.SharePoint.Client.ListItem[]</returns>
        internal ListItem[] getListItems (ContentType contentType, RuntimeField[] fields, String folder, bool includeFile, uint rowLimit, bool recursiveAll)
        {
            #region create our CAMLQuery

            CamlQueryFunctions camlQueryFunctions = new CamlQueryFunctions ();

            // The list's fields must be loaded before CreateCamlQuery and the per-field Include
            // loop below, both of which read List.Fields.
            Context.ClientContext.Load (List, l => l.Fields);
            Context.ClientContext.ExecuteQuery ();


            CamlQuery camlQuery = camlQueryFunctions.CreateCamlQuery (rowLimit, fields, "BeginsWith", this.List, folder, recursiveAll, this.Filter);

            #endregion create our CAMLQuery

            #region create our query

            // let's start our query
            IQueryable<ListItem> query = List.GetItems (camlQuery).IncludeWithDefaultProperties (li => li.ContentType);

            if (includeFile)
            {
                // Each Concat adds another projection of the same query, so with this option every
                // item also brings back its File.
                query = query.AsQueryable ().Concat (query.Include (li => li.File));
            }

            // let's add each field dynamically
            foreach (Field field in this.List.Fields)
            {
                query = query.AsQueryable ().Concat (
                    query.Include (li => li[field.Title]));
            }

            #endregion create our query

            #region pull back the list items

            // pull back the resulting items
            IEnumerable<ListItem> listItems = Context.ClientContext.LoadQuery (query);
            Context.ClientContext.ExecuteQuery ();

            // format all the datetime fields back to local time
            foreach (ListItem item in listItems)
            {
                // Dates come back in UTC and are converted to local time before the items are
                // returned.
                this.formatDateTimeFieldValues (item);
            }

            return listItems.ToArray ();

            #endregion pull back the list items
        }

        /// <summary>
        /// Gets the list items.
        /// </summary>
        /// <param name="fields">The fields.</param>
        /// <param name="folder">The folder.</param>
        /// <param name="includeFile">if set to <c>true</c> [include file].</param>
        /// <param name="rowLimit">The row limit.</param>
        /// <param name="fsoType">Type of the fso.</param>
        /// <param name="recursiveAll">if set to <c>true</c> [recursive all].</param>
        /// <returns>Microsoft.SharePoint.Client.ListItem[]</returns>
        internal ListItem[] getListItems (RuntimeField[] fields, String folder, bool includeFile, uint rowLimit, FileSystemObjectType fsoType, bool recursiveAll)
        {
            #region create our CAMLQuery

            CamlQueryFunctions camlQueryFunctions = new CamlQueryFunctions ();

            // Fields are loaded before the CAML query and the Include loop, which both depend on
            // them.
            Context.ClientContext.Load (List, l => l.Fields);
            Context.ClientContext.ExecuteQuery ();


            CamlQuery camlQuery = camlQueryFunctions.CreateCamlQuery (rowLimit, fields, "BeginsWith", this.List, folder, recursiveAll, this.Filter);

            #endregion create our CAMLQuery

            #region create our query

            // let's start our query
            IQueryable<ListItem> query = List.GetItems (camlQuery).IncludeWithDefaultProperties (li => li.ContentType).Where (li => li.FileSystemObjectType == fsoType);

            if (includeFile)
            {
                query = query.AsQueryable ().Concat (query.Include (li => li.File));
            }

            // let's add each field dynamically
            foreach (Field field in this.List.Fields)
            {
                query = query.AsQueryable ().Concat (
                    query.Include (li => li[field.Title]));
            }

            #endregion create our query

            #region pull back the list items

            // pull back the resulting items
            IEnumerable<ListItem> listItems = Context.ClientContext.LoadQuery (query);
            Context.ClientContext.ExecuteQuery ();

            // format all the datetime fields back to local time
            foreach (ListItem item in listItems)
            {
                // Dates are converted from UTC to local time here as well, matching the other
                // overload.
                this.formatDateTimeFieldValues (item);
            }

            return listItems.ToArray ();

            #endregion pull back the list items
        }

        #endregion CRUD (Read methods)

        #region CRUD (Update methods)

        /// <summary>
        /// Updates the metadata fields.
        /// </summary>
        /// <param name="listItem">The list item.</param>
        /// <param name="contentType">Type of the content.</param>
        /// <param name="metadataFields">The metadata fields.</param>
        internal void updateMetadataFields (ListItem listItem, ContentType contentType, RuntimeField[] metadataFields)
        {
            // A content type given here is set before the field values, so a ContentType field in
            // metadataFields can still override it later.
            if (contentType != null)
            {
                listItem["ContentTypeId"] = contentType.Id;
            }

            if (metadataFields != null && metadataFields.Count() > 0)
            {
                // LinkFilename maps to FileLeafRef, which renames the file. It is set apart from
                // the field loop because the loop only writes fields that match by internal name.
                IEnumerable<RuntimeField> simpleFields = metadataFields.Where (rtf => rtf.InternalName.Equals ("LinkFilename"));
                if (simpleFields.Count () > 0)
                {
                    listItem["FileLeafRef"] = simpleFields.First ().Value;
                }

                // Without a content type, every list field can be written; with one, only the
                // fields of that content type.
                if (contentType == null)
                {
                    updateFieldValue (listItem, metadataFields, List.Fields);
                }
                else
                {
                    updateFieldValue (listItem, metadataFields, contentType.Fields);
                }
            }
        }

        /// <summary>
        /// Approves the content of a given list item.
        /// </summary>
        /// <param name="listItem">The list.</param>
        /// <param name="approverComments">The approver comments.</param>
        /// <param name="type">The content approval status for the list item.</param>
        internal void approveContent (ListItem listItem, String approverComments, ContentApprovalTypes type)
        {
            listItem["_ModerationStatus"] = (int)type;
            listItem["_ModerationComments"] = approverComments;

            listItem.Update ();

            Context.ClientContext.ExecuteQuery ();
        }

        /// <summary>
        /// Updates the field value.
        /// </summary>
        /// <param name="listItem">The list item.</param>
        /// <param name="metadataFields">The metadata fields.</param>
        /// <param name="fields">The fields.</param>
        private void updateFieldValue (ListItem listItem, RuntimeField[] metadataFields, FieldCollection fields)
        {
            bool allDayEvent = false;

            // get allDayEvent if it was in our fields
            if (metadataFields.Any (item => item.InternalName.Equals ("fAllDayEvent")))
            {
                // The all-day flag is read first so every DateTime field in the batch is handled
                // in the same mode, whatever order the fields come in. A value other than "true"
                // or "false" throws an exception.
                if (!Boolean.TryParse (metadataFields.Where (item => item.InternalName.Equals ("fAllDayEvent")).First ().Value.ToString (), out allDayEvent))
                {
                    throw new ArgumentException (string.Format (Resources.error_InputValueWrongFormat, "'All Day Event'"));
                }
            }

            // each field in our listItem
            foreach (Field field in fields)
            {
                // ensure the field is neither read only nor hidden
                if (!field.ReadOnlyField && !field.Hidden)
                {
                    // what input fields match internal names to our list
                    IEnumerable<RuntimeField> inputFields = metadataFields.Where (rtf => rtf.InternalName.Equals (field.InternalName));
                    // If an internal name is supplied more than once, only the first entry is
                    // used.
                    if (!inputFields.Count ().Equals (0))
                    {
                        // get the input field
                        RuntimeField inputField = inputFields.First ();

                        // update our field
                        if (inputField.InternalName.Equals ("ContentType"))
                        {
                            // get the ContentType by name to set its ID
                            Microsoft.SharePoint.Client.ContentType contentType = this.getContentType (inputField.Value.ToString ());
                            listItem["ContentTypeId"] = contentType.Id;
                        }
                        else
                        {
                            this.assignFieldValue (listItem, inputField, allDayEvent);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Assigns the field value, dependent upon what field is incomming.
        /// </summary>
        /// <param name="listItem">The list item.</param>
        /// <param name="inputField">The input field.</param>
        /// <param name="allDayEvent">if set to <c>true</c> [all day event].</param>
        private void assignFieldValue (ListItem listItem, RuntimeField inputField, bool allDayEvent)
        {
            switch (inputField.TypeAsString)
            {
                case "DateTime":
                    this.assignDateTimeValue (listItem, inputField, allDayEvent);
                    break;

                case "BusinessData":
                    this.assignBusinessDataValue (listItem, inputField);
                    break;

                case "Lookup":
                    this.assignLookupFieldType (listItem, inputField);
                    break;

                case "LookupMulti":
                    this.assignLookupFieldTypeMulti (listItem, inputField);
                    break;

                case "TaxonomyFieldType":
                    this.assignTaxonomyFieldType (listItem, inputField);
                    break;

                case "TaxonomyFieldTypeMulti":
                    this.assignTaxonomyFieldTypeMulti (listItem, inputField);
                    break;

                case "User":
                    this.assignUserFieldType (listItem, inputField);
                    break;

                case "UserMulti":
                    this.assignUserFieldTypeMulti (listItem, inputField);
                    break;

                case "Recurrence":
                    this.assignRecurrence (listItem, inputField);
                    break;

                case "MultiChoice":
                    // MultiChoice values are separated by ';', and empty entries are kept, so
                    // "a;b;" gives ["a", "b", ""].
                    string[] values = inputField.Value.ToString ().Split (new char[] { ';' });
                    listItem[inputField.InternalName] = values;
                    break;

                case "AllDayEvent":
                    this.assignAllDayEvent (listItem, inputField);
                    break;


                default:
                    listItem[inputField.InternalName] = inputField.Value;
                    break;
            }
        }

        /// <summary>
        /// Assigns the all day event.
        /// </summary>
        /// <param name="listItem">The list item.</param>
        /// <param name="inputField">The input field.</param>
        private void assignAllDayEvent (ListItem listItem, RuntimeField inputField)
        {
            listItem[inputField.InternalName] = inputField.Value;

            // Reassigning both dates to their own values makes them go out with the all-day flag
            // in the same update, as assignDateTimeValue does for EndDate.
            listItem["EventDate"] = listItem["EventDate"];

            listItem["EndDate"] = listItem["EndDate"];
        }

        /// <summary>
        /// Assigns the recurrence.
        /// </summary>
        /// <param name="listItem">The list item.</param>
        /// <param name="inputField">The input field.</param>
        private void assignRecurrence (ListItem listItem, RuntimeField inputField)
        {
            bool isXml = false;

            try
            {
                XElement.Parse (inputField.Value.ToString ());
                isXml = true;
            }
            catch
            {
                isXml = false;
            }

            // Only input that parses as XML turns the item into a recurring event. Any other value
            // is ignored silently and the field is left unchanged.
            if (isXml)
            {
                listItem[inputField.InternalName] = 1;
                listItem["RecurrenceData"] = inputField.Value;
                listItem["EventType"] = 1;
                // Every call writes a fresh UID, so re-saving a recurrence gives the event a new
                // identifier.
                listItem["UID"] = Guid.NewGuid ();
            }
        }

        /// <summary>
        /// Assigns the date time value.
        /// </summary>
        /// <param name="listItem">The list item.</param>
        /// <param name="inputField">The input field.</param>
        /// <param name="allDayEvent">if set to <c>true</c> [all day event].</param>
        private void assignDateTimeValue (ListItem listItem, RuntimeField inputField, bool allDayEvent)
        {
            // not so elegant, but this fixes the issue for Calendar Events.
            // yes, EndDate always equals EventDate + 1, so if we update our 
            // EventDate, we need to then update our EndDate, even with the
            // same value, otherwise the dates will be overwritten by SharePoint.
            if (inputField.InternalName.Equals ("EndDate", StringComparison.InvariantCultureIgnoreCase) &&
                listItem.FieldValues.ContainsKey ("EventDate"))
            {
                // Reassigning EventDate to its own value marks it as changed in the same update as
                // EndDate. The comment above says that without this the server overwrites the
                // dates on calendar events.
                listItem["EventDate"] = listItem["EventDate"];
            }

            if (allDayEvent)
            {
                // For all-day events the value is moved forward one day and truncated to midnight,
                // with no UTC conversion. For example, 2020-03-04 15:30 becomes 2020-03-05 00:00.
                listItem[inputField.InternalName] = DateTime.Parse (inputField.Value.ToString ()).AddDays (1).Date;
            }
            else
            {
                // Other dates are taken as machine-local time and sent as UTC. This mirrors
                // formatDateTimeFieldValues, which converts UTC back to local time on read.
                listItem[inputField.InternalName] = TimeZoneInfo.ConvertTimeToUtc (DateTime.Parse (inputField.Value.ToString ()), TimeZoneInfo.Local);
            }
        }

        /// <summary>
        /// Assigns the business data value.
        /// </summary>
        /// <param name="listItem">The list item.</param>
        /// <param name="inputField">The input field.</param>
        /// <exception cref="System.ArgumentException"></exception>
        private void assignBusinessDataValue (ListItem listItem, RuntimeField inputField)
        {
            string dataValue = inputField.Value.ToString ();

            if (!dataValue.Contains (";#"))
            {
                throw new ArgumentException (string.Format (Resources.error_InvalidCommaHashDataValue, System.Xml.XmlConvert.EncodeName ("<BdcIdentity>"), System.Xml.XmlConvert.EncodeName ("<Value>")));
            }

            // split our string into our parameters to set our field
            String[] values = dataValue.Split (new char[] { ';', '#' });

            // Data holds the name of the second field, the one that receives the identity part.
            listItem[inputField.Data] = values.GetValue (0).ToString ();                                // received value from lookup key, "BdcIdentity".
            listItem[inputField.InternalName] = values.GetValue (2).ToString ();                        // received value from lookup key, "Value".
        }

        /// <summary>
        /// Assigns the lookup field value.
        /// </summary>
        /// <param name="listItem">The list item.</param>
        /// <param name="inputField">The input field.</param>
        private void assignLookupFieldType (ListItem listItem, RuntimeField inputField)
        {
            int intValue = -1;
            // A non-integer lookup value is ignored silently, and the field keeps its previous
            // value.
            if (Int32.TryParse (inputField.Value.ToString (), out intValue))
            {
                listItem[inputField.InternalName] = intValue;
            }
        }

        /// <summary>
        /// Assigns the lookup field value multi.
        /// </summary>
        /// <param name="listItem">The list item.</param>
        /// <param name="inputField">The input field.</param>
        private void assignLookupFieldTypeMulti (ListItem listItem, RuntimeField inputField)
        {
            String[] splitValues = inputField.Value.ToString ().Split (new char[] { ';' });
            List<FieldLookupValue> flvs = new List<FieldLookupValue> (splitValues.Length);

            foreach (String value in splitValues)
            {
                // Empty parts, such as the one after a trailing ';', are skipped. Any other part
                // that is not an integer makes int.Parse throw.
                if (!string.IsNullOrEmpty (value))
                {
                    FieldLookupValue flv = new FieldLookupValue ();
                    flv.LookupId = int.Parse (value);
                    flvs.Add (flv);
                }
            }

            listItem[inputField.InternalName] = flvs.ToArray ();
        }

        /// <summary>
        /// Assigns the taxonomy field value.
        /// </summary>
        /// <param name="listItem">The list item.</param>
        /// <param name="inputField">The input field.</param>
        /// <exception cref="System.ArgumentException"></exception>
        private void assignTaxonomyFieldType (ListItem listItem, RuntimeField inputField)
        {
            TaxonomyFunctions taxonomyFunctions = new TaxonomyFunctions (Context);

            // we should get a string guid
            Term term = taxonomyFunctions.GetTerm (new Guid (inputField.Value.ToString ()), System.Globalization.CultureInfo.CurrentCulture.LCID);

            // this is required to update the NTEXT field in the TaxonomyField.
            String noteFieldTitle = getFieldByTitleOrInternalName (this._list, inputField.InternalName, true).Title + "_0";
            String noteFieldInternalName = getFieldByTitleOrInternalName (this._list, noteFieldTitle, true).InternalName;

            // if term returned an actual term
            if (!term.Id.Equals (Guid.Empty))
            {
                listItem[noteFieldInternalName] = term.Label + "|" + term.Id.ToString ();
            }
        }

        /// <summary>
        /// Assigns the taxonomy field value multi.
        /// </summary>
        /// <param name="listItem">The list item.</param>
        /// <param name="inputField">The input field.</param>
        private void assignTaxonomyFieldTypeMulti (ListItem listItem, RuntimeField inputField)
        {
            TaxonomyFunctions taxonomyFunctions = new TaxonomyFunctions (Context);
            String noteValues = string.Empty;

            List<Object> objs = new List<object> ();

            // need to get a string guid or string of guid;guid;guid
            String inputFieldValue = inputField.Value.ToString ();
            List<Term> terms = new List<Term> ();

            // this is required to update the NTEXT field in the TaxonomyField.
            String noteFieldTitle = getFieldByTitleOrInternalName (this._list, inputField.InternalName, true).Title + "_0";
            String noteFieldInternalName = this.getFieldByTitleOrInternalName (this._list, noteFieldTitle, true).InternalName;

            // If it contains ";" and doesn't contain "#;" then we have more than one MMD
            // NOTE: We use "#;" because if we're passing a string that has entries that contain a path, they will
            // be separated by a ";#".  The "#" is part of the path separator so we shouldn't check for a single ";".
            // Example:  String has ";" and not "#;".   13b4cae6-324c-4563-9fd1-92a3b663bf00;0dec529a-a882-429a-afe9-b3050efa947e;1c98ddb2-6ccb-4f47-8977-534ab45cd2f9
            // Example:  String has ";" and "#;".  1638;#QA;#ca318fa7-857d-4634-b5c1-8c8b0689f71e;#QA LVL 1;#4c57f4e9-c477-4941-8c13-9d272be39c8b;#
            if ((inputFieldValue.Contains (";")) && (!inputFieldValue.Contains ("#;")))
            {
                //Split it on the ";".
                foreach (String guid in inputFieldValue.Split (new char[] { ';' }))
                {
                    Term term = taxonomyFunctions.GetTerm (new Guid (guid), System.Globalization.CultureInfo.CurrentCulture.LCID);
                    terms.Add (term);
                    // Each term is written as "Label|Id;", so the result keeps a trailing ';'. For
                    // example, two terms give "A|g1;B|g2;".
                    noteValues += term.Label + "|" + term.Id.ToString () + ";";
                }
            }
            else
            {
                Term term = taxonomyFunctions.GetTerm (new Guid (inputField.Value.ToString ()), System.Globalization.CultureInfo.CurrentCulture.LCID);
                terms.Add (term);
                noteValues = term.Label + "|" + term.Id.ToString ();
            }

            // add the terms to our objs list.
            if (terms.Count > 0)
            {
                foreach (Term term in terms)
                {
                    objs.Add (term.Label + "|" + term.Id.ToString ());
                }
            }

            listItem[noteFieldInternalName] = noteValues;
        }

        /// <summary>
        /// Assigns the user field value.
        /// </summary>
        /// <param name="listItem">The list item.</param>
        /// <param name="inputField">The input field.</param>
        internal void assignUserFieldType (ListItem listItem, RuntimeField inputField)
        {
            object obj = inputField.Value;

            // id
            if (obj.GetType ().Equals (typeof (FieldUserValue)))
            {
                obj = (obj as FieldUserValue).LookupId;
            }
            else
            {
                obj = this.getUserId (obj.ToString ());
            }

            listItem[inputField.InternalName] = obj;
        }

        /// <summary>
        /// Assigns the user field value multi.
        /// </summary>
        /// <param name="listItem">The list item.</param>
        /// <param name="inputField">The input field.</param>
        internal void assignUserFieldTypeMulti (ListItem listItem, RuntimeField inputField)
        {
            // As in the lookup version, empty parts, such as the one after a trailing ';', are
            // skipped.
            string[] splitValues = inputField.Value.ToString ().Split (new char[] { ';' });
            List<FieldUserValue> fuvs = new List<FieldUserValue> (splitValues.Length);

            foreach (String value in splitValues)
            {
                if (string.IsNullOrEmpty (value))
                {
                    continue;
                }

                FieldUserValue flv = new FieldUserValue ();

                flv.LookupId = this.getUserId (value);
                fuvs.Add (flv);
            }

            listItem[inputField.InternalName] = fuvs.ToArray ();
        }

        #endregion CRUD (Update methods)

        internal List<RuntimeField> addFieldsToRecreate (ListItem item, FieldCollection destFields)
        {
            List<RuntimeField> fields = new List<RuntimeField> ();

            foreach (Field field in destFields)
            {
                //Filter out the RO or hidden fields. Need to filter out lookupmulti with no value.
                if (!field.ReadOnlyField && !field.Hidden && !field.FieldTypeKind.Equals (FieldType.Attachments) && !(field.InternalName.Equals ("ContentType")) && item.FieldValues.ContainsKey (field.InternalName) && item[field.InternalName] != null)
                {
                    switch (field.TypeAsString)
                    {
                        case "LookupMulti":
                            {
                                //Build one large string of the lookup terms
                                string multiLookupTerms = string.Empty;
                                foreach (Microsoft.SharePoint.Client.FieldLookupValue fval in item[field.InternalName] as Microsoft.SharePoint.Client.FieldLookupValue[])
                                {
                                    // Lookup values are joined as "id;" entries. For example, ids
                                    // 4 and 9 give "4;9;", which assignLookupFieldTypeMulti splits
                                    // back, ignoring the trailing empty part.
                                    multiLookupTerms = multiLookupTerms + fval.LookupId.ToString () + ";";
                                }
                                //Set the RuntimeField data if we have anything
                                if (!string.IsNullOrEmpty (multiLookupTerms))
                                {
                                    fields.Add (new RuntimeField (field, multiLookupTerms));
                                }   
                                
                            }
                            break;
                        default:
                            {
                                fields.Add (new RuntimeField (field, item[field.InternalName]));
                            }
                            break;
                    }
                }
            }

            return fields;
        }

        /// <summary>
        /// Restores the versions.
        /// </summary>
        /// <param name="file">The file.</param>
        /// <param name="versionLabel">The version label.</param>
        internal void restoreVersion (Microsoft.SharePoint.Client.File file, string versionLabel)
        {
            file.Versions.RestoreByLabel (versionLabel);
            Context.ClientContext.ExecuteQuery ();
        }

        /// <summary>
        /// Deletes the versions.
        /// </summary>
        /// <param name="file">The file.</param>
        /// <param name="versionLabel">The version label.</param>
        internal void deleteVersion (Microsoft.SharePoint.Client.File file, string versionLabel)
        {
            file.Versions.DeleteByLabel (versionLabel);
            Context.ClientContext.ExecuteQuery ();
        }

        /// <summary>
        /// Deletes all versions.
        /// </summary>
        /// <param name="file">The file.</param>
        internal void deleteAllVersions (Microsoft.SharePoint.Client.File file)
        {
            file.Versions.DeleteAll ();
            Context.ClientContext.ExecuteQuery ();
        }

        /// <summary>
        /// Deletes the minor versions; keeps major versions.
        /// </summary>
        /// <param name="file">The file.</param>
        internal void deleteMinorVersions (Microsoft.SharePoint.Client.File file)
        {
            List<string> versionsToBeDeleted = new List<string> ();

            foreach (FileVersion fv in this.getVersions (file))
            {
                // The part after the first '.' is the minor number. For example, "3.2" is deleted
                // and "3.0" is kept. A label with no '.' makes GetValue(1) throw.
                if (Convert.ToInt32 (fv.VersionLabel.Split ('.').GetValue (1).ToString ()) > 0)
                {
                    versionsToBeDeleted.Add (fv.VersionLabel);
                }
            }

            // Labels are collected first and the deletes are queued afterwards, so a single
            // ExecuteQuery sends them all.
            foreach (string versionLabel in versionsToBeDeleted)
            {
                file.Versions.DeleteByLabel (versionLabel);
            }

            Context.ClientContext.ExecuteQuery ();
        }

        #endregion

        #region private functions

        /// <summary>
        /// Gets the user id from the user value.
        /// </summary>
        /// <param name="userString">The user string.</param>
        /// <returns>System.Int32.</returns>
        /// <exception cref="System.Exception">User Not Found</exception>
        private int getUserId (string userString)
        {
            int id = -1;

            if (userString.Contains (";#"))
            {
                // Splitting on the characters ';' and '#' takes the part before ";#". For example,
                // "12;#Jane" gives 12.
                return Int32.Parse (userString.Split (";#".ToCharArray ()).GetValue (0).ToString ());
            }

            // a simple number in our string
            if (int.TryParse (userString, out id))
            {
                return id;
            }

            UserGroupFunctions userGroupFunctions = new UserGroupFunctions (Context);

            // a login name: domain\loginname || claims indicator
            if (userString.Contains ('\\') || userString.Contains ('@'))
            {
                return userGroupFunctions.GetUserFromLoginName (userString).Id;
            }

            // a user display name
            var user = userGroupFunctions.FindUserFromDisplayName (userString);

            if (user == null)
            {
                throw new Exception (string.Format (Resources.error_UserNotFound, userString));
            }

            return user.Id;
        }

        /// <summary>
        /// Formats the date time value from UTC to time zone the visitor is in.
        /// </summary>
        /// <param name="listItem">The list item.</param>
        /// <returns>Microsoft.SharePoint.Client.ListItem.</returns>
        private ListItem formatDateTimeFieldValues (ListItem listItem)
        {
            object obj = null;

            // let's replace any UTC datetime fields with a local-time time zone
            for (int i = 0; i < listItem.FieldValues.Count; i++)
            {
                // The loop goes by index because writing to FieldValues while a foreach enumerates
                // it would invalidate the enumerator.
                obj = listItem.FieldValues.ElementAt (i).Value;

                // Only values stored as DateTime are treated as UTC and converted. Each value goes
                // through ToString and Parse, which drops anything below whole seconds.
                if (obj != null && obj.GetType ().Equals (typeof (DateTime)))
                {
                    listItem.FieldValues[listItem.FieldValues.ElementAt (i).Key] = TimeZoneInfo.ConvertTimeFromUtc (DateTime.Parse (obj.ToString ()), TimeZoneInfo.Local);
                }
            }

            return listItem;
        }

        #endregion private functions
    }
}
