/*
 * Keeps a Solution's package files on disk in step with the in-memory collection by subscribing to
 * its events. A file being added is saved and watched, a file being removed is deleted from the
 * folder, and a Content change on a watched file saves the new content. Only one collection is
 * watched at a time, and Dispose or the finalizer unsubscribes all handlers.
 */
using System;
using System.IO;

namespace SourceCode.Workflow.Design.InfoPath.FormTemplate.Files
{
  internal class PackageFiles : IDisposable
  {
    private string _folderPath = string.Empty;

    private FileCollection _packageFiles;

    private bool _isDisposed;

    #region Constructors

    internal PackageFiles(string folderPath)
    {
      _folderPath = folderPath;
    }

    #endregion

    #region Packageprivate Methods

    /// <summary>
    /// Saves the file with its current content, then starts listening for its content changes.
    /// </summary>
    private void packageFiles_ItemAdding(object sender, CollectionEventArgs e)
    {
      (e.Item as File).Save();

      AddEventHandlers(e.Item as File);
    }

    private void packageFiles_ItemRemoving(object sender, CollectionEventArgs e)
    {
      // The path uses the folder passed to the constructor, whereas File.Save writes under the
      // solution's SolutionFiles folder.
      System.IO.File.Delete(Path.Combine(_folderPath, (e.Item as File).Name));
    }

    private void packageFiles_PropertyChanging(object sender, PropertyEventArgs e)
    {
      if (e.PropertyName.CompareTo("Content") == 0)
      {
        (sender as File).Save(e.NewValue);
      }
    }
    
    #endregion

    #region Public Methods

    internal void AddEventHandlers(Solution solution)
    {
      AddEventHandlers(solution.GetPackageFiles());
    }

    #endregion

    #region Private Methods

    private void AddEventHandlers(FileCollection packageFiles)
    {
      // Detaching first keeps handlers from being attached twice when this is called again with
      // the same or a new collection.
      if (_packageFiles != null)
      {
        DetachEventHandlers();
      }

      _packageFiles = packageFiles;

      _packageFiles.ItemAdding += new EventHandler<CollectionEventArgs>(packageFiles_ItemAdding);
      _packageFiles.ItemRemoving += new EventHandler<CollectionEventArgs>(packageFiles_ItemRemoving);

      foreach (File packageFile in _packageFiles)
      {
        AddEventHandlers(packageFile);
      }
    }

    private void DetachEventHandlers()
    {
      if (_packageFiles != null)
      {
        // Removal works with a freshly created delegate because delegates with the same target and
        // method compare equal.
        _packageFiles.ItemAdding -= new EventHandler<CollectionEventArgs>(packageFiles_ItemAdding);
        _packageFiles.ItemRemoving -= new EventHandler<CollectionEventArgs>(packageFiles_ItemRemoving);

        foreach (File packageFile in _packageFiles)
        {
          DetachEventHandlers(packageFile);
        }
      }
    }

    private void DetachEventHandlers(File packageFile)
    {
      packageFile.PropertyChanging -= new EventHandler<PropertyEventArgs>(packageFiles_PropertyChanging);
    }

    private void AddEventHandlers(File packageFile)
    {
      packageFile.PropertyChanging += new EventHandler<PropertyEventArgs>(packageFiles_PropertyChanging);
    }

    #endregion

    #region IDisposable Members

    ~PackageFiles()
    {
      Dispose(false);
      _isDisposed = true;
    }

    public void Dispose()
    {
      // A second Dispose call returns early, and the finalizer is suppressed after an explicit
      // dispose.
      if (_isDisposed)
      {
        return;
      }

      Dispose(true);
      GC.SuppressFinalize(this);
      _isDisposed = true;
    }

    protected virtual void Dispose(bool disposing)
    {
      DetachEventHandlers();

      _packageFiles = null;
    }

    #endregion

    #region Public Properties

    public bool IsDisposed
    {
      get { return _isDisposed; }
    }

    #endregion
  }
}
