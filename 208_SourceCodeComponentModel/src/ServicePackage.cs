/*
 * Wraps a package in the Open Packaging Conventions format, opened over a writable stream the
 * caller supplies, and exposes its parts, addressed by relative URIs, as streams to check, remove,
 * open or create. The constructor records where the package starts in the stream. Save either
 * flushes in place, or closes the package, copies its bytes from that start point into another
 * stream and reopens it over the same stream. Dispose closes the package, and the stream only if
 * asked, then nulls both so later calls throw.
 */
using System.Collections.Generic;
using System.IO;
using System.IO.Packaging;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System;

namespace SourceCode.ComponentModel
{
	internal class ServicePackage : IServicePackage, IDisposable
	{
		#region Fields
		private Package _package;
		private Stream _packageStream;
		private IServiceProvider _serviceProvider;
		private FileMode _mode;
		/// <summary>
		/// Offset of the package within the stream; Save rewinds here before copying and before
		/// reopening.
		/// </summary>
		private Int64 _startPosition = 0;
		/// <summary>
		/// When false, Dispose leaves the caller's stream open.
		/// </summary>
		private Boolean _disposeStream;
		private Boolean _isSigned;
		#endregion

		#region .ctor
		internal ServicePackage(IServiceProvider serviceProvider, System.IO.Stream packageStream, System.IO.FileMode mode, Boolean disposeStream)
		{
			_mode = mode;

			// The package is opened with read/write access, so a stream that cannot be written is
			// rejected before opening.
			if (packageStream.CanWrite == false)
			{
				throw new ArgumentException("Stream readonly");
			}

			_packageStream = packageStream;
			_serviceProvider = serviceProvider;
			_startPosition = packageStream.Position;
			_packageStream.Position = _startPosition;
			_package = Package.Open(_packageStream, _mode, FileAccess.ReadWrite);
			_disposeStream = disposeStream;
			_isSigned = false;
		}
		#endregion

		#region Properties
		Boolean IServicePackage.IsSigned
		{
			get
			{
				return _isSigned;
			}
		}
		#endregion

		#region Methods
		public Boolean Remove(Uri itemUri)
		{
			if (_package == null)
			{
				throw new InvalidOperationException(Resources.ErrorPackageNotOpen);
			}

			// A relative URI such as "a/b.xml" becomes the part URI "/a/b.xml"; absolute URIs are
			// rejected here.
			var partUri = PackUriHelper.CreatePartUri(itemUri);
			if (_package.PartExists(partUri))
			{
				_package.DeletePart(partUri);
				return true;
			}

			return false;
		}

		public Boolean Contains(Uri itemUri)
		{
			if (_package == null)
			{
				throw new InvalidOperationException(Resources.ErrorPackageNotOpen);
			}

			return _package.PartExists(PackUriHelper.CreatePartUri(itemUri));
		}

		public Stream GetStream(Uri itemUri, FileMode mode)
		{
			if (_package == null)
			{
				throw new InvalidOperationException(Resources.ErrorPackageNotOpen);
			}

			PackagePart part = null;
			var partUri = PackUriHelper.CreatePartUri(itemUri);

			// Open and Append need an existing part, Create and Truncate replace any existing one,
			// CreateNew fails if it exists, and OpenOrCreate reuses or creates.
			switch (mode)
			{
				case FileMode.Open:
				case FileMode.Append:
					part = _package.GetPart(partUri);
					break;
				case FileMode.Create:
				case FileMode.Truncate:
					if (_package.PartExists(partUri))
					{
						_package.DeletePart(partUri);
					}
					// Deleting first lets CreatePart succeed; the part gets an empty content type.
					part = _package.CreatePart(partUri, String.Empty, CompressionOption.Maximum);
					break;
				case FileMode.CreateNew:
					part = _package.CreatePart(partUri, String.Empty, CompressionOption.Maximum);
					break;
				case FileMode.OpenOrCreate:
					if (_package.PartExists(partUri))
					{
						part = _package.GetPart(partUri);
					}
					else
					{
						part = _package.CreatePart(partUri, String.Empty, CompressionOption.Maximum);
					}
					break;
			}

			if (part != null)
			{
				return part.GetStream(mode);
			}

			return null;
		}

		private void Dispose(Boolean disposing)
		{
			if (disposing)
			{
				if (_package != null)
				{
					_package.Close();
				}

				if (_disposeStream && _packageStream != null)
				{
					_packageStream.Close();
					_packageStream.Dispose();
				}
			}

			// Cleared even without disposing, so the package-not-open checks fire afterwards.
			_packageStream = null;
			_package = null;
		}

		void IDisposable.Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		public void Save(Stream outputStream, X509Certificate2 certificate)
		{
			if (_package == null)
			{
				throw new InvalidOperationException(Resources.ErrorPackageNotOpen);
			}

			// Writing to the backing stream itself only needs the pending changes flushed.
			if (ReferenceEquals(outputStream, _packageStream))
			{
				// flush now (at least if we have a writeable stream)
				_package.Flush();
				return;
			}

			// otherwise, dump the stream content into the other stream and do not dispose
			// this stream
			var packageLength = _packageStream.Position;
			try
			{
				_package.Flush();
				// Closing writes the complete package to the stream before its bytes are copied.
				_package.Close();

				_packageStream.Position = _startPosition;

				ExtensionMethods.CopyTo(_packageStream, outputStream);
			}
			finally
			{
				_packageStream.Position = _startPosition;
				// Runs in finally, so the instance stays usable even if the copy fails;
				// OpenOrCreate reads back the content just written.
				_package = Package.Open(_packageStream, FileMode.OpenOrCreate, FileAccess.ReadWrite);
			}
		}
		#endregion
	}
}
