namespace SourceCode.Forms.Management
{
    using System;
    using System.Data;
    using System.Diagnostics;
    using System.IO;
    using System.Xml;
    using SourceCode.Serialization;

    /// <summary>
    /// Represents information about a file in the Form Archive.
    /// </summary>
    [DebuggerDisplay("{Name}, Extension={Extension}, Hash={Hash}")]
    public class FileInfo
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="FileInfo"/> object.
        /// </summary>
        public FileInfo()
        {
            // A fresh GUID gives each new file its own primary key for GUID-keyed collections.
            // Load and Read replace it, but Read keeps it when the ID column is null.
            this.Guid = Guid.NewGuid();
        }

        /// <summary>
        /// Gets or sets the global unique identifier (GUID) of the file in the archive.
        /// </summary>
        public Guid Guid { get; internal set; }

        /// <summary>
        /// Gets or sets the hash of the file content.
        /// </summary>
        /// <remarks>
        /// During deployment and installation, if a file with the same hash exists, the file will not
        /// be imported again but the existing file will be used.
        /// </remarks>
        public string Hash { get; set; }

        /// <summary>
        /// Gets or sets the content of the file.
        /// </summary>
        public byte[] Data { get; set; }

        /// <summary>
        /// Gets or sets the name of the file.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Gets or sets the extension of the file.
        /// </summary>
        public string Extension { get; set; }

        /// <summary>
        /// Gets or sets flags for the file.
        /// </summary>
        public FileFlags Flags { get; set; }

        /// <summary>
        /// Gets the name of the user who created the file.
        /// </summary>
        public string CreatedBy { get; set; }

        /// <summary>
        /// Gets the creation date of the file.
        /// </summary>
        public DateTime CreatedDate { get; set; }

        /// <summary>
        /// Gets the name of the user who last modified the file.
        /// </summary>
        public string ModifiedBy { get; set; }

        /// <summary>
        /// Gets the last modified date of the file.
        /// </summary>
        public DateTime ModifiedDate { get; set; }

        /// <summary>
        /// Builds a file from the archive's current read position, so the caller must already be
        /// positioned at the start of a file record.
        /// </summary>
        internal static FileInfo Create(ArchiveX ax)
        {
            ThrowHelper.CheckNull("ax", ax);

            var file = new FileInfo();
            file.Load(ax);
            return file;
        }

        internal void Load(ArchiveX ax)
        {
            ThrowHelper.CheckNull("ax", ax);

            // The archive is read in sequence with no field markers, so this order must match Save
            // exactly. Moving or inserting a field misaligns every read that follows.
            this.Guid = ax.GetGuid();
            this.Hash = ax.GetString();
            this.Data = ax.GetByteArray();
            this.Name = ax.GetString();
            this.Extension = ax.GetString();

            // Version 1 archives end the record after Extension. For them the later fields keep
            // their defaults: Flags zero, null names and DateTime.MinValue dates.
            if (ax.Version > 1)
            {
                this.Flags = (FileFlags)ax.GetInt32();
                this.CreatedBy = ax.GetString();
                this.CreatedDate = ax.GetDateTime();
                this.ModifiedBy = ax.GetString();
                this.ModifiedDate = ax.GetDateTime();
            }
        }

        internal void Save(ArchiveX ax)
        {
            ThrowHelper.CheckNull("ax", ax);

            ax.AddGuid(this.Guid);
            ax.AddString(this.Hash);
            ax.AddByteArray(this.Data);
            ax.AddString(this.Name);
            ax.AddString(this.Extension);

            // Mirrors the version check in Load. Writing these fields into a version 1 archive
            // would leave bytes that a version 1 reader never consumes.
            if (ax.Version > 1)
            {
                ax.AddInt32((int)this.Flags);
                ax.AddString(this.CreatedBy);
                // Dates are stored as they are here, with no UTC conversion, unlike the style
                // profile archive format.
                ax.AddDateTime(this.CreatedDate);
                ax.AddString(this.ModifiedBy);
                ax.AddDateTime(this.ModifiedDate);
            }
        }

        /// <summary>
        /// Writes only identity, name, flags and content; the audit fields are not written. The
        /// caller writes the enclosing element.
        /// </summary>
        internal void WriteXml(XmlWriter writer)
        {
            ThrowHelper.CheckNull("writer", writer);

            writer.WriteElementString("Guid", this.Guid.ToString());
            writer.WriteElementString("Hash", this.Hash);
            writer.WriteElementString("Name", this.Name);
            writer.WriteElementString("Extension", this.Extension);
            // Flags are written as enum name text from ToString, not as the integer stored in the
            // archive.
            writer.WriteElementString("Flags", this.Flags.ToString());

            // The Data element is always present, and it is empty when Data is null or
            // zero-length.
            writer.WriteStartElement("Data");
            if (this.Data != null && this.Data.Length > 0)
            {
                writer.WriteBase64(this.Data, 0, this.Data.Length);
            }

            writer.WriteEndElement(); // </Data>
        }

        /// <summary>
        /// Reads only the first row and returns null when there are no rows. Ordinals are resolved
        /// before Read, so a missing column throws even for an empty result.
        /// </summary>
        internal static FileInfo Read(IDataReader reader)
        {
            ThrowHelper.CheckNull("reader", reader);

            FileInfo info = null;

            int idOrdinal = reader.GetOrdinal("ID");
            int hashOrdinal = reader.GetOrdinal("Hash");
            int dataOrdinal = reader.GetOrdinal("Data");
            int nameOrdinal = reader.GetOrdinal("Name");
            int extensionOrdinal = reader.GetOrdinal("Extension");
            int flagsOrdinal = reader.GetOrdinal("Flags");
            int createdByOrdinal = reader.GetOrdinal("CreatedBy");
            int createdDateOrdinal = reader.GetOrdinal("CreatedDate");
            int modifiedByOrdinal = reader.GetOrdinal("ModifiedBy");
            int modifiedDateOrdinal = reader.GetOrdinal("ModifiedDate");

            if (reader.Read() == false)
            {
                return null;
            }

            info = new FileInfo();

            if (reader.IsDBNull(idOrdinal) == false)
            {
                info.Guid = reader.GetGuid(idOrdinal);
            }

            if (reader.IsDBNull(nameOrdinal) == false)
            {
                info.Name = reader.GetString(nameOrdinal);
            }

            if (reader.IsDBNull(dataOrdinal) == false)
            {
                info.Data = (byte[])reader[dataOrdinal];
            }

            if (reader.IsDBNull(hashOrdinal) == false)
            {
                info.Hash = reader.GetString(hashOrdinal);
            }

            if (reader.IsDBNull(extensionOrdinal) == false)
            {
                info.Extension = reader.GetString(extensionOrdinal);
            }

            if (reader.IsDBNull(createdByOrdinal) == false)
            {
                info.CreatedBy = reader.GetString(createdByOrdinal);
            }

            if (reader.IsDBNull(createdDateOrdinal) == false)
            {
                // ToLocalTime treats a value whose Kind is Unspecified as UTC, so stored dates are
                // taken to be UTC.
                info.CreatedDate = reader.GetDateTime(createdDateOrdinal).ToLocalTime();
            }

            if (reader.IsDBNull(modifiedByOrdinal) == false)
            {
                info.ModifiedBy = reader.GetString(modifiedByOrdinal);
            }

            if (reader.IsDBNull(modifiedDateOrdinal) == false)
            {
                info.ModifiedDate = reader.GetDateTime(modifiedDateOrdinal).ToLocalTime();
            }

            if (reader.IsDBNull(flagsOrdinal) == false)
            {
                // The value is cast without validation, so unknown bits are kept.
                info.Flags = (FileFlags)reader.GetInt32(flagsOrdinal);
            }

            return info;
        }
    }
}
