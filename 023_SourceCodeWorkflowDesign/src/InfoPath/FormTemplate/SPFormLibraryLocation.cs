using System;
using System.IO;
using System.Net;
using System.Web.Services.Protocols;
using SourceCode.SharePoint.WebServices;
using SourceCode.Workflow.Design.InfoPath.FormTemplate.Resources;

namespace SourceCode.Workflow.Design.InfoPath.FormTemplate
{
  /// <summary>
  /// Represent the XSN file location on a SharePoint Web server Form Library.
  /// </summary>
  public class SPFormLibraryLocation : XsnLocation
  {
    private string _siteUrl = string.Empty;
    private string _formLibraryTitle = string.Empty;
    private string _contentTypeName = string.Empty;
    private string _contentTypeID = string.Empty;
    private bool? _openInWeb;

    /// <summary>
    /// Initializes a new instance of the <see cref="SPFormLibraryLocation"/> class for the specified path information for an XSN file.
    /// </summary>
    /// <param name="siteUrl">The site URL.</param>
    /// <param name="formLibraryTitle">The process record form library title.</param>
    /// <param name="contentTypeName">Name of the content type.</param>
    /// <param name="credentials">The credentials.</param>
    /// <param name="contentTypeID">The ContentType ID for the Form.</param>
    /// <exception cref="T:System.ArgumentNullException"><paramref name="siteUrl"/>, <paramref name="formLibraryTitle"/>, <paramref name="contentTypeName"/>, or <paramref name="credentials"/> are <null/>.</exception>
    /// <exception cref="T:System.ArgumentException">Invalid URL format of <paramref name="siteUrl"/>. Web URL shoud be empty as the root site, or start with "/sites/" or "/teams/".</exception>
    /// <exception cref="T:System.NullReferenceException">Unable to create a path for specified <paramref name="formLibraryTitle"/> and <paramref name="contentTypeName"/>.</exception>
    /// <exception cref="T:Microsoft.SharePoint.SPException">Invalid <paramref name="formLibraryTitle"/> or <paramref name="contentTypeName"/>.</exception>
    public SPFormLibraryLocation(string siteUrl, string formLibraryTitle, string contentTypeName, CredentialCache credentials, string contentTypeID = null)
    {
      ValidateArguments(siteUrl, formLibraryTitle, contentTypeName, credentials);

      _siteUrl = siteUrl;
      _formLibraryTitle = formLibraryTitle;
      _contentTypeName = contentTypeName;
      _contentTypeID = contentTypeID;

      Credentials = credentials;
      // Resolving the template URL needs a round trip to the server. Any failure is swallowed, so
      // construction succeeds even when the site is unreachable, and Path then throws on first
      // read until Validate succeeds.
      try
      {
        this.Validate();
      }
      catch
      {
      }
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="SPFormLibraryLocation"/> class for specified path information of an XSN file and whether to browser enable the XSN file or not.
    /// </summary>
    /// <param name="siteUrl">The site URL.</param>
    /// <param name="formLibraryTitle">The process record form library title.</param>
    /// <param name="browserEnable">Initial browser enable configuration.</param>
    /// <param name="openInWeb">The openInWeb parameter.  If set to true, the form is opened on the server, else it is opened in the local client machine. Null sets nothing explicitly.</param>
    /// <param name="credentials">The credentials.</param>
    /// <param name="fileName">Name of the file.</param>
    /// <exception cref="T:System.ArgumentNullException"><paramref name="siteUrl"/>, <paramref name="formLibraryTitle"/>, or <paramref name="credentials"/> are <null/>.</exception>
    /// <exception cref="T:System.ArgumentException">Invalid URL format of <paramref name="siteUrl"/>, or <paramref name="formLibraryTitle"/> does have file name using pattern as "library_title/file_name".</exception>
    /// <exception cref="T:System.NullReferenceException">Unable to create a path for specified <paramref name="formLibraryTitle"/>. </exception>
    /// <exception cref="T:Microsoft.SharePoint.SPException">Invalid <paramref name="formLibraryTitle"/>.</exception>
    public SPFormLibraryLocation(string siteUrl, string formLibraryTitle, bool browserEnable, bool?  openInWeb, CredentialCache credentials, string fileName)
    {
      // The content type name is fixed as "Form" for this constructor, and the same value is
      // stored below.
      ValidateArguments(siteUrl, formLibraryTitle, "Form", credentials);

      _siteUrl = siteUrl;
      _formLibraryTitle = formLibraryTitle;
      _contentTypeName = "Form";
      _openInWeb = openInWeb;

      // The browser-enable flag must be set before any later UpdateFile call, because that call
      // sends it with the upload.
      SetBrowserEnable(browserEnable);
      Credentials = credentials;


      // The path is built from the library URL reported by the server plus the file name, so
      // constructing the object makes a web service call. fileName must end in .xsn, or SetPath
      // throws.
      SetPath(Utilities.CombineWebPaths(GetFormLibraryUrl(), fileName), true);
    }

    /// <summary>
    /// Gets the XSN site URL.
    /// </summary>
    /// <value>The URL of the site where the form is published to.</value>
    public string SiteUrl
    {
      get { return _siteUrl; }
    }

    /// <summary>
    /// Gets the title of the form library.
    /// </summary>
    /// <value>The form library title.</value>
    public string FormLibraryTitle
    {
      get { return _formLibraryTitle; }
    }

    /// <summary>
    /// Gets the name of the content type.
    /// </summary>
    /// <value>The Content Type name associated with the form.</value>
    public string ContentTypeName
    {
      get { return _contentTypeName; }
    }

    /// <summary>
    /// Gets the ID of the content type.
    /// </summary>
    /// <value>The ContentType ID for the Form.</value>
    public string ContentTypeID
    {
      get { return _contentTypeID; }
    }

    /// <summary>
    /// Validates this instance's path, credentials by checking the site, process record library existence.
    /// Then sets proper path.
    /// </summary>
    /// <exception cref="T:System.NullReferenceException">
    /// Unable to create a path for specified formLibraryTitle and contentTypeName. 
    /// Credentials is null. 
    /// <see cref="XsnLocation.Credentials" />
    /// </exception>
    /// <exception cref="T:System.UnauthorizedAccessException">Specified credentails cannot access the site.</exception>
    /// <exception cref="T:Microsoft.SharePoint.SPException">Invalid formLibraryTitle or contentTypeName.</exception>
    internal override void Validate()
    {
      // Asks the server for the template file URL, which may differ from any path supplied
      // earlier, and replaces Path with it.
      string fullUrl = GetFullFileUrl(SiteUrl, FormLibraryTitle, ContentTypeName, Credentials, ContentTypeID);
      SetPath(fullUrl, true);
    }

    /// <summary>
    /// Validates the specified site URL, form library title, content type name, and credentials. 
    /// By checking the existence of their respective SharePoint site, form library, and content type
    /// </summary>
    /// <param name="siteUrl">The site URL.</param>
    /// <param name="formLibraryTitle">The process record form library title.</param>
    /// <param name="contentTypeName">Name of the content type.</param>
    /// <param name="credentials">The credentials.</param>
    /// <param name="contentTypeID">The ContentType ID for the Form.</param>
    /// <exception cref="T:System.ArgumentNullException"><paramref name="siteUrl"/>, <paramref name="formLibraryTitle"/>, or <paramref name="credentials"/> are <null/>.</exception>
    /// <exception cref="T:System.ArgumentException">Invalid URL format of <paramref name="siteUrl"/>.</exception>
    /// <exception cref="T:System.NullReferenceException">Unable to create a path for specified <paramref name="formLibraryTitle"/> and <paramref name="contentTypeName"/>. </exception>
    /// <exception cref="T:System.UnauthorizedAccessException">Specified credentails cannot access the site.</exception>
    public static void Validate(string siteUrl, string formLibraryTitle, string contentTypeName, CredentialCache credentials, string contentTypeID = null)
    {
      ValidateArguments(siteUrl, formLibraryTitle, contentTypeName, credentials);

      string fullUrl = GetFullFileUrl(siteUrl, formLibraryTitle, contentTypeName, credentials, contentTypeID);
      // Checks that the URL returned by the server is a well-formed absolute URL ending in a .xsn
      // file name.
      ValidatePathFormat(fullUrl, true);
    }
  
    /// <summary>
    /// Downloads this XSN file to specified destination path.
    /// </summary>
    /// <param name="destinationPath">The destination path.</param>
    /// <exception cref="T:System.ArgumentNullException"><paramref name="destinationPath"/> is <null/>.</exception>
    /// <exception cref="T:System.ArgumentException">Invalid <paramref name="destinationPath"/>.</exception>
    /// <exception cref="T:System.NullReferenceException">Credentials is null. <see cref="XsnLocation.Credentials" />.</exception>
    /// <exception cref="T:System.UnauthorizedAccessException">Specified credentails cannot access the site.</exception>
    /// <exception cref="T:Microsoft.SharePoint.SPException">Invalid formLibraryTitle or contentTypeName.</exception>
    /// <exception cref="T:System.IO.IOException"><paramref name="destinationPath"/> is not valid or access denied.</exception>
    internal override void DownloadFile(string destinationPath)
    {
      SetDownloadedPath(destinationPath);

      byte[] formTemplateData = null;
      // The file is fetched through the files web service by its full URL, not by a plain HTTP
      // GET.
      using (K2SPFiles filesWS = InitializeFilesWs(SiteUrl, Credentials))
      {
        formTemplateData = filesWS.GetInfoPathFormTemplate(Path);
        filesWS.Dispose();
      }

      // FileMode.Create truncates any existing file at the destination. A null formTemplateData
      // makes the Write call throw.
      using (FileStream fileStream = new FileStream(destinationPath, FileMode.Create, FileAccess.ReadWrite))
      {
        fileStream.Write(formTemplateData, 0, formTemplateData.Length);
        fileStream.Close();
      }
    }

    /// <summary>
    /// Updates the content of a file at this location.
    /// </summary>
    /// <param name="sourcePath">The source path.</param>
    /// <param name="publishExceptions">The publish exceptions.</param>
    /// <exception cref="T:System.IO.FileNotFoundException">File is not found.</exception>
    /// <exception cref="T:System.ArgumentNullException"><paramref name="sourcePath"/> is <null/>.</exception>
    /// <exception cref="T:System.UnauthorizedAccessException">Specified credentails cannot access the file or location.</exception>
    /// <exception cref="T:System.NullReferenceException"><see cref="XsnLocation.Credentials" /> is null. Use <see cref="XsnLocation.Credentials" /> to set up a valid credentials.</exception>
    /// <exception cref="T:Microsoft.SharePoint.SPException">Invalid formLibraryTitle or contentTypeName.</exception>
    /// <exception cref="T:System.IO.IOException"><paramref name="sourcePath"/> is not valid or access denied.</exception>
    internal override void UpdateFile(string sourcePath, ref PublishExceptionCollection publishExceptions)
    {
      //Upload on Files WS
      byte[] fileContent = null;
      using (FileStream fileStream = new FileStream(sourcePath, FileMode.Open))
      {
        fileContent = new byte[fileStream.Length];
        // A single Read call is trusted to fill the whole buffer of the file's length. Reading
        // from a local file normally does this.
        fileStream.Read(fileContent, 0, fileContent.Length);
        fileStream.Close();
      }
      using (K2SPFiles filesWS = InitializeFilesWs(SiteUrl, Credentials))
      {
        // Uploads with the current BrowserEnable flag, so the upload carries the setting chosen at
        // construction.
        filesWS.UploadInfoPathFormTemplate(Path, fileContent, BrowserEnable);
        filesWS.Dispose();
      }

      //Call Form Service for browser enabling
      using (WebserviceFactory webserviceFactory = new WebserviceFactory(SiteUrl, Credentials))
      {
        K2SPFormsServices formsServicesWS = new K2SPFormsServices();
        webserviceFactory.SetWebserviceProperties(formsServicesWS, Utilities.K2SPFormServicesWsUrl);
        // A failure to browser-enable is downgraded to a warning in publishExceptions so that the
        // upload already made is kept. Only a SoapException is caught; other failures propagate.
        try
        {
          formsServicesWS.BrowserEnableInfoPathFormTemplate(Path);
        }
        catch (SoapException soapEx)
        {
          //Log warning error as publish exception for user notification.
          publishExceptions.Add(new PublishException(PublishAction.BrowserEnableForms, PublishExceptionLevel.Warning, soapEx));
        }
      }

      //Invoke DocumentLibraries add form template (in case form template does not exists on the process record library).
      //DocumentLibraries can also browser-disable the form.
      using (K2SPDocumentLibraries documentLibrariesWS = InitializeDocumentLibraryWs(SiteUrl, Credentials))
      {
        // When openInWeb is null the form is attached with both flags false, leaving the
        // open-in-browser setting alone. Otherwise the value is applied and the final true marks
        // it as explicitly set.
        if (!_openInWeb.HasValue)
        {
          documentLibrariesWS.AddFormTemplateToFormLibrary(_formLibraryTitle, _contentTypeName, Path, false, false);
        }
        else
        {
          documentLibrariesWS.AddFormTemplateToFormLibrary(_formLibraryTitle, _contentTypeName, Path, _openInWeb.Value, true);
        }
        documentLibrariesWS.Dispose();
      }
    }

    /// <summary>
    /// Gets the path for a xsn file.
    /// </summary>
    /// <param name="siteUrl">The site URL where the xsn file is published.</param>
    /// <param name="formLibraryTitle">The form library title on the site.</param>
    /// <param name="contentTypeName">Name of the content type in the form library.</param>
    /// <param name="credentials">The credentials to access the xsn file.</param>
    /// <returns>The Path of the xsn file.</returns>
    /// <exception cref="T:System.ArgumentNullException"><paramref name="siteUrl"/>, <paramref name="formLibraryTitle"/>, or <paramref name="credentials"/> are <null/>.</exception>
    /// <exception cref="T:System.ArgumentException">Invalid URL format of <paramref name="siteUrl"/>.</exception>
    /// <exception cref="T:System.NullReferenceException">Credentials is null. <see cref="XsnLocation.Credentials" />. </exception>
    /// <exception cref="T:Microsoft.SharePoint.SPException">Invalid formLibraryTitle or contentTypeName.</exception>
    public static string GetPath(string siteUrl, string formLibraryTitle, string contentTypeName, CredentialCache credentials)
    {
      ValidateArguments(siteUrl, formLibraryTitle, contentTypeName, credentials);

      return GetFullFileUrl(siteUrl, formLibraryTitle, contentTypeName, credentials);
    }
    
    /// <summary>
    /// Gets url of the process record form library.
    /// </summary>
    /// <exception cref="T:System.ArgumentNullException"> <see cref="XsnLocation.Credentials" /> is <null/>.</exception>
    /// <exception cref="T:System.NullReferenceException">Invalid site URL or <see cref="XsnLocation.Credentials" />.</exception>
    /// <exception cref="T:Microsoft.SharePoint.SPException">Invalid formLibraryTitle.</exception>
    /// <returns> The URL of the form library.</returns>
    internal string GetFormLibraryUrl()
    {
      using (K2SPDocumentLibraries documentLibrariesWS = InitializeDocumentLibraryWs(_siteUrl, Credentials))
      {
        string formLibraryUrl = documentLibrariesWS.GetFormLibraryUrl(_formLibraryTitle);
        documentLibrariesWS.Dispose();
        return formLibraryUrl;
      }
    }

    private static void ValidateArguments(string siteUrl, string formLibraryTitle, string contentTypeName, CredentialCache credentials)
    {
      if (string.IsNullOrEmpty(siteUrl))
      {
        throw new ArgumentNullException("siteUrl");
      }
      // Unescaping before escaping makes both already-encoded and raw URLs (for example ones
      // containing "%20" or spaces) pass the same absolute-URI test.
      if (!Uri.IsWellFormedUriString(Uri.EscapeUriString(Uri.UnescapeDataString(siteUrl)), UriKind.Absolute))
      {
        throw new ArgumentException(Resource.errorInvalidUrl);
      }

      if (string.IsNullOrEmpty(formLibraryTitle))
      {
        throw new ArgumentNullException("formLibraryTitle");
      }

      if (string.IsNullOrEmpty(contentTypeName))
      {
        throw new ArgumentNullException("contentTypeName");
      }

      if (credentials == null)
      {
        throw new ArgumentNullException("credentials");
      }
    }

    /// <summary>
    /// contentTypeID may be null. It is passed to the server unchanged along with the content type
    /// name.
    /// </summary>
    private static string GetFullFileUrl(string siteUrl, string formLibraryTitle, string contentTypeName, CredentialCache credentials, string contentTypeID = null)
    {
      using (K2SPDocumentLibraries documentLibrariesWS = InitializeDocumentLibraryWs(siteUrl, credentials))
      {
        string url = documentLibrariesWS.GetFormLibraryTemplateFileUrl2(formLibraryTitle, contentTypeName, contentTypeID);
        documentLibrariesWS.Dispose();
        return url;
      }
    }

    /// <summary>
    /// The factory is disposed once it has configured the service. The returned proxy is owned and
    /// disposed by the caller.
    /// </summary>
    private static K2SPDocumentLibraries InitializeDocumentLibraryWs(string siteUrl, CredentialCache credentials)
    {
      Utilities.SetCredentials(credentials, siteUrl);
      K2SPDocumentLibraries documentLibrariesWS = new K2SPDocumentLibraries();
      using (WebserviceFactory webserviceFactory = new WebserviceFactory(siteUrl, credentials))
      {
        webserviceFactory.SetWebserviceProperties(documentLibrariesWS, Utilities.K2SPDocumentLibrariesWsUrl);
      }
      return documentLibrariesWS;
    }

    /// <summary>
    /// Same ownership rule as InitializeDocumentLibraryWs: the caller disposes the returned proxy.
    /// </summary>
    private static K2SPFiles InitializeFilesWs(string siteUrl, CredentialCache credentials)
    {
      Utilities.SetCredentials(credentials, siteUrl);
      K2SPFiles filesWS = new K2SPFiles();
      using (WebserviceFactory webserviceFactory = new WebserviceFactory(siteUrl, credentials))
      {
        webserviceFactory.SetWebserviceProperties(filesWS, Utilities.K2SPFilesWsUrl);
      }
      return filesWS;
    }
  }
}
