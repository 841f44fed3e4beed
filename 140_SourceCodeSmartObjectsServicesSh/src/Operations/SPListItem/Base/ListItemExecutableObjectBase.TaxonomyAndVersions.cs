/*
 * Converts SharePoint attachments and list-item field values into DataTable rows, and defines the
 * service-object methods for working with item versions. Attachment rows get absolute links built
 * from the web's scheme and host plus each file's server-relative URL. Field values go through
 * AssignFromTypeAsString, which dispatches on the property's "typeasstring" service property to
 * boolean, note, multichoice, number, taxonomy or plain text handling. Lookup, user and taxonomy
 * values pass through RuntimeHelper.ParseLookupField, guided by the ParseLookupFieldValues
 * setting. The define*Method builders read the list's base type to decide the id field, whether
 * Folder is an optional input and whether check-in comments are returned.
 */
using Microsoft.SharePoint.Client;
using Microsoft.SharePoint.Client.Taxonomy;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SourceCode.SharePoint15.Client;
using SourceCode.SharePoint15.Client.Shared;
using SourceCode.SharePoint15.Client.Shared.RegionalSettings;
using SourceCode.SmartObjects.Services.ServiceSDK.Execution;
using SourceCode.SmartObjects.Services.ServiceSDK.Objects;
using SourceCode.SmartObjects.Services.ServiceSDK.Types;
using SourceCode.SmartObjects.Services.SharePoint.Data.Content.SmoSPFields;
using SourceCode.SmartObjects.Services.SharePoint.Helpers;
using SourceCode.SmartObjects.Services.SharePoint.Operations.Crud;
using SourceCode.SmartObjects.Services.SharePoint.Properties;
using SourceCode.SmartObjects.Services.SharePoint15.Common;
using SourceCode.SmartObjects.Services.SharePoint15.Common.Extensions.ServiceSDK;
using SourceCode.SmartObjects.Services.SharePoint15.Common.Extensions.ServiceSDK.Objects;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Security;
using System.Web;

namespace SourceCode.SmartObjects.Services.SharePoint.Operations.SPListItem.Base
{
    public abstract partial class ListItemExecutableObjectBase
    {
        /// <summary>
        /// Fills a row from an attachment whose file contents are already loaded; FileLeafRef
        /// carries the file as a FileProperty value built from its name and Base64-encoded bytes.
        /// </summary>
        void CreateTableRowForFields(DataTable dt, FileInfoStruct attachment)
        {
            DataRow newRow = dt.NewRow();

            FileProperty fileProperty = new FileProperty("File", new MetaData(), attachment.File.Name, Convert.ToBase64String(attachment.FileContents));

            newRow["ID"] = attachment.ListItem.Id;
            // A missing Title field value is stored as an empty string rather than left unset.
            newRow["Title"] = attachment.ListItem.FieldValues["Title"] == null ? string.Empty : attachment.ListItem.FieldValues["Title"].ToString();
            newRow["LinkFilename"] = attachment.File.Name;
            newRow["FileLeafRef"] = fileProperty.Value;
            Uri siteUrl = new Uri(Context.ClientContext.Web.Url);
            string hostUrl = siteUrl.Scheme + "://" + siteUrl.Authority;

            newRow["LinkToItem"] = UrlFunctions.UnescapeUrl(hostUrl + attachment.File.ServerRelativeUrl);

            // The row joins the table only after every column is set.
            dt.Rows.Add(newRow);
        }

        /// <summary>
        /// Fills a row describing an attachment file for the given item id, with a hyperlink
        /// column, creation date and author.
        /// </summary>
        private void CreateTableRowForFields(DataTable dt, File attachment, int Id)
        {
            DataRow newRow = dt.NewRow();
            newRow["ID"] = Id;
            // SecurityElement.Escape turns XML-special characters such as '&' into entities like
            // "&amp;", and AttachmentLink below is built from these escaped column values.
            newRow["LinkFilename"] = SecurityElement.Escape(attachment.Name);
            Uri siteUrl = new Uri(Context.ClientContext.Web.Url);
            string hostUrl = siteUrl.Scheme + "://" + siteUrl.Authority;

            newRow["LinkToItem"] = SecurityElement.Escape(UrlFunctions.UnescapeUrl(hostUrl + attachment.ServerRelativeUrl));

            // The link and display text are URL-encoded copies of the two columns above, wrapped
            // in hyperlink markup.
            newRow["AttachmentLink"] = $"<hyperlink><link>{HttpUtility.UrlEncode(newRow["LinkToItem"].ToString())}</link><display>{HttpUtility.UrlEncode(newRow["LinkFilename"].ToString())}</display></hyperlink>";
            // TimeCreated is converted using the SharePoint regional time zone id.
            newRow["DateAdded"] = DateTimeFunctions.ConvertFromSharePointDateTime(attachment.TimeCreated, SharePointRegionalSettings.SharePointTimeZoneInfo.SharePointTimeZoneId);

            // The author's Title is read only if the client query loaded it; reading an unloaded
            // CSOM property throws.
            if (attachment.Author.IsPropertyAvailable("Title"))
                newRow["AddedBy"] = attachment.Author.Title;
            else
                newRow["AddedBy"] = string.Empty;

            dt.Rows.Add(newRow);
        }

        /// <summary>
        /// Entry point that needs the list item only for BusinessData fields; every other type goes
        /// to the three-argument overload.
        /// </summary>
        void AssignFromTypeAsString(DataRow newRow, Property prop, ListItem listItem, object fieldValue)
        { 
            // The empty-string default keeps Equals callable when the property has no typeasstring
            // entry.
            string typeAsString = prop.MetaData.ServiceProperties.GetServicePropertyValue("typeasstring", string.Empty);

            if (typeAsString.Equals("BusinessData") == true)
            {
                AddBusinessDataValue(newRow, prop, listItem, fieldValue);
                return;
            }

            AssignFromTypeAsString(newRow, prop, fieldValue);

            return;
        }

        void AssignFromTypeAsString(DataRow newRow, Property prop, object fieldValue)
        {
            // A null value leaves the column at the row's default.
            if (fieldValue == null)
                return;

            string typeAsString = prop.MetaData.ServiceProperties.GetServicePropertyValue("typeasstring", null);

            // Without type metadata the value is written as plain text.
            if (prop.MetaData.ServiceProperties["typeasstring"] == null)
                newRow[prop.Name] = fieldValue.ToString();
            else
            {
                // Upper-casing makes the type names match regardless of case.
                switch (typeAsString.ToUpper())
                {
                    case "BOOLEAN":
                    case "YESNO":
                        // Text matching neither the true set nor the false set (for example
                        // "maybe") leaves the column unwritten.
                        if (fieldValue.ToString().Equals("1", StringComparison.OrdinalIgnoreCase) ||
                            fieldValue.ToString().Equals("true", StringComparison.OrdinalIgnoreCase) ||
                            fieldValue.ToString().Equals("yes", StringComparison.OrdinalIgnoreCase))
                        {
                            newRow[prop.Name] = true;
                        }

                        if (fieldValue.ToString().Equals("0", StringComparison.OrdinalIgnoreCase) ||
                            fieldValue.ToString().Equals("false", StringComparison.OrdinalIgnoreCase) ||
                            fieldValue.ToString().Equals("no", StringComparison.OrdinalIgnoreCase))
                        {
                            newRow[prop.Name] = false;
                        }

                        break;
                    case "NOTE":
                        AddNoteFieldValue(newRow, prop, fieldValue.ToString());
                        break;
                    case "CALCULATED":
                        // This rewrites typeasstring in the property's shared metadata, so the
                        // recursive call, and any later call with the same property, uses the
                        // calculated field's result type directly.
                        prop.MetaData.ServiceProperties["typeasstring"] = prop.MetaData.ServiceProperties["calculatedfieldtypeasstring"];
                        AssignFromTypeAsString(newRow, prop, fieldValue);
                        break;
                    case "MULTICHOICE":
                        string tempMultiChoice = string.Empty;
                        // Only a string array is handled; any other value leaves the column
                        // unwritten.
                        string[] values = fieldValue as string[];

                        if (values != null)
                        {
                            foreach (string value in values)
                            {
                                if (value.Contains(";"))
                                {
                                    // Embedded semicolons are replaced with the literal token so
                                    // they cannot be taken for the separator; {"A", "B;C"} becomes
                                    // "A;BOw==C".
                                    tempMultiChoice += value.Replace(";", "Ow==") + ";";
                                }
                                else
                                {
                                    tempMultiChoice += value + ";";
                                }
                            }
                            // Drops the trailing separator added after the last choice.
                            newRow[prop.Name] = tempMultiChoice.Substring(0, tempMultiChoice.Length - 1);
                        }
                        break;
                    case "CURRENCY":
                    case "NUMBER":
                        // Parsing uses the current culture and accepts any number style, so in an
                        // en-US culture "$1,234.50" becomes "1234.50"; decimal keeps the parsed
                        // scale.
                        fieldValue = decimal.Parse(fieldValue.ToString(), NumberStyles.Any, NumberFormatInfo.CurrentInfo).ToString();
                        newRow[prop.Name] = fieldValue;
                        break;
                    case "TAXONOMYFIELDTYPE":
                        AddTaxonomyFieldValue(newRow, prop, fieldValue);
                        break;
                    case "TAXONOMYFIELDTYPEMULTI":
                        AddTaxonomyFieldValueMulti(newRow, prop, fieldValue);
                        break;
                    default:
                        newRow[prop.Name] = fieldValue.ToString();
                        break;
                }
            }
        }

        /// <summary>
        /// Writes a lookup or user field from a REST runtime field: a direct Value is used as is,
        /// otherwise the display value comes from the associated field named by the LookupField
        /// setting.
        /// </summary>
        private void AddFieldLookupValueREST(DataRow newRow, Property prop, RuntimeField runtimeField, bool isUserField, bool isLookupThresholdSafe = false)
        {
            bool isRelationship = false;

            // bool.Parse accepts only "True" or "False", ignoring case and surrounding whitespace;
            // any other text throws.
            if (prop.MetaData.ServiceProperties["isrelationship"] != null)
                isRelationship = bool.Parse(prop.MetaData.ServiceProperties["isrelationship"].ToString());

            // With no associated fields and no value there is nothing to write.
            if (runtimeField.AssociatedRuntimeFields == null || runtimeField.AssociatedRuntimeFields.Count <= 0)
            {
                if (runtimeField.Value == null)
                    return;
            }

            if (runtimeField.Value != null)
            {
                // A direct value takes priority over associated fields.
                newRow[prop.Name] = runtimeField.Value.ToString();
                return;
            }

            // Both spellings of the key are tried; one of them must exist or ToString is called on
            // null.
            string lookupField = prop.MetaData.ServiceProperties["LookupField"]?.ToString() ?? prop.MetaData.ServiceProperties["lookupfield"].ToString();

            RuntimeField lookupValue = RuntimeHelper.GetRuntimeFieldByEntityPropertyName(runtimeField.AssociatedRuntimeFields, lookupField);

            string dataValueField;

            // Null-conditional access means a missing lookup field goes to the else branch with a
            // null display value.
            if (lookupValue?.Value is DateTime)
            {
                var dateValue = DateTimeFunctions.ConvertFromSharePointDateTime(lookupValue.Value, SharePointRegionalSettings.SharePointTimeZoneInfo.SharePointTimeZoneId);
                newRow[prop.Name] = dateValue;
                // The culture-independent string is the display value passed on below.
                dataValueField = dateValue.ToString(CultureInfo.InvariantCulture);
            }
            else
            {
                dataValueField = lookupValue?.Value?.ToString();
            }

            if (isRelationship || isUserField)
            {
                // Relationship and user fields also need the associated Id field, which pairs the
                // id with the display value.
                RuntimeField lookupId = RuntimeHelper.GetRuntimeFieldByEntityPropertyName(runtimeField.AssociatedRuntimeFields, "Id");

                RuntimeHelper.ParseLookupField(SharePointService.Configuration.ParseLookupFieldValues, newRow, prop.Name, lookupId.Value.ToString(), dataValueField, isLookupThresholdSafe);
            }
            else
            {
                // In the DateTime case this replaces the DateTime written above with its invariant
                // string.
                newRow[prop.Name] = dataValueField;
            }
        }

        /// <summary>
        /// Writes a single taxonomy term through ParseLookupField, passing the term guid as the id
        /// and the label as the value.
        /// </summary>
        private void AddTaxonomyFieldValue(DataRow newRow, Property prop, object fieldValue)
        {
            // Versions above 14 return the term as a typed TaxonomyFieldValue or as a dictionary;
            // other versions return "Label|TermGuid" text.
            if (Context.ClientContext.ServerVersion.Major > 14)
            {
                // The exact type comparison means a derived type, or any type other than these
                // two, writes nothing.
                if (fieldValue.GetType() == typeof(TaxonomyFieldValue))
                {

                    var fieldValueTyped = (TaxonomyFieldValue)fieldValue;

                    var termGuid = fieldValueTyped.TermGuid;
                    var label = fieldValueTyped.Label;

                    RuntimeHelper.ParseLookupField(SharePointService.Configuration.ParseLookupFieldValues, newRow, prop.Name, termGuid, label, false);
                }
                else if (fieldValue.GetType() == typeof(Dictionary<String, Object>))
                {
                    var fieldValueAsObject = (Dictionary<string, object>)fieldValue;
                    // The dictionary must contain both "TermGuid" and "Label" keys.
                    var termGuid = fieldValueAsObject["TermGuid"].ToString();
                    var label = fieldValueAsObject["Label"].ToString();
                    RuntimeHelper.ParseLookupField(SharePointService.Configuration.ParseLookupFieldValues, newRow, prop.Name, termGuid, label, false);
                }
            }
            else
            {
                // For "Finance|g1", element 0 is the label "Finance" and element 1 is the guid
                // "g1", so the guid is passed first as the id.
                string[] valuePair = fieldValue.ToString().Split('|');

                RuntimeHelper.ParseLookupField(SharePointService.Configuration.ParseLookupFieldValues, newRow, prop.Name, valuePair.GetValue(1).ToString(), valuePair.GetValue(0).ToString(), false);
            }
        }

        /// <summary>
        /// Writes the terms of a multi-value taxonomy field like one term each: parsed, their
        /// guids and labels go to separate columns as "g1;g2" and "l1;l2"; unparsed, the column
        /// holds "g1;#l1;g2;#l2". Terms come as a typed collection, as dictionaries or, from
        /// older servers, as "Label|TermGuid" text separated by ';'.
        /// </summary>
        private static void AddTaxonomyFieldValueMulti(DataRow newRow, Property prop, object fieldValue)
        {
            IEnumerable<KeyValuePair<string, string>> terms;
            // The typed check must come first: by covariance an IEnumerable<TaxonomyFieldValue> is
            // also an IEnumerable<object>, and the next branch would drop every element that is
            // not a dictionary.
            if (fieldValue is IEnumerable<TaxonomyFieldValue> typedTerms)
            {
                terms = typedTerms.Select(term => new KeyValuePair<string, string>(term.TermGuid, term.Label));
            }
            else if (fieldValue is IEnumerable<object> termObjects)
            {
                // Elements that are not dictionaries are skipped without error.
                terms = termObjects.OfType<Dictionary<string, object>>()
                    .Select(term => new KeyValuePair<string, string>(term["TermGuid"].ToString(), term["Label"].ToString()));
            }
            else
            {
                // A string is not an IEnumerable<object> because char is a value type, so text
                // always reaches this branch; RemoveEmptyEntries drops the empty piece left by a
                // trailing ';', so "A|g1;B|g2;" gives (g1, A) and (g2, B).
                terms = fieldValue.ToString().Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries)
                    .Select(term => term.Split('|'))
                    .Select(valuePair => new KeyValuePair<string, string>(valuePair[1], valuePair[0]));
            }

            // Materialising once keeps the lazy query from running twice in the parsed branch.
            var termList = terms.ToList();
            if (SharePointService.Configuration.ParseLookupFieldValues)
            {
                newRow[prop.Name] = string.Join(";", termList.Select(term => term.Key));
                // The labels go to the companion "_Value" column in the same order as the guids.
                newRow[prop.Name + "_Value"] = string.Join(";", termList.Select(term => term.Value));
            }
            else
            {
                // An empty term list writes an empty string.
                newRow[prop.Name] = string.Join(";", termList.Select(term => term.Key + ";#" + term.Value));
            }
        }

        // get version family methods
        private Method defineGetVersionsMethod()
        {
            // Document libraries are identified by file name and may take a Folder input; other
            // lists use the numeric ID.
            bool isDocumentSet = _sourceList.BaseType == BaseType.DocumentLibrary;
            string idField = isDocumentSet ? "LinkFilename" : "ID";
            var method = new Method("GetVersions");
            method.Type = MethodType.List;
            method.MetaData.DisplayName = Resources.label_GetVersions;
            // The site URL parameter is added only in dynamic configuration.
            if (SharePointService.Configuration.Dynamic)
                method.MethodParameters.Create(ServiceObjectHelper.SiteUrlParameter());
            // First throws if the id or Folder field is missing, so both must exist in
            // _smoSPFields for every list, even when Folder is unused.
            var idProp = _smoSPFields.First(field => field.InternalName.Equals(idField)).GetProperty();
            var folderProp = _smoSPFields.First(field => field.InternalName.Equals("Folder")).GetProperty();
            var vstrProp = ServiceObjectHelper.TryAndAddGetPropertyFromSmoSPField(_smoSPFields, "_UIVersionString");
            var modifiedProp = ServiceObjectHelper.TryAndAddGetPropertyFromSmoSPField(_smoSPFields, "Modified");
            var editorProp = ServiceObjectHelper.TryAndAddGetPropertyFromSmoSPField(_smoSPFields, "Editor");
            var editorValueProp = ServiceObjectHelper.TryAndAddGetPropertyFromSmoSPField(_smoSPFields, "Editor_Value");

            // The id is the only required input; Folder is optional and only for libraries.
            ServiceObjectHelper.AssignRequiredProperty(method, idProp);
            if (isDocumentSet)
            {
                ServiceObjectHelper.AssignNonRequiredProperty(method, folderProp);
            }
            ServiceObjectHelper.AssignReturnProperty(method, idProp);
            ServiceObjectHelper.AssignReturnProperty(method, vstrProp);
            ServiceObjectHelper.AssignReturnProperty(method, modifiedProp);
            ServiceObjectHelper.AssignReturnProperty(method, editorProp);
            ServiceObjectHelper.AssignReturnProperty(method, editorValueProp);

            if (isDocumentSet)
            {
                // Libraries also return the check-in comment, added straight to ReturnProperties
                // rather than through the helper.
                var comments = _smoSPFields.First(field => field.InternalName.Equals("_CheckinComment")).GetProperty();
                method.ReturnProperties.Add(comments);
            }

            return method;
        }

        /// <summary>
        /// Same shape as GetVersions, but a Read method that also requires the version string as
        /// input.
        /// </summary>
        private Method defineGetVersionMethod()
        {
            bool isDocumentSet = _sourceList.BaseType == BaseType.DocumentLibrary;
            string idField = isDocumentSet ? "LinkFilename" : "ID";
            var method = new Method("GetVersion");
            method.Type = MethodType.Read;
            method.MetaData.DisplayName = Resources.label_GetVersion;
            if (SharePointService.Configuration.Dynamic)
                method.MethodParameters.Create(ServiceObjectHelper.SiteUrlParameter());
            var idProp = _smoSPFields.First(field => field.InternalName.Equals(idField)).GetProperty();
            var folderProp = _smoSPFields.First(field => field.InternalName.Equals("Folder")).GetProperty();
            // The version string field is looked up with First here, so it must exist.
            var vstrProp = _smoSPFields.First(field => field.InternalName.Equals("_UIVersionString")).GetProperty();
            var modifiedProp = ServiceObjectHelper.TryAndAddGetPropertyFromSmoSPField(_smoSPFields, "Modified");
            var editorProp = ServiceObjectHelper.TryAndAddGetPropertyFromSmoSPField(_smoSPFields, "Editor");
            var editorValueProp = ServiceObjectHelper.TryAndAddGetPropertyFromSmoSPField(_smoSPFields, "Editor_Value");

            ServiceObjectHelper.AssignRequiredProperty(method, idProp);
            if (isDocumentSet)
            {
                ServiceObjectHelper.AssignNonRequiredProperty(method, folderProp);
            }
            ServiceObjectHelper.AssignRequiredProperty(method, vstrProp);
            ServiceObjectHelper.AssignReturnProperty(method, idProp);
            ServiceObjectHelper.AssignReturnProperty(method, vstrProp);
            ServiceObjectHelper.AssignReturnProperty(method, modifiedProp);
            ServiceObjectHelper.AssignReturnProperty(method, editorProp);
            ServiceObjectHelper.AssignReturnProperty(method, editorValueProp);

            if (isDocumentSet)
            {
                var comments = _smoSPFields.First(field => field.InternalName.Equals("_CheckinComment")).GetProperty();
                method.ReturnProperties.Add(comments);
            }

            return method;
        }

        /// <summary>
        /// Update method that takes the item id and version string as required inputs and returns
        /// no properties; the id field comes from GetIdField().
        /// </summary>
        private Method defineRestoreVersionMethod()
        {
            bool isDocumentSet = _sourceList.BaseType == BaseType.DocumentLibrary;
            var method = new Method("RestoreVersion");
            method.Type = MethodType.Update;
            method.MetaData.DisplayName = Resources.label_RestoreVersion;
            if (SharePointService.Configuration.Dynamic)
                method.MethodParameters.Create(ServiceObjectHelper.SiteUrlParameter());
            // Folder and _UIVersionString are resolved with First, so both must be present for any
            // list type.
            var idProp = _smoSPFields.First(field => field.InternalName.Equals(GetIdField())).GetProperty();
            var folderProp = _smoSPFields.First(field => field.InternalName.Equals("Folder")).GetProperty();
            var vstrProp = _smoSPFields.First(field => field.InternalName.Equals("_UIVersionString")).GetProperty();

            ServiceObjectHelper.AssignRequiredProperty(method, idProp);
            if (isDocumentSet)
            {
                ServiceObjectHelper.AssignNonRequiredProperty(method, folderProp);
            }
            ServiceObjectHelper.AssignRequiredProperty(method, vstrProp);

            return method;
        }



        /// <summary>
        /// Delete method with the same inputs as RestoreVersion: item id and version string
        /// required, Folder optional for libraries.
        /// </summary>
        private Method defineDeleteVersionMethod()
        {
            bool isDocumentSet = _sourceList.BaseType == BaseType.DocumentLibrary;
            var method = new Method("DeleteVersion");
            method.Type = MethodType.Delete;
            method.MetaData.DisplayName = Resources.label_DeleteVersion;
            if (SharePointService.Configuration.Dynamic)
                method.MethodParameters.Create(ServiceObjectHelper.SiteUrlParameter());
            var idProp = _smoSPFields.First(field => field.InternalName.Equals(GetIdField())).GetProperty();
            var folderProp = _smoSPFields.First(field => field.InternalName.Equals("Folder")).GetProperty();
            var vstrProp = _smoSPFields.First(field => field.InternalName.Equals("_UIVersionString")).GetProperty();

            ServiceObjectHelper.AssignRequiredProperty(method, idProp);
            if (isDocumentSet)
            {
                ServiceObjectHelper.AssignNonRequiredProperty(method, folderProp);
            }

            ServiceObjectHelper.AssignRequiredProperty(method, vstrProp);

            return method;
        }

        /// <summary>
        /// Delete method needing only the item id, plus an optional Folder for libraries; no
        /// version string is taken.
        /// </summary>
        private Method defineDeleteAllVersionsMethod()
        {
            bool isDocumentSet = _sourceList.BaseType == BaseType.DocumentLibrary;
            var method = new Method("DeleteAllVersions");
            method.Type = MethodType.Delete;
            method.MetaData.DisplayName = Resources.label_DeleteAllVersions;
            if (SharePointService.Configuration.Dynamic)
                method.MethodParameters.Create(ServiceObjectHelper.SiteUrlParameter());
            var idProp = _smoSPFields.First(field => field.InternalName.Equals(GetIdField())).GetProperty();
            var folderProp = _smoSPFields.First(field => field.InternalName.Equals("Folder")).GetProperty();

            ServiceObjectHelper.AssignRequiredProperty(method, idProp);
            if (isDocumentSet)
            {
                ServiceObjectHelper.AssignNonRequiredProperty(method, folderProp);
            }

            return method;
        }
    }
}
