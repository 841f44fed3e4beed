using System;
using System.Collections.Generic;
using System.Text;
using System.IO;
using System.Configuration;
using System.Xml;
using Microsoft.SharePoint;
using System.Threading;
using System.Web.Services;
using System.Web.Services.Protocols;
using Microsoft.SharePoint.Administration;
using Microsoft.SharePoint.Administration.Claims;
using Microsoft.SharePoint.Utilities;
using System.Linq;
using SourceCode.SharePoint.WebServices.K2SPFunctions.SharedClasses;
using SourceCode.SharePoint.Common;
using SourceCode.SharePoint.WebServices.K2SPFunctions.Resources;
using Microsoft.SharePoint.Taxonomy;
using Microsoft.Office.Server.UserProfiles;
using Microsoft.Office.Server;

namespace SourceCode.SharePoint.WebServices.K2SPFunctions
{
    public static class Shared
    {
        public const string _formsServiceTypeName = "Microsoft.Office.InfoPath.Server.Administration.FormsService";

        #region properties

        private static System.Globalization.CultureInfo _cultInfo = null;

        public static System.Globalization.CultureInfo CultInfo
        {
            get
            {
                if (_cultInfo == null)
                {
                    // The culture of the first thread to read this property is kept for the
                    // process lifetime. Later requests with other UI cultures still get that one.
                    _cultInfo = System.Threading.Thread.CurrentThread.CurrentUICulture;
                }
                return _cultInfo;
            }
        }

        public static string CleanUrl(string url)
        {
            return url.Replace("//", "/");
        }

        public static string CleanUrl2(string url)
        {
            // Trims one leading and one trailing slash: "/a/b/" gives "a/b". An empty or null url
            // makes Substring throw, and the catch returns the input unchanged. "/" becomes ""
            // after the first trim, and the second check then throws inside the try.
            try
            {
                if (url.Substring(0, 1).Equals("/"))
                {
                    url = url.Substring(1, url.Length - 1);
                }
                if (url.Substring(url.Length - 1, 1).Equals("/"))
                {
                    url = url.Substring(0, url.Length - 1);
                }
            }
            catch { }

            return url;
        }
        #endregion properties

        #region libraryMethods
        /// <summary>
        /// Copy from an input stream to an output stream.
        /// </summary>
        public static void CopyBinaryStream(Stream input, Stream output)
        {
            // Copies in 1 KB chunks until Read returns 0. Neither stream is closed or rewound
            // here.
            byte[] buffer = new byte[1024];
            int bytesRead = 0;
            bytesRead = input.Read(buffer, 0, buffer.Length);
            while (bytesRead != 0)
            {
                output.Write(buffer, 0, bytesRead);
                bytesRead = input.Read(buffer, 0, buffer.Length);
            }
        }

        public static bool CopyBytesToFile(byte[] buffer, string output)
        {
            try
            {
                // Any existing file is deleted first. Delete errors are ignored, and
                // FileMode.Create would overwrite the file anyway.
                DeleteFile(output);
                FileStream outStream = new FileStream(output, FileMode.Create, FileAccess.Write);
                BinaryWriter writer = new BinaryWriter(outStream);
                writer.Write(buffer);
                writer.Close();
                outStream.Close();
                return true;
            }
            catch (Exception ex)
            {
                // Failures are logged as warnings and reported as false instead of being thrown.
                WriteWarning("CopyBytesToFile", "CopyBytesToFile: " + ex.ToString());
                return false;
            }
        }

        public static bool CopyByteBufferToFile(byte[] buffer, string output)
        {
            try
            {
                DeleteFile(output);
                FileStream outStream = new FileStream(output, FileMode.Create, FileAccess.Write);
                BinaryWriter writer = new BinaryWriter(outStream);
                writer.Write(buffer);
                writer.Close();
                outStream.Close();
                return true;
            }
            catch (Exception ex)
            {
                WriteWarning("CopyByteBufferToFile", "CopyByteBufferToFile: " + ex.ToString());
                return false;
            }
        }

        public static void DeleteFile(string file)
        {
            try
            {
                // A missing file, a bad path or access errors are all silently ignored.
                File.Delete(file);
            }
            catch { }
        }

        public static bool IsValidFieldType(string typeString)
        {
            // Computed, free/busy and overbook field types are excluded, compared
            // case-insensitively in the current culture.
            if (typeString.Equals("COMPUTED", StringComparison.CurrentCultureIgnoreCase) ||
                typeString.Equals("freebusy", StringComparison.CurrentCultureIgnoreCase) ||
                typeString.Equals("overbook", StringComparison.CurrentCultureIgnoreCase))
            {
                return false;
            }
            return true;
        }

        internal static bool IsValidField(SPField field)
        {
            // Fields with the internal name "Confirmations" are excluded regardless of type.
            if (field.InternalName.Equals("Confirmations", StringComparison.InvariantCultureIgnoreCase))
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Combines 2 web paths
        /// </summary>
        /// <param name="path1">The first web path</param>
        /// <param name="path2">The second web path</param>
        /// <returns>The combined web path</returns>
        public static string CombineWebPaths(string path1, string path2)
        {
            return K2SPFunctions.Shared.CombineWebPaths_Private(path1, path2);
        }

        /// <summary>
        /// Combines multiple web paths
        /// </summary>
        /// <param name="paths">The web paths to combine</param>
        /// <returns>The combined web path</returns>
        public static string CombineWebPaths(params string[] paths)
        {
            string returnPath = string.Empty;
            if (paths.Length < 1)
            {
                return returnPath;
            }

            foreach (string path in paths)
            {
                returnPath = K2SPFunctions.Shared.CombineWebPaths_Private(returnPath, path);
            }

            return returnPath;
        }

        /// <summary>
        /// Combines 2 web paths
        /// </summary>
        /// <param name="path1">The first web path</param>
        /// <param name="path2">The second web path</param>
        /// <returns>The combined web path</returns>
        private static string CombineWebPaths_Private(string path1, string path2)
        {
            if (string.IsNullOrEmpty(path1))
            {
                return path2;
            }

            if (string.IsNullOrEmpty(path2))
            {
                return path1;
            }

            // Remove the last /
            if (path1.LastIndexOf('/') == path1.Length - 1)
            {
                path1 = path1.Remove(path1.Length - 1);
            }

            // remove the 1st /
            if (path2.IndexOf('/') == 0)
            {
                path2 = path2.Remove(0, 1);
            }

            return path1 + "/" + path2;
        }

        public static bool WriteStringToFile(string Value, string File)
        {
            try
            {
                // This overwrites the file using UTF-8 without a byte-order mark. Any failure
                // returns false without logging.
                StreamWriter sr = new StreamWriter(File);
                sr.Write(Value);
                sr.Close();
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        public static void CreateDirectory(string Directory)
        {
            try
            {
                if (!System.IO.Directory.Exists(Directory))
                {
                    System.IO.Directory.CreateDirectory(Directory);
                }
            }
            catch (Exception ex)
            {
                WriteWarning("CreateDirectory", "CreateDirectory: " + ex.ToString());
            }
        }

        public static string GetFileType(string FileName)
        {
            try
            {
                // Takes the text after the first dot and lowercases it. "report.docx" gives
                // "docx", and "a.b.txt" gives "b". A name with no dot, or a null name, gives "".
                return FileName.Split('.')[1].ToLower();
            }
            catch
            {
                return "";
            }
        }

        public static string CleanSiteUrl(string SiteURL)
        {
            if ((SiteURL.Length > 1) && (SiteURL.EndsWith(@"/")))
            {
                SiteURL = SiteURL.Substring(0, SiteURL.Length - 1);
            }

            if ((SiteURL.Length > 1) && (SiteURL.EndsWith(@"/")))
            {
                return CleanSiteUrl(SiteURL);
            }

            return SiteURL;
        }

        public static void WriteInfo(string sourceMethod, string message)
        {
            // Logging failures are swallowed, so a logging problem never breaks the calling web
            // method. Here the logger's construction and disposal sit outside the try block.
            using (SourceCode.SharePoint.Common.Logger logger = new SourceCode.SharePoint.Common.Logger())
            {
                try
                {
                    logger.LogInformation(SourceCode.SharePoint.Common.SourceTypes.WebServices, sourceMethod, message);
                }
                catch (Exception)
                {
                    //Eat this error
                }
            }
        }

        public static void WriteWarning(string sourceMethod, string message)
        {
            try
            {
                using (SourceCode.SharePoint.Common.Logger logger = new SourceCode.SharePoint.Common.Logger())
                {
                    logger.LogWarning(SourceCode.SharePoint.Common.SourceTypes.WebServices, sourceMethod, message);
                }
            }
            catch (Exception)
            {
                //Eat this error
            }
        }

        public static void WriteError(string sourceMethod, string message)
        {
            try
            {
                using (SourceCode.SharePoint.Common.Logger logger = new SourceCode.SharePoint.Common.Logger())
                {
                    logger.LogError(SourceCode.SharePoint.Common.SourceTypes.WebServices, sourceMethod, message);
                }
            }
            catch (Exception)
            {
                //Eat this error
            }
        }
        #endregion libraryMethods

        #region SPListItem methods
        public static string GetSPListItemValue(SourceCode.SharePoint.Common.SPObject spObject, SPListItem listItem, Microsoft.SharePoint.SPField field)
        {
            return GetSPListItemValue(spObject, listItem, field, null);
        }

        public static string GetSPListItemValue(SourceCode.SharePoint.Common.SPObject spObject, SPListItem listItem, Microsoft.SharePoint.SPField field, Dictionary<int, string> userCache)
        {
            try
            {
                bool emptyItem = false;
                bool numberedField = false;
                // Lists built on base template 600 are read through the SPItem indexer by internal
                // name. All other lists are read by field Id. The same flag picks the accessor
                // again below, for the raw value and for numbers.
                numberedField = ((int)listItem.ParentList.BaseTemplate == 600);
                if (numberedField)
                {
                    emptyItem = (((Microsoft.SharePoint.SPItem)listItem)[field.InternalName] == null);
                }
                else
                {
                    emptyItem = (listItem[field.Id] == null);
                }
                // Because && binds tighter than ||, this returns "" either for a facilities-type
                // field whose lookup list is null, or for any empty value.
                if (field.GetType().FullName.Equals("Microsoft.SharePoint.Applications.GroupBoard.SPFieldFacilities", StringComparison.InvariantCultureIgnoreCase) && ((((SPFieldLookup)field).LookupList == null)) || emptyItem)
                {
                    return "";
                }
                else
                {
                    string itemValue = string.Empty;

                    if (numberedField)
                    {
                        itemValue = ((Microsoft.SharePoint.SPItem)listItem)[field.InternalName].ToString();
                    }
                    else
                    {
                        itemValue = listItem[field.Id].ToString();
                    }

                    switch (field.TypeAsString.ToUpper())
                    {
                        // User values are returned as friendly login names, via the optional
                        // userCache keyed by user Id. A multi-user value becomes names joined by
                        // ';'.
                        case "USERMULTI"://UserMulti!SPFieldUserValueCollection is an arraylist.
                        case "USER":
                            Type SPListItemType = ((Microsoft.SharePoint.SPItem)listItem).Fields[field.Id].FieldValueType;

                            if (SPListItemType.Equals(typeof(Microsoft.SharePoint.SPFieldUserValueCollection)))
                            {
                                return GetUserMultiString(spObject.SPWeb, (SPFieldUserValueCollection)((SPItem)listItem)[field.InternalName], userCache);
                            }
                            else if (SPListItemType.Equals(typeof(SPFieldUserValue)))
                            {
                                SPFieldUserValue userField = new SPFieldUserValue(spObject.SPWeb, ((SPItem)listItem)[field.InternalName].ToString());
                                return GetCachedFriendlyLoginName(spObject.SPWeb, userField.LookupValue, userField.LookupId, userCache);
                            }
                            // A user field whose value type is neither a single user nor a
                            // collection yields an empty string.
                            return string.Empty;
                        case "CALLTO":
                        case "SENDTO":
                            SPFieldUserValueCollection userValues;
                            userValues = (SPFieldUserValueCollection)((SPItem)listItem)[field.InternalName];
                            return GetUserMultiString(spObject.SPWeb, userValues, userCache);
                        case "NUMBER":
                            if (IsNumberItemPercentageSelected(field.SchemaXml))
                            {
                                // A field flagged as a percentage stores a fraction, so 0.25 is
                                // returned as "25". It is parsed with the current culture.
                                return (double.Parse(itemValue) * 100).ToString();
                            }
                            else
                            {
                                if (numberedField)
                                {
                                    // The value is re-parsed as decimal so the text uses
                                    // current-culture formatting without thousands separators.
                                    // AllowThousands is not in the styles, so a grouped value
                                    // makes the parse throw, and the outer catch then returns "".
                                    itemValue = decimal.Parse(((Microsoft.SharePoint.SPItem)listItem)[field.InternalName].ToString(), System.Globalization.NumberStyles.AllowLeadingSign | System.Globalization.NumberStyles.AllowDecimalPoint | System.Globalization.NumberStyles.AllowExponent, System.Globalization.NumberFormatInfo.CurrentInfo).ToString();
                                }
                                else
                                {
                                    itemValue = decimal.Parse(listItem[field.Id].ToString(), System.Globalization.NumberStyles.AllowLeadingSign | System.Globalization.NumberStyles.AllowDecimalPoint | System.Globalization.NumberStyles.AllowExponent, System.Globalization.NumberFormatInfo.CurrentInfo).ToString();
                                }
                                return itemValue;
                            }
                        case "DATETIME":
                            // An empty stored value returns null here, unlike the "" that every
                            // other empty path returns.
                            if (!((Microsoft.SharePoint.SPItem)listItem)[field.InternalName].Equals(""))
                            {
                                // A stored value equal to the localized "today" label is replaced
                                // by the server's current local time.
                                if (itemValue.Equals(K2SPSharedResources.labelTodaysDate, StringComparison.CurrentCultureIgnoreCase))
                                {
                                    // Dates use a sortable ISO-like format with no offset, for
                                    // example 2024-01-31T14:05:00.
                                    return DateTime.Now.ToString("yyyy-MM-dd'T'HH:mm:ss");
                                }
                                else
                                {
                                    return Convert.ToDateTime(((Microsoft.SharePoint.SPItem)listItem)[field.InternalName]).ToString("yyyy-MM-dd'T'HH:mm:ss");
                                }
                            }
                            else
                            {
                                return null;
                            }
                        case "TAXONOMYFIELDTYPE":
                            return TaxonomyHelper.GetTaxonomyFieldTypeListItemValue(listItem, field);
                        case "TAXONOMYFIELDTYPEMULTI":
                            return TaxonomyHelper.GetTaxonomyFieldTypeMultiListItemValue( listItem, field);
                        case "FACILITIES": {
                                // The field is looked up by its title here, not its Id. Only a
                                // lookup field gets the ID;#value rebuild; anything else returns
                                // the raw text.
                                if (listItem.Fields.GetField(field.Title) is Microsoft.SharePoint.SPFieldLookup)
                                {
                                    SPFieldLookup facilitiesField = (Microsoft.SharePoint.SPFieldLookup)listItem.Fields.GetField(field.Title);
                                    // The lookup list is fetched with GetList(…, false), which
                                    // does not fetch its security data.
                                    SPList facilitiesList = spObject.SPWeb.Lists.GetList(new Guid(facilitiesField.LookupList), false);
                                    SPField facilityTypeField = facilitiesList.Fields.GetField(facilitiesField.LookupField);

                                    try
                                    {
                                        if (facilityTypeField.Type == SPFieldType.Text || facilitiesField.Type == SPFieldType.Computed)
                                        {
                                            //If the value returned does not contain ";#" then do an additional lookup within the lookup list
                                            //This is because for Meeting Room lookup, SharePoint returns "BoardRoom" instead
                                            //of "8;#BoardRoom"
                                            if (itemValue.IndexOf(";#") == -1)
                                            {
                                                //Use an SPQuery instead of GetItemById because some sites
                                                //Have Fields with the same names. Example: MeetingRoom is the name of the lookup list
                                                //as well as the SPFieldLookup.LookupField. This is not best practice, but not under my control.
                                                //So we use a query instead because getitembyid does not support specifiying a field to look
                                                // for the item id in.
                                                SPQuery query = new SPQuery();
                                                System.IO.StringWriter stringWriter = new System.IO.StringWriter();
                                                XmlTextWriter xWriter = new XmlTextWriter(stringWriter);
                                                xWriter.WriteStartElement("Where");
                                                xWriter.WriteStartElement("Eq");
                                                xWriter.WriteStartElement("FieldRef");
                                                xWriter.WriteAttributeString("Name", facilitiesField.LookupField);
                                                xWriter.WriteEndElement();
                                                xWriter.WriteStartElement("Value");
                                                xWriter.WriteAttributeString("Type", "Text");
                                                // WriteValue escapes the item text, so a value
                                                // containing '<' or '&' still yields valid CAML.
                                                xWriter.WriteValue(itemValue);
                                                xWriter.WriteEndElement();
                                                xWriter.WriteEndElement();
                                                xWriter.WriteEndElement();
                                                xWriter.Flush();
                                                stringWriter.Flush();
                                                query.Query = stringWriter.ToString();
                                                xWriter.Close();
                                                stringWriter.Close();
                                                stringWriter = null;
                                                SPListItemCollection items = facilitiesList.GetItems(query);

                                                if (items.Count > 0)
                                                {
                                                    // Only the first match is used. The result takes the
                                                    // same "ID;#text" shape that values which already
                                                    // contain ";#" return unchanged.
                                                    return (items[0].ID.ToString() + ";#" + itemValue);
                                                }
                                                else
                                                {
                                                    return itemValue;
                                                }
                                            }
                                            else
                                            {
                                                //This item contains the facility type id and the facility type readable string
                                                return itemValue;
                                            }
                                        }
                                        else
                                        {
                                            return itemValue;
                                        }
                                    }
                                    finally
                                    {
                                        facilitiesField = null;
                                        facilitiesList = null;
                                        facilityTypeField = null;
                                    }
                                }
                                return itemValue;
                                
                            }
                            
                        default:
                            if (((Microsoft.SharePoint.SPItem)listItem)[field.InternalName] != null)
                            {
                                return itemValue;
                            }
                            else
                                return string.Empty;
                            
                    }
                }
            }
            catch
            {
                return "";
            }
        }

        /// <summary>
        /// Parses loose boolean text. "true"/"yes" give true and "false"/"no"/"" give false, in any
        /// case. Any other text gives true only if it is an integer above zero: "5" gives true,
        /// "0", "-1" and "abc" give false. A null value throws on ToUpper.
        /// </summary>
        public static bool GetBooleanValue(string value)
        {
            switch (value.ToUpper())
            {
                case "TRUE":
                    return true;
                case "FALSE":
                    return false;
                case "YES":
                    return true;
                case "NO":
                    return false;
                case "":
                    return false;

                default:
                    bool parsedValue = false;
                    bool.TryParse(value, out parsedValue);

                    // This branch is reached only for values that TryParse accepts as true. Those
                    // forms are already matched above except for padded text such as " true ",
                    // which bool.Parse also accepts.
                    if (parsedValue)
                    {
                        return bool.Parse(value);
                    }
                    else
                    {
                        int hold = 0;
                        int.TryParse(value, out hold);
                        if (hold > 0)
                        {
                            return true;
                        }
                        else
                        {
                            return false;
                        }
                    }
            }
        }

        /// <summary>
        /// Reads the Percentage attribute from the root Field element of the field schema. A
        /// missing attribute means false. A value other than True/False makes bool.Parse throw.
        /// </summary>
        public static bool IsNumberItemPercentageSelected(string itemSchemaXML)
        {
            XmlDocument doc = new XmlDocument();
            // With no resolver, the schema text cannot pull in external DTDs or entities while
            // loading.
            doc.XmlResolver = null;
            XmlNode node = null;
            doc.LoadXml(itemSchemaXML);
            node = doc.SelectSingleNode("Field");
            if (node.Attributes["Percentage"] != null && bool.Parse(node.Attributes["Percentage"].Value))
            {
                return true;
            }
            else
            {
                return false;
            }
        }
        #endregion SPListItem methods

        /// <summary>
        /// Gets an SharePoint list.
        /// </summary>
        /// <param name="spObject">A SPObject that has been properly inited with the desired SPWeb.</param>
        /// <param name="listNameOrTitle">The name (1st then title) of the list to get.</param>
        /// <returns>The SharePoint list.</returns>
        internal static SPList GetList(SPObject spObject, string listNameOrTitle)
        {
            // Lookup order is: list title through the Lists indexer, then URL relative to the web,
            // then root folder name. The later steps run only if the indexer throws.
            SPList list = null;
            try
            {
                //Attempt to get the list casue its name is our favorite option.
                list = spObject.SPWeb.Lists[listNameOrTitle];
            }
            catch (Exception getListExp)
            {
                //Name didn't work, so lets see if we can get it from the title
                if (list == null)
                {
                    try
                    {
                        //Clean up the input
                        if (spObject.SPWeb.ServerRelativeUrl == "/")
                        {
                            if (listNameOrTitle.StartsWith("/"))
                            {
                                list = spObject.SPWeb.GetList(listNameOrTitle);
                            }
                            else
                            {
                                list = spObject.SPWeb.GetList(("/" + listNameOrTitle));
                            }
                        }
                        else
                        {
                            list = spObject.SPWeb.GetList((spObject.SPWeb.ServerRelativeUrl + "/" + listNameOrTitle));
                        }
                    }
                    catch
                    {
                        try
                        {
                            //try one last time using the title instead
                            list = spObject.SPWeb.Lists.Cast<SPList>().Where(l => l.RootFolder.Name.Equals(listNameOrTitle, StringComparison.OrdinalIgnoreCase)).FirstOrDefault();
                        }
                        catch (Exception)
                        {
                            //Nope. we really didn't find anything. so throw the first exception back. so we don't confuse the user
                            throw new Exception("List could not be found in specified site.", getListExp);
                        }
                    }
                }
                else
                {
                    throw getListExp;
                }
            }
            return list;
        }

        /// <summary>
        /// Gets an SharePoint list folder.
        /// </summary>
        /// <param name="spObject">A SPObject that has been properly inited with the desired SPWeb.</param>
        /// <param name="listFolderURL">The full URL to the list. Example "Documents10\asdf".</param>
        /// <returns>The SharePoint folder.</returns>
        internal static SPFolder GetListFolder(SPObject spObject, string listFolderURL)
        {
            // The whole folder URL is also passed to GetList as the list name, so it reaches the
            // list only through the fallback lookups.
            string folderRelativeURL = GetFolderRelativeURLFromFolderURL(listFolderURL);
            SPList theList = GetList(spObject, listFolderURL);
            // Under the MPS web template, "/1" is inserted between the list root and the folder
            // path.
            if (spObject.SPWeb.WebTemplate == "MPS")
            {
                //Issue #54. MPS Sites always delay render it's document libraries.
                //	from spSite.rootWeb and MPS site must always stat with a 1. In MOSS sites we don;t need the 1
                //	This is a fix arround!
                return spObject.SPWeb.GetFolder(theList.RootFolder.Url + "/1" + folderRelativeURL);
            }
            else
            {
                return spObject.SPWeb.GetFolder(theList.RootFolder.Url + folderRelativeURL);
            }
        }

        /// <summary>
        /// Gets an SharePoint list folder.
        /// </summary>
        /// <param name="spObject">A SPObject that has been properly inited with the desired SPWeb.</param>
        /// <param name="listNameOrTitle">The name (1st then title) of the list to get.</param>
        /// <param name="folderURL">The folder url of the SharePoint list folder, relative to the list's root.</param>
        /// <returns>The SharePoint folder.</returns>
        internal static SPFolder GetListFolder(SPObject spObject, string listNameOrTitle, string folderURL)
        {
            SPList theList = GetList(spObject, listNameOrTitle);

            //get the SharePoint folder from the URL
            SPFolder sharePointFolder = spObject.SPWeb.GetFolder(theList.RootFolder.Url + "/" + folderURL);
            // The "/1" retry is only tried for document libraries on MPS webs, and only when the
            // first lookup returned null.
            if (spObject.SPWeb.WebTemplate == "MPS" && theList.BaseType == SPBaseType.DocumentLibrary)
            {
                if (sharePointFolder == null)
                {
                    sharePointFolder = spObject.SPWeb.GetFolder(theList.RootFolder.Url + "/1" + folderURL);
                }
            }

            //if the folder does not exist, return the list's root folder
            return ((sharePointFolder == null) ? theList.RootFolder : sharePointFolder); 
        }

        /// <summary>
        /// Gets a list name or title from a full Folder URL.
        /// </summary>
        /// <param name="listNameOrTitle">Name or title of the document library to get the file from.</param>
        /// <returns>The list name or title.</returns>
        private static string GetListNameOrTitleFromFolderURL(string listNameOrTitle)
        {
            // Examples: "Lists/Tasks/Sub" gives "Tasks", "Docs/Sub" gives "Docs", and "Docs" gives
            // "Docs". The "lists" prefix test ignores case but does not require a following slash.
            string returnString = "";
            if (listNameOrTitle.ToLower().StartsWith("lists"))
            {
                returnString = listNameOrTitle.Split('/')[1];
            }
            else
            {
                if (listNameOrTitle.Contains("/"))
                {
                    returnString = listNameOrTitle.Split('/')[0];
                }
                else
                {
                    returnString = listNameOrTitle;
                }
            }
            return returnString;
        }

        /// <summary>
        ///  Gets the Folder Relative URL from the full list URL
        /// </summary>
        /// <param name="listURL">The full list URL.</param>
        /// <returns>The Folder Relative URL</returns>
        private static string GetFolderRelativeURLFromFolderURL(string listURL)
        {
            // This drops the list segment(s) and keeps the rest with a leading slash. "Docs/A/B"
            // gives "/A/B", and "Lists/Tasks/A" gives "/A". A single segment such as "Docs" gives
            // "".
            string returnString = "";
            string[] pieces = listURL.Split('/');
            int startPoint = 1;
            if (listURL.ToLower().StartsWith("lists"))
            {
                startPoint = 2;
            }
            for (int i = startPoint; i < pieces.Length; i++)
            {
                returnString += pieces.GetValue(i).ToString() + "/";
            }
            // A "Lists/X" input has two pieces but nothing after the start point. Substring then
            // gets length -1 and throws.
            if (pieces.Length > 1)
            {
                returnString = "/" + returnString.Substring(0, returnString.Length - 1);
            }
            return returnString;
        }

        #region File Path Methods
        /// <summary>
        /// Gets a the URL for a specified file based on a root list or document library.
        /// </summary>
        /// <param name="spObject">A SPObject that has been properly inited with the desired SPWeb.</param>
        /// <param name="listNameOrTitle">Name or title of the document library to get the file from.</param>
        /// <param name="fileName">Name of the file to get</param>
        /// <returns>The URL for requested file.</returns>
        public static string GetFileUrl(SPObject spObject, string listNameOrTitle, string fileName)
        {
            string libraryRoot = GetList(spObject, listNameOrTitle).RootFolder.Url;

            if (!libraryRoot.EndsWith("/"))
            {
                libraryRoot += "/";
            }

            libraryRoot += fileName;
            
            return libraryRoot;
        }

        /// <summary>
        /// Gets a the URL for a specified file based on a SharePoint list folder.
        /// </summary>
        /// <param name="spObject">A SPObject that has been properly inited with the desired SPWeb.</param>
        /// <param name="listNameOrTitle">Name or title of the document library to get the file from.</param>
        /// <param name="folderURL">The folder URL of the SharePoint list folder.</param>
        /// <param name="fileName">Name of the file to get</param>
        /// <returns>The URL for requested file.</returns>
        public static string GetFileUrl(SPObject spObject, string listNameOrTitle, string folderURL, string fileName)
        {
            string listFolderURL = GetListFolder(spObject, listNameOrTitle, folderURL.Trim()).Url;
            
            if (!listFolderURL.EndsWith("/"))
            {
                listFolderURL += "/";
            }

            listFolderURL += fileName;
            
            return listFolderURL;
        }


        /// <summary>
        /// Get just the folder path from the ListItemID for multi listItem compatibility.
        /// </summary>
        /// <param name="itemURL">The full item URL.</param>
        /// <returns>The SharePoint relative folder URL.</returns>
        internal static string GetFolderRelativeURLFromItemURL(string itemURL)
        {
            string returnString = itemURL;
            returnString = GetFolderRelativeURLFromFolderURL(returnString);
            // This removes the last segment, which is the item itself. "Docs/A/B/file.txt" goes to
            // "/A/B/file.txt", then "/A/B", then "A/B" with the slash trimmed below. With no "/"
            // left, LastIndexOf returns -1 and Remove throws.
            returnString = returnString.Remove(returnString.LastIndexOf("/"), returnString.Length - returnString.LastIndexOf("/"));
            if (returnString.StartsWith("/"))
            {
                returnString = returnString.Substring(1);
            }
            return returnString;
        }
        #endregion File Path Methods

        /// <summary>
        /// gets the approprate string value for a mutli user field.
        /// </summary>
        /// <param name="items">SPFiledUserValueCollection of the of the values.</param>
        /// <returns>string containing the multiple user uids.</returns>
        internal static string GetUserMultiString(SPWeb targetWeb, SPFieldUserValueCollection items, Dictionary<int, string> userCache)
        {
            string multiUserValue = "";
            int userCount = 0;
            // Every name except the last is followed by ';', so three users give "a;b;c". An empty
            // collection gives "".
            foreach (SPFieldUserValue value in items)
            {
                multiUserValue += GetCachedFriendlyLoginName(targetWeb, value.LookupValue, value.LookupId, userCache);
                userCount++;
                if (!userCount.Equals(items.Count))
                {
                    multiUserValue += ";";
                }
            }
            return multiUserValue;
        }

        #region labelMethods
        public static string LayoutDirectory()
        {

            return SPUtility.GetGenericSetupPath(Resource.layoutsPath);
        }

        public static bool IsDateWithinLimits(string date)
        {
            // Both bounds are exclusive: a date equal to either limit returns false. All three
            // strings are parsed with the current culture, and bad text throws.
            DateTime 	minimumDateRange = DateTime.Parse(Resource.SPMinimumDate);

            DateTime 	maximumDateRange = DateTime.Parse(Resource.SPMaximumDate);

            if (DateTime.Parse(date) > minimumDateRange && DateTime.Parse(date) < maximumDateRange)
            {
                return true;
            } 

            return false;
        }

        public static bool MustUpdateField(XmlNode field)
        {

            // An explicit Update element decides, and must be "true" or "false" or bool.Parse
            // throws. Without one, the field is updated only when its Value text is non-empty. A
            // missing Value node throws.
            XmlNode check = field.SelectSingleNode("Update");
            bool result = false;

            if (check == null)
            {
                if (!string.IsNullOrEmpty(field.SelectSingleNode("Value").InnerText))
                {
                    result = true;
                }
            }
            else
            {
                result = bool.Parse(check.InnerText);
            }

            return result;


        }
        #endregion labelMethods

        /// <summary>
        /// Generating exception based on string error message and error code
        /// </summary>
        /// <param name="message">Message, to show with error</param>
        /// <param name="errorcode">Error code needed for K2 processing</param>
        /// <returns>Returns SoapException</returns>
        public static SoapException GetSoapExceptionWithCode(string message, string errorcode)
        {

            try
            {
                // The detail element carries Error Type="K2" with ErrorNumber, ErrorMessage and
                // ErrorSource children, in that order. Clients read the error code from this
                // element. The fault is always reported as a client fault.
                XmlDocument doc = new XmlDocument();
                XmlNode detailNode = doc.CreateNode(XmlNodeType.Element, SoapException.DetailElementName.Name, SoapException.DetailElementName.Namespace);
                XmlNode errorNode = doc.CreateNode(XmlNodeType.Element, "Error", "");
                XmlAttribute adErrorNode = doc.CreateAttribute("Type");
                adErrorNode.Value = "K2";
                errorNode.Attributes.Append(adErrorNode);

                XmlNode errorNumberNode = doc.CreateNode(XmlNodeType.Element, "ErrorNumber", "");
                errorNumberNode.InnerText = errorcode;

                XmlNode errorMessageNode = doc.CreateNode(XmlNodeType.Element, "ErrorMessage", "");
                errorMessageNode.InnerText = message;

                XmlNode errorSourceNode = doc.CreateNode(XmlNodeType.Element, "ErrorSource", "");
                errorSourceNode.InnerText = "K2 SharePoint WebServices";

                errorNode.AppendChild(errorNumberNode);
                errorNode.AppendChild(errorMessageNode);
                errorNode.AppendChild(errorSourceNode);
                detailNode.AppendChild(errorNode);

                SoapException newException = new SoapException(message, SoapException.ClientFaultCode, "WSSoapException", detailNode);

                return newException;
            }
            finally
            {
            }
        }

        #region spUser methods
        /// <summary>
        /// Gets a cached SPUser usign the UserID as the key in the UserCache Dictionary parameter.
        /// if a match is not found then GetUserById is called and added to the cache.
        /// </summary>
        /// <param name="targetWeb">The current SPWeb being targeted</param>
        /// <param name="UserId">The User ID of the user to search for</param>
        /// <param name="userCache">Cahce used to cache users dut to people lookup operation being time-expensive.</param>
        /// <returns>The cached version of the SPUser</returns>
        internal static string GetCachedFriendlyLoginName(SPWeb targetWeb, string lookupValue, int UserId, System.Collections.Generic.IDictionary<int, string> userCache)
        {
            //Get the Friendly Login Name from the Cache if possible
            if (userCache != null && userCache.ContainsKey(UserId))
            {
                return userCache[UserId];
            }
            else
            {
                //Get the LoginName normally and add it to the cache
                SPUser usr = K2SPUsersGroupsFunctions.GetUserById(targetWeb, UserId);
                if (usr == null)
                {
                    //Most likley this LookupValue is a SPGroup.
                    return lookupValue;
                }
                else
                {
                    string friendlyLoginName = GetFriendlyLoginName(targetWeb, usr.LoginName);

                    if (userCache != null)
                        userCache.Add(UserId, friendlyLoginName);

                    return friendlyLoginName;
                }
            }
        }

        /// <summary>
        /// Gets the fiendly Login name of the passed in login name, based in the protocols supported by the SPWeb.
        /// </summary>
        /// <param name="targetWeb">The SPWeb that the Login Name belongs to.</param>
        /// <param name="loginName">The Login Name to resolve.</param>
        public static string GetFriendlyLoginName(SPWeb targetWeb, string loginName)
        {
            if (targetWeb != null)
            {
                // Only forms-authenticated web applications get claims resolution. For any other
                // mode, and for a null web, the login is returned unchanged.
                if (targetWeb.Site.WebApplication.Policies.AuthenticationMode.Equals(System.Web.Configuration.AuthenticationMode.Forms))
                {
                    if (!string.IsNullOrEmpty(loginName))
                    {
                        // A value of the form "id;#token" keeps its prefix, and only the token
                        // part is resolved. Splitting on the characters ';' and '#' assumes the
                        // token itself contains neither.
                        if (loginName.Contains(";#"))
                        {
                            //SPUSer value is Looip;#Claims Token
                            String[] splitLoginName = loginName.Split(";#".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
                            if (SPClaimProviderManager.IsEncodedClaim(loginName))
                            {
                                return splitLoginName[0] + ";#" + Security.GetK2FQNFromEntity(Security.ResolveEntity(splitLoginName[1], targetWeb), targetWeb.Url);
                            }

                            
                        }

                        // An empty login name returns here as "". A forms-mode login that is not
                        // an encoded claim also returns "" rather than the input.
                        string result = string.Empty;

                        if (SPClaimProviderManager.IsEncodedClaim(loginName))
                        {
                            try
                            {
                                // If resolution fails, a warning is logged and the code falls
                                // through to the retry against another web.
                                result = Security.GetK2FQNFromEntity(Security.ResolveEntity(loginName, targetWeb), targetWeb.Url);
                            }
                            catch(Exception ex)
                            {
                                using (Logger logger = new Logger())
                                {
                                    logger.LogWarning(SourceTypes.WebServices, string.Format(K2SPSharedResources.infoCouldNotResolveClaimsToken, loginName, targetWeb.Url, ex.ToString()));
                                }
                            }

                            //Did we fail to get the user from the default SPWeb?
                            if (string.IsNullOrEmpty(result))
                            {
                                // The retry resolves against a different web. If that web would be
                                // this same web, it throws instead of recursing forever.
                                result = AttemptToGetFriendlyLoginName(targetWeb, loginName);
                            }
                        }
                        return result;
                    }
                }
                else
                {
                    return loginName;
                }
            }
            else
            {
                return loginName;
            }
            return loginName;
        }

        internal static string AttemptToGetFriendlyLoginName(SPWeb targetWeb, string loginName)
        {
            //We're failing to get the user data right now.
            //On a site cal MOSS that is not root, it can not work out who the siteRoot is
            //because the ParentWeb property of the root site is null.
            //
            //Instead of failing here, we can use the enumeration of sites hosted in this web application
            //to attempt to get a operational web object to work with.
            string result = string.Empty;
            // Taken only when ParentWeb is non-null and Equals treats it as equal to targetWeb.
            // Otherwise a root site is found through the web application.
            if (targetWeb.ParentWeb != null && targetWeb.Equals(targetWeb.ParentWeb))
            {
                result = GetFriendlyLoginName(targetWeb.ParentWeb, loginName);
            }
            else
            {
                if (targetWeb.Site.WebApplication.Sites.Count > 0)
                {
                    //Attempt to get its root site.
                    string rootSiteUrl = System.Text.RegularExpressions.Regex.Replace(targetWeb.Url.ToLower(), targetWeb.ServerRelativeUrl.ToLower(), string.Empty);

                    SPSite rootSite = null;
                    foreach (SPSite site in targetWeb.Site.WebApplication.Sites)
                    {
                        if (site.Url.Equals(rootSiteUrl, StringComparison.InvariantCultureIgnoreCase))
                        {
                            rootSite = site;
                        }
                    }

                    // If no site collection has that URL, the first one in the web application is
                    // used.
                    if (rootSite == null)
                    {
                        //Use the first one as a test bed.
                        rootSite = targetWeb.Site.WebApplication.Sites[0];
                    }

                    // The opened root web is disposed after use. The site objects from the
                    // enumeration are not disposed here.
                    using (SPWeb rootWeb = rootSite.OpenWeb())
                    {
                        if (rootWeb.ID == targetWeb.ID)
                        {
                            //Still the same web, therefore throw the original error.
                            string errorMessage = string.Format(K2SPSharedResources.errorCouldNotResolveClaimsToken, loginName, rootWeb.Url);

                            using (SourceCode.SharePoint.Common.Logger logger = new SourceCode.SharePoint.Common.Logger())
                            {
                                logger.LogWarning(SourceCode.SharePoint.Common.SourceTypes.WebServices, errorMessage + Environment.StackTrace);
                            }
                            
                            // Resolving against the same web again would repeat the same failure,
                            // so this throws instead.
                            throw new ApplicationException(errorMessage);
                        }
                        else
                        {
                            result = GetFriendlyLoginName(rootWeb, loginName);
                        }
                    }

                }
            }

            return result;
        }
        #endregion spUser methods

        #region xml methods

        /// <summary>
        /// Groups Xml nodes into recordsets
        /// </summary>
        /// <param name="xmlData">Xml document</param>
        /// <param name="xPath">Xpath to generic data nodes</param>
        /// <param name="criteria">List of xpath to fields which will make the filter</param>
        /// <param name="duplicateTestFields">Additional criteria to determin a duplicate, cannot be part of filter</param>
        /// <returns>Returns grouped data</returns>
        public static XmlNode GroupXml(XmlNode xmlData, string xPath, List<string> criteria, List<string> duplicateTestFields)
        {

            // Groups the nodes selected by xPath into a new GroupCollection element. Each Group
            // holds a Filter child (copies of the criteria nodes) followed by clones of the
            // matching rows. The result is built in xmlData's document but never appended to it,
            // so the source tree is left unchanged.
            XmlNodeList rowItems = xmlData.SelectNodes(xPath);
            XmlNode groups = xmlData.OwnerDocument.CreateElement("GroupCollection");
            XmlNode group = null;
            XmlNode filter = null;
            string upperChars = "ABCDEFGHIJKLMNOPQRSTUVWXYZ";
            string lowerChars = "abcdefghijklmnopqrstuvwxyz";


            //loop through all content of data
            foreach (XmlNode subNode in rowItems)
            {

                // These are reset for every row. dupCheck true means "start a new Group for this
                // row", and it stays true when no existing group matches the criteria.
                group = null;
                bool dupCheck = true;

                //craft the filter to compare data against
                StringBuilder filterStatement = new StringBuilder();
                filterStatement.Append("./Group[");

                for (int x = 0; x < criteria.Count; x++)
                {

                    string value = criteria[x];
                    if (x > 0)
                    {
                        // Terms are joined with "and"; the surrounding spaces come from the format
                        // string.
                        filterStatement.Append("and");
                    }

                    // Each criterion becomes a case-insensitive test: translate() lowercases the
                    // stored Filter value in XPath, and the row's value is lowercased in C#. For
                    // criteria ["Name"] and a row whose Name is "Bob", the filter reads ./Group[
                    // translate(./Filter/Name, 'ABC…' , 'abc…')='bob' ]. The row value goes into
                    // the expression unescaped, inside single quotes. Each criterion path must
                    // select a node in every row, or the InnerText call throws.
                    filterStatement.AppendFormat(" translate(./Filter/{0}, '{1}' , '{2}')='{3}' ", value, upperChars, lowerChars, subNode.SelectSingleNode(value).InnerText.ToLower());

                }
                filterStatement.Append("]");

                //test filter and decide on which group to use.
                group = groups.SelectSingleNode(filterStatement.ToString());

                //special duplicate test
                if (group != null)
                {
                    // A group matching the criteria was found, so by default the row is added to
                    // it rather than opening a new group.
                    dupCheck = false;

                    // The same builder is reused for the duplicate test. Setting Length to 0
                    // clears the criteria filter.
                    filterStatement.Length = 0;
                    filterStatement.Append("./Group/");
                    filterStatement.Append(subNode.Name.ToString());
                    filterStatement.Append("[");

                    for (int x = 0; x < duplicateTestFields.Count; x++)
                    {

                        string value = duplicateTestFields[x];
                        if (x > 0)
                        {
                            filterStatement.Append("and");
                        }

                        // The comparison values come from the current row. The query then
                        // looks for any existing row of the same element name whose
                        // duplicateTestFields all equal those values, case-insensitively. Every
                        // duplicate test field must exist in the current row.
                        filterStatement.AppendFormat(" translate({0}, '{1}' , '{2}')='{3}' ", value, upperChars, lowerChars, subNode.SelectSingleNode(value).InnerText.ToLower());

                    }
                    filterStatement.Append("]");

                    // This searches every Group in the collection, not only the one matched above.
                    // A hit means the row counts as a duplicate and gets its own new Group.
                    if (groups.SelectSingleNode(filterStatement.ToString()) != null)
                    {
                        dupCheck = true;
                    }

                }


                //group node with special filter for next time.
                if (dupCheck)
                {
                    // A new group is created either when no group matches the criteria, or when
                    // the duplicate test found a match. Its Filter holds deep clones of the row's
                    // criteria nodes, which the next rows' filters compare against.
                    group = xmlData.OwnerDocument.CreateElement("Group");
                    filter = xmlData.OwnerDocument.CreateElement("Filter");

                    foreach (string value in criteria)
                    {
                        filter.AppendChild(subNode.SelectSingleNode(value).CloneNode(true));
                    }

                    group.AppendChild(filter);
                    groups.AppendChild(group);

                }

                //append data to group.
                group.AppendChild(subNode.CloneNode(true));

            }

            return groups;

        }
        #endregion

        public static bool DoesUserExistOnManager(SPSite spsite, string loginName)
        {
            // Existence is checked in the user profile store of the service context for this site,
            // not in the site's own user list.
            ServerContext context = ServerContext.GetContext(spsite);
            UserProfileManager upm = new UserProfileManager(context);
            return upm.UserExists(loginName);
        }
    }
}
