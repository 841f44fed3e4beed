/*
 * Serves files from a zip archive as in-memory streams. An entry is extracted on first request
 * into Cache, keyed by the path as requested, and GetStream rewinds and returns that same
 * MemoryStream on every later call, so callers share one stream per path. Lookups use a lazily
 * built index of entry names, lowercased and with backslash separators; GetStreams scans all
 * entries for a folder and filters them by whitelist and blacklist before caching each match.
 */
using Ionic.Zip;
using SourceCode.Install.Logging;
using System.Collections.Generic;
using System.IO;

namespace SourceCode.Install.Package.Repositories
{
    public class ZipDataRepository : IDataRepository, System.IDisposable
    {
        private Dictionary<string, ZipEntry> _fileNameZipCache;

        public ZipFile ZipFile { get; set; }
        public Dictionary<string, MemoryStream> Cache { get; set; }

        /// <summary>
        /// Built on first access from all entries; two names that differ only in case collide on
        /// Add and throw.
        /// </summary>
        public Dictionary<string, ZipEntry> FileNameZipCache
        {
            get
            {
                if (_fileNameZipCache == null)
                {
                    _fileNameZipCache = new Dictionary<string, ZipEntry>();

                    foreach (var entry in ZipFile.Entries)
                    {
                        _fileNameZipCache.Add(entry.FileName.Replace("/", "\\").ToLower(), entry);
                    }
                }
                return _fileNameZipCache;
            }
        }

        public ZipDataRepository(ZipFile zipFile)
        {
            ZipFile = zipFile;
            Cache = new Dictionary<string, MemoryStream>();
        }

        public void Dispose()
        {
            ZipFile = null;
            Cache = null;
        }

        public MemoryStream GetStream(string path)
        {
            EnsureCacheForPath(path);
            // If no zip entry matched, Cache has no key for the path and this indexer throws
            // KeyNotFoundException.
            Cache[path].Position = 0;
            return Cache[path];
        }

        public bool HasStream(string path)
        {
            // Matches the exact case given, so a path that differs only in case is extracted again
            // into its own cache entry.
            return Cache.ContainsKey(path);
        }

        private void EnsureCacheForPath(string path)
        {
            Log.WriteDebug($"Start: {path}");
            if (!HasStream(path))
            {
                // Only the case is normalised here; callers must already use backslashes to match
                // the index keys.
                var key = path.ToLower();
                if (!FileNameZipCache.ContainsKey(key))
                {
                    Log.WriteError($"Could not cache data for '{path}', check metadata integrity.");
                    return;
                }
                var entry = FileNameZipCache[key];
                Log.WriteDebug($"Zip entry filename: {entry.FileName}");
                var stream = new MemoryStream();
                entry.Extract(stream);
                // The stream is left at its end position after extraction; GetStream rewinds it.
                Cache.Add(path, stream);
            }
        }

        public List<PathStreamPair> GetStreams(string path, bool recursive, string whitelist, string blacklist)
        {
            // "." stands for the archive root, which becomes the empty prefix.
            if (path == ".")
            {
                path = "";
            }
            var streams = new List<PathStreamPair>();
            var whitelists = string.IsNullOrEmpty(whitelist) ? null : whitelist.Split(new[] { '|' }, System.StringSplitOptions.RemoveEmptyEntries);
            var blacklists = string.IsNullOrEmpty(blacklist) ? null : blacklist.Split(new[] { '|' }, System.StringSplitOptions.RemoveEmptyEntries);
            foreach (var ze in ZipFile.Entries)
            {
                var candidate = ze.FileName.Replace("/", @"\");
                var candidateFolder = Path.GetDirectoryName(candidate);
                if (!ze.IsDirectory)
                {
                    // Recursive mode is a case-insensitive prefix test on the whole entry path, so
                    // an empty path takes every file. Otherwise the entry's folder must equal
                    // path, and root-level entries have an empty folder. For path "bin",
                    // "bin/x.dll" becomes "bin\x.dll" with folder "bin" and matches in both modes.
                    if (recursive)
                    {
                        if (!candidate.StartsWith(path, System.StringComparison.OrdinalIgnoreCase))
                        {
                            Log.WriteDebug("Entry outside of mapping scope.");
                            continue;
                        }
                    }
                    else
                    {
                        if (!candidateFolder.Equals(path, System.StringComparison.OrdinalIgnoreCase))
                        {
                            Log.WriteDebug("Entry outside of mapping scope.");
                            continue;
                        }
                    }
                    Log.WriteDebug($"Found candidate for folder mapping: {ze.FileName}");
                    // Each list is null when its string is empty; otherwise it is split on '|'
                    // with empty items dropped.
                    if (PackageHelper.StringMatchesCriteria(candidate, whitelists, blacklists))
                    {
                        EnsureCacheForPath(candidate);
                        streams.Add(new PathStreamPair(candidate, GetStream(candidate)));
                        Log.WriteDebug($"Added {candidate} to folder mapping");
                    }
                    else
                    {
                        Log.WriteDebug("Entry did not match criteria");
                    }
                }
            }
            return streams;
        }
    }
}
