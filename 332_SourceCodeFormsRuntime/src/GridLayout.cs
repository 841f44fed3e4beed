/*
 * Represents a grid layout: a container, an optional parent layout, and column and row collections
 * created lazily. The binary Save writes a flag saying whether the columns have items, then the
 * columns if they do, and then the same for rows. WriteXml writes Columns and Rows wrapper
 * elements only for non-empty collections. ReadXml expects them in that order, with each one
 * optional.
 */
using System;
using System.Xml;
using SourceCode.Serialization;

namespace SourceCode.Forms.Runtime
{
    internal sealed class GridLayout : ILayoutInternal, ILayout
    {
        private IControlContainer _container;
        private ILayout _parentLayout;
        private GridColumnCollection _columns;
        private GridRowCollection _rows;

        private GridLayout() { }

        internal GridLayout(IControlContainer container, ILayout parentLayout)
        {
            _container = container;
            _parentLayout = parentLayout;
        }

        internal IControlContainer Container
        {
            get { return _container; }
        }

        internal ILayout ParentLayout
        {
            get { return _parentLayout; }
        }

        internal GridColumnCollection Columns
        {
            get
            {
                // Created on first access. Save and WriteXml test the field directly, so writing
                // does not create an untouched collection.
                if (_columns == null)
                    _columns = new GridColumnCollection(this);
                return _columns;
            }
        }

        internal GridRowCollection Rows
        {
            get
            {
                if (_rows == null)
                    _rows = new GridRowCollection(this);
                return _rows;
            }
        }

        #region Serialization

        internal void Save(ArchiveX ax)
        {
            if (ax == null)
                throw new ArgumentNullException("ax");

            // A missing collection and an empty one both write false, so the two cannot be told
            // apart in the archive.
            if (_columns == null || _columns.Count <= 0)
            {
                ax.AddBool(false);
            }
            else
            {
                ax.AddBool(true);
                _columns.Save(ax);
            }

            // Rows follow columns, and this order of flags and records fixes the archive layout.
            if (_rows == null || _rows.Count <= 0)
            {
                ax.AddBool(false);
            }
            else
            {
                ax.AddBool(true);
                _rows.Save(ax);
            }
        }

        #endregion

        #region IXmlSerializable Members

        public void ReadXml(XmlReader reader)
        {
            // Whitespace nodes between the wrapper elements are passed over before each name test.
            while (reader.NodeType == XmlNodeType.Whitespace)
                reader.Read();

            // Columns is read only if it is the current element. If Rows comes first, the columns
            // are left as they were and Rows is still read below.
            if (reader.NodeType == XmlNodeType.Element && reader.Name.Equals("Columns", StringComparison.Ordinal))
            {
                // A fresh collection replaces any existing one, so repeated reads do not merge.
                _columns = new GridColumnCollection(this);
                _columns.ReadXml(reader);
            }

            while (reader.NodeType == XmlNodeType.Whitespace)
                reader.Read();

            if (reader.NodeType == XmlNodeType.Element && reader.Name.Equals("Rows", StringComparison.Ordinal))
            {
                _rows = new GridRowCollection(this);
                _rows.ReadXml(reader);
            }
        }

        public void WriteXml(XmlWriter writer)
        {
            if (_columns != null && _columns.Count > 0)
            {
                writer.WriteStartElement("Columns");
                _columns.WriteXml(writer);
                writer.WriteEndElement();
            }

            if (_rows != null && _rows.Count > 0)
            {
                writer.WriteStartElement("Rows");
                _rows.WriteXml(writer);
                writer.WriteEndElement();
            }
        }

        #endregion

        #region ILayout Implementation
        /// <summary>
        /// Fixed as Grid. LayoutUtil switches on this value to choose the GridLayout path when
        /// writing and saving.
        /// </summary>
        LayoutType ILayout.LayoutType
        {
            get { return LayoutType.Grid; }
        }

        IControlContainer ILayoutInternal.Container
        {
            get { return _container; }
        }
        #endregion
    }
}
