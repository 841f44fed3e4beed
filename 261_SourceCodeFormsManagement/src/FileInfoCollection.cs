namespace SourceCode.Forms.Management
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Data;
    using System.Diagnostics;
    using System.Text;
    using System.Xml;
    using SourceCode.Serialization;

    /// <summary>
    /// Represents a collection of <see cref="FileInfo"/> objects.
    /// </summary>
    [DebuggerDisplay("Count = {Count}")]
    [DebuggerTypeProxy(typeof(EnumerableDebuggerProxy))]
    public class FileInfoCollection : IEnumerable<FileInfo>
    {
        /// <summary>
        /// Created on first access through Items.
        /// </summary>
        private InnerCollection _items;

        /// <summary>
        /// Gets the number of <see cref="FileInfo"/> objects in the collection.
        /// </summary>
        public int Count
        {
            get { return this.Items.Count; }
        }

        /// <summary>
        /// Returns the file with the specified ordinal position in the collection.
        /// </summary>
        /// <param name="index">The ordinal index of the file to return.</param>
        /// <returns>The <see cref="FileInfo"/> object at the specified index.</returns>
        public FileInfo this[int index]
        {
            get { return this.Items[index]; }
        }

        /// <summary>
        /// Returns the file with the specified GUID.
        /// </summary>
        /// <param name="guid">The GUID of the file to return.</param>
        /// <returns>The <see cref="FileInfo"/> object with the specified GUID.</returns>
        public FileInfo this[Guid guid]
        {
            get { return this.Items[guid]; }
        }

        /// <summary>
        /// Returns the file with the specified hash.
        /// </summary>
        /// <param name="hash">The hash of the file to return.</param>
        /// <returns>The <see cref="FileInfo"/> object with the specified hash.</returns>
        public FileInfo this[string hash]
        {
            // The hash is the secondary key, so files with the same content can be found without
            // knowing their GUID.
            get { return this.Items[hash]; }
        }

        private InnerCollection Items
        {
            get
            {
                if (this._items == null)
                {
                    this._items = new InnerCollection();
                }

                return this._items;
            }
        }

        public IEnumerator<FileInfo> GetEnumerator()
        {
            return this.Items.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return this.Items.GetEnumerator();
        }

        /// <summary>
        /// Adds a file to the collection.
        /// </summary>
        /// <param name="item">The <see cref="FileInfo"/> object to add to the collection.</param>
        public void Add(FileInfo item)
        {
            ThrowHelper.CheckNull("item", item);

            this.Items.Add(item);
        }

        /// <summary>
        /// Adds a group of <see cref="FileInfo"/> objects to the collection.
        /// </summary>
        /// <param name="items">A collection of <see cref="FileInfo"/> objects.</param>
        public void AddRange(IEnumerable<FileInfo> items)
        {
            ThrowHelper.CheckNull("items", items);

            this.Items.AddRange(items);
        }

        /// <summary>
        /// Determines if the collection contains a file with the specified GUID.
        /// </summary>
        /// <param name="guid">The GUID of the file to look for.</param>
        /// <returns>True if the file exists within the collection; otherwise, False.</returns>
        public bool Contains(Guid guid)
        {
            return this.Items.Contains(guid);
        }

        /// <summary>
        /// Determines if the collection contains a file with the specified hash.
        /// </summary>
        /// <param name="hash">The hash of the file to look for.</param>
        /// <returns>True if the file exists within the collection; otherwise, False.</returns>
        public bool Contains(string hash)
        {
            return this.Items.Contains(hash);
        }

        /// <summary>
        /// Removes all files from the collection.
        /// </summary>
        public void Clear()
        {
            this.Items.Clear();
        }

        /// <summary>
        /// Replaces the current contents. The format is an Int32 count followed by that many
        /// FileInfo records, and each record applies the archive's version rules.
        /// </summary>
        internal void Load(ArchiveX ax)
        {
            ThrowHelper.CheckNull("ax", ax);

            this.Items.Clear();
            int count = ax.GetInt32();
            for (int i = 0; i < count; i++)
            {
                FileInfo file = new FileInfo();
                file.Load(ax);
                this.Items.Add(file);
            }
        }

        /// <summary>
        /// The count is written first so Load knows how many records follow.
        /// </summary>
        internal void Save(ArchiveX ax)
        {
            ThrowHelper.CheckNull("ax", ax);

            ax.AddInt32(this.Count);
            foreach (FileInfo file in this)
            {
                file.Save(ax);
            }
        }

        /// <summary>
        /// Produces a fragment with no XML declaration, for example
        /// &lt;Files&gt;&lt;File&gt;...&lt;/File&gt;&lt;/Files&gt;, or &lt;Files /&gt; when empty.
        /// Line breaks in values are written as character entities, so they survive being read
        /// back.
        /// </summary>
        internal string ToXml()
        {
            StringBuilder xml = new StringBuilder();
            XmlWriterSettings settings = new XmlWriterSettings();
            settings.OmitXmlDeclaration = true;
            settings.NewLineHandling = NewLineHandling.Entitize;
            using (XmlWriter writer = XmlHelper.CreateXmlWriter(xml, settings))
            {
                writer.WriteStartElement("Files");
                this.WriteXml(writer);
                writer.WriteEndElement(); // </Files>
            }

            return xml.ToString();
        }

        internal void WriteXml(XmlWriter writer)
        {
            ThrowHelper.CheckNull("writer", writer);

            // Nothing is written for an empty collection, which leaves the parent element empty.
            if (this.Count <= 0)
            {
                return;
            }

            foreach (FileInfo file in this)
            {
                // A null entry produces no File element.
                if (file == null)
                {
                    continue;
                }

                writer.WriteStartElement("File");
                file.WriteXml(writer);
                writer.WriteEndElement(); // </File>
            }
        }

        /// <summary>
        /// Reads every row, but only five columns. Flags and the audit fields keep their defaults
        /// here, unlike FileInfo.Read, which fills them.
        /// </summary>
        internal static FileInfoCollection Read(IDataReader reader)
        {
            ThrowHelper.CheckNull("reader", reader);

            int idOrdinal = reader.GetOrdinal("ID");
            int hashOrdinal = reader.GetOrdinal("Hash");
            int dataOrdinal = reader.GetOrdinal("Data");
            int nameOrdinal = reader.GetOrdinal("Name");
            int extensionOrdinal = reader.GetOrdinal("Extension");

            FileInfoCollection items = new FileInfoCollection();

            while (reader.Read())
            {
                FileInfo info = new FileInfo();
                if (reader.IsDBNull(idOrdinal) == false)
                {
                    info.Guid = reader.GetGuid(idOrdinal);
                }

                if (reader.IsDBNull(hashOrdinal) == false)
                {
                    info.Hash = reader.GetString(hashOrdinal);
                }

                if (reader.IsDBNull(dataOrdinal) == false)
                {
                    // The cast requires the column to hold binary data; any other type throws
                    // InvalidCastException.
                    info.Data = (byte[])reader.GetValue(dataOrdinal);
                }

                if (reader.IsDBNull(nameOrdinal) == false)
                {
                    info.Name = reader.GetString(nameOrdinal);
                }

                if (reader.IsDBNull(extensionOrdinal) == false)
                {
                    info.Extension = reader.GetString(extensionOrdinal);
                }

                items.Add(info);
            }

            return items;
        }

        /// <summary>
        /// Files are keyed by GUID first and hash second. No comparers are passed here, unlike the
        /// style profile collection.
        /// </summary>
        private class InnerCollection : DualKeyedCollection<Guid, string, FileInfo>
        {
            protected override Guid GetPrimaryKeyForItem(FileInfo item)
            {
                ThrowHelper.CheckNull("item", item);
                return item.Guid;
            }

            protected override string GetSecondaryKeyForItem(FileInfo item)
            {
                ThrowHelper.CheckNull("item", item);
                return item.Hash;
            }
        }
    }
}
