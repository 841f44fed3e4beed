/*
 * Records a set of files (write time, length and optional content hash) in a snapshot file, so a
 * later run can tell whether any of them changed. The constructor takes a named mutex derived from
 * the snapshot path and holds it until Dispose, then loads any saved record. Take rebuilds the
 * record in parallel and saves it, HasChanged compares the files on disk with the record, and
 * Reset clears the record and deletes the file. The path provider supplies the file list on every
 * call, and the optional hasher provider decides whether contents are hashed at all.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.IsolatedStorage;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using SourceCode.Collections.Concurrent;

namespace SourceCode.Forms.AppFramework.IO
{
  internal class FileSystemSnapshot : IFileSystemSnapshot, IDisposable
  {
    private string _snapshotFilePath;
    private Version _assemblyFileVersion = null;
    private bool _storeSnapshotInIsolatedStorage = false;
    private Func<IEnumerable<string>> _pathProvider;
    private Func<HashAlgorithm> _hasherProvider;
    private Func<Version> _versionProvider;
    private int _disposed;
    private Mutex _mutex;

    /// <summary>
    /// Keyed by full path with case ignored; filled by Load or Take and read by HasChanged.
    /// </summary>
    public Dictionary<string, FileSnapshot> Files { get; } = new Dictionary<string, FileSnapshot>(StringComparer.OrdinalIgnoreCase);

    public FileSystemSnapshot(string snapshotFilePath, Func<IEnumerable<string>> pathProvider, Func<HashAlgorithm> hasherProvider = null, bool storeSnapshotInIsolatedStorage = false, Func<Version> versionProvider = null)
    {
      if (string.IsNullOrWhiteSpace(snapshotFilePath))
      {
        throw new ArgumentException("snapshotFilePath");
      }

      if (pathProvider == null)
      {
        throw new ArgumentNullException("pathProvider");
      }

      if(versionProvider == null)
      {
        // The default version is the file version of the assembly that holds this type; Take
        // writes it as the first line of the saved snapshot.
        versionProvider = () => new Version(System.Diagnostics.FileVersionInfo.GetVersionInfo(GetType().Assembly.Location).FileVersion);
      }

      _versionProvider = versionProvider;
      _storeSnapshotInIsolatedStorage = storeSnapshotInIsolatedStorage;
      _snapshotFilePath = snapshotFilePath;
      _pathProvider = pathProvider;
      _hasherProvider = hasherProvider;
      // A named mutex treats a backslash as a namespace separator, so path separators become dots;
      // for example, C:\Data\snap.txt gives C:.Data.snap.txt.
      var mutexName = snapshotFilePath.Replace("\\", ".").Replace("\\", ".");
      // Instances built for the same snapshot path share this OS-wide mutex, so only one holder at
      // a time reads or rewrites the file.
      _mutex = new MutexFactory().GetMutex(mutexName);
      // Waits up to 120000 ms, i.e. two minutes. If the wait does not succeed, construction fails.
      if (!_mutex.WaitOne(120000))
      {
        _mutex.Dispose();
        throw new TimeoutException("Timed out waiting for the snapshot mutex.");
      }
      // Loading runs only after the mutex is owned, so the record it reads is what the last holder
      // saved.
      Load();
    }

    ~FileSystemSnapshot()
    {
      Dispose(false);
    }

    /// <summary>
    /// Returns true at the first difference: a different file count, a path missing from the
    /// record, or a file whose FileSnapshot.HasChanged reports a change. Example: the record holds
    /// a.js and b.js, and the provider now returns a.js and c.js. The counts match, but c.js is not
    /// in the record, so the result is true.
    /// </summary>
    public bool HasChanged()
    {
      // One hasher serves this whole sequential check. With null, a file whose stored hash is also
      // null counts as changed only if it is missing or its length differs.
      var hasher = _hasherProvider?.Invoke();

      var filePaths = new HashSet<string>(_pathProvider());

      if (filePaths.Count != Files.Count)
      {
        return true;
      }

      FileSnapshot snapshot = null;
      foreach (var filePath in filePaths)
      {
        if (!Files.TryGetValue(filePath, out snapshot) ||
            snapshot.HasChanged(hasher))
        {
          return true;
        }
      }
      return false;
    }

    private void Clear()
    {
      _assemblyFileVersion = null;
      Files.Clear();
    }

    /// <summary>
    /// Discards the current record, captures every provided path, then overwrites the snapshot
    /// file.
    /// </summary>
    public void Take()
    {
      Clear();

      // HashAlgorithm instances must not be shared between threads, so the queue hands one to each
      // concurrent worker. A worker that finds the queue empty creates another, and every hasher
      // is put back after use.
      var hashers = this._hasherProvider != null ?
                    new ConcurrentQueue<HashAlgorithm>() : null;

      if (this._hasherProvider != null)
      {
        var hasher = this._hasherProvider.Invoke();
        hashers.Enqueue(hasher);
      }

      var filePaths = new HashSet<string>(_pathProvider());
      _assemblyFileVersion = _versionProvider();

      // At most ten files are read and hashed at once.
      Parallel.ForEach(
        filePaths,
        new ParallelOptions { MaxDegreeOfParallelism = 10 },
        filePath =>
        {
          var snapshot = new FileSnapshot(filePath);
          HashAlgorithm hasher = null;

          if (this._hasherProvider != null && !hashers.TryDequeue(out hasher))
          {
            hasher = this._hasherProvider();
          }

          snapshot.Take(hasher);

          if (hasher != null)
          {
            hashers.Enqueue(hasher);
          }

          // Dictionary is not thread-safe, so additions from parallel workers are serialized on
          // the dictionary itself.
          lock (Files)
          {
            Files.Add(filePath, snapshot);
          }
        });

      // Saving after Parallel.ForEach returns means every file is already in Files when the
      // snapshot is written.
      Save();
    }

    /// <summary>
    /// After this, HasChanged reports a change whenever the provider returns at least one path,
    /// because the record is empty.
    /// </summary>
    public void Reset()
    {
      Clear();

      if (_storeSnapshotInIsolatedStorage)
      {
        FileUtility.DeleteFile(_snapshotFilePath);
      }
      else
      {
        File.Delete(_snapshotFilePath);
      }
    }

    /// <summary>
    /// The first line is the assembly file version, followed by one FileSnapshot.ToString line per
    /// file. FileMode.Create truncates any earlier content.
    /// </summary>
    private void Save()
    {
      Stream stream;
      if (_storeSnapshotInIsolatedStorage)
      {
        stream = FileUtility.Open(_snapshotFilePath, FileMode.Create, FileAccess.Write);
      }
      else
      {
        // The parent folder is created on demand before writing to the plain file system.
        var directoryName = Path.GetDirectoryName(_snapshotFilePath);
        if (!Directory.Exists(directoryName))
        {
          Directory.CreateDirectory(directoryName);
        }
        stream = File.Open(_snapshotFilePath, FileMode.Create, FileAccess.Write);
      }

      using (stream)
      using (var writer = new StreamWriter(stream))
      {
        writer.WriteLine(_assemblyFileVersion.ToString());

        foreach (var snapshot in Files.Values)
        {
          writer.WriteLine(snapshot.ToString());
        }
      }
    }

    /// <summary>
    /// A missing snapshot file leaves the record empty.
    /// </summary>
    private void Load()
    {
      Clear();

      if (_storeSnapshotInIsolatedStorage && !FileUtility.Exists(_snapshotFilePath))
        return;
      if (!_storeSnapshotInIsolatedStorage && !File.Exists(_snapshotFilePath))
      {
        return;
      }
      var stream = _storeSnapshotInIsolatedStorage ?
              FileUtility.Open(_snapshotFilePath, FileMode.Open, FileAccess.Read) :
              File.Open(_snapshotFilePath, FileMode.Open, FileAccess.Read);

      using (stream)
      using (var reader = new StreamReader(stream))
      {
        FileSnapshot snapshot;
        string line;
        Version assemblyVersion = null;
        do
        {
          line = reader.ReadLine();
          // In a do-while loop, continue jumps to the while test, so the null line returned at end
          // of stream still ends the loop.
          if (string.IsNullOrEmpty(line))
            continue;

          // Only the first line that parses as a Version is taken as the version. Later lines go
          // to FileSnapshot.TryParse, and lines that neither accepts are skipped.
          if (assemblyVersion == null && Version.TryParse(line, out assemblyVersion))
          {
            _assemblyFileVersion = assemblyVersion;
            continue;
          }

          if (FileSnapshot.TryParse(line, out snapshot))
          {
            Files.Add(snapshot.FullPath, snapshot);
          }
        }
        while (line != null);
      }
    }

    public void Dispose()
    {
      Dispose(true);
      GC.SuppressFinalize(this);
    }

    /// <summary>
    /// CompareExchange lets only the first call run. The mutex is released only on the explicit
    /// Dispose path, because ReleaseMutex must be called by the owning thread, and a finalizer runs
    /// on a different thread.
    /// </summary>
    protected void Dispose(bool disposing)
    {
      if (Interlocked.CompareExchange(ref _disposed, 1, 0) == 0)
      {
        if (disposing)
        {
          _mutex.ReleaseMutex();
          _mutex.Dispose();
        }
      }
    }

    /// <summary>
    /// One file's recorded state; ToString and TryParse define the line format of the snapshot
    /// file.
    /// </summary>
    public class FileSnapshot
    {
      internal FileSnapshot(string fullPath)
      {
        FullPath = fullPath;
      }

      internal FileSnapshot(string fullPath, DateTime writeTime, long length, byte[] hash)
      {
        FullPath = fullPath;
        LastWriteTime = writeTime;
        LastLength = length;
        LastHash = hash;
      }

      public string FullPath { get; set; }

      public DateTime LastWriteTime { get; set; }

      public long LastLength { get; set; }

      public byte[] LastHash { get; set; }

      /// <summary>
      /// Checks the cheapest things first: a missing file or a different length is a change, an
      /// equal write time is no change, and only otherwise is the content hashed. Example: same
      /// length, newer write time and equal hashes give false; one differing hash byte gives true.
      /// </summary>
      public bool HasChanged(HashAlgorithm hashAlgorithm)
      {
        var fileInfo = new FileInfo(FullPath);
        if (!fileInfo.Exists)
          return true;
        if (fileInfo.Length != LastLength)
          return true;

        // DateTime equality compares ticks only, so the local time rebuilt by TryParse equals
        // FileInfo.LastWriteTime while the file is untouched.
        if (fileInfo.LastWriteTime == LastWriteTime)
        {
          return false;
        }

        var lastHash = LastHash;
        var newHash = CalculateHash(hashAlgorithm);
        if (lastHash == null && newHash == null)
        {
          return false;
        }

        if (lastHash != null && newHash != null && lastHash.Length == newHash.Length)
        {
          bool bFilesSame = false;
          for (int i = 0; i < newHash.Length; i++)
          {
            // Stops at the first differing byte; returning true here reports the file as changed.
            if (lastHash[i] != newHash[i])
            {
              bFilesSame = true;
              break;
            }
          }

          return bFilesSame;
        }

        // Reached when exactly one hash is null or the two hash lengths differ; both cases count
        // as a change.
        return true;
      }

      public void Take(HashAlgorithm hashAlgorithm)
      {
        var fileInfo = new FileInfo(this.FullPath);
        this.LastWriteTime = fileInfo.LastWriteTime;
        this.LastLength = fileInfo.Length;
        this.LastHash = this.CalculateHash(hashAlgorithm);
      }

      public byte[] CalculateHash(HashAlgorithm hashAlgorithm)
      {
        if (hashAlgorithm == null) return null;
        // FileShare.Read lets other readers open the file while it is being hashed.
        using (var stream = new FileStream(FullPath, FileMode.Open, FileAccess.Read, FileShare.Read))
        {
          return hashAlgorithm.ComputeHash(stream);
        }
      }

      /// <summary>
      /// Parses path~ticks~length~base64hash. Fewer than four fields, or any parse error, gives
      /// false with a null result. The stored ticks are UTC; the rebuilt DateTime has unspecified
      /// kind, which ToLocalTime treats as UTC. An empty fourth field means no hash.
      /// </summary>
      public static bool TryParse(string serialized, out FileSnapshot result)
      {
        result = null;
        try
        {
          var parts = (serialized ?? "").Split(new char[] { '~' });
          if (parts.Length < 4)
          {
            return false;
          }

          var file = parts[0];
          var writeTime = new DateTime(long.Parse(parts[1], System.Globalization.CultureInfo.InvariantCulture)).ToLocalTime();
          var len = long.Parse(parts[2], System.Globalization.CultureInfo.InvariantCulture);
          var hash = parts[3].Length > 0 ? Convert.FromBase64String(parts[3]) : null;
          result = new FileSnapshot(file, writeTime, len, hash);
          return true;
        }
        catch
        {
          return false;
        }
      }

      /// <summary>
      /// Example: a 120-byte file with no hash gives its path, then ~, its UTC ticks, ~120~ and an
      /// empty last field. Using UTC ticks keeps the line independent of time zone.
      /// </summary>
      public override string ToString()
      {
        var sb = new StringBuilder();
        sb.Append(this.FullPath);
        sb.Append("~");
        sb.Append(this.LastWriteTime.ToUniversalTime().Ticks.ToString(System.Globalization.CultureInfo.InvariantCulture));
        sb.Append("~");
        sb.Append(this.LastLength.ToString(System.Globalization.CultureInfo.InvariantCulture));
        sb.Append("~");
        if (this.LastHash != null && this.LastHash.Length > 0)
        {
          sb.Append(Convert.ToBase64String(this.LastHash));
        }
        return sb.ToString();
      }
    }
  }
}
