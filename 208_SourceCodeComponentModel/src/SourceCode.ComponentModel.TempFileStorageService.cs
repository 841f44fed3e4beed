/*
 * Keeps files for one service instance in a private directory inside a shared temporary folder,
 * mapping slash-separated file URIs to paths below it. The constructor creates that directory from
 * a fresh GUID-based name, the stream and listing methods resolve paths against it, and Dispose
 * deletes it with all its contents. File system calls run under one lock per instance, but the
 * returned streams are used outside it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace SourceCode.ComponentModel
{
	public sealed class TempFileStorageService : IFileStorageService, IDisposable
	{
		/// <summary>
		/// A fixed two-level subfolder of the common application data folder, computed once per
		/// process.
		/// </summary>
		static readonly string _temporaryFolder =
			Path.Combine(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "SourceCode"), "Temp");

		/// <summary>
		/// The path to the TEMP folder created by the service.
		/// </summary>
		public static string TemporaryFolder
		{
			get { return TempFileStorageService._temporaryFolder; }
		}

		/// <summary>
		/// Creates a temporary path for use in I/O operations and returns it.
		/// </summary>
		public static string GetTemporaryPath()
		{
			// Only the shared folder is created here; the returned path itself is not.
			if (!Directory.Exists(_temporaryFolder))
				Directory.CreateDirectory(_temporaryFolder);

			return Path.Combine(_temporaryFolder, ToBase58(Guid.NewGuid().ToByteArray()));
		}

		/// <summary>
		/// Encodes each 4-byte group of the 16-byte GUID on its own and joins the four pieces with
		/// spaces, so the generated name contains spaces.
		/// </summary>
		static string ToBase58(byte[] data)
		{
			StringBuilder result = new StringBuilder();
			for (int i = 0; i < data.Length; i += 4)
			{
				if (result.Length > 0) 
					result.Append(' ');
				foreach (var ch in ToBase58(BitConverter.ToUInt32(data, i)))
					result.Append(ch);
			}
			return result.ToString();
		}

		static IEnumerable<char> ToBase58(uint number)
		{
			const string alphabet = "0123456789!@#$%^&()-=_+{}[];',~`ABCDEFGHIJKLMNOPQRSTUVWXYZ";
			// Digits come out least significant first: 58 yields alphabet[0] then alphabet[1],
			// giving "01"; zero still yields one digit.
			do
			{
				yield return alphabet[(int)(number % 58)];
				number /= 58;
			} while (number > 0);
		}


		string _rootPath;

		public TempFileStorageService()
		{
			this._rootPath = TempFileStorageService.GetTemporaryPath() + @".models";
			Directory.CreateDirectory(this._rootPath);
		}

		object syncObject = new object();

		public Stream Create(string fileUri)
		{
			lock (this.syncObject)
			{
				string relativePath = fileUri.Replace('/', Path.DirectorySeparatorChar);
				string relativeDir = Path.GetDirectoryName(relativePath);
				if (!String.IsNullOrEmpty(relativeDir))
					Directory.CreateDirectory(Path.Combine(this._rootPath, relativeDir));

				// CreateNew throws if the file already exists; other readers may share the open
				// file.
				return File.Open(Path.Combine(this._rootPath, relativePath), FileMode.CreateNew, FileAccess.ReadWrite, FileShare.Read);
			}
		}

		public Stream OpenRead(string fileUri)
		{
			lock (this.syncObject)
			{
				return File.Open(Path.Combine(this._rootPath, fileUri.Replace("/", @"\")), FileMode.Open, FileAccess.Read, FileShare.Read);
			}
		}

		public Stream OpenWrite(string fileUri, bool truncate)
		{
			lock (this.syncObject)
			{
				var relativePath = Path.GetDirectoryName(fileUri.Replace('/', Path.DirectorySeparatorChar));
				var relativeFullPath = Path.Combine(_rootPath, relativePath);
				if (!String.IsNullOrEmpty(relativePath) && !Directory.Exists(relativeFullPath))
					Directory.CreateDirectory(relativeFullPath);

				var fullpath = Path.Combine(_rootPath, fileUri.Replace("/", @"\"));
				// With truncate the file is created or overwritten; without it the file must
				// already exist. FileShare.None gives the caller exclusive access.
				return File.Open(fullpath, truncate ? FileMode.Create : FileMode.Open, FileAccess.ReadWrite, FileShare.None);
			}
		}

		public IEnumerable<string> GetFileNames(string path)
		{
			lock (this.syncObject)
			{
				return Directory.GetFiles(Path.Combine(this._rootPath, path));
			}
		}

		public IEnumerable<string> GetDirectoryNames(string path)
		{
			lock (this.syncObject)
			{
				return Directory.GetDirectories(Path.Combine(this._rootPath, path.Replace('/', Path.DirectorySeparatorChar)));
			}
		}

		#region Nuking...

		void Dispose(bool disposing)
		{
			if (disposing && this._rootPath != null)
				this.ClearDirectory(this._rootPath);

			// Clearing the path after deletion makes a second Dispose do nothing.
			this._rootPath = null;
		}

		void ClearDirectory(string dir)
		{
			lock (this.syncObject)
			{
				Directory.Delete(dir, true);
			}
		}

		public void Dispose()
		{
			this.Dispose(true);
			GC.SuppressFinalize(this);
		}

		#endregion
	}
}
