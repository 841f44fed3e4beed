using System;
using System.IO;
using System.Net;
using SourceCode.Workflow.Design.InfoPath.FormTemplate.Resources;

namespace SourceCode.Workflow.Design.InfoPath.FormTemplate
{
  /// <summary>
  ///Base class for defining a location where an xsn file is saved.
  ///        Two types of XSN locations exist:
  ///        1.	Network location. Can be a file name or URL address specified in <see cref="SourceCode.Workflow.Design.InfoPath.FormTemplate.NetworkLocation"/> class.
  ///        2.	Microsoft SharePoint location. That is, a SharePoint document library, specified in <see cref="SPFormLibraryLocation"/> class.
  ///    A location has a path, a name, and an indication of where a SourceCode.Workflow.Design.InfoPath.FormTemplate.Publishing.PublishingJob.XsnLocation is saved.
  /// </summary>
  public abstract class XsnLocation : IDisposable
  {
    private string _path = string.Empty;
    private string _fileName = string.Empty;
    private string _downloadedPath = string.Empty;
    private CredentialCache _credentials = null;
    private bool _browserEnable = false;
    private bool _isDisposed = false;

    /// <summary>
    /// Initializes a new instance of the <see cref="XsnLocation"/> class.
    /// </summary>
    public XsnLocation()
    {
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="XsnLocation"/> class for the specified path information for an XSN file.
    /// </summary>
    /// <param name="path">The path to the xsn file.</param>
    /// <exception cref="T:System.ArgumentNullException"><paramref name="path"/> is <null/>.</exception>
    /// <exception cref="T:System.ArgumentException"><paramref name="path"/> has invalid formatting or does not represent a xsn file.</exception>
    public XsnLocation(string path)
    {
      SetPath(path, false);
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="XsnLocation"/> class for the specified path information for an XSN file.
    /// </summary>
    /// <param name="path">The path to the xsn file.</param>
    /// <param name="isWebPath">Indicates whether the path is a web URL path. If true, checks the web URL format. If false, checks the file path format.</param>
    /// <exception cref="T:System.ArgumentNullException"><paramref name="path"/> is <null/>.</exception>
    /// <exception cref="T:System.ArgumentException"><paramref name="path"/> has invalid formatting or does not represent a xsn file.</exception>
    public XsnLocation(string path, bool isWebPath)
    {
      SetPath(path, isWebPath);
    }

    /// <summary>
    /// Gets the location where an xsn file is saved.
    /// </summary>
    /// <value>>The location path of the XSN file.</value>
    /// <remarks>If path is a URL, the format should be in http://ServerName/Subsite1/Subsite1/Forms/FolderName/YourFormName.xsn.
    /// If location path is a file, should be in \\ServerName or M(shared network drive)\FolderName\YourFormName.xsn.
    /// File naming convention supports Unicode characters, most standard ASCII characters, and space.</remarks>
    public string Path
    {
      get
      {
        // An empty path counts as unset, so Path never returns an empty string. It throws instead.
        if (string.IsNullOrEmpty(_path))
        {
          throw new NullReferenceException(Resource.errorPathNull);
        }
        return _path;
      }
    }

    /// <summary>
    /// Gets or sets the credential info used to access the xsn file.
    /// </summary>
    /// <value>The credentials.</value>
    public CredentialCache Credentials
    {
      get
      {
        // Throwing on read means callers learn about missing credentials at the point of use
        // rather than through a null passed on further.
        if (_credentials == null)
        {
          throw new NullReferenceException(Resource.errorCredentialsNull);
        }
        return _credentials;
      }
      set { _credentials = value; }
    }

    /// <summary>
    /// Gets the name of the XSN file.
    /// </summary>
    /// <value>The filename of the XSN form.</value>
    /// <remarks>If location is a URL, cannot end with a forward slash (/) character.</remarks>
    public string FileName
    {
      get
      {
        // Guarded on _path rather than _fileName, because both are only ever set together in
        // SetPath.
        if (string.IsNullOrEmpty(_path))
        {
          throw new NullReferenceException(Resource.errorPathNull);
        }
        return _fileName;
      }
    }

    /// <summary>
    /// Gets the downloaded path - temp xsn file path.
    /// </summary>
    /// <value>The path where the temporary version of the XSN file is stored.</value>
    /// <exception cref="T:System.NullReferenceException">This property has not been set.</exception>
    public string DownloadedPath
    {
      get
      {
        if (string.IsNullOrEmpty(_downloadedPath))
        {
          throw new NullReferenceException(Resource.errorDownloadedPathNull);
        }
        return _downloadedPath;
      }
    }

    /// <summary>
    /// Gets a value indicating whether xsn form template is browser enable or not.
    /// </summary>
    /// <value> 
    ///<see langword="True"/> if browser enabled; otherwise, <see langword="False"/>.
    /// </value>
    public bool BrowserEnable
    {
      get { return _browserEnable; }
    }

    internal void SetBrowserEnable(bool value)
    {
        _browserEnable = value;
    }


    /// <summary>
    /// Sets the path.
    /// </summary>
    /// <param name="path">The raw path to the xsn file.</param>
    /// <param name="isWebPath">A bool value indicating if the path is a Network or SharePoint web path.</param>
    /// <exception cref="T:System.ArgumentNullException"><paramref name="path"/> is <null/>.</exception>
    /// <exception cref="T:System.ArgumentException"><paramref name="path"/> has invalid formatting or does not represent a xsn file.</exception>
    protected void SetPath(string path, bool isWebPath)
    {
      // Validation runs first, so a rejected path leaves the previous Path and FileName unchanged.
      ValidatePathFormat(path, isWebPath);
      _path = path;
      _fileName = System.IO.Path.GetFileName(path);
    }

    /// <summary>
    /// Sets the downloaded path.
    /// </summary>
    /// <param name="path">The destination path that the xsn file is saved to.</param>
    protected void SetDownloadedPath(string path)
    {
      // A null or empty path is ignored, so an earlier DownloadedPath is kept.
      if (string.IsNullOrEmpty(path))
      {
        return;
      }
      _downloadedPath = path;
    }

    /// <summary>
    /// Validates the format of the specified path.
    /// </summary>
    /// <param name="path">The raw path to the xsn file.</param>
    /// <param name="isWebPath">A bool value indicating if the path is a Network or SharePoint web path.</param>
    /// <exception cref="T:System.ArgumentException">
    /// <paramref name="path"/> does not have filename or the filename is not a xsn file.
    /// </exception>
    /// <exception cref="T:System.ArgumentNullException"><paramref name="path"/> is <null/>.</exception>
    /// <exception cref="T:System.ArgumentException"><paramref name="path"/> has invalid formatting or does not represent a xsn file.</exception>
    public static void ValidatePathFormat(string path, bool isWebPath)
    {
      if (string.IsNullOrEmpty(path))
      {
        throw new ArgumentNullException("path");
      }
      // Only web paths are checked as URIs. File paths skip this check but still need a file name
      // and the .xsn extension.
      if (isWebPath && !Uri.IsWellFormedUriString(Uri.EscapeUriString(Uri.UnescapeDataString(path)), UriKind.Absolute))
      {
        throw new ArgumentException(Resource.errorInvalidUrl);
      }

      // A path ending in "/" or "\" has no file name and is rejected here.
      if (String.IsNullOrEmpty(System.IO.Path.GetFileName(path)))
      {
        throw new ArgumentException(Resource.errorPathNoFileName);
      }

      ValidateXsnFileExtension(path);
    }

    private static void ValidateXsnFileExtension(string path)
    {
      // The extension comparison ignores case, so ".XSN" is accepted. A wrong extension raises a
      // plain Exception, not ArgumentException.
      if (string.Compare(System.IO.Path.GetExtension(path), ".xsn", true) != 0)
      {
        throw new Exception(Resource.errorNotXsnFile);
      }
    }

    /// <summary>
    /// Validates this instance's path, credentials.
    /// </summary>
    internal abstract void Validate();

    /// <summary>
    /// Downloads this xsn file to specified destination path.
    /// </summary>
    /// <param name="destinationPath">The destination path of where to download the xsn file to.</param>
    internal abstract void DownloadFile(string destinationPath);

    /// <summary>
    /// Updates the file.
    /// </summary>
    /// <param name="sourcePath">The source path.</param>
    /// <param name="publishExceptions">The publish exceptions.</param>
    internal abstract void UpdateFile(string sourcePath, ref PublishExceptionCollection publishExceptions);

    /// <summary>
    /// Finalizes an instance of the <see cref="XsnLocation"/> class.
    /// </summary>
    ~XsnLocation()
    {
      // Runs only if Dispose was not called, since Dispose suppresses finalisation.
      Dispose(false);
      _isDisposed = true;
    }


    /// <summary>
    /// Disposes this instance.
    /// </summary>
    public void Dispose()
    {
      // Makes repeated Dispose calls no-ops, so a derived Dispose(bool) runs at most once through
      // this path.
      if (_isDisposed)
      {
        return;
      }

      //protects derived class from mistakenly call dispose() method twice - as Dispose(true) will call the base Dispose();
      Dispose(true);

      GC.SuppressFinalize(this);
      _isDisposed = true;
    }

    /// <summary>
    /// 	Releases unmanaged and - optionally - managed resources
    /// </summary>
    protected virtual void Dispose(bool disposing)
    {
      // Only the credential reference is dropped. No unmanaged resources are held, so disposing
      // and finalising do the same thing.
      _credentials = null;
    }

    /// <summary>
    /// Gets a value indicating whether this instance is disposed.
    /// </summary>
    /// <value><see langword="True"/> if this instance has been disposed; otherwise, <see langword="False"/>.</value>
    public bool IsDisposed
    {
      get { return _isDisposed; }
    }
  }
}
