namespace SourceCode.Forms.Management
{
    using System;
    using System.Data;
    using System.Diagnostics;
    using SourceCode.Serialization;

    /// <summary>
    /// Represents a font that is registered with the Form Manager.
    /// </summary>
    [DebuggerDisplay("{Name}, Family={FontFamily}")]
    public class Font
    {
        /// <summary>
        /// Gets or sets the global unique identifier (GUID) of the file in the archive.
        /// </summary>
        internal Guid Guid { get; set; }

        /// <summary>
        /// Gets the name of the font.
        /// </summary>
        /// <remarks>
        /// This name is unique to the database is often the name of the font file, but not always.
        /// <para />
        /// The name does not include the file extension if any.
        /// </remarks>
        public string Name { get; set; }

        /// <summary>
        /// Gets the font family name.
        /// </summary>
        public string FontFamily { get; set; }

        /// <summary>
        /// Must match the field order of Save: GUID, name, then family.
        /// </summary>
        internal void Load(ArchiveX ax)
        {
            ThrowHelper.CheckNull("ax", ax);

            this.Guid = ax.GetGuid();
            this.Name = ax.GetString();
            this.FontFamily = ax.GetString();
        }

        internal void Save(ArchiveX ax)
        {
            ThrowHelper.CheckNull("ax", ax);

            ax.AddGuid(this.Guid);
            ax.AddString(this.Name);
            ax.AddString(this.FontFamily);
        }

        /// <summary>
        /// Returns the collection owned by a new explorer that has no parent. Fonts are keyed by
        /// Name, so a duplicate name throws ArgumentException.
        /// </summary>
        internal static FontCollection Read(IDataReader reader)
        {
            ThrowHelper.CheckNull("reader", reader);

            int idOrdinal = reader.GetOrdinal("ID");
            int nameOrdinal = reader.GetOrdinal("Name");
            int fontFamilyOrdinal = reader.GetOrdinal("FontFamily");

            var explorer = new FontExplorer(null);
            FontCollection dictionary = explorer.Fonts;

            while (reader.Read())
            {
                Font item = new Font();
                if (reader.IsDBNull(idOrdinal) == false)
                {
                    // When ID is null the font keeps an empty GUID, because Font sets no GUID on
                    // construction.
                    item.Guid = reader.GetGuid(idOrdinal);
                }

                if (reader.IsDBNull(nameOrdinal) == false)
                {
                    item.Name = reader.GetString(nameOrdinal);
                }

                if (reader.IsDBNull(fontFamilyOrdinal) == false)
                {
                    item.FontFamily = reader.GetString(fontFamilyOrdinal);
                }

                dictionary.Add(item);
            }

            return dictionary;
        }
    }
}
