/*
 * Drives publishing pages in a SharePoint publishing site from names, paths and XML strings:
 * creating them from layouts, filling fields and web parts, check-in, scheduling, approval, copy,
 * move, recycle, document conversion and deployment, plus reading layouts, zones, web parts,
 * reusable content and moderation workflow data. Many methods impersonate the contextual user,
 * resolve the list into the passed SPObject, require content types, append ".ASPX", fetch the
 * SPFile and compose a path for messages with CreateSharePointFileName. Failures are logged and
 * rethrown from their message only. The SPObject carries shared state, so the void
 * GetReusableContentListItem must fill it before UpdateReusableContent writes the item.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Web;
using System.Web.UI.WebControls.WebParts;
using System.Xml;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using Microsoft.SharePoint.Publishing;
using Microsoft.SharePoint.WebPartPages;
using Microsoft.SharePoint.Workflow;
using SourceCode.SharePoint.Common;
using SourceCode.SharePoint.WebServices.K2SPFunctions.Resources;
using SourceCode.SharePoint.WebServices.K2SPObjects;
using WebPart = System.Web.UI.WebControls.WebParts.WebPart;

namespace SourceCode.SharePoint.WebServices.K2SPFunctions
{
  /// <summary>
  /// No fields are declared, so calls share state only through the SPObject argument they receive
  /// and through SharePoint itself.
  /// </summary>
  public static class K2SPPublishingServiceFunctions
  {
    #region [CreatePublishingPage]

    /// <summary>
    /// Creates a publishing page from the named layout in the list's root folder and returns the
    /// new item's UniqueId. It returns Guid.Empty without changing anything when the list does not
    /// allow or enable content types. Name example: "news" becomes "news.ASPX", and with site "S"
    /// and root folder "Pages" the page is added as "S/Pages/news.ASPX".
    /// </summary>
    public static Guid CreatePublishingPage(SPObject spObject, string pageLayoutName, string sharePointSite, string sharePointList, string sharePointFile)
    {
      Logger logger = new Logger();
      K2SPSecurityFunctions k2secure = new K2SPSecurityFunctions();
      // Impersonation starts here and is ended by k2secure.Close() near the end of the method,
      // after the SharePoint work.
      k2secure.ImpersonateContextualUser();

      Guid guid = Guid.Empty;

      // GetList stores the resolved list on spObject, and every later step reads it from there.
      spObject.SPList = K2SPFunctions.Shared.GetList(spObject, sharePointList);
      if (spObject.SPList.AllowContentTypes && spObject.SPList.ContentTypesEnabled)
      {
        try
        {
          // The suffix test compares upper-cased text, so "Home.aspx" is kept as is while "Home"
          // becomes "Home.ASPX".
          if (!sharePointFile.ToUpper().EndsWith(".ASPX"))
            sharePointFile += ".ASPX";

          // The PublishingWeb wrapper gives access to the web's Pages library and its publishing
          // page collection.
          PublishingWeb _publishingWeb = PublishingWeb.GetPublishingWeb(spObject.SPWeb);
          PublishingSite _publishingSite = new PublishingSite(_publishingWeb.Web.Site);

          // First duplicate check: a file with this name already in the list's root folder rejects
          // the request before any layout lookup.
          if (spObject.SPWeb.GetFile(spObject.SPList.RootFolder + "/" + sharePointFile).Exists)
          {
            logger.LogError(SourceTypes.COMMON, K2SPPublishingResources.errorPublishingFileExists.Replace("{0}", sharePointFile));
            throw new WebException(K2SPPublishingResources.errorPublishingFileExists.Replace("{0}", sharePointFile));
          }

          // The Pages library must allow content types, because each layout is tied to a content
          // type that the new page will carry.
          if (!_publishingWeb.PagesList.AllowContentTypes)
          {
            logger.LogError(SourceTypes.COMMON, K2SPPublishingResources.errorContentTypesNotAllowed.Replace("{0}", _publishingWeb.PagesList.Title));
            throw new WebException(K2SPPublishingResources.errorContentTypesNotAllowed.Replace("{0}", _publishingWeb.PagesList.Title));
          }

          // GetPageLayout returns null for an unknown name; the AssociatedContentType access below
          // then throws, and the outer handler rethrows it as a plain Exception.
          PageLayout _pageLayout = K2SPPublishingServiceFunctions.GetPageLayout(spObject, pageLayoutName);

          // The layout's associated content type must be one the Pages library allows.
          if (!_publishingWeb.PagesList.IsContentTypeAllowed(_pageLayout.AssociatedContentType))
          {
            logger.LogError(SourceTypes.COMMON, K2SPPublishingResources.errorContentTypeNotAllowed.Replace("{0}", _pageLayout.AssociatedContentType.Name));
            throw new WebException(K2SPPublishingResources.errorContentTypeNotAllowed.Replace("{0}", _pageLayout.AssociatedContentType.Name));
          }

          PublishingPageCollection _publishingPages = _publishingWeb.GetPublishingPages();

          // PageName serves both as the key for the duplicate check below and as the name given to
          // Add.
          string PageName = K2SPPublishingServiceFunctions.CreateSharePointFileName(sharePointSite, spObject.SPList.RootFolder.Name, sharePointFile);
          // Second duplicate check over the publishing page collection, comparing each page URL
          // with the composed name while ignoring case.
          foreach (PublishingPage _publishingPage in _publishingPages)
          {
            if (_publishingPage.Url.ToUpper() == PageName.ToUpper())
            {
              logger.LogError(SourceTypes.COMMON, K2SPPublishingResources.errorPublishingFileExists.Replace("{0}", PageName));
              throw new WebException(K2SPPublishingResources.errorPublishingFileExists.Replace("{0}", PageName));
            }
          }

          // Add creates the page from the layout; the Update on its list item saves it so the
          // UniqueId read next belongs to a stored item.
          PublishingPage _newPublishingPage = _publishingPages.Add(PageName, _pageLayout);
          _newPublishingPage.ListItem.Update();
          guid = _newPublishingPage.ListItem.UniqueId;
        }
        catch (WebException webEx)
        {
          // A WebException keeps its type but is re-created from its message, so callers see the
          // resource text without the original stack or inner exception.
          throw new WebException(webEx.Message);
        }
        catch (Exception ex)
        {
          // Any other failure, such as a null layout, reaches the caller as a plain Exception with
          // the same message.
          throw new Exception(ex.Message);
        }
        finally
        {
          // The web is closed whether creation succeeded or failed.
          spObject.SPWeb.Close();
        }
      }

      k2secure.Close();
      k2secure = null;

      return guid;
    }
    #endregion

    #region [UpdatePublishingPage]

    /// <summary>
    /// Applies a layout, content type, title and description from XML to an existing page, first
    /// checking it out when it is not checked out. Expected shape: PageLayout under a
    /// PublishingPage element, and Title and Description under ROOT/PublishingPage. Nothing happens
    /// when the list does not allow or enable content types.
    /// </summary>
    public static void UpdatePublishingPage(SPObject spObject, string sharePointSite, string sharePointList, string sharePointFile, string xml)
    {
      Logger logger = new Logger();
      K2SPSecurityFunctions k2secure = new K2SPSecurityFunctions();
      k2secure.ImpersonateContextualUser();

      // Lets the item updates below go through on this web without form-digest validation.
      spObject.SPWeb.AllowUnsafeUpdates = true;
      spObject.SPList = K2SPFunctions.Shared.GetList(spObject, sharePointList);
      if (spObject.SPList.AllowContentTypes && spObject.SPList.ContentTypesEnabled)
      {
        try
        {
          if (!sharePointFile.ToUpper().EndsWith(".ASPX"))
            sharePointFile += ".ASPX";

          // GetFile hands back an SPFile object whether or not the file exists; its Exists flag is
          // what the test below relies on.
          SPFile _publishingPageSPFile = spObject.SPWeb.GetFile(spObject.SPList.RootFolder + "/" + sharePointFile);
          string PageName = K2SPPublishingServiceFunctions.CreateSharePointFileName(sharePointSite, spObject.SPList.RootFolder.Name, sharePointFile);

          if (_publishingPageSPFile != null && _publishingPageSPFile.Exists)
          {
            // The page is checked out only when its status is None, so a second call in a row does
            // not attempt another check-out.
            if (_publishingPageSPFile.CheckOutStatus == SPFile.SPCheckOutStatus.None)
              _publishingPageSPFile.CheckOut();

            XmlDocument _xmldoc = new XmlDocument();
            // With no resolver, external DTDs and entities referenced by the XML are not fetched
            // while parsing.
            _xmldoc.XmlResolver = null;
            _xmldoc.LoadXml(xml);

            //--[PageLayout]
            XmlNode _nodePageLayout = _xmldoc.SelectSingleNode(@"//PublishingPage/PageLayout");

            PublishingWeb _publishingWeb = PublishingWeb.GetPublishingWeb(spObject.SPWeb);
            PublishingSite _publishingSite = new PublishingSite(_publishingWeb.Web.Site);

            if (!_publishingWeb.PagesList.AllowContentTypes)
            {
              logger.LogError(SourceTypes.COMMON, K2SPPublishingResources.errorContentTypesNotAllowed.Replace("{0}", _publishingWeb.PagesList.Title));
              throw new WebException(K2SPPublishingResources.errorContentTypesNotAllowed.Replace("{0}", _publishingWeb.PagesList.Title));
            }

            // A missing PageLayout node leaves _nodePageLayout null and the InnerText access
            // throws; since only WebException is caught below, that exception leaves the method
            // with its own type after the web is closed.
            PageLayout _pageLayout = K2SPPublishingServiceFunctions.GetPageLayout(spObject, _nodePageLayout.InnerText);

            //--[Content Type]
            SPField _spFieldContentType = _publishingPageSPFile.Item.Fields.GetField("ContentTypeId");
            // The content type ID is written through the field's internal name and through the
            // literal name, then saved, so the item carries the layout's content type before the
            // layout field itself is written.
            _publishingPageSPFile.Item[_spFieldContentType.InternalName] = _pageLayout.AssociatedContentType.Id;
            _publishingPageSPFile.Item["ContentTypeId"] = _pageLayout.AssociatedContentType.Id;
            _publishingPageSPFile.Item.Update();

            //--[Page Layout]
            SPFieldUrlValue _spFieldUrlValue = new SPFieldUrlValue(_pageLayout.ServerRelativeUrl);
            // The layout is stored as a URL field value whose URL is the layout's server-relative
            // path and whose description is the layout title.
            _spFieldUrlValue.Description = _pageLayout.Title;
            _spFieldContentType = _publishingPageSPFile.Item.Fields.GetField("PublishingPageLayout");
            _publishingPageSPFile.Item[_spFieldContentType.InternalName] = _spFieldUrlValue;
            _publishingPageSPFile.Item["PublishingPageLayout"] = _spFieldUrlValue;
            // Update saves as the calling user; SystemUpdate saves again without touching the
            // modified-by and modified-time fields.
            _publishingPageSPFile.Item.Update();
            _publishingPageSPFile.Item.SystemUpdate();

            //-- Title & Description
            string _title = _xmldoc.SelectSingleNode(@"//ROOT/PublishingPage/Title").InnerText;
            string _description = _xmldoc.SelectSingleNode(@"//ROOT/PublishingPage/Description").InnerText;

            // Empty text leaves the stored value untouched, so an empty Title keeps the current
            // title; Description is stored in the Comments field.
            if (_title.Length != 0 || _description.Length != 0)
            {
              if (_title.Length != 0)
              {
                _publishingPageSPFile.Item["Title"] = _title;
                _publishingPageSPFile.Item.Update();
              }

              if (_description.Length != 0)
              {
                _publishingPageSPFile.Item["Comments"] = _description;
                _publishingPageSPFile.Item.Update();
              }
            }
          }
          else
          {
            logger.LogError(SourceTypes.COMMON, K2SPPublishingResources.errorPublishingFileNotFound.Replace("{0}", PageName));
            throw new WebException(K2SPPublishingResources.errorPublishingFileNotFound.Replace("{0}", PageName));
          }
        }
        catch (WebException webEx)
        {
          // Only WebException is handled here; any other exception propagates with its original
          // type after the finally closes the web.
          throw new WebException(webEx.Message);
        }
        finally
        {
          spObject.SPWeb.Close();
        }
      }

      k2secure.Close();
      k2secure = null;
    }
    #endregion

    #region [CheckInPublishingPage]

    /// <summary>
    /// Checks in an existing page that is currently checked out, as a minor or major version.
    /// checkInType is matched case-insensitively against MINOR and MAJOR; any other value checks
    /// nothing in and raises no error. With enableModeration the parent list first gets content
    /// approval, minor versions and versioning switched on.
    /// </summary>
    public static void CheckInPublishingPage(SPObject spObject, string sharePointSite, string sharePointList, string sharePointFile, string checkInType, string checkInComment, bool keepCheckOutStatus, bool enableModeration)
    {
      Logger logger = new Logger();
      K2SPSecurityFunctions k2secure = new K2SPSecurityFunctions();
      k2secure.ImpersonateContextualUser();

      spObject.SPList = K2SPFunctions.Shared.GetList(spObject, sharePointList);
      if (spObject.SPList.AllowContentTypes && spObject.SPList.ContentTypesEnabled)
      {
        try
        {
          if (!sharePointFile.ToUpper().EndsWith(".ASPX"))
            sharePointFile += ".ASPX";

          SPFile _publishingPageSPFile = spObject.SPWeb.GetFile(spObject.SPList.RootFolder + "/" + sharePointFile);
          string PageName = K2SPPublishingServiceFunctions.CreateSharePointFileName(sharePointSite, spObject.SPList.RootFolder.Name, sharePointFile);

          // The inner handlers close the web in their finally block; the outer handlers then
          // re-create whatever escaped from its message alone.
          try
          {
            if (_publishingPageSPFile != null && _publishingPageSPFile.Exists)
            {
              // Each of the three list settings is switched on only where it is off, and the list
              // is saved once afterwards; minor check-ins need minor versions enabled on the list.
              if (enableModeration)
              {
                if (!_publishingPageSPFile.Item.ParentList.EnableModeration)
                  _publishingPageSPFile.Item.ParentList.EnableModeration = true;
                
                if (!_publishingPageSPFile.Item.ParentList.EnableMinorVersions)
                  _publishingPageSPFile.Item.ParentList.EnableMinorVersions = true;

                if (!_publishingPageSPFile.Item.ParentList.EnableVersioning)
                  _publishingPageSPFile.Item.ParentList.EnableVersioning = true;

                _publishingPageSPFile.Item.ParentList.Update();
              }

              // A page that is not checked out cannot be checked in, so this is reported as an
              // error naming the page.
              if (_publishingPageSPFile.CheckOutStatus == SPFile.SPCheckOutStatus.None)
              {
                logger.LogError(SourceTypes.COMMON, K2SPPublishingResources.errorPublishingFileNotCheckedOut.Replace("{0}", PageName));
                throw new WebException(K2SPPublishingResources.errorPublishingFileNotCheckedOut.Replace("{0}", PageName));
              }

              // A null checkInType throws on ToUpper, and that exception reaches the caller as a
              // plain Exception after the web is closed.
              if (checkInType.ToUpper() == "MINOR")
              {
                _publishingPageSPFile.CheckIn(checkInComment, SPCheckinType.MinorCheckIn);
                // keepCheckOutStatus checks the page out again right after a minor check-in, so a
                // minor version is stored while the caller keeps the page for further edits; it
                // has no effect for MAJOR.
                if (keepCheckOutStatus)
                  _publishingPageSPFile.CheckOut();
              }
              else if (checkInType.ToUpper() == "MAJOR")
              {
                _publishingPageSPFile.CheckIn(checkInComment, SPCheckinType.MajorCheckIn);
              }
            }
            else
            {
              logger.LogError(SourceTypes.COMMON, K2SPPublishingResources.errorPublishingFileNotFound.Replace("{0}", PageName));
              throw new WebException(K2SPPublishingResources.errorPublishingFileNotFound.Replace("{0}", PageName));
            }
          }
          catch (WebException webEx)
          {
            throw new WebException(webEx.Message);
          }
          finally
          {
            spObject.SPWeb.Close();
          }
        }
        catch (WebException webEx)
        {
          throw new WebException(webEx.Message);
        }
        catch (Exception ex)
        {
          throw new Exception(ex.Message);
        }
      }

      k2secure.Close();
      k2secure = null;
    }
    #endregion

    #region [SchedulePublishingPage]

    /// <summary>
    /// Sets a page's publishing start and end dates and schedules it, checking it out first when it
    /// is not checked out. The literal "UNDEF" for either bound selects a fixed early start or a
    /// fixed distant end instead of parsing text.
    /// </summary>
    public static void SchedulePublishingPage(SPObject spObject, string sharePointSite, string sharePointList, string sharePointFile, string scheduleFrom, string scheduleTo)
    {
      Logger logger = new Logger();
      K2SPSecurityFunctions k2secure = new K2SPSecurityFunctions();
      k2secure.ImpersonateContextualUser();

      PublishingPage _publishingPage = null;

      spObject.SPList = K2SPFunctions.Shared.GetList(spObject, sharePointList);
      if (spObject.SPList.AllowContentTypes && spObject.SPList.ContentTypesEnabled)
      {
        try
        {
          if (!sharePointFile.ToUpper().EndsWith(".ASPX"))
            sharePointFile += ".ASPX";

          SPFile _publishingPageSPFile = spObject.SPWeb.GetFile(spObject.SPList.RootFolder + "/" + sharePointFile);
          string PageName = K2SPPublishingServiceFunctions.CreateSharePointFileName(sharePointSite, spObject.SPList.RootFolder.Name, sharePointFile);

          try
          {
            if (_publishingPageSPFile != null && _publishingPageSPFile.Exists)
            {
              _publishingPage = PublishingPage.GetPublishingPage(_publishingPageSPFile.Item);

              // Check-out goes through the PublishingPage wrapper; a page that is already checked
              // out is used as it is.
              if (_publishingPageSPFile.CheckOutStatus == SPFile.SPCheckOutStatus.None)
                _publishingPage.CheckOut();

              // Any value other than "UNDEF" goes through DateTime.Parse with the current culture,
              // so day and month order follow the server's settings; unparsable text throws
              // FormatException, which the outer handler turns into a plain Exception.
              if (scheduleFrom == "UNDEF")
                _publishingPage.StartDate = new DateTime(1900, 1, 1, 0, 0, 0, 1);
              else
                _publishingPage.StartDate = DateTime.Parse(scheduleFrom);

              if (scheduleTo == "UNDEF")
                _publishingPage.EndDate = new DateTime(2050, 1, 1, 0, 0, 0, 1);
              else
                _publishingPage.EndDate = DateTime.Parse(scheduleTo);

              // Update saves the two dates on the page before Schedule is called with a fixed
              // comment string.
              _publishingPage.Update();

              _publishingPage.Schedule("K2 Publishing Page Scheduling");
            }
            else
            {
              logger.LogError(SourceTypes.COMMON, K2SPPublishingResources.errorPublishingFileNotFound.Replace("{0}", PageName));
              throw new WebException(K2SPPublishingResources.errorPublishingFileNotFound.Replace("{0}", PageName));
            }
          }
          catch (XmlException xmlEx)
          {
            // This handler passes the inner exception along, unlike the WebException handlers,
            // which keep only the message.
            throw new XmlException(xmlEx.Message, xmlEx.InnerException);
          }
          catch (WebException webEx)
          {
            throw new WebException(webEx.Message);
          }
          finally
          {
            // The web is closed and both local references dropped whether scheduling succeeded or
            // failed.
            spObject.SPWeb.Close();
            _publishingPageSPFile = null;
            _publishingPage = null;
          }
        }
        catch (WebException webEx)
        {
          throw new WebException(webEx.Message);
        }
        catch (Exception ex)
        {
          throw new Exception(ex.Message);
        }
      }

      k2secure.Close();
      k2secure = null;
    }
    #endregion

    #region [FinalizePublishingPage]

    /// <summary>
    /// Approves or rejects a page that is not checked out. moderation is matched case-insensitively
    /// against APPROVE and REJECT, each with a fixed comment; any other value leaves the page
    /// unchanged. A page that is checked out is refused with a message naming the login of the user
    /// who holds it.
    /// </summary>
    public static void FinalizePublishingPage(SPObject spObject, string sharePointSite, string sharePointList, string sharePointFile, string moderation)
    {
      Logger logger = new Logger();
      K2SPSecurityFunctions k2secure = new K2SPSecurityFunctions();
      k2secure.ImpersonateContextualUser();

      spObject.SPList = K2SPFunctions.Shared.GetList(spObject, sharePointList);
      if (spObject.SPList.AllowContentTypes && spObject.SPList.ContentTypesEnabled)
      {
        try
        {
          if (!sharePointFile.ToUpper().EndsWith(".ASPX"))
            sharePointFile += ".ASPX";

          SPFile _publishingPageSPFile = spObject.SPWeb.GetFile(spObject.SPList.RootFolder + "/" + sharePointFile);
          string PageName = K2SPPublishingServiceFunctions.CreateSharePointFileName(sharePointSite, spObject.SPList.RootFolder.Name, sharePointFile);

          try
          {
            if (_publishingPageSPFile != null && _publishingPageSPFile.Exists)
            {
              if (_publishingPageSPFile.CheckOutStatus == SPFile.SPCheckOutStatus.None)
              {
                if (_publishingPageSPFile.Exists)
                {
                  // A null moderation value throws on ToUpper and reaches the caller as a plain
                  // Exception through the outer handler.
                  if (moderation.ToUpper() == "APPROVE")
                    _publishingPageSPFile.Approve("K2 Publishing Page Approval");
                  else if (moderation.ToUpper() == "REJECT")
                    _publishingPageSPFile.Deny("K2 Publishing Page Rejection");
                }
              }
              else
              {
                logger.LogError(SourceTypes.COMMON, K2SPPublishingResources.errorPublishingFileCheckedOut.Replace("{0}", _publishingPageSPFile.CheckedOutBy.LoginName));
                throw new WebException(K2SPPublishingResources.errorPublishingFileCheckedOut.Replace("{0}", _publishingPageSPFile.CheckedOutBy.LoginName));
              }
            }
            else
            {
              logger.LogError(SourceTypes.COMMON, K2SPPublishingResources.errorPublishingFileNotFound.Replace("{0}", PageName));
              throw new WebException(K2SPPublishingResources.errorPublishingFileNotFound.Replace("{0}", PageName));
            }
          }
          catch (WebException webEx)
          {
            throw new WebException(webEx.Message);
          }
          finally
          {
            spObject.SPWeb.Close();
            _publishingPageSPFile = null;
          }
        }
        catch (WebException webEx)
        {
          throw new WebException(webEx.Message);
        }
        catch (Exception ex)
        {
          throw new Exception(ex.Message);
        }
      }

      k2secure.Close();
      k2secure = null;
    }
    #endregion

    #region [CopyPublishingPage]

    /// <summary>
    /// Copies a page's file bytes into the root folder of a list in another site collection,
    /// overwriting a same-named file there. Both file names get ".ASPX" when missing. The source
    /// must exist and not be checked out, the destination list must allow and enable content types,
    /// and the source page's content type must be allowed in the destination list.
    /// </summary>
    public static void CopyPublishingPage(SPObject spObject, string sharePointSite, string sharePointList, string sharePointFile, string destinationSharePointSite, string destinationSharePointList, string destinationSharePointFile)
    {
      Logger logger = new Logger();
      K2SPSecurityFunctions k2secure = new K2SPSecurityFunctions();
      k2secure.ImpersonateContextualUser();

      spObject.SPList = K2SPFunctions.Shared.GetList(spObject, sharePointList);

      try
      {
        if (!sharePointFile.ToUpper().EndsWith(".ASPX"))
          sharePointFile += ".ASPX";

        SPFile _publishingPageSPFile = spObject.SPWeb.GetFile(spObject.SPList.RootFolder + "/" + sharePointFile);

        // The destination site and web are opened into a separate SPObject, and the using
        // statement disposes that object when the block is left, normally or by an exception.
        using (SPObject _destinationSPObject = new SPObject())
        {
          _destinationSPObject.SPSite = new SPSite(destinationSharePointSite);
          _destinationSPObject.SPWeb = _destinationSPObject.SPSite.OpenWeb();

          _destinationSPObject.SPList = K2SPFunctions.Shared.GetList(_destinationSPObject, destinationSharePointList);
          if (_destinationSPObject.SPList.AllowContentTypes && _destinationSPObject.SPList.ContentTypesEnabled)
          {
            if (!destinationSharePointFile.ToUpper().EndsWith(".ASPX"))
              destinationSharePointFile += ".ASPX";

            try
            {
              if (_publishingPageSPFile != null && _publishingPageSPFile.Exists)
              {
                if (_publishingPageSPFile.CheckOutStatus == SPFile.SPCheckOutStatus.None)
                {
                  // OpenBinary reads the whole source file into memory; this buffer is what gets
                  // written to the destination after the content-type check.
                  byte[] bytes = _publishingPageSPFile.OpenBinary();

                  try
                  {
                    // GetPublishingPage wraps the source item to read its content type; failures
                    // in this block are logged and raised with the errorModerationNotSupported
                    // message.
                    PublishingPage _publishingPage = PublishingPage.GetPublishingPage(_publishingPageSPFile.Item);
                    if (!_destinationSPObject.SPList.IsContentTypeAllowed(_publishingPage.ContentType))
                    {
                      logger.LogError(SourceTypes.COMMON, K2SPPublishingResources.errorContentTypeNotAllowed.Replace("{0}", _publishingPage.ContentType.Name));
                      throw new WebException(K2SPPublishingResources.errorContentTypeNotAllowed.Replace("{0}", _publishingPage.ContentType.Name));
                    }
                  }
                  catch
                  {
                    logger.LogError(SourceTypes.COMMON, K2SPPublishingResources.errorModerationNotSupported);
                    throw new WebException(K2SPPublishingResources.errorModerationNotSupported);
                  }

                  // The third argument true overwrites any destination file of the same name.
                  _destinationSPObject.SPList.RootFolder.Files.Add(destinationSharePointFile, bytes, true);
                }
                else
                {
                  logger.LogError(SourceTypes.COMMON, K2SPPublishingResources.errorPublishingFileCheckedOut.Replace("{0}", _publishingPageSPFile.CheckedOutBy.LoginName));
                  throw new WebException(K2SPPublishingResources.errorPublishingFileCheckedOut.Replace("{0}", _publishingPageSPFile.CheckedOutBy.LoginName));
                }
              }
              else
              {
                logger.LogError(SourceTypes.COMMON, K2SPPublishingResources.errorPublishingFileNotFound.Replace("{0}", sharePointFile));
                throw new WebException(K2SPPublishingResources.errorPublishingFileNotFound.Replace("{0}", sharePointFile));
              }
            }
            catch (Exception ex)
            {
              throw new Exception(ex.Message);
            }
            finally
            {
              // Both the source web and the destination web are closed once the copy attempt ends.
              spObject.SPWeb.Close();
              _destinationSPObject.SPWeb.Close();
            }
          }
          else
          {
            logger.LogError(SourceTypes.COMMON, K2SPPublishingResources.errorContentTypesNotAllowed.Replace("{0}", _destinationSPObject.SPList.Title));
            throw new WebException(K2SPPublishingResources.errorContentTypesNotAllowed.Replace("{0}", _destinationSPObject.SPList.Title));
          }
        }
      }
      catch (WebException webEx)
      {
        throw new WebException(webEx.Message);
      }
      catch (Exception ex)
      {
        throw new Exception(ex.Message);
      }

      k2secure.Close();
      k2secure = null;
    }
    #endregion

    #region [MovePublishingPage]

    /// <summary>
    /// Moves a page by copying its bytes into the root folder of a list in another site collection,
    /// overwriting a same-named file, then deleting the source. The preconditions match
    /// CopyPublishingPage: an existing, not checked-out source, a destination list with content
    /// types, and a source content type the destination allows.
    /// </summary>
    public static void MovePublishingPage(SPObject spObject, string sharePointSite, string sharePointList, string sharePointFile, string destinationSharePointSite, string destinationSharePointList, string destinationSharePointFile)
    {
      Logger logger = new Logger();
      K2SPSecurityFunctions k2secure = new K2SPSecurityFunctions();
      k2secure.ImpersonateContextualUser();

      spObject.SPList = K2SPFunctions.Shared.GetList(spObject, sharePointList);

      try
      {
        if (!sharePointFile.ToUpper().EndsWith(".ASPX"))
          sharePointFile += ".ASPX";

        SPFile _sourcePublishingPageSPFile = spObject.SPWeb.GetFile(spObject.SPList.RootFolder + "/" + sharePointFile);

        using (SPObject _destinationSPObject = new SPObject())
        {
          _destinationSPObject.SPSite = new SPSite(destinationSharePointSite);
          _destinationSPObject.SPWeb = _destinationSPObject.SPSite.OpenWeb();

          _destinationSPObject.SPList = K2SPFunctions.Shared.GetList(_destinationSPObject, destinationSharePointList);
          if (_destinationSPObject.SPList.AllowContentTypes && _destinationSPObject.SPList.ContentTypesEnabled)
          {
            if (!destinationSharePointFile.ToUpper().EndsWith(".ASPX"))
              destinationSharePointFile += ".ASPX";

            try
            {
              if (_sourcePublishingPageSPFile != null && _sourcePublishingPageSPFile.Exists)
              {
                if (_sourcePublishingPageSPFile.CheckOutStatus == SPFile.SPCheckOutStatus.None)
                {
                  byte[] bytes = _sourcePublishingPageSPFile.OpenBinary();

                  try
                  {
                    PublishingPage _publishingPage = PublishingPage.GetPublishingPage(_sourcePublishingPageSPFile.Item);
                    if (!_destinationSPObject.SPList.IsContentTypeAllowed(_publishingPage.ContentType))
                    {
                      logger.LogError(SourceTypes.COMMON, K2SPPublishingResources.errorContentTypeNotAllowed.Replace("{0}", _publishingPage.ContentType.Name));
                      throw new WebException(K2SPPublishingResources.errorContentTypeNotAllowed.Replace("{0}", _publishingPage.ContentType.Name));
                    }
                  }
                  catch
                  {
                    logger.LogError(SourceTypes.COMMON, K2SPPublishingResources.errorModerationNotSupported);
                    throw new WebException(K2SPPublishingResources.errorModerationNotSupported);
                  }

                  SPFile _destinationPublishingPageSPFile = _destinationSPObject.SPList.RootFolder.Files.Add(destinationSharePointFile, bytes, true);
                  // The source is deleted only after the destination file reports Exists, so a
                  // failed add leaves the original page in place.
                  if (_destinationPublishingPageSPFile.Exists)
                    _sourcePublishingPageSPFile.Delete();
                }
                else
                {
                  logger.LogError(SourceTypes.COMMON, K2SPPublishingResources.errorPublishingFileCheckedOut.Replace("{0}", _sourcePublishingPageSPFile.CheckedOutBy.LoginName));
                  throw new WebException(K2SPPublishingResources.errorPublishingFileCheckedOut.Replace("{0}", _sourcePublishingPageSPFile.CheckedOutBy.LoginName));
                }
              }
              else
              {
                logger.LogError(SourceTypes.COMMON, K2SPPublishingResources.errorPublishingFileNotFound.Replace("{0}", sharePointFile));
                throw new WebException(K2SPPublishingResources.errorPublishingFileNotFound.Replace("{0}", sharePointFile));
              }
            }
            catch (Exception ex)
            {
              throw new Exception(ex.Message);
            }
            finally
            {
              // Both webs are closed whether the move completed or not.
              spObject.SPWeb.Close();
              _destinationSPObject.SPWeb.Close();
            }
          }
          else
          {
            logger.LogError(SourceTypes.COMMON, K2SPPublishingResources.errorContentTypesNotAllowed.Replace("{0}", _destinationSPObject.SPList.Title));
            throw new WebException(K2SPPublishingResources.errorContentTypesNotAllowed.Replace("{0}", _destinationSPObject.SPList.Title));
          }
        }
      }
      catch (WebException webEx)
      {
        throw new WebException(webEx.Message);
      }
      catch (Exception ex)
      {
        throw new Exception(ex.Message);
      }

      k2secure.Close();
      k2secure = null;
    }
    #endregion

    #region [RemovePublishingPage]

    /// <summary>
    /// Sends an existing, not checked-out page to the recycle bin, from which it can be restored,
    /// instead of deleting it permanently. A missing page, or one that is checked out, is logged
    /// and refused. Nothing happens when the list does not allow or enable content types.
    /// </summary>
    public static void RemovePublishingPage(SPObject spObject, string sharePointSite, string sharePointList, string sharePointFile)
    {
      Logger logger = new Logger();
      K2SPSecurityFunctions k2secure = new K2SPSecurityFunctions();
      k2secure.ImpersonateContextualUser();

      spObject.SPList = K2SPFunctions.Shared.GetList(spObject, sharePointList);
      if (spObject.SPList.AllowContentTypes && spObject.SPList.ContentTypesEnabled)
      {
        try
        {
          if (!sharePointFile.ToUpper().EndsWith(".ASPX"))
            sharePointFile += ".ASPX";

          SPFile _publishingPageSPFile = spObject.SPWeb.GetFile(spObject.SPList.RootFolder + "/" + sharePointFile);
          string PageName = K2SPPublishingServiceFunctions.CreateSharePointFileName(sharePointSite, spObject.SPList.RootFolder.Name, sharePointFile);

          if (_publishingPageSPFile != null && _publishingPageSPFile.Exists)
          {
            if (_publishingPageSPFile.CheckOutStatus == SPFile.SPCheckOutStatus.None)
            {
              _publishingPageSPFile.Recycle();
            }
            else
            {
              logger.LogError(SourceTypes.COMMON, K2SPPublishingResources.errorPublishingFileCheckedOut.Replace("{0}", _publishingPageSPFile.CheckedOutBy.LoginName));
              throw new WebException(K2SPPublishingResources.errorPublishingFileCheckedOut.Replace("{0}", _publishingPageSPFile.CheckedOutBy.LoginName));
            }
          }
          else
          {
            logger.LogError(SourceTypes.COMMON, K2SPPublishingResources.errorPublishingFileNotFound.Replace("{0}", PageName));
            throw new WebException(K2SPPublishingResources.errorPublishingFileNotFound.Replace("{0}", PageName));
          }
        }
        catch (Exception ex)
        {
          // Every failure here, WebException included, reaches the caller as a plain Exception
          // carrying the same message.
          throw new Exception(ex.Message);
        }
        finally
        {
          spObject.SPWeb.Close();
        }
      }

      k2secure.Close();
      k2secure = null;
    }
    #endregion

    #region [CreatePublishingPageContent]

    /// <summary>
    /// Fills an existing page from one XML document: standard fields through UpdatePublishingPage,
    /// then custom fields, then web parts added into named zones, then properties of web parts
    /// already on the page. A failing field, a failing web part import or a failing property
    /// assignment stops the method with a plain Exception carrying its message. The page is checked
    /// out when it is not checked out and is left checked out, ready for CheckInPublishingPage.
    /// </summary>
    public static void CreatePublishingPageContent(SPObject spObject, string sharePointSite, string sharePointList, string sharePointFile, string publishingPageFieldCollection)
    {
      Logger logger = new Logger();
      K2SPSecurityFunctions k2secure = new K2SPSecurityFunctions();
      k2secure.ImpersonateContextualUser();

      spObject.SPWeb.AllowUnsafeUpdates = true;
      spObject.SPList = K2SPFunctions.Shared.GetList(spObject, sharePointList);

      if (!sharePointFile.ToUpper().EndsWith(".ASPX"))
        sharePointFile += ".ASPX";

      SPFile _publishingPageSPFile = spObject.SPWeb.GetFile(spObject.SPList.RootFolder + "/" + sharePointFile);
      string PageName = K2SPPublishingServiceFunctions.CreateSharePointFileName(sharePointSite, spObject.SPList.RootFolder.Name, sharePointFile);

      // The web part manager works on the page file in shared scope, so its changes apply to the
      // page for all visitors rather than to one user's personal view.
      SPLimitedWebPartManager _wpManager = _publishingPageSPFile.GetLimitedWebPartManager(PersonalizationScope.Shared);

      #region [Update Standard Fields]
      // Standard fields are applied first with the same XML, putting the layout and content type
      // in place before field values belonging to that content type are written.
      K2SPPublishingServiceFunctions.UpdatePublishingPage(spObject, sharePointSite, sharePointList, sharePointFile, publishingPageFieldCollection);
      #endregion

      try
      {
        if (_publishingPageSPFile != null && _publishingPageSPFile.Exists)
        {
          if (_publishingPageSPFile.CheckOutStatus == SPFile.SPCheckOutStatus.None)
            _publishingPageSPFile.CheckOut();

          XmlDocument _xmldoc = new XmlDocument();
          _xmldoc.XmlResolver = null;
          _xmldoc.LoadXml(publishingPageFieldCollection);

          // _value1 and _value2 are reused across all fields: _value1 holds the value or object
          // for the current field and _value2 the current property's value.
          object _value1 = null;
          object _value2 = null;

          //--[PublishingPageFields]
          XmlNodeList _nodelist = _xmldoc.SelectNodes(@"//PublishingPage/PublishingPageFields/PublishingPageField");
          // Each PublishingPageField carries Name, IsValueType, Value and optionally
          // ReuseInSharePoint with a SharePointReusableContent child; a field whose IsValueType is
          // missing or empty is skipped.
          for (int j = 0; j < _nodelist.Count; j++)
          {
            try
            {
              SPField _field = null;

              XmlNode node = _nodelist[j];

              XmlNode _nodeName = node.SelectSingleNode("Name");
              XmlNode _nodeDataType = node.SelectSingleNode("IsValueType");
              XmlNode _nodeValue = node.SelectSingleNode("Value");
              XmlNode _nodeReuseInSharePoint = node.SelectSingleNode("ReuseInSharePoint");

              if (_nodeDataType != null && _nodeDataType.InnerText.Length != 0)
              {
                #region [ValueType]
                // bool.Parse accepts "True" or "False" in any letter case, with surrounding
                // whitespace; any other text throws and stops the method.
                if (bool.Parse(_nodeDataType.InnerText))
                {
                  if (_nodeValue != null && _nodeValue.InnerText.Length != 0 && _nodeName != null && _nodeName.InnerText.Length != 0)
                  {
                    _field = _publishingPageSPFile.Item.Fields.GetField(_nodeName.InnerText);
                    // A CDATA section's Data is the text it was built from, so _value1 is the
                    // Value node's text unchanged.
                    _value1 = _xmldoc.CreateCDataSection(_nodeValue.InnerText).Data;
                    // Convert.ChangeType turns the text into the field's value type using the
                    // current culture, for example "3.5" into the double 3.5 for a number field.
                    _publishingPageSPFile.Item[_field.InternalName] = Convert.ChangeType(_value1, _field.FieldValueType);
                    _publishingPageSPFile.Item.Update();
                  }

                  #region [SharePoint Reusable Content]
                  // Reusable content can replace the value just written: the referenced reusable
                  // item is loaded from its own site and list, and its content type decides
                  // between the text and the HTML handling.
                  if (_nodeReuseInSharePoint != null && bool.Parse(_nodeReuseInSharePoint.InnerText))
                  {
                    XmlNode _nodeSharePointReusableContent = node.SelectSingleNode("SharePointReusableContent");

                    // This overload opens its own site from the SharePointSite text and finds the
                    // item by the ItemID inside the fragment's XML, which is why OuterXml is
                    // passed along.
                    SPListItem _spListItem = GetReusableContentListItem(
                        _nodeSharePointReusableContent.SelectSingleNode("SharePointSite").InnerText
                      , _nodeSharePointReusableContent.SelectSingleNode("SharePointList").InnerText
                      , _nodeSharePointReusableContent.SelectSingleNode("SharePointFolder").InnerText
                      , _nodeSharePointReusableContent.SelectSingleNode("SharePointContentType").InnerText
                      , _nodeSharePointReusableContent.OuterXml
                      );

                    var _kSPContentTypeId = _spListItem.ContentType.Id;

                    _field = _publishingPageSPFile.Item.Fields.GetField(_nodeName.InnerText);
                    // IsParentOf is true for ReusableText itself and for any content type derived
                    // from it.
                    if (ContentTypeId.ReusableText.IsParentOf(_kSPContentTypeId))
                    {
                      // With AutoUpdate the field receives fragment markup pointing at the
                      // reusable item's URL; without it the item's formatted ReusableText value is
                      // copied into the field.
                      if (bool.Parse(_nodeSharePointReusableContent.SelectSingleNode("AutoUpdate").InnerText))
                      {
                        _publishingPageSPFile.Item[_field.InternalName] = @"<div id='__publishingReusableFragmentIdSection'><a href='/" + _spListItem.Url + @"'>a</a></div><span id='__publishingReusableFragment'></span>";
                        _publishingPageSPFile.Item.Update();
                      }
                      else
                      {
                        _publishingPageSPFile.Item[_field.InternalName] = _spListItem.GetFormattedValue(_spListItem.Fields.GetField(@"ReusableText").InternalName);
                        _publishingPageSPFile.Item.Update();
                      }
                    }

                    // Same two-way handling for content types under ReusableHtml, copying the
                    // formatted ReusableHtml value when AutoUpdate is false.
                    if (ContentTypeId.ReusableHtml.IsParentOf(_kSPContentTypeId))
                    {
                      if (bool.Parse(_nodeSharePointReusableContent.SelectSingleNode("AutoUpdate").InnerText))
                      {
                        _publishingPageSPFile.Item[_field.InternalName] = @"<div id='__publishingReusableFragmentIdSection'><a href='/" + _spListItem.Url + @"'>a</a></div><span id='__publishingReusableFragment'></span>";
                        _publishingPageSPFile.Item.Update();
                      }
                      else
                      {
                        _publishingPageSPFile.Item[_field.InternalName] = _spListItem.GetFormattedValue(_spListItem.Fields.GetField(@"ReusableHtml").InternalName);
                        _publishingPageSPFile.Item.Update();
                      }
                    }
                  }
                  #endregion
                }
                #endregion

                #region [Not ValueType]
                else if (!bool.Parse(_nodeDataType.InnerText))
                {
                  // _hasProperties makes the field lookup and instance creation happen once per
                  // field, on its first usable property, and decides whether the field is written
                  // at the end.
                  bool _hasProperties = false;

                  //--[PublishingPageFieldProperty]
                  XmlNodeList _PublishingPageFieldProperty = node.SelectNodes(@"PublishingPageFieldProperty");
                  for (int k = 0; k < _PublishingPageFieldProperty.Count; k++)
                  {
                    XmlNode _propnode = _PublishingPageFieldProperty[k];

                    XmlNode _propnodeName = _propnode.SelectSingleNode("Name");
                    XmlNode _propnodeValue = _propnode.SelectSingleNode("Value");

                    if (_propnodeName != null && _propnodeName.InnerText.Length != 0 && _propnodeValue != null && _propnodeValue.InnerText.Length != 0)
                    {
                      if (!_hasProperties)
                      {
                        _field = _publishingPageSPFile.Item.Fields.GetField(_nodeName.InnerText);
                        // Activator.CreateInstance needs a public parameterless constructor on the
                        // field's value type, as SPFieldUrlValue has.
                        _value1 = Activator.CreateInstance(_field.FieldValueType);
                      }

                      _value2 = _xmldoc.CreateCDataSection(_propnodeValue.InnerText).Data;

                      // For ImageUrl, PublishingContactPicture and Url properties, a value that
                      // does not start with HTTP in any letter case is treated as relative and
                      // prefixed with the site collection URL, joined by exactly one slash.
                      if (_propnodeName.InnerText.ToUpper() == "IMAGEURL" || _propnodeName.InnerText.ToUpper() == "PUBLISHINGCONTACTPICTURE" || _propnodeName.InnerText.ToUpper() == "URL")
                      {
                        if (!_value2.ToString().ToUpper().StartsWith("HTTP"))
                        {
                          // Worked cases with site URL S: "img/a.png" gives S + "/img/a.png"; when
                          // S ends with "/", "/img/a.png" loses its leading slash and gives S +
                          // "img/a.png".
                          if (!spObject.SPSite.Url.EndsWith("/") && !_value2.ToString().StartsWith("/"))
                            _value2 = spObject.SPSite.Url + @"/" + _value2;
                          else if (spObject.SPSite.Url.EndsWith("/") && !_value2.ToString().StartsWith("/"))
                            _value2 = spObject.SPSite.Url + _value2;
                          else if (!spObject.SPSite.Url.EndsWith("/") && _value2.ToString().StartsWith("/"))
                            _value2 = spObject.SPSite.Url + _value2;
                          else
                            _value2 = spObject.SPSite.Url + (_value2.ToString()).Remove(0, 1);
                        }
                      }

                      // GetProperty matches names case-sensitively, so the Name node must match
                      // the property exactly; an unknown name yields null and SetValue then
                      // throws.
                      PropertyInfo _propertyInfo = _field.FieldValueType.GetProperty(_propnodeName.InnerText);
                      // The text is converted to the property's own type, for example a Boolean
                      // property from "true".
                      _propertyInfo.SetValue(_value1, Convert.ChangeType(_value2, _propertyInfo.PropertyType), null);
                      _hasProperties = true;
                    }
                  }

                  if (_hasProperties)
                  {
                    // The filled object is written once after all its properties are set; a field
                    // with no usable property keeps its current value.
                    _publishingPageSPFile.Item[_field.InternalName] = Convert.ChangeType(_value1, _field.FieldValueType);
                    _publishingPageSPFile.Item.Update();
                  }
                }
                #endregion
              }
            }
            catch (Exception ex)
            {
              throw new Exception(ex.Message);
            }
          }

          //--[PublishingPageWebPartZone]
          XmlNodeList _nodelist1 = _xmldoc.SelectNodes(@"//PublishingPage/PublishingPageWebPartZones/PublishingPageWebPartZone");
          // Each zone node lists PublishingPageWebPart entries with Url, ZoneIndex and a property
          // collection; the zone ID comes from the zone node's Zone child.
          for (int j = 0; j < _nodelist1.Count; j++)
          {
            XmlNode _node1 = _nodelist1[j];
            XmlNodeList _PublishingPageWebPart = _node1.SelectNodes(@"PublishingPageWebPart");

            for (int k = 0; k < _PublishingPageWebPart.Count; k++)
            {
              XmlNode _PublishingPageWebPartnode = _PublishingPageWebPart[k];
              try
              {
                WebPart _webPart = null;

                // The web part definition is read as a file from the site collection's root web at
                // the Url given, and its item is stored on spObject.
                SPFile _webPartSPFile = spObject.SPWeb.Site.RootWeb.GetFile(_PublishingPageWebPartnode.SelectSingleNode("Url").InnerText);
                spObject.SPListItem = _webPartSPFile.Item;
                XmlReader _xmlReader = System.Xml.XmlReader.Create(spObject.SPListItem.File.OpenBinaryStream());

                string _xmlErrorMessage = string.Empty;
                // ImportWebPart builds a new web part instance from the definition; its title is
                // what identifies an existing copy in the loop below.
                _webPart = _wpManager.ImportWebPart(_xmlReader, out _xmlErrorMessage);

                //--[Zone Import]
                bool _alreadyExists = false;
                // A SharePoint WebPartPages part already in the same zone with the same title is
                // reused instead of the imported one, so running the method again does not add a
                // second copy; parts of other types are not compared.
                foreach (WebPart _storedWebPart in _wpManager.WebParts)
                {
                  if (_storedWebPart is Microsoft.SharePoint.WebPartPages.WebPart && (_storedWebPart as Microsoft.SharePoint.WebPartPages.WebPart).ZoneID != null && (_storedWebPart as Microsoft.SharePoint.WebPartPages.WebPart).ZoneID == _node1.SelectSingleNode(@"Zone").InnerText && _storedWebPart.Title == _webPart.Title)
                  {
                    _webPart = _storedWebPart;
                    _alreadyExists = true;
                    break;
                  }
                }

                if (!_alreadyExists)
                {
                  // ZoneIndex must parse as an integer; the new part is saved and closed, then
                  // reopened below for the property updates.
                  _wpManager.AddWebPart(_webPart, _node1.SelectSingleNode(@"Zone").InnerText, int.Parse(_PublishingPageWebPartnode.SelectSingleNode(@"ZoneIndex").InnerText));
                  _wpManager.SaveChanges(_webPart);
                  _wpManager.CloseWebPart(_webPart);
                }

                _wpManager.OpenWebPart(_webPart);

                try
                {
                  // Errors while applying the style sheet skin are ignored, and the property
                  // updates continue either way.
                  _webPart.ApplyStyleSheetSkin(_webPart.Page);
                }
                catch { }

                //--[PublishingPageWebPartPropertyCollection]
                XmlNodeList _X2nodelist = _PublishingPageWebPartnode.SelectNodes("PublishingPageWebPartPropertyCollection/PublishingPageWebPartProperty");
                // A property is set only when its K2Field text is non-empty; the text is converted
                // to the property's type and assigned by reflection on the part's runtime type.
                for (int m = 0; m < _X2nodelist.Count; m++)
                {
                  XmlNode _x2node = _X2nodelist[m];
                  if (_x2node.SelectSingleNode("K2Field").InnerText.Length != 0)
                  {
                    PropertyInfo _propinfo = _webPart.GetType().GetProperty(_x2node.SelectSingleNode("Name").InnerText);
                    _propinfo.SetValue(_webPart, Convert.ChangeType((object)_x2node.SelectSingleNode(@"K2Field").InnerText, _propinfo.PropertyType), null);
                  }
                }

                try
                {
                  // Errors from saving and closing are ignored, so a change that fails to persist
                  // does not stop the remaining parts.
                  _wpManager.SaveChanges(_webPart);
                  _wpManager.CloseWebPart(_webPart);
                }
                catch { }
              }
              catch (Exception ex)
              {
                throw new Exception(ex.Message);
              }
            }
          }

          //--[PublishingPageWebParts]
          XmlNodeList _X2nodelist1 = _xmldoc.SelectNodes(@"//PublishingPage/PublishingPageWebParts/PublishingPageWebPart");
          // Second pass over PublishingPageWebParts updates parts already on the page, matched by
          // title ignoring case; the inner loop does not stop at the first hit, so every part with
          // that title is updated.
          for (int j = 0; j < _X2nodelist1.Count; j++)
          {
            XmlNode _node1 = _X2nodelist1[j];
            for (int k = 0; k < _wpManager.WebParts.Count; k++)
            {
              WebPart _webPart = _wpManager.WebParts[k];
              if (string.Equals(_node1.SelectSingleNode(@"Title").InnerText, _webPart.Title, StringComparison.CurrentCultureIgnoreCase))
              {
                // Each matching part is opened, skinned, updated by reflection and saved exactly
                // as in the zone pass above.
                _wpManager.OpenWebPart(_webPart);

                try
                {
                  _webPart.ApplyStyleSheetSkin(_webPart.Page);
                }
                catch { }

                //--[PublishingPageWebPartPropertyCollection]
                XmlNodeList _X3nodelist = _node1.SelectNodes("PublishingPageWebPartPropertyCollection/PublishingPageWebPartProperty");
                for (int m = 0; m < _X3nodelist.Count; m++)
                {
                  XmlNode _x3node = _X3nodelist[m];
                  if (_x3node.SelectSingleNode("K2Field").InnerText.Length != 0)
                  {
                    PropertyInfo _propinfo = _webPart.GetType().GetProperty(_x3node.SelectSingleNode("Name").InnerText);
                    _propinfo.SetValue(_webPart, Convert.ChangeType((object)_x3node.SelectSingleNode(@"K2Field").InnerText, _propinfo.PropertyType), null);
                  }
                }

                try
                {
                  _wpManager.SaveChanges(_webPart);
                  _wpManager.CloseWebPart(_webPart);
                }
                catch { }
              }
            }
          }
        }
        else
        {
          logger.LogError(SourceTypes.COMMON, K2SPPublishingResources.errorPublishingFileNotFound.Replace("{0}", PageName));
          throw new WebException(K2SPPublishingResources.errorPublishingFileNotFound.Replace("{0}", PageName));
        }
      }
      catch (WebException webEx)
      {
        // Only WebException is handled here; other exceptions pass through with their own type
        // after the finally runs.
        throw new WebException(webEx.Message);
      }
      finally
      {
        // The web is closed and the file reference dropped when the method ends, whether it
        // succeeded or not.
        spObject.SPWeb.Close();
        _publishingPageSPFile = null;
      }

      k2secure.Close();
      k2secure = null;
    }
    #endregion

    #region [GetPublishingPageFieldContent]

    /// <summary>
    /// Reads a page field's current value into the caller's field XML and returns that XML. For
    /// simple types and strings the Value node receives the stored value's text; for complex values
    /// each PublishingPageFieldProperty whose Name matches a writable simple property receives that
    /// property's text. A missing page returns the OuterXml of a new, empty document.
    /// </summary>
    public static string GetPublishingPageFieldContent(SPObject spObject, string sharePointSite, string sharePointList, string sharePointFile, string publishingPageField, string pageFieldXml)
    {
      Logger logger = new Logger();
      K2SPSecurityFunctions k2secure = new K2SPSecurityFunctions();
      k2secure.ImpersonateContextualUser();

      spObject.SPList = K2SPFunctions.Shared.GetList(spObject, sharePointList);

      if (!sharePointFile.ToUpper().EndsWith(".ASPX"))
        sharePointFile += ".ASPX";

      SPFile _publishingPageSPFile = spObject.SPWeb.GetFile(spObject.SPList.RootFolder + "/" + sharePointFile);
      string PageName = K2SPPublishingServiceFunctions.CreateSharePointFileName(sharePointSite, spObject.SPList.RootFolder.Name, sharePointFile);

      XmlDocument _xmldoc = new XmlDocument();

      try
      {
        if (_publishingPageSPFile != null && _publishingPageSPFile.Exists)
        {
          // Reading checks the page out when it is not checked out, and the page is left checked
          // out afterwards.
          if (_publishingPageSPFile.CheckOutStatus == SPFile.SPCheckOutStatus.None)
            _publishingPageSPFile.CheckOut();

          SPField _field = _publishingPageSPFile.Item.Fields.GetField(publishingPageField);

          _xmldoc = new XmlDocument();
          _xmldoc.XmlResolver = null;
          _xmldoc.LoadXml(pageFieldXml);

          // The field XML must have PublishingPageField as its root element, since these paths are
          // evaluated from the document itself.
          XmlNode _node = _xmldoc.SelectSingleNode("PublishingPageField");
          XmlNodeList _nodeList = _xmldoc.SelectNodes("PublishingPageField/PublishingPageFieldProperty");
          XmlNode _child = null;

          //-- [Not ReadOnly, Hidden or Filterable]
          if (!_field.ReadOnlyField && !_field.Hidden && _field.FieldValueType != null)
          {
            //-- [Has a Value or is a ValueType]
            if (_field.FieldValueType.IsValueType || _field.FieldValueType.Equals(typeof(string)))
            {
              // A null stored value leaves the Value node as the caller supplied it.
              if (_publishingPageSPFile.Item[_field.InternalName] != null)
                _node.SelectSingleNode(@"Value").InnerText = _xmldoc.CreateCDataSection(_publishingPageSPFile.Item[_field.InternalName].ToString()).Value;
            }
            else if (_field.FieldValueType != null)
            {
              //-- ###
              //-- The following section is very specific to SharePoint Fields that are complex and their values stored internally in SharePoint have complex structures

              Object _propertyValue = Activator.CreateInstance(_field.FieldValueType);

              for (int i = 0; i < _nodeList.Count; i++)
              {
                _child = _nodeList[i];

                // For each property node every public property of the value type is scanned; only
                // writable value-type or string properties whose name equals the node's Name are
                // filled.
                foreach (PropertyInfo propInfo in _field.FieldValueType.GetProperties())
                {
                  if (propInfo.PropertyType != null)
                  {
                    //-- [Has a Value or is a ValueType]
                    if (propInfo.PropertyType.IsValueType || propInfo.PropertyType.Equals(typeof(string)))
                    {
                      //-- [Not ReadOnly, Hidden or Filterable]
                      if (propInfo.CanWrite && _child.SelectSingleNode(@"Name").InnerText == propInfo.Name)
                      {

                        PropertyInfo _propertyInfo = _field.FieldValueType.GetProperty(propInfo.Name);

                        try
                        {
                          // The stored text is parsed back into the field's value object with
                          // GetFieldValue and the matching property is read from it; any failure
                          // leaves that Value node as supplied.
                          _propertyValue = _field.GetFieldValue(_publishingPageSPFile.Item[_field.InternalName].ToString());
                          _child.SelectSingleNode(@"Value").InnerText = _xmldoc.CreateCDataSection(_propertyInfo.GetValue(Convert.ChangeType(_propertyValue, _field.FieldValueType), null).ToString()).Value;
                        }
                        catch { }

                      }
                    }
                  }
                }
              }
              //-- ###
            }
          }
        }
      }
      catch
      {
        // Any failure in the try, including malformed XML or an unknown field name, is logged and
        // raised with the page-not-found message.
        logger.LogError(SourceTypes.COMMON, K2SPPublishingResources.errorPublishingFileNotFound.Replace("{0}", PageName));
        throw new WebException(K2SPPublishingResources.errorPublishingFileNotFound.Replace("{0}", PageName));
      }

      k2secure.Close();
      k2secure = null;

      return _xmldoc.OuterXml;
    }
    #endregion

    #region [GetPageFieldCollection]

    /// <summary>
    /// Lists the fields a page built on the named layout can take, as templates for the XML the
    /// other methods read. A field is included when it is linked in the layout's content type, not
    /// filterable, not read-only, not hidden, has a value type, and is not Title or Comments.
    /// </summary>
    public static List<K2SPPageField> GetPageFieldCollection(SPObject spObject, string pageLayoutName, ChildObjectTypes objType)
    {
      PageLayout _pageLayout = GetPageLayout(spObject, pageLayoutName);

      List<K2SPPageField> _K2SPPageFieldCollection = new List<K2SPPageField>();
      SPFieldLinkCollection _spfieldlinkcollection = _pageLayout.AssociatedContentType.FieldLinks;

      // Fields is walked, but FieldLinks decides membership: a field without a link in the content
      // type is skipped.
      foreach (SPField _spfield in _pageLayout.AssociatedContentType.Fields)
      {
        //-- Rolling through each Field in the Content Type
        if (_spfieldlinkcollection[_spfield.Id] != null && !_spfield.Filterable && !_spfield.ReadOnlyField && !_spfield.Hidden)
        {
          try
          {
            #region Match
            // Title and Comments are excluded here; UpdatePublishingPage writes those from the
            // separate Title and Description elements.
            if (_spfield.InternalName.ToUpper() != "TITLE" && _spfield.InternalName.ToUpper() != "COMMENTS")
            {
              if (_spfield.FieldValueType != null)
              {
                K2SPPageField _K2SPPageField = K2SPPageField.CreateObject(_spfield);

                //-- [Has a Value or is a ValueType]
                if (_spfield.FieldValueType.IsValueType || _spfield.FieldValueType.Equals(typeof(string)))
                {
                  #region String
                  // Simple and string fields get the field's default value as the template value
                  // and are flagged IsValueType, which CreatePublishingPageContent reads to choose
                  // direct conversion.
                  _K2SPPageField.Value = _spfield.DefaultValue;
                  _K2SPPageField.IsValueType = true;
                  #endregion
                }
                else if (_spfield.FieldValueType != null)
                {
                  #region [Complex Type]

                  //-- ###
                  //-- The following section is very specific to SharePoint Fields that are complex and their values stored internally in SharePoint have complex structures

                  //-- [Make sure the Field of this type has Properties]
                  PropertyInfo[] _propertyinfoCollection = _spfield.FieldValueType.GetProperties();
                  // A fresh instance of the complex value type supplies the default value reported
                  // for each of its properties.
                  Object _propertyValue = Activator.CreateInstance(_spfield.FieldValueType);

                  //-- Add them to the object
                  foreach (PropertyInfo _propertyinfo in _propertyinfoCollection)
                  {
                    if (_propertyinfo.PropertyType != null)
                    {
                      //-- [Has a Value or is a ValueType]
                      if (_propertyinfo.PropertyType.IsValueType || _propertyinfo.PropertyType.Equals(typeof(string)))
                      {
                        // Only writable value-type or string properties are listed, matching what
                        // CreatePublishingPageContent can later set by reflection from text.
                        if (_propertyinfo.CanWrite)
                        {
                          K2SPPageFieldProperty _k2SPPageFieldProperty = K2SPPageFieldProperty.CreateObject(_propertyinfo);

                          _k2SPPageFieldProperty.Value = _propertyinfo.GetValue(_propertyValue, null);
                          _K2SPPageField.Properties.Add(_k2SPPageFieldProperty);
                        }
                      }
                    }
                  }
                  #endregion
                }

                _K2SPPageFieldCollection.Add(_K2SPPageField);
              }
            }
            #endregion
          }
          catch (Exception ex)
          {
            // An exception for one field drops that field from the result, and the loop continues
            // with the next field.
            string _error = ex.Message;
          }
        }
      }

      // The rollup image field has its hyperlink-related properties removed before the list is
      // returned.
      Fix_ROLLUPIMAGE(_K2SPPageFieldCollection);

      return _K2SPPageFieldCollection;
    }
    #endregion

    #region [GetPageWebPartZoneCollection]

    /// <summary>
    /// Returns the IDs of the web part zones declared in the named layout's markup, found by
    /// regular expressions. Double quotes and the literal two-character sequences \r and \n are
    /// stripped first, so attributes read like ID=Header. An unknown layout name leaves _pageLayout
    /// null and the request line throws.
    /// </summary>
    public static List<string> GetPageWebPartZoneCollection(SPObject spObject, string pageLayoutName)
    {
      List<string> _list = new List<string>();

      // Layouts come from the root web; the name match ignores case and keeps the first match, as
      // in GetPageLayout.
      PageLayout[] _pageLayoutCollection = PublishingWeb.GetPublishingWeb(spObject.SPWeb.Site.RootWeb).GetAvailablePageLayouts();
      PageLayout _pageLayout = null;

      foreach (PageLayout _spPageLayout in _pageLayoutCollection)
      {
        if (_spPageLayout.Name.ToUpper() == pageLayoutName.ToUpper())
        {
          _pageLayout = _spPageLayout;
          break;
        }
      }

      string _sourceCode = string.Empty;

      // An HTTP request to the layout URL is created with the process's default credentials and
      // its response opened, while the markup itself is read from the layout file's binary stream.
      WebRequest _webRequest = System.Net.WebRequest.Create(spObject.SPWeb.Site.Url + @"/" + _pageLayout.ListItem.Url);
      _webRequest.Credentials = CredentialCache.DefaultCredentials;

      try
      {
        using (WebResponse webResponse = _webRequest.GetResponse())
        using (Stream _webStream = webResponse.GetResponseStream())
        using (StreamReader sstreamReader = new StreamReader(_pageLayout.ListItem.File.OpenBinaryStream()))
        {
          // ReadToEnd loads the entire layout file as text before the replacements run.
          _sourceCode = sstreamReader.ReadToEnd();
          _sourceCode = _sourceCode.Replace("\"", "");
          _sourceCode = _sourceCode.Replace("\\r", "");
          _sourceCode = _sourceCode.Replace("\\n", "");

          sstreamReader.Close();
        }
      }
      catch (WebException ex)
      {
        // A WebException is written to the console and leaves _sourceCode empty, so an empty list
        // is returned.
        Console.WriteLine(ex.Message);
      }

      // The lazy group captures the attribute text of each self-closing WebPartZone tag up to its
      // first "/>"; "." does not match line breaks, so such a tag must sit on one line.
      MatchCollection _regexWPs = Regex.Matches(_sourceCode, @"<WebPartPages:WebPartZone(.+?)/>");
      foreach (Match _regWP in _regexWPs)
      {
        string _stringie = _regWP.Groups[1].Value;

        // Inside a character class "$" is a literal dollar sign, so this first pattern needs a
        // space after the ID value; for "runat=server ID=Header Title=Top" the capture is
        // "Header". The fallback accepts "/", ">" or "$" instead.
        Match _zoneName = Regex.Match(_regWP.Groups[1].Value, @"ID=(.+?)[ $]", RegexOptions.IgnoreCase);

        if (!_zoneName.Success)
          _zoneName = Regex.Match(_regWP.Groups[1].Value, @"ID=(.+?)[/>$]", RegexOptions.IgnoreCase);

        if (_zoneName.Success)
        {
          // Any remaining quotes and backslashes are removed from the captured ID before it is
          // added.
          string _WebPartZone = _zoneName.Groups[1].Value.Replace("\"", "");
          _WebPartZone = _WebPartZone.Replace(@"\", "");
          _list.Add(_WebPartZone);
        }
      }

      return _list;
    }
    #endregion

    #region [GetWebPart]

    /// <summary>
    /// Imports a definition from the site collection's web part gallery, identified by the gallery
    /// item's UniqueId, through the web part manager of the named layout, and returns it with the
    /// properties declared directly on its own type. The gallery list and the matching item are
    /// stored on spObject.
    /// </summary>
    public static K2SPWebPart GetWebPart(SPObject spObject, Guid webPartUniqueID, string pageLayoutName)
    {
      // The gallery is the web part catalog of the site collection's root web.
      spObject.SPList = spObject.SPWeb.Site.RootWeb.GetCatalog(SPListTemplateType.WebPartCatalog);

      PageLayout[] _pageLayoutCollection = PublishingWeb.GetPublishingWeb(spObject.SPWeb.Site.RootWeb).GetAvailablePageLayouts();
      PageLayout _pageLayout = null;

      foreach (PageLayout _spPageLayout in _pageLayoutCollection)
      {
        if (_spPageLayout.Name.ToUpper() == pageLayoutName.ToUpper())
        {
          _pageLayout = _spPageLayout;
          break;
        }
      }

      foreach (SPListItem _item in spObject.SPList.Items)
      {
        // A linear scan over the whole gallery; the first item with the given UniqueId is kept.
        if (_item.UniqueId == webPartUniqueID)
        {
          spObject.SPListItem = _item;
          break;
        }
      }

      // The manager is opened on the layout file in shared scope and is used only to import the
      // definition, which is not added to the layout.
      SPLimitedWebPartManager _wpManager = spObject.SPWeb.Site.RootWeb.GetLimitedWebPartManager(_pageLayout.ListItem.Url, PersonalizationScope.Shared);
      WebPart _webPart = null;

      // The gallery item's file content is parsed as the web part's XML definition.
      XmlReader _xmlReader = XmlReader.Create(spObject.SPListItem.File.OpenBinaryStream());

      string _xmlErrorMessage = string.Empty;
      _webPart = _wpManager.ImportWebPart(_xmlReader, out _xmlErrorMessage);

      K2SPWebPart _k2SPWebPart = K2SPWebPart.CreateObject(_webPart);
      _k2SPWebPart.Properties = GetPageWebPartProperties(_webPart);

      return _k2SPWebPart;
    }
    #endregion

    #region [GetPageWebPartCollection]

    /// <summary>
    /// Lists the web parts placed on the named layout file itself, in shared scope, each with the
    /// properties declared directly on its own type.
    /// </summary>
    public static List<K2SPWebPart> GetPageWebPartCollection(SPObject spObject, string pageLayoutName)
    {
      List<K2SPWebPart> _K2SPWebPartCollection = new List<K2SPWebPart>();

      PageLayout[] _pageLayoutCollection = PublishingWeb.GetPublishingWeb(spObject.SPWeb.Site.RootWeb).GetAvailablePageLayouts();
      PageLayout _pageLayout = null;

      foreach (PageLayout _spPageLayout in _pageLayoutCollection)
      {
        if (_spPageLayout.Name.ToUpper() == pageLayoutName.ToUpper())
        {
          _pageLayout = _spPageLayout;
          break;
        }
      }

      SPLimitedWebPartManager _wpManager = spObject.SPWeb.Site.RootWeb.GetLimitedWebPartManager(_pageLayout.ListItem.Url, PersonalizationScope.Shared);

      // The foreach casts each part to the SharePoint WebPartPages type, so a part of another type
      // throws InvalidCastException.
      foreach (Microsoft.SharePoint.WebPartPages.WebPart _spWebPart in _wpManager.WebParts)
      {
        K2SPWebPart _k2SPWebPart = K2SPWebPart.CreateObject(_spWebPart);
        _k2SPWebPart.Properties = GetPageWebPartProperties(_spWebPart);
        _K2SPWebPartCollection.Add(_k2SPWebPart);
      }

      return _K2SPWebPartCollection;
    }
    #endregion

    #region [GetPageWebPartProperties]

    /// <summary>
    /// Reflects over the part's runtime type and keeps only properties declared on that exact type;
    /// inherited properties, such as those of the base web part classes, are left out.
    /// </summary>
    public static List<K2SPWebPartProperty> GetPageWebPartProperties(WebPart webPart)
    {
      List<K2SPWebPartProperty> _K2SPWebPartPropertyCollection = new List<K2SPWebPartProperty>();

      object _spWebPart = webPart;
      foreach (PropertyInfo _property in _spWebPart.GetType().GetProperties())
      {
        if (_property.DeclaringType == _spWebPart.GetType())
          _K2SPWebPartPropertyCollection.Add(K2SPWebPartProperty.CreateObject(_property));
      }

      return _K2SPWebPartPropertyCollection;
    }
    #endregion

    #region [StartModerationWorkflow]

    /// <summary>
    /// Starts the list workflow association named by the ProcessFullName element of EventData on
    /// the page's item, and returns SPData XML describing the workflow, item, list, originator,
    /// site and task list. When the list does not allow or enable content types nothing starts and
    /// the OuterXml of an empty document is returned.
    /// </summary>
    public static string StartModerationWorkflow(SPObject spObject, string sharePointSite, string sharePointList, string sharePointFile, string EventData)
    {
      Logger logger = new Logger();
      K2SPSecurityFunctions k2secure = new K2SPSecurityFunctions();
      k2secure.ImpersonateContextualUser();

      XmlDocument _returnXml = new XmlDocument();

      spObject.SPList = K2SPFunctions.Shared.GetList(spObject, sharePointList);
      if (spObject.SPList.AllowContentTypes && spObject.SPList.ContentTypesEnabled)
      {
        try
        {
          if (!sharePointFile.ToUpper().EndsWith(".ASPX"))
            sharePointFile += ".ASPX";

          // This is the list item of the page file at the list's root folder.
          SPListItem _publishingPageSPFile = spObject.SPWeb.GetFile(spObject.SPList.RootFolder + "/" + sharePointFile).Item;

          SPWorkflow wf = null;
          SPWorkflowAssociation wfAssociation = null;

          try
          {
            if (_publishingPageSPFile == null)
            {
              logger.LogError(SourceTypes.COMMON, @"K2SPPublishingServiceFunctions::StartModerationWorkflow", K2SPPublishingResources.errorPublishingFileNotFound.Replace("{0}", sharePointFile));
              throw new Exception(K2SPPublishingResources.errorPublishingFileNotFound.Replace("{0}", sharePointFile));
            }

            XmlDocument doc = new XmlDocument();
            doc.XmlResolver = null;
            doc.LoadXml(EventData);

            string workflowName = doc.SelectSingleNode(@"//ProcessFullName").InnerText;
            // The association is looked up by name among the list's associations using the current
            // culture; no match is logged and raised.
            wfAssociation = spObject.SPList.WorkflowAssociations.GetAssociationByName(workflowName, CultureInfo.CurrentCulture);
            if (wfAssociation == null)
            {
              logger.LogError(SourceTypes.COMMON, @"K2SPPublishingServiceFunctions::StartModerationWorkflow", K2SPPublishingResources.errorWorkflowAssociationNotFound.Replace("{0}", workflowName));
              throw new Exception(K2SPPublishingResources.errorWorkflowAssociationNotFound.Replace("{0}", workflowName));
            }

            // Manual and automatic start flags are switched on for the association object that
            // StartWorkflow then receives.
            wfAssociation.AllowAsyncManualStart = true;

            wfAssociation.AllowManual = true;
            wfAssociation.AutoStartChange = true;
            wfAssociation.AutoStartCreate = true;

            // The caller's EventData XML is passed unchanged as the event data argument of
            // StartWorkflow.
            wf = spObject.SPSite.WorkflowManager.StartWorkflow(_publishingPageSPFile, wfAssociation, EventData, true);
          }
          catch (Exception ex)
          {
            logger.LogError(SourceTypes.COMMON, @"K2SPPublishingServiceFunctions::StartModerationWorkflow", ex.Message);
            throw new Exception(ex.Message);
          }

          try
          {
            // The template fixes the element order of the returned XML; each element is then
            // filled by name.
            string _returnXmlDoc = @"<SPData><HistoryListTitle /><HistoryListId /><HistoryListURL /><HistoryListName /><ItemName /><ItemTitle /><ItemId /><ItemUniqueId /><ItemURL /><ListTitle /><ListId /><ListURL /><OriginatorName /><OriginatorLoginName /><OriginatorId /><OriginatorEmail /><SiteTitle /><SiteId /><SiteURL /><TaskListTitle /><TaskListId /><TaskListURL /><WebId /><WebURL /><WorkflowId /><TemplateName /><InternalState /><AuthorUserLoginName /><InstantiationData /><CustomData /></SPData>";
            _returnXml.LoadXml(_returnXmlDoc);

            XmlNode _returnNodeSPData = _returnXml.SelectSingleNode(@"/SPData");
            _returnNodeSPData.SelectSingleNode(@"HistoryListTitle").InnerText = wf.HistoryList.Title;
            _returnNodeSPData.SelectSingleNode(@"HistoryListId").InnerText = wf.HistoryListId.ToString();
            _returnNodeSPData.SelectSingleNode(@"HistoryListURL").InnerText = wf.HistoryList.RootFolder.Url;
            // HistoryListName receives the history list ID, the same value as HistoryListId.
            _returnNodeSPData.SelectSingleNode(@"HistoryListName").InnerText = wf.HistoryListId.ToString();
            _returnNodeSPData.SelectSingleNode(@"ItemName").InnerText = _publishingPageSPFile.Name.ToString();
            _returnNodeSPData.SelectSingleNode(@"ItemTitle").InnerText = _publishingPageSPFile.Title.ToString();
            _returnNodeSPData.SelectSingleNode(@"ItemId").InnerText = _publishingPageSPFile.ID.ToString();
            _returnNodeSPData.SelectSingleNode(@"ItemUniqueId").InnerText = _publishingPageSPFile.UniqueId.ToString();
            _returnNodeSPData.SelectSingleNode(@"ItemURL").InnerText = _publishingPageSPFile.Url;
            _returnNodeSPData.SelectSingleNode(@"ListTitle").InnerText = spObject.SPList.Title.ToString();
            _returnNodeSPData.SelectSingleNode(@"ListId").InnerText = spObject.SPList.ID.ToString();
            _returnNodeSPData.SelectSingleNode(@"ListURL").InnerText = spObject.SPList.RootFolder.Url;

            // The originator is the user of the current HTTP request, added to the web by
            // EnsureUser when needed; this requires an HttpContext.
            SPUser _currentUser = spObject.SPWeb.EnsureUser(HttpContext.Current.User.Identity.Name);

            _returnNodeSPData.SelectSingleNode(@"OriginatorName").InnerText = _currentUser.Name;
            _returnNodeSPData.SelectSingleNode(@"OriginatorLoginName").InnerText = _currentUser.LoginName;
            _returnNodeSPData.SelectSingleNode(@"OriginatorId").InnerText = _currentUser.ID.ToString();
            _returnNodeSPData.SelectSingleNode(@"OriginatorEmail").InnerText = _currentUser.Email;

            _returnNodeSPData.SelectSingleNode(@"SiteTitle").InnerText = spObject.SPWeb.Title;
            _returnNodeSPData.SelectSingleNode(@"SiteId").InnerText = spObject.SPSite.ID.ToString();
            _returnNodeSPData.SelectSingleNode(@"SiteURL").InnerText = spObject.SPSite.Url;
            _returnNodeSPData.SelectSingleNode(@"TaskListTitle").InnerText = wf.TaskList.Title.ToString();
            _returnNodeSPData.SelectSingleNode(@"TaskListId").InnerText = wf.TaskListId.ToString();
            _returnNodeSPData.SelectSingleNode(@"TaskListURL").InnerText = wf.TaskList.RootFolder.Url;
            _returnNodeSPData.SelectSingleNode(@"WebId").InnerText = spObject.SPWeb.ID.ToString();
            _returnNodeSPData.SelectSingleNode(@"WebURL").InnerText = spObject.SPWeb.Url;
            _returnNodeSPData.SelectSingleNode(@"WorkflowId").InnerText = wf.InstanceId.ToString();
            // TemplateName and the four elements after it all receive the association's internal
            // name.
            _returnNodeSPData.SelectSingleNode(@"TemplateName").InnerText = spObject.SPList.WorkflowAssociations[wf.AssociationId].InternalName;
            _returnNodeSPData.SelectSingleNode(@"InternalState").InnerText = spObject.SPList.WorkflowAssociations[wf.AssociationId].InternalName;
            _returnNodeSPData.SelectSingleNode(@"AuthorUserLoginName").InnerText = spObject.SPList.WorkflowAssociations[wf.AssociationId].InternalName;
            _returnNodeSPData.SelectSingleNode(@"InstantiationData").InnerText = spObject.SPList.WorkflowAssociations[wf.AssociationId].InternalName;
            _returnNodeSPData.SelectSingleNode(@"CustomData").InnerText = spObject.SPList.WorkflowAssociations[wf.AssociationId].InternalName;

          }
          catch (Exception ex)
          {
            logger.LogError(SourceTypes.COMMON, @"K2SPPublishingServiceFunctions::StartModerationWorkflow", ex.Message);
            throw new Exception(ex.Message);
          }
        }
        catch (WebException webEx)
        {
          throw new WebException(webEx.Message);
        }
        catch (Exception ex)
        {
          throw new Exception(ex.Message);
        }
      }

      k2secure.Close();
      k2secure = null;

      return _returnXml.OuterXml;
    }
    #endregion

    #region [GetModerationWorkflowXml]

    /// <summary>
    /// Builds WorkflowData XML for an existing workflow held in spObject.SPWorkflow, with an SPData
    /// section of IDs and URLs and empty K2Data and CustomData elements. Originator and
    /// OriginatorEmail are set empty. The item is found in the web's list by the workflow's ListId
    /// and ItemId.
    /// </summary>
    public static string GetModerationWorkflowXml(SPObject spObject)
    {
      XmlDocument _returnXml = new XmlDocument();
      string _returnXmlDoc = @"<WorkflowData><SPData><HistoryListId /><HistoryListUrl /><ItemId /><ItemUrl /><ListId /><ListUrl /><Originator /><OriginatorEmail /><SiteId /><SiteUrl /><TaskListId /><TaskListUrl /><TemplateName /><WebId /><WebUrl /><WorkflowId /></SPData><K2Data /><CustomData /></WorkflowData>";

      _returnXml.LoadXml(_returnXmlDoc);

      XmlNode _returnNodeSPData = _returnXml.SelectSingleNode(@"/WorkflowData/SPData");
      _returnNodeSPData.SelectSingleNode(@"HistoryListId").InnerText = spObject.SPWorkflow.HistoryListId.ToString();
      _returnNodeSPData.SelectSingleNode(@"HistoryListUrl").InnerText = spObject.SPWorkflow.HistoryList.RootFolder.Url;
      // ItemId receives the item's UniqueId GUID rather than its integer ID.
      _returnNodeSPData.SelectSingleNode(@"ItemId").InnerText = spObject.SPWeb.Lists[spObject.SPWorkflow.ListId].Items.GetItemById(spObject.SPWorkflow.ItemId).UniqueId.ToString();
      _returnNodeSPData.SelectSingleNode(@"ItemUrl").InnerText = spObject.SPWeb.Lists[spObject.SPWorkflow.ListId].Items.GetItemById(spObject.SPWorkflow.ItemId).Url;
      _returnNodeSPData.SelectSingleNode(@"ListId").InnerText = spObject.SPWorkflow.ListId.ToString();
      _returnNodeSPData.SelectSingleNode(@"ListUrl").InnerText = spObject.SPWeb.Lists[spObject.SPWorkflow.ListId].RootFolder.Url;
      _returnNodeSPData.SelectSingleNode(@"Originator").InnerText = "";
      _returnNodeSPData.SelectSingleNode(@"OriginatorEmail").InnerText = "";
      _returnNodeSPData.SelectSingleNode(@"SiteId").InnerText = spObject.SPWorkflow.SiteId.ToString();
      // The site URL is read from a new SPSite opened by the workflow's SiteId.
      _returnNodeSPData.SelectSingleNode(@"SiteUrl").InnerText = new SPSite(spObject.SPWorkflow.SiteId).Url;
      _returnNodeSPData.SelectSingleNode(@"TaskListId").InnerText = spObject.SPWorkflow.TaskListId.ToString();
      _returnNodeSPData.SelectSingleNode(@"TaskListUrl").InnerText = spObject.SPWorkflow.TaskList.RootFolder.Url;
      _returnNodeSPData.SelectSingleNode(@"TemplateName").InnerText = spObject.SPWeb.Lists[spObject.SPWorkflow.ListId].WorkflowAssociations[spObject.SPWorkflow.AssociationId].InternalName;
      _returnNodeSPData.SelectSingleNode(@"WebId").InnerText = spObject.SPWorkflow.WebId.ToString();
      _returnNodeSPData.SelectSingleNode(@"WebUrl").InnerText = spObject.SPWeb.Url;
      _returnNodeSPData.SelectSingleNode(@"WorkflowId").InnerText = spObject.SPWorkflow.InstanceId.ToString();

      return _returnXml.OuterXml;
    }
    #endregion

    #region [GetModerationList]

    /// <summary>
    /// Shortcut that includes objects and long operations but not collections.
    /// </summary>
    public static K2SPList GetModerationList(SPObject spObject, string sharePointSite)
    {
      return K2SPPublishingServiceFunctions.GetModerationList(spObject, sharePointSite, true, false, true);
    }

    /// <summary>
    /// Returns the publishing web's Pages library wrapped as K2SPList, or null when
    /// InvalidPublishingWebException is raised inside the try. A null spObject throws
    /// ArgumentNullException with a formatted message.
    /// </summary>
    public static K2SPList GetModerationList(SPObject spObject, string sharePointSite, bool includeObjects, bool includeCollections, bool includeLongOperations)
    {
      if (spObject == null)
      {
        throw new ArgumentNullException(K2SPSharedResources.errorSPObjectNull.Replace("{0}", @"K@SPPublishingServiceFunctions").Replace("{1}", @"GetModerationList"));
      }

      PublishingWeb _publishingWeb = PublishingWeb.GetPublishingWeb(spObject.SPWeb);
      try
      {
        // The Pages library is identified by its ID and passed with the include flags to
        // K2SPListsFunctions.GetList.
        return K2SPListsFunctions.GetList(spObject, _publishingWeb.PagesList.ID, includeObjects, includeCollections, includeLongOperations);
      }
      catch (InvalidPublishingWebException)
      {
        return null;
      }
    }
    #endregion

    #region [GetPageLayout]

    /// <summary>
    /// Finds a layout by name among those available on the site collection's root web, ignoring
    /// case: "ArticleLeft.aspx" matches "articleleft.ASPX". The first match wins and null is
    /// returned when none matches; callers in this class use the result without a null check.
    /// </summary>
    public static PageLayout GetPageLayout(SPObject spObject, string Name)
    {
      PageLayout spPageLayout = null;

      PageLayout[] spPageLayoutCollection = PublishingWeb.GetPublishingWeb(spObject.SPWeb.Site.RootWeb).GetAvailablePageLayouts();
      foreach (PageLayout _spPageLayout in spPageLayoutCollection)
      {
        if (_spPageLayout.Name.ToUpper() == Name.ToUpper())
        {
          spPageLayout = _spPageLayout;
          break;
        }
      }

      return spPageLayout;
    }
    #endregion

    #region [GetPageLayouts]

    /// <summary>
    /// Unlike GetPageLayout, reads the layouts available on the current web rather than on the root
    /// web.
    /// </summary>
    public static List<K2SPPageLayout> GetPageLayouts(SPObject spObject)
    {
      PageLayout[] spPageLayoutCollection = PublishingWeb.GetPublishingWeb(spObject.SPWeb).GetAvailablePageLayouts();
      List<K2SPPageLayout> k2PageLayoutCollection = new List<K2SPPageLayout>();
      foreach (PageLayout _spPageLayout in spPageLayoutCollection)
      {
        k2PageLayoutCollection.Add(K2SPPageLayout.CreateObject(_spPageLayout));
      }

      return k2PageLayoutCollection;
    }
    #endregion

    #region [DeletePageLayout]

    /// <summary>
    /// Deletes the named layout from the folder that holds it, the root folder of its parent list;
    /// an unknown name leaves the layout null and the next line throws.
    /// </summary>
    public static void DeletePageLayout(SPObject spObject, string pageLayoutName)
    {
      PublishingSite _publishingSite = new PublishingSite(spObject.SPWeb.Site);
      PageLayout _publishingpageLayout = K2SPPublishingServiceFunctions.GetPageLayout(spObject, pageLayoutName);
      _publishingSite.PageLayouts.Delete(_publishingpageLayout.Name, _publishingpageLayout.ListItem.ParentList.RootFolder);
    }
    #endregion

    #region [GetDocumentConverters]

    public static List<K2SPDocumentConverter> GetDocumentConverters(SPObject spObject)
    {
      // The converters are those registered on the web application that owns the site collection.
      SPDocumentConverterCollection documentconverters = spObject.SPWeb.Site.WebApplication.DocumentConverters;
      List<K2SPDocumentConverter> k2spdocumentconverters = new List<K2SPDocumentConverter>();

      foreach (SPDocumentConverter documentconverter in documentconverters)
      {
        K2SPDocumentConverter k2spdocumentconverter = K2SPDocumentConverter.CreateObject(documentconverter);
        k2spdocumentconverters.Add(k2spdocumentconverter);
      }

      return k2spdocumentconverters;
    }
    #endregion

    #region [CreatePageForConverter]

    public static void CreatePageForConverter(SPObject spObject, string sharePointSite, string sharePointList, string sharePointFile)
    {
      // The folder is resolved from sharePointList as a path relative to the web, and an empty
      // file is added to it.
      SPFolder _spFolder = spObject.SPWeb.GetFolder(sharePointList);
      _spFolder.Files.Add(sharePointFile, new byte[] { });
    }
    #endregion

    #region [CreatePageFromConverter]

    /// <summary>
    /// Creates a publishing page by converting an existing document with a document converter and
    /// returns the new item's UniqueId. The converter is looked up by Guid, then by name; the
    /// source path is composed from site, list, optional folder and file. A conversion exception
    /// with result code Failure is only logged as a warning and Guid.Empty is returned; other
    /// result codes raise a WebException.
    /// </summary>
    public static Guid CreatePageFromConverter(SPObject spObject, Guid converterGuid, string converterName, string sharePointSite, string sharePointList, string sharePointFolder, string sharePointFile, string pageName)
    {
      Logger logger = new Logger();
      K2SPSecurityFunctions k2secure = new K2SPSecurityFunctions();
      k2secure.ImpersonateContextualUser();

      Guid guid = Guid.Empty;

      SPDocumentConverterCollection documentconverters = spObject.SPWeb.Site.WebApplication.DocumentConverters;

      try
      {
        SPDocumentConverter documentconverter = null;
        // Each lookup's exceptions are ignored so that a failed Guid lookup still lets the name
        // lookup run.
        try
        {
          if (documentconverter == null)
          {
            documentconverter = documentconverters[converterGuid];
          }
        }
        catch { }

        try
        {
          if (documentconverter == null)
          {
            documentconverter = documentconverters[converterName];
          }
        }
        catch { }


        if (documentconverter == null)
        {
          logger.LogError(SourceTypes.COMMON, "K2SPPublishingServiceFunctions::CreatepageFromConverter", K2SPPublishingResources.errorSharePointDocumentConverterSupport.Replace("{0}", converterName));
          throw new Exception(K2SPPublishingResources.errorSharePointDocumentConverterSupport.Replace("{0}", converterName));
        }

        // The PublishingWeb supplies the page collection whose Add performs the conversion.
        PublishingWeb web = PublishingWeb.GetPublishingWeb(spObject.SPWeb);
        PublishingSite site = new PublishingSite(web.Web.Site);

        PublishingPageCollection publishingpages = web.GetPublishingPages();

        SPFile _spFile = null;
        // Folder example: site "S", list "Documents", folder "Drafts", file "a.docx" gives
        // "S/Documents/Drafts/a.docx".
        if (sharePointFolder.Length != 0)
          _spFile = spObject.SPWeb.GetFile(K2SPPublishingServiceFunctions.CreateSharePointFileName(sharePointSite, sharePointList, sharePointFolder, sharePointFile));
        else
          _spFile = spObject.SPWeb.GetFile(K2SPPublishingServiceFunctions.CreateSharePointFileName(sharePointSite, sharePointList, sharePointFile));

        if (_spFile != null && _spFile.Exists)
        {
          // Only the new page name gets ".ASPX" appended; the source document name is used
          // unchanged.
          if (!pageName.ToUpper().EndsWith(".ASPX"))
            pageName += ".ASPX";

          try
          {
            // On success the new item's UniqueId is kept and returned after the impersonation
            // close below.
            guid = publishingpages.Add(pageName, _spFile, documentconverter.ConverterId, PageConversionPriority.Medium).ListItem.UniqueId;
          }
          catch (DocumentToPublishingPageConversionException exception)
          {
            // For the Failure result the warnings are logged when present and the method
            // continues, returning Guid.Empty because guid was never assigned.
            if (exception.TransformResultCode == SPFileConversionResult.Failure)
            {
              if (!String.IsNullOrEmpty(exception.TransformWarnings))
              {
                logger.LogWarning(SourceTypes.COMMON, exception.Message + Environment.NewLine + exception.TransformWarnings);
              }
            }
            else
            {
              logger.LogError(SourceTypes.COMMON, "K2SPPublishingServiceFunctions::CreatePageFromConverter", exception.Message);
              throw new WebException(exception.Message);
            }
          }
        }
        else
        {
          logger.LogError(SourceTypes.COMMON, "K2SPPublishingServiceFunctions::CreatePageFromConverter", K2SPPublishingResources.errorListItemNotFound.Replace("{0}", sharePointFile));
          throw new WebException(K2SPPublishingResources.errorListItemNotFound.Replace("{0}", sharePointFile));
        }
      }
      catch (Exception ex)
      {
        // Every exception, WebException included, reaches the caller as a plain Exception with the
        // same message.
        throw new Exception(ex.Message);
      }

      k2secure.Close();
      k2secure = null;

      return guid;
    }
    #endregion

    #region [QuickDeployPage]

    /// <summary>
    /// Quick-deploys an existing page through the publishing API. spObject must already hold the
    /// list and web: only SPSite is replaced here from sharePointSite, while SPList and SPWeb are
    /// used as passed. No impersonation is applied.
    /// </summary>
    public static void QuickDeployPage(SPObject spObject, string sharePointSite, string sharePointList, string sharePointFile)
    {
      spObject.SPSite = new SPSite(sharePointSite);

      if (spObject.SPList.AllowContentTypes && spObject.SPList.ContentTypesEnabled)
      {
        try
        {
          if (!sharePointFile.ToUpper().EndsWith(".ASPX"))
            sharePointFile += ".ASPX";

          SPFile _publishingPageSPFile = spObject.SPWeb.GetFile(spObject.SPList.RootFolder + "/" + sharePointFile);
          string PageName = K2SPPublishingServiceFunctions.CreateSharePointFileName(sharePointSite, spObject.SPList.RootFolder.Name, sharePointFile);

          try
          {
            if (_publishingPageSPFile != null && _publishingPageSPFile.Exists)
            {
              PublishingPage _publishingPage = PublishingPage.GetPublishingPage(_publishingPageSPFile.Item);
              _publishingPage.QuickDeploy();
            }
            else
            {
              // The missing-file message is fixed English text rather than a resource string.
              throw new WebException(@"File " + PageName + @", does not exist on this Server");
            }
          }
          catch (XmlException xmlEx)
          {
            throw new XmlException(xmlEx.Message, xmlEx.InnerException);
          }
          catch (WebException webEx)
          {
            throw new WebException(webEx.Message);
          }
          finally
          {
            // The web is closed and the file reference dropped whether deployment succeeded or
            // not.
            spObject.SPWeb.Close();
            _publishingPageSPFile = null;
          }
        }
        catch (WebException webEx)
        {
          throw new WebException(webEx.Message);
        }
        catch (Exception ex)
        {
          throw new Exception(ex.Message);
        }
      }
    }
    #endregion

    #region [TakePageOffline]

    /// <summary>
    /// Takes an existing page offline through the file's TakeOffline, after the usual content-type
    /// gate and ".ASPX" handling; no impersonation is applied.
    /// </summary>
    public static void TakePageOffline(SPObject spObject, string sharePointSite, string sharePointList, string sharePointFile)
    {
      spObject.SPList = K2SPFunctions.Shared.GetList(spObject, sharePointList);
      if (spObject.SPList.AllowContentTypes && spObject.SPList.ContentTypesEnabled)
      {
        try
        {
          if (!sharePointFile.ToUpper().EndsWith(".ASPX"))
            sharePointFile += ".ASPX";

          SPFile _publishingPageSPFile = spObject.SPWeb.GetFile(spObject.SPList.RootFolder + "/" + sharePointFile);
          string PageName = K2SPPublishingServiceFunctions.CreateSharePointFileName(sharePointSite, spObject.SPList.RootFolder.Name, sharePointFile);

          try
          {
            if (_publishingPageSPFile != null && _publishingPageSPFile.Exists)
            {
              _publishingPageSPFile.TakeOffline();
            }
            else
            {
              throw new WebException(@"File " + PageName + @", does not exist on this Server");
            }
          }
          catch (XmlException xmlEx)
          {
            throw new XmlException(xmlEx.Message, xmlEx.InnerException);
          }
          catch (WebException webEx)
          {
            throw new WebException(webEx.Message);
          }
          finally
          {
            spObject.SPWeb.Close();
            _publishingPageSPFile = null;
          }
        }
        catch (WebException webEx)
        {
          throw new WebException(webEx.Message);
        }
        catch (Exception ex)
        {
          throw new Exception(ex.Message);
        }
      }
    }
    #endregion

    #region [UpdateContentFromSourceDocument]

    /// <summary>
    /// Regenerates a converted page's content from its source document at medium priority. The path
    /// is composed from site, folder and file with no ".ASPX" added, so sharePointFile must carry
    /// its extension.
    /// </summary>
    public static void UpdateContentFromSourceDocument(SPObject spObject, string sharePointSite, string sharePointFolder, string sharePointFile)
    {
      string PageName = K2SPPublishingServiceFunctions.CreateSharePointFileName(sharePointSite, sharePointFolder, sharePointFile);

      SPFile _publishingPageSPFile = spObject.SPWeb.GetFile(PageName);

      if (_publishingPageSPFile != null && _publishingPageSPFile.Exists)
      {
        try
        {
          // IsConvertedFile holds only for files produced by document conversion, which are the
          // ones with a source document to update from.
          if (_publishingPageSPFile.IsConvertedFile)
          {
            PublishingPage _publishingPage = PublishingPage.GetPublishingPage(_publishingPageSPFile.Item);
            _publishingPage.UpdateContentFromSourceDocument(PageConversionPriority.Medium);
          }
          else
          {
            throw new Exception(K2SPPublishingResources.errorPublishingPageNotCreatedFromConverter.Replace("{0}", PageName));
          }
        }
        catch (Exception)
        {
          throw new Exception(K2SPPublishingResources.errorPublishingFileNotFound.Replace("{0}", PageName));
        }
      }
      else
      {
        throw new Exception(K2SPPublishingResources.errorPublishingFileNotFound.Replace("{0}", PageName));
      }
    }
    #endregion

    #region [CreateReusableContent]

    /// <summary>
    /// Adds a reusable content item to the list, inside the named folder when sharePointFolder is
    /// non-empty or at the list root otherwise, and returns the new item's ID. The
    /// SharePointReusableContent element of the XML supplies Title, Comment, Category, Content and
    /// AutoUpdate.
    /// </summary>
    public static int CreateReusableContent(SPObject spObject, string sharePointSite, string sharePointList, string sharePointFolder, string sharePointContentType, string xml)
    {
      Logger logger = new Logger();
      K2SPSecurityFunctions k2secure = new K2SPSecurityFunctions();
      k2secure.ImpersonateContextualUser();

      int _itemId = -1;
      XmlDocument _xmldoc = new XmlDocument();
      _xmldoc.XmlResolver = null;
      XmlNode _nodePageLayout = null;

      try
      {
        bool _pagesLibrary = false;
        if (sharePointFolder.Length != 0)
        {
          spObject.SPList = K2SPFunctions.Shared.GetList(spObject, sharePointList);
          spObject.SPFolder = K2SPFunctions.Shared.GetListFolder(spObject, sharePointList, sharePointFolder);
        }
        else
        {
          spObject.SPList = K2SPFunctions.Shared.GetList(spObject, sharePointList);
          _pagesLibrary = true;
        }

        try
        {
          // The content type is chosen by name from the list's content types; its Name also names
          // the field that receives the Content text.
          spObject.SPContentType = spObject.SPList.ContentTypes[sharePointContentType];

          // With a folder the item is added at the folder's server-relative URL as a file-type
          // item; otherwise Items.Add creates it at the list root.
          if (!_pagesLibrary)
            spObject.SPListItem = spObject.SPList.Items.Add(spObject.SPFolder.ServerRelativeUrl, SPFileSystemObjectType.File, null);
          else
            spObject.SPListItem = spObject.SPList.Items.Add();

          try
          {
            _xmldoc.LoadXml(xml);
            _nodePageLayout = _xmldoc.SelectSingleNode(@"//SharePointReusableContent");

            // Comment goes to the Comments field and Category to ContentCategory.
            spObject.SPListItem["Title"] = _nodePageLayout.SelectSingleNode(@"Title").InnerText;
            spObject.SPListItem["Comments"] = _nodePageLayout.SelectSingleNode(@"Comment").InnerText;
            spObject.SPListItem["ContentCategory"] = _nodePageLayout.SelectSingleNode(@"Category").InnerText;
            spObject.SPListItem["ContentType"] = spObject.SPContentType;
            spObject.SPListItem["ContentTypeId"] = spObject.SPContentType.Id;
            spObject.SPListItem[spObject.SPContentType.Name] = _nodePageLayout.SelectSingleNode(@"Content").InnerText;
            // AutoUpdate must parse as a boolean; it sets the "Automatic Update" field.
            spObject.SPListItem["Automatic Update"] = bool.Parse(_nodePageLayout.SelectSingleNode(@"AutoUpdate").InnerText);

            // One Update persists all fields, after which the new item's ID is available.
            spObject.SPListItem.Update();

            _itemId = spObject.SPListItem.ID;
          }
          catch
          {
            // Each nested handler logs and throws with its own message, and the enclosing handler
            // logs and rethrows again with its own.
            logger.LogError(SourceTypes.COMMON, "K2SPPublishingServiceFunctions::CreateReusableContent", K2SPPublishingResources.errorListItemNotCreated.Replace("{0}", _nodePageLayout.SelectSingleNode(@"Title").InnerText));
            throw new Exception(K2SPPublishingResources.errorListItemNotCreated.Replace("{0}", _nodePageLayout.SelectSingleNode(@"Title").InnerText));
          }
        }
        catch
        {
          logger.LogError(SourceTypes.COMMON, "K2SPPublishingServiceFunctions::CreateReusableContent", K2SPPublishingResources.errorContentTypeNotAllowed.Replace("{0}", spObject.SPContentType.Name));
          throw new Exception(K2SPPublishingResources.errorContentTypeNotAllowed.Replace("{0}", spObject.SPContentType.Name));
        }
      }
      catch
      {
        logger.LogError(SourceTypes.COMMON, "K2SPPublishingServiceFunctions::CreateReusableContent", K2SPPublishingResources.errorListNotFound.Replace("{0}", sharePointList));
        throw new Exception(K2SPPublishingResources.errorListNotFound.Replace("{0}", sharePointList));
      }

      k2secure.Close();
      k2secure = null;

      return _itemId;
    }
    #endregion

    #region [GetReusableContentListItem]

    /// <summary>
    /// Opens the site at sharePointSite in a new SPObject and returns the reusable content item
    /// whose ID is the ItemID element of the XML's SharePointReusableContent node. With a folder,
    /// the items in that folder are scanned for the ID; without one, the item is read by list name
    /// and ID. Either way the result is fetched again by UniqueId from the resolved list.
    /// </summary>
    public static SPListItem GetReusableContentListItem(string sharePointSite, string sharePointList, string sharePointFolder, string sharePointContentType, string xml)
    {
      SPListItem _spListItem = null;

      using (SPObject _spObject = new SPObject())
      {
        SPSite _spSite = new SPSite(sharePointSite);
        _spObject.SPWeb = _spSite.OpenWeb();
        _spObject.SPSite = _spSite;

        Logger logger = new Logger();

        XmlDocument _xmldoc = new XmlDocument();
        _xmldoc.XmlResolver = null;
        XmlNode _nodeReusableContent = null;
        K2SPListItem _k2SPListItem = null;

        try
        {
          bool _pagesLibrary = false;

          if (sharePointFolder.Length != 0)
          {
            _spObject.SPList = K2SPFunctions.Shared.GetList(_spObject, sharePointList);
            _spObject.SPFolder = K2SPFunctions.Shared.GetListFolder(_spObject, sharePointList, sharePointFolder);
          }
          else
          {
            _spObject.SPList = K2SPFunctions.Shared.GetList(_spObject, sharePointList);
            _pagesLibrary = true;
          }

          try
          {
            _spObject.SPContentType = _spObject.SPList.ContentTypes[sharePointContentType];

            _k2SPListItem = null;
            int _itemId = 0;
            _xmldoc.LoadXml(xml);
            _nodeReusableContent = _xmldoc.SelectSingleNode(@"//SharePointReusableContent");

            bool _foundItem = false;
            if (!_pagesLibrary)
            {
              SPQuery _spQuery = new SPQuery();
              _spQuery.Folder = _spObject.SPFolder;
              // SPQuery.Folder limits the scan to items directly in that folder, read from the
              // list that owns the folder; errors on single items are ignored.
              foreach (SPListItem _queryListItem in _spObject.SPWeb.Lists[_spObject.SPFolder.ParentListId].GetItems(_spQuery))
              {
                try
                {
                  // ItemID is parsed anew for each item; a non-numeric ItemID never matches, so
                  // the scan ends in the not-found error.
                  if (int.TryParse(_nodeReusableContent.SelectSingleNode(@"ItemID").InnerText, out _itemId))
                  {
                    if (_queryListItem.ID == _itemId)
                    {
                      _k2SPListItem = K2SPListItem.CreateObject(_queryListItem);
                      _foundItem = true;
                    }
                  }

                  if (_foundItem)
                  {
                    _spListItem = _spObject.SPList.GetItemByUniqueId(_k2SPListItem.UniqueID);
                  }
                }
                catch { }
              }

              // No match in the folder is logged and raised as not found, after which the
              // enclosing handlers log and rethrow with their own messages.
              if (!_foundItem)
              {
                logger.LogError(SourceTypes.COMMON, "K2SPPublishingServiceFunctions::GetReusableContentListItem", K2SPPublishingResources.errorListItemNotFound.Replace("{0}", _nodeReusableContent.SelectSingleNode(@"ItemID").InnerText));
                throw new Exception(K2SPPublishingResources.errorListItemNotFound.Replace("{0}", _nodeReusableContent.SelectSingleNode(@"ItemID").InnerText));
              }
            }
            else
            {
              try
              {
                // A non-numeric ItemID leaves _k2SPListItem null, so the UniqueID access throws
                // and is reported as not found.
                if (int.TryParse(_nodeReusableContent.SelectSingleNode(@"ItemID").InnerText, out _itemId))
                {
                  _k2SPListItem = K2SPListItemsFunctions.GetListItemFromListNameListItemId(_spObject, sharePointList, _itemId, ChildObjectTypes.False);
                  _foundItem = true;
                }

                _spListItem = _spObject.SPList.GetItemByUniqueId(_k2SPListItem.UniqueID);
              }
              catch
              {
                logger.LogError(SourceTypes.COMMON, "K2SPPublishingServiceFunctions::GetReusableContentListItem", K2SPPublishingResources.errorListItemNotFound.Replace("{0}", _nodeReusableContent.SelectSingleNode(@"ItemID").InnerText));
                throw new Exception(K2SPPublishingResources.errorListItemNotFound.Replace("{0}", _nodeReusableContent.SelectSingleNode(@"ItemID").InnerText));
              }
            }
          }
          catch
          {
            logger.LogError(SourceTypes.COMMON, "K2SPPublishingServiceFunctions::GetReusableContentListItem", K2SPPublishingResources.errorContentTypeNotAllowed.Replace("{0}", sharePointContentType));
            throw new Exception(K2SPPublishingResources.errorContentTypeNotAllowed.Replace("{0}", sharePointContentType));
          }
        }
        catch
        {
          logger.LogError(SourceTypes.COMMON, "K2SPPublishingServiceFunctions::GetReusableContentListItem", K2SPPublishingResources.errorContentTypesNotAllowed.Replace("{0}", sharePointContentType));
          throw new Exception(K2SPPublishingResources.errorContentTypesNotAllowed.Replace("{0}", sharePointContentType));
        }
      }

      return _spListItem;
    }

    /// <summary>
    /// Same lookup as the overload above, but on the caller's SPObject and without opening a site:
    /// it sets SPList, SPFolder when a folder is given, SPContentType, and SPListItem on success,
    /// which UpdateReusableContent then reads.
    /// </summary>
    public static void GetReusableContentListItem(SPObject spObject, string sharePointSite, string sharePointList, string sharePointFolder, string sharePointContentType, string xml)
    {
      Logger logger = new Logger();

      try
      {
        bool _pagesLibrary = false;

        if (sharePointFolder.Length != 0)
        {
          spObject.SPList = K2SPFunctions.Shared.GetList(spObject, sharePointList);
          spObject.SPFolder = K2SPFunctions.Shared.GetListFolder(spObject, sharePointList, sharePointFolder);
        }
        else
        {
          spObject.SPList = K2SPFunctions.Shared.GetList(spObject, sharePointList);
          _pagesLibrary = true;
        }

        try
        {
          spObject.SPContentType = spObject.SPList.ContentTypes[sharePointContentType];
          K2SPListItem _k2SPListItem = null;
          int _itemId = 0;
          XmlDocument _xmldoc = new XmlDocument();
          _xmldoc.XmlResolver = null;

          _xmldoc.LoadXml(xml);
          XmlNode _nodeReusableContent = _xmldoc.SelectSingleNode(@"//SharePointReusableContent");

          bool _foundItem = false;
          if (!_pagesLibrary)
          {
            SPQuery _spQuery = new SPQuery();
            _spQuery.Folder = spObject.SPFolder;
            foreach (SPListItem _spListItem in spObject.SPWeb.Lists[spObject.SPFolder.ParentListId].GetItems(_spQuery))
            {
              try
              {
                if (int.TryParse(_nodeReusableContent.SelectSingleNode(@"ItemID").InnerText, out _itemId))
                {
                  if (_spListItem.ID == _itemId)
                  {
                    _k2SPListItem = K2SPListItem.CreateObject(_spListItem);
                    _foundItem = true;
                  }
                }

                if (_foundItem)
                {
                  spObject.SPListItem = spObject.SPList.GetItemByUniqueId(_k2SPListItem.UniqueID);
                }
              }
              catch { }
            }

            if (!_foundItem)
            {
              logger.LogError(SourceTypes.COMMON, "K2SPPublishingServiceFunctions::GetReusableContentListItem", K2SPPublishingResources.errorListItemNotFound.Replace("{0}", _nodeReusableContent.SelectSingleNode(@"ItemID").InnerText));
              throw new Exception(K2SPPublishingResources.errorListItemNotFound.Replace("{0}", _nodeReusableContent.SelectSingleNode(@"ItemID").InnerText));
            }
          }
          else
          {
            try
            {
              if (int.TryParse(_nodeReusableContent.SelectSingleNode(@"ItemID").InnerText, out _itemId))
              {
                _k2SPListItem = K2SPListItemsFunctions.GetListItemFromListNameListItemId(spObject, sharePointList, _itemId, ChildObjectTypes.False);
                _foundItem = true;
              }

              spObject.SPListItem = spObject.SPList.GetItemByUniqueId(_k2SPListItem.UniqueID);
            }
            catch
            {
              logger.LogError(SourceTypes.COMMON, "K2SPPublishingServiceFunctions::GetReusableContentListItem", K2SPPublishingResources.errorListItemNotFound.Replace("{0}", _nodeReusableContent.SelectSingleNode(@"ItemID").InnerText));
              throw new Exception(K2SPPublishingResources.errorListItemNotFound.Replace("{0}", _nodeReusableContent.SelectSingleNode(@"ItemID").InnerText));
            }
          }
        }
        catch
        {
          logger.LogError(SourceTypes.COMMON, "K2SPPublishingServiceFunctions::GetReusableContentListItem", K2SPPublishingResources.errorContentTypeNotAllowed.Replace("{0}", sharePointContentType));
          throw new Exception(K2SPPublishingResources.errorContentTypeNotAllowed.Replace("{0}", sharePointContentType));
        }
      }
      catch
      {
        logger.LogError(SourceTypes.COMMON, "K2SPPublishingServiceFunctions::GetReusableContentListItem", K2SPPublishingResources.errorContentTypesNotAllowed.Replace("{0}", sharePointContentType));
        throw new Exception(K2SPPublishingResources.errorContentTypesNotAllowed.Replace("{0}", sharePointContentType));
      }
    }

    #endregion

    #region [UpdateReusableContent]

    /// <summary>
    /// Updates a reusable content item found by the ItemID in the XML: Comments, ContentCategory,
    /// content type and the content field named after the content type. Title and the automatic
    /// update flag are not written.
    /// </summary>
    public static void UpdateReusableContent(SPObject spObject, string sharePointSite, string sharePointList, string sharePointFolder, string sharePointContentType, string xml)
    {
      Logger logger = new Logger();
      K2SPSecurityFunctions k2secure = new K2SPSecurityFunctions();
      k2secure.ImpersonateContextualUser();

      XmlDocument _xmldoc = new XmlDocument();
      _xmldoc.XmlResolver = null;

      XmlNode _nodePageLayout = null;
      try
      {
        _xmldoc.LoadXml(xml);
        _nodePageLayout = _xmldoc.SelectSingleNode(@"//SharePointReusableContent");

        // Must run before the assignments below, since it loads SPListItem and SPContentType into
        // spObject.
        GetReusableContentListItem(spObject, sharePointSite, sharePointList, sharePointFolder, sharePointContentType, xml);

        spObject.SPListItem["Comments"] = _nodePageLayout.SelectSingleNode(@"Comment").InnerText;
        spObject.SPListItem["ContentCategory"] = _nodePageLayout.SelectSingleNode(@"Category").InnerText;
        spObject.SPListItem["ContentType"] = spObject.SPContentType;
        spObject.SPListItem["ContentTypeId"] = spObject.SPContentType.Id;
        spObject.SPListItem[spObject.SPContentType.Name] = _nodePageLayout.SelectSingleNode(@"Content").InnerText;
        spObject.SPListItem.Update();
      }
      catch
      {
        // Any failure is logged and raised with the item-not-found message naming the ItemID from
        // the XML.
        logger.LogError(SourceTypes.COMMON, "K2SPPublishingServiceFunctions::GetReusableContentListItem", K2SPPublishingResources.errorListItemNotFound.Replace("{0}", _nodePageLayout.SelectSingleNode(@"ItemID").InnerText));
        throw new Exception(K2SPPublishingResources.errorListItemNotFound.Replace("{0}", _nodePageLayout.SelectSingleNode(@"ItemID").InnerText));
      }

      k2secure.Close();
      k2secure = null;
    }

    #endregion

    #region [private helpers]

    #region [CreateSharePointFileName]

    /// <summary>
    /// Joins site, list and file with "/" separators. Example: ("S", "Pages", "a.ASPX") gives
    /// "S/Pages/a.ASPX"; with "S/" the site is taken as is and the result is the same.
    /// </summary>
    private static string CreateSharePointFileName(string sharePointSite, string sharePointList, string sharePointFile)
    {
      string sharePointFileName = string.Empty;
      // The site is written when it ends with "/", or when the list does not start with "/".
      if (!sharePointSite.EndsWith("/"))
      {
        if (!sharePointList.StartsWith("/"))
          sharePointFileName = sharePointSite + "/";
      }
      else
      {
        sharePointFileName = sharePointSite;
      }

      // Likewise the list is written when it ends with "/", or when the file does not start with
      // "/"; the file is always appended last.
      if (!sharePointList.EndsWith("/"))
      {
        if (!sharePointFile.StartsWith("/"))
          sharePointFileName = sharePointFileName + sharePointList + "/";
      }
      else
      {
        sharePointFileName += sharePointList;
      }

      sharePointFileName += sharePointFile;
      return sharePointFileName;
    }

    /// <summary>
    /// Four-part form with a folder between list and file, each part following the same rule: ("S",
    /// "Docs", "Drafts", "b.docx") gives "S/Docs/Drafts/b.docx".
    /// </summary>
    private static string CreateSharePointFileName(string sharePointSite, string sharePointList, string sharePointFolder, string sharePointFile)
    {
      string sharePointFileName = string.Empty;
      if (!sharePointSite.EndsWith("/"))
      {
        if (!sharePointList.StartsWith("/"))
          sharePointFileName = sharePointSite + "/";
      }
      else
      {
        sharePointFileName = sharePointSite;
      }

      if (!sharePointList.EndsWith("/"))
      {
        if (!sharePointFolder.StartsWith("/"))
          sharePointFileName = sharePointFileName + sharePointList + "/";
      }
      else
      {
        sharePointFileName += sharePointList;
      }

      if (!sharePointFolder.EndsWith("/"))
      {
        if (!sharePointFile.StartsWith("/"))
          sharePointFileName = sharePointFileName + sharePointFolder + "/";
      }
      else
      {
        sharePointFileName += sharePointFolder;
      }

      sharePointFileName += sharePointFile;
      return sharePointFileName;
    }
    #endregion

    #region [Fix_ROLLUPIMAGE]
    /// <summary>
    /// Removes the Hyperlink and OpenHyperlinkInNewWindow properties, matched ignoring case, from
    /// every field named PublishingRollupImage, changing the passed list in place.
    /// </summary>
    internal static void Fix_ROLLUPIMAGE(List<K2SPPageField> K2SPPageFieldCollection)
    {
      // Both loops run backwards so that removing an entry does not shift the indices still to be
      // visited.
      for (int i = K2SPPageFieldCollection.Count - 1; i >= 0; i--)
      {
        K2SPPageField _k2SPPageField = K2SPPageFieldCollection[i];
        if (_k2SPPageField.Name.ToUpper() == "PUBLISHINGROLLUPIMAGE")
        {
          for (int j = _k2SPPageField.Properties.Count - 1; j >= 0; j--)
          {
            K2SPPageFieldProperty _k2SPPageFieldProperty = new K2SPPageFieldProperty();
            _k2SPPageFieldProperty = _k2SPPageField.Properties[j];

            // A property with a null Name throws on ToUpper and is skipped by the empty catch.
            try
            {
              if (_k2SPPageFieldProperty.Name.ToUpper() == "HYPERLINK")
                _k2SPPageField.Properties.Remove(_k2SPPageFieldProperty);

              if (_k2SPPageFieldProperty.Name.ToUpper() == "OPENHYPERLINKINNEWWINDOW")
                _k2SPPageField.Properties.Remove(_k2SPPageFieldProperty);

            }
            catch { }
          }
        }
      }
    }
    #endregion

    #endregion

  }
}
