/*
 * Serves files under a root folder as in-memory streams and caches each file's bytes by full path
 * after its first read. GetStream checks with HasStream, which accepts either a cached entry or a
 * file on disk, and then reads through LoadStream. GetStreams lists a folder, filters each full
 * file name through the pipe-separated whitelist and blacklist, and pairs each path relative to
 * the root with its stream. AddFile copies a file into the root and overwrites any file already
 * there.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;

namespace SourceCode.Install.Package.Repositories
{
	public class FileDataRepository : IDataRepository, IDisposable
	{
		/// <summary>
		/// Keys are full paths (Root combined with the relative path), so one file reached through
		/// different spellings gets separate entries.
		/// </summary>
		private readonly Dictionary<string, MemoryStream> _cache;

		public FileDataRepository(string root)
		{
			Root = root;
			_cache = new Dictionary<string, MemoryStream>();
		}

		public string Root { get; }

		public void AddFile(string source, string path)
		{
			SourceCode.Install.IO.IOHelper.CopyFile(source, Path.Combine(Root, path), true);
		}

		public void Dispose() { }
		#region IDataRepository Methods

		public MemoryStream GetStream(string path)
		{
			if (!HasStream(path))
				throw new KeyNotFoundException();

			return LoadStream(Path.Combine(Root, path));
		}

		public List<PathStreamPair> GetStreams(string path, bool recursive, string whitelist, string blacklist)
		{
			// Splitting on '|' drops empty entries, so "a||b" gives two patterns; a null or empty
			// list becomes null for the match check.
			var whitelistArray = string.IsNullOrEmpty(whitelist) ? null : whitelist.Split(new[] { '|' }, StringSplitOptions.RemoveEmptyEntries);
			var blacklistArray = string.IsNullOrEmpty(blacklist) ? null : blacklist.Split(new[] { '|' }, StringSplitOptions.RemoveEmptyEntries);

			var returnValue = new List<PathStreamPair>();
			var allFiles = new List<string>();

			var fullpath = Path.Combine(Root, path);
			if (recursive)
				allFiles.AddRange(Directory.EnumerateFiles(fullpath, "*", SearchOption.AllDirectories));
			else
				allFiles.AddRange(Directory.EnumerateFiles(fullpath, "*", SearchOption.TopDirectoryOnly));

			foreach (var f in allFiles)
			{
				if (PackageHelper.StringMatchesCriteria(f, whitelistArray, blacklistArray))
					returnValue.Add(new PathStreamPair(f.Replace(Root, string.Empty).Trim(new[] { '\\' }), GetStream(f)));
			}

			return returnValue;
		}

		public bool HasStream(string path)
		{
			var fullPath = Path.Combine(Root, path);
			// A path already in the cache counts as present even if the file has since left the
			// disk.
			return _cache.ContainsKey(fullPath) || File.Exists(fullPath);
		}
		#endregion IDataRepository Methods

		public MemoryStream LoadStream(string fullPath)
		{
			// The first load reads the whole file; later calls hand back the same cached stream
			// object, rewound to its start.
			if (!_cache.ContainsKey(fullPath))
			{
				var ms = new MemoryStream();
				using (var fs = new FileStream(fullPath, FileMode.Open, FileAccess.Read))
				{
					// The buffer holds the whole file, and its length is cast to int.
					var buffer = new byte[fs.Length];
					fs.Read(buffer, 0, (int) fs.Length);
					ms.Write(buffer, 0, (int) fs.Length);
				}

				_cache.Add(fullPath, ms);
			}

			// Rewinding is needed because an earlier caller may have read the shared stream to its
			// end.
			_cache[fullPath].Position = 0;
			return _cache[fullPath];
		}
	}
}
