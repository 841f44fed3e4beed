/*
 * Holds one background image's settings and moves them to and from a binary ArchiveX stream and
 * XML. Load and Save handle the same fields in one fixed order, with a flag before the optional
 * border radius, while ReadXml and WriteXml use named child elements. Callers outside the assembly
 * can only read the properties, and the two repeat flags have no setter at all, so only Load and
 * ReadXml fill them. Emptiness is judged from the id, name, shadow and radius alone.
 */
using System;
using System.Xml;

using SourceCode.Serialization;

namespace SourceCode.Forms.Client.Styling
{
   /// <summary>
   /// Represents a Background Image.
   /// </summary>
   public sealed class BackgroundImage
   {
      private int _imageId;
      private string _imageName;
      private string _imageSize;
      private string _horizontalPosition;
      private string _verticalPosition;
      /// <summary>
      /// Together with the vertical flag, changed only by Load and ReadXml, since neither property
      /// has a setter.
      /// </summary>
      private bool _horizontalRepeat;
      private bool _verticalRepeat;
      private bool _shadow;
      private BorderRadius _radius;

      internal BackgroundImage() { }

      /// <summary>
      /// Gets the background image id.
      /// </summary>
      public int ImageId
      {
         get { return _imageId; }
         internal set { _imageId = value; }
      }

      /// <summary>
      /// Gets the background image name.
      /// </summary>
      public string ImageName
      {
         get { return _imageName; }
         internal set { _imageName = value; }
      }

      /// <summary>
      /// Gets the background image size.
      /// </summary>
      public string ImageSize
      {
         get { return _imageSize; }
         internal set { _imageSize = value; }
      }

      /// <summary>
      /// Gets the horizontal position.
      /// </summary>
      public string HorizontalPosition
      {
         get { return _horizontalPosition; }
         internal set { _horizontalPosition = value; }
      }

      /// <summary>
      /// Gets the vertical position.
      /// </summary>
      public string VerticalPosition
      {
         get { return _verticalPosition; }
         internal set { _verticalPosition = value; }
      }

      /// <summary>
      /// Gets the horizontal repeat flag.
      /// </summary>
      /// <value>
      /// <b>true</b> if the image is repeated on the horizontal axis, otherwise<b>false</b>.
      /// </value>
      public bool HorizontalRepeat
      {
         get { return _horizontalRepeat; }
      }

      /// <summary>
      /// Gets the vertical repeat flag.
      /// </summary>
      /// <value>
      /// <b>true</b> if the image is repeated on the vertical axis, otherwise<b>false</b>.
      /// </value>
      public bool VerticalRepeat
      {
         get { return _verticalRepeat; }
      }

      /// <summary>
      /// Gets the shadow flag.
      /// </summary>
      /// <value>
      /// <b>true</b> if the image has a shadow, otherwise<b>false</b>.
      /// </value>
      public bool Shadow
      {
         get { return _shadow; }
         internal set { _shadow = value; }
      }

      /// <summary>
      /// Gets the background image border radius.
      /// </summary>
      public BorderRadius Radius
      {
         get { return _radius; }
         internal set { _radius = value; }
      }

      /// <summary>
      /// Returns true for null, or when id is 0, name is null or empty, shadow is off and radius is
      /// null; size, positions and repeat flags are not checked, so an image with only a size set
      /// still counts as empty.
      /// </summary>
      internal static bool IsNullOrEmpty(BackgroundImage o)
      {
         return o == null || o.ImageId == 0 && String.IsNullOrEmpty(o.ImageName) && !o.Shadow && o.Radius == null;
      }

      /// <summary>
      /// Same test as IsNullOrEmpty, applied to this instance.
      /// </summary>
      internal bool IsEmpty
      {
         get { return _imageId == 0 && String.IsNullOrEmpty(_imageName) && !_shadow && _radius == null; }
      }

      /// <summary>
      /// Reads fields in exactly the order Save writes them; if either method changes alone, every
      /// later value is read from the wrong position.
      /// </summary>
      internal void Load(ArchiveX ax)
      {
         if (ax == null) throw new ArgumentNullException("ax");

         _imageId = ax.GetInt32();
         _imageName = ax.GetString();
         _imageSize = ax.GetString();
         _horizontalPosition = ax.GetString();
         _verticalPosition = ax.GetString();
         _horizontalRepeat = ax.GetBool();
         _verticalRepeat = ax.GetBool();
         _shadow = ax.GetBool();

         // Presence flag written by Save; when it is false the radius is set to null, clearing any
         // radius loaded earlier.
         if (ax.GetBool())
         {
            _radius = new BorderRadius();
            _radius.Load(ax);
         }
         else _radius = null;
      }

      internal void Save(ArchiveX ax)
      {
         if (ax == null) throw new ArgumentNullException("ax");

         ax.AddInt32(_imageId);
         ax.AddString(_imageName);
         ax.AddString(_imageSize);
         ax.AddString(_horizontalPosition);
         ax.AddString(_verticalPosition);
         ax.AddBool(_horizontalRepeat);
         ax.AddBool(_verticalRepeat);
         ax.AddBool(_shadow);

         // Writes true followed by the radius data, or only false, which is the flag Load checks
         // before reading a radius.
         if (_radius != null)
         {
            ax.AddBool(true);
            _radius.Save(ax);
         }
         else ax.AddBool(false);
      }

      internal void ReadXml(XmlReader reader)
      {
         if (reader == null) throw new ArgumentNullException("reader");

         // The name is captured before ReadStartElement moves the reader, so the loop can
         // recognise this element's own end tag.
         string localName = reader.Name;
         bool isEmpty = reader.IsEmptyElement;

         reader.ReadStartElement();
         // A self-closing element has no content and no end tag, so returning here avoids reading
         // past it; all fields keep their current values.
         if (isEmpty) return;

         // Each case consumes its whole element, which moves the reader forward; fields with no
         // element in the XML keep their current values.
         while (reader.NodeType != XmlNodeType.EndElement || reader.Name != localName)
         {
            switch (reader.Name)
            {
               case "ImageId": _imageId = reader.ReadElementContentAsInt(); break;
               case "ImageName": _imageName = reader.ReadElementString(); break;
               case "ImageSize": _imageSize = reader.ReadElementString(); break;
               case "HorizontalPosition": _horizontalPosition = reader.ReadElementString(); break;
               case "VerticalPosition": _verticalPosition = reader.ReadElementString(); break;
               // Lowercasing lets the "True" that WriteXml produces through bool.ToString pass
               // XmlConvert.ToBoolean, which accepts only lowercase "true" or "false" (or
               // "1"/"0").
               case "HorizontalRepeat": _horizontalRepeat = XmlConvert.ToBoolean(reader.ReadElementString().ToLowerInvariant()); break;
               case "VerticalRepeat": _verticalRepeat = XmlConvert.ToBoolean(reader.ReadElementString().ToLowerInvariant()); break;
               case "Shadow": _shadow = XmlConvert.ToBoolean(reader.ReadElementString().ToLowerInvariant()); break;
               case "Radius":
                  // BorderRadius.ReadXml receives the reader still positioned on the Radius
                  // element.
                  _radius = new BorderRadius();
                  _radius.ReadXml(reader);
                  break;
               // Skip consumes an unrecognised element with all its children, so the loop still
               // reaches the end tag.
               default: reader.Skip(); break;
            }
         }

         reader.ReadEndElement();
      }

      internal void WriteXml(XmlWriter writer)
      {
         if (writer == null) throw new ArgumentNullException("writer");

         // Writes only child elements; the caller writes the enclosing element whose name ReadXml
         // later matches. ImageId is written even when it is 0.
         writer.WriteElementString("ImageId", _imageId.ToString());
         if (_imageName != null) XmlHelper.WriteElementCDataString(writer, "ImageName", _imageName);
         if (_imageSize != null) XmlHelper.WriteElementCDataString(writer, "ImageSize", _imageSize);
         if (_horizontalPosition != null) XmlHelper.WriteElementCDataString(writer, "HorizontalPosition", _horizontalPosition);
         if (_verticalPosition != null) XmlHelper.WriteElementCDataString(writer, "VerticalPosition", _verticalPosition);
         // A false flag is not written, so reading it back leaves the field as it was, which is
         // false on a new instance.
         if (_horizontalRepeat) writer.WriteElementString("HorizontalRepeat", _horizontalRepeat.ToString());
         if (_verticalRepeat) writer.WriteElementString("VerticalRepeat", _verticalRepeat.ToString());
         if (_shadow) writer.WriteElementString("Shadow", _shadow.ToString());
         if (_radius != null)
         {
            // This wrapper element matches the "Radius" case in ReadXml.
            writer.WriteStartElement("Radius");
            _radius.WriteXml(writer);
            writer.WriteEndElement();
         }
      }
   }
}
