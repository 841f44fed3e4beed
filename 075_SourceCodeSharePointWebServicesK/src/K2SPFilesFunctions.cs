namespace SourceCode.SharePoint.WebServices.K2SPFunctions
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.IO;
    using System.Security;
    using System.Text.RegularExpressions;
    using System.Web;
    using System.Web.Configuration;
    using System.Xml;
    using System.Text;
    using Microsoft.SharePoint;
    using Microsoft.SharePoint.Deployment;
    using Microsoft.SharePoint.Utilities;
    using Microsoft.SharePoint.WebControls;
    using SourceCode.SharePoint.Common;
    using SourceCode.SharePoint.WebServices.K2SPFunctions.SharedClasses;
    using SourceCode.SharePoint.WebServices.K2SPObjects;

    /// <summary>
    /// This public static class can be used to access SharePoint Libraries and the documents and folders within the library.
    /// </summary>
    public static class K2SPFilesFunctions
    {
        #region Public Methods
        /// <summary>
        /// Uploads the specified document.
        /// </summary>
        /// <param name="spObject">The SharePoint object.</param>
        /// <param name="listNameOrTitle">The list name or title.</param>
        /// <param name="folderURL">The folder URL.</param>
        /// <param name="fileName">Name of the file.</param>
        /// <param name="oByte">The O byte array.</param>
        /// <param name="overWrite">if set to <c>true</c> [over write].</param>
        /// <returns></returns>
        public static bool UploadDocument(SPObject spObject,
            string listNameOrTitle,
            string folderURL,
            string fileName,
            byte[] oByte,
            bool overWrite,
            string metaDataDetail)
        {
            // Forwards every argument unchanged to the eight-parameter overload and passes
            // String.Empty for contentType. Any content type applied to the uploaded file
            // therefore comes from a "Content Type" or "Content Type ID" field inside
            // metaDataDetail.
            return K2SPFilesFunctions.UploadDocument(spObject, listNameOrTitle, folderURL, String.Empty, fileName, oByte, overWrite, metaDataDetail);
        }

        /// <summary>
        /// Uploads oByte as fileName into the given folder of the list and returns true; every
        /// failure is thrown rather than returned. Failures that occur while adding the file are
        /// collected instead of thrown at once, so AllowUnsafeUpdates can be switched back off
        /// before the exception leaves. An existing file is replaced only when overWrite is true.
        /// With empty metadata the replacement keeps the old file's Properties. Otherwise the old
        /// values are merged into the metadata XML before it becomes a property table.
        /// </summary>
        public static bool UploadDocument(SPObject spObject,
            string listNameOrTitle,
            string folderURL,
            string contentType,
            string fileName,
            byte[] oByte,
            bool overWrite,
            string metaDataDetail)
        {
            // The checks run in this order, so a null spObject is reported before an empty list
            // name, the list name before a null metadata string, and that before missing bytes.
            if (spObject == null)
            {
                throw new ArgumentNullException(Resources.K2SPSharedResources.errorSPObjectNull
                    .Replace("{0}", "K2SPFilesFunctions")
                    .Replace("{1}", "UploadDocument"));
            }
            else if (string.IsNullOrEmpty(listNameOrTitle))
            {
                throw new ArgumentNullException(Resources.K2SPSharedResources.errorListNameOrTitleNull
                    .Replace("{0}", "K2SPFilesFunctions")
                    .Replace("{1}", "UploadDocument"));
            }
            else if (metaDataDetail == null)
            {
                // A null metaDataDetail is rejected, but an empty string is accepted and means "no
                // metadata". On the overwrite path, an empty string makes the existing file's own
                // Properties table carry over to the replacement.
                throw new NullReferenceException("metaDataDetail");
            }
            else if (oByte == null || oByte.Length.Equals(0))
            {
                // A zero-length array is rejected the same way as null, so an empty file cannot be
                // uploaded through this method.
                throw new ArgumentNullException(Resources.K2SPFilesFunctionsResources.errorFileBytesNull.Replace("{0}", "K2SPFilesFunctions"));
            }
            else
            {
                // The target URL is built before the list is resolved. SPWeb.GetFile returns an
                // SPFile object even when nothing is stored at that URL, which is why
                // spFile.Exists decides between the overwrite and create paths below.
                string fileURL = Shared.GetFileUrl(spObject, listNameOrTitle, folderURL, fileName);
                SPFile spFile = spObject.SPWeb.GetFile(fileURL);
                // Holds any failure from the try block until the unsafe-updates flag has been
                // reset. Each path below adds at most one entry.
                List<Exception> exceptions = new List<Exception>();
                string contentTypeName = string.Empty;

                // Lets this web accept the Files.Add calls below. The flag is set back to false
                // near the end, before any collected exception is thrown.
                spObject.SPWeb.AllowUnsafeUpdates = true;
                // Stores the resolved list on spObject and replaces whatever SPList the caller had
                // set. GenerateProperties later reads spObject.SPList to find the field definition
                // for NOTE fields, so this assignment must come before it.
                spObject.SPList = Shared.GetList(spObject, listNameOrTitle);

                if (spObject.SPList != null)
                {
                    try
                    {
                        if (spFile.Exists)
                        {
                            if (overWrite)
                            {
                                // The equality operator matches only the exact empty string. In
                                // that case the existing file's Properties are passed back to
                                // Files.Add, so its metadata survives the content replacement.
                                if (metaDataDetail == String.Empty)
                                {
                                    spObject.SPWeb.Files.Add(fileURL, oByte, spFile.Properties, overWrite);
                                }
                                else
                                {
                                    Hashtable fileProperties = null;

                                    // MergeFileProperties first fills blank Values in the incoming
                                    // XML from the current file. GenerateProperties then converts
                                    // the merged XML into a Hashtable and returns, through
                                    // contentTypeName, any content type the XML named.
                                    fileProperties = GenerateProperties(spObject, listNameOrTitle, MergeFileProperties(
                                        spObject.SPWeb, spFile.Properties, metaDataDetail, spFile.Item), out contentTypeName);

                                    // Overwrite is passed as a literal true, because this branch
                                    // is reached only when overWrite is already true.
                                    SPFile folder = spObject.SPWeb.Files.Add(fileURL, oByte, fileProperties, true);

                                    if (folder != null)
                                    {
                                        // Re-applies the content type named in the metadata if the
                                        // stored item ended up with a different one.
                                        ValidateContentType(folder, contentTypeName);
                                    }
                                    else
                                    {
                                        exceptions.Add(new Exception("SPFile is null: File was unable to upload."));
                                    }
                                }
                            }
                            else
                            {
                                // An existing file with overWrite false is treated as an error. It
                                // is collected and thrown after the unsafe-updates flag is reset,
                                // like every other failure.
                                exceptions.Add(new Exception(Resources.K2SPFilesFunctionsResources.errorUploadFileExists));
                            }
                        }
                        else
                        {
                            Hashtable fileProperties = null;

                            // A new file gets properties from the metadata alone. There is nothing
                            // to merge, and empty metadata produces an empty table.
                            fileProperties = GenerateProperties(spObject, listNameOrTitle, metaDataDetail, out contentTypeName);

                            // This Add overload takes no overwrite flag, because the Exists check
                            // above found no file at fileURL.
                            SPFile folder = spObject.SPWeb.Files.Add(fileURL, oByte, fileProperties);

                            if (folder != null)
                            {
                                ValidateContentType(folder, contentTypeName);
                            }
                            else
                            {
                                exceptions.Add(new Exception("SPFile is null: File was unable to upload."));
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // Catches failures from GenerateProperties, MergeFileProperties, Files.Add
                        // and ValidateContentType alike, so the flag reset below still runs.
                        exceptions.Add(ex);
                    }
                }
                else
                {
                    // A library that cannot be resolved is reported in the same deferred way, so
                    // AllowUnsafeUpdates is still reset before the throw.
                    Exception ex = new Exception("SPList is null: List name does not exists or is invalid. Cannot upload document.");
                    exceptions.Add(ex);
                }

                // Reset before any collected exception is thrown, so a failed upload does not
                // leave the web accepting unsafe updates.
                spObject.SPWeb.AllowUnsafeUpdates = false;

                if (exceptions.Count > 0)
                {
                    // Every branch above adds at most one exception, so this rethrows the single
                    // failure that occurred.
                    throw exceptions[exceptions.Count - 1];
                }

                spFile = null;

                // Reaching this point means the file was added; every failure leaves the method by
                // throwing above.
                return true;
            }
        }

        /// <summary>
        /// Switches an uploaded file's item to the content type named by contentTypeName. This
        /// happens only when the item currently has a different content type (names are compared
        /// case-insensitively in the current culture), the item has a ContentTypeId value, and the
        /// parent list contains a content type with that name. An empty name or a name unknown to
        /// the list leaves the item unchanged. Example: the item is "Document" and contentTypeName
        /// is "Contract", which the list contains, so ContentTypeId becomes the list's Contract id.
        /// </summary>
        private static void ValidateContentType(SPFile file, string contentTypeName)
        {
            SPListItem item = file.Item;
            SPList list = item.ParentList;

            if (item != null
                && list != null
                && !contentTypeName.Equals(string.Empty)
                && item.ContentType != null
                && !item.ContentType.Name.Equals(contentTypeName, StringComparison.CurrentCultureIgnoreCase)
                && item["ContentTypeId"] != null
                && list.ContentTypes[contentTypeName] != null)
            {
                // The id is taken from the list's own copy of the content type, found by name, and
                // is stored as its string form.
                string expectedContentTypeId = list.ContentTypes[contentTypeName].Id.ToString();

                item["ContentTypeId"] = expectedContentTypeId;
                // SystemUpdate saves the changed ContentTypeId without stamping a new Modified
                // time or editor. file.Update then commits the file object.
                file.Item.SystemUpdate();
                file.Update();
            }
        }

        /// <summary>
        /// Converts a Fields/Field metadata string into a property Hashtable for
        /// SPFileCollection.Add. The key is the field's Name when present and non-empty, otherwise
        /// its Title, after XmlConvert.DecodeName. Fields with empty Values or empty Types are
        /// skipped. Values are converted by Type: booleans, dates, whole-number percentages, users,
        /// multi-line text, titles, and content types. contentTypeName returns the content type the
        /// XML named, or empty. Null or empty input returns an empty table without parsing
        /// anything.
        /// </summary>
        private static Hashtable GenerateProperties(SPObject spObject, string listNameOrTitle,
            string xmlMetadataDetail, out string contentTypeName)
        {
            Hashtable fileProperties = new Hashtable();
            XmlDocument xmlMetaData = new XmlDocument();
            // With no resolver, LoadXml does not fetch external DTDs or entities referenced by the
            // metadata string.
            xmlMetaData.XmlResolver = null;
            string fieldTitle = string.Empty;
            string fieldType = string.Empty;
            string fieldValue = string.Empty;
            string[] internalFieldArray;
            int internalFieldCount;

            // Assigned first so the out value is always defined. It stays empty unless a "Content
            // Type" or "Content Type ID" field is processed below.
            contentTypeName = string.Empty;

            if (!string.IsNullOrEmpty(xmlMetadataDetail))
            {
                // Parsing happens outside the try below, so malformed XML throws XmlException
                // straight to the caller.
                xmlMetaData.LoadXml(xmlMetadataDetail);

                // Only Field elements directly under a root Fields element are read. Any other
                // shape yields an empty node list and an empty table.
                XmlNodeList xmlFields = xmlMetaData.SelectNodes("Fields/Field");

                try
                {
                    foreach (XmlNode xmlField in xmlFields)
                    {
                        // Title, Type and Value are required children. If one is missing,
                        // SelectSingleNode returns null and the InnerText access throws a
                        // NullReferenceException. Name is optional.
                        fieldTitle = xmlField.SelectSingleNode("Title").InnerText;
                        if (xmlField.SelectSingleNode("Name") != null
                            && !string.IsNullOrEmpty(xmlField.SelectSingleNode("Name").InnerText))
                        {
                            // A non-empty Name replaces the Title as the property key, so callers
                            // can address a field by its internal name.
                            fieldTitle = xmlField.SelectSingleNode("Name").InnerText;
                        }
                        // Reverses XML name encoding. For example, "My_x0020_Field" becomes "My
                        // Field".
                        fieldTitle = XmlConvert.DecodeName(fieldTitle);

                        fieldType = xmlField.SelectSingleNode("Type").InnerText;
                        fieldValue = xmlField.SelectSingleNode("Value").InnerText;

                        // Empty values are never added to the table, so this path cannot clear an
                        // existing property.
                        if (fieldValue.Equals(""))
                        {
                            continue;
                        }
                        // Types are matched after ToUpper, so "DateTime" and "DATETIME" select the
                        // same case. Unlisted types reach the default branch.
                        switch (fieldType.ToUpper())
                        {
                            case "BOOLEAN":
                                // Stores the text form of the boolean returned by
                                // Shared.GetBooleanValue, such as "True" or "False".
                                fieldValue = Shared.GetBooleanValue(fieldValue).ToString();
                                break;

                            case "DATETIME":
                                if (!fieldValue.Equals(""))
                                {
                                    // The resource label is compared case-insensitively. A match
                                    // is replaced with the current local time formatted as
                                    // yyyy-MM-ddTHH:mm:ss.
                                    if (fieldValue.Equals(Resources.K2SPSharedResources.labelTodaysDate, StringComparison.CurrentCultureIgnoreCase))
                                    {
                                        fieldValue = DateTime.Now.ToString("yyyy-MM-dd'T'HH:mm:ss");
                                    }
                                    else
                                    {
                                        // Convert.ToDateTime parses with the current culture, and
                                        // an unparsable value throws FormatException out of the
                                        // method. If Shared.IsDateWithinLimits rejects the
                                        // formatted value, fieldValue keeps the caller's original
                                        // text.
                                        DateTime dt = Convert.ToDateTime(fieldValue);
                                        string formattedDateTime = dt.ToString("yyyy-MM-dd'T'HH:mm:ss");

                                        if (Shared.IsDateWithinLimits(formattedDateTime))
                                        {
                                            fieldValue = formattedDateTime;
                                        }
                                    }
                                }
                                else
                                {
                                    fieldValue = null;
                                }
                                break;

                            case "NUMBERPERCENTAGE":
                                // Incoming percentages are whole numbers, so "25" becomes 0.25.
                                // Double.Parse and ToString both use the current culture, so the
                                // decimal separator follows the server's culture.
                                double percentageValue = Double.Parse(fieldValue) / 100.0;
                                fieldValue = percentageValue.ToString();
                                break;

                            case "USER":
                            case "USERMULTI":
                                // Builds SharePoint's multi-value text of the form
                                // "id;#name;#id;#name". For example, "a; b" splits into "a" and "
                                // b", each is trimmed, and the result is "<id of a>;#a;#<id of
                                // b>;#b".
                                string fieldValueString = string.Empty;

                                if (fieldValue.Contains(";"))
                                {
                                    // Regex.Split with a plain ";" pattern splits on every
                                    // semicolon. A trailing ";" produces an empty entry, and
                                    // GetUserOrGroupId rejects an empty name with an exception.
                                    internalFieldArray = Regex.Split(fieldValue, ";");
                                    internalFieldCount = 0;
                                    foreach (string item in internalFieldArray)
                                    {
                                        string principalName = item.Trim();
                                        internalFieldCount += 1;
                                        fieldValueString += GetUserOrGroupId(principalName, spObject) + ";#" + principalName;

                                        // The running count is compared with the array length so
                                        // ";#" goes only between entries and never after the last
                                        // one.
                                        if (!internalFieldCount.Equals(internalFieldArray.Length))
                                        {
                                            fieldValueString += ";#";
                                        }
                                    }
                                }
                                else
                                {
                                    // A single principal is neither split nor trimmed. The same
                                    // text serves as both the lookup name and the display part.
                                    fieldValueString += GetUserOrGroupId(fieldValue, spObject) + ";#" + fieldValue;
                                }

                                fieldValue = fieldValueString;

                                break;

                            case "NOTE": //MultiLineField
                                // Finds the field on spObject.SPList by the resolved key, so
                                // UploadDocument must have set SPList first. If the key names no
                                // field, GetField throws. A field rendered by the plain NoteField
                                // control keeps its value unchanged; any other rendering gets the
                                // paragraph rewrite below.
                                if (spObject.SPList.Fields.GetField(fieldTitle).FieldRenderingControl.GetType().Equals(typeof(Microsoft.SharePoint.WebControls.NoteField)))
                                {
                                    break;
                                }
                                else
                                {
                                    string multiLineTextValue = fieldValue;

                                    // A value wrapped in an outer <p>…</p> has its tags stripped
                                    // and each </p> turned into a newline. For example,
                                    // "<p>a</p><p>b</p>" becomes "a\nb\n".
                                    if (multiLineTextValue.StartsWith("<p>") && multiLineTextValue.EndsWith("</p>"))
                                    {
                                        multiLineTextValue = multiLineTextValue.Replace("<p>", "");
                                        multiLineTextValue = multiLineTextValue.Replace("</p>", "\n");
                                    }
                                    // Ensures at least one newline so the split below always runs,
                                    // including for single-line text.
                                    if (!multiLineTextValue.Contains("\n"))
                                    {
                                        multiLineTextValue = multiLineTextValue + "\n";
                                    }

                                    string temp = "";

                                    if (multiLineTextValue.Contains("\n"))
                                    {
                                        // Empty segments from trailing or blank lines are dropped,
                                        // and carriage returns are removed. For example, "a\r\nb"
                                        // becomes "<p>a</p><p>b</p>".
                                        string[] lines = Regex.Split(multiLineTextValue, "\n");
                                        for (int i = 0; i < lines.Length; i++)
                                        {
                                            string line = lines[i];
                                            if (!line.Equals(""))
                                            {
                                                temp += "<p>" + line.Replace("\r", "") + "</p>";
                                            }
                                        }
                                    }

                                    // Puts a CRLF between adjacent paragraphs. For example,
                                    // "<p>a</p><p>b</p>" becomes "<p>a</p>\r\n<p>b</p>".
                                    fieldValue = temp.Replace("</p><p>", "</p>\r\n<p>");
                                    break;
                                }

                            case "TEXT":
                                // The key is upper-cased for comparison, so "Title" in any case is
                                // stored under the file property vti_title.
                                if (fieldTitle.ToUpper().Equals("TITLE"))
                                {
                                    fieldTitle = "vti_title";
                                }
                                break;

                            default:

                                // The remaining types pass through unchanged, except for two
                                // content type spellings that are matched case-insensitively on
                                // the decoded key.
                                if (fieldTitle.Equals("CONTENT TYPE", StringComparison.InvariantCultureIgnoreCase))
                                {
                                    fieldTitle = "ContentTypeId";
                                    // The raw value is returned as contentTypeName before the web
                                    // lookup, so ValidateContentType still receives a name even if
                                    // the web lookup finds nothing.
                                    contentTypeName = fieldValue;

                                    // Looks up the name among the content types available to the
                                    // web. When it is found, the stored value becomes that content
                                    // type's id string. When it is not found, the name itself is
                                    // stored under ContentTypeId.
                                    if (spObject.SPWeb.AvailableContentTypes[fieldValue] != null)
                                    {
                                        fieldType = "CT";
                                        fieldValue = spObject.SPWeb.AvailableContentTypes[fieldValue].Id.ToString();
                                    }
                                }
                                else if (fieldTitle.Equals("CONTENT TYPE ID", StringComparison.InvariantCultureIgnoreCase))
                                {
                                    fieldTitle = "ContentTypeId";
                                    contentTypeName = fieldValue;
                                    // Treats the value as a content type id and looks it up among
                                    // the web's available content types. When it is found, its
                                    // name replaces the id in contentTypeName, because
                                    // ValidateContentType compares by name.
                                    SPContentTypeId ctID = new SPContentTypeId(fieldValue);
                                    SPContentType ct = spObject.SPWeb.AvailableContentTypes[ctID];

                                    if (ct != null)
                                    {
                                        fieldValue = ct.Id.ToString();
                                        contentTypeName = ct.Name;
                                        fieldType = "CT";
                                    }
                                }
                                break;
                        }

                        // fieldType holds the Type text, or "CT" after a content type match. A
                        // Field whose Type is empty is therefore read but never stored.
                        if (!fieldType.Equals(""))
                        {
                            // Hashtable.Add throws ArgumentException for a duplicate key. Two
                            // Fields that resolve to the same key, such as two titles that both
                            // map to vti_title, fail the whole call.
                            fileProperties.Add(fieldTitle, fieldValue);
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Rethrows whatever failed while the fields were processed. Parse errors from
                    // LoadXml never reach this catch.
                    throw ex;
                }
            }

            return fileProperties;
        }

        /// <summary>
        /// Uploads the documents described by the XML nodes to their SharePoint libraries
        /// and returns XML describing the uploaded documents.
        /// </summary>
        /// <param name="items">XML node that will be processed. This value should be of type XML.</param>
        /// <returns>XML that contains the required nodes for the K2SP methods to process.</returns>
        public static string UploadDocuments(SPObject spObject, XmlNode items)
        {
            // Uploads each Document child of items through UploadDocument, in document order. The
            // first exception stops the loop, and documents uploaded before it stay in place.
            // Every upload targets spObject.SPWeb; SiteUrl is only echoed in the output. For each
            // document, the returned XML holds the site URL, the library's root folder, the
            // folder, the file name and the process flags.
            if (spObject == null)
            {
                throw new ArgumentNullException(Resources.K2SPSharedResources.errorSPObjectNull
                    .Replace("{0}", "K2SPFilesFunctions").Replace("{1}", "UploadDocuments"));
            }

            string siteURL = "";
            string documentLibrary = "";
            string documentLibraryFolder = "";
            string contentTypeName = "";
            string documentName = "";
            byte[] oByte = null;
            bool overWrite = false;
            string metaDataDetail = "";

            string xmlContent = "";

            xmlContent += "<Documents>";
            foreach (XmlNode innerNode in items.ChildNodes)
            {
                if (innerNode.Name.Equals("Document"))
                {
                    siteURL = innerNode.SelectSingleNode("SiteUrl").InnerText;
                    // DocLib and DocumentName go through HtmlDecode after XML parsing, so a name
                    // encoded twice as "R&amp;amp;D" in the XML ends up as "R&D". SiteUrl and
                    // DocLibFolder are used exactly as parsed.
                    documentLibrary = HttpUtility.HtmlDecode(innerNode.SelectSingleNode("DocLib").InnerText);
                    documentLibraryFolder = innerNode.SelectSingleNode("DocLibFolder").InnerText;
                    // ContentType is optional; the other child elements read here must exist, or
                    // the InnerText access throws.
                    XmlNode contentTypeNode = innerNode.SelectSingleNode("ContentType");
                    if (contentTypeNode != null)
                    {
                        contentTypeName = contentTypeNode.InnerText;
                    }
                    documentName = HttpUtility.HtmlDecode(innerNode.SelectSingleNode("DocumentName").InnerText);
                    // FileBase64String must be valid Base64. Otherwise Convert.FromBase64String
                    // throws FormatException and the document is not uploaded.
                    oByte = Convert.FromBase64String(innerNode.SelectSingleNode("FileBase64String").InnerText);
                    // bool.Parse accepts only "True" or "False", in any letter case and with
                    // surrounding whitespace allowed. Any other text throws FormatException.
                    overWrite = bool.Parse(innerNode.SelectSingleNode("Overwrite").InnerText);

                    //use following nodes for parameter in Workflow
                    bool partOfProcess = bool.Parse(innerNode.SelectSingleNode("PartOfProcess").InnerText);
                    // PartOfProcess and ProcessFieldName are copied to the output so a later
                    // workflow step can use them. They do not change how the upload runs.
                    string processFieldName = innerNode.SelectSingleNode("ProcessFieldName").InnerText;

                    // use the "FileMetaData" node to get all data fields
                    metaDataDetail = innerNode.SelectSingleNode("FileMetaData").InnerXml;

                    // The boolean result is ignored because UploadDocument reports failures only
                    // by throwing. FileMetaData is taken as InnerXml, so the Fields markup arrives
                    // as a string for GenerateProperties.
                    K2SPFilesFunctions.UploadDocument(spObject, documentLibrary, documentLibraryFolder, contentTypeName, documentName, oByte, overWrite, metaDataDetail);

                    // Resolves the library again only to report its root folder in the output.
                    // UploadDocument has already thrown if the library could not be found.
                    SPList docLibrary = Shared.GetList(spObject, documentLibrary);

                    xmlContent += "<Document>";
                    // Values are XML-escaped before being concatenated into the output.
                    xmlContent += "<SiteURL>" + SecurityElement.Escape(siteURL) + "</SiteURL>";
                    // ListURL reports the library's root folder as text rather than the DocLib
                    // value supplied in the request.
                    xmlContent += "<ListURL>" + SecurityElement.Escape(docLibrary.RootFolder.ToString()) + "</ListURL>";
                    xmlContent += "<FolderURL>" + SecurityElement.Escape(documentLibraryFolder) + "</FolderURL>";
                    xmlContent += "<Item>" + SecurityElement.Escape(documentName) + "</Item>";

                    //use following nodes for parameter in Workflow
                    xmlContent += "<IsPartOfProcess>" + partOfProcess.ToString() + "</IsPartOfProcess>";
                    xmlContent += "<ProcessFieldName>" + SecurityElement.Escape(processFieldName) + "</ProcessFieldName>";

                    xmlContent += "</Document>";
                }
            }
            xmlContent += "</Documents>";


            return xmlContent;
        }

        /// <summary>
        /// Gets the specified document as a byte array.
        /// </summary>
        /// <param name="spObject">The SharePoint object.</param>
        /// <param name="listNameOrTitle">The list name or title.</param>
        /// <param name="folderUrl">The folder URL.</param>
        /// <param name="fileName">Name of the file.</param>
        /// <returns></returns>
        public static byte[] GetDocument(SPObject spObject,
            string listNameOrTitle,
            string folderUrl,
            string fileName)
        {
            // Returns the file's full content from spObject.SPWeb. No Exists check is made, so a
            // missing file fails inside OpenBinary instead of returning null as GetFile does.
            if (spObject == null)
            {
                throw new ArgumentNullException(Resources.K2SPSharedResources.errorSPObjectNull
                    .Replace("{0}", "K2SPFilesFunctions")
                    .Replace("{1}", "GetDocument"));
            }
            else if (string.IsNullOrEmpty(listNameOrTitle))
            {
                throw new ArgumentNullException(Resources.K2SPSharedResources.errorListNameOrTitleNull
                    .Replace("{0}", "K2SPFilesFunctions")
                    .Replace("{1}", "GetDocument"));
            }
            else if (string.IsNullOrEmpty(fileName))
            {
                // folderUrl may be empty, for a file at the library root. Only the list and the
                // file name are required.
                throw new ArgumentNullException(Resources.K2SPFilesFunctionsResources.errorFileNameNull.Replace("{0}", "GetDocument"));
            }

            string fileURL = Shared.GetFileUrl(spObject, listNameOrTitle, folderUrl, fileName);

            return spObject.SPWeb.GetFile(fileURL).OpenBinary();
        }

        /// <summary>
        /// Gets the documents.
        /// </summary>
        /// <param name="spObject">The SP object.</param>
        /// <param name="items">The items.</param>
        /// <returns></returns>
        public static string GetDocumentsForFileSystem(SPObject spObject,
            XmlNode items)
        {
            // For each Document child, reads the file, checks it out after reading if CheckOutDoc
            // is true, and echoes the request back with the content added as Base64. FolderPath,
            // Filename and OverwriteLocal are not acted on here; they are only returned for the
            // caller to use. Any failure stops the loop and discards the output built so far.
            if (spObject == null)
            {
                throw new ArgumentNullException(Resources.K2SPSharedResources.errorSPObjectNull
                    .Replace("{0}", "K2SPFilesFunctions")
                    .Replace("{1}", "GetDocumentsForFileSystem"));
            }

            string siteURL = "";
            string documentLibrary = "";
            string documentLibraryFolder = "";
            string documentName = "";
            byte[] oByte = null;
            bool checkOutDoc = false;
            string folderPath = "";
            string fileName = "";
            bool overwriteLocal = false;

            string xmlContent = "";

            xmlContent += "<Documents>";
            foreach (XmlNode innerNode in items.ChildNodes)
            {
                if (innerNode.Name.Equals("Document"))
                {
                    siteURL = innerNode.SelectSingleNode("SiteUrl").InnerText;
                    documentLibrary = HttpUtility.HtmlDecode(innerNode.SelectSingleNode("DocLib").InnerText);
                    documentLibraryFolder = innerNode.SelectSingleNode("DocLibFolder").InnerText;
                    documentName = HttpUtility.HtmlDecode(innerNode.SelectSingleNode("DocumentName").InnerText);
                    checkOutDoc = bool.Parse(innerNode.SelectSingleNode("CheckOutDoc").InnerText);
                    folderPath = innerNode.SelectSingleNode("FolderPath").InnerText;
                    fileName = innerNode.SelectSingleNode("Filename").InnerText;
                    overwriteLocal = bool.Parse(innerNode.SelectSingleNode("OverwriteLocal").InnerText);

                    // The content is read before any checkout. A failed checkout therefore throws
                    // after the read, and that Document never reaches the output.
                    oByte = GetDocument(spObject, documentLibrary, documentLibraryFolder, documentName);

                    if (checkOutDoc)
                        K2SPFilesFunctions.CheckOutDocument(spObject, documentLibrary, documentLibraryFolder, documentName);

                    xmlContent += "<Document>";
                    xmlContent += "<SiteURL>" + siteURL + "</SiteURL>";
                    // ListURL and DocumentName go through SecurityElement.Escape, so "&" becomes
                    // "&amp;". SiteURL, FolderURL, FolderPath and Filename are inserted exactly as
                    // read.
                    xmlContent += "<ListURL>" + SecurityElement.Escape(documentLibrary) + "</ListURL>";
                    xmlContent += "<FolderURL>" + documentLibraryFolder + "</FolderURL>";
                    xmlContent += "<DocumentName>" + SecurityElement.Escape(documentName) + "</DocumentName>";
                    // The whole file is inlined as Base64, which takes four characters for every
                    // three bytes. A 3 MB file adds about 4 MB of text to the returned string.
                    xmlContent += "<FileBase64String>" + Convert.ToBase64String(oByte) + "</FileBase64String>";
                    xmlContent += "<CheckOutDoc>" + checkOutDoc.ToString() + "</CheckOutDoc>";
                    xmlContent += "<FolderPath>" + folderPath + "</FolderPath>";
                    xmlContent += "<Filename>" + fileName + "</Filename>";
                    xmlContent += "<OverwriteLocal>" + overwriteLocal.ToString() + "</OverwriteLocal>";
                    xmlContent += "</Document>";
                }
            }
            xmlContent += "</Documents>";

            return xmlContent;
        }

        /// <summary>
        /// Gets the documents from SharePoint to use in a K2 Field.
        /// </summary>
        /// <param name="spObject">The SP context.</param>
        /// <param name="items">The items to process.</param>
        /// <returns></returns>
        public static string GetDocumentsForK2Field(SPObject spObject, XmlNode items)
        {
            // Same read-then-optional-checkout flow as GetDocumentsForFileSystem. The FieldName,
            // FieldScope, FieldType and FieldDataType values are copied through unchanged so the
            // caller knows which target field each document's Base64 content belongs to.
            if (spObject == null)
            {
                throw new ArgumentNullException(Resources.K2SPSharedResources.errorSPObjectNull
                    .Replace("{0}", "K2SPFilesFunctions")
                    .Replace("{1}", "GetDocumentsForK2Field"));
            }

            string siteURL = "";
            string documentLibrary = "";
            string documentLibraryFolder = "";
            string documentName = "";
            byte[] oByte = null;
            bool checkOutDoc = false;
            string fieldName = "";
            string fieldScope = "";
            string fieldType = "";
            string fieldDataType = "";

            string xmlContent = "";

            xmlContent += "<Documents>";
            foreach (XmlNode innerNode in items.ChildNodes)
            {
                if (innerNode.Name.Equals("Document"))
                {
                    siteURL = innerNode.SelectSingleNode("SiteUrl").InnerText;
                    documentLibrary = HttpUtility.HtmlDecode(innerNode.SelectSingleNode("DocLib").InnerText);
                    documentLibraryFolder = innerNode.SelectSingleNode("DocLibFolder").InnerText;
                    documentName = HttpUtility.HtmlDecode(innerNode.SelectSingleNode("DocumentName").InnerText);
                    checkOutDoc = bool.Parse(innerNode.SelectSingleNode("CheckOutDoc").InnerText);
                    fieldName = innerNode.SelectSingleNode("FieldName").InnerText;
                    fieldScope = innerNode.SelectSingleNode("FieldScope").InnerText;
                    fieldType = innerNode.SelectSingleNode("FieldType").InnerText;
                    fieldDataType = innerNode.SelectSingleNode("FieldDataType").InnerText;

                    // The read happens before the optional checkout, so the returned content is
                    // the version read before the checkout.
                    oByte = GetDocument(spObject, documentLibrary, documentLibraryFolder, documentName);

                    if (checkOutDoc)
                        K2SPFilesFunctions.CheckOutDocument(spObject, documentLibrary, documentLibraryFolder, documentName);

                    xmlContent += "<Document>";
                    xmlContent += "<SiteURL>" + siteURL + "</SiteURL>";
                    // As in the other Get methods, only ListURL and DocumentName are escaped here.
                    xmlContent += "<ListURL>" + SecurityElement.Escape(documentLibrary) + "</ListURL>";
                    xmlContent += "<FolderURL>" + documentLibraryFolder + "</FolderURL>";
                    xmlContent += "<DocumentName>" + SecurityElement.Escape(documentName) + "</DocumentName>";
                    xmlContent += "<FileBase64String>" + Convert.ToBase64String(oByte) + "</FileBase64String>";
                    xmlContent += "<CheckOutDoc>" + checkOutDoc.ToString() + "</CheckOutDoc>";
                    xmlContent += "<FieldName>" + fieldName + "</FieldName>";
                    xmlContent += "<FieldScope>" + fieldScope + "</FieldScope>";
                    xmlContent += "<FieldType>" + fieldType + "</FieldType>";
                    xmlContent += "<FieldDataType>" + fieldDataType + "</FieldDataType>";
                    xmlContent += "</Document>";
                }
            }
            xmlContent += "</Documents>";

            return xmlContent;
        }

        /// <summary>
        /// Gets the documents for XML attachment.
        /// </summary>
        /// <param name="spObject">The SP context.</param>
        /// <param name="items">The XML items to process.</param>
        /// <returns></returns>
        public static string GetDocumentsForXMLAttachment(SPObject spObject, XmlNode items)
        {
            // Same read-then-optional-checkout flow as the other Get methods. This variant carries
            // attachment placement data (field name, scope, two XPath values, two attachment-kind
            // flags and repeating-node details) from input to output unchanged. Every one of those
            // child elements must be present, and the four boolean ones must parse with
            // bool.Parse.
            if (spObject == null)
            {
                throw new ArgumentNullException(Resources.K2SPSharedResources.errorSPObjectNull
                    .Replace("{0}", "K2SPFilesFunctions")
                    .Replace("{1}", "GetDocumentsForXMLAttachment"));
            }
            string siteURL = "";
            string documentLibrary = "";
            string documentLibraryFolder = "";
            string documentName = "";
            byte[] oByte = null;
            bool checkOutDoc = false;
            string attachmentFieldName = "";
            string attachmentFieldScope = "";
            string attachmentFieldXPath = "";
            string attachmentFieldEXPath = "";
            bool isIPAttachment = false;
            bool isPicAttachment = false;
            string repeatingField = "";
            string repeatingFieldScope = "";
            string repeatingFieldXPath = "";
            string repeatingFieldEXPath = "";
            bool isRepeatingNode = false;

            string xmlContent = "";

            xmlContent += "<Documents>";
            foreach (XmlNode innerNode in items.ChildNodes)
            {
                if (innerNode.Name.Equals("Document"))
                {
                    siteURL = innerNode.SelectSingleNode("SiteUrl").InnerText;
                    documentLibrary = HttpUtility.HtmlDecode(innerNode.SelectSingleNode("DocLib").InnerText);
                    documentLibraryFolder = innerNode.SelectSingleNode("DocLibFolder").InnerText;
                    documentName = HttpUtility.HtmlDecode(innerNode.SelectSingleNode("DocumentName").InnerText);
                    checkOutDoc = bool.Parse(innerNode.SelectSingleNode("CheckOutDoc").InnerText);
                    attachmentFieldName = innerNode.SelectSingleNode("AttachmentFieldName").InnerText;
                    attachmentFieldScope = innerNode.SelectSingleNode("AttachmentFieldScope").InnerText;
                    attachmentFieldXPath = innerNode.SelectSingleNode("AttachmentFieldXPath").InnerText;
                    attachmentFieldEXPath = innerNode.SelectSingleNode("AttachmentFieldEXPath").InnerText;
                    isIPAttachment = bool.Parse(innerNode.SelectSingleNode("IsIPAttachment").InnerText);
                    isPicAttachment = bool.Parse(innerNode.SelectSingleNode("IsPicAttachment").InnerText);
                    repeatingField = innerNode.SelectSingleNode("RepeatingNodeField").InnerText;
                    repeatingFieldScope = innerNode.SelectSingleNode("RepeatingNodeFieldScope").InnerText;
                    repeatingFieldXPath = innerNode.SelectSingleNode("RepeatingNodeFieldXPath").InnerText;
                    repeatingFieldEXPath = innerNode.SelectSingleNode("RepeatingNodeFieldEXPath").InnerText;
                    isRepeatingNode = bool.Parse(innerNode.SelectSingleNode("IsRepeatingNode").InnerText);

                    // The content is fetched from spObject.SPWeb even though each Document carries
                    // its own SiteUrl; SiteUrl is only echoed back.
                    oByte = GetDocument(spObject, documentLibrary, documentLibraryFolder, documentName);

                    if (checkOutDoc)
                        K2SPFilesFunctions.CheckOutDocument(spObject, documentLibrary, documentLibraryFolder, documentName);

                    xmlContent += "<Document>";
                    xmlContent += "<SiteURL>" + siteURL + "</SiteURL>";
                    xmlContent += "<ListURL>" + SecurityElement.Escape(documentLibrary) + "</ListURL>";
                    xmlContent += "<FolderURL>" + documentLibraryFolder + "</FolderURL>";
                    xmlContent += "<DocumentName>" + SecurityElement.Escape(documentName) + "</DocumentName>";
                    xmlContent += "<FileBase64String>" + Convert.ToBase64String(oByte) + "</FileBase64String>";
                    xmlContent += "<CheckOutDoc>" + checkOutDoc.ToString() + "</CheckOutDoc>";
                    xmlContent += "<AttachmentFieldName>" + attachmentFieldName + "</AttachmentFieldName>";
                    xmlContent += "<AttachmentFieldScope>" + attachmentFieldScope + "</AttachmentFieldScope>";
                    xmlContent += "<AttachmentFieldXPath>" + attachmentFieldXPath + "</AttachmentFieldXPath>";
                    xmlContent += "<AttachmentFieldEXPath>" + attachmentFieldEXPath + "</AttachmentFieldEXPath>";
                    xmlContent += "<IsIPAttachment>" + isIPAttachment.ToString() + "</IsIPAttachment>";
                    xmlContent += "<IsPicAttachment>" + isPicAttachment.ToString() + "</IsPicAttachment>";
                    xmlContent += "<RepeatingNodeField>" + repeatingField + "</RepeatingNodeField>";
                    xmlContent += "<RepeatingNodeFieldScope>" + repeatingFieldScope + "</RepeatingNodeFieldScope>";
                    xmlContent += "<RepeatingNodeFieldXPath>" + repeatingFieldXPath + "</RepeatingNodeFieldXPath>";
                    xmlContent += "<RepeatingNodeFieldEXPath>" + repeatingFieldEXPath + "</RepeatingNodeFieldEXPath>";
                    xmlContent += "<IsRepeatingNode>" + isRepeatingNode.ToString() + "</IsRepeatingNode>";
                    xmlContent += "</Document>";
                }
            }
            xmlContent += "</Documents>";

            return xmlContent;
        }

        /// <summary>
        /// Gets the file at the specified URL.
        /// The URL includes the file name and should be a full site relative URL.
        /// E.g. /Lists/Shared Documents/MyFile.txt
        /// </summary>
        /// <param name="web">The web.</param>
        /// <param name="locationURL">The location URL.</param>
        /// <returns></returns>
        public static byte[] GetFile(SPWeb web,
            string locationURL)
        {
            // Unlike GetDocument, this takes an SPWeb and a web-relative file path, and it returns
            // null rather than throwing when no file exists at that path.
            if (web == null)
            {
                throw new ArgumentNullException(Resources.K2SPSharedResources.errorSPSiteNull
                    .Replace("{0}", "K2SPFilesFunctions")
                    .Replace("{1}", "GetFile"));
            }
            else if (string.IsNullOrEmpty(locationURL))
            {
                throw new ArgumentNullException(Resources.K2SPSharedResources.errorSPLocationNull
                    .Replace("{0}", "K2SPFilesFunctions")
                    .Replace("{1}", "GetFile"));
            }

            SPFile file = web.GetFile(locationURL);

            if (file.Exists)
            {
                // OpenBinary loads the entire file into memory.
                return file.OpenBinary();
            }

            return null;
        }

        /// <summary>
        /// Copies the specified source doc lib name source doc lib URL to target doc lib url.
        /// </summary>
        /// <param name="spObject">The SPObject.</param>
        /// <param name="sourceDocLibName">Name of the source doc lib.</param>
        /// <param name="sourceDocName">Name of the source doc.</param>
        /// <param name="targetDocLibName">Name of the target doc lib.</param>
        /// <param name="overwriteTargetDoc">if set to <c>true</c> [overwrite target doc].</param>
        public static void CopyDocument(SPObject spObject, string sourceDocLibName, string sourceDocName, string targetDocLibName, Boolean overwriteTargetDoc)
        {
            // Copies a file within spObject.SPWeb, and the copy keeps the source file name. Each
            // path is joined with exactly one "/": "Docs" and "a.txt" give "Docs/a.txt", and
            // "Docs/" gives the same result. There is no folder argument, so the library arguments
            // must already include any folder path.
            if (spObject == null)
            {
                throw new ArgumentNullException(Resources.K2SPSharedResources.errorSPObjectNull
                    .Replace("{0}", "K2SPFilesFunctions")
                    .Replace("{1}", "CopyDocument"));
            }
            else if (string.IsNullOrEmpty(sourceDocLibName))
            {
                throw new ArgumentNullException(Resources.K2SPFilesFunctionsResources.errorSourceDocLibNameNull.Replace("{0}", "CopyDocument"));
            }
            else if (string.IsNullOrEmpty(sourceDocName))
            {
                throw new ArgumentNullException(Resources.K2SPFilesFunctionsResources.errorFileNameNull.Replace("{0}", "CopyDocument"));
            }
            else if (string.IsNullOrEmpty(targetDocLibName))
            {
                throw new ArgumentNullException(Resources.K2SPFilesFunctionsResources.errorDestDocLibNameNull.Replace("{0}", "CopyDocument"));
            }

            string sourceURL = sourceDocLibName;
            if (!sourceURL.EndsWith("/"))
            {
                sourceURL += "/";
            }
            sourceURL += sourceDocName;

            string targetURL = targetDocLibName;
            if (!targetURL.EndsWith("/"))
            {
                targetURL += "/";
            }
            targetURL += sourceDocName;

            // SPFile.CopyTo copies to the target path in the same web. overwriteTargetDoc decides
            // whether an existing target file may be replaced.
            spObject.SPWeb.GetFile(sourceURL).CopyTo(targetURL, overwriteTargetDoc);
        }

        /// <summary>
        /// Checks grouped batch input before any file is moved. Returns a ";"-separated list of
        /// source URLs that are missing or checked out, plus target URLs that already exist when
        /// the Document's OverwriteDoc is false. An empty string means every document passed. For
        /// each group, the source and target site and web are opened from the group's Filter, and
        /// spObject.SPWeb is switched between the two webs to build each URL.
        /// </summary>
        private static string GetErrorFiles(XmlNode items, SPObject spObject)
        {
            StringBuilder errorFolders = new StringBuilder();
            XmlNodeList groups = items.SelectNodes("Group");

            foreach (XmlNode group in groups)
            {
                XmlNode groupFilter = group.SelectSingleNode("Filter");


                // Both site URLs come from the group's Filter, so every Document in a group is
                // checked against one source site and one target site.
                string siteURL = groupFilter.SelectSingleNode("SiteUrl").InnerText;
                string targetSiteURL = groupFilter.SelectSingleNode("TargetSiteUrl").InnerText;

                // The nested using blocks dispose both webs and both sites at the end of each
                // group, including when an exception is thrown.
                using (SPSite site = new SPSite(siteURL))
                {
                    using (SPWeb web = site.OpenWeb())
                    {
                        using (SPSite targetSite = new SPSite(targetSiteURL))
                        {
                            using (SPWeb targetWeb = targetSite.OpenWeb())
                            {

                                // Enumerating the group node yields its child nodes. The name test
                                // skips the Filter and anything else that is not a Document.
                                foreach (XmlNode xnode in group)
                                {
                                    if (xnode.Name.Equals("Document"))
                                    {
                                        string docLibName = HttpUtility.HtmlDecode(xnode.SelectSingleNode("DocLib").InnerText);
                                        string docLibFolder = xnode.SelectSingleNode("DocLibFolder").InnerText;
                                        string targetDocLibName = HttpUtility.HtmlDecode(xnode.SelectSingleNode("TargetDocLibName").InnerText);
                                        string targetDocLibFolder = xnode.SelectSingleNode("TargetDocLibFolder").InnerText;
                                        string documentName = HttpUtility.HtmlDecode(xnode.SelectSingleNode("DocumentName").InnerText);
                                        bool overwrite = bool.Parse(xnode.SelectSingleNode("OverwriteDoc").InnerText);
                                        // Shared.GetFileUrl builds the URL against the web
                                        // currently held by spObject. SPWeb must therefore be set
                                        // to the source web before the source URL is built, and to
                                        // the target web before the target URL is built.
                                        spObject.SPWeb = web;
                                        string folderUrl = Shared.GetFileUrl(spObject, docLibName, docLibFolder, documentName);
                                        SPFile file = spObject.SPWeb.GetFile(folderUrl);
                                        // After the last Document, spObject.SPWeb is left holding
                                        // targetWeb, which is disposed when this group's using
                                        // blocks end.
                                        spObject.SPWeb = targetWeb;
                                        string targetFolderUrl = Shared.GetFileUrl(spObject, targetDocLibName, targetDocLibFolder, documentName);
                                        SPFile targetFile = spObject.SPWeb.GetFile(targetFolderUrl);

                                        if (file.Exists)
                                        {
                                            // A file checked out in any form counts as an error,
                                            // because a checked-out source cannot be copied or
                                            // moved reliably as a batch.
                                            if (file.CheckOutStatus != SPFile.SPCheckOutStatus.None)
                                            {
                                                // A separator is added only between entries, so "a"
                                                // followed by "b" produces "a;b".
                                                if (errorFolders.Length > 0)
                                                    errorFolders.Append(";");
                                                errorFolders.Append(folderUrl);
                                            }
                                        }
                                        else
                                        {
                                            if (errorFolders.Length > 0)
                                                errorFolders.Append(";");
                                            errorFolders.Append(folderUrl);
                                        }

                                        // Each Document's own OverwriteDoc is parsed with
                                        // bool.Parse, so a malformed value throws here. The batch
                                        // methods read the Filter's copy of this flag with
                                        // TryParse.
                                        if (!overwrite)
                                        {
                                            if (targetFile.Exists)
                                            {
                                                if (errorFolders.Length > 0)
                                                    errorFolders.Append(";");
                                                errorFolders.Append(targetFolderUrl);
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }

            return errorFolders.ToString();
        }

        /// <summary>
        /// Copies many documents with the ExportImport helper, one run per group of Documents that
        /// share source site, target site, target library and options. Validation covers the whole
        /// batch: if GetErrorFiles reports anything, nothing is copied. An import error in a later
        /// group still throws after earlier groups have been copied. Output elements are written by
        /// the ObjectImported callback, one for each imported item.
        /// </summary>
        public static string BatchCopyDocument(SPObject spObject, XmlNode items)
        {
            if (spObject == null)
            {
                throw new ArgumentNullException(Resources.K2SPSharedResources.errorSPObjectNull
                    .Replace("{0}", "K2SPFilesFunctions")
                    .Replace("{1}", "BatchCopyDocument"));
            }

            using (StringWriter sw = new StringWriter())
            {
                // The writer wraps sw and is used both by this method and by the ObjectImported
                // callbacks, so every group's output ends up in one Documents element.
                XmlTextWriter xmlWriter = new XmlTextWriter(sw);

                xmlWriter.WriteStartElement("Documents");

                // After regrouping, the code below expects Group elements that each hold a Filter
                // with SiteUrl, TargetSiteUrl, TargetDocLibName, PreserveMetadata,
                // IncludeVersionHistory and OverwriteDoc, followed by the group's Document
                // elements.
                items = Shared.GroupXml(items, "Document", 
                    new List<string>() { "SiteUrl", "TargetSiteUrl", "TargetDocLibName", "PreserveMetadata", "IncludeVersionHistory", "OverwriteDoc" },
                    new List<string>() { "TargetSiteUrl", "TargetDocLibName", "TargetDocLibFolder", "DocumentName" }
                    );

                // Validation runs over every group before anything is copied, so a single missing
                // source, checked-out source or unwanted overwrite cancels the whole batch.
                string errorFolders = GetErrorFiles(items, spObject);

                if (errorFolders.Length > 0)
                {
                    // String.Format inserts the ";"-separated URL list into the resource message.
                    throw new ApplicationException(String.Format(Resources.K2SPFilesFunctionsResources.errorCopyingFiles, errorFolders));
                }

                XmlNodeList groups = items.SelectNodes("Group");

                foreach (XmlNode group in groups)
                {
                    XmlNode filter = group.SelectSingleNode("Filter");


                    string sourceSiteURL = filter.SelectSingleNode("SiteUrl").InnerText;
                    string targetSiteURL = filter.SelectSingleNode("TargetSiteUrl").InnerText;
                    string targetDocLibName = filter.SelectSingleNode("TargetDocLibName").InnerText;

                    bool preserveMedata;
                    // Filter flags are read with TryParse, so a malformed value simply counts as
                    // false. The per-Document flags below use bool.Parse, which throws on a
                    // malformed value.
                    bool success = bool.TryParse(filter.SelectSingleNode("PreserveMetadata").InnerText, out preserveMedata);
                    // PreserveMetadata true selects ImportAll, so user information and dates are
                    // imported with the items. Otherwise None is used.
                    SPImportUserInfoDateTimeOption userInfoDateTimeOption = success && preserveMedata
                        ? SPImportUserInfoDateTimeOption.ImportAll : SPImportUserInfoDateTimeOption.None;

                    bool includeVersionHistory;
                    success = bool.TryParse(filter.SelectSingleNode("IncludeVersionHistory").InnerText, out includeVersionHistory);
                    // IncludeVersionHistory true copies every version of each file. Otherwise only
                    // the current version is copied.
                    SPIncludeVersions includeVersions = success && includeVersionHistory
                        ? SPIncludeVersions.All : SPIncludeVersions.CurrentVersion;

                    bool overwriteTargetDoc;
                    // success is reused for this parse, so at the version choice below it reflects
                    // whether OverwriteDoc parsed.
                    success = bool.TryParse(filter.SelectSingleNode("OverwriteDoc").InnerText, out overwriteTargetDoc);

                    using (SPSite sourceSite = new SPSite(sourceSiteURL))
                    {
                        using (SPSite targetSite = new SPSite(targetSiteURL))
                        {
                            using (SPWeb sourceWeb = sourceSite.OpenWeb())
                            {
                                using (SPWeb targetWeb = targetSite.OpenWeb())
                                {
                                    #region Copies Item
                                    spObject.SPWeb = targetWeb;
                                    // SPList is cleared whenever SPWeb changes, so no list from
                                    // another web stays attached to spObject.
                                    spObject.SPList = null;
                                    SPUpdateVersions updateVersions;
                                    // The version policy depends on the target library. With
                                    // versioning enabled, an overwrite appends a new version; with
                                    // versioning off, the existing file is overwritten. Without
                                    // overwrite, existing targets are ignored. For example,
                                    // OverwriteDoc "true" into a versioned library selects Append.
                                    if (Shared.GetList(spObject, targetDocLibName).EnableVersioning)
                                    {
                                        updateVersions = success && overwriteTargetDoc ? SPUpdateVersions.Append : SPUpdateVersions.Ignore;
                                    }
                                    else
                                    {
                                        updateVersions = success && overwriteTargetDoc ? SPUpdateVersions.Overwrite : SPUpdateVersions.Ignore;
                                    }

                                    // One ExportImport instance per group, created from the source
                                    // and target web URLs.
                                    ExportImport copyItem = new ExportImport(sourceWeb.Url, targetWeb.Url);

                                    copyItem.ImportUserInfo = userInfoDateTimeOption;
                                    copyItem.IncludeVersions = includeVersions;
                                    copyItem.UpdateVersions = updateVersions;

                                    //Make sure method is called before adding items to be exported.
                                    copyItem.ObjectImported += delegate(ObjectImportedEventArgs e)
                                    {
                                        // Runs once for each imported item and writes one Document
                                        // element with the target site, list and folder, the file
                                        // name and the process flags taken from the properties
                                        // attached in AddExportObject. WriteElementString escapes
                                        // these values itself.
                                        ItemExportImportProperties importItem = e.ItemExportImportProperties;

                                        xmlWriter.WriteStartElement("Document");
                                        xmlWriter.WriteElementString("SiteURL", importItem.TargetSiteUrl);
                                        xmlWriter.WriteElementString("ListURL", importItem.TragetListName);
                                        xmlWriter.WriteElementString("FolderURL", importItem.TargetListFolder);
                                        xmlWriter.WriteElementString("Item", importItem.FileName);
                                        xmlWriter.WriteElementString("IsPartOfProcess", importItem.PartOfProcess.ToString());
                                        xmlWriter.WriteElementString("ProcessFieldName", importItem.ProcessFieldName);
                                        xmlWriter.WriteEndElement();
                                    }; 
                                    //End - Make sure method is called before adding items to be exported.

                                    foreach (XmlNode innerNode in group)
                                    {
                                        // Each Document in the group becomes one export object.
                                        // The Document's own TargetDocLibName and
                                        // TargetDocLibFolder are used here, while the library
                                        // checked for versioning above came from the Filter.
                                        if (innerNode.Name.Equals("Document"))
                                        {
                                            string docLibName = HttpUtility.HtmlDecode(innerNode.SelectSingleNode("DocLib").InnerText);
                                            string docLibFolder = innerNode.SelectSingleNode("DocLibFolder").InnerText;
                                            string targetDocLibURL = HttpUtility.HtmlDecode(innerNode.SelectSingleNode("TargetDocLibName").InnerText);
                                            string targetDocLibFolder = innerNode.SelectSingleNode("TargetDocLibFolder").InnerText;
                                            string documentName = HttpUtility.HtmlDecode(innerNode.SelectSingleNode("DocumentName").InnerText);
                                            bool overwrite = bool.Parse(innerNode.SelectSingleNode("OverwriteDoc").InnerText);
                                            bool targetPartOfProcess = bool.Parse(innerNode.SelectSingleNode("TargetPartOfProcess").InnerText);
                                            string targetProcessFieldName = innerNode.SelectSingleNode("TargetProcessFieldName").InnerText;

                                            // The source URL is built while spObject holds
                                            // sourceWeb. spObject is then switched to targetWeb,
                                            // so the properties object receives spObject with the
                                            // target web in it.
                                            spObject.SPWeb = sourceWeb;
                                            spObject.SPList = null;
                                            string folderUrl = Shared.GetFileUrl(spObject, docLibName, docLibFolder, documentName);
                                            SPFile file = spObject.SPWeb.GetFile(folderUrl);
                                            spObject.SPWeb = targetWeb;
                                            ItemExportImportProperties exportImportProperties = new ItemExportImportProperties(targetSiteURL,
                                                targetDocLibURL, targetDocLibFolder, documentName, file.ServerRelativeUrl, targetPartOfProcess, targetProcessFieldName, spObject);

                                            // Queues the file only; nothing is copied until
                                            // CopyItems runs.
                                            copyItem.AddExportObject(file, exportImportProperties);
                                            
                                        }
                                    }

                                    // Runs the copy for the whole group. The ObjectImported
                                    // handler fires during this call, so output is written as
                                    // items are imported.
                                    copyItem.CopyItems();

                                    // Throws only when ErrorOccurred is set and ImportErrors
                                    // contains non-blank text. Copies finished in earlier groups
                                    // stay in place.
                                    if (copyItem.ErrorOccurred && !string.IsNullOrEmpty(copyItem.ImportErrors.Trim()))
                                    {
                                        throw (new ApplicationException(copyItem.ImportErrors));
                                    }
                                    #endregion
                                }
                            }
                        }
                    }

                }

                // Closes the Documents element and flushes the writer before sw is read, so no
                // buffered output is lost.
                xmlWriter.WriteEndElement();//Documents
                xmlWriter.Flush();
                xmlWriter.Close();
                sw.Flush();

                return sw.ToString();
            }


        }

        /// <summary>
        /// Copies the specified sp object.
        /// </summary>
        /// <param name="spObject">The SP object.</param>
        /// <param name="items">The items.</param>
        /// <returns></returns>
        public static string CopyDocument(SPObject spObject, XmlNode items)
        {
            // Copies each Document across sites with CopyFile, which transfers raw content and the
            // property table rather than using the export/import route, and reports each
            // document's target location. Documents are copied one at a time, and a failure stops
            // the loop while earlier copies stay in place. Each copy opens its own sites from the
            // URLs in the XML; spObject is only checked for null.
            if (spObject == null)
            {
                throw new ArgumentNullException(Resources.K2SPSharedResources.errorSPObjectNull
                    .Replace("{0}", "K2SPFilesFunctions")
                    .Replace("{1}", "CopyDocument"));
            }

            string siteURL = "";
            string documentLibrary = "";
            string documentLibraryFolder = "";
            string targetSiteURL = "";
            string targetDocLibName = "";
            string targetDocLibFolder = "";
            string targetProcessFieldName = "";
            string documentName = "";
            bool overwrite = false;
            bool targetPartOfProcess = false;

            string xmlContent = "";

            xmlContent += "<Documents>";
            foreach (XmlNode innerNode in items.ChildNodes)
            {
                if (innerNode.Name.Equals("Document"))
                {
                    siteURL = innerNode.SelectSingleNode("SiteUrl").InnerText;
                    documentLibrary = HttpUtility.HtmlDecode(innerNode.SelectSingleNode("DocLib").InnerText);
                    documentLibraryFolder = innerNode.SelectSingleNode("DocLibFolder").InnerText;
                    targetSiteURL = innerNode.SelectSingleNode("TargetSiteUrl").InnerText;
                    targetDocLibName = HttpUtility.HtmlDecode(innerNode.SelectSingleNode("TargetDocLibName").InnerText);
                    targetDocLibFolder = innerNode.SelectSingleNode("TargetDocLibFolder").InnerText;
                    documentName = HttpUtility.HtmlDecode(innerNode.SelectSingleNode("DocumentName").InnerText);
                    overwrite = bool.Parse(innerNode.SelectSingleNode("OverwriteDoc").InnerText);
                    targetPartOfProcess = bool.Parse(innerNode.SelectSingleNode("TargetPartOfProcess").InnerText);
                    targetProcessFieldName = innerNode.SelectSingleNode("TargetProcessFieldName").InnerText;

                    // CopyFile opens and disposes its own source and target sites and webs for
                    // every Document. Many documents on the same site therefore reopen that site
                    // once per document.
                    CopyFile(siteURL, documentLibrary, documentLibraryFolder, targetSiteURL,
                        targetDocLibName, targetDocLibFolder, documentName, overwrite);



                    xmlContent += "<Document>";
                    // The output describes where each copy landed: the target site, library and
                    // folder, not the source.
                    xmlContent += "<SiteURL>" + targetSiteURL + "</SiteURL>";
                    xmlContent += "<ListURL>" + SecurityElement.Escape(targetDocLibName) + "</ListURL>";
                    xmlContent += "<FolderURL>" + targetDocLibFolder + "</FolderURL>";
                    xmlContent += "<Item>" + SecurityElement.Escape(documentName) + "</Item>";

                    //use following nodes for parameter in Workflow
                    xmlContent += "<IsPartOfProcess>" + targetPartOfProcess.ToString() + "</IsPartOfProcess>";
                    xmlContent += "<ProcessFieldName>" + targetProcessFieldName + "</ProcessFieldName>";

                    xmlContent += "</Document>";
                }
            }

            xmlContent += "</Documents>";

            return xmlContent;
        }

        /// <summary>
        /// Approves the document.
        /// </summary>
        /// <param name="spObject">The sp object.</param>
        /// <param name="DocLibName">Name of the doc lib.</param>
        /// <param name="DocFolderName">Name of the doc folder.</param>
        /// <param name="DocName">Name of the doc.</param>
        /// <param name="Comment">The comment.</param>
        public static void ApproveDocument(SPObject spObject, string DocLibName, string DocFolderName, string DocName, string Comment)
        {
            // Builds an absolute file URL from the web URL, the library, the optional folder and
            // the file name, each cleaned by Shared.CleanUrl2, and approves that file with
            // Comment. An empty folder omits its segment, so web "<web>", library "Docs" and file
            // "a.docx" give "<web>/Docs/a.docx".
            if (spObject == null)
            {
                throw new ArgumentNullException(Resources.K2SPSharedResources.errorSPObjectNull
                    .Replace("{0}", "K2SPFilesFunctions")
                    .Replace("{1}", "ApproveDocument"));
            }
            else if (string.IsNullOrEmpty(DocLibName))
            {
                throw new ArgumentNullException(Resources.K2SPFilesFunctionsResources.errorFileNameNull.Replace("{0}", "ApproveDocument"));
            }
            else if (string.IsNullOrEmpty(DocName))
            {
                throw new ArgumentNullException(Resources.K2SPFilesFunctionsResources.errorDestDocLibNameNull.Replace("{0}", "ApproveDocument"));
            }

            string SourceURL = Shared.CleanUrl2(spObject.SPWeb.Url.ToString());
            DocLibName = Shared.CleanUrl2(DocLibName);
            DocFolderName = Shared.CleanUrl2(DocFolderName);
            DocName = Shared.CleanUrl2(DocName);
            // The folder is tested after cleaning, so the empty check applies to the value
            // CleanUrl2 returned.
            if (DocFolderName == string.Empty)
                SourceURL = SourceURL + "/" + DocLibName + "/" + DocName;
            else
                SourceURL = SourceURL + "/" + DocLibName + "/" + DocFolderName + "/" + DocName;

            spObject.SPWeb.GetFile(SourceURL).Approve(Comment);
        }

        /// <summary>
        /// Validates the SP object; approving documents from XML input is not supported and null is returned.
        /// </summary>
        /// <param name="spObject">The sp object.</param>
        /// <param name="items">The document items.</param>
        public static string ApproveDocument(SPObject spObject, XmlNode items)
        {
            if (spObject == null)
            {
                throw new ArgumentNullException(Resources.K2SPSharedResources.errorSPObjectNull
                    .Replace("{0}", "K2SPFilesFunctions")
                    .Replace("{1}", "MoveDocument"));
            }

            return null;
        }

        /// <summary>
        /// Denies the document.
        /// </summary>
        /// <param name="spObject">The sp object.</param>
        /// <param name="DocLibName">Name of the doc lib.</param>
        /// <param name="DocFolderName">Name of the doc folder.</param>
        /// <param name="DocName">Name of the doc.</param>
        /// <param name="Comment">The comment.</param>
        public static void DenyDocument(SPObject spObject, string DocLibName, string DocFolderName, string DocName, string Comment)
        {
            // Uses the same URL construction as ApproveDocument and rejects the file with Comment
            // through SPFile.Deny.
            if (spObject == null)
            {
                throw new ArgumentNullException(Resources.K2SPSharedResources.errorSPObjectNull
                    .Replace("{0}", "K2SPFilesFunctions")
                    .Replace("{1}", "DenyDocument"));
            }
            else if (string.IsNullOrEmpty(DocLibName))
            {
                throw new ArgumentNullException(Resources.K2SPFilesFunctionsResources.errorFileNameNull.Replace("{0}", "DenyDocument"));
            }
            else if (string.IsNullOrEmpty(DocName))
            {
                throw new ArgumentNullException(Resources.K2SPFilesFunctionsResources.errorDestDocLibNameNull.Replace("{0}", "DenyDocument"));
            }

            string SourceURL = Shared.CleanUrl2(spObject.SPWeb.Url.ToString());
            DocLibName = Shared.CleanUrl2(DocLibName);
            DocFolderName = Shared.CleanUrl2(DocFolderName);
            DocName = Shared.CleanUrl2(DocName);
            if (DocFolderName == string.Empty)
                SourceURL = SourceURL + "/" + DocLibName + "/" + DocName;
            else
                SourceURL = SourceURL + "/" + DocLibName + "/" + DocFolderName + "/" + DocName;

            spObject.SPWeb.GetFile(SourceURL).Deny(Comment);
        }
        /// <summary>
        /// Validates the SP object; denying documents from XML input is not supported and null is returned.
        /// </summary>
        /// <param name="spObject">The sp object.</param>
        /// <param name="items">The document items.</param>
        public static string DenyDocument(SPObject spObject, XmlNode items)
        {
            if (spObject == null)
            {
                throw new ArgumentNullException(Resources.K2SPSharedResources.errorSPObjectNull
                    .Replace("{0}", "K2SPFilesFunctions")
                    .Replace("{1}", "MoveDocument"));
            }

            return null;
        }

        /// <summary>
        /// Moves the specified source doc lib name source doc lib URL to target doc lib url.
        /// </summary>
        /// <param name="spObject">The SPObject.</param>
        /// <param name="sourceDocLibName">Name of the source doc lib.</param>
        /// <param name="sourceDocName">Name of the source doc.</param>
        /// <param name="targetDocLibName">Name of the target doc lib.</param>
        /// <param name="overwriteTargetDoc">if set to <c>true</c> [overwrite target doc].</param>
        public static void MoveDocument(SPObject spObject, string sourceDocLibName, string sourceDocName, string targetDocLibName, Boolean overwriteTargetDoc)
        {
            // Moves a file within spObject.SPWeb, joining paths with exactly one "/" as
            // CopyDocument does. The target keeps the source file name, and MoveTo removes the
            // file from its old location.
            if (spObject == null)
            {
                throw new ArgumentNullException(Resources.K2SPSharedResources.errorSPObjectNull
                    .Replace("{0}", "K2SPFilesFunctions")
                    .Replace("{1}", "MoveDocument"));
            }
            else if (string.IsNullOrEmpty(sourceDocLibName))
            {
                throw new ArgumentNullException(Resources.K2SPFilesFunctionsResources.errorSourceDocLibNameNull.Replace("{0}", "MoveDocument"));
            }
            else if (string.IsNullOrEmpty(sourceDocName))
            {
                throw new ArgumentNullException(Resources.K2SPFilesFunctionsResources.errorFileNameNull.Replace("{0}", "MoveDocument"));
            }
            else if (string.IsNullOrEmpty(targetDocLibName))
            {
                throw new ArgumentNullException(Resources.K2SPFilesFunctionsResources.errorDestDocLibNameNull.Replace("{0}", "MoveDocument"));
            }

            string sourceURL = sourceDocLibName;
            if (!sourceURL.EndsWith("/"))
            {
                sourceURL += "/";
            }
            sourceURL += sourceDocName;

            string targetURL = targetDocLibName;
            if (!targetURL.EndsWith("/"))
            {
                targetURL += "/";
            }
            targetURL += sourceDocName;

            spObject.SPWeb.GetFile(sourceURL).MoveTo(targetURL, overwriteTargetDoc);
        }

        /// <summary>
        /// Moves the document.
        /// </summary>
        /// <param name="spObject">The SP object.</param>
        /// <param name="items">The items.</param>
        /// <returns></returns>
        public static string MoveDocument(SPObject spObject, XmlNode items)
        {
            // Moves each Document by copying it with CopyFile and then deleting the source with
            // DeleteDocument through spObject.SPWeb. The source must therefore be reachable from
            // spObject's web regardless of SiteUrl. If the copy fails, the source stays; if the
            // delete fails, the copy remains and the source is left too. With the recycle bin
            // enabled, the source goes to the recycle bin. The output describes both source and
            // target.
            if (spObject == null)
            {
                throw new ArgumentNullException(Resources.K2SPSharedResources.errorSPObjectNull
                    .Replace("{0}", "K2SPFilesFunctions")
                    .Replace("{1}", "MoveDocument"));
            }

            string siteURL = string.Empty;
            string documentLibrary = string.Empty;
            string documentLibraryFolder = string.Empty;
            bool updateProcessField = false;
            string processFieldName = string.Empty;
            string targetSiteURL = string.Empty;
            string targetDocLibName = string.Empty;
            string targetDocLibFolder = string.Empty;
            string documentName = string.Empty;
            bool overwrite = false;

            string xmlContent = string.Empty;

            xmlContent += "<Documents>";
            foreach (XmlNode innerNode in items.ChildNodes)
            {
                if (innerNode.Name.Equals("Document"))
                {
                    siteURL = innerNode.SelectSingleNode("SiteUrl").InnerText;
                    documentLibrary = HttpUtility.HtmlDecode(innerNode.SelectSingleNode("DocLib").InnerText);
                    documentLibraryFolder = innerNode.SelectSingleNode("DocLibFolder").InnerText;

                    // UpdateProcessField must be present and parse with bool.Parse.
                    // ProcessFieldName is read only when it is true.
                    updateProcessField = bool.Parse(innerNode.SelectSingleNode("UpdateProcessField").InnerText);

                    if (updateProcessField)
                    {
                        processFieldName = innerNode.SelectSingleNode("ProcessFieldName").InnerText;
                    }

                    targetSiteURL = innerNode.SelectSingleNode("TargetSiteUrl").InnerText;
                    targetDocLibName = HttpUtility.HtmlDecode(innerNode.SelectSingleNode("TargetDocLibName").InnerText);
                    targetDocLibFolder = innerNode.SelectSingleNode("TargetDocLibFolder").InnerText;
                    documentName = HttpUtility.HtmlDecode(innerNode.SelectSingleNode("DocumentName").InnerText);
                    overwrite = bool.Parse(innerNode.SelectSingleNode("OverwriteDoc").InnerText);

                    // The copy runs first. If it throws, the source is never deleted and the loop
                    // stops.
                    CopyFile(siteURL, documentLibrary, documentLibraryFolder, targetSiteURL,
                        targetDocLibName, targetDocLibFolder, documentName, overwrite);

                    // The source is deleted only after CopyFile returned without an exception.
                    DeleteDocument(spObject, documentLibrary, documentLibraryFolder, documentName);

                    xmlContent += "<Document>";
                    xmlContent += "<SiteURL>" + siteURL + "</SiteURL>";
                    xmlContent += "<ListURL>" + SecurityElement.Escape(documentLibrary) + "</ListURL>";
                    xmlContent += "<FolderURL>" + documentLibraryFolder + "</FolderURL>";
                    xmlContent += "<Item>" + SecurityElement.Escape(documentName) + "</Item>";
                    xmlContent += "<TargetSiteUrl>" + targetSiteURL + "</TargetSiteUrl>";
                    xmlContent += "<TargetDocLibName>" + SecurityElement.Escape(targetDocLibName) + "</TargetDocLibName>";
                    xmlContent += "<TargetDocLibFolder>" + targetDocLibFolder + "</TargetDocLibFolder>";
                    xmlContent += "<UpdateProcessField>" + updateProcessField.ToString() + "</UpdateProcessField>";
                    xmlContent += "<ProcessFieldName>" + processFieldName + "</ProcessFieldName>";
                    xmlContent += "</Document>";
                }
            }

            xmlContent += "</Documents>";

            return xmlContent;
        }

        /// <summary>
        /// Follows the same grouping, validation, option parsing and version policy as
        /// BatchCopyDocument, but each group runs MoveItems. The output describes both the source
        /// and the target of every moved item. As with copying, a failure in a later group leaves
        /// earlier groups' moves in place.
        /// </summary>
        public static string BatchMoveDocument(SPObject spObject, XmlNode items)
        {
            if (spObject == null)
            {
                throw new ArgumentNullException(Resources.K2SPSharedResources.errorSPObjectNull
                    .Replace("{0}", "K2SPFilesFunctions")
                    .Replace("{1}", "BatchMoveDocument"));
            }

            using (StringWriter sw = new StringWriter())
            {
                // Shared with the ObjectImported handler below, which writes one Document element
                // into it for each moved item.
                XmlTextWriter xmlWriter = new XmlTextWriter(sw);

                xmlWriter.WriteStartElement("Documents");

                items = Shared.GroupXml(items, "Document",
                    new List<string>() { "SiteUrl", "TargetSiteUrl", "TargetDocLibName", "PreserveMetadata", "IncludeVersionHistory", "OverwriteDoc" },
                    new List<string>() { "TargetSiteUrl", "TargetDocLibName", "TargetDocLibFolder", "DocumentName" }
                    );

                string errorFolders = GetErrorFiles(items, spObject);

                if (errorFolders.Length > 0)
                {
                    throw new ApplicationException(String.Format(Resources.K2SPFilesFunctionsResources.errorMovingFiles, errorFolders));
                }

                XmlNodeList groups = items.SelectNodes("Group");

                foreach (XmlNode group in groups)
                {
                    XmlNode filter = group.SelectSingleNode("Filter");


                    string sourceSiteURL = filter.SelectSingleNode("SiteUrl").InnerText;
                    string targetSiteURL = filter.SelectSingleNode("TargetSiteUrl").InnerText;
                    string targetDocLibName = filter.SelectSingleNode("TargetDocLibName").InnerText;

                    bool preserveMedata;
                    bool success = bool.TryParse(filter.SelectSingleNode("PreserveMetadata").InnerText, out preserveMedata);
                    SPImportUserInfoDateTimeOption userInfoDateTimeOption = success && preserveMedata
                        ? SPImportUserInfoDateTimeOption.ImportAll : SPImportUserInfoDateTimeOption.None;

                    bool includeVersionHistory;
                    success = bool.TryParse(filter.SelectSingleNode("IncludeVersionHistory").InnerText, out includeVersionHistory);
                    SPIncludeVersions includeVersions = success && includeVersionHistory
                        ? SPIncludeVersions.All : SPIncludeVersions.CurrentVersion;

                    bool overwriteTargetDoc;
                    success = bool.TryParse(filter.SelectSingleNode("OverwriteDoc").InnerText, out overwriteTargetDoc);

                    using (SPSite sourceSite = new SPSite(sourceSiteURL))
                    {
                        using (SPWeb sourceWeb = sourceSite.OpenWeb())
                        {
                            using (SPSite targetSite = new SPSite(targetSiteURL))
                            {
                                using (SPWeb targetWeb = targetSite.OpenWeb())
                                {
                                    spObject.SPWeb = targetWeb;
                                    spObject.SPList = null;
                                    SPUpdateVersions updateVersions;
                                    // The target library comes from the group's Filter, and its
                                    // versioning setting picks Append or Overwrite for overwrites,
                                    // as in BatchCopyDocument.
                                    if (Shared.GetList(spObject, targetDocLibName).EnableVersioning)
                                    {
                                        updateVersions = success && overwriteTargetDoc ? SPUpdateVersions.Append : SPUpdateVersions.Ignore;
                                    }
                                    else
                                    {
                                        updateVersions = success && overwriteTargetDoc ? SPUpdateVersions.Overwrite : SPUpdateVersions.Ignore;
                                    }

                                    ExportImport moveItem = new ExportImport(sourceWeb.Url, targetWeb.Url);

                                    moveItem.ImportUserInfo = userInfoDateTimeOption;
                                    moveItem.IncludeVersions = includeVersions;
                                    moveItem.UpdateVersions = updateVersions;

                                    //Make sure method is called before adding items to be exported.
                                    moveItem.ObjectImported += delegate(ObjectImportedEventArgs e)
                                    {
                                        // Writes source and target details for each moved item.
                                        // The target library's root folder name is resolved
                                        // through spObject, whose SPWeb is targetWeb during
                                        // MoveItems because the loop below ends with that
                                        // assignment.
                                        ItemExportImportProperties importItem = e.ItemExportImportProperties;

                                        xmlWriter.WriteStartElement("Document");
                                        xmlWriter.WriteElementString("SiteURL", importItem.SourceSiteUrl);
                                        xmlWriter.WriteElementString("ListURL", importItem.SourceListName);
                                        xmlWriter.WriteElementString("FolderURL", importItem.SourceListFolder);
                                        xmlWriter.WriteElementString("Item", importItem.FileName);
                                        xmlWriter.WriteElementString("TargetSiteUrl", importItem.TargetSiteUrl);
                                        xmlWriter.WriteElementString("TargetDocLibName", importItem.TragetListName);
                                        // Shared.GetList is called inside the callback, so it
                                        // resolves the list against whatever web spObject holds at
                                        // that moment.
                                        xmlWriter.WriteElementString("TargetDocLibURL", Shared.GetList(spObject, importItem.TragetListName).RootFolder.Name);
                                        xmlWriter.WriteElementString("TargetDocLibFolder", importItem.TargetListFolder);
                                        xmlWriter.WriteElementString("UpdateProcessField", importItem.PartOfProcess.ToString());
                                        xmlWriter.WriteElementString("ProcessFieldName", importItem.ProcessFieldName);
                                        xmlWriter.WriteEndElement();
                                    };
                                    //End - Make sure method is called before adding items to be exported.

                                    foreach (XmlNode innerNode in group)
                                    {
                                        // Unlike the copy loop, each Document here must carry
                                        // UpdateProcessField. Its ProcessFieldName is read only
                                        // when that flag is true, and otherwise stays empty.
                                        if (innerNode.Name.Equals("Document"))
                                        {
                                            string docLibName = HttpUtility.HtmlDecode(innerNode.SelectSingleNode("DocLib").InnerText);
                                            string docLibFolder = innerNode.SelectSingleNode("DocLibFolder").InnerText;

                                            bool updateProcessField;
                                            string processFieldName = string.Empty;

                                            updateProcessField = bool.Parse(innerNode.SelectSingleNode("UpdateProcessField").InnerText);

                                            if (updateProcessField)
                                            {
                                                processFieldName = innerNode.SelectSingleNode("ProcessFieldName").InnerText;
                                            }

                                            string targetDocLibName1 = HttpUtility.HtmlDecode(innerNode.SelectSingleNode("TargetDocLibName").InnerText);
                                            string targetDocLibFolder = innerNode.SelectSingleNode("TargetDocLibFolder").InnerText;
                                            string documentName = HttpUtility.HtmlDecode(innerNode.SelectSingleNode("DocumentName").InnerText);
                                            bool overwrite = bool.Parse(innerNode.SelectSingleNode("OverwriteDoc").InnerText);

                                            spObject.SPWeb = sourceWeb;
                                            spObject.SPList = null;
                                            // The source URL is built while spObject holds
                                            // sourceWeb, just before the switch to targetWeb.
                                            SPFile file = spObject.SPWeb.GetFile(Shared.GetFileUrl(spObject, docLibName, docLibFolder, documentName));
                                            spObject.SPWeb = targetWeb;
                                            // This constructor overload also records the source
                                            // site, library and folder, which the callback writes
                                            // as SiteURL, ListURL and FolderURL.
                                            ItemExportImportProperties exportImportProperties = new ItemExportImportProperties(sourceSiteURL,
                                                docLibName, docLibFolder, targetSiteURL, targetDocLibName1, targetDocLibFolder, documentName, file.ServerRelativeUrl,
                                                updateProcessField, processFieldName, spObject);

                                            moveItem.AddExportObject(file, exportImportProperties);
                                        }
                                    }

                                    // Runs the move for the whole group. ObjectImported fires for
                                    // each item during this call.
                                    moveItem.MoveItems();

                                    if (moveItem.ErrorOccurred && !string.IsNullOrEmpty(moveItem.ImportErrors.Trim()))
                                    {
                                        throw (new ApplicationException(moveItem.ImportErrors));
                                    }
                                }
                            }
                        }
                    }

                }

                xmlWriter.WriteEndElement();//Documents
                xmlWriter.Flush();
                xmlWriter.Close();
                sw.Flush();

                return sw.ToString();
            }
        }

        /// <summary>
        /// Gets all the document's meta data from the document library using the specified file URL.
        /// </summary>
        /// <param name="spObject">The SP object.</param>
        /// <param name="listNameOrTitle">The list name or title.</param>
        /// <param name="folderURL">The folder URL.</param>
        /// <param name="fileName">Name of the file.</param>
        /// <param name="includeReadOnly">if set to <c>true</c> [include read only].</param>
        /// <returns></returns>
        public static K2SPField[] GetDocumentMetaData(SPObject spObject, string listNameOrTitle, string folderURL, string fileName, bool includeReadOnly)
        {
            // Returns a K2SPField for each field of the file's item that is either the ContentType
            // field or accepted by Shared.IsValidFieldType, and that currently holds a non-null
            // value. With includeReadOnly false, read-only fields are left out. A missing file
            // throws instead of returning an empty array.
            if (spObject == null)
            {
                throw new ArgumentNullException(Resources.K2SPSharedResources.errorSPObjectNull
                    .Replace("{0}", "K2SPFilesFunctions")
                    .Replace("{1}", "GetDocumentMetaData"));
            }
            else if (string.IsNullOrEmpty(listNameOrTitle))
            {
                throw new ArgumentNullException(Resources.K2SPSharedResources.errorListNameOrTitleNull
                    .Replace("{0}", "K2SPFilesFunctions")
                    .Replace("{1}", "GetDocumentMetaData"));
            }
            else if (string.IsNullOrEmpty(fileName))
            {
                throw new ArgumentNullException("GetDocumentMetaData - fileName");
            }
            string fileURL = Shared.GetFileUrl(spObject, listNameOrTitle, folderURL, fileName);

            SPFile spFile = spObject.SPWeb.GetFile(fileURL);

            List<K2SPField> metaData = new List<K2SPField>();
            if (spFile.Exists)
            {
                K2SPField field = null;
                foreach (SPField spField in spFile.Item.Fields)
                {
                    if (spField.InternalName.Equals("ContentType", StringComparison.InvariantCultureIgnoreCase)
                        || Shared.IsValidFieldType(spField.TypeAsString))
                    {
                        if (!includeReadOnly)
                        {
                            // When includeReadOnly is false, this skips every field whose
                            // ReadOnlyField is true. When includeReadOnly is true, the outer test
                            // is never entered and all fields are kept.
                            if (!spField.ReadOnlyField.Equals(includeReadOnly))
                            {
                                continue;
                            }
                        }
                        // Fields with null values are omitted, so the array length varies from
                        // document to document and field positions are not stable.
                        if (spFile.Item[spField.Id] != null)
                        {
                            field = new K2SPField();
                            field.Title = spField.Title;
                            field.InternalName = spField.InternalName;
                            // The value's text form is produced by Shared.GetSPListItemValue,
                            // which also receives spObject and the field.
                            field.Value = Shared.GetSPListItemValue(spObject, spFile.Item, spField);
                            field.Type = spField.TypeAsString;
                            metaData.Add(field);
                        }
                    }
                }
            }
            else
            {
                throw new Exception("Get Meta Data failed - Specified file does not exist.");
            }

            return metaData.ToArray();
        }


        /// <summary>
        /// Gets all the document's meta data from the document library using the specified file URL.
        /// </summary>
        /// <param name="spObject">The SP object.</param>
        /// <param name="listNameOrTitle">The list name or title.</param>
        /// <param name="folderURL">The folder URL.</param>
        /// <param name="fileName">Name of the file.</param>
        /// <param name="includeReadOnly">if set to <c>true</c> [include read only].</param>
        /// <returns></returns>
        public static K2SPField[] GetAllDocumentMetaData(SPObject spObject, string listNameOrTitle, string folderURL, string fileName, bool includeReadOnly)
        {
            // Differs from GetDocumentMetaData only in its final filter. Fields are returned even
            // when their value is null, but hidden fields and WorkflowStatus fields are dropped.
            // The null-argument messages name GetDocumentMetaData.
            if (spObject == null)
            {
                throw new ArgumentNullException(Resources.K2SPSharedResources.errorSPObjectNull
                    .Replace("{0}", "K2SPFilesFunctions")
                    .Replace("{1}", "GetDocumentMetaData"));
            }
            else if (string.IsNullOrEmpty(listNameOrTitle))
            {
                throw new ArgumentNullException(Resources.K2SPSharedResources.errorListNameOrTitleNull
                    .Replace("{0}", "K2SPFilesFunctions")
                    .Replace("{1}", "GetDocumentMetaData"));
            }
            else if (string.IsNullOrEmpty(fileName))
            {
                throw new ArgumentNullException("GetDocumentMetaData - fileName");
            }
            string fileURL = Shared.GetFileUrl(spObject, listNameOrTitle, folderURL, fileName);

            SPFile spFile = spObject.SPWeb.GetFile(fileURL);

            List<K2SPField> metaData = new List<K2SPField>();
            if (spFile.Exists)
            {
                K2SPField field = null;
                foreach (SPField spField in spFile.Item.Fields)
                {
                    if (spField.InternalName.Equals("ContentType", StringComparison.InvariantCultureIgnoreCase)
                        || Shared.IsValidFieldType(spField.TypeAsString))
                    {
                        if (!includeReadOnly)
                        {
                            if (!spField.ReadOnlyField.Equals(includeReadOnly))
                            {
                                continue;
                            }
                        }
                        // Replaces the null-value test of GetDocumentMetaData: empty fields are
                        // kept, so the caller sees every visible field, including unset ones.
                        if (!spField.Hidden && spField.Type != SPFieldType.WorkflowStatus)
                        {
                            field = new K2SPField();
                            field.Title = spField.Title;
                            field.InternalName = spField.InternalName;
                            field.Value = Shared.GetSPListItemValue(spObject, spFile.Item, spField);
                            field.Type = spField.TypeAsString;
                            metaData.Add(field);
                        }
                    }
                }
            }
            else
            {
                throw new Exception("Get Meta Data failed - Specified file does not exist.");
            }

            return metaData.ToArray();
        }


        /// <summary>
        /// Sets the document meta data using only the internal name of the list of fields. 
        /// The internal field name used to set the Sharepoint field must be passed in the 
        /// K2SPField.Name variable and the value counterpart of the field must be passed 
        /// in the K2SPField.Value variable. This method does not use the field title.
        /// 
        /// When setting list item metadata, K2SPField objects contains the following mult-part 
        /// meta information:
        /// 1) Title = Contains the title of a list item field (E.g. Content Type).
        /// 2) Name = Contains the internal name of a SPList item field (E.g. ContentType).
        /// 3) Value = Contains the field value to be set in the field property Name.
        /// 
        /// </summary>
        /// <param name="spObject">The SP object.</param>
        /// <param name="listNameOrTitle">The list name or title.</param>
        /// <param name="folderUrl">The folder URL.</param>
        /// <param name="fileName">Name of the file.</param>
        /// <param name="metaData">A K2SPField.</param>
        public static void SetDocumentMetaDataUsingOnlyInternalNames(SPObject spObject, string listNameOrTitle, string folderUrl,
            string fileName, K2SPField[] metaData)
        {
            // Matches each K2SPField to the file's item by InternalName, and fields the item lacks
            // are skipped without error. An empty Value is skipped unless IsClear is set. Each
            // value is converted according to the field's type and assigned on the item. The item
            // is saved once, at the end, and only if something was assigned.
            if (spObject == null)
            {
                throw new ArgumentNullException(Resources.K2SPSharedResources.errorSPObjectNull
                    .Replace("{0}", "K2SPFilesFunctions")
                    .Replace("{1}", "SetDocumentMetaDataUsingOnlyInternalNames"));
            }
            else if (string.IsNullOrEmpty(listNameOrTitle))
            {
                throw new ArgumentNullException(Resources.K2SPSharedResources.errorListNameOrTitleNull
                    .Replace("{0}", "K2SPFilesFunctions")
                    .Replace("{1}", "SetDocumentMetaDataUsingOnlyInternalNames"));
            }
            else if (string.IsNullOrEmpty(fileName))
            {
                throw new ArgumentNullException(Resources.K2SPFilesFunctionsResources.errorFileNameNull.Replace("{0}", "SetDocumentMetaDataUsingOnlyInternalNames"));
            }
            if (metaData == null || metaData.Length.Equals(0))
            {
                throw new ArgumentNullException(Resources.K2SPFilesFunctionsResources.errorMetadataNull.Replace("{0}", "SetDocumentMetaDataUsingOnlyInternalNames"));
            }

            // Lets the web accept the item update below.
            spObject.SPWeb.AllowUnsafeUpdates = true;

            string fileURL = Shared.GetFileUrl(spObject, listNameOrTitle, folderUrl, fileName);

            SPWeb obSPWeb = spObject.SPWeb;

            bool changesMade = false;
            SPFile spFile = obSPWeb.GetFile(fileURL);

            foreach (K2SPField fieldData in metaData)
            {
                if (!fieldData.Value.Equals(string.Empty) || fieldData.IsClear)
                {
                    if (spFile.Item.Fields.ContainsField(fieldData.InternalName))
                    {
                        // Branches on the field's type name, upper-cased. Types not listed below
                        // go to the default branch.
                        string fieldType = spFile.Item.Fields.GetFieldByInternalName(fieldData.InternalName).TypeAsString.ToUpper();

                        switch (fieldType)
                        {
                            case "BOOLEAN":
                                // Stores the boolean returned by Shared.GetBooleanValue rather
                                // than the caller's text.
                                spFile.Item[fieldData.InternalName] = Shared.GetBooleanValue(fieldData.Value);

                                changesMade = true;
                                break;

                            case "DATETIME":
                                if (!fieldData.Value.Equals(""))
                                {
                                    // Unlike GenerateProperties, this comparison with the today
                                    // label is case-sensitive. An empty value, reachable only with
                                    // IsClear, clears the date.
                                    if (fieldData.Value.Equals(Resources.K2SPSharedResources.labelTodaysDate))
                                    {
                                        spFile.Item[fieldData.InternalName] = DateTime.Now.ToString("yyyy-MM-dd'T'HH:mm:ss");
                                    }
                                    else
                                    {
                                        DateTime datetime = Convert.ToDateTime(fieldData.Value);
                                        string formattedDateTime = datetime.ToString("yyyy-MM-dd'T'HH:mm:ss");

                                        // A date rejected by Shared.IsDateWithinLimits is not
                                        // written, but changesMade is still set, so the item is
                                        // saved with its other changes.
                                        if (Shared.IsDateWithinLimits(formattedDateTime))
                                        {
                                            spFile.Item[fieldData.InternalName] = formattedDateTime;
                                        }
                                    }
                                }
                                else
                                {
                                    spFile.Item[fieldData.InternalName] = null;
                                }

                                changesMade = true;
                                break;

                            case "NUMBER":
                                // When the field's schema marks it as a percentage, the caller's
                                // whole number is divided by 100, so "25" is stored as 0.25.
                                // Otherwise the text is assigned as is.
                                if (Shared.IsNumberItemPercentageSelected(spFile.Item.Fields.GetFieldByInternalName(fieldData.InternalName).SchemaXml))
                                {
                                    spFile.Item[fieldData.InternalName] = (Double.Parse(fieldData.Value) / 100);
                                }
                                else
                                {
                                    spFile.Item[fieldData.InternalName] = fieldData.Value;
                                }

                                changesMade = true;
                                break;

                            // A single-user field receives the numeric principal id. A multi-user
                            // field is rebuilt from empty as "id;#login", with ";#" between
                            // entries; for example, "a;b" becomes "<id a>;#<login a>;#<id
                            // b>;#<login b>". An empty value changes nothing but still sets
                            // changesMade.
                            case "USERMULTI":
                            case "USER":
                                if (!fieldData.Value.Equals(""))
                                {
                                    Type fieldValueType = spFile.Item.Fields.GetFieldByInternalName(fieldData.InternalName).FieldValueType;
                                    if (fieldValueType.Equals(typeof(SPFieldUserValue)))
                                    {
                                        spFile.Item[fieldData.InternalName] = K2SPUsersGroupsFunctions.GetPrincipalID(spObject, fieldData.Value);
                                    }
                                    else if (fieldValueType.Equals(typeof(SPFieldUserValueCollection)))
                                    {
                                        // The field is cleared first so the loop can append to the
                                        // item's current text value entry by entry.
                                        spFile.Item[fieldData.InternalName] = string.Empty;
                                        if (fieldData.Value.Contains(";"))
                                        {
                                            string[] internalFieldArray = Regex.Split(fieldData.Value, ";");
                                            int internalFieldCount = 0;
                                            foreach (string item in internalFieldArray)
                                            {
                                                string principalName = item.Trim();
                                                internalFieldCount += 1;
                                                spFile.Item[fieldData.InternalName] = spFile.Item[fieldData.InternalName] + K2SPUsersGroupsFunctions.GetPrincipalID(spObject, principalName).ToString() + ";#" + K2SPUsersGroupsFunctions.GetPrincipalLoginName(spObject, principalName);

                                                if (!internalFieldCount.Equals(internalFieldArray.Length))
                                                {
                                                    spFile.Item[fieldData.InternalName] = spFile.Item[fieldData.InternalName] + ";#";
                                                }
                                            }
                                        }
                                        else
                                        {
                                            spFile.Item[fieldData.InternalName] = spFile.Item[fieldData.InternalName] + K2SPUsersGroupsFunctions.GetPrincipalID(spObject, fieldData.Value).ToString() + ";#" + K2SPUsersGroupsFunctions.GetPrincipalLoginName(spObject, fieldData.Value);
                                        }
                                    }
                                }

                                changesMade = true;
                                break;

                            case "NOTE": //MultiLineField
                                // A field rendered by the plain NoteField control gets the
                                // URL-decoded value as is. Any other rendering gets the paragraph
                                // rewrite described for GenerateProperties, applied to the
                                // URL-decoded value. Because of the URL decoding, a "+" in the
                                // input becomes a space.
                                if (spFile.Item.Fields.GetFieldByInternalName(fieldData.InternalName).FieldRenderingControl.GetType().Equals(typeof(NoteField)))
                                {
                                    spFile.Item[fieldData.InternalName] = HttpUtility.UrlDecode(fieldData.Value);
                                    changesMade = true;
                                    break;
                                }
                                else
                                {
                                    //Known bug where the back-ends firsts carriage return will disappear when inserting data to a Sharepoint Note control.
                                    string multiLineTextValue = HttpUtility.UrlDecode(fieldData.Value);

                                    // Stripping the outer tags and turning each </p> into a
                                    // newline lets the value be re-wrapped line by line below.
                                    if (multiLineTextValue.StartsWith("<p>") && multiLineTextValue.EndsWith("</p>"))
                                    {
                                        multiLineTextValue = multiLineTextValue.Replace("<p>", "");
                                        multiLineTextValue = multiLineTextValue.Replace("</p>", "\n");
                                    }
                                    if (!multiLineTextValue.Contains("\n"))
                                    {
                                        multiLineTextValue = multiLineTextValue + "\n";
                                    }

                                    string temp = "";

                                    if (multiLineTextValue.Contains("\n"))
                                    {
                                        string[] internalFieldArray = Regex.Split(multiLineTextValue, "\n");
                                        for (int i = 0; i < internalFieldArray.Length; i++)
                                        {
                                            string fieldValue = internalFieldArray[i];
                                            if (!fieldValue.Equals(""))
                                            {
                                                temp += "<p>" + fieldValue.Replace("\r", "") + "</p>";
                                            }
                                        }
                                    }

                                    // UrlDecode runs a second time on the assembled markup, so a
                                    // "%xx" sequence that survived the first decode is decoded
                                    // again.
                                    spFile.Item[fieldData.InternalName] = HttpUtility.UrlDecode(temp.Replace("</p><p>", "</p>\r\n<p>"));
                                    changesMade = true;
                                    break;
                                }

                            case "TAXONOMYFIELDTYPE":
                                // Taxonomy fields are handed to TaxonomyHelper with the whole
                                // K2SPField. false selects the single-value form here, and true
                                // selects the multi-value form in the next case.
                                TaxonomyHelper.SetTaxonomyValues(false, spFile.Item, fieldData);
                                changesMade = true;
                                break;

                            case "TAXONOMYFIELDTYPEMULTI":
                                TaxonomyHelper.SetTaxonomyValues(true, spFile.Item, fieldData);
                                changesMade = true;
                                break;

                            case "CROSSPROJECTLINK":
                                // A cross-project link is overwritten only when the item already
                                // holds a value, yet changesMade is set either way.
                                if (spFile.Item[fieldData.InternalName] != null)
                                {
                                    spFile.Item[fieldData.InternalName] = fieldData.Value;
                                }
                                changesMade = true;
                                break;

                            case "LOOKUP":
                            case "LOOKUPMULTI":
                                // This branch runs only when the field is an SPFieldLookup.
                                if (spFile.Item.Fields.GetFieldByInternalName(fieldData.InternalName) is SPFieldLookup lookupfield)
                                {
                                    // For a lookup to a text column, a plain value is resolved by
                                    // querying the lookup list for an item whose lookup column
                                    // equals it exactly, and "ID;#value" is stored from the first
                                    // match; for example, "Berlin" matching item 7 becomes
                                    // "7;#Berlin". No match leaves the field unchanged. A value
                                    // that already contains ";#" is stored as given.
                                    Guid lookupListId = new Guid(lookupfield.LookupList);
                                    SPList lookupList = spObject.SPWeb.Lists.GetList(lookupListId, false);
                                    SPField f = lookupList.Fields[lookupfield.LookupField];
                                    if (f.Type == SPFieldType.Text)
                                    {
                                        if (fieldData.Value.IndexOf(";#") == -1)
                                        {
                                            //Query the lookup list for the expected value
                                            SPQuery query = new SPQuery();
                                            // Builds the CAML <Where><Eq><FieldRef
                                            // Name="…"/><Value Type="Text">…</Value></Eq></Where>.
                                            // Setting InnerText on the XmlDocument node escapes
                                            // the caller's value.
                                            XmlDocument xQuery = new XmlDocument();
                                            XmlNode where = xQuery.CreateElement("Where");
                                            XmlNode eq = xQuery.CreateElement("Eq");
                                            XmlNode fref = xQuery.CreateElement("FieldRef");
                                            XmlAttribute fattr = xQuery.CreateAttribute("Name");
                                            fattr.Value = lookupfield.LookupField;
                                            fref.Attributes.Append(fattr);
                                            eq.AppendChild(fref);
                                            XmlNode value = xQuery.CreateElement("Value");
                                            fattr = xQuery.CreateAttribute("Type");
                                            fattr.Value = "Text";
                                            value.Attributes.Append(fattr);
                                            value.InnerText = fieldData.Value;
                                            eq.AppendChild(value);
                                            where.AppendChild(eq);
                                            xQuery.AppendChild(where);
                                            query.Query = xQuery.OuterXml;
                                            xQuery = null;
                                            eq = null;
                                            fref = null;
                                            value = null;
                                            fattr = null;
                                            // When several lookup items share the value, only the
                                            // first one returned is used.
                                            SPListItemCollection lookupitems = lookupList.GetItems(query);
                                            if (lookupitems.Count > 0)
                                            {
                                                spFile.Item[fieldData.InternalName] = lookupitems[0].ID + ";#" + fieldData.Value;
                                            }
                                        }
                                        else
                                        {
                                            //set value as is - should be in format 1;#XYZ
                                            spFile.Item[fieldData.InternalName] = fieldData.Value;
                                        }
                                    }
                                    else
                                    {
                                        //set value as is - should be in format XYZ
                                        spFile.Item[fieldData.InternalName] = fieldData.Value;
                                    }
                                    lookupfield = null;
                                    lookupList = null;
                                }
                                else
                                {
                                    //set value as is
                                    spFile.Item[fieldData.InternalName] = fieldData.Value;
                                }
                                changesMade = true;
                                break;

                            default:
                                // A field titled "Content Type" in any letter case is set through
                                // ContentTypeId, using the parent list's content type of that
                                // name. If the list has no content type with that name, spCT is
                                // null and the Id access throws. Every other field gets its
                                // URL-decoded value.
                                if (fieldData.Title.ToUpper() == "Content Type".ToUpper())
                                {
                                    SPContentType spCT = spFile.Item.ParentList.ContentTypes[fieldData.Value];
                                    spFile.Item["ContentTypeId"] = spCT.Id;
                                }
                                else
                                {
                                    spFile.Item[fieldData.InternalName] = HttpUtility.UrlDecode(fieldData.Value);
                                }

                                changesMade = true;
                                break;
                        }
                    }
                }
            }

            if (changesMade)
            {
                // One Update saves all assigned fields together, so an exception in any earlier
                // branch discards every change.
                spFile.Item.Update();
            }

        }

        /// <summary>
        /// Sets the document meta data using the field titles to locate the fields
        /// and their internal names to set the values.
        /// </summary>
        /// <param name="spObject">The SP object.</param>
        /// <param name="listNameOrTitle">The list name or title.</param>
        /// <param name="folderUrl">The folder URL.</param>
        /// <param name="fileName">Name of the file.</param>
        /// <param name="metaData">A K2SPField.</param>
        public static void SetDocumentMetaDataUsingInternalNames(SPObject spObject, string listNameOrTitle, string folderUrl,
            string fileName, K2SPField[] metaData)
        {
            // Works like SetDocumentMetaDataUsingOnlyInternalNames, but each K2SPField is found by
            // its Title and written through the field's InternalName. A missing file throws up
            // front. Values are never URL-decoded here, and the number, user, lookup and content
            // type rules otherwise match.
            if (spObject == null)
            {
                throw new ArgumentNullException(Resources.K2SPSharedResources.errorSPObjectNull
                    .Replace("{0}", "K2SPFilesFunctions")
                    .Replace("{1}", "SetDocumentMetaData"));
            }
            else if (string.IsNullOrEmpty(listNameOrTitle))
            {
                throw new ArgumentNullException(Resources.K2SPSharedResources.errorListNameOrTitleNull
                    .Replace("{0}", "K2SPFilesFunctions")
                    .Replace("{1}", "SetDocumentMetaData"));
            }
            else if (string.IsNullOrEmpty(fileName))
            {
                throw new ArgumentNullException(Resources.K2SPFilesFunctionsResources.errorFileNameNull.Replace("{0}", "SetDocumentMetaData"));
            }
            if (metaData == null || metaData.Length.Equals(0))
            {
                throw new ArgumentNullException(Resources.K2SPFilesFunctionsResources.errorMetadataNull.Replace("{0}", "SetDocumentMetaData"));
            }

            spObject.SPWeb.AllowUnsafeUpdates = true;

            string fileURL = Shared.GetFileUrl(spObject, listNameOrTitle, folderUrl, fileName);

            SPWeb obSPWeb = spObject.SPWeb;

            bool changesMade = false;
            SPFile spFile = obSPWeb.GetFile(fileURL);

            if (!spFile.Exists)
            {
                // A missing file is reported with ArgumentNullException carrying the not-found
                // message.
                throw new ArgumentNullException(Resources.K2SPFilesFunctionsResources.errorFileNotFound.Replace("{0}", fileName));
            }

            foreach (K2SPField fieldData in metaData)
            {
                if (!fieldData.Value.Equals(string.Empty) || fieldData.IsClear)
                {
                    // The item's field collection is searched with the Title text, and the same
                    // Title is used with GetField for every read and write below.
                    if (spFile.Item.Fields.ContainsField(fieldData.Title))
                    {
                        string fieldType = spFile.Item.Fields.GetField(fieldData.Title).TypeAsString.ToUpper();

                        switch (fieldType)
                        {
                            case "BOOLEAN":
                                spFile.Item[spFile.Item.Fields.GetField(fieldData.Title).InternalName] = Shared.GetBooleanValue(fieldData.Value);

                                changesMade = true;
                                break;

                            case "DATETIME":
                                if (!fieldData.Value.Equals(""))
                                {
                                    if (fieldData.Value.Equals(Resources.K2SPSharedResources.labelTodaysDate))
                                    {
                                        spFile.Item[spFile.Item.Fields.GetField(fieldData.Title).InternalName] = DateTime.Now.ToString("yyyy-MM-dd'T'HH:mm:ss");
                                    }
                                    else
                                    {
                                        DateTime datetime = Convert.ToDateTime(fieldData.Value);
                                        string formattedDateTime = datetime.ToString("yyyy-MM-dd'T'HH:mm:ss");

                                        if (Shared.IsDateWithinLimits(formattedDateTime))
                                        {
                                            spFile.Item[spFile.Item.Fields.GetField(fieldData.Title).InternalName] = formattedDateTime;
                                        }
                                    }
                                }
                                else
                                {
                                    spFile.Item[spFile.Item.Fields.GetField(fieldData.Title).InternalName] = null;
                                }

                                changesMade = true;
                                break;

                            case "NUMBER":
                                if (Shared.IsNumberItemPercentageSelected(spFile.Item.Fields.GetField(fieldData.Title).SchemaXml))
                                {
                                    spFile.Item[spFile.Item.Fields.GetField(fieldData.Title).InternalName] = (Double.Parse(fieldData.Value) / 100);
                                }
                                else
                                {
                                    spFile.Item[spFile.Item.Fields.GetField(fieldData.Title).InternalName] = fieldData.Value;
                                }

                                changesMade = true;
                                break;

                            case "USERMULTI":
                            case "USER":
                                if (!fieldData.Value.Equals(""))
                                {
                                    Type fieldValueType = spFile.Item.Fields.GetField(fieldData.Title).FieldValueType;

                                    // When the field found by Title reports no FieldValueType, the
                                    // field is fetched again through the indexer by its internal
                                    // name and that field's value type is used.
                                    if (fieldValueType == null)
                                    {
                                        fieldValueType = spFile.Item.Fields[spFile.Item.Fields.GetField(fieldData.Title).InternalName].FieldValueType;
                                    }

                                    if (fieldValueType.Equals(typeof(SPFieldUserValue)))
                                    {
                                        spFile.Item[spFile.Item.Fields.GetField(fieldData.Title).InternalName] = K2SPUsersGroupsFunctions.GetPrincipalID(spObject, fieldData.Value);
                                    }
                                    else if (fieldValueType.Equals(typeof(SPFieldUserValueCollection)))
                                    {
                                        spFile.Item[fieldData.Title] = string.Empty;
                                        if (fieldData.Value.Contains(";"))
                                        {
                                            string[] internalFieldArray = Regex.Split(fieldData.Value, ";");
                                            int internalFieldCount = 0;
                                            foreach (string item in internalFieldArray)
                                            {
                                                string principalName = item.Trim();
                                                internalFieldCount += 1;
                                                spFile.Item[spFile.Item.Fields.GetField(fieldData.Title).InternalName] = spFile.Item[spFile.Item.Fields.GetField(fieldData.Title).InternalName] + K2SPUsersGroupsFunctions.GetPrincipalID(spObject, principalName).ToString() + ";#" + K2SPUsersGroupsFunctions.GetPrincipalLoginName(spObject, principalName);

                                                if (!internalFieldCount.Equals(internalFieldArray.Length))
                                                {
                                                    spFile.Item[spFile.Item.Fields.GetField(fieldData.Title).InternalName] = spFile.Item[spFile.Item.Fields.GetField(fieldData.Title).InternalName] + ";#";
                                                }
                                            }
                                        }
                                        else
                                        {
                                            spFile.Item[spFile.Item.Fields.GetField(fieldData.Title).InternalName] = spFile.Item[spFile.Item.Fields.GetField(fieldData.Title).InternalName] + K2SPUsersGroupsFunctions.GetPrincipalID(spObject, fieldData.Value).ToString() + ";#" + K2SPUsersGroupsFunctions.GetPrincipalLoginName(spObject, fieldData.Value);
                                        }
                                    }
                                }

                                changesMade = true;
                                break;

                            case "NOTE": //MultiLineField
                                if (spFile.Item.Fields.GetField(fieldData.Title).FieldRenderingControl.GetType().Equals(typeof(NoteField)))
                                {
                                    spFile.Item[spFile.Item.Fields.GetField(fieldData.Title).InternalName] = fieldData.Value;
                                    changesMade = true;
                                    break;
                                }
                                else
                                {
                                    //Known bug where the back-ends firsts carriage return will disappear when inserting data to a Sharepoint Note control.
                                    string multiLineTextValue = fieldData.Value;

                                    if (multiLineTextValue.StartsWith("<p>") && multiLineTextValue.EndsWith("</p>"))
                                    {
                                        multiLineTextValue = multiLineTextValue.Replace("<p>", "");
                                        multiLineTextValue = multiLineTextValue.Replace("</p>", "\n");
                                    }
                                    if (!multiLineTextValue.Contains("\n"))
                                    {
                                        multiLineTextValue = multiLineTextValue + "\n";
                                    }

                                    string temp = "";

                                    if (multiLineTextValue.Contains("\n"))
                                    {
                                        string[] internalFieldArray = Regex.Split(multiLineTextValue, "\n");
                                        for (int i = 0; i < internalFieldArray.Length; i++)
                                        {
                                            string fieldValue = internalFieldArray[i];
                                            if (!fieldValue.Equals(""))
                                            {
                                                temp += "<p>" + fieldValue.Replace("\r", "") + "</p>";
                                            }
                                        }
                                    }

                                    spFile.Item[spFile.Item.Fields.GetField(fieldData.Title).InternalName] = temp.Replace("</p><p>", "</p>\r\n<p>");
                                    changesMade = true;
                                    break;
                                }

                            case "TAXONOMYFIELDTYPE":
                                TaxonomyHelper.SetTaxonomyValues(false, spFile.Item, fieldData);
                                changesMade = true;
                                break;

                            case "TAXONOMYFIELDTYPEMULTI":
                                TaxonomyHelper.SetTaxonomyValues(true, spFile.Item, fieldData);
                                changesMade = true;
                                break;

                            case "CROSSPROJECTLINK":
                                // The existence test reads the item by Title, while the write goes
                                // through the field's InternalName.
                                if (spFile.Item[fieldData.Title] != null)
                                {
                                    spFile.Item[spFile.Item.Fields.GetField(fieldData.Title).InternalName] = fieldData.Value;
                                }
                                changesMade = true;
                                break;

                            case "LOOKUP":
                            case "LOOKUPMULTI":
                                // Handled as in SetDocumentMetaDataUsingOnlyInternalNames: a text
                                // lookup column is queried for an exact match and stored as
                                // "ID;#value", and other lookups are stored as given.
                                if (spFile.Item.Fields.GetField(fieldData.Title) is SPFieldLookup lookupfield)
                                {
                                    Guid lookupListId = new Guid(lookupfield.LookupList);
                                    SPList lookupList = spObject.SPWeb.Lists.GetList(lookupListId, false);
                                    SPField f = lookupList.Fields[lookupfield.LookupField];
                                    if (f.Type == SPFieldType.Text)
                                    {
                                        if (fieldData.Value.IndexOf(";#") == -1)
                                        {
                                            //Query the lookup list for the expected value
                                            SPQuery query = new SPQuery();
                                            XmlDocument xQuery = new XmlDocument();
                                            XmlNode where = xQuery.CreateElement("Where");
                                            XmlNode eq = xQuery.CreateElement("Eq");
                                            XmlNode fref = xQuery.CreateElement("FieldRef");
                                            XmlAttribute fattr = xQuery.CreateAttribute("Name");
                                            fattr.Value = lookupfield.LookupField;
                                            fref.Attributes.Append(fattr);
                                            eq.AppendChild(fref);
                                            XmlNode value = xQuery.CreateElement("Value");
                                            fattr = xQuery.CreateAttribute("Type");
                                            fattr.Value = "Text";
                                            value.Attributes.Append(fattr);
                                            value.InnerText = fieldData.Value;
                                            eq.AppendChild(value);
                                            where.AppendChild(eq);
                                            xQuery.AppendChild(where);
                                            query.Query = xQuery.OuterXml;
                                            xQuery = null;
                                            eq = null;
                                            fref = null;
                                            value = null;
                                            fattr = null;
                                            // Only the first matching lookup item is used. Without
                                            // a match, the field keeps its current value.
                                            SPListItemCollection lookupitems = lookupList.GetItems(query);
                                            if (lookupitems.Count > 0)
                                            {
                                                spFile.Item[spFile.Item.Fields.GetField(fieldData.Title).InternalName] = lookupitems[0].ID + ";#" + fieldData.Value;
                                            }
                                        }
                                        else
                                        {
                                            //set value as is - should be in format 1;#XYZ
                                            spFile.Item[spFile.Item.Fields.GetField(fieldData.Title).InternalName] = fieldData.Value;
                                        }
                                    }
                                    else
                                    {
                                        //set value as is - should be in format XYZ
                                        spFile.Item[spFile.Item.Fields.GetField(fieldData.Title).InternalName] = fieldData.Value;
                                    }

                                    lookupfield = null;
                                    lookupList = null;
                                }
                                else
                                {
                                    //set value as is
                                    spFile.Item[spFile.Item.Fields.GetField(fieldData.Title).InternalName] = fieldData.Value;
                                }
                                changesMade = true;
                                break;

                            default:
                                // A Title of "Content Type" in any letter case switches
                                // ContentTypeId to the parent list's content type of that name. A
                                // name the list lacks makes spCT null, and the Id access throws.
                                if (fieldData.Title.ToUpper() == "Content Type".ToUpper())
                                {
                                    SPContentType spCT = spFile.Item.ParentList.ContentTypes[fieldData.Value];
                                    spFile.Item["ContentTypeId"] = spCT.Id;
                                }
                                else
                                {
                                    spFile.Item[spFile.Item.Fields.GetField(fieldData.Title).InternalName] = fieldData.Value;
                                }

                                changesMade = true;
                                break;
                        }
                    }
                }
            }

            if (changesMade)
            {
                spFile.Item.Update();
            }
        }

        /// <summary>
        /// Sets the document meta data.
        /// </summary>
        /// <param name="spObject">The sp object.</param>
        /// <param name="listNameOrTitle">The doc lib name.</param>
        /// <param name="folderUrl">The folder URL.</param>
        /// <param name="fileName">Name of the doc.</param>
        /// <param name="metaData">The meta data.</param>
        [Obsolete("Use SetDocumentMetaData(SPObject, string, string, string, K2SPField[], bool) instead of SetDocumentMetaData(SPObject, string, string, string, K2SPField[])")]
        public static void SetDocumentMetaData(SPObject spObject, string listNameOrTitle, string folderUrl,
            string fileName, K2SPField[] metaData)
        {
            // Calls the newer overload with ignoreEmptyFields true, so empty values without
            // IsClear are skipped, as in the field-name variants above.
            SetDocumentMetaData(spObject, listNameOrTitle, folderUrl, fileName, metaData, true);
        }

        /// <summary>
        /// Uses InternalName as the field key when it is present and Title otherwise, and that same
        /// key is used for every read and write on the item. With ignoreEmptyFields false, empty
        /// values are written too: an empty DATETIME clears the date, and an empty USER value
        /// becomes an empty string. There is no LOOKUP case here, so lookup fields fall to the
        /// default branch and receive the URL-decoded text.
        /// </summary>
        public static void SetDocumentMetaData(SPObject spObject, string listNameOrTitle, string folderUrl,
            string fileName, K2SPField[] metaData, bool ignoreEmptyFields)
        {
            if (spObject == null)
            {
                throw new ArgumentNullException(Resources.K2SPSharedResources.errorSPObjectNull
                    .Replace("{0}", "K2SPFilesFunctions")
                    .Replace("{1}", "SetDocumentMetaData"));
            }
            else if (string.IsNullOrEmpty(listNameOrTitle))
            {
                throw new ArgumentNullException(Resources.K2SPSharedResources.errorListNameOrTitleNull
                    .Replace("{0}", "K2SPFilesFunctions")
                    .Replace("{1}", "SetDocumentMetaData"));
            }
            else if (string.IsNullOrEmpty(fileName))
            {
                throw new ArgumentNullException(Resources.K2SPFilesFunctionsResources.errorFileNameNull.Replace("{0}", "SetDocumentMetaData"));
            }
            if (metaData == null || metaData.Length.Equals(0))
            {
                throw new ArgumentNullException(Resources.K2SPFilesFunctionsResources.errorMetadataNull.Replace("{0}", "SetDocumentMetaData"));
            }

            spObject.SPWeb.AllowUnsafeUpdates = true;

            string fileURL = Shared.GetFileUrl(spObject, listNameOrTitle, folderUrl, fileName);

            SPWeb obSPWeb = spObject.SPWeb;

            bool changesMade = false;
            SPFile spFile = obSPWeb.GetFile(fileURL);

            foreach (K2SPField fieldData in metaData)
            {
                string spFieldName = fieldData.Title;

                if (!string.IsNullOrEmpty(fieldData.InternalName))
                {
                    spFieldName = fieldData.InternalName;
                }

                if (spFile.Item.Fields.ContainsField(spFieldName))
                {
                    SPField spField = spFile.Item.Fields.GetField(spFieldName);
                    // A field is skipped only when empties are ignored, the value is empty, and
                    // IsClear is not set.
                    if (!ignoreEmptyFields || !fieldData.Value.Equals(string.Empty) || fieldData.IsClear)
                    {
                        string fieldType = spField.TypeAsString.ToUpper();

                        switch (fieldType)
                        {
                            case "BOOLEAN":
                                spFile.Item[spFieldName] = Shared.GetBooleanValue(fieldData.Value);

                                changesMade = true;
                                break;

                            case "DATETIME":
                                if (!fieldData.Value.Equals(""))
                                {
                                    if (fieldData.Value.Equals(Resources.K2SPSharedResources.labelTodaysDate))
                                    {
                                        spFile.Item[spFieldName] = DateTime.Now.ToString("yyyy-MM-dd'T'HH:mm:ss");
                                    }
                                    else
                                    {
                                        DateTime datetime = Convert.ToDateTime(fieldData.Value);
                                        string formattedDateTime = datetime.ToString("yyyy-MM-dd'T'HH:mm:ss");

                                        if (Shared.IsDateWithinLimits(formattedDateTime))
                                        {
                                            spFile.Item[spFieldName] = formattedDateTime;
                                        }
                                    }
                                }
                                else
                                {
                                    spFile.Item[spFieldName] = null;
                                }

                                changesMade = true;
                                break;

                            case "NUMBER":
                                if (Shared.IsNumberItemPercentageSelected(spField.SchemaXml))
                                {
                                    // Percentage number fields divide the caller's whole number by
                                    // 100, using Double.Parse with the current culture.
                                    spFile.Item[spFieldName] = (Double.Parse(fieldData.Value) / 100);
                                }
                                else
                                {
                                    spFile.Item[spFieldName] = fieldData.Value;
                                }

                                changesMade = true;
                                break;

                            case "USERMULTI":
                            case "USER":
                                if (!string.IsNullOrEmpty(fieldData.Value))
                                {
                                    Type fieldValueType = spField.FieldValueType;

                                    if (fieldValueType.Equals(typeof(SPFieldUserValue)))
                                    {
                                        // A single-user field is resolved through
                                        // GetUserOrGroupId, which also accepts a site group given
                                        // as "DOMAIN\name" or a value in "id;#name" form.
                                        spFile.Item[spFieldName] = GetUserOrGroupId(fieldData.Value, spObject);
                                    }
                                    else if (fieldValueType.Equals(typeof(SPFieldUserValueCollection)))
                                    {
                                        spFile.Item[spFieldName] = string.Empty;
                                        if (fieldData.Value.Contains(";"))
                                        {
                                            string[] internalFieldArray = Regex.Split(fieldData.Value, ";");
                                            int internalFieldCount = 0;
                                            foreach (string item in internalFieldArray)
                                            {
                                                string principalName = item.Trim();
                                                internalFieldCount += 1;
                                                spFile.Item[spFieldName] = spFile.Item[spFieldName] + K2SPUsersGroupsFunctions.GetPrincipalID(spObject, principalName).ToString() + ";#" + K2SPUsersGroupsFunctions.GetPrincipalLoginName(spObject, principalName);

                                                if (!internalFieldCount.Equals(internalFieldArray.Length))
                                                {
                                                    spFile.Item[spFieldName] = spFile.Item[spFieldName] + ";#";
                                                }
                                            }
                                        }
                                        else
                                        {
                                            spFile.Item[spFieldName] = spFile.Item[spFieldName] + K2SPUsersGroupsFunctions.GetPrincipalID(spObject, fieldData.Value).ToString() + ";#" + K2SPUsersGroupsFunctions.GetPrincipalLoginName(spObject, fieldData.Value);
                                        }
                                    }
                                }
                                else
                                {
                                    // An empty user value clears the field. This is reachable only
                                    // when empties are not ignored or IsClear is set.
                                    spFile.Item[spFieldName] = string.Empty;
                                }

                                changesMade = true;
                                break;

                            case "NOTE": //MultiLineField
                                if (spField.FieldRenderingControl.GetType().Equals(typeof(NoteField)))
                                {
                                    spFile.Item[spFieldName] = HttpUtility.UrlDecode(fieldData.Value);
                                    changesMade = true;
                                    break;
                                }
                                else
                                {
                                    //Known bug where the back-ends firsts carriage return will disappear when inserting data to a Sharepoint Note control.
                                    string multiLineTextValue = HttpUtility.UrlDecode(fieldData.Value);

                                    if (multiLineTextValue.StartsWith("<p>") && multiLineTextValue.EndsWith("</p>"))
                                    {
                                        multiLineTextValue = multiLineTextValue.Replace("<p>", "");
                                        multiLineTextValue = multiLineTextValue.Replace("</p>", "\n");
                                    }
                                    if (!multiLineTextValue.Contains("\n"))
                                    {
                                        multiLineTextValue = multiLineTextValue + "\n";
                                    }

                                    string temp = "";

                                    if (multiLineTextValue.Contains("\n"))
                                    {
                                        string[] internalFieldArray = Regex.Split(multiLineTextValue, "\n");
                                        for (int i = 0; i < internalFieldArray.Length; i++)
                                        {
                                            string fieldValue = internalFieldArray[i];
                                            if (!fieldValue.Equals(""))
                                            {
                                                temp += "<p>" + fieldValue.Replace("\r", "") + "</p>";
                                            }
                                        }
                                    }

                                    spFile.Item[spFieldName] = HttpUtility.UrlDecode(temp.Replace("</p><p>", "</p>\r\n<p>"));
                                    changesMade = true;
                                    break;
                                }

                            case "TAXONOMYFIELDTYPE":
                                TaxonomyHelper.SetTaxonomyValues(false, spFile.Item, fieldData);
                                changesMade = true;
                                break;

                            case "TAXONOMYFIELDTYPEMULTI":
                                TaxonomyHelper.SetTaxonomyValues(true, spFile.Item, fieldData);
                                changesMade = true;
                                break;

                            case "CROSSPROJECTLINK":
                                if (spFile.Item[spFieldName] != null)
                                {
                                    spFile.Item[spFieldName] = fieldData.Value;
                                }
                                changesMade = true;
                                break;

                            default:
                                // Content types are detected by the chosen key, so either a Title
                                // or an InternalName of "Content Type" in any letter case triggers
                                // this branch.
                                if (spFieldName.ToUpper() == "Content Type".ToUpper())
                                {
                                    SPContentType spCT = spFile.Item.ParentList.ContentTypes[fieldData.Value];
                                    spFile.Item["ContentTypeId"] = spCT.Id;
                                }
                                else
                                {
                                    spFile.Item[spFieldName] = HttpUtility.UrlDecode(fieldData.Value);
                                }

                                changesMade = true;
                                break;
                        }
                    }
                }
            }

            if (changesMade)
            {
                spFile.Item.Update();
            }
        }

        /// <summary>
        /// Applies a Fields/Field XML string to an existing file's item. Shared.MustUpdateField
        /// decides, field by field, whether the field is written, and fields the item lacks are
        /// skipped. With preserveProps, Editor and Modified are reassigned their current values
        /// before Update so the existing author and time are kept. A missing file throws with the
        /// not-found message.
        /// </summary>
        private static void SetDocumentMetaData(SPObject spObject, string doclib, string folderURL, string docName, string metaDataDetail, bool preserveProps)
        {

            XmlDocument xmlDoc = new XmlDocument();
            // No resolver, so external DTDs or entities in the metadata string are not fetched.
            xmlDoc.XmlResolver = null;
            string fileURL = Shared.GetFileUrl(spObject, doclib, folderURL, docName);
            SPFile spFile;
            SPListItem spListItem;
            string fieldTitle = string.Empty;
            string fieldValue = string.Empty;

            bool changesMade = false;

            spFile = spObject.SPWeb.GetFile(fileURL);

            if (spFile.Exists)
            {
                spListItem = spFile.Item;
                xmlDoc.LoadXml(metaDataDetail);

                XmlNodeList xmlFields = xmlDoc.SelectNodes("Fields/Field");
                foreach (XmlNode xmlField in xmlFields)
                {
                    fieldTitle = xmlField.SelectSingleNode("Title").InnerText;

                    // A non-empty Name overrides the Title as the key. Unlike GenerateProperties,
                    // the key is not passed through XmlConvert.DecodeName.
                    if (xmlField.SelectSingleNode("Name") != null && !string.IsNullOrEmpty(xmlField.SelectSingleNode("Name").InnerText))
                    {
                        fieldTitle = xmlField.SelectSingleNode("Name").InnerText;
                    }

                    fieldValue = xmlField.SelectSingleNode("Value").InnerText;

                    // Both conditions must hold: MustUpdateField accepts the Field element and the
                    // item has a field with that key.
                    if (Shared.MustUpdateField(xmlField)
                        && spListItem.Fields.ContainsField(fieldTitle))
                    {
                        SPField spField = spListItem.Fields.GetField(fieldTitle);
                        string fieldType = spField.TypeAsString.ToUpper();

                        switch (fieldType)
                        {

                            case "BOOLEAN":
                                spListItem[fieldTitle] = Shared.GetBooleanValue(fieldValue);

                                changesMade = true;
                                break;

                            case "DATETIME":
                                if (!fieldValue.Equals(""))
                                {
                                    // The today label is compared case-sensitively here, as in the
                                    // public setters.
                                    if (fieldValue.Equals(Resources.K2SPSharedResources.labelTodaysDate))
                                    {
                                        spListItem[fieldTitle] = DateTime.Now.ToString("yyyy-MM-dd'T'HH:mm:ss");
                                    }
                                    else
                                    {
                                        DateTime datetime = Convert.ToDateTime(fieldValue);
                                        string formattedDateTime = datetime.ToString("yyyy-MM-dd'T'HH:mm:ss");

                                        if (Shared.IsDateWithinLimits(formattedDateTime))
                                        {
                                            spListItem[fieldTitle] = formattedDateTime;
                                        }
                                    }
                                }
                                else
                                {
                                    spListItem[fieldTitle] = null;
                                }

                                changesMade = true;
                                break;

                            case "NUMBER":
                                if (Shared.IsNumberItemPercentageSelected(spField.SchemaXml))
                                {
                                    spListItem[fieldTitle] = (Double.Parse(fieldValue) / 100);
                                }
                                else
                                {
                                    spListItem[fieldTitle] = fieldValue;
                                }

                                changesMade = true;
                                break;

                            case "USERMULTI":
                            case "USER":
                                if (!string.IsNullOrEmpty(fieldValue))
                                {
                                    Type fieldValueType = spField.FieldValueType;
                                    if (fieldValueType.Equals(typeof(SPFieldUserValue)))
                                    {

                                        // A single-user field is resolved through
                                        // GetUserOrGroupId. Split multi-user entries also use
                                        // GetUserOrGroupId and keep the raw name, while a single
                                        // multi-user entry uses GetPrincipalID and
                                        // GetPrincipalLoginName.
                                        spListItem[fieldTitle] = GetUserOrGroupId(fieldValue, spObject);
                                    }
                                    else if (fieldValueType.Equals(typeof(SPFieldUserValueCollection)))
                                    {
                                        spListItem[fieldTitle] = "";
                                        if (fieldValue.Contains(";"))
                                        {
                                            string[] values = Regex.Split(fieldValue, ";");
                                            int counter = 0;
                                            foreach (string value in values)
                                            {
                                                string principalName = value.Trim();
                                                counter += 1;
                                                // Appends "id;#name" for each trimmed entry, with
                                                // ";#" between entries. For example, "a; b" yields
                                                // "<id a>;#a;#<id b>;#b".
                                                spListItem[fieldTitle] = spListItem[fieldTitle] + GetUserOrGroupId(principalName, spObject).ToString() + ";#" + principalName;

                                                if (!counter.Equals(values.Length))
                                                {
                                                    spListItem[fieldTitle] = spListItem[fieldTitle] + ";#";
                                                }
                                            }
                                        }
                                        else
                                        {
                                            spListItem[fieldTitle] = spListItem[fieldTitle] + K2SPUsersGroupsFunctions.GetPrincipalID(spObject, fieldValue).ToString() + ";#" + K2SPUsersGroupsFunctions.GetPrincipalLoginName(spObject, fieldValue);
                                        }
                                    }
                                }
                                else
                                {
                                    spListItem[fieldTitle] = string.Empty;
                                }

                                changesMade = true;
                                break;

                            case "NOTE": //MultiLineField
                                // A plain NoteField gets the URL-decoded value. Richer renderings
                                // get the value rewritten as paragraphs, and URL decoding is
                                // applied once, to the assembled result.
                                if (spField.FieldRenderingControl.GetType().Equals(typeof(NoteField)))
                                {
                                    spListItem[fieldTitle] = HttpUtility.UrlDecode(fieldValue);
                                    changesMade = true;
                                    break;
                                }
                                else
                                {
                                    //Known bug where the back-ends firsts carriage return will disappear when inserting data to a Sharepoint Note control.
                                    string multiLineTextValue = fieldValue;

                                    if (multiLineTextValue.StartsWith("<p>") && multiLineTextValue.EndsWith("</p>"))
                                    {
                                        multiLineTextValue = multiLineTextValue.Replace("<p>", "");
                                        multiLineTextValue = multiLineTextValue.Replace("</p>", "\n");
                                    }
                                    if (!multiLineTextValue.Contains("\n"))
                                    {
                                        multiLineTextValue = multiLineTextValue + "\n";
                                    }

                                    string temp = "";

                                    if (multiLineTextValue.Contains("\n"))
                                    {
                                        string[] internalFieldArray = Regex.Split(multiLineTextValue, "\n");
                                        for (int i = 0; i < internalFieldArray.Length; i++)
                                        {
                                            string temp_fieldValue = internalFieldArray[i];
                                            if (!temp_fieldValue.Equals(""))
                                            {
                                                temp += "<p>" + temp_fieldValue.Replace("\r", "") + "</p>";
                                            }
                                        }
                                    }

                                    spListItem[fieldTitle] = HttpUtility.UrlDecode(temp.Replace("</p><p>", "</p>\r\n<p>"));
                                    changesMade = true;
                                    break;
                                }
                            case "CROSSPROJECTLINK":
                                if (spListItem[fieldTitle] != null)
                                {
                                    spListItem[fieldTitle] = HttpUtility.UrlDecode(fieldValue);
                                }

                                break;

                            case "TAXONOMYFIELDTYPE":
                                // This TaxonomyHelper overload takes the resolved SPField and the
                                // raw text, because no K2SPField exists in this XML path.
                                TaxonomyHelper.SetTaxonomyValues(false, spListItem, spField, fieldValue);
                                changesMade = true;
                                break;

                            case "TAXONOMYFIELDTYPEMULTI":
                                TaxonomyHelper.SetTaxonomyValues(true, spListItem, spField, fieldValue);
                                changesMade = true;
                                break;

                            default:

                                if (fieldTitle.ToUpper() == "Content Type".ToUpper())
                                {
                                    SPContentType spCT = spListItem.ParentList.ContentTypes[fieldValue];
                                    // Only a different content type id counts as a change. If the
                                    // item already has that content type, the assignment and the
                                    // save it would trigger are both skipped.
                                    if (!spListItem["ContentTypeId"].Equals(spCT.Id))
                                    {
                                        spListItem["ContentTypeId"] = spCT.Id;
                                        changesMade = true;
                                    }
                                }
                                else
                                {
                                    // Any other type receives the URL-decoded text, so a "+" in
                                    // the XML value becomes a space.
                                    spListItem[fieldTitle] = HttpUtility.UrlDecode(fieldValue);
                                    changesMade = true;
                                }
                                break;
                        }
                    }
                }

                if (changesMade)
                {
                    if (preserveProps)
                    {
                        // Assigning Editor and Modified their own values marks both as explicitly
                        // set, so Update keeps the existing author and time instead of stamping
                        // the current user and time.
                        spListItem["Editor"] = spListItem["Editor"];
                        spListItem["Modified"] = spListItem["Modified"];
                    }
                    spListItem.Update();
                }
            }
            else
            {
                throw new Exception(Resources.K2SPFilesFunctionsResources.errorFileNotFound.Replace("{0}", docName));
            }
        }

        /// <summary>
        /// Applies each Document's FileMetaData to its file, in order, through the private
        /// overload. A failure stops the loop, and documents updated before it keep their changes.
        /// </summary>
        public static void SetDocumentMetaData(SPObject spObject, XmlNode items)
        {
            if (spObject == null)
            {
                throw new ArgumentNullException(Resources.K2SPSharedResources.errorSPObjectNull
                    .Replace("{0}", "K2SPFilesFunctions")
                    .Replace("{1}", "SetDocumentMetaData"));
            }

            string documentLibrary = "";
            string documentLibraryFolder = "";
            string documentName = "";
            string metaDataDetail = "";

            bool preserveProps = false;

            foreach (XmlNode innerNode in items.ChildNodes)
            {
                if (innerNode.Name.Equals("Document"))
                {
                    documentLibrary = HttpUtility.HtmlDecode(innerNode.SelectSingleNode("DocLib").InnerText);
                    documentLibraryFolder = innerNode.SelectSingleNode("DocLibFolder").InnerText;
                    documentName = HttpUtility.HtmlDecode(innerNode.SelectSingleNode("DocumentName").InnerText);
                    metaDataDetail = innerNode.SelectSingleNode("FileMetaData").InnerXml;
                    if (innerNode.SelectSingleNode("PreserveMetadata") != null)
                        preserveProps = bool.Parse(innerNode.SelectSingleNode("PreserveMetadata").InnerText);

                    SetDocumentMetaData(spObject, documentLibrary, documentLibraryFolder, documentName, metaDataDetail, preserveProps);
                }
            }
        }

        /// <summary>
        /// Checks the in document.
        /// </summary>
        /// <param name="spObject">The SP context.</param>
        /// <param name="listNameOrTitle">The document library name or title.</param>
        /// <param name="folderURL">The folder URL of the folder under the document library.</param>
        /// <param name="fileName">The file name.</param>
        /// <param name="comment">The check in comment</param>
        /// <returns></returns>
        public static bool CheckInDocument(SPObject spObject,
            string listNameOrTitle,
            string folderURL,
            string fileName,
            string comment)
        {
            // Performs a plain check-in with the given comment. folderURL may be empty; only the
            // list and the file name are required.
            if (spObject == null)
            {
                throw new ArgumentNullException(Resources.K2SPSharedResources.errorSPObjectNull
                    .Replace("{0}", "K2SPFilesFunctions")
                    .Replace("{1}", "CheckInDocument"));
            }
            else if (string.IsNullOrEmpty(listNameOrTitle))
            {
                throw new ArgumentNullException(Resources.K2SPSharedResources.errorListNameOrTitleNull
                    .Replace("{0}", "K2SPFilesFunctions")
                    .Replace("{1}", "CheckInDocument"));
            }
            else if (string.IsNullOrEmpty(fileName))
            {
                throw new ArgumentNullException(Resources.K2SPFilesFunctionsResources.errorFileNameNull.Replace("{0}", "CheckInDocument"));
            }

            string fileURL = Shared.GetFileUrl(spObject, listNameOrTitle, folderURL, fileName);
            spObject.SPWeb.GetFile(fileURL).CheckIn(comment);

            return true;
        }

        /// <summary>
        /// Checks the in document.
        /// </summary>
        /// <param name="spObject">The sp object.</param>
        /// <param name="items">The document data items.</param>
        public static bool CheckInDocument(SPObject spObject, XmlNode items)
        {
            // The check-in type is chosen by the first true flag, in the order CheckInMinor,
            // CheckInMajor, OverwriteMinor, with a default check-in otherwise. A minor check-in
            // needs minor versions enabled, and a major one needs versioning enabled; otherwise an
            // exception stops the loop. KeepCheckedOut checks the file out again after the
            // check-in, except after a major check-in in a library that has minor versions.
            if (spObject == null)
            {
                throw new ArgumentNullException(Resources.K2SPSharedResources.errorSPObjectNull
                    .Replace("{0}", "K2SPFilesFunctions")
                    .Replace("{1}", "CheckInDocument"));
            }


            string documentLibrary = "";
            string documentLibraryFolder = "";
            string documentName = "";
            bool checkInMinor = false;
            bool overwriteMinor = false;
            bool checkInMajor = false;
            bool keepCheckedOut = false;
            string checkInComment = "";

            foreach (XmlNode innerNode in items.ChildNodes)
            {
                if (innerNode.Name.Equals("Document"))
                {
                    documentLibrary = HttpUtility.HtmlDecode(innerNode.SelectSingleNode("DocLib").InnerText);
                    documentLibraryFolder = innerNode.SelectSingleNode("DocLibFolder").InnerText;
                    documentName = HttpUtility.HtmlDecode(innerNode.SelectSingleNode("DocumentName").InnerText);

                    checkInMinor = bool.Parse(innerNode.SelectSingleNode("CheckInMinor").InnerText);
                    overwriteMinor = bool.Parse(innerNode.SelectSingleNode("OverwriteMinor").InnerText);
                    checkInMajor = bool.Parse(innerNode.SelectSingleNode("CheckInMajor").InnerText);
                    keepCheckedOut = bool.Parse(innerNode.SelectSingleNode("KeepCheckedOut").InnerText);
                    checkInComment = innerNode.SelectSingleNode("CheckInComment").InnerText;

                    string fileURL = Shared.GetFileUrl(spObject, documentLibrary, documentLibraryFolder, documentName);
                    SPFile spFile = spObject.SPWeb.GetFile(fileURL);
                    // GetFile returns an object even for a missing path, so Exists is the test
                    // that decides. A missing file throws and stops the remaining Documents.
                    if (spFile != null && spFile.Exists)
                    {
                        if (checkInMinor)
                        {
                            if (spFile.Item.ParentList.EnableMinorVersions)
                            {
                                spFile.CheckIn(checkInComment, SPCheckinType.MinorCheckIn);

                                if (keepCheckedOut)
                                {
                                    // Checks out again immediately after the minor check-in, so
                                    // the new minor version is recorded while the file stays
                                    // locked for editing.
                                    spFile.CheckOut();
                                }
                            }
                            else
                            {
                                throw new Exception(Resources.K2SPFilesFunctionsResources.errorMinorVersionNotEnabled.Replace("{0}", fileURL));
                            }
                        }
                        else if (checkInMajor)
                        {
                            if (spFile.Item.ParentList.EnableVersioning)
                            {
                                spFile.CheckIn(checkInComment, SPCheckinType.MajorCheckIn);
                            }
                            else
                            {
                                throw new Exception(Resources.K2SPFilesFunctionsResources.errorMajorVersionNotEnabled.Replace("{0}", fileURL));
                            }

                            // This is evaluated after the major check-in, so the throw below
                            // leaves the file checked in but not checked out again.
                            if (keepCheckedOut)
                            {
                                if (spFile.Item.ParentList.EnableMinorVersions)
                                {
                                    throw new Exception(Resources.K2SPFilesFunctionsResources.errorKeepCheckedOutNotAvaliable.Replace("{0}", fileURL));
                                }
                                else
                                {
                                    spFile.CheckOut();
                                }
                            }
                        }
                        else if (overwriteMinor)
                        {
                            // OverwriteCheckIn replaces the current version instead of creating a
                            // new one.
                            spFile.CheckIn(checkInComment, SPCheckinType.OverwriteCheckIn);
                            if (keepCheckedOut)
                            {
                                spFile.CheckOut();
                            }
                        }
                        else
                        {
                            spFile.CheckIn(checkInComment);
                            if (keepCheckedOut)
                            {
                                spFile.CheckOut();
                            }
                        }
                    }
                    else
                    {
                        throw new Exception(Resources.K2SPFilesFunctionsResources.errorFileNotFound.Replace("{0}", fileURL));
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Checkouts the document.
        /// </summary>
        /// <param name="spObject">The SP context.</param>
        public static bool CheckOutDocument(SPObject spObject,
            string listNameOrTitle,
            string folderURL,
            string fileName)
        {
            if (spObject == null)
            {
                throw new ArgumentNullException(Resources.K2SPSharedResources.errorSPObjectNull
                    .Replace("{0}", "K2SPFilesFunctions")
                    .Replace("{1}", "CheckOutDocument"));
            }
            else if (string.IsNullOrEmpty(listNameOrTitle))
            {
                throw new ArgumentNullException(Resources.K2SPSharedResources.errorListNameOrTitleNull
                    .Replace("{0}", "K2SPFilesFunctions")
                    .Replace("{1}", "CheckOutDocument"));
            }
            else if (string.IsNullOrEmpty(fileName))
            {
                throw new ArgumentNullException(Resources.K2SPFilesFunctionsResources.errorFileNameNull.Replace("{0}", "CheckOutDocument"));
            }

            string fileURL = Shared.GetFileUrl(spObject, listNameOrTitle, folderURL, fileName);
            spObject.SPWeb.GetFile(fileURL).CheckOut();

            return true;
        }

        /// <summary>
        /// Checkouts the document.
        /// </summary>
        /// <param name="spObject">The sp object.</param>
        /// <param name="items">The document items.</param>
        public static bool CheckOutDocument(SPObject spObject, XmlNode items)
        {
            // Checks out each Document in order. The first failure stops the loop, and files
            // checked out before it stay checked out.
            if (spObject == null)
            {
                throw new ArgumentNullException(Resources.K2SPSharedResources.errorSPObjectNull
                    .Replace("{0}", "K2SPFilesFunctions")
                    .Replace("{1}", "CheckOutDocument"));
            }

            string documentLibrary = "";
            string documentLibraryFolder = "";
            string documentName = "";

            foreach (XmlNode innerNode in items.ChildNodes)
            {
                if (innerNode.Name.Equals("Document"))
                {
                    documentLibrary = HttpUtility.HtmlDecode(innerNode.SelectSingleNode("DocLib").InnerText);
                    documentLibraryFolder = innerNode.SelectSingleNode("DocLibFolder").InnerText;
                    documentName = HttpUtility.HtmlDecode(innerNode.SelectSingleNode("DocumentName").InnerText);

                    CheckOutDocument(spObject, documentLibrary, documentLibraryFolder, documentName);
                }
            }

            return true;
        }

        /// <summary>
        /// Undo the document checkout.
        /// </summary>
        /// <param name="spObject">The SP context.</param>
        /// <param name="listNameOrTitle">The document library name or title.</param>
        /// <param name="folderURL">The folder URL of the folder under the document library.</param>
        /// <param name="fileName">The file name.</param>
        /// <returns></returns>
        public static bool UndoDocumentCheckOut(SPObject spObject,
            string listNameOrTitle,
            string folderURL,
            string fileName)
        {
            // Discards the current checkout of the file at the built URL, so any changes made
            // while it was checked out are lost.
            if (spObject == null)
            {
                throw new ArgumentNullException(Resources.K2SPSharedResources.errorSPObjectNull
                    .Replace("{0}", "K2SPFilesFunctions")
                    .Replace("{1}", "UndoDocumentCheckOut"));
            }
            else if (string.IsNullOrEmpty(listNameOrTitle))
            {
                throw new ArgumentNullException(Resources.K2SPSharedResources.errorListNameOrTitleNull
                    .Replace("{0}", "K2SPFilesFunctions")
                    .Replace("{1}", "UndoDocumentCheckOut"));
            }
            else if (string.IsNullOrEmpty(fileName))
            {
                throw new ArgumentNullException(Resources.K2SPFilesFunctionsResources.errorFileNameNull.Replace("{0}", "UndoDocumentCheckOut"));
            }

            string fileURL = Shared.GetFileUrl(spObject, listNameOrTitle, folderURL, fileName);
            spObject.SPWeb.GetFile(fileURL).UndoCheckOut();

            return true;
        }

        /// <summary>
        /// Undo the document checkout.
        /// </summary>
        /// <param name="spObject">The sp object.</param>
        /// <param name="items">The documet items.</param>
        /// <returns></returns>
        public static bool UndoDocumentCheckOut(SPObject spObject, XmlNode items)
        {
            // Undoes the checkout for each Document in order. A failure stops the loop, and
            // earlier undos are not reverted.
            if (spObject == null)
            {
                throw new ArgumentNullException(Resources.K2SPSharedResources.errorSPObjectNull
                    .Replace("{0}", "K2SPFilesFunctions")
                    .Replace("{1}", "UndoDocumentCheckOut"));
            }

            string documentLibrary = "";
            string documentLibraryFolder = "";
            string documentName = "";

            foreach (XmlNode innerNode in items.ChildNodes)
            {
                if (innerNode.Name.Equals("Document"))
                {
                    documentLibrary = HttpUtility.HtmlDecode(innerNode.SelectSingleNode("DocLib").InnerText);
                    documentLibraryFolder = innerNode.SelectSingleNode("DocLibFolder").InnerText;
                    documentName = HttpUtility.HtmlDecode(innerNode.SelectSingleNode("DocumentName").InnerText);

                    UndoDocumentCheckOut(spObject, documentLibrary, documentLibraryFolder, documentName);
                }
            }

            return true;
        }

        /// <summary>
        /// Deletes the document.
        /// </summary>
        /// <param name="spObject">The SP context.</param>
        /// <param name="listNameOrTitle">The document library name or title.</param>
        /// <param name="folderURL">The folder URL of the folder under the document library.</param>
        /// <param name="fileName">The file name.</param>
        /// <returns></returns>
        public static bool DeleteDocument(SPObject spObject, string listNameOrTitle, string folderURL, string fileName)
        {
            // When the web application has the recycle bin enabled, the file is recycled instead
            // of deleted, so it can still be restored. Otherwise it is deleted permanently.
            if (spObject == null)
            {
                throw new ArgumentNullException(Resources.K2SPSharedResources.errorSPObjectNull
                    .Replace("{0}", "K2SPFilesFunctions")
                    .Replace("{1}", "DeleteDocument"));
            }
            else if (string.IsNullOrEmpty(listNameOrTitle))
            {
                throw new ArgumentNullException(Resources.K2SPSharedResources.errorListNameOrTitleNull
                    .Replace("{0}", "K2SPFilesFunctions")
                    .Replace("{1}", "DeleteDocument"));
            }
            else if (string.IsNullOrEmpty(fileName))
            {
                throw new ArgumentNullException(Resources.K2SPFilesFunctionsResources.errorFileNameNull.Replace("{0}", "DeleteDocument"));
            }

            string fileURL = Shared.GetFileUrl(spObject, listNameOrTitle, folderURL, fileName);
            SPFile spFile = spObject.SPWeb.GetFile(fileURL);

            if (spObject.SPWeb.Site.WebApplication.RecycleBinEnabled)
            {
                spFile.Recycle();
            }
            else
            {
                spFile.Delete();
            }

            return true;
        }

        /// <summary>
        /// Deletes the document.
        /// </summary>
        /// <param name="spObject">The SP context.</param>
        /// <param name="items">The document items.</param>
        public static string DeleteDocument(SPObject spObject, XmlNode items)
        {
            // Deletes each Document in order through the single-document overload and echoes it
            // back with the same element names as the input. A failure stops the loop with earlier
            // deletions in place.
            if (spObject == null)
            {
                throw new ArgumentNullException(Resources.K2SPSharedResources.errorSPObjectNull
                    .Replace("{0}", "K2SPFilesFunctions")
                    .Replace("{1}", "DeleteDocument"));
            }

            string siteURL = "";
            string documentLibrary = "";
            string documentLibraryFolder = "";
            string documentName = "";

            string xmlContent = "";
            xmlContent = "<Documents>";
            foreach (XmlNode innerNode in items.ChildNodes)
            {
                if (innerNode.Name.Equals("Document"))
                {
                    siteURL = innerNode.SelectSingleNode("SiteUrl").InnerText;
                    documentLibrary = HttpUtility.HtmlDecode(innerNode.SelectSingleNode("DocLib").InnerText);
                    documentLibraryFolder = innerNode.SelectSingleNode("DocLibFolder").InnerText;
                    documentName = HttpUtility.HtmlDecode(innerNode.SelectSingleNode("DocumentName").InnerText);

                    DeleteDocument(spObject, documentLibrary, documentLibraryFolder, documentName);

                    xmlContent += "<Document>";
                    xmlContent += "<SiteUrl>" + siteURL + "</SiteUrl>";
                    // DocLib and DocumentName are escaped with SecurityElement.Escape; SiteUrl and
                    // DocLibFolder are written as read.
                    xmlContent += "<DocLib>" + SecurityElement.Escape(documentLibrary) + "</DocLib>";
                    xmlContent += "<DocLibFolder>" + documentLibraryFolder + "</DocLibFolder>";
                    xmlContent += "<DocumentName>" + SecurityElement.Escape(documentName) + "</DocumentName>";
                    xmlContent += "</Document>";
                }
            }
            xmlContent += "</Documents>";

            return xmlContent;
        }

        /// <summary>
        /// Determines whether the specified sp object exists.
        /// </summary>
        /// <param name="spObject">The sp object.</param>
        /// <param name="listNameOrTitle">The doc lib title.</param>
        /// <param name="folderURL">The folder URL.</param>
        /// <param name="fileName">Name of the file.</param>
        /// <returns></returns>
        public static bool Exists(SPObject spObject,
            string listNameOrTitle,
            string folderURL,
            string fileName)
        {
            // A missing file returns false instead of throwing. Only null or empty arguments raise
            // exceptions.
            if (spObject == null)
            {
                throw new ArgumentNullException(Resources.K2SPSharedResources.errorSPObjectNull
                    .Replace("{0}", "K2SPFilesFunctions")
                    .Replace("{1}", "Exists"));
            }
            else if (string.IsNullOrEmpty(listNameOrTitle))
            {
                throw new ArgumentNullException(Resources.K2SPSharedResources.errorListNameOrTitleNull
                    .Replace("{0}", "K2SPFilesFunctions")
                    .Replace("{1}", "Exists"));
            }
            else if (string.IsNullOrEmpty(fileName))
            {
                throw new ArgumentNullException(Resources.K2SPFilesFunctionsResources.errorFileNameNull.Replace("{0}", "Exists"));
            }

            string fileURL = Shared.GetFileUrl(spObject, listNameOrTitle, folderURL, fileName);

            return spObject.SPWeb.GetFile(fileURL).Exists;
        }

        /// <summary>
        /// Gets all files in the current document library.
        /// </summary>
        /// <param name="spObject">The sp object.</param>
        /// <param name="listNameOrTitle">The doc lib title.</param>
        /// <param name="folderUrl">The folder URL.</param>
        /// <returns></returns>
        public static K2SPFile[] GetDocLibFiles(SPObject spObject,
            string listNameOrTitle,
            string folderUrl)
        {
            // Wraps each file directly in the resolved folder in a K2SPFile. SPFolder.Files
            // contains no files from subfolders, so nested documents are not listed.
            if (spObject == null)
            {
                throw new ArgumentNullException(Resources.K2SPSharedResources.errorSPObjectNull
                    .Replace("{0}", "K2SPFilesFunctions")
                    .Replace("{1}", "GetDocLibFiles"));
            }
            else if (string.IsNullOrEmpty(listNameOrTitle))
            {
                throw new ArgumentNullException(Resources.K2SPSharedResources.errorListNameOrTitleNull
                    .Replace("{0}", "K2SPFilesFunctions")
                    .Replace("{1}", "GetDocLibFiles"));
            }

            SPFileCollection spFiles = spObject.SPWeb.GetFolder(Shared.GetListFolder(spObject, listNameOrTitle, folderUrl).Url).Files;

            // The list is sized from the collection count, so it never needs to grow while the
            // files are added.
            List<K2SPFile> files = new List<K2SPFile>(spFiles.Count);

            foreach (SPFile spFile in spFiles)
            {
                files.Add(K2SPFile.CreateObject(spFile));
            }

            return files.ToArray();
        }

        /// <summary>
        /// Gets all files in the current document library.
        /// </summary>
        /// <param name="spObject">The sp object.</param>
        /// <param name="rootFolderUrl">The root folder URL.</param>
        /// <returns></returns>
        public static K2SPFile[] GetDocLibFiles(SPObject spObject,
            string rootFolderUrl)
        {
            // Works like the overload above, but the folder is taken directly from rootFolderUrl
            // instead of being resolved from a list name and folder.
            if (spObject == null)
            {
                throw new ArgumentNullException(Resources.K2SPSharedResources.errorSPObjectNull
                    .Replace("{0}", "K2SPFilesFunctions")
                    .Replace("{1}", "GetDocLibFiles"));
            }
            else if (string.IsNullOrEmpty(rootFolderUrl))
            {
                throw new ArgumentNullException(Resources.K2SPFilesFunctionsResources.errorRootFolderUrlNull.Replace("{0}", "GetDocLibFiles"));

            }

            SPFileCollection spFiles = spObject.SPWeb.GetFolder(rootFolderUrl).Files;

            List<K2SPFile> files = new List<K2SPFile>(spFiles.Count);

            foreach (SPFile spFile in spFiles)
            {
                files.Add(K2SPFile.CreateObject(spFile));
            }

            return files.ToArray();
        }

        /// <summary>
        /// Sets the document status.
        /// </summary>
        /// <param name="spObject">The sp object.</param>
        /// <param name="listNameOrTitle">Name of the doc lib.</param>
        /// <param name="folderUrl">The folder URL.</param>
        /// <param name="filename">The filename.</param>
        /// <param name="status">The status.</param>
        /// <param name="comment">The comment.</param>
        /// <returns></returns>
        public static bool SetDocumentStatus(SPObject spObject, string listNameOrTitle,
            string folderUrl, string filename, string status, string comment)
        {
            // Sets the item's moderation status. "approved" and "rejected", in any letter case,
            // map to Approved and Denied, and any other non-empty status maps to Pending.
            // ModerationInformation is null when the list does not use content approval, and that
            // case is reported with the content-approval error.
            if (spObject == null)
            {
                throw new ArgumentNullException(Resources.K2SPSharedResources.errorSPObjectNull
                    .Replace("{0}", "K2SPFilesFunctions")
                    .Replace("{1}", "SetDocumentStatus"));
            }
            else if (string.IsNullOrEmpty(listNameOrTitle))
            {
                throw new ArgumentNullException(Resources.K2SPSharedResources.errorListNameOrTitleNull
                    .Replace("{0}", "K2SPFilesFunctions")
                    .Replace("{1}", "SetDocumentStatus"));
            }
            else if (string.IsNullOrEmpty(filename))
            {
                throw new ArgumentNullException(Resources.K2SPFilesFunctionsResources.errorFileNameNull.Replace("{0}", "SetDocumentStatus"));
            }
            else if (string.IsNullOrEmpty(status))
            {
                throw new ArgumentNullException(Resources.K2SPFilesFunctionsResources.errorDocumentStatusNull.Replace("{0}", "SetDocumentStatus"));
            }

            SPWeb contextWeb = spObject.SPWeb;
            string fileURL = Shared.GetFileUrl(spObject, listNameOrTitle, folderUrl, filename);
            SPListItem spFile = contextWeb.GetFile(fileURL).Item;
            SPModerationInformation docModInfo = spFile.ModerationInformation;
            if (docModInfo == null)
            {
                throw new Exception(Resources.K2SPFilesFunctionsResources.errorContentApprovalNotEnabled);
            }
            else
            {
                // A null comment leaves the existing moderation comment in place, while an empty
                // string replaces it.
                if (comment != null)
                {
                    docModInfo.Comment = comment;
                }

                // Matching is done on the lower-cased status. For example, "Approved" and
                // "APPROVED" both select Approved.
                switch (status.ToLower())
                {
                    case "approved":
                        docModInfo.Status = SPModerationStatusType.Approved;
                        break;

                    case "rejected":
                        docModInfo.Status = SPModerationStatusType.Denied;
                        break;

                    default:
                        docModInfo.Status = SPModerationStatusType.Pending;
                        break;
                }
            }

            // Saves the moderation change with an item Update.
            spFile.Update();

            return true;
        }

        /// <summary>
        /// Gets the info path form template.
        /// </summary>
        /// <param name="spObject">The sp object.</param>
        /// <param name="fullFileUrl">The full URL of the form template.</param>
        /// <returns></returns>
        public static byte[] GetInfoPathFormTemplate(SPObject spObject, string fullFileUrl)
        {
            // spObject and its SPWeb are only validated. The template is read from a site opened
            // from fullFileUrl itself, and a missing file throws FileNotFoundException instead of
            // returning null.
            if (spObject == null)
            {
                throw new ArgumentNullException(Resources.K2SPSharedResources.errorSPObjectNull
                    .Replace("{0}", "K2SPFilesFunctions")
                    .Replace("{1}", "GetInfoPathFormTemplate"));
            }
            else if (spObject.SPWeb == null)
            {
                throw new ArgumentNullException(Resources.K2SPSharedResources.errorSPWebNull
                    .Replace("{0}", "K2SPFilesFunctions")
                    .Replace("{1}", "GetInfoPathFormTemplate"));
            }
            else if (string.IsNullOrEmpty(fullFileUrl))
            {
                throw new ArgumentNullException(Resources.K2SPFilesFunctionsResources.errorFullFileUrlNull.Replace("{0}", "GetInfoPathFormTemplate"));
            }

            // The site and web are opened from the full URL, not from spObject, so the template
            // may sit in another site. They are disposed when this method returns.
            using (SPSite spSite = new SPSite(fullFileUrl))
            using (SPWeb spWeb = spSite.OpenWeb())
            {
                // GetFile receives the same absolute URL that opened the site, so the file is
                // located directly from fullFileUrl.
                SPFile spFile = spWeb.GetFile(fullFileUrl);

                if (!spFile.Exists)
                {
                    throw new FileNotFoundException();
                }

                return spFile.OpenBinary();
            }
        }

        /// <summary>
        /// Uploads the info path form template.
        /// </summary>
        /// <param name="spObject">The sp object.</param>
        /// <param name="fullFileUrl">The full URL of the form template.</param>
        /// <param name="fileContent">The content of the form template.</param>
        /// <param name="webEnable">Web enable flag.</param>
        public static void UploadInfoPathFormTemplate(SPObject spObject, string fullFileUrl, byte[] fileContent, bool webEnable)
        {
            // Adds the content at fullFileUrl in spObject.SPWeb, replacing any existing file, then
            // updates the file and the document library that contains it. The error messages name
            // GetInfoPathFormTemplate.
            if (spObject == null)
            {
                throw new ArgumentNullException(Resources.K2SPSharedResources.errorSPObjectNull
                    .Replace("{0}", "K2SPFilesFunctions")
                    .Replace("{1}", "UploadInfoPathFormTemplate"));
            }
            else if (spObject.SPWeb == null)
            {
                throw new ArgumentNullException(Resources.K2SPSharedResources.errorSPWebNull
                    .Replace("{0}", "K2SPFilesFunctions")
                    .Replace("{1}", "UploadInfoPathFormTemplate"));
            }
            else if (string.IsNullOrEmpty(fullFileUrl))
            {
                throw new ArgumentNullException(Resources.K2SPFilesFunctionsResources.errorFullFileUrlNull.Replace("{0}", "GetInfoPathFormTemplate"));
            }
            else if (fileContent == null || fileContent.Length == 0)
            {
                throw new ArgumentNullException(Resources.K2SPFilesFunctionsResources.errorFileBytesNull.Replace("{0}", "GetInfoPathFormTemplate"));
            }

            // The overwrite flag is true, so an existing template at that URL is replaced.
            SPFile infoPath = spObject.SPWeb.Files.Add(fullFileUrl, fileContent, true);

            infoPath.Update();
            // ContainingDocumentLibrary is the library's id, used here as the key into the parent
            // web's Lists so that the library itself is updated.
            infoPath.ParentFolder.ParentWeb.Lists[infoPath.ParentFolder.ContainingDocumentLibrary].Update();
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Copies one file from one site to another: opens both sites and webs from their URLs,
        /// builds the source and target file URLs through a temporary SPObject, and adds the file
        /// to the target web with its content and property table. Only the current content is
        /// transferred, not version history. A missing source throws the not-found message, and an
        /// existing target is replaced only when overwriteTargetFile is true.
        /// </summary>
        private static void CopyFile(string sourceSiteURL, string sourceListURL, string sourceFolderURL,
            string targetSiteURL, string targetListURL, string targetFolderURL, string fileName, Boolean overwriteTargetFile)
        {
            SPWeb srcWeb = null;
            SPWeb tgtWeb = null;
            SPSite srcSite = null;
            SPSite tgtSite = null;

            try
            {
                srcSite = new SPSite(sourceSiteURL);
                srcWeb = srcSite.OpenWeb();
                tgtSite = new SPSite(targetSiteURL);
                tgtWeb = tgtSite.OpenWeb();

                // The temporary SPObject only carries the current web for Shared.GetFileUrl. Its
                // SPWeb is switched to the target web before the target URL is built.
                using (SPObject spObject = new SPObject())
                {
                    spObject.SPWeb = srcWeb;
                    SPFile spFile = srcWeb.GetFile(Shared.GetFileUrl(spObject, sourceListURL, sourceFolderURL, fileName));

                    if (spFile.Exists)
                    {
                        spObject.SPWeb = tgtWeb;
                        // OpenBinary reads the whole source into memory before Files.Add runs. The
                        // source Properties table is passed along, so the target receives the same
                        // property values.
                        tgtWeb.Files.Add(Shared.GetFileUrl(spObject, targetListURL, targetFolderURL, fileName), spFile.OpenBinary(),
                            spFile.Properties, overwriteTargetFile);

                    }
                    else
                    {
                        throw (new Exception(Resources.K2SPFilesFunctionsResources.errorFileNotFound.Replace("{0}", fileName)));
                    }
                }
            }
            finally
            {
                // Both webs and sites are released in finally even when the copy throws.
                if (srcWeb != null)
                {
                    srcWeb.Close();
                    srcWeb.Dispose();
                }
                if (tgtWeb != null)
                {
                    tgtWeb.Close();
                    tgtWeb.Dispose();
                }
                if (srcSite != null)
                {
                    srcSite.Dispose();
                }
                if (tgtSite != null)
                {
                    tgtSite.Dispose();
                }
            }
        }

        /// <summary>
        /// Prepares the incoming Fields/Field XML for an overwrite upload. Each field keeps its
        /// Title, Name and Type, and an empty Value is filled from the existing file, except for
        /// USER fields. USERMULTI values come from the file's property table, formatted by
        /// Shared.GetUserMultiString; other types come from the list item under the matching
        /// property key. Unlike GenerateProperties, every Field must have a Name element. Empty
        /// input is returned unchanged.
        /// </summary>
        private static string MergeFileProperties(SPWeb web, Hashtable fileProperties, string xmlMetadataDetail, SPListItem item)
        {
            if (!xmlMetadataDetail.Equals(string.Empty))
            {
                Hashtable props = fileProperties;
                ICollection propKeys = props.Keys;

                XmlDocument xmlMetaData = new XmlDocument();
                xmlMetaData.XmlResolver = null;
                string fieldTitle = string.Empty;
                string fieldName = string.Empty;
                string fieldValue = string.Empty;
                string metaDataXML = string.Empty;

                xmlMetaData.LoadXml(xmlMetadataDetail);

                // Reads the same Fields/Field shape that GenerateProperties expects, and the
                // rebuilt XML keeps that shape.
                XmlNodeList xmlFields = xmlMetaData.SelectNodes("Fields/Field");

                StringWriter sw = null;
                XmlTextWriter xmlWriter = null;

                try
                {
                    sw = new StringWriter();
                    xmlWriter = new XmlTextWriter(sw);

                    xmlWriter.WriteStartElement("Fields");

                    foreach (XmlNode xmlField in xmlFields)
                    {
                        fieldTitle = xmlField.SelectSingleNode("Title").InnerText;
                        fieldName = xmlField.SelectSingleNode("Name").InnerText;
                        fieldValue = xmlField.SelectSingleNode("Value").InnerText;

                        xmlWriter.WriteStartElement("Field");

                        xmlWriter.WriteElementString("Title", fieldTitle);
                        xmlWriter.WriteElementString("Name", fieldName);

                        // Only empty values are filled. USER fields stay empty, so an empty USER
                        // value in the request is not replaced by the old value.
                        if (fieldValue.Equals(string.Empty) && !xmlField.SelectSingleNode("Type").InnerText.ToUpper().Equals("USER"))
                        {
                            // Searches the property keys linearly. The first key whose
                            // HTML-encoded form equals the Title wins, and the break ends the
                            // search.
                            foreach (object propKey in propKeys)
                            {
                                // Property keys are compared in HTML-encoded form against the
                                // incoming Title. A title containing "&" must therefore arrive as
                                // "&amp;" to match.
                                if (fieldTitle.Equals(SPEncode.HtmlEncode(propKey.ToString())))
                                {
                                    if (xmlField.SelectSingleNode("Type").InnerText.ToUpper().Equals("USERMULTI"))
                                    {
                                        // The property's text is HTML-encoded before parsing. An
                                        // empty encoded value stops the search without filling,
                                        // which leaves Value empty.
                                        SPFieldUserValueCollection userValues = new SPFieldUserValueCollection(web, SPEncode.HtmlEncode(props[propKey.ToString()].ToString()));

                                        if (SPEncode.HtmlEncode(props[propKey.ToString()].ToString()).Equals(string.Empty))
                                        {
                                            break;// add this in so that if no value is available, it will continue
                                        }

                                        fieldValue = Shared.GetUserMultiString(null, userValues, null);
                                    }
                                    else
                                    {
                                        // The value is read from the list item, not from the
                                        // property table, using the property key as the field
                                        // name. A null item value writes an empty Value.
                                        if (item[propKey.ToString()] != null)
                                        {
                                            fieldValue = item[propKey.ToString()].ToString();
                                        }
                                        else
                                        {
                                            fieldValue = string.Empty;
                                        }
                                    }

                                    break;
                                }
                            }
                        }

                        // WriteElementString escapes the value, so the merged XML stays
                        // well-formed when GenerateProperties loads it.
                        xmlWriter.WriteElementString("Value", fieldValue);
                        xmlWriter.WriteElementString("Type", xmlField.SelectSingleNode("Type").InnerText);

                        xmlWriter.WriteEndElement();
                    }

                    xmlWriter.WriteEndElement();

                    props = null;
                    propKeys = null;

                    xmlWriter.Flush();
                    sw.Flush();

                    metaDataXML = sw.ToString();
                }
                finally
                {
                    if (xmlWriter != null)
                        xmlWriter.Close();
                    if (sw != null)
                        sw.Close();
                }

                return metaDataXML;

            }
            else
            {
                return xmlMetadataDetail;
            }
        }

        /// <summary>
        /// Gets the user or group ID using the username or group name
        /// </summary>
        /// <param name="username"></param>
        /// <param name="spObject"></param>
        /// <returns>
        /// The ID of the user or group.
        /// </returns>
        public static int GetUserOrGroupId(string username, SPObject spObject)
        {
            // Resolves a principal name to a SharePoint id. Under forms authentication it defers
            // entirely to GetPrincipalID. Otherwise the checks run in this order: a "DOMAIN\name"
            // whose name part matches a site group (case-insensitive) returns that group's id; any
            // "prefix:" up to the first colon is removed; an "id;#name" value returns that site
            // user's id, or -1 if it cannot be parsed or found; anything else is resolved through
            // K2SPUsersGroupsFunctions.GetUser.
            if (string.IsNullOrEmpty(username))
            {
                throw new Exception("User or Group cannot be null or empty");
            }
            if (spObject.SPWeb.Site.WebApplication.Policies.AuthenticationMode == AuthenticationMode.Forms)
            {
                return K2SPUsersGroupsFunctions.GetPrincipalID(spObject, username);
            }

            bool userIsDomainGroupMember = false;
            string userName = string.Empty;
            int userId = 0;

            if (username.Contains("\\"))
            {
                // Keeps only the second backslash-separated segment. "CORP\Sales" gives "Sales",
                // and "a\b\c" gives "b".
                userName = username.Split('\\').GetValue(1).ToString();

                if (string.IsNullOrEmpty(userName))
                {
                    throw new Exception("User cannot be NULL or empty.");
                }

                // Site groups are compared with the name part only, case-insensitively. The first
                // match returns its group id at once.
                foreach (SPGroup spGroup in spObject.SPWeb.SiteGroups)
                {
                    if (string.Equals(spGroup.Name, userName, StringComparison.OrdinalIgnoreCase))
                    {
                        userIsDomainGroupMember = spObject.SPWeb.IsCurrentUserMemberOfGroup(spGroup.ID);
                        userId = spGroup.ID;
                        return spGroup.ID;
                    }
                }
            }

            // No group matched, so resolution continues with the full original string, backslash
            // included.
            userName = username;

            if (string.IsNullOrEmpty(userName))
            {
                throw new Exception("User cannot be NULL or empty.");
            }


            if (userName.Contains(":"))
            {
                // Drops everything up to and including the first colon, so "x:name" becomes
                // "name".
                userName = userName.Substring(userName.IndexOf(':') + 1);
            }

            if (userName.Contains(";#"))
            {
                try
                {
                    // The number before ";#" is taken as a user id. For example, "12;#Joe" gives
                    // 12, which is returned only if SiteUsers contains that id. A parse failure or
                    // an unknown id returns -1.
                    int userValue = int.Parse(Regex.Split(userName, ";#")[0]);
                    return spObject.SPWeb.SiteUsers.GetByID(userValue).ID;
                }
                catch
                {
                    return -1;
                }
            }

            // The final lookup uses the remaining name, after any colon prefix has been removed.
            SourceCode.SharePoint.WebServices.K2SPObjects.K2SPUser principal = K2SPUsersGroupsFunctions.GetUser(userName, spObject, true);

            if (userIsDomainGroupMember == false)
            {
                // With no group match earlier, the user's ID from GetUser is returned directly.
                return principal.ID;
            }

            if (principal != null)
            {
                SourceCode.SharePoint.WebServices.K2SPObjects.K2SPGroup group = K2SPUsersGroupsFunctions.GetGroup(userName, spObject, true, true);

                if (group != null)
                {
                    if (principal.IsDomainGroup.Equals(true))
                    {
                        throw new Exception("Domain Group and Sharepoint group name is the same");
                    }
                }
                else
                {
                    userId = principal.ID;
                }
            }

            return userId;
        }

        #endregion
    }
}
