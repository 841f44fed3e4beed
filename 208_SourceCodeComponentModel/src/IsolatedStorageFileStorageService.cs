using System;
using System.Collections.Generic;
using System.IO;
using System.IO.IsolatedStorage;

namespace SourceCode.ComponentModel
{
  /// <summary>
  /// IsolatedStorage model file storage provider.
  /// </summary>
  public sealed class IsolatedStorageFileStorageService : IFileStorageService, IDisposable
  {
    private IsolatedStorageFile _isoStore;
    private String _rootPath;

    /// <summary>
    /// Creates a new instance.
    /// </summary>
    public IsolatedStorageFileStorageService()
    {
      // Uses a store scoped to the user and the assembly, shared by every instance within that
      // scope.
      _isoStore = IsolatedStorageFile.GetStore(
        IsolatedStorageScope.User | IsolatedStorageScope.Assembly,
        null,
        null
        );

      // Each instance gets its own random root folder, so several open models never share files.
      _rootPath = Path.GetRandomFileName();

      //ensure that any invalid path characters are not used
      var invalidPathChars = new String(Path.GetInvalidFileNameChars()) + new String(Path.GetInvalidPathChars());

      // Strips any character that is not valid in a path or file name, so the folder can be
      // created.
      for (var i = 0; i < invalidPathChars.Length; i++)
        _rootPath = _rootPath.Replace(invalidPathChars[i].ToString(), String.Empty);

      _isoStore.CreateDirectory(_rootPath);
    }

    /// <summary>
    /// Creates the specified file.
    /// </summary>
    /// <param name="fileUri">The virutal uri to the file.</param>
    /// <returns>A stream that represents the file created.</returns>
    public Stream Create(String fileUri)
    {
      lock (_isoStore)
      {
        // Virtual URIs use forward slashes and are mapped onto the platform separator.
        var filePath = fileUri.Replace('/', Path.DirectorySeparatorChar);
        var path = Path.GetDirectoryName(filePath);

        if (!String.IsNullOrEmpty(path))
          _isoStore.CreateDirectory(Path.Combine(_rootPath, path));

        // CreateNew throws if the file already exists, so existing content is never silently
        // replaced.
        return new IsolatedStorageFileStream(Path.Combine(_rootPath, filePath), FileMode.CreateNew, FileAccess.ReadWrite, _isoStore);
      }
    }

    /// <summary>
    /// Opens the specified file as a read-only file.
    /// </summary>
    /// <param name="fileUri">The virutal uri to the file.</param>
    /// <returns>A stream of the file.</returns>
    public Stream OpenRead(String fileUri)
    {
      lock (_isoStore)
        return new IsolatedStorageFileStream(Path.Combine(_rootPath, fileUri.Replace("/", "\\")), FileMode.Open, FileAccess.Read, _isoStore);
    }

    /// <summary>
    /// Opens the specified file.
    /// </summary>
    /// <param name="fileUri">The virutal uri to the file.</param>
    /// <param name="truncate">Whether to truncate the data in the file.</param>
    /// <returns>A stream of the file.</returns>
    public Stream OpenWrite(String fileUri, Boolean truncate)
    {
      lock (_isoStore)
      {
        var filePath = fileUri.Replace('/', Path.DirectorySeparatorChar);
        var path = Path.GetDirectoryName(filePath);

        if (!String.IsNullOrEmpty(path))
          _isoStore.CreateDirectory(Path.Combine(_rootPath, path));

        // When truncate is false the file must already exist, because FileMode.Open throws
        // otherwise.
        return new IsolatedStorageFileStream(Path.Combine(_rootPath, filePath), truncate ? FileMode.Create : FileMode.Open, FileAccess.ReadWrite, _isoStore);
      }
    }

    /// <summary>
    /// Gets the file names that are in the specified path.
    /// </summary>
    /// <param name="path">The virutal directory from the root e.g. 'C:\Hello_World', the file uri should be 'Hello_World'.</param>
    /// <returns>The file names that are located in the specified directory.</returns>
    public IEnumerable<String> GetFileNames(String path)
    {
      lock (_isoStore)
        return _isoStore.GetFileNames(Path.Combine(_rootPath, path, "*"));
    }

    /// <summary>
    /// Gets the directory names that are in the specified path.
    /// </summary>
    /// <param name="path">The virutal directory from the root e.g. 'C:\Hello_World', the file uri should be 'Hello_World'.</param>
    /// <returns>The directory names that are located in the specified directory.</returns>
    public IEnumerable<String> GetDirectoryNames(String path)
    {
      lock (_isoStore)
        return _isoStore.GetDirectoryNames(Path.Combine(_rootPath, path.Replace('/', Path.DirectorySeparatorChar), "*"));
    }

    private void Dispose(Boolean disposing)
    {
      if (disposing && _isoStore != null)
      {
        lock (_isoStore)
        {
          ClearDirectory(_rootPath);

          // The whole store is removed only when no other instance still has a root folder in it.
          if (_isoStore.GetDirectoryNames("*").Length == 0)
            _isoStore.Remove();

          _isoStore.Dispose();
        }
      }

      // Fields are cleared even when called with false, so further calls fail instead of touching
      // the store.
      _isoStore = null;
      _rootPath = null;
    }

    private void ClearDirectory(String dir)
    {
      lock (_isoStore)
      {
        var search = Path.Combine(dir, "*");

        var dirs = _isoStore.GetDirectoryNames(search);

        // Subdirectories are emptied first, because DeleteDirectory only removes empty
        // directories.
        for (int i = 0; i < dirs.Length; i++)
          ClearDirectory(Path.Combine(dir, dirs[i]));

        var files = _isoStore.GetFileNames(search);

        for (int i = 0; i < files.Length; i++)
          _isoStore.DeleteFile(dir + Path.DirectorySeparatorChar + files[i]);

        _isoStore.DeleteDirectory(dir);
      }
    }

    /// <summary>
    /// Disposes the model storage.
    /// </summary>
    public void Dispose()
    {
      Dispose(true);
      GC.SuppressFinalize(this);
    }
  }
}
