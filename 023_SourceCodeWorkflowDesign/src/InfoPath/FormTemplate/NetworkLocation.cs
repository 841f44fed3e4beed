using System;
using System.IO;
using System.Net;
using System.Text;
using SourceCode.Workflow.Design.InfoPath.FormTemplate.Resources;

namespace SourceCode.Workflow.Design.InfoPath.FormTemplate
{
  /// <summary>
  /// Represent the XSN file location on web server or shared folder.
  /// </summary>
  public class NetworkLocation : XsnLocation
  {
    /// <summary>
    /// Fixed in the constructor from the path's form and never changed afterwards, so every later
    /// download, upload and check follows the branch chosen here.
    /// </summary>
    private bool _isWebLocation;
    /// <summary>
    /// Stays empty unless the three-argument constructor supplies a value. Nothing in this class
    /// reads it except the property.
    /// </summary>
    private string _alternateAccessPath = string.Empty;
    /// <summary>
    /// Defaults to true for the one-argument constructor. It is passed into InitializeWebClient,
    /// which does not use it when building the client.
    /// </summary>
    private bool _isIntegratedAuthentication = true;

    /// <summary>
    /// Initializes a new instance of the <see cref="NetworkLocation"/> class for the specified path.
    /// </summary>
    /// <param name="path">
    /// The location of the xsn file. Can be a file path format (W:\sub1\test.xsn) or a URL format (http://%server%/subsite1/Forms/sub1/test.xsn)
    /// </param>
    /// <exception cref="T:System.ArgumentNullException"><paramref name="path"/> is <null/>.</exception>
    /// <exception cref="T:System.ArgumentException"><paramref name="path"/> has invalid formatting or does not represent a xsn file.</exception>
    /// <exception cref="T:System.NullReferenceException"><see cref="XsnLocation.Credentials" /> is null. Use <see cref="XsnLocation.Credentials" /> to set up a valid credentials.</exception>
    /// <exception cref="T:System.IO.FileNotFoundException">File is not found.</exception>    
    /// <exception cref="T:System.UnauthorizedAccessException">Specified credentails cannot access the file.</exception>
    public NetworkLocation(string path)
      : base(path)
    {
      // The path counts as a web location when, after unescaping and re-escaping, it parses as an
      // absolute URI. A drive or UNC path such as W:\sub1\test.xsn is not a well-formed absolute
      // URI string here, so it falls to the file system branch.
      _isWebLocation = Uri.IsWellFormedUriString(Uri.EscapeUriString(Uri.UnescapeDataString(Path)), UriKind.Absolute);
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="NetworkLocation"/> class for the specified path and web authentication.
    /// </summary>
    /// <param name="path">The location of the xsn file. Can be a file path format (W:\sub1\test.xsn) or a URL format (http://%server%/subsite1/Forms/sub1/test.xsn)</param>
    /// <param name="isIntegratedAuthentication">true if it is integrated authentication; false otherwise.</param>
    /// <exception cref="T:System.ArgumentNullException"><paramref name="path"/> is <null/>.</exception>
    /// <exception cref="T:System.ArgumentException"><paramref name="path"/> has invalid formatting or does not represent a xsn file.</exception>
    /// <exception cref="T:System.NullReferenceException"><see cref="XsnLocation.Credentials" /> is null. Use <see cref="XsnLocation.Credentials" /> to set up a valid credentials.</exception>
    /// <exception cref="T:System.IO.FileNotFoundException">File is not found.</exception>    
    /// <exception cref="T:System.UnauthorizedAccessException">Specified credentails cannot access the file.</exception>
    public NetworkLocation(string path, bool isIntegratedAuthentication)
      : base(path)
    {
      _isWebLocation = Uri.IsWellFormedUriString(Uri.EscapeUriString(Uri.UnescapeDataString(Path)), UriKind.Absolute);
      // The base constructor has already validated the path format and the .xsn extension before
      // this runs.
      _isIntegratedAuthentication = isIntegratedAuthentication;
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="NetworkLocation"/> class for the specified path and web authentication with alternate access path.
    /// </summary>
    /// <param name="path">The location of the xsn file for authoring. Can be a file path format (W:\sub1\test.xsn) or a URL format (http://%server%/subsite1/Forms/sub1/test.xsn)</param>
    /// <param name="alternateAccessPath">The location of the xsn file for runtime. Can be a file path format (W:\sub1\test.xsn) or a URL format (http://%server%/subsite1/Forms/sub1/test.xsn)</param>
    /// <param name="isIntegratedAuthentication">true if it is integrated authentication; false otherwise.</param>
    /// <exception cref="T:System.ArgumentNullException"><paramref name="path"/> is <null/>.</exception>
    /// <exception cref="T:System.ArgumentException"><paramref name="path"/> has invalid formatting or does not represent a xsn file.</exception>
    /// <exception cref="T:System.NullReferenceException"><see cref="XsnLocation.Credentials" /> is null. Use <see cref="XsnLocation.Credentials" /> to set up a valid credentials.</exception>
    /// <exception cref="T:System.IO.FileNotFoundException">File is not found.</exception>    
    /// <exception cref="T:System.UnauthorizedAccessException">Specified credentials cannot access the file.</exception>
    public NetworkLocation(string path, string alternateAccessPath, bool isIntegratedAuthentication)
      : this(path, isIntegratedAuthentication)
    {
      // Not validated here, so it may be null or any string.
      _alternateAccessPath = alternateAccessPath;
    }

    /// <summary>
    /// Gets a value indicating whether location is a web location.
    /// </summary>
    /// <value>
    /// true if the location is a web location; otherwise, false.
    /// </value>
    /// <remarks>Web location is the path that begins with HTTP or HTTPS</remarks>
    public bool IsWebLocation
    {
      get { return _isWebLocation; }
    }

    /// <summary>
    /// Gets the alternate access path.
    /// </summary>
    /// <value>The alternate access path.</value>
    /// <remarks>A public URL path which is used to view an InfoPath Form.</remarks>
    public string AlternateAccessPath
    {
      get { return _alternateAccessPath; }
    }

    /// <summary>
    /// Validates this instance's path, credentials, by checking the file existence.
    /// </summary>
    /// <exception cref="T:System.NullReferenceException"><see cref="XsnLocation.Credentials" /> is null. Use <see cref="XsnLocation.Credentials" /> to set up a valid credentials.</exception>
    /// <exception cref="T:System.IO.FileNotFoundException">File is not found.</exception>
    /// <exception cref="T:System.UnauthorizedAccessException">Specified credentails cannot access the file.</exception>
    internal override void Validate()
    {
      if (IsWebLocation)
      {
        // Credentials throws NullReferenceException when they have not been set, so a web location
        // must get credentials before Validate is called.
        Validate(Path, Credentials, _isIntegratedAuthentication);
      }
      else
      {
        // File system checks use the caller's own Windows identity, so credentials are
        // deliberately not read and may still be unset.
        Validate(Path, null, _isIntegratedAuthentication);
      }
    }

    /// <summary>
    /// Validates the specified path, credentials, by checking the file existence.
    /// </summary>
    /// <param name="path">The location of the xsn file. Can be a file path format (W:\sub1\test.xsn) or a URL format (http://%server%/subsite1/Forms/sub1/test.xsn)</param>
    /// <param name="credentials">The credentials.</param>
    /// <param name="isIntegratedAuthentication">if set to <c>true</c> [is integrated authentication].</param>
    /// <exception cref="T:System.ArgumentNullException"><see cref="XsnLocation.Credentials" /> is null.</exception>
    /// <exception cref="T:System.IO.FileNotFoundException">File is not found.</exception>
    /// <exception cref="T:System.UnauthorizedAccessException">Specified credentials cannot access the file.</exception>
    public static void Validate(string path, CredentialCache credentials, bool isIntegratedAuthentication)
    {
      // Format is checked as a file path (isWebPath false) even for URLs, so only a file name with
      // a .xsn extension is required at this point.
      ValidatePathFormat(path, false);
      // Same web-versus-file test as the constructor, applied to the argument rather than to an
      // instance.
      if (Uri.IsWellFormedUriString(Uri.EscapeUriString(Uri.UnescapeDataString(path)), UriKind.Absolute))
      {
        WebServerFileExists(path, credentials, isIntegratedAuthentication);
      }
      else
      {
        FileSystemFileExists(path);
      }
    }

    private static void FileSystemFileExists(string path)
    {
      if (!File.Exists(path))
      {
        throw new FileNotFoundException(Resource.errorXsnFileNotExist);
      }
    }

    private static void WebServerFileExists(string path, CredentialCache credentials, bool isIntegratedAuthentication)
    {
      // Checked explicitly because the static entry point can be called directly with null,
      // bypassing the Credentials property guard.
      if (credentials == null)
      {
        throw new ArgumentNullException("credentials");
      }

      WebClient webClient = null;
      try
      {
        webClient = InitializeWebClient(credentials, path, isIntegratedAuthentication);
        // Opening the stream and disposing it at once only proves that the URL can be read with
        // these credentials. No content is consumed.
        using (Stream stream = webClient.OpenRead(path))
        {

        }
      }
      catch (Exception ex)
      {
        // A "not found" failure is detected by looking for that text in the message, which keeps a
        // missing file distinct from other failures such as access denied, rethrown unchanged
        // below. This depends on the message wording, so a localised message would fall through to
        // the plain rethrow.
        if (ex.Message.ToLower().Contains("not found"))
        {
          throw new FileNotFoundException(Resource.errorXsnFileNotExist);
        }
        throw;
      }
      finally
      {
        if (webClient != null)
        {
          webClient.Dispose();
        }
      }
    }

    /// <summary>
    /// Download the file to specified destination path.
    /// </summary>
    /// <param name="destinationPath">The destination path.</param>
    /// <exception cref="T:System.ArgumentNullException"><paramref name="destinationPath"/> is <null/>.</exception>
    /// <exception cref="T:System.ArgumentException">Invalid <paramref name="destinationPath"/>.</exception>
    /// <exception cref="T:System.NullReferenceException"><see cref="XsnLocation.Credentials" /> is null. Use <see cref="XsnLocation.Credentials" /> to set up a valid credentials.</exception>
    /// <exception cref="T:System.IO.FileNotFoundException">File is not found.</exception>
    /// <exception cref="T:System.UnauthorizedAccessException">Specified credentials cannot access the file or location.</exception>    
    /// <exception cref="T:System.IO.IOException"><paramref name="destinationPath"/> is not valid or access denied.</exception>
    /// <exception cref="T:Microsoft.SharePoint.SPException">SharePoint specific exception.</exception>
    /// <exception cref="T:System.Exception">Other thrown exception.</exception>
    internal override void DownloadFile(string destinationPath)
    {
      if (string.IsNullOrEmpty(destinationPath))
      {
        throw new ArgumentNullException("destinationPath");
      }
      // Recorded before the copy starts, so DownloadedPath points at the destination even if the
      // copy then fails.
      SetDownloadedPath(destinationPath);

      if (_isWebLocation)
      {
        DownloadFromUrl(destinationPath);
      }
      else
      {
        DownloadFromFilePath(destinationPath);
      }
    }

    /// <summary>
    /// Download the XSN from a UNC path.
    /// </summary>
    /// <param name="destinationPath">The destination path.</param>
    /// <exception cref="T:System.ArgumentNullException"><paramref name="destinationPath"/> is <null/>.</exception>
    /// <exception cref="T:System.ArgumentException">Invalid <paramref name="destinationPath"/>.</exception>
    /// <exception cref="T:System.NullReferenceException"><see cref="XsnLocation.Credentials" /> is null. Use <see cref="XsnLocation.Credentials" /> to set up a valid credentials.</exception>
    /// <exception cref="T:System.IO.FileNotFoundException">File is not found.</exception>
    /// <exception cref="T:System.UnauthorizedAccessException">Specified credentials cannot access the file or location.</exception>    
    /// <exception cref="T:System.IO.IOException"><paramref name="destinationPath"/> is not valid or access denied.</exception>
    private void DownloadFromFilePath(string destinationPath)
    {
      // Overwrites any existing file at the destination.
      File.Copy(Path, destinationPath, true);
    }

    /// <summary>
    /// Downloads the form from a URL.
    /// </summary>
    /// <param name="destinationPath">The destination path.</param>
    /// <exception cref="T:System.ArgumentNullException"><paramref name="destinationPath"/> is <null/>.</exception>
    /// <exception cref="T:System.ArgumentException">Invalid <paramref name="destinationPath"/>.</exception>
    /// <exception cref="T:System.NullReferenceException"><see cref="XsnLocation.Credentials" /> is null. Use <see cref="XsnLocation.Credentials" /> to set up a valid credentials.</exception>
    /// <exception cref="T:System.IO.FileNotFoundException">File is not found.</exception>
    /// <exception cref="T:System.UnauthorizedAccessException">Specified credentials cannot access the file or location.</exception>   
    /// <exception cref="T:System.IO.IOException"><paramref name="destinationPath"/> is not valid or access denied.</exception>
    private void DownloadFromUrl(string destinationPath)
    {
      using (WebClient webClient = InitializeWebClient(Credentials, Path, _isIntegratedAuthentication))
      {
        // The NoRedirect query parameter asks the server for the raw .xsn file, so the download
        // gets the template rather than a redirect page. Path is assumed to have no query string
        // of its own, since "?" is appended directly.
        webClient.DownloadFile(Path + "?NoRedirect=true", destinationPath);
        webClient.Dispose();
      }
    }

    /// <summary>
    /// Updates the file.
    /// </summary>
    /// <param name="sourcePath">The source path.</param>
    /// <param name="publishExceptions">The publish exceptions.</param>
    /// <exception cref="T:System.IO.FileNotFoundException">File is not found.</exception>
    /// <exception cref="T:System.ArgumentNullException"><paramref name="sourcePath"/> is <null/>.</exception>
    /// <exception cref="T:System.NullReferenceException"><see cref="XsnLocation.Credentials" /> is null. Use <see cref="XsnLocation.Credentials" /> to set up a valid credentials.</exception>
    /// <exception cref="T:System.UnauthorizedAccessException">Specified credentials cannot access the file or location.</exception>    
    /// <exception cref="T:System.IO.IOException"><paramref name="sourcePath"/> is not valid or access denied.</exception>
    internal override void UpdateFile(string sourcePath, ref PublishExceptionCollection publishExceptions)
    {
      // publishExceptions is not used by network locations. Any failure is thrown instead of being
      // collected.
      if (_isWebLocation)
      {
        UpdateWebServerFile(sourcePath);
      }
      else
      {
        UpdateSharedFolderFile(sourcePath);
      }
    }

    /// <summary>
    /// Updates the shared folder file.
    /// </summary>
    /// <param name="sourcePath">The source path.</param>
    private void UpdateSharedFolderFile(string sourcePath)
    {
      // Overwrites the template at Path. The direction is the reverse of DownloadFromFilePath.
      File.Copy(sourcePath, Path, true);
    }

    /// <summary>
    /// Updates the web server file.
    /// </summary>
    /// <param name="sourcePath">The source path.</param>
    /// <exception cref="T:System.ArgumentNullException"><paramref name="sourcePath"/> is <null/>.</exception>
    /// <exception cref="T:System.NullReferenceException"><see cref="XsnLocation.Credentials" /> is null. Use <see cref="XsnLocation.Credentials" /> to set up a valid credentials.</exception>
    /// <exception cref="T:System.UnauthorizedAccessException">Specified credentials cannot access the file or location.</exception>    
    private void UpdateWebServerFile(string sourcePath)
    {
      using (WebClient webClient = InitializeWebClient(Credentials, Path, _isIntegratedAuthentication))
      {
        // An HTTP PUT replaces the file at Path in place, so the server must allow PUT for these
        // credentials.
        webClient.UploadFile(Path, "PUT", sourcePath);
        webClient.Dispose();
      }
    }

    private static WebClient InitializeWebClient(CredentialCache credentials, string path, bool integratedAuthentication)
    {
      // Registers the credentials in the cache for this path's host before the client uses it.
      Utilities.SetCredentials(credentials, path);
      WebClient webClient = new WebClient()
        {
          Credentials = credentials,
          Headers = { { "X-FORMS_BASED_AUTH_ACCEPTED", "f" } },
          Encoding = Encoding.UTF8
        };

      return webClient;
    }
  }
}
