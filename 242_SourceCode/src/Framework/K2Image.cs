using System;
using System.IO;
using System.Text;
using System.Drawing;

namespace SourceCode.Framework
{
	/// <summary>
	/// Class to pass images from CALRELIO binaries to other managed code
	/// </summary>
	public sealed class K2Image : IDisposable
	{
		/// <summary>
		/// Only the fields for the constructor that was used are filled; Type tells which one to
		/// read.
		/// </summary>
		private byte[] _xamlbytes;
		private string _xaml;
		private Icon _icon;
		private Stream _pngStream;
		private K2ImageType _type;
		private object _uiElement;
		private bool _isDisposed;

		/// <summary>
		/// Construct a type none image.
		/// </summary>
		public K2Image()
		{
			_type = K2ImageType.None;
			_icon = null;
			_xaml = string.Empty;
			// Stream.Null instead of null, so PngStream can be read without a null check until
			// Dispose runs.
			_pngStream = Stream.Null;
		}

		/// <summary>
		/// Construct a Image from an icon.
		/// </summary>
		/// <param name="icon">Image to create from</param>
		public K2Image(Icon icon)
		{
			_type = K2ImageType.Icon;
			_icon = icon;
			_xaml = string.Empty;
			_pngStream = Stream.Null;
		}

		/// <summary>
		/// K2Image Constructor (with image as a Xaml encoded string; this will be encoded to a
		/// utf-8 encoded buffer.
		/// </summary>
		/// <param name="xaml"></param>
		public K2Image(string xaml) : this(System.Text.Encoding.UTF8.GetBytes(xaml))
		{
		}

		/// <summary>
		/// Construct a K2Image with a stream of bytes.
		/// </summary>
		/// <param name="pngStream">Stream that represents the png image</param>
		public K2Image(Stream pngStream)
		{
			_type = K2ImageType.PngStream;
			_icon = null;
			_xaml = "";
			// The stream is owned by this object and is closed by Dispose.
			_pngStream = pngStream;
		}

		/// <summary>
		/// CALRELIO Image Constructor for a serialized XAML (utf8 encoding)
		/// </summary>
		/// <param name="xamlBytes">image to create from</param>
		public K2Image(byte[] xamlBytes)
		{
			_type = K2ImageType.XamlBytes;
			_icon = null;
			_xamlbytes = xamlBytes;
			_pngStream = Stream.Null;
		}

		/// <summary>
		/// Construct a K2Image from an Xaml object such as an Image or a Canvas and so on
		/// </summary>
		/// <param name="uiElement">Xaml object to create from</param>
		public K2Image(object uiElement)
		{
			_type = K2ImageType.Xaml;
			_uiElement = uiElement;
			_pngStream = Stream.Null;
		}

		/// <summary>
		/// Get the png stream for the image.
		/// </summary>
		public Stream PngStream
		{
			get { return _pngStream; }
		}

		/// <summary>
		/// Get the icon for the image.
		/// </summary>
		public Icon Icon
		{
			get { return _icon; }
		}

		/// <summary>
		/// Get the Xaml source for the image.
		/// </summary>
		[Obsolete("Use Xaml Bytes overload", true)]
		public string Xaml
		{
			get { return _xaml; }
		}

		/// <summary>
		/// Get the uTF8 encoded xaml image in bytes
		/// </summary>
		public byte[] XamlBytes
		{
			get { return _xamlbytes; }
		}

		/// <summary>
		/// Get the type of image this object was created for
		/// </summary>
		public K2ImageType Type
		{
			get { return _type; }
		}

		/// <summary>
		/// Get a framework element that points to an xaml image
		/// </summary>
		public Object UIElement
		{
			get { return _uiElement; }
		}

		/// <summary>
		/// Dispose this object
		/// </summary>
		public void Dispose()
		{
			// A second call returns early, so the icon and the stream are disposed only once.
			if (_isDisposed)
				return;
			Dispose(true);
			GC.SuppressFinalize(this);
			_isDisposed = true;
		}

		/// <summary>
		/// Dispose implementation
		/// </summary>
		/// <param name="disposing">Check this param to dispose nested references</param>
		public void Dispose(bool disposing)
		{
			// The icon and the stream are disposed only when disposing is true. All references are
			// cleared in both cases, so the getters return null afterwards.
			if (disposing)
			{
				// Don't dispose Xaml, because it isn't local to this object
				if (_icon != null)
					_icon.Dispose();
				if (_pngStream != null)
					_pngStream.Dispose();
			}

			_icon = null;
			_pngStream = null;
			_xaml = null;
			_xamlbytes = null;
		    _uiElement = null;
		}

		/// <summary>
		/// Get a boolean if this image has been disposed
		/// </summary>
		public bool IsDisposed
		{
			get { return _isDisposed; }
		}
	}
}
