/*
 * Sends SharePoint documents to a records center and manages the records and holds kept there. The
 * public batch methods (SubmitOfficialFile, DeleteRecord, ActionHold and RunHoldMethod) share one
 * input shape: an XmlNode whose child nodes each describe one document, with the first child never
 * processed. Each child carries a Document or Record element (SiteURL, Library, Folder, Name) and,
 * for holds, a Holds element. Submission runs in this order: IsRecordsCenter is checked once, then
 * for each document Shared.GetListFolder resolves the library path, GetDocument reads the bytes
 * and GetMSFields reads the metadata. The file is then either saved straight into a routed folder
 * or passed to OfficialFileCore.SubmitFile, and the result is written back into the same XmlNode,
 * which is returned.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using System.Web;

using Microsoft.SharePoint;
using Microsoft.Office.RecordsManagement.RecordsRepository;
using Microsoft.Office.RecordsManagement.Holds;

using SourceCode.SharePoint.Common;
using SourceCode.SharePoint.WebServices.K2SPObjects;

using RecordsRepositoryProperty = Microsoft.SharePoint.RecordsRepositoryProperty;

namespace SourceCode.SharePoint.WebServices.K2SPFunctions
{
  /// <summary>
  /// Holds no state of its own. Where another site is needed, a method opens an SPSite or SPWeb and
  /// disposes it. Otherwise it works on the caller's spObject, and the caller owns that object's
  /// lifetime.
  /// </summary>
  public static class K2SPOfficialFilesFunctions
  {
    #region Public Methods

    /// <summary>
    /// this will submit an O2007 file to the records repository
    /// </summary>
    /// <param name="spObject"></param>
    /// <param name="SPOfficialFiles"></param>
    /// <returns></returns>
    public static XmlNode SubmitOfficialFile(SPObject spObject, XmlNode SPOfficialFiles)
    {
      // Any failure in the batch is logged under the SendToRepository tag and rethrown with a bare
      // throw, so the caller sees the original exception type and stack.
      try
      {
        Shared.WriteInfo("K2SPOfficialFilesFunctions:SendToRepository", "Sending to repository");

        // Receives the location of the submitted file: file.Url on the routed path, or the out
        // value of OfficialFileCore.SubmitFile otherwise. It is declared outside the loop and
        // shared by all documents.
        string url = "";

        // Counts every child node, including skipped ones. Only children with i >= 1 are handled,
        // so the first child is never submitted.
        int i = 0;
        string SiteURL = "";
        string ListURL = "";
        string FolderURL = "";
        string FileName = "";
        string Path = "";

        // methods results
        string retLibrary = ""; //the library where the file now lives
        string retFolder = ""; //the folder where the file now lives...
        string retName = ""; //ret value for the offical file name

        // Record stuff
        XmlNode Record;

        // method return results enum
        Microsoft.SharePoint.OfficialFileResult oResults;

        // Set only by the routed save. When it is still null after submission, the record is
        // looked up from the returned url instead.
        SPFile file = null;

        // The check runs once, before the loop. If the target web is not a records center, nothing
        // in the batch is submitted.
        if (!IsRecordsCenter(spObject))
        {
          throw new Exception("The site specified is not a valid Records Center : " + spObject.SPWeb.Url.ToString());
        }

        // loop through the documents which need to be submitted
        foreach (XmlNode Document in SPOfficialFiles.ChildNodes)
        {
          // Skips the first child node, as every batch method in this class does.
          if (i >= 1)
          {
            // A missing Document, SiteURL or other element makes SelectSingleNode return null. The
            // chained call then throws NullReferenceException, which the outer handler logs and
            // rethrows.
            SiteURL = Document.SelectSingleNode("Document").SelectSingleNode("SiteURL").InnerText.ToString();
            SiteURL = Shared.CleanSiteUrl(SiteURL);
            ListURL = Document.SelectSingleNode("Document").SelectSingleNode("Library").InnerText.ToString();
            // Library and Name are HTML-decoded because they arrive entity-encoded in the XML
            // text. Folder is used exactly as read.
            ListURL = HttpUtility.HtmlDecode(ListURL);

            FolderURL = Document.SelectSingleNode("Document").SelectSingleNode("Folder").InnerText.ToString();

            // The temporary SPObject and its site are disposed when the using block ends. ListURL
            // is replaced by the Url of the folder that GetListFolder resolves from library plus
            // folder. That is why later calls pass "" as the folder argument.
            using (var spTemp = new SPObject())
            {
              spTemp.SPSite = new SPSite(SiteURL);
              spTemp.SPWeb = spTemp.SPSite.OpenWeb();
              ListURL = Shared.GetListFolder(spTemp, ListURL, FolderURL).Url;
            }

            FileName = Document.SelectSingleNode("Document").SelectSingleNode("Name").InnerText.ToString();
            FileName = HttpUtility.HtmlDecode(FileName);

            Path = Document.SelectSingleNode("Document").SelectSingleNode("Path").InnerText.ToString();

            string alias = Document.SelectSingleNode("Document").SelectSingleNode("Aliases").InnerText.ToString();
            // When no alias is given, it falls back to the file's content type name.
            // GetDocumentDefaultContentType returns "" on any failure, so the alias can still end
            // up empty.
            if (alias.ToString().ToLower() == string.Empty)
            {
              alias = GetDocumentDefaultContentType(SiteURL, ListURL, FolderURL, FileName);
            }

            var fileBytes = new byte[0];
            // Builds an absolute file URL. For example, SiteURL "S", ListURL "Docs/F" and FileName
            // "x.docx" give "S/Docs/F/x.docx". This is the URL GetMSFields later reads metadata
            // from.
            string fullFileName = GetFullFileName(SiteURL, ListURL, "", FileName);

            // An empty site, library or file name aborts the whole batch with an exception.
            // Documents processed earlier have already been submitted.
            if (SiteURL != string.Empty && ListURL != string.Empty && FileName != string.Empty)
            {
              fileBytes = GetDocument(SiteURL, ListURL, "", FileName);
            }
            else
            {
              throw new Exception("There is a problem with the file path");
            }

            // GetDocument either returns the bytes or throws, so this branch is the normal path.
            if (fileBytes != null)
            {
              // Opens a fresh site and web for the records center from the caller's web URL. Both
              // are disposed after the submission.
              using (var site = new SPSite(spObject.SPWeb.Url.ToString()))
              {
                using (var spWeb = site.OpenWeb())
                {
                  // Get the field values for records 
                  // By adding the fields, I can map the libraries with this code instead of  User needing to manually map
                  List<RecordsRepositoryProperty> listRecordsRepositoryProperty = GetMSFields(SiteURL, fullFileName);

                  // Routing for bug 149430
                  var fileUploadWeb = new EcmDocumentRoutingWeb(spWeb);
                  // Asks the router for the final folder that matches the file's properties and
                  // alias (normally its content type name). The result decides between the routed
                  // branch and OfficialFileCore.SubmitFile.
                  SPFolder uploadFolder = fileUploadWeb.Router.GetFinalRoutingDestinationFolder(listRecordsRepositoryProperty.ToArray(), alias);

                  // Routed path. The file is written directly into uploadFolder as the resolved
                  // current user, with the property values converted to a field hashtable for the
                  // new item.
                  if (fileUploadWeb.IsRoutingEnabled && (uploadFolder != null))
                  {
                    // Routing is configured for the archive.  Route item to location based on its attributes.
                    // Ensure user's account is in the site collection.
                    SPUser fileCreator = spWeb.EnsureUser(Security.ResolveEntity(spWeb).Name);

                    // Get the field values for records 
                    Hashtable fieldValues = EcmDocumentRouter.GetHashtableForRecordsRepositoryProperties(listRecordsRepositoryProperty.ToArray(), alias);

                    // Save file to the final location rather than through Office Server web services
                    using (var memoryStream = new MemoryStream(fileBytes))
                    {
                      // The bytes are wrapped in a MemoryStream that is disposed right after the
                      // save. The returned SPFile is kept for the record lookup further down.
                      file = EcmDocumentRouter.SaveFileToFinalLocation(fileUploadWeb, uploadFolder, memoryStream, FileName, "", fieldValues, fileCreator, true, "");
                    }

                    // The routed save returns no result code, so Success is set by hand for the
                    // checks below.
                    oResults = Microsoft.SharePoint.OfficialFileResult.Success;
                    url = file.Url;
                  }
                  else
                  {
                    // Submits through the records center API. This returns a result code and
                    // writes the file location to url.
                    oResults = OfficialFileCore.SubmitFile(spWeb, fileBytes, listRecordsRepositoryProperty.ToArray(), alias, FileName, out url);
                  }
                  listRecordsRepositoryProperty = null;
                }
              }
              // A null or empty url counts as failure whatever oResults says. The message includes
              // the result code and the caller's login name.
              if (url == null)
              {
                throw new Exception("There was a problem sending the document to the records center Exception: " +
                  oResults + " by " + spObject.SPWeb.CurrentUser.LoginName.ToString() + ". Please ensure that the record center webservice security is set correctly. ");
              }

              if (url == string.Empty)
              {
                throw new Exception("There was a problem sending the document to the records center Exception: " +
                  oResults + " by " + spObject.SPWeb.CurrentUser.LoginName.ToString() + ". Please ensure that the record center webservice security is set correctly. ");
              }

              // Only Success and MoreInformation go on to read library, folder and name. Any other
              // code skips that lookup, but url is still written into the Record element.
              if ((oResults == Microsoft.SharePoint.OfficialFileResult.Success) || (oResults == Microsoft.SharePoint.OfficialFileResult.MoreInformation))
              {
                if (url != string.Empty)
                {
                  // When url is a query string carrying an Fnl parameter, its decoded value
                  // replaces url. For example, "a?x=1&Fnl=%2Fr%2Fdoc.docx" splits on '&' into
                  // "a?x=1" and "Fnl=%2Fr%2Fdoc.docx". Splitting the second part on "Fnl=" leaves
                  // "%2Fr%2Fdoc.docx", which decodes to "/r/doc.docx".
                  if (url.Contains("&") && url.Contains("Fnl"))
                  {
                    string[] retUrl = url.Split('&');

                    foreach (string urlCoded in retUrl)
                    {
                      if (urlCoded.Contains("Fnl"))
                      {
                        // RemoveEmptyEntries drops the empty string before "Fnl=", so the first
                        // remaining entry is the encoded value.
                        string[] urlWithoutHttp = urlCoded.Split(new string[] { "Fnl=" }, StringSplitOptions.RemoveEmptyEntries);

                        foreach (string returnUrl in urlWithoutHttp)
                        {
                          if (!string.IsNullOrEmpty(returnUrl)) 
                          {
                            // The break leaves only the inner loop. A later '&' part that also
                            // contains "Fnl" would overwrite url again.
                            url = HttpUtility.UrlDecode(returnUrl);
                            break;
                          }
                        }
                      }
                    }
                  }

                  // A file has been returned.  Routing is configured on the archive and files are routed based on attributes.
                  // We need to get most important item in the returned list to get the record location info.
                  if (file == null)
                  {
                    // Looks up the returned url on the caller's records center web. This is the
                    // path taken when OfficialFileCore.SubmitFile did the upload.
                    file = spObject.SPWeb.GetFile(url);
                  }
                  // We should have a file based on the previous code.
                  if (file != null)
                  {
                    try
                    {
                      string webURL = spObject.SPWeb.Url.ToString();

                      // check if this is a document library              
                      if (file.DocumentLibrary != null)
                      {
                        // retLibrary and retFolder come from ToString of the library and the
                        // parent folder.
                        retLibrary = (file.DocumentLibrary).ToString();
                        // The library root folder name is stripped from the front of the folder
                        // path, ignoring case, and then any leading slash is removed. For example,
                        // root "RecLib" and parent "RecLib/Sub/Deep" give "/Sub/Deep", then
                        // "Sub/Deep". A file directly in the root gives "".
                        string library = ((SPList)file.DocumentLibrary).RootFolder.Name;
                        retFolder = (file.ParentFolder).ToString();
                        // An empty parent folder string is left untouched, so Remove is never
                        // called on it.
                        if (!string.IsNullOrEmpty(retFolder))
                        {
                          if (retFolder.StartsWith(library, StringComparison.OrdinalIgnoreCase))
                          {
                            retFolder = retFolder.Remove(0, library.Length);
                          }
                          if (retFolder.StartsWith("/"))
                          {
                            retFolder = retFolder.Remove(0, 1);
                          }
                        }
                      }
                      // get file name
                      retName = file.Name.ToString();
                    }
                    catch (Exception ex)
                    {
                      // Logged here with the item context and rethrown. The outer handler then
                      // logs the same exception again.
                      Shared.WriteError("K2SPOfficialFilesFunctions:SendToRepository", "Failed to add SPListItem details: " + ex.ToString());
                      throw;
                    }
                  }
                }
              }


              // update retun elements in the repsonse node, with the method return values...
              Record = Document.SelectSingleNode("Record");
              // The Record element must already contain Library, Folder, Name and URL children, or
              // this throws. The input node itself is changed, and it is what the method returns.
              Record.SelectSingleNode("Library").InnerText = retLibrary;
              Record.SelectSingleNode("Folder").InnerText = retFolder;
              Record.SelectSingleNode("Name").InnerText = retName;
              Record.SelectSingleNode("URL").InnerText = url;
            }
          }
          // Increments for every child, including the skipped first one.
          i++;
        }

        //results here
        return SPOfficialFiles;
      }
      catch (Exception ex)
      {
        // Logs the full exception text before rethrowing it unchanged.
        Shared.WriteError("K2SPOfficialFilesFunctions:SendToRepository", ex.ToString());
        throw;
      }
    }

    /// <summary>
    /// this methid will delete a document from the doc repository (NB: this isnt a recall)
    /// </summary>
    /// <param name="spObject"></param>
    /// <param name="SPOfficialFiles"></param>
    /// <returns></returns>
    public static bool DeleteRecord(SPObject spObject, XmlNode SPOfficialFiles)
    {
      try
      {
        Shared.WriteInfo("K2SPOfficialFilesFunctions:DeleteRecord", "Delete Record ");

        // The same skip-first counter used by the other batch methods.
        int i = 0;
        string siteURL = "";
        string listURL = "";
        string folderURL = "";
        string fileName = "";

        // loop through the documents which need to be Deleted
        foreach (XmlNode Document in SPOfficialFiles.ChildNodes)
        {
          // skip first item
          if (i >= 1)
          {
            // Reads the Record element, the shape that SubmitOfficialFile fills in, rather than
            // the Document element.
            siteURL = Document.SelectSingleNode("Record").SelectSingleNode("SiteURL").InnerText.ToString();
            listURL = Document.SelectSingleNode("Record").SelectSingleNode("Library").InnerText.ToString();
            listURL = HttpUtility.HtmlDecode(listURL);

            folderURL = Document.SelectSingleNode("Record").SelectSingleNode("Folder").InnerText.ToString();
            fileName = Document.SelectSingleNode("Record").SelectSingleNode("Name").InnerText.ToString();
            fileName = HttpUtility.HtmlDecode(fileName);

            // A child with an empty site, library or name is skipped silently rather than raising
            // an error. Apart from this check, siteURL is not used; the lookup always runs against
            // spObject's web.
            if (siteURL != string.Empty && listURL != string.Empty && fileName != string.Empty)
            {
              // The folder is resolved in the caller's web, and the file URL is then folder.Url +
              // "/" + name.
              SPFolder folder = spObject.SPWeb.GetFolder(Shared.GetListFolder(spObject, listURL, folderURL).Url);
              SPFile spFile;
              spFile = spObject.SPWeb.GetFile(folder.Url + "/" + fileName.ToString());

              try
              {
                // A missing file raises an exception that the catch below wraps. Processing stops
                // at the first failure, and records deleted earlier in the batch stay deleted.
                if (spFile.Exists)
                {
                  spFile.Delete();
                }
                else
                {
                  throw new Exception("The record does not exist: " + fileName);
                }
              }
              catch (Exception ex)
              {
                // The wrapped message embeds the full inner exception text, for example "There is
                // a problem deleting the record; System.Exception: The record does not exist:
                // x.docx".
                throw new Exception("There is a problem deleting the record; " + ex.ToString());
              }
            }
          }
          i++;
        }
        // Returns true only when every handled record was deleted. Every failure throws, so false
        // is never returned.
        return true;
      }
      catch (Exception)
      {
        throw;
      }
    }

    /// <summary>
    /// this method will return a detault rep
    /// </summary>
    /// <param name="spObject"></param>
    /// <returns></returns>
    public static string GetDefaultRecordsCenter(SPObject spObject)
    {
      try
      {
        Shared.WriteInfo("K2SPOfficialFilesFunctions:GetDefaultRepository", "Getting Default Repository");
        // Takes the first official-file host whose absolute URI ends with "officialfile.asmx",
        // compared after lower-casing.
        foreach (SPOfficialFileHost host in spObject.SPSite.WebApplication.OfficialFileHosts)
        {
          if (host.OfficialFileUrl.AbsoluteUri.ToLower().EndsWith("officialfile.asmx"))
          {
            return host.OfficialFileUrl.AbsoluteUri.ToString();
          }
        }
        // If no host matches, the web application's own OfficialFileUrl is returned.
        return spObject.SPSite.WebApplication.OfficialFileUrl.AbsoluteUri.ToString();
      }
      catch (Exception ex)
      {
        Shared.WriteError("K2SPOfficialFilesFunctions:GetDefaultRepository", ex.ToString());
        // Any failure, including a missing OfficialFileUrl, is logged and turned into "". Callers
        // must treat "" as meaning no records center.
        return "";
      }
    }

    /// <summary>
    /// this method tests if a is a valid record repository
    /// </summary>
    /// <param name="spObject"></param>
    /// <returns></returns>
    public static bool IsRecordsCenter(SPObject spObject)
    {
      try
      {
        Shared.WriteInfo("K2SPOfficialFilesFunctions:IsRecordsRepository", "Is Default Records Repository");
        // The web template name is lower-cased and compared with "offile". Every other template
        // returns false, and lookup failures are logged and rethrown.
        if (spObject.SPWeb.WebTemplate.ToLower().Equals("offile"))
        {
          return true;
        }
        return false;
      }
      catch (Exception ex)
      {
        Shared.WriteError("K2SPOfficialFilesFunctions:IsRecordsRepository", ex.ToString());
        throw;
      }
    }

    /// <summary>
    /// this methid will get the records porssible repositories
    /// </summary>
    /// <param name="spObject"></param>
    /// <returns></returns>
    public static List<K2SPListItem> GetRouting(SPObject spObject)
    {
      try
      {
        Shared.WriteInfo("K2SPOfficialFilesFunctions:GetRouting", "Retreaving Routing");

        List<K2SPListItem> listItems = new List<K2SPListItem>();
        K2SPListItem listItem;
        // Looks up the list by its title "Record Routing" on the caller's web. If no list has that
        // title, the indexer throws, and the error is logged and rethrown.
        foreach (SPListItem item in spObject.SPWeb.Lists["Record Routing"].Items)
        {
          listItem = new K2SPListItem();
          listItem.ID = item.ID;
          listItem.Name = item.Name;
          // Reads the field at index 6 of the item. A null value becomes "" so CopySource is never
          // null.
          if (item[6] != null)
          {
            listItem.CopySource = item[6].ToString(); //copy source, i need this to resolve which kepository to send the content to
          }
          else
          {
            listItem.CopySource = "";
          }

          listItems.Add(listItem);
        }
        return listItems;
      }
      catch (Exception ex)
      {
        Shared.WriteError("K2SPOfficialFilesFunctions:GetRouting", ex.ToString());
        throw;
      }
    }

    /// <summary>
    /// this method will allow you to place a hold on a record, you can also remove it
    /// </summary>
    /// <param name="spObject"></param>
    /// <param name="SPOfficialFiles"></param>
    /// <param name="PlaceHold"></param>
    /// <returns></returns>
    public static XmlNode ActionHold(SPObject spObject, XmlNode SPOfficialFiles, bool PlaceHold)
    {
      try
      {
        Shared.WriteInfo("K2SPOfficialFilesFunctions:ActionHold", "Actioning Hold On Record ");

        int i = 0;
        string siteURL = "";
        string listURL = "";
        string folderURL = "";
        string fileName = "";

        // loop through the records to act on
        foreach (XmlNode tempNode in SPOfficialFiles.ChildNodes)
        {
          // skip first item
          if (i >= 1)
          {
            siteURL = tempNode.SelectSingleNode("Record").SelectSingleNode("SiteURL").InnerText.ToString();
            listURL = tempNode.SelectSingleNode("Record").SelectSingleNode("Library").InnerText.ToString();
            listURL = HttpUtility.HtmlDecode(listURL);

            folderURL = tempNode.SelectSingleNode("Record").SelectSingleNode("Folder").InnerText.ToString();
            fileName = tempNode.SelectSingleNode("Record").SelectSingleNode("Name").InnerText.ToString();
            fileName = HttpUtility.HtmlDecode(fileName);

            // Slashes are trimmed from both ends, so "/Docs/" becomes "Docs". An all-slash value
            // becomes "" and hits the check below.
            listURL = listURL.Trim('/');
            folderURL = folderURL.Trim('/');

            // Library and record name are required and throw with resource messages. Site URL is
            // only tested in the gate below.
            if (string.IsNullOrEmpty(listURL))
            {
              throw new Exception(Resources.K2SPOfficialFilesFunctions.LibraryCantBeEmpty);
            }

            if (string.IsNullOrEmpty(fileName))
            {
              throw new Exception(Resources.K2SPOfficialFilesFunctions.RecordNameCantBeEmpty);
            }
            
            // After the two checks above, this condition only depends on siteURL being non-empty.
            if (siteURL != string.Empty && listURL != string.Empty && fileName != string.Empty)
            {
              SPListItem item = null;

              // Every lookup failure, including a null item, is rethrown with the same "cannot be
              // found" message. The original exception is not kept.
              try
              {
                SPFolder folder = spObject.SPWeb.GetFolder(Shared.GetListFolder(spObject, listURL, folderURL).Url);
                item = spObject.SPWeb.GetFile(folder.Url + "/" + fileName).Item;
                if (item == null)
                {
                  throw new Exception("The record cannot be found:" + siteURL + "/" + listURL + "/" + fileName);
                }
              }
              catch (Exception)
              {
                throw new Exception("The record cannot be found:" + siteURL + "/" + listURL + "/" + fileName);
              }

              // itterate through holds and try allocate the new record to that hold
              List<K2SPListItem> holds = new List<K2SPListItem>();

              // With includePendingReleaseHolds false, GetRecordHolds counts every item in the
              // holds list. If the list is empty, the whole batch stops here.
              int holdCount = GetRecordHolds(spObject, false).Count;

              if (holdCount == 0)
              {
                throw new Exception("There are no holds in the Records Center.");
              }

              // Each child of Holds names one hold by its numeric id.
              foreach (XmlNode fields in tempNode.SelectSingleNode("Holds").ChildNodes)
              {
                //If you have an active site, and restore preserves source id, you will get a hold name = 0, so we need to filter out negative results.
                int holdName = Convert.ToInt32(fields.SelectSingleNode("Name").InnerText);
                
                // The Name text goes through Convert.ToInt32. Non-numeric text throws
                // FormatException, which ends the batch through the outer handler. Negative ids
                // are skipped.
                if (holdName >= 0)
                {
                  // Errors from setting or removing a single hold are swallowed, so the remaining
                  // holds are still processed.
                  try
                  {
                    if (PlaceHold)
                    {
                      // The Description text is passed as the comment for the hold action.
                      Hold.SetHold(holdName, item, fields.SelectSingleNode("Description").InnerText);
                    }
                    else
                    {
                      Hold.RemoveHold(holdName, item, fields.SelectSingleNode("Description").InnerText);
                    }
                  }
                  catch (Exception) {}
                }
              }
            }
          }
          i++;
        }
        //results here
        return SPOfficialFiles;
      }
      catch (Exception ex)
      {
        Shared.WriteError("K2SPOfficialFilesFunctions:ActionHold", ex.ToString());
        throw;
      }
    }

    /// <summary>
    /// this is a utllity method which will get the records holds
    /// </summary>
    /// <param name="spObject"></param>
    /// <returns></returns>
    public static List<K2SPListItem> GetRecordHolds(SPObject spObject, bool includePendingReleaseHolds)
    {
      try
      {
        // Reads the holds list of the caller's web.
        SPList holdList = Hold.GetHoldsList(spObject.SPWeb);
        List<K2SPListItem> holds = new List<K2SPListItem>();
        foreach (SPListItem item in holdList.Items)
        {
          // When includePendingReleaseHolds is false, !false is true and every item is added. When
          // it is true, only items whose _dlc_HoldStatus value is not null are added.
          if (!includePendingReleaseHolds || item["_dlc_HoldStatus"] != null)
          {
            holds.Add(K2SPListItem.CreateObject(item));
          }
        }
        return holds;
      }
      catch (Exception ex)
      {
        Shared.WriteError("K2SPOfficialFilesFunctions:GetRecordHolds", ex.ToString());
        throw;
      }
    }

    /// <summary>
    /// Get full file name from the Move method
    /// </summary>
    /// <param name="SiteURL"></param>
    /// <param name="ListURL"></param>
    /// <param name="FolderURL"></param>
    /// <param name="FileName"></param>
    /// <returns></returns>
    private static string GetFullFileName(string SiteURL, string ListURL, string FolderURL, string FileName)
    {
      string retVal = "";

      // The library part of the path comes first, then the folder, then the file name.
      retVal = ListURL;

      // Substring(0, 1) throws ArgumentOutOfRangeException on an empty ListURL, so callers must
      // pass a non-empty library path.
      if (retVal.Substring(0, 1) != "/")
      {
        retVal += @"/";
      }

      // A non-empty folder gets a trailing slash so the file name joins cleanly. An empty folder
      // adds nothing.
      if (FolderURL != string.Empty)
      {
        FolderURL += @"/";
      }
      retVal = retVal + FolderURL + FileName;

      // ensure trailing slash...
      if (!SiteURL.EndsWith("/"))
      {
        // Makes sure the site part ends with a slash before the relative path is appended. For
        // example, "S" and "Docs/x.docx" give "S/Docs/x.docx".
        SiteURL += @"/";
      }
      return SiteURL + retVal;
    }

    /// <summary>
    /// gets a document at a given site address, and return it as a byte array
    /// </summary>
    /// <param name="SiteURL"></param>
    /// <param name="ListURL"></param>
    /// <param name="FolderUrl"></param>
    /// <param name="FileName"></param>
    /// <returns></returns>
    private static byte[] GetDocument(string SiteURL, string ListURL, string FolderUrl, string FileName)
    {
      try
      {
        string fileUrl = "";
        fileUrl = GetFullFileName(SiteURL, ListURL, FolderUrl, FileName);

        // Opens its own site and web from SiteURL. Both are disposed when the bytes have been
        // read.
        using (SPSite spSite = new SPSite(SiteURL))
        using (SPWeb spWeb = spSite.OpenWeb())
        {
          SPFile file = spWeb.GetFile(fileUrl);
          // An existing file must not be checked out by anyone; otherwise submission is refused.
          if (file.Exists)
          {
            if (file.CheckOutStatus != SPFile.SPCheckOutStatus.None)
            {
              throw new Exception("The file to be submited is not checked in:" + fileUrl);
            }
          }
          else
          {
            // If the full URL finds nothing, FileName alone is tried as a URL relative to the web.
            // The error still reports the full URL.
            file = spWeb.GetFile(FileName);
            if (!file.Exists)
            {
              throw new Exception("The file to be submited does not exist:" + fileUrl);
            }
          }
          // OpenBinary reads the entire file content into memory.
          return file.OpenBinary();
        }
      }
      catch (Exception ex)
      {
        // The original exception is wrapped in a plain Exception whose message is its full text.
        // The message is kept, but the type is lost.
        throw new Exception(ex.ToString());
      }
    }

    /// <summary>
    /// Finds the file the same way GetDocument does and returns its item's content type name. It
    /// returns "" when the parent folder lists no content types, and also on any error, including a
    /// checked-out file.
    /// </summary>
    private static string GetDocumentDefaultContentType(string SiteURL, string ListURL, string FolderUrl, string FileName)
    {
      try
      {
        string fileUrl = "";
        fileUrl = GetFullFileName(SiteURL, ListURL, FolderUrl, FileName);

        using (var spSite = new SPSite(SiteURL))
        {
          using (SPWeb spWeb = spSite.OpenWeb())
          {
            SPFile file = spWeb.GetFile(fileUrl);
            if (file.Exists)
            {
              if (file.CheckOutStatus != SPFile.SPCheckOutStatus.None)
              {
                throw new Exception("The file to be submited is not checked in:" + fileUrl);
              }
            }
            else
            {
              file = spWeb.GetFile(FileName);
              if (!file.Exists)
              {
                throw new Exception("The file to be submited does not exist:" + fileUrl);
              }
            }

            // Get the content type for the file
            if (file != null && file.ParentFolder != null && (file.ParentFolder.ContentTypeOrder.Count > 0))
            {
              // Reached only when the parent folder's ContentTypeOrder has at least one entry.
              return file.Item.ContentType.Name.ToString();
            }
          }
        }
        return "";
      }
      catch
      {
        // Every exception becomes "", which SubmitOfficialFile then uses as the alias.
        return "";
      }
    }
    /// <summary>
    /// Wraps the caller's holds list in a K2SPList through CreateObject.
    /// </summary>
    public static K2SPList GetHoldsList(SPObject spObject)
    {
      return K2SPList.CreateObject(Hold.GetHoldsList(spObject.SPWeb));
    }

    #endregion Public Methods

    #region Private Methods

    /// <summary>
    /// Gets the MS fields from the given file and returns them in an array
    /// </summary>
    /// <param name="siteUrl"></param>
    /// <param name="fileUrl"></param>
    /// <returns></returns>
    private static List<RecordsRepositoryProperty> GetMSFields(string siteUrl, string fileUrl)
    {
      SPFieldCollection fields;
      K2SPField[] metaFields;
      SPFile spFile;
      int i;
      using (SPSite site = new SPSite(siteUrl))
      {
        using (SPWeb web = site.OpenWeb())
        {
          // Opens its own site and web. The field values are read while they are open and copied
          // out as strings.
          spFile = web.GetFile(fileUrl);
          fields = web.GetFile(fileUrl).Item.Fields;
          // The array is sized to the field count. Both branches below fill slot i and increment
          // it, so every slot is filled in field order.
          metaFields = new K2SPField[fields.Count];
          i = 0;
          // A null value is stored as "", so every entry carries a non-null Value string.
          foreach (SPField f in fields)
          {
            if (spFile.Item[f.Id] != null)
            {
              metaFields[i] = new K2SPField();
              metaFields[i].Title = f.Title;
              metaFields[i].Type = f.Type.ToString();
              metaFields[i].InternalName = f.InternalName;

              metaFields[i].Value = (spFile.Item[f.Id]).ToString();

              i += 1;
            }
            else
            {
              metaFields[i] = new K2SPField();
              metaFields[i].Title = f.Title;
              metaFields[i].InternalName = f.InternalName;
              metaFields[i].Type = f.Type.ToString();
              metaFields[i].Value = "";

              i += 1;
            }
          }
        }
      }

      // Maps each K2SPField to a RecordsRepositoryProperty: InternalName becomes Name, Type stays
      // Type, Value stays Value and Title becomes DisplayName.
      List<RecordsRepositoryProperty> retVal = new List<RecordsRepositoryProperty>();
      for (int q = 0; q < metaFields.Length - 1; q++)
      {
        RecordsRepositoryProperty returnValue = new RecordsRepositoryProperty();
        returnValue.Name = metaFields[q].InternalName;
        returnValue.Type = metaFields[q].Type;
        returnValue.Value = metaFields[q].Value;
        returnValue.DisplayName = metaFields[q].Title;
        retVal.Add(returnValue);
      }
      return retVal;
    }

    /// <summary>
    /// Gets the MS fields from the given file and returns them in an array
    /// </summary>
    /// <param name="web"></param>
    /// <param name="fileUrl"></param>
    /// <returns></returns>
    [Obsolete("Rather use GetMSFields")]
    private static Microsoft.Office.RecordsManagement.RecordsRepository.RecordsRepositoryProperty[] GetFields(SPWeb web, string fileUrl)
    {
      // Reads fields from a web the caller has already opened. The caller owns that web and must
      // keep it open for the call.
      SPFile file = web.GetFile(fileUrl);
      SPFieldCollection fields = web.GetFile(fileUrl).Item.Fields;
      K2SPField[] metaFields = new K2SPField[fields.Count];

      // Get the field values for records 
      int i = 0;
      foreach (SPField f in fields)
      {
        if (file.Item[f.Id] != null)
        {
          metaFields[i] = new K2SPField();
          metaFields[i].Title = f.Title;
          metaFields[i].Type = f.Type.ToString();
          metaFields[i].InternalName = f.InternalName;

          metaFields[i].Value = (file.Item[f.Id]).ToString();

          i = i + 1;
        }
        else
        {
          metaFields[i] = new K2SPField();
          metaFields[i].Title = f.Title;
          metaFields[i].InternalName = f.InternalName;
          metaFields[i].Type = f.Type.ToString();
          metaFields[i].Value = "";

          i = i + 1;
        }
      }

      // The result array has the same length as the field collection.
      Microsoft.Office.RecordsManagement.RecordsRepository.RecordsRepositoryProperty[] returnValue = new Microsoft.Office.RecordsManagement.RecordsRepository.RecordsRepositoryProperty[fields.Count];
      for (int q = 0; q < metaFields.Length - 1; q++)
      {
        returnValue[q].Name = metaFields[q].InternalName;
        returnValue[q].Type = metaFields[q].Type;
        returnValue[q].Value = metaFields[q].Value;
      }
      return returnValue;
    }
    /// <summary>
    /// Opens and disposes its own site and web around the call to the overload that takes a web, so
    /// nothing from them outlives this method.
    /// </summary>
    private static Microsoft.Office.RecordsManagement.RecordsRepository.RecordsRepositoryProperty[] GetFields(string spSite, string fileUrl)
    {
      using (SPSite site = new SPSite(spSite))
      {
        using (SPWeb web = site.OpenWeb())
        {
          return GetFields(web, fileUrl);
        }
      }
    }

    #endregion Private Methods

    /// <summary>
    /// Applies one hold action to each Holds child of every record after the first. Released
    /// deletes matching items from the Holds list, Release releases a hold by id on the hold's own
    /// site, and New creates a hold item from MetaData fields and appends its id to Result.
    /// </summary>
    public static XmlNode RunHoldMethod(SPObject spObject, XmlNode SPOfficialFiles, K2SPHoldType typeHold)
    {
      try
      {
        Shared.WriteInfo("K2SPOfficialFilesFunctions:ActionHold", "Actioning Hold On Record ");

        int i = 0;
        string siteURL = "";
        string listURL = "";
        string fileName = "";

        // loop through the records to act on
        foreach (XmlNode tempNode in SPOfficialFiles.ChildNodes)
        {
          // skip first item
          if (i >= 1)
          {
            siteURL = tempNode.SelectSingleNode("Record").SelectSingleNode("SiteURL").InnerText.ToString();
            listURL = HttpUtility.HtmlDecode(tempNode.SelectSingleNode("Record").SelectSingleNode("Library").InnerText.ToString());
            fileName = HttpUtility.HtmlDecode(tempNode.SelectSingleNode("Record").SelectSingleNode("Name").InnerText.ToString());

            // Only a non-empty site URL is required here. Hold items are found through the
            // caller's web or each hold's own SiteURL.
            if (siteURL != string.Empty)
            {
              // Finds the list titled exactly "Holds" in the caller's web. If several match, the
              // last one wins. If none match, the Guid stays empty and the Lists indexer below
              // throws.
              System.Guid holdsListGuid = new System.Guid();
              foreach (SPList tempList in spObject.SPWeb.Lists)
              {
                if (tempList.Title.Equals("Holds"))
                {
                  holdsListGuid = tempList.ID;
                }
              }

              List<K2SPListItem> holds = new List<K2SPListItem>();
              // Reads the holds list without the pending-release filter.
              holds = GetRecordHolds(spObject, false);

              foreach (XmlNode fields in tempNode.SelectSingleNode("Holds").ChildNodes)
              {
                // Released branch: deletes every item in the caller's Holds list whose field at
                // index 1 matches the Name text.
                if (typeHold == K2SPHoldType.Released)
                {
                  //Remove Hold

                  string tempHoldName = fields.SelectSingleNode("Name").InnerXml;
                  SPListCollection tempLists = spObject.SPWeb.Lists;

                  // Unsafe updates are enabled on the caller's web so the items can be deleted.
                  // The flag is left set afterwards.
                  spObject.SPWeb.AllowUnsafeUpdates = true;

                  // The items are copied into a list first, so deleting an item does not change
                  // the collection being looped over.
                  foreach (SPListItem tempItem in tempLists[holdsListGuid].Items.Cast<SPListItem>().ToList())
                  {
                    if (tempItem[1] != null)
                    {
                      // The match ignores case and surrounding spaces. For example, Name " Legal "
                      // matches an item value "legal". A failed delete is swallowed and the loop
                      // moves on.
                      if (tempItem[1].ToString().ToLower().Trim().Equals(tempHoldName.ToLower().Trim()))
                      {
                        try
                        {
                          //Remove Hold Item
                          tempItem.Delete();
                        }
                        catch { }
                      }
                    }
                  }
                }

                // Release branch: the Name text must parse as an integer id, or int.Parse throws
                // and the batch stops.
                if (typeHold == K2SPHoldType.Release)
                {
                  //Release Hold

                  int tempHoldName = int.Parse(fields.SelectSingleNode("Name").InnerXml);
                  // The hold is released on the site named by the hold's own SiteURL, not on the
                  // caller's web.
                  string tempHoldSiteURL = fields.SelectSingleNode("SiteURL").InnerXml;

                  using SPObject tempObj = new SPObject();
                  // The using declaration disposes tempObj, and with it the opened site and web,
                  // when this if block ends.
                  tempObj.SPSite = new SPSite(tempHoldSiteURL);
                  tempObj.SPWeb = tempObj.SPSite.OpenWeb();

                  // Releases the hold with an empty comment.
                  Hold.ReleaseHold(tempHoldName, tempObj.SPWeb, "");
                }


                // New branch: creates one hold item in the Holds list of the hold's own site.
                if (typeHold == K2SPHoldType.New)
                {
                  //New Record

                  string tempHoldMetaData = fields.SelectSingleNode("MetaData").InnerXml;

                  string tempHoldSiteURL = fields.SelectSingleNode("SiteURL").InnerXml;

                  using SPObject tempObj = new SPObject();
                  tempObj.SPSite = new SPSite(tempHoldSiteURL);
                  tempObj.SPWeb = tempObj.SPSite.OpenWeb();

                  // The list id is searched again on the hold's own site, because list ids differ
                  // between sites.
                  holdsListGuid = new System.Guid();
                  foreach (SPList tempList in tempObj.SPWeb.Lists)
                  {
                    if (tempList.Title.Equals("Holds"))
                    {
                      holdsListGuid = tempList.ID;
                    }
                  }

                  // Empty MetaData text means nothing is created for this hold.
                  if (tempHoldMetaData != string.Empty)
                  {
                    SPList spList = null;
                    SPListCollection tempLists = tempObj.SPWeb.Lists;

                    // Unsafe updates are enabled on the hold site's web before the item is
                    // written.
                    tempObj.SPWeb.AllowUnsafeUpdates = true;

                    try
                    {
                      // Throws if no Holds list was found on that site, and the catch below
                      // reports it.
                      spList = tempLists[holdsListGuid];
                      spList.Items.Add();
                      // One entry is made per MetaData/Fields child, each holding a Title and a
                      // Value.
                      K2SPField[] tempMetaFields = new K2SPField[fields.SelectSingleNode("MetaData/Fields").ChildNodes.Count];

                      // j starts at -1 and is incremented before each use, so after the loop it is
                      // the index of the last field. With no fields it stays -1 and the check
                      // below throws, which the catch reports as a list error.
                      int j = -1;
                      foreach (XmlNode field in fields.SelectSingleNode("MetaData/Fields").ChildNodes)
                      {
                        j++;

                        tempMetaFields[j] = new K2SPField();
                        tempMetaFields[j].Title = field.SelectSingleNode("Title").InnerText.ToString();
                        tempMetaFields[j].Value = field.SelectSingleNode("Value").InnerText.ToString();
                        // The internal name is found through the list field whose title matches
                        // Title. An unknown title throws and is reported by the catch below.
                        tempMetaFields[j].InternalName = spList.Fields[tempMetaFields[j].Title].InternalName;
                      }

                      // Creation only goes ahead when the last field's Title is non-empty.
                      if (tempMetaFields[j].Title != string.Empty)
                      {
                        // CreateListItem returns the new item's id. It is parsed to an int and
                        // appended to Result.
                        int newID = int.Parse(K2SPListItemsFunctions.CreateListItem(tempObj, holdsListGuid, tempMetaFields).ToString());
                        // Appends a comma and the id. For example, an empty Result and id 7 give
                        // ",7", and an existing ",7" with id 9 gives ",7,9".
                        fields.SelectSingleNode("Result").InnerText = fields.SelectSingleNode("Result").InnerText + "," + newID.ToString();
                      }
                    }
                    catch (Exception ex)
                    {
                      // Any failure in this block is reported as the Holds list not being found,
                      // with the list Guid and the full inner exception text.
                      throw new Exception("Error creating hold List: " + holdsListGuid.ToString() + " not found. \n" + ex.ToString());
                    }
                  }
                }
              }
            }
          }
          // Counts every child, so only the first one is skipped.
          i++;
        }
        //results here
        return SPOfficialFiles;
      }
      catch (Exception ex)
      {
        // Logged under the "RunHoldMethod:SendToRepository" tag, then rethrown unchanged.
        Shared.WriteError("RunHoldMethod:SendToRepository", ex.ToString());
        throw;
      }
    }
  }
}
