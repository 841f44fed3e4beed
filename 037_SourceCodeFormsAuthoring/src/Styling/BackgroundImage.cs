/*
 * Holds the background-image settings of a style and keeps them in two formats. OnLoad and OnSave
 * use the framework's serialization info, while ReadXml and WriteXml use child elements under an
 * element the caller writes. Every setter goes through OnNotifyPropertyChanged, and the readers
 * use those setters, so loading takes the same path as editing. The nested BorderRadius is read,
 * written, cloned and disposed along with the image.
 */
using System;
using System.Collections;
using System.Globalization;
using System.Xml;
using SourceCode.Framework;

namespace SourceCode.Forms.Authoring.Styling
{
    /// <summary>
    /// The background image of a style: the image, how it is sized, placed and repeated, its shadow and
    /// the radius of its corners. In XML each set value is a child element.
    /// </summary>
    public sealed class BackgroundImage : BaseObject
    {
        private int _imageId;
        private string _imageName;
        private string _imageSize;
        private string _horizontalPosition;
        private string _verticalPosition;
        private bool _horizontalRepeat;
        private bool _verticalRepeat;
        private bool _shadow;
        private BorderRadius _radius;

        public int ImageId
        {
            get { return _imageId; }
            set { OnNotifyPropertyChanged("ImageId", ref _imageId, value); }
        }

        public string ImageName
        {
            get { return _imageName; }
            set { OnNotifyPropertyChanged("ImageName", ref _imageName, value); }
        }

        public string ImageSize
        {
            get { return _imageSize; }
            set { OnNotifyPropertyChanged("ImageSize", ref _imageSize, value); }
        }

        public string HorizontalPosition
        {
            get { return _horizontalPosition; }
            set { OnNotifyPropertyChanged("HorizontalPosition", ref _horizontalPosition, value); }
        }

        public string VerticalPosition
        {
            get { return _verticalPosition; }
            set { OnNotifyPropertyChanged("VerticalPosition", ref _verticalPosition, value); }
        }

        public bool HorizontalRepeat
        {
            get { return _horizontalRepeat; }
            set { OnNotifyPropertyChanged("HorizontalRepeat", ref _horizontalRepeat, value); }
        }

        public bool VerticalRepeat
        {
            get { return _verticalRepeat; }
            set { OnNotifyPropertyChanged("VerticalRepeat", ref _verticalRepeat, value); }
        }

        public bool Shadow
        {
            get { return _shadow; }
            set { OnNotifyPropertyChanged("Shadow", ref _shadow, value); }
        }

        public BorderRadius Radius
        {
            get { return _radius; }
            set { OnNotifyPropertyChanged("Radius", ref _radius, value); }
        }

        internal bool IsEmpty
        {
            // Only the image id, image name, shadow and radius count; size, positions and repeat
            // flags are ignored, so an image with only HorizontalRepeat set is still empty.
            get { return _imageId == 0 && string.IsNullOrEmpty(_imageName) && !_shadow && (_radius == null || _radius.IsEmpty); }
        }

        protected override IEnumerable ContainedList
        {
            get { return null; }
        }

        /// <summary>
        /// Expects the reader on the image's element and returns with the reader after its end tag.
        /// </summary>
        internal void ReadXml(XmlReader reader)
        {
            if (IsDisposed) throw new ObjectDisposedException(GetType().Name);
            if (reader == null) throw new ArgumentNullException("reader");

            // The element name is kept so that the loop stops at this element's own end tag; for
            // an empty element nothing else is read.
            string elementName = reader.Name;
            bool isEmpty = reader.IsEmptyElement;
            reader.ReadStartElement();
            if (isEmpty) return;

            while (reader.NodeType != XmlNodeType.EndElement || reader.Name != elementName)
            {
                switch (reader.Name)
                {
                    // Parsed with the invariant culture; text that is not an integer, such as an
                    // empty element, throws FormatException.
                    case "ImageId": ImageId = int.Parse(reader.ReadElementString(), CultureInfo.InvariantCulture); break;
                    case "ImageName": ImageName = reader.ReadElementString(); break;
                    case "ImageSize": ImageSize = reader.ReadElementString(); break;
                    case "HorizontalPosition": HorizontalPosition = reader.ReadElementString(); break;
                    case "VerticalPosition": VerticalPosition = reader.ReadElementString(); break;
                    // Lowercasing lets "True", as WriteXml writes it, pass XmlConvert.ToBoolean,
                    // which accepts only lowercase true/false or 1/0.
                    case "HorizontalRepeat": HorizontalRepeat = XmlConvert.ToBoolean(reader.ReadElementString().ToLowerInvariant()); break;
                    case "VerticalRepeat": VerticalRepeat = XmlConvert.ToBoolean(reader.ReadElementString().ToLowerInvariant()); break;
                    case "Shadow": Shadow = XmlConvert.ToBoolean(reader.ReadElementString().ToLowerInvariant()); break;
                    case "Radius":
                        // A new BorderRadius reads its own element through the end tag and then
                        // replaces any current radius through the setter.
                        var radius = new BorderRadius();
                        radius.ReadXml(reader);
                        Radius = radius;
                        break;
                    // Unknown elements are skipped whole, which also moves past whitespace nodes.
                    default: reader.Skip(); break;
                }
            }
            reader.ReadEndElement();
        }

        internal void WriteXml(XmlWriter writer)
        {
            if (IsDisposed) throw new ObjectDisposedException(GetType().Name);
            if (writer == null) throw new ArgumentNullException("writer");

            // ImageId is always written, even when it is 0, whereas OnSave leaves 0 out; strings
            // are written as CDATA even when empty, while null strings and false flags are left
            // out, so a reader on a new object leaves them null and false.
            writer.WriteElementString("ImageId", _imageId.ToString(CultureInfo.InvariantCulture));
            if (_imageName != null) XmlHelper.WriteElementCDataString(writer, "ImageName", _imageName);
            if (_imageSize != null) XmlHelper.WriteElementCDataString(writer, "ImageSize", _imageSize);
            if (_horizontalPosition != null) XmlHelper.WriteElementCDataString(writer, "HorizontalPosition", _horizontalPosition);
            if (_verticalPosition != null) XmlHelper.WriteElementCDataString(writer, "VerticalPosition", _verticalPosition);
            if (_horizontalRepeat) writer.WriteElementString("HorizontalRepeat", _horizontalRepeat.ToString());
            if (_verticalRepeat) writer.WriteElementString("VerticalRepeat", _verticalRepeat.ToString());
            if (_shadow) writer.WriteElementString("Shadow", _shadow.ToString());
            // The caller's element holds these children; Radius is the one child this method wraps
            // in its own element.
            if (_radius != null)
            {
                writer.WriteStartElement("Radius");
                _radius.WriteXml(writer);
                writer.WriteEndElement();
            }
        }

        protected override void OnLoad(ISerializationInfo content)
        {
            base.OnLoad(content);
            // A key that is absent leaves the current value in place.
            if (content.HasProperty("ImageId")) ImageId = content.GetPropertyAsInteger("ImageId");
            if (content.HasProperty("ImageName")) ImageName = content.GetPropertyAsString("ImageName");
            if (content.HasProperty("ImageSize")) ImageSize = content.GetPropertyAsString("ImageSize");
            if (content.HasProperty("HorizontalPosition")) HorizontalPosition = content.GetPropertyAsString("HorizontalPosition");
            if (content.HasProperty("VerticalPosition")) VerticalPosition = content.GetPropertyAsString("VerticalPosition");
            if (content.HasProperty("HorizontalRepeat")) HorizontalRepeat = content.GetPropertyAsBoolean("HorizontalRepeat");
            if (content.HasProperty("VerticalRepeat")) VerticalRepeat = content.GetPropertyAsBoolean("VerticalRepeat");
            if (content.HasProperty("Shadow")) Shadow = content.GetPropertyAsBoolean("Shadow");
            if (content.HasProperty("Radius")) Radius = (BorderRadius)content.GetPropertyAsPersistableObject("Radius");
        }

        protected override void OnSave(ISerializationInfo content)
        {
            base.OnSave(content);
            // Defaults are left out: an id of 0, null strings and false flags.
            if (_imageId != 0) content.SetProperty("ImageId", _imageId);
            if (_imageName != null) content.SetProperty("ImageName", _imageName);
            if (_imageSize != null) content.SetProperty("ImageSize", _imageSize);
            if (_horizontalPosition != null) content.SetProperty("HorizontalPosition", _horizontalPosition);
            if (_verticalPosition != null) content.SetProperty("VerticalPosition", _verticalPosition);
            if (_horizontalRepeat) content.SetProperty("HorizontalRepeat", true);
            if (_verticalRepeat) content.SetProperty("VerticalRepeat", true);
            if (_shadow) content.SetProperty("Shadow", true);
            if (_radius != null) content.SetProperty("Radius", _radius);
        }

        public override T Clone<T>()
        {
            // base.Clone builds the copy, and the fields are then copied one by one; the strings
            // are shared because they are immutable.
            var clone = base.Clone<BackgroundImage>();
            clone._imageId = _imageId;
            clone._imageName = _imageName;
            clone._imageSize = _imageSize;
            clone._horizontalPosition = _horizontalPosition;
            clone._verticalPosition = _verticalPosition;
            clone._horizontalRepeat = _horizontalRepeat;
            clone._verticalRepeat = _verticalRepeat;
            clone._shadow = _shadow;
            // The radius is cloned rather than shared, so disposing one image does not dispose the
            // other's radius; a null radius stays null on the copy.
            if (_radius != null) clone.Radius = _radius.Clone<BorderRadius>();
            // as gives null when T is neither BackgroundImage nor a type BackgroundImage derives
            // from.
            return clone as T;
        }

        protected override void Dispose(bool disposing)
        {
            // Runs once: the radius is disposed only when disposing is true, the reference is
            // cleared in both cases, and base.Dispose always runs.
            if (!IsDisposed)
            {
                if (disposing && _radius != null) _radius.Dispose();
                _radius = null;
            }
            base.Dispose(disposing);
        }
    }
}
