/*
 * Holds a Unit for a Default side and the four edges in one array indexed the same way as
 * SideNames, where a null slot means that side is not set. In XML each set side becomes a child
 * element whose text is the Unit's string form. The same names are used as property names in
 * ISerializationInfo. Sides are always stored through SetSide so they raise change notifications,
 * and the object owns, clones and disposes its Units.
 */
using System;
using System.Collections;
using System.Xml;
using SourceCode.Framework;

namespace SourceCode.Forms.Authoring.Styling
{
    /// <summary>
    /// A size for each side of a box, with Default for the sides that are not set: the common part of
    /// <see cref="Paddings"/> and <see cref="Margins"/>. In XML each set side is a child element holding
    /// its unit text.
    /// </summary>
    public abstract class UnitSides : BaseObject
    {
        /// <summary>
        /// The order must match the _sides indexes used by the properties. For example, "Bottom" at
        /// index 2 maps to Bottom.
        /// </summary>
        private static readonly string[] SideNames = { "Default", "Top", "Bottom", "Left", "Right" };

        private readonly Unit[] _sides = new Unit[5];

        public Unit Default
        {
            get { return _sides[0]; }
            set { OnNotifyPropertyChanged("Default", ref _sides[0], value); }
        }

        public Unit Top
        {
            get { return _sides[1]; }
            set { OnNotifyPropertyChanged("Top", ref _sides[1], value); }
        }

        public Unit Bottom
        {
            get { return _sides[2]; }
            set { OnNotifyPropertyChanged("Bottom", ref _sides[2], value); }
        }

        public Unit Left
        {
            get { return _sides[3]; }
            set { OnNotifyPropertyChanged("Left", ref _sides[3], value); }
        }

        public Unit Right
        {
            get { return _sides[4]; }
            set { OnNotifyPropertyChanged("Right", ref _sides[4], value); }
        }

        internal bool IsEmpty
        {
            // Sides that are unset or hold an empty Unit both count as empty.
            get { return Array.TrueForAll(_sides, side => side == null || side.IsEmpty); }
        }

        protected override IEnumerable ContainedList
        {
            get { return null; }
        }

        internal void ReadXml(XmlReader reader)
        {
            if (IsDisposed) throw new ObjectDisposedException(GetType().Name);
            if (reader == null) throw new ArgumentNullException("reader");

            // The name is kept so that the loop stops only at this element's own end tag.
            string elementName = reader.Name;
            bool isEmpty = reader.IsEmptyElement;
            reader.ReadStartElement();
            // A self-closing element has no end tag to read.
            if (isEmpty) return;

            while (reader.NodeType != XmlNodeType.EndElement || reader.Name != elementName)
            {
                // Names are matched case-sensitively, so <Right> goes to index 4.
                // ReadElementString moves past the side's end tag, and a repeated side keeps the
                // later value.
                int index = Array.IndexOf(SideNames, reader.Name);
                if (index < 0)
                    reader.Skip();
                else
                    SetSide(index, new Unit(reader.ReadElementString()));
            }
            reader.ReadEndElement();
        }

        internal void WriteXml(XmlWriter writer)
        {
            if (IsDisposed) throw new ObjectDisposedException(GetType().Name);
            if (writer == null) throw new ArgumentNullException("writer");

            // Only set sides are written, in SideNames order, with the Unit's ToString text that
            // ReadXml parses back through new Unit.
            for (int i = 0; i < _sides.Length; i++)
            {
                if (_sides[i] != null)
                    writer.WriteElementString(SideNames[i], _sides[i].ToString());
            }
        }

        protected override void OnLoad(ISerializationInfo content)
        {
            base.OnLoad(content);
            for (int i = 0; i < _sides.Length; i++)
            {
                // Sides missing from the content keep their current value, and the stored object
                // must be a Unit.
                if (content.HasProperty(SideNames[i]))
                    SetSide(i, (Unit)content.GetPropertyAsPersistableObject(SideNames[i]));
            }
        }

        protected override void OnSave(ISerializationInfo content)
        {
            base.OnSave(content);
            for (int i = 0; i < _sides.Length; i++)
            {
                if (_sides[i] != null)
                    content.SetProperty(SideNames[i], _sides[i]);
            }
        }

        public override T Clone<T>()
        {
            // Each side is cloned so that the copy owns its own Units.
            var clone = base.Clone<UnitSides>();
            for (int i = 0; i < _sides.Length; i++)
            {
                if (_sides[i] != null)
                    clone.SetSide(i, _sides[i].Clone<Unit>());
            }
            return clone as T;
        }

        protected override void Dispose(bool disposing)
        {
            if (!IsDisposed)
            {
                for (int i = 0; i < _sides.Length; i++)
                {
                    // Units are disposed only on an explicit dispose, and every slot is cleared in
                    // both cases.
                    if (disposing && _sides[i] != null)
                        _sides[i].Dispose();
                    _sides[i] = null;
                }
            }
            base.Dispose(disposing);
        }

        private void SetSide(int index, Unit value)
        {
            // The side name doubles as the property name, matching the notifications raised by the
            // public setters.
            OnNotifyPropertyChanged(SideNames[index], ref _sides[index], value);
        }
    }
}
