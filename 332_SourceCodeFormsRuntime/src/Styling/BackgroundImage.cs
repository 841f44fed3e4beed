/*
 * Holds the settings of a background image and moves them through two formats: a binary archive
 * via Load and Save, and XML via ReadXml and WriteXml. Each pair must stay in step. Save writes
 * the fields in a fixed order, with a presence flag before the optional radius, and Load reads
 * them back in that same order. In XML, ImageId is always written while other values appear only
 * when set, and the reader accepts child elements in any order. For a non-null instance, IsEmpty
 * and IsNullOrEmpty give the same answer.
 */
using System;
using System.Xml;

namespace SourceCode.Forms.Runtime.Styling
{
	internal sealed class BackgroundImage
	{
		private Int32 _imageId = 0;
		private String _imageName = null;
		private String _imageSize = null;
		private String _horizontalPosition = null;
		private String _verticalPosition = null;
		private Boolean _horizontalRepeat = false;
		private Boolean _verticalRepeat = false;
		private Boolean _shadow = false;
		private BorderRadius _radius = null;

		internal BackgroundImage()
		{
		}

		public Int32 ImageId
		{
			get { return this._imageId; }
			internal set { this._imageId = value; }
		}

		public String ImageName
		{
			get { return this._imageName; }
			internal set { this._imageName = value; }
		}

		public String ImageSize
		{
			get { return this._imageSize; }
			internal set { this._imageSize = value; }
		}

		public String HorizontalPosition
		{
			get { return this._horizontalPosition; }
			internal set { this._horizontalPosition = value; }
		}

		public String VerticalPosition
		{
			get { return this._verticalPosition; }
			internal set { this._verticalPosition = value; }
		}

		/// <summary>
		/// There is no setter, so only Load and ReadXml assign the repeat flags.
		/// </summary>
		public Boolean HorizontalRepeat
		{
			get { return this._horizontalRepeat; }
		}

		public Boolean VerticalRepeat
		{
			get { return this._verticalRepeat; }
		}

		public Boolean Shadow
		{
			get { return this._shadow; }
			internal set { this._shadow = value; }
		}

		public BorderRadius Radius
		{
			get { return this._radius; }
			internal set { this._radius = value; }
		}

		/// <summary>
		/// An instance counts as empty when ImageId is 0, ImageName is null or empty, Shadow is
		/// false and Radius is null. Size, positions and repeat flags are not checked, so an image
		/// with only a size set still counts as empty.
		/// </summary>
		internal static Boolean IsNullOrEmpty(BackgroundImage o)
		{
			if (o == null)
				return true;

			return
				o.ImageId == 0 && 
				String.IsNullOrEmpty(o.ImageName) &&
				!o.Shadow &&
				o.Radius == null;
		}

		internal Boolean IsEmpty
		{
			get
			{
				return
					this._imageId == 0 &&
					String.IsNullOrEmpty(this._imageName) &&
					!this._shadow &&
					this._radius == null;
			}
		}

		/// <summary>
		/// Reads in exactly the order Save writes: the id, four strings, three flags, then a flag
		/// saying whether a BorderRadius follows. Reordering either method breaks every existing
		/// archive.
		/// </summary>
		internal void Load(SourceCode.Serialization.ArchiveX ax)
		{
			if (ax == null)
				throw new ArgumentNullException("ax");

			this._imageId = ax.GetInt32();
			this._imageName = ax.GetString();
			this._imageSize = ax.GetString();
			this._horizontalPosition = ax.GetString();
			this._verticalPosition = ax.GetString();
			this._horizontalRepeat = ax.GetBool();
			this._verticalRepeat = ax.GetBool();
			this._shadow = ax.GetBool();

			// A true flag means BorderRadius data follows. A false flag resets Radius to null,
			// even if it was set before.
			if (ax.GetBool())
			{
				this._radius = new BorderRadius();
				this._radius.Load(ax);
			}
			else
				this._radius = null;
		}

		internal void Save(SourceCode.Serialization.ArchiveX ax)
		{
			if (ax == null)
				throw new ArgumentNullException("ax");

			ax.AddInt32(this._imageId);
			ax.AddString(this._imageName); 
			ax.AddString(this._imageSize);
			ax.AddString(this._horizontalPosition);
			ax.AddString(this._verticalPosition);
			ax.AddBool(this._horizontalRepeat);
			ax.AddBool(this._verticalRepeat);
			ax.AddBool(this._shadow);

			if (this._radius == null)
				ax.AddBool(false);
			else
			{
				ax.AddBool(true);
				this._radius.Save(ax);
			}
		}

		internal void ReadXml(XmlReader reader)
		{
			if (reader == null)
				throw new ArgumentNullException("reader");

			// The name is captured before ReadStartElement moves on, so the loop can stop at this
			// element's own end tag. A self-closing element has no end tag, so the method returns
			// straight after the start.
			String nodeName = reader.Name;
			Boolean isEmpty = reader.IsEmptyElement;
			reader.ReadStartElement();

			if (isEmpty)
				return;

			while (reader.NodeType != XmlNodeType.EndElement || reader.Name != nodeName)
			{
				switch (reader.Name)
				{
					case "ImageId":
						this._imageId = reader.ReadElementContentAsInt();
						break;
					case "ImageName":
						this._imageName = reader.ReadElementString();
						break;
					case "ImageSize":
						this._imageSize = reader.ReadElementString();
						break;
					case "HorizontalPosition":
						this._horizontalPosition = reader.ReadElementString();
						break;
					case "VerticalPosition":
						this._verticalPosition = reader.ReadElementString();
						break;
					case "HorizontalRepeat":
						// Boolean.ToString writes "True", which XmlConvert.ToBoolean rejects.
						// Lowering it first turns "True" into "true" and so into true.
						this._horizontalRepeat = XmlConvert.ToBoolean(reader.ReadElementString().ToLowerInvariant());
						break;
					case "VerticalRepeat":
						this._verticalRepeat = XmlConvert.ToBoolean(reader.ReadElementString().ToLowerInvariant());
						break;
					case "Shadow":
						this._shadow = XmlConvert.ToBoolean(reader.ReadElementString().ToLowerInvariant());
						break;
					case "Radius":
						// The reader is on the Radius start element here, and the loop only moves
						// forward if BorderRadius.ReadXml consumes that element.
						this._radius = new BorderRadius();
						this._radius.ReadXml(reader);
						break;
					// Unknown elements are skipped whole, so extra data does not stop the read.
					default:
						reader.Skip();
						break;
				}
			}

			reader.ReadEndElement();
		}

		internal void WriteXml(XmlWriter writer)
		{
			if (writer == null)
				throw new ArgumentNullException("writer");

			// Writes child elements only; the caller opens and closes the enclosing element. The
			// id is written even when it is 0.
			writer.WriteElementString("ImageId", this._imageId.ToString());

			// A null string writes no element, but an empty string does, and ReadXml reads it back
			// as empty rather than null.
			if (this._imageName != null)
				XmlHelper.WriteElementCDataString(writer, "ImageName", this._imageName);

			if (this._imageSize != null)
				XmlHelper.WriteElementCDataString(writer, "ImageSize", this._imageSize);

			if (this._horizontalPosition != null)
				XmlHelper.WriteElementCDataString(writer, "HorizontalPosition", this._horizontalPosition);

			if (this._verticalPosition != null)
				XmlHelper.WriteElementCDataString(writer, "VerticalPosition", this._verticalPosition);

			// Leaving out false values loses nothing only when reading into a fresh instance,
			// whose flags start false.
			if (this._horizontalRepeat)
				writer.WriteElementString("HorizontalRepeat", this._horizontalRepeat.ToString()); // Only save if 'true'

			if (this._verticalRepeat)
				writer.WriteElementString("VerticalRepeat", this._verticalRepeat.ToString()); // Only save if 'true'

			if (this._shadow)
				writer.WriteElementString("Shadow", this._shadow.ToString()); // Only save if 'true'

			if (this._radius != null)
			{
				// The Radius wrapper lets ReadXml find the BorderRadius content by name.
				writer.WriteStartElement("Radius");
				{
					this._radius.WriteXml(writer);
				}
				writer.WriteEndElement(); // Radius
			}
		}
	}
}
