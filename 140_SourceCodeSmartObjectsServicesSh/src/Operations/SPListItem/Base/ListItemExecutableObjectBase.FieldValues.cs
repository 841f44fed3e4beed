/*
 * Copies special SharePoint list item fields into result DataRows and builds item, document and
 * document-set links from either a CSOM ListItem or a list of REST RuntimeFields. Each link
 * builder fills the placeholder tokens in a template string (LinkToItem, LinktoDocument or
 * LinktoDocumentSet) and then either escapes or unescapes the finished string. The special-field
 * methods handle a few fixed property names and then always pass the property on to the matching
 * service-defined handler. The lookup and user helpers join IDs and display values into
 * semicolon-separated strings. Their format depends on
 * SharePointService.Configuration.ParseLookupFieldValues and on the property's "isrelationship"
 * service property, and when parsing is on the display text goes to a companion "_Value" column.
 * The remaining methods run content approval, list a field's choices, and wrap results in one-row
 * "ResultSet" tables.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using SourceCode.SharePoint15.Client;
using SourceCode.SharePoint15.Client.CSOMFunctions;
using SourceCode.SharePoint15.Client.Shared.RegionalSettings;
using SourceCode.SmartObjects.Services.ServiceSDK.Objects;
using SourceCode.SmartObjects.Services.SharePoint.Properties;
using SourceCode.SmartObjects.Services.SharePoint15.Common;
using SourceCode.SmartObjects.Services.SharePoint15.Common.Constants;
using SourceCode.SmartObjects.Services.SharePoint15.Common.Extensions.System;
using SourceCode.SmartObjects.Services.SharePoint15.Common.Models.Definitions.Properties;
using Microsoft.SharePoint.Client;
using System.Configuration;
using System.Text;
using Microsoft.SharePoint.Client.Taxonomy;
using System.Reflection;

namespace SourceCode.SmartObjects.Services.SharePoint.Operations.SPListItem.Base
{
    public abstract partial class ListItemExecutableObjectBase
    {
        #region Functions

        /// <summary>
        /// REST counterpart of AddSpecialFieldValue. The returned flag comes only from
        /// AddServiceDefinedRESTFieldValue, so a column written by one of the branches below does
        /// not by itself make the result true.
        /// </summary>
        internal bool AddSpecialRESTFieldValue(List<RuntimeField> runtimeFields
            , DataRow newRow
            , Property prop
            , string listName
            , IOperationContext operationContext)
        {
            // This match is case-sensitive, while the LinkFilename and time zone branches below
            // ignore case.
            if (prop.Name.Equals("ContentType"))
            {
                var contentTypeNameRuntimeField = RuntimeHelper.GetRuntimeFieldByEntityPropertyName(runtimeFields, "ContentType");
                var contentTypeIdRuntimeField = RuntimeHelper.GetRuntimeFieldByEntityPropertyName(runtimeFields, "ContentTypeId");
                // Both runtime fields must be present, otherwise neither the ContentType column
                // nor the ContentTypeId column is touched.
                if (contentTypeNameRuntimeField != null && contentTypeIdRuntimeField != null)
                {
                    if (contentTypeIdRuntimeField.Value != null)
                    {
                        // The name is worked out from the content type ID string rather than read
                        // from a name field.
                        newRow[prop.Name] = RuntimeHelper.GetContentTypeNameFromStringId(contentTypeIdRuntimeField.Value.ToString());
                        newRow[prop.Name + "Id"] = contentTypeIdRuntimeField.Value;
                    }
                    else
                    {
                        // Only the Id column is written here; the ContentType name column keeps
                        // whatever it held before.
                        newRow[prop.Name + "Id"] = null;
                    }
                }
            }
            else if (prop.Name.Equals("LinkFilename", StringComparison.OrdinalIgnoreCase))
            {
                // FileLeafRef supplies the file name; when that field is missing or its value is
                // null, the LinkFilename column is left unset.
                var fileLeafRefRuntimeField = RuntimeHelper.GetRuntimeFieldByEntityPropertyName(runtimeFields, "FileLeafRef");
                if (fileLeafRefRuntimeField != null)
                {
                    if (fileLeafRefRuntimeField.Value != null)
                    {
                        newRow[prop.Name] = fileLeafRefRuntimeField.Value;
                    }
                }
            }
            else if (prop.Name.Equals("SharePoint_TimeZone", StringComparison.OrdinalIgnoreCase))
            {
                // Missing regional settings stop the row fill with an exception whose text
                // includes the site URL.
                if (Context.SharePointTimeZoneInfo == null)
                    throw new ArgumentNullException(string.Format(CultureInfo.InvariantCulture, SharePoint.Properties.Resources.error_SharePointRegionalSettingsNotFound,
                        Context.SiteUrl));

                //get ID from the time zone from the .NET time zone table
                newRow[prop.Name] = Context.SharePointTimeZoneInfo.DotNetTimeZoneId;
            }

            // This call runs for every property, so the service-defined handler can add to or
            // overwrite the columns set above.
            return AddServiceDefinedRESTFieldValue(runtimeFields, newRow, prop, listName, operationContext);
        }

        /// <summary>
        /// CSOM counterpart of AddSpecialRESTFieldValue. It returns true when either the
        /// ContentType branch here or AddServiceDefinedFieldValue reports that it set a value.
        /// </summary>
        internal bool AddSpecialFieldValue(ListItem listItem, DataRow newRow, Property prop)
        {
            // Only the ContentType branch sets this flag; the LinkFilename and time zone branches
            // write a column but leave it false.
            var isPropertyValueSet = false;

            if (prop.Name.Equals("ContentType"))
            {
                // The name is read only after checking that it was loaded on the client object,
                // because CSOM throws when an unloaded property is accessed. Otherwise the raw
                // ContentTypeId field value is used and the name column stays unset.
                if (listItem.ContentType.IsPropertyAvailable(SharePointContentType.Name))
                {
                    newRow[prop.Name] = listItem.ContentType.Name;
                    //we need this for the case of document sets
                    newRow[prop.Name + "Id"] = listItem.ContentType.Id.ToString();
                }
                else
                {
                    //we need this for the case of document sets
                    newRow[prop.Name + "Id"] = listItem["ContentTypeId"].ToString();
                }
                isPropertyValueSet = true;
            }
            else if (prop.Name.Equals("LinkFilename"))
            {
                // If the FileLeafRef value is null, ToString throws a NullReferenceException.
                newRow[prop.Name] = listItem["FileLeafRef"].ToString();
            }
            else if (prop.Name.Equals(PropertyDefinitions.SharePointTimeZone.Name))
            {
                // Unlike the REST path, this reads the time zone from SharePointRegionalSettings
                // instead of Context.
                if (SharePointRegionalSettings.SharePointTimeZoneInfo == null)
                    throw new ArgumentNullException(string.Format(CultureInfo.InvariantCulture, SharePoint.Properties.Resources.error_SharePointRegionalSettingsNotFound,
                        Context.SiteUrl));

                //get ID from the time zone from the .NET time zone table
                newRow[prop.Name] = SharePointRegionalSettings.SharePointTimeZoneInfo.DotNetTimeZoneId;
            }

            // This runs after whichever branch matched, including when none did.
            var isPropertyValueSetForSpecial = AddServiceDefinedFieldValue(listItem, newRow, prop);

            return isPropertyValueSet || isPropertyValueSetForSpecial;
        }

        /// <summary>
        /// Fills FULLWEBURL with the site URL from RemoveSubSite, LISTURL with the formatted
        /// server-relative URL of the parent list's root folder, and LISTITEMID with the item ID in
        /// invariant culture. The two return paths differ only in escaping. ParentList.RootFolder
        /// must be loaded on the item.
        /// </summary>
        internal string GetLinkToItemValue(ListItem listItem, bool escapeUrl)
        {
            if (escapeUrl)
            {
                return UrlFunctions.EscapeUrl(LinkToItem
                    .Replace(FULLWEBURL, UrlFunctions.RemoveSubSite(Context))
                    .Replace(LISTURL, UrlFunctions.GetFormattedRelativeUrl(listItem.ParentList.RootFolder.ServerRelativeUrl, false, false))
                    .Replace(LISTITEMID, listItem.Id.ToString(CultureInfo.InvariantCulture)));
            }

            return UrlFunctions.UnescapeUrl(LinkToItem
                .Replace(FULLWEBURL, UrlFunctions.RemoveSubSite(Context))
                .Replace(LISTURL, UrlFunctions.GetFormattedRelativeUrl(listItem.ParentList.RootFolder.ServerRelativeUrl, false, false))
                .Replace(LISTITEMID, listItem.Id.ToString(CultureInfo.InvariantCulture)));
        }

        /// <summary>
        /// REST version of GetLinkToItemValue. It returns null when no Id runtime field exists,
        /// uses Context.SiteUrl as it is instead of RemoveSubSite, and takes the list URL from the
        /// Id field's ParentListRelativeUrl.
        /// </summary>
        internal string GetLinkToRESTItemValue(List<RuntimeField> runtimeFields, bool escapeUrl)
        {
            var idRuntimeField = RuntimeHelper.GetRuntimeFieldByEntityPropertyName(runtimeFields, "Id");
            if (idRuntimeField == null)
            {
                return null;
            }

            if (escapeUrl)
            {
                return UrlFunctions.EscapeUrl(LinkToItem
                    .Replace(FULLWEBURL, Context.SiteUrl)
                    .Replace(LISTURL, UrlFunctions.GetFormattedRelativeUrl(idRuntimeField.ParentListRelativeUrl, false, false))
                    .Replace(LISTITEMID, idRuntimeField.Value.ToString()));
            }

            return UrlFunctions.UnescapeUrl(LinkToItem
                .Replace(FULLWEBURL, Context.SiteUrl)
                .Replace(LISTURL, UrlFunctions.GetFormattedRelativeUrl(idRuntimeField.ParentListRelativeUrl, false, false))
                .Replace(LISTITEMID, idRuntimeField.Value.ToString()));
        }

        /// <summary>
        /// Convenience overload that always returns the escaped form.
        /// </summary>
        internal string GetLinktoDocumentValue(ListItem listItem)
        {
            return GetLinktoDocumentValue(listItem, true);
        }

        /// <summary>
        /// Returns null when there is no FileRef runtime field. Only the escaped path uses the
        /// LinktoDocument template; the unescaped path returns the absolute URI built from
        /// Context.SiteUrl and FileRef.
        /// </summary>
        internal string GetLinkToRESTDocumentValue(List<RuntimeField> runtimeFields, bool escapeUrl)
        {
            var fileRefRF = RuntimeHelper.GetRuntimeFieldByEntityPropertyName(runtimeFields, "FileRef");
            if (fileRefRF == null)
            {
                return null;
            }

            // This is computed before the branch but used only by the unescaped return.
            var fileRef = new Uri(Context.SiteUrl).MergeUri(fileRefRF.Value.ToString());

            if (escapeUrl)
            {
                return UrlFunctions.EscapeUrl(LinktoDocument
                    .Replace(FULLWEBURL, UrlFunctions.RemoveSubSite(Context))
                    .Replace(DOCUMENTURL, UrlFunctions.GetFormattedRelativeUrl(fileRefRF.Value.ToString(), false, false)));
            }

            return UrlFunctions.UnescapeUrl(fileRef.ToString());
        }

        /// <summary>
        /// Builds the document link from the item's FileRef field value, which must be non-null for
        /// ToString to succeed.
        /// </summary>
        internal string GetLinktoDocumentValue(ListItem listItem, bool escapeUrl)
        {
            if (escapeUrl)
            {
                return UrlFunctions.EscapeUrl(LinktoDocument
                    .Replace(FULLWEBURL, UrlFunctions.RemoveSubSite(Context))
                    .Replace(DOCUMENTURL, UrlFunctions.GetFormattedRelativeUrl(listItem["FileRef"].ToString(), false, false)));
            }

            return UrlFunctions.UnescapeUrl(LinktoDocument
                .Replace(FULLWEBURL, UrlFunctions.RemoveSubSite(Context))
                .Replace(DOCUMENTURL, UrlFunctions.GetFormattedRelativeUrl(listItem["FileRef"].ToString(), false, false)));
        }

        /// <summary>
        /// Unlike the ListItem overload, this also passes the site URL through GetFormattedUrl and
        /// formats the file's ServerRelativeUrl with the two-argument GetFormattedRelativeUrl
        /// overload.
        /// </summary>
        internal string GetLinktoDocumentValue(File file, bool escapeUrl)
        {
            if (escapeUrl)
            {
                return UrlFunctions.EscapeUrl(LinktoDocument
                    .Replace(FULLWEBURL, UrlFunctions.GetFormattedUrl(UrlFunctions.RemoveSubSite(Context), false))
                    .Replace(DOCUMENTURL, UrlFunctions.GetFormattedRelativeUrl(file.ServerRelativeUrl, false)));
            }

            return UrlFunctions.UnescapeUrl(LinktoDocument
                .Replace(FULLWEBURL, UrlFunctions.GetFormattedUrl(UrlFunctions.RemoveSubSite(Context), false))
                .Replace(DOCUMENTURL, UrlFunctions.GetFormattedRelativeUrl(file.ServerRelativeUrl, false)));
        }

        /// <summary>
        /// Approves or changes the moderation state of one item using the ID, _ModerationComments
        /// and _ModerationStatus inputs.
        /// </summary>
        internal void ExecuteApproveContent(IList<Property> inputs)
        {
            var listItemFunctions = new ListItemFunctions(Context, List);

            // First throws InvalidOperationException when there is no "ID" input (the name match
            // is case-sensitive), and int.Parse throws FormatException on a non-numeric value.
            var listItemId = int.Parse(inputs.First(input => input.Name.Equals("ID")).Value.ToString(), CultureInfo.InvariantCulture);
            var comment = ServiceObjectHelper.GetPropertyValue("_ModerationComments", inputs);
            var status = ServiceObjectHelper.GetPropertyValue("_ModerationStatus", inputs);
            // The status is parsed ignoring case. Enum.Parse throws on null or on an unknown name,
            // and it also accepts a numeric string.
            var contentApprovalStatus = (ContentApprovalTypes)Enum.Parse(typeof(ContentApprovalTypes), status, true);

            listItemFunctions.ApproveContent(listItemId, comment, contentApprovalStatus);
        }

        /// <summary>
        /// Reads the name from the "lookupparentfield" service property two parents above the
        /// method. The "as" cast gives null when that value is not a string.
        /// </summary>
        internal DataTable ExecuteGetFieldMetaData(Method method)
        {
            var listName = method.Parent.Parent.MetaData.ServiceProperties["lookupparentfield"] as string;
            return ExecuteGetFieldMetaData(listName);
        }

        /// <summary>
        /// The given name is both the key passed to GetListFieldMetaData and the name of the
        /// result's first column. When no metadata comes back, the table is returned with its two
        /// columns and no rows.
        /// </summary>
        internal DataTable ExecuteGetFieldMetaData(string listInternalName)
        {
            var listFunctions = new ListFunctions(this._context);

            using (var choicesDataTable = new DataTable("ResultSet"))
            {
                // With an invariant locale, the table's sorting and comparisons do not depend on
                // the server culture.
                choicesDataTable.Locale = CultureInfo.InvariantCulture;
                DataRow dataRow = null;
                var multiChoiceField = listFunctions.GetListFieldMetaData(this.List, listInternalName);

                // Add the columns to the data table
                choicesDataTable.Columns.Add(new DataColumn(listInternalName));
                choicesDataTable.Columns.Add(new DataColumn("IsDefault", typeof(bool)));

                if (multiChoiceField != null)
                {
                    // Create the rows for the data table
                    foreach (var choice in multiChoiceField.Choices)
                    {
                        dataRow = choicesDataTable.NewRow();
                        dataRow[listInternalName] = choice;
                        dataRow["IsDefault"] = false;

                        // The default is matched ignoring case. For choices "Red" and "Blue" with
                        // default "red", only the Red row gets IsDefault true. A null DefaultValue
                        // marks no row.
                        if (choice.Equals(multiChoiceField.DefaultValue, StringComparison.OrdinalIgnoreCase))
                        {
                            dataRow["IsDefault"] = true;
                        }

                        choicesDataTable.Rows.Add(dataRow);
                    }
                }

                return choicesDataTable;
            }
        }

        /// <summary>
        /// Builds a single-row table; the link is stored unescaped no matter how the caller built
        /// it.
        /// </summary>
        internal static DataTable BuildFilenameAndLinkResultTable(string linkFilename, string linkToItem)
        {
            using (var resultSet = new DataTable("ResultSet"))
            {
                resultSet.Locale = CultureInfo.InvariantCulture;
                var dataRow = resultSet.NewRow();

                resultSet.Columns.Add("LinkFilename");
                resultSet.Columns.Add("LinkToItem");

                dataRow["LinkFilename"] = linkFilename;
                dataRow["LinkToItem"] = UrlFunctions.UnescapeUrl(linkToItem);
                resultSet.Rows.Add(dataRow);
                return resultSet;
            }
        }

        /// <summary>
        /// Same as BuildFilenameAndLinkResultTable with a leading ID column; the ID is stored as an
        /// invariant-culture string.
        /// </summary>
        internal static DataTable BuildIdAndFilenameAndLinkResultTable(int itemId, string linkFilename, string linkToItem)
        {
            using (var resultSet = new DataTable("ResultSet"))
            {
                resultSet.Locale = CultureInfo.InvariantCulture;
                var dataRow = resultSet.NewRow();

                resultSet.Columns.Add("ID");
                resultSet.Columns.Add("LinkFilename");
                resultSet.Columns.Add("LinkToItem");

                dataRow["ID"] = itemId.ToString(CultureInfo.InvariantCulture);
                dataRow["LinkFilename"] = linkFilename;
                dataRow["LinkToItem"] = UrlFunctions.UnescapeUrl(linkToItem);
                resultSet.Rows.Add(dataRow);
                return resultSet;
            }
        }

        /// <summary>
        /// Adds the note field value.
        /// </summary>
        /// <param name="newRow">The new row.</param>
        /// <param name="prop">The prop.</param>
        /// <param name="fieldValue">The field value.</param>
        private static void AddNoteFieldValue(DataRow newRow, Property prop, string fieldValue)
        {
            // Only values containing a div class attribute are candidates for unwrapping; any
            // other value is stored unchanged.
            if (fieldValue.Contains("div class="))
            {
                //Get app config from the right path (inherited as well as in the source code located file, either DLL or local app.config)
                var config = ConfigurationManager.OpenExeConfiguration(Assembly.GetExecutingAssembly().Location);

                // bool.Parse throws ArgumentNullException when the RemoveSPNoteXMLWrapper setting
                // is missing, and FormatException when it is not true or false.
                var removeXMLWrapper = bool.Parse(config.AppSettings.Settings["RemoveSPNoteXMLWrapper"]?.Value);

                if (removeXMLWrapper)
                {
                    // Cuts everything up to and including the first '>', then the last six
                    // characters, which is the length of a closing div tag. For example, a value
                    // of a div with class x around Hello becomes "Hello</div>" and then "Hello".
                    fieldValue = fieldValue.Remove(0, fieldValue.IndexOf(">", StringComparison.Ordinal) + 1);
                    fieldValue = fieldValue.Remove(fieldValue.Length - 6, 6);
                }
            }
            newRow[prop.Name] = fieldValue;
        }

        private static void AddBusinessDataValue(DataRow newRow, Property prop, ListItem listItem, object fieldValue)
        {
            // Indexing this service property and calling ToString throws when the property is
            // absent.
            var relatedFieldInternalName = prop.MetaData.ServiceProperties["relatedfieldinternalname"].ToString();
            // This placeholder is written when the related field is missing. It is also passed to
            // ParseLookupField when the related field exists but its value is null.
            var propNameID = "<" + Resources.Invalid + ">";
            if (listItem.FieldValues.ContainsKey(relatedFieldInternalName))
            {
                var relatedFieldInternalNameValue = listItem[relatedFieldInternalName];
                if (relatedFieldInternalNameValue != null)
                {
                    // Joins the related value and the field value with ";#". For example, related
                    // "12" and value "ABC" give "12;#ABC".
                    propNameID = relatedFieldInternalNameValue.ToString() + ";#" + fieldValue.ToString();
                }
                RuntimeHelper.ParseLookupField(SharePointService.Configuration.ParseLookupFieldValues, newRow, prop.Name, propNameID, fieldValue.ToString());
            }
            else
            {
                newRow[prop.Name] = propNameID;
            }
        }

        /// <summary>
        /// Adds the field lookup value multi.
        /// </summary>
        /// <param name="newRow">The new row.</param>
        /// <param name="prop">The prop.</param>
        /// <param name="fieldValue">The field value.</param>
        private static void AddFieldLookupValueMulti(DataRow newRow, Property prop, object fieldValue, bool isLookupThresholdSafe = false)
        {
            // With ParseLookupFieldValues on, IDs and values collect separately, for example
            // "1;2;" and "A;B;". With it off, both go into one string as "1;#A;2;#B;". A
            // fieldValue that is not a FieldLookupValue array makes the foreach throw a
            // NullReferenceException.
            var propID = string.Empty;
            var propName = string.Empty;
            var propSB = new StringBuilder();
            var propValueSB = new StringBuilder();
            var fieldLookupValues = fieldValue as FieldLookupValue[];
            var isPropertyRelationship = false;

            // Any value other than true or false (in any letter case) makes bool.Parse throw
            // FormatException.
            if (prop.MetaData.ServiceProperties["isrelationship"] != null)
            {
                isPropertyRelationship =
                    bool.Parse(
                        prop.MetaData.ServiceProperties["isrelationship"].ToString().ToLower(CultureInfo.InvariantCulture));
            }

            foreach (var fieldLookupValue in fieldLookupValues)
            {
                if (SharePointService.Configuration.ParseLookupFieldValues)
                {
                    //Add ID
                    propSB.Append(fieldLookupValue.LookupId);
                    propSB.Append(";");

                    //Add VALUE
                    propValueSB.Append(fieldLookupValue.LookupValue);
                    propValueSB.Append(";");
                }
                else
                {
                    propSB.Append(fieldLookupValue.LookupId);
                    propSB.Append(";#");
                    propSB.Append(fieldLookupValue.LookupValue);
                    propSB.Append(";");
                }
            }

            // propValueSB is only filled when parsing is on, so with parsing off propName stays
            // empty.
            if (propValueSB.Length > 0)
            {
                //remove the last semi-colon
                propName = propValueSB.ToString();
                propName = propName.Length > 0 ? propName.Substring(0, propName.Length - 1) : "";
            }

            // A relationship property stores the IDs, or the combined ID;#value string when
            // parsing is off, with the trailing ';' removed. A non-relationship property stores
            // only the display values, which are empty when parsing is off.
            if (isPropertyRelationship)
            {
                //remove the last semi-colon
                propID = propSB.ToString();
                propID = propID.Length > 0 ? propID.Substring(0, propID.Length - 1) : "";

                newRow[prop.Name] = propID;

                // Threshold-safe callers get no _Value column, even when parsing is on.
                if (SharePointService.Configuration.ParseLookupFieldValues && !isLookupThresholdSafe)
                {
                    newRow[prop.Name + "_Value"] = propName;
                }
            }
            else
            {
                newRow[prop.Name] = propName;
            }
        }

        /// <summary>
        /// Each associated runtime field is one selected entry, and its own associated fields carry
        /// that entry's Id, Title and related values. Returns without writing anything when there
        /// are no entries.
        /// </summary>
        private static void AddFieldLookupValueMultiREST(DataRow newRow, Property prop, RuntimeField runtimeField, bool isUserMultiField, bool isLookupThresholdSafe = false)
        {
            //there are no associated fields, so there is nothing to work out for this
            if (runtimeField.AssociatedRuntimeFields == null || runtimeField.AssociatedRuntimeFields.Count <= 0)
            {
                return;
            }

            var propID = new StringBuilder();
            var propValue = new StringBuilder();
            var propableKey = new StringBuilder();

            //If this field has a left INNER JOIN table specified in the advanced settings (Lookup Table & Lookup Columns columns)
            //the EntityPropertyName need to be get always from the serviceProperties, not the MetadataProperty -- yes confusing
            var entityPropertyName = string.Empty;
            if (prop.MetaData.ServiceProperties["entitypropertyname"] != null)
            {
                entityPropertyName = prop.MetaData.ServiceProperties["entitypropertyname"].ToString();
            }

            // For user fields with parsing on, IDs such as "5;6" go to the column and titles such
            // as "Ann;Bob" go to _Value. With parsing off, both go into the column as
            // "5;#Ann;6;#Bob", provided each entry lists Id before Title.
            if (isUserMultiField)
            {
                foreach (var rf in runtimeField.AssociatedRuntimeFields)
                {
                    foreach (var assRuntimeField in rf.AssociatedRuntimeFields)
                    {
                        if (assRuntimeField.EntityPropertyName.Equals("Id"))
                        {
                            //Add ID
                            propID.Append(assRuntimeField.Value);
                            // With parsing off, the ";#" separator joins this ID to the title that
                            // follows it.
                            propID.Append(SharePointService.Configuration.ParseLookupFieldValues ? ";" : ";#");
                        }
                        else if (assRuntimeField.EntityPropertyName.Equals("Title"))
                        {
                            if (SharePointService.Configuration.ParseLookupFieldValues)
                            {
                                //Add VALUE
                                propValue.Append(assRuntimeField.Value);
                                propValue.Append(";");
                            }
                            else
                            {
                                //Add ID
                                propID.Append(assRuntimeField.Value);
                                propID.Append(";");
                            }
                        }
                    }
                }

                //remove the last semi-colon
                var propx = propID.ToString();
                // Drops the single trailing separator, and leaves an empty string when nothing was
                // collected.
                propx = propx.Length > 0 ? propx.Substring(0, propx.Length - 1) : "";

                newRow[prop.Name] = propx;

                if (SharePointService.Configuration.ParseLookupFieldValues && !isLookupThresholdSafe)
                {
                    //remove the last semi-colon
                    var propytemp = propValue.ToString();
                    propytemp = propytemp.Length > 0 ? propytemp.Substring(0, propytemp.Length - 1) : "";

                    newRow[prop.Name + "_Value"] = propytemp;
                }

                return;
            }

            // This is read only for non-user fields; user fields never consult isrelationship.
            var isPropertyRelationship = false;

            if (prop.MetaData.ServiceProperties["isrelationship"] != null)
            {
                isPropertyRelationship =
                    bool.Parse(
                        prop.MetaData.ServiceProperties["isrelationship"].ToString().ToLower(CultureInfo.InvariantCulture));
            }

            foreach (var rf in runtimeField.AssociatedRuntimeFields)
            {
                foreach (var assRuntimeField in rf.AssociatedRuntimeFields)
                {
                    // Id and Title are matched case-sensitively. Here the separator is ";"
                    // whatever the parse setting is.
                    if (assRuntimeField.EntityPropertyName.Equals("Id"))
                    {
                        //Add ID
                        propID.Append(assRuntimeField.Value);
                        propID.Append(";");
                    }
                    else if (assRuntimeField.EntityPropertyName.Equals("Title"))
                    {
                        //Add VALUE
                        propValue.Append(assRuntimeField.Value);
                        propValue.Append(";");
                    }
                    else if (assRuntimeField.EntityPropertyName.Equals(entityPropertyName, StringComparison.OrdinalIgnoreCase))
                    {
                        propableKey.Append(assRuntimeField.Value);
                        propableKey.Append(";");
                    }
                }
            }

            // A relationship property stores the IDs, plus titles in _Value when parsing is on and
            // the caller is not threshold-safe. Otherwise the column gets the titles.
            if (isPropertyRelationship)
            {
                //remove the last semi-colon
                var propidb = propID.ToString();
                propidb = propidb.Length > 0 ? propidb.Substring(0, propidb.Length - 1) : "";

                newRow[prop.Name] = propidb;

                if (SharePointService.Configuration.ParseLookupFieldValues && !isLookupThresholdSafe)
                {
                    //remove the last semi-colon
                    var propvalue = propValue.ToString();
                    propvalue = propvalue.Length > 0 ? propvalue.Substring(0, propvalue.Length - 1) : "";

                    newRow[prop.Name + "_Value"] = propvalue;
                }
            }
            else
            {
                //remove the last semi-colon
                var propvaluetemp = propValue.ToString();
                propvaluetemp = propvaluetemp.Length > 0 ? propvaluetemp.Substring(0, propvaluetemp.Length - 1) : "";

                newRow[prop.Name] = propvaluetemp;
            }
        }

        /// <summary>
        /// Adds the field lookup value.
        /// </summary>
        /// <param name="newRow">The new row.</param>
        /// <param name="prop">The prop.</param>
        /// <param name="fieldValue">The field value.</param>
        private static void AddFieldLookupValue(DataRow newRow, Property prop, object fieldValue)
        {
            // The hard cast throws InvalidCastException for a value of another type. A null value
            // passes the cast and then fails when LookupValue or LookupId is read.
            var fieldLookupValue = (FieldLookupValue)fieldValue;
            var isPropertyRelationship = false;

            if (prop.MetaData.ServiceProperties["isrelationship"] != null)
            {
                isPropertyRelationship =
                    bool.Parse(
                        prop.MetaData.ServiceProperties["isrelationship"].ToString().ToLower(CultureInfo.InvariantCulture));
            }

            // The ID is formatted in invariant culture; ParseLookupField decides from the parse
            // setting how the ID and value are written.
            if (isPropertyRelationship)
                RuntimeHelper.ParseLookupField(SharePointService.Configuration.ParseLookupFieldValues, newRow, prop.Name, fieldLookupValue.LookupId.ToString(CultureInfo.InvariantCulture), fieldLookupValue.LookupValue);
            else
                newRow[prop.Name] = fieldLookupValue.LookupValue;
        }

        /// <summary>
        /// Adds the field user value multi.
        /// </summary>
        /// <param name="newRow">The new row.</param>
        /// <param name="prop">The prop.</param>
        /// <param name="fieldValue">The field value.</param>
        private static void AddFieldUserValueMulti(DataRow newRow, Property prop, object fieldValue)
        {
            // The ID string is always written, whatever the isrelationship setting. With parsing
            // on, the names go to _Value, except for the lookup display-column property named
            // below, where they overwrite the IDs in the same column.
            var fieldUserValues = fieldValue as FieldUserValue[];

            var propID = string.Empty;
            var propName = string.Empty;
            var propSB = new StringBuilder();
            var propNameSB = new StringBuilder();

            foreach (var fieldLookupValue in fieldUserValues)
            {
                if (SharePointService.Configuration.ParseLookupFieldValues)
                {
                    //Add ID
                    propSB.Append(fieldLookupValue.LookupId);
                    propSB.Append(";");

                    //Add VALUE
                    propNameSB.Append(fieldLookupValue.LookupValue);
                    propNameSB.Append(";");
                }
                else
                {
                    propSB.Append(fieldLookupValue.LookupId);
                    propSB.Append(";#");
                    propSB.Append(fieldLookupValue.LookupValue);
                    propSB.Append(";");
                }
            }

            //remove the last semi-colon
            propID = propSB.ToString();
            // For users 3 and 8 with parsing off this gives "3;#Name3;8;#Name8", and with parsing
            // on it gives "3;8".
            propID = propID.Length > 0 ? propID.Substring(0, propID.Length - 1) : "";

            newRow[prop.Name] = propID;

            if (SharePointService.Configuration.ParseLookupFieldValues)
            {
                //remove the last semi-colon
                propName = propNameSB.ToString();
                propName = propName.Length > 0 ? propName.Substring(0, propName.Length - 1) : "";

                // The comparison ignores case.
                if (prop.Name.Equals("K2_Int_LookupDisplayColumnValue", StringComparison.InvariantCultureIgnoreCase))
                {
                    newRow[prop.Name] = propName;
                }
                else
                {
                    newRow[prop.Name + "_Value"] = propName;
                }
            }
        }

        /// <summary>
        /// FULLWEBURL is the configured site URL plus the root folder path with its last segment
        /// removed: "/sites/a/Lists/Docs" becomes "/sites/a/Lists". A path without '/' makes Remove
        /// throw ArgumentOutOfRangeException. FOLDERURL joins FileDirRef and FileLeafRef.
        /// </summary>
        internal static string GetLinkToDocumentSetValue(ListItem listItem, ContentType docSetCT, bool escapeUrl)
        {
            if (escapeUrl)
            {
                return UrlFunctions.EscapeUrl(LinktoDocumentSet
                    .Replace(FULLWEBURL, (SharePointService.Configuration.SiteUrl + listItem.ParentList.RootFolder.ServerRelativeUrl.Remove(listItem.ParentList.RootFolder.ServerRelativeUrl.LastIndexOf('/'))))
                    .Replace(LISTNAME, listItem.ParentList.RootFolder.Name)
                    .Replace(CONTENTTYPENAME, docSetCT.Name)
                    .Replace(LISTITEMID, listItem.Id.ToString(CultureInfo.InvariantCulture))
                    .Replace(LISTID, listItem.ParentList.Id.ToString())
                    .Replace(FOLDERURL, (listItem.FieldValues["FileDirRef"].ToString() + "/" + listItem.FieldValues["FileLeafRef"].ToString())));
            }

            return UrlFunctions.UnescapeUrl(LinktoDocumentSet
                .Replace(FULLWEBURL, (SharePointService.Configuration.SiteUrl + listItem.ParentList.RootFolder.ServerRelativeUrl.Remove(listItem.ParentList.RootFolder.ServerRelativeUrl.LastIndexOf('/'))))
                .Replace(LISTNAME, listItem.ParentList.RootFolder.Name)
                .Replace(CONTENTTYPENAME, docSetCT.Name)
                .Replace(LISTITEMID, listItem.Id.ToString(CultureInfo.InvariantCulture))
                .Replace(LISTID, listItem.ParentList.Id.ToString())
                .Replace(FOLDERURL, (listItem.FieldValues["FileDirRef"].ToString() + "/" + listItem.FieldValues["FileLeafRef"].ToString())));
        }

        /// <summary>
        /// Returns null when the URL is empty. The "as" cast gives null for a value that is not a
        /// FieldUrlValue, and reading Url then throws. The unescaped form is "link, description".
        /// </summary>
        internal static object GetUrlFieldValue(object fieldValue, bool escapeUrl)
        {
            object propertyValue = null;
            var hyperlinkProperty = new HyperlinkProperty();

            var fieldValueAsUrl = fieldValue as FieldUrlValue;

            if (fieldValueAsUrl.Url.Length > 0)
            {
                hyperlinkProperty.Display = fieldValueAsUrl.Description;
                hyperlinkProperty.Link = fieldValueAsUrl.Url;
                if (escapeUrl)
                {
                    propertyValue = UrlFunctions.EscapeUrl(hyperlinkProperty.Value.ToString());
                }
                else
                {
                    propertyValue = UrlFunctions.UnescapeUrl(hyperlinkProperty.Link) + ", " + hyperlinkProperty.Display;
                }
            }
            return propertyValue;
        }

        /// <summary>
        /// Url and Description are matched by internal name ignoring case, and a later duplicate
        /// overwrites an earlier one. Unlike GetUrlFieldValue, this never returns null for an empty
        /// link.
        /// </summary>
        internal static object GetUrlFieldValueREST(RuntimeField runtimeField, bool escapeUrl)
        {
            var hyperlinkProperty = new HyperlinkProperty();

            if (runtimeField.AssociatedRuntimeFields != null && runtimeField.AssociatedRuntimeFields.Count > 0)
            {
                foreach (var assRuntimeField in runtimeField.AssociatedRuntimeFields)
                {
                    if (assRuntimeField.InternalName.Equals("Url", StringComparison.OrdinalIgnoreCase))
                    {
                        hyperlinkProperty.Link = assRuntimeField.Value.ToString();
                    }

                    if (assRuntimeField.InternalName.Equals("Description", StringComparison.OrdinalIgnoreCase))
                    {
                        hyperlinkProperty.Display = assRuntimeField.Value.ToString();
                    }

                }
            }

            if (!escapeUrl)
            {
                return UrlFunctions.UnescapeUrl(hyperlinkProperty.Link) + ", " + hyperlinkProperty.Display;
            }

            return UrlFunctions.EscapeUrl(hyperlinkProperty.Value.ToString());
        }

        /// <summary>
        /// Gets the folder value.
        /// </summary>
        /// <param name="inputs">The inputs.</param>
        internal static string GetFolderValue(IList<Property> inputs)
        {
            // Takes the first "Folder" input with a non-null value; the name match is
            // case-sensitive. When there is none, the result is an empty string.
            var folderProperty = inputs.Where(input => input.Name == "Folder")
                .Where(input => input.Value != null)
                .ToList();

            string folderUrl = string.Empty;
            
            if (folderProperty.Any())
            {
                folderUrl = folderProperty.First().Value.ToString();
            }

            // Trimming comes before unescaping, so " Shared%20Docs " is trimmed to "Shared%20Docs"
            // before it is unescaped.
            folderUrl = folderUrl.Trim();

            //We always try unescape because some languages get double escaped
            return UrlFunctions.UnescapeUrl(folderUrl);
        }

        #endregion
    }
}
