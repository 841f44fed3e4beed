/*
 * Holds one side of a border as an optional style, a color text and a width Unit, and raises a
 * change notification through OnNotifyPropertyChanged whenever a property is set. ReadXml and
 * WriteXml deal only with the child elements Style, Color and Width, so the caller writes and
 * reads the wrapping element. OnLoad and OnSave carry the same three values through
 * ISerializationInfo, and values that are not set are left out. The Border owns its Width, so
 * Clone copies it and Dispose releases it.
 */
using System;
using System.Collections;
using System.Xml;
using SourceCode.Framework;

namespace SourceCode.Forms.Authoring.Styling
{
    /// <summary>
    /// The style, color and width of one side of a border.
    /// </summary>
    public sealed class Border : BaseObject
    {
        /// <summary>
        /// Null means the style is not set, and IsEmpty and the writers rely on that.
        /// </summary>
        private BorderStyle? _style;
        private string _color;
        private Unit _width;

        public BorderStyle? Style
        {
            get { return _style; }
            set { OnNotifyPropertyChanged("Style", ref _style, value); }
        }

        public string Color
        {
            get { return _color; }
            set { OnNotifyPropertyChanged("Color", ref _color, value); }
        }

        public Unit Width
        {
            get { return _width; }
            set { OnNotifyPropertyChanged("Width", ref _width, value); }
        }

        internal bool IsEmpty
        {
            // Only true when no style is set, the color is null or "", and the width is null or
            // reports itself empty.
            get { return !_style.HasValue && string.IsNullOrEmpty(_color) && (_width == null || _width.IsEmpty); }
        }

        protected override IEnumerable ContainedList
        {
            get { return null; }
        }

        internal void ReadXml(XmlReader reader)
        {
            if (IsDisposed) throw new ObjectDisposedException(GetType().Name);
            if (reader == null) throw new ArgumentNullException("reader");

            // The name is kept so that the loop below stops at this element's own end tag.
            string elementName = reader.Name;
            bool isEmpty = reader.IsEmptyElement;
            reader.ReadStartElement();
            // A self-closing element has no end tag after ReadStartElement, so returning here
            // keeps ReadEndElement from running against the next node.
            if (isEmpty) return;

            // Each branch must move the reader forward, through ReadElementString or Skip, or the
            // loop would never end.
            while (reader.NodeType != XmlNodeType.EndElement || reader.Name != elementName)
            {
                switch (reader.Name)
                {
                    case "Style":
                        string style = reader.ReadElementString();
                        // Blank style text leaves Style as it was instead of trying to parse it.
                        if (!string.IsNullOrEmpty(style))
                            Style = EnumParser<BorderStyle>.Parse(style, true);
                        break;
                    case "Color":
                        Color = reader.ReadElementString();
                        break;
                    case "Width":
                        Width = new Unit(reader.ReadElementString());
                        break;
                    default:
                        // An unknown element is skipped with everything inside it.
                        reader.Skip();
                        break;
                }
            }
            reader.ReadEndElement();
        }

        internal void WriteXml(XmlWriter writer)
        {
            if (IsDisposed) throw new ObjectDisposedException(GetType().Name);
            if (writer == null) throw new ArgumentNullException("writer");

            // Only values that are set are written, so reading the XML back leaves the other
            // values unset.
            if (_style.HasValue) writer.WriteElementString("Style", _style.Value.ToString());
            if (_color != null) writer.WriteElementString("Color", _color);
            if (_width != null) writer.WriteElementString("Width", _width.ToString());
        }

        protected override void OnLoad(ISerializationInfo content)
        {
            base.OnLoad(content);
            if (content.HasProperty("Style")) Style = EnumParser<BorderStyle>.Parse(content.GetPropertyAsString("Style"), true);
            if (content.HasProperty("Color")) Color = content.GetPropertyAsString("Color");
            // The stored Width object is cast to Unit, so the stored value must have been saved as
            // a Unit.
            if (content.HasProperty("Width")) Width = (Unit)content.GetPropertyAsPersistableObject("Width");
        }

        protected override void OnSave(ISerializationInfo content)
        {
            base.OnSave(content);
            if (_style.HasValue) content.SetProperty("Style", _style.Value.ToString());
            if (_color != null) content.SetProperty("Color", _color);
            if (_width != null) content.SetProperty("Width", _width);
        }

        public override T Clone<T>()
        {
            // Style and color are copied straight into the fields, which raises no notifications.
            // Width is cloned, so the copy and the source never share a Unit that each of them
            // would dispose.
            var clone = base.Clone<Border>();
            clone._style = _style;
            clone._color = _color;
            if (_width != null) clone.Width = _width.Clone<Unit>();
            return clone as T;
        }

        protected override void Dispose(bool disposing)
        {
            if (!IsDisposed)
            {
                // The owned Unit is only disposed on an explicit dispose, but the fields are
                // cleared in both cases. Style is not cleared.
                if (disposing && _width != null) _width.Dispose();
                _width = null;
                _color = null;
            }
            base.Dispose(disposing);
        }
    }
}
